using System.Net;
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
            string pfxFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            try
            {
                CertificateGenerator.ExportToPfx(CertificateGenerator.GenerateSelfSignedCertificate("localhost", addresses), pfxFile, "solvano");
                using X509Certificate2 loaded = X509CertificateLoader.LoadPkcs12FromFile(pfxFile, "solvano");

                Assert.True(loaded.HasPrivateKey);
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
        public void HostNameAmongTheAddressesThrows()
        {
            Assert.Throws<FormatException>(() => CertificateGenerator.GenerateSelfSignedCertificate("localhost", new[] { "127.0.0.1", "localhost" }));
        }
    }
}
