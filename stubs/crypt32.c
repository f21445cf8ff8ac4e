// Stand-in for the Windows calls that MyCerts makes into CRYPT32.dll and kernel32.dll, for machines
// without Windows. The local machine's system stores are folders under the folder named by the
// environment variable CERT_STORES: the store "My" is $CERT_STORES/My, and each file in it that
// parses as a DER certificate is one certificate of the store, in file-name order. A store is a
// NULL-terminated array of its certificates; a certificate's handle is an OpenSSL X509*.
#include <dirent.h>
#include <errno.h>
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>
#include <openssl/x509.h>

X509 **CertOpenStore(int storeProvider, int encodingType, int hcryptProv, int flags, const unsigned short *pvPara)
{
    const char *root = getenv("CERT_STORES");
    char path[PATH_MAX], file[PATH_MAX];
    struct dirent **names;
    X509 **store;
    int len, n, count = 0;

    if (root == NULL)
    {
        errno = ENOENT;
        return NULL;
    }
    // pvPara is UTF-16; store names are plain ASCII, so each unit is one character.
    len = snprintf(path, sizeof path, "%s/", root);
    while (*pvPara != 0 && len < PATH_MAX - 1)
    {
        path[len++] = (char)*pvPara++;
    }
    path[len] = 0;
    // alphasort gives file-name order, so that runs repeat.
    n = scandir(path, &names, NULL, alphasort);
    if (n < 0)
    {
        return NULL;
    }
    store = calloc(n + 1, sizeof *store);
    for (int i = 0; i < n; i++)
    {
        snprintf(file, sizeof file, "%s/%s", path, names[i]->d_name);
        FILE *f = fopen(file, "rb");
        if (f != NULL)
        {
            // A file that doesn't parse as a DER certificate is not a certificate.
            X509 *cert = d2i_X509_fp(f, NULL);
            if (cert != NULL)
            {
                store[count++] = cert;
            }
            fclose(f);
        }
        free(names[i]);
    }
    free(names);
    return store;
}

X509 *CertEnumCertificatesInStore(X509 **store, X509 *prevCertContext)
{
    if (prevCertContext != NULL)
    {
        while (*store++ != prevCertContext)
        {
        }
    }
    return *store;
}

int CertCloseStore(X509 **store, int flags)
{
    for (X509 **cert = store; *cert != NULL; cert++)
    {
        X509_free(*cert);
    }
    free(store);
    return 1;
}

unsigned int GetLastError(void)
{
    return errno;
}
