using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace Print2PDF
{
    // These tests share the process's CERT_STORES, so they stay in one class, which xunit runs
    // one test at a time.
    public class InitTests
    {
        // Environment.SetEnvironmentVariable does not reach the native getenv on Linux.
        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        // Points CERT_STORES at a fresh folder whose "My" store holds a new certificate for each name.
        private static X509Certificate2[] MakeStore(params string[] names)
        {
            string root = Directory.CreateTempSubdirectory().FullName;
            X509Certificate2[] made = new X509Certificate2[names.Length];

            Directory.CreateDirectory(Path.Combine(root, "My"));
            for (int i = 0; i < names.Length; i++)
            {
                CertificateRequest request = new CertificateRequest("CN=" + names[i], ECDsa.Create(), HashAlgorithmName.SHA256);
                made[i] = request.CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddDays(1));
                File.WriteAllBytes(Path.Combine(root, "My", names[i] + ".cer"), made[i].RawData);
            }
            setenv("CERT_STORES", root, 1);
            return made;
        }

        [Fact]
        public void InitNullKeepsEveryCertificateInNameOrder()
        {
            X509Certificate2[] made = MakeStore("theta", "alpha");
            MyCerts certs = new MyCerts();

            Assert.Equal(2, certs.Init(null));
            Assert.Equal(made[1].RawData, certs[0].GetRawCertData());
            Assert.Equal(made[0].RawData, certs[1].GetRawCertData());
            Assert.Null(certs[2]);
            Assert.Null(certs[-1]);
        }

        [Fact]
        public void InitThumbprintKeepsOnlyTheMatchingCertificate()
        {
            X509Certificate2[] made = MakeStore("alpha", "beta");
            MyCerts certs = new MyCerts();

            Assert.Equal(1, certs.Init(made[1].GetCertHash()));
            Assert.Equal(made[1].RawData, certs[0].GetRawCertData());
            Assert.Equal(0, new MyCerts().Init(new byte[20]));
        }

        [Fact]
        public void LaterInitGoesInFrontAndAStoreThatCannotOpenKeepsTheCount()
        {
            X509Certificate2[] made = MakeStore("alpha", "beta");
            MyCerts certs = new MyCerts();

            certs.Init(null);
            Assert.Equal(3, certs.Init(made[1].GetCertHash()));
            Assert.Equal(made[1].RawData, certs[0].GetRawCertData());
            setenv("CERT_STORES", Directory.CreateTempSubdirectory().FullName, 1);
            Assert.Equal(3, certs.Init(null));
        }
    }
}
