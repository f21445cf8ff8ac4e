// Stand-in for the Windows calls that MyCerts makes into CRYPT32.dll and kernel32.dll, off Windows.
// The store "My" is the folder $CERT_STORES/My; each file in it that parses as a DER certificate is
// one of its certificates, in file-name order. A store is a NULL-terminated array of OpenSSL X509*.
#include <dirent.h>
#include <errno.h>
#include <stdlib.h>
#include <openssl/x509.h>

X509 **CertOpenStore(int storeProvider, int encodingType, int hcryptProv, int flags, const unsigned short *pvPara)
{
    const char *root = getenv("CERT_STORES");
    char path[4096], file[8192];
    struct dirent **names;
    int len, n, count = 0;

    if (root == NULL)
    {
        errno = ENOENT;
        return NULL;
    }
    // pvPara is UTF-16; store names are ASCII, one unit a character.
    len = snprintf(path, sizeof path, "%s/", root);
    while (*pvPara != 0 && len < sizeof path - 1)
    {
        path[len++] = (char)*pvPara++;
    }
    path[len] = 0;
    n = scandir(path, &names, NULL, alphasort);
    if (n < 0)
    {
        return NULL;
    }
    X509 **store = calloc(n + 1, sizeof *store);
    for (int i = 0; i < n; i++)
    {
        snprintf(file, sizeof file, "%s/%s", path, names[i]->d_name);
        BIO *bio = BIO_new_file(file, "rb");
        // A file that doesn't parse as a DER certificate is passed over.
        if ((store[count] = d2i_X509_bio(bio, NULL)) != NULL)
        {
            count++;
        }
        BIO_free(bio);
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
