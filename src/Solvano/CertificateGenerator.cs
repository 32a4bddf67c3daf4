using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Windows;

namespace VALVAVO.Solvano
{
    /// <summary>
    /// Builds one self-signed certificate for "localhost" and this machine's IPv4 addresses, then
    /// writes it to server.pfx and server.pem in the given folder.
    /// </summary>
    internal class CertificateGenerator
    {
        private string[] GetLocalIPs()
        {
            var addresses = Dns.GetHostAddresses(Dns.GetHostName());
            var ips = new List<string>();

            foreach (var ip in addresses)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork) // IPv4
                {
                    ips.Add(ip.ToString());
                }
            }

            // This check stops a second copy of the loopback address being added to the SAN list.
            if (!ips.Contains("127.0.0.1"))
            {
                ips.Add("127.0.0.1");
            }

            return [.. ips];
        }


        /// <summary>
        /// Errors are shown in a message box and not rethrown, so callers cannot tell success from
        /// failure. If writing the PEM file fails, server.pfx may already be written.
        /// </summary>
        public void CreateCertificates(string folderPath)
        {
            try
            {
                var certName = "localhost";
                var pfxFilePath = folderPath + Path.DirectorySeparatorChar + "server.pfx";
                var password = "solvano";
                Directory.CreateDirectory(folderPath);

                // Generate the self-signed certificate
                X509Certificate2 certificate = GenerateSelfSignedCertificate(certName, GetLocalIPs());

                // Export the certificate to a PFX file
                ExportToPfx(certificate, pfxFilePath, password);


                // Save with PEM extension
                ConvertToPem((folderPath + Path.DirectorySeparatorChar + "server.pem"), certificate);

                MessageBox.Show("Certificate generated and exported successfully.");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error while creating the certificate: " + ex.Message);
            }
        }

        /// <summary>
        /// Every entry must be an IP address, because a host name makes IPAddress.Parse throw. The
        /// DNS SAN is always "localhost", whatever certName is. The certificate is valid from now
        /// until 100 years from now.
        /// </summary>
        public static X509Certificate2 GenerateSelfSignedCertificate(string certName, string[] subjectAlternativeNames)
        {
            // Generate a new RSA key
            using (var rsa = System.Security.Cryptography.RSA.Create(2048))
            {
                // Create a self-signed certificate request
                var certificateRequest = new System.Security.Cryptography.X509Certificates.CertificateRequest(
                    "CN=" + certName,
                    rsa,
                    System.Security.Cryptography.HashAlgorithmName.SHA256,
                    System.Security.Cryptography.RSASignaturePadding.Pkcs1);

                // Add basic constraints and key usage extensions
                certificateRequest.CertificateExtensions.Add(
                    new System.Security.Cryptography.X509Certificates.X509BasicConstraintsExtension(false, false, 0, false));

                // Key usage allows digital signature only and is not marked critical.
                certificateRequest.CertificateExtensions.Add(
                    new System.Security.Cryptography.X509Certificates.X509KeyUsageExtension(
                        System.Security.Cryptography.X509Certificates.X509KeyUsageFlags.DigitalSignature,
                        false));

                // Add the subject key identifier
                certificateRequest.CertificateExtensions.Add(
                    new System.Security.Cryptography.X509Certificates.X509SubjectKeyIdentifierExtension(
                        certificateRequest.PublicKey,
                        false));

                // Add Subject Alternative Names (SANs)
                var sanBuilder = new System.Security.Cryptography.X509Certificates.SubjectAlternativeNameBuilder();

                // Add DNS name as a SAN
                sanBuilder.AddDnsName("localhost");

                // Add IP addresses as SANs
                foreach (var ipAddress in subjectAlternativeNames)
                {
                    // Throws FormatException for any string that is not an IP address.
                    sanBuilder.AddIpAddress(System.Net.IPAddress.Parse(ipAddress));
                }

                certificateRequest.CertificateExtensions.Add(sanBuilder.Build());

                // Create the self-signed certificate
                return certificateRequest.CreateSelfSigned(
                    System.DateTimeOffset.Now,
                    System.DateTimeOffset.Now.AddYears(100));
            }
        }

        /// <summary>
        /// Checks the server's certificate for the console's own requests: one that this machine
        /// trusts, or the one in Certificates/server.pfx that the server itself presents.
        /// </summary>
        public static bool IsServerCertificate(HttpRequestMessage request, X509Certificate2? certificate, X509Chain? chain, SslPolicyErrors errors)
        {
            if (errors == SslPolicyErrors.None)
                return true;
            string pfxFile = Path.Combine(Environment.CurrentDirectory, "Certificates", "server.pfx");
            if (certificate == null || !File.Exists(pfxFile))
                return false;
            using X509Certificate2 server = X509CertificateLoader.LoadPkcs12FromFile(pfxFile, "solvano");
            return certificate.RawData.AsSpan().SequenceEqual(server.RawData);
        }

        /// <summary>
        /// Exports an X509Certificate2 to a .pfx file
        /// </summary>
        /// <param name="certificate">The generated certificate</param>
        /// <param name="pfxFilePath">The .pfx file path</param>
        /// <param name="password">The password to protect the .pfx file</param>
        public static void ExportToPfx(X509Certificate2 certificate, string pfxFilePath, string password)
        {
            // Export the certificate along with its private key to a .pfx file
            byte[] pfxData = certificate.Export(X509ContentType.Pfx, password);

            // Save the .pfx data to the file
            File.WriteAllBytes(pfxFilePath, pfxData);
        }

        /// <summary>
        /// The file holds the PKCS#1 private key first, then the certificate. If the certificate
        /// has no RSA private key, only the certificate is written. An existing file is
        /// overwritten.
        /// </summary>
        public void ConvertToPem(string outputPath, X509Certificate2 cert)
        {
            // Returns null when the certificate carries no RSA private key.
            using (var rsa = RSACertificateExtensions.GetRSAPrivateKey(cert))
            {
                using (var writer = new StreamWriter(outputPath))
                {
                    // Write the private key
                    if (rsa != null)
                        writer.WriteLine(rsa.ExportRSAPrivateKeyPem());

                    // Write the certificate
                    writer.WriteLine(cert.ExportCertificatePem());
                }
            }
        }
    }
}
