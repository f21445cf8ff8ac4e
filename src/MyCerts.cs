/*
 * Reads certificates from the local machine's "My" system store through CryptoAPI calls and
 * exposes them by index. Init opens the store read-only, walks every certificate and adds either
 * all of them or only those whose hash equals the given bytes. The indexer then reads from the
 * same collection, so Init must run first, and the collection is never cleared between calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32.SafeHandles;




namespace Print2PDF
{
    class MyCerts
    {
        /// <summary>
        /// Filled by Init and read by the indexer.
        /// </summary>
        protected X509CertificateCollection m_certs;
        protected static int CERT_STORE_PROV_SYSTEM = 10;
        /// <summary>
        /// Combined by bitwise OR with the read-only flag when opening the store in Init.
        /// </summary>
        protected static int CERT_SYSTEM_STORE_LOCAL_MACHINE = 0x00020000;
        protected static int CERT_STORE_READONLY_FLAG = 0x00008000;

        [DllImport("CRYPT32", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "CertOpenStore" )]
        public static extern IntPtr CertOpenStore(int storeProvider, int encodingType, int hcryptProv, int flags, string pvPara);
        [DllImport("CRYPT32", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "CertEnumCertificatesInStore")]
        public static extern IntPtr CertEnumCertificatesInStore(IntPtr hStore, IntPtr prevCertContext);
        [DllImport("CRYPT32", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "CertCloseStore")]
        public static extern bool CertCloseStore(IntPtr hStore, int flags);
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern uint GetLastError();

        public MyCerts()
        {
            m_certs = new X509CertificateCollection();
        }
        /// <summary>
        /// Compares 2 hashes. Returns true if both are equal.
        /// </summary>
        public bool CompareHash(byte[] Hash1, byte[] Hash2)
        {
            int pos = 0;
            int size1 = Hash1.Length;
            int size2 = Hash2.Length;

            // Unequal lengths are rejected up front, so the loop only has to find the first
            // differing byte.
            if (size1 != size2)
            {
                return false;
            }
            while( pos<size1 && pos<size2 && (Hash1[pos]==Hash2[pos]) )
            {
                pos++;
            }
            // True only when the loop reached the end; for {1,2,3} against {1,2,4} it stops at pos
            // 2, so the result is false.
            return pos == size1;
        }


        /// <summary>
        /// Sets the certs into the collection. 
        /// </summary>
        public int Init(byte[] Hash)
        {
            IntPtr hStore;
            IntPtr cert;
            int i = 0;

            hStore = CertOpenStore(CERT_STORE_PROV_SYSTEM, 0, 0, CERT_SYSTEM_STORE_LOCAL_MACHINE | CERT_STORE_READONLY_FLAG, "My");

            if (hStore != IntPtr.Zero)
            {
                // Passing IntPtr.Zero starts the enumeration; each later call takes the previous
                // context and returns IntPtr.Zero after the last certificate.
                cert = CertEnumCertificatesInStore(hStore, IntPtr.Zero);
                while (cert != IntPtr.Zero)
                {
                    X509Certificate x509 = new X509Certificate(cert);

                    byte[] certHash = x509.GetCertHash();
                    // A null Hash keeps every certificate in the store.
                    if ((Hash == null) || CompareHash(certHash, Hash))
                    {
                        // Inserting at i keeps the added certificates in enumeration order.
                        m_certs.Insert(i++, x509);
                    }
                    cert = CertEnumCertificatesInStore(hStore, cert);
                }
                CertCloseStore(hStore, 0);
            }
            else
            {
                GetLastError();
            }
            // The count includes certificates added by earlier calls.
            return m_certs.Count;
        }
        //determines the certification based on the index
        public X509Certificate this[int index]
        {
            get
            {
                // An index outside the collection gives null instead of throwing.
                if (index >= m_certs.Count || index < 0)
                    return null;
                return m_certs[index];
            }

        }
        
    }

}
