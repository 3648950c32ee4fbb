// Stand-in for NETCore.Encrypt's EncryptProvider (not served here), on System.Security.Cryptography.
using System.Security.Cryptography;

namespace NETCore.Encrypt;

public static class EncryptProvider
{
    public static (string publicPem, string privatePem) RSAToPem(bool isPKCS8, int keySize)
    {
        using var rsa = RSA.Create(keySize);
        return (rsa.ExportSubjectPublicKeyInfoPem(), isPKCS8 ? rsa.ExportPkcs8PrivateKeyPem() : rsa.ExportRSAPrivateKeyPem());
    }

    public static RSA RSAFromPem(string pem)
    {
        var rsa = RSA.Create();
        rsa.ImportFromPem(pem);
        return rsa;
    }
}
