/*
 * Checks CertificateGenerator end to end. A generated self-signed certificate exported to a PFX
 * file loads back with its private key and its subject-alternative names. IsServerCertificate
 * accepts only the certificate saved as Certificates/server.pfx under the current directory. A
 * host name in the address list is rejected. The tests create temporary files and change the
 * process's current directory, and restore both in finally blocks.
 */
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using VALVAVO.Solvano;
using Xunit;

namespace VALVAVO.Tests
{
    public class CertificateTests
    {
        [Fact]
        public void PfxLoadsBackWithItsKeyAndNamesThisMachine()
        {
            string[] addresses = Dns.GetHostAddresses(Dns.GetHostName())
                .Where(ip => ip.AddressFamily == AddressFamily.InterNetwork)
                .Select(ip => ip.ToString()).Append("127.0.0.1").Distinct().ToArray();
            // The random name is not created here; ExportToPfx writes the file at this path.
            string pfxFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            try
            {
                // The same password is used to export and to load; with a different one the load
                // would fail.
                CertificateGenerator.ExportToPfx(CertificateGenerator.GenerateSelfSignedCertificate("localhost", addresses), pfxFile, "solvano");
                using X509Certificate2 loaded = X509CertificateLoader.LoadPkcs12FromFile(pfxFile, "solvano");

                Assert.True(loaded.HasPrivateKey);
                // Single also requires exactly one subject-alternative-name extension.
                var names = loaded.Extensions.OfType<X509SubjectAlternativeNameExtension>().Single();
                Assert.Contains("localhost", names.EnumerateDnsNames());
                Assert.Contains(IPAddress.Loopback, names.EnumerateIPAddresses());
            }
            finally
            {
                File.Delete(pfxFile);
            }
        }

        [Fact]
        public void ConsoleTrustsTheServersOwnCertificateOnly()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            string current = Environment.CurrentDirectory;
            using X509Certificate2 own = CertificateGenerator.GenerateSelfSignedCertificate("localhost", new[] { "127.0.0.1" });
            using X509Certificate2 other = CertificateGenerator.GenerateSelfSignedCertificate("localhost", new[] { "127.0.0.1" });
            try
            {
                Directory.CreateDirectory(Path.Combine(folder, "Certificates"));
                CertificateGenerator.ExportToPfx(own, Path.Combine(folder, "Certificates", "server.pfx"), "solvano");
                // The test places server.pfx under Certificates in this folder and makes the
                // folder current, which is where the check is expected to find it.
                Environment.CurrentDirectory = folder;

                // Self-signed certificates always produce chain errors, so acceptance must not
                // depend on the policy errors being none.
                var errors = SslPolicyErrors.RemoteCertificateChainErrors;
                Assert.True(CertificateGenerator.IsServerCertificate(new HttpRequestMessage(), own, null, errors));
                // Both certificates have the same subject and addresses, so the rejection has to
                // rest on the certificate itself, not its names.
                Assert.False(CertificateGenerator.IsServerCertificate(new HttpRequestMessage(), other, null, errors));
            }
            finally
            {
                // The current directory is restored first, because Windows will not delete a
                // process's current directory.
                Environment.CurrentDirectory = current;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void HostNameAmongTheAddressesThrows()
        {
            // The address list must hold IP literals only; a host name among them makes generation
            // throw FormatException.
            Assert.Throws<FormatException>(() => CertificateGenerator.GenerateSelfSignedCertificate("localhost", new[] { "127.0.0.1", "localhost" }));
        }
    }
}
