using System;

namespace Print2PDF
{
    // Lists the certificates of the "My" store, or only the one whose thumbprint (hex) is given.
    class Example
    {
        static void Main(string[] args)
        {
            MyCerts certs = new MyCerts();
            int count = certs.Init(args.Length > 0 ? Convert.FromHexString(args[0]) : null);

            for (int i = 0; i < count; i++)
            {
                Console.WriteLine(certs[i].GetCertHashString() + " " + certs[i].Subject);
            }
        }
    }
}
