/*
 * Builds a certificate store on disk and checks what MyCerts.Init loads from it. MakeStore writes
 * two self-signed certificates into a new temporary directory and points the native CERT_STORES
 * variable at it, so each test calls it before creating MyCerts. The tests compare raw certificate
 * bytes to check order, thumbprint filtering, out-of-range indexing, and that a later Init adds to
 * earlier results.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace Print2PDF
{
    // These tests share the process's CERT_STORES, so they stay in one class, run one at a time.
    public class InitTests
    {
        // Environment.SetEnvironmentVariable does not reach the native getenv on Linux.
        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        // Points CERT_STORES at a new "My" store of two new certificates: theta, then alpha.
        private static byte[][] MakeStore()
        {
            string root = Directory.CreateTempSubdirectory().FullName;
            string[] names = { "theta", "alpha" };
            byte[][] made = new byte[2][];

            // Overwrite flag 1 replaces the path left by an earlier test, so each test sees only
            // its own store.
            setenv("CERT_STORES", root, 1);
            Directory.CreateDirectory(root + "/My");
            for (int i = 0; i < 2; i++)
            {
                // Both certificates share the subject "CN=x", so the tests tell them apart by raw
                // bytes, not Subject.
                CertificateRequest request = new CertificateRequest("CN=x", ECDsa.Create(), HashAlgorithmName.SHA256);
                made[i] = request.CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now).RawData;
                File.WriteAllBytes(root + "/My/" + names[i] + ".cer", made[i]);
            }
            return made;
        }

        [Fact]
        public void InitNullKeepsEveryCertificateInNameOrder()
        {
            byte[][] made = MakeStore();
            MyCerts certs = new MyCerts();

            Assert.Equal(2, certs.Init(null));
            // alpha.cer sorts before theta.cer, so the second certificate written comes first.
            Assert.Equal(made[1], certs[0].GetRawCertData());
            Assert.Equal(made[0], certs[1].GetRawCertData());
            Assert.Null(certs[2]);
            Assert.Null(certs[-1]);
        }

        [Fact]
        public void InitThumbprintKeepsOnlyTheMatchingCertificate()
        {
            byte[][] made = MakeStore();
            MyCerts certs = new MyCerts();

            // SHA-1 of the raw bytes is the thumbprint, so only theta matches.
            Assert.Equal(1, certs.Init(SHA1.HashData(made[0])));
            Assert.Equal(made[0], certs[0].GetRawCertData());
            Assert.Equal(0, new MyCerts().Init(new byte[20]));
        }

        [Fact]
        public void LaterInitGoesInFrontAndAStoreThatCannotOpenKeepsTheCount()
        {
            byte[][] made = MakeStore();
            MyCerts certs = new MyCerts();

            certs.Init(null);
            // Two from the first call plus one match gives 3, with the match at index 0.
            Assert.Equal(3, certs.Init(SHA1.HashData(made[0])));
            Assert.Equal(made[0], certs[0].GetRawCertData());
            // The new directory has no My folder, and Init still returns the earlier total.
            setenv("CERT_STORES", Directory.CreateTempSubdirectory().FullName, 1);
            Assert.Equal(3, certs.Init(null));
        }
    }
}
