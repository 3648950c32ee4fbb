// Stand-in for NETCore.Encrypt's EncryptProvider (not served here), on System.Security.Cryptography.
using System.Security.Cryptography;

namespace NETCore.Encrypt;

public static class EncryptProvider
{
    /// <summary>A new key pair as PEM text: the public key, and the private key in PKCS#8 or else PKCS#1.</summary>
    public static (string publicPem, string privatePem) RSAToPem(bool isPKCS8, int keySize)
    {
        using var rsa = RSA.Create(keySize);
        return (rsa.ExportSubjectPublicKeyInfoPem(), isPKCS8 ? rsa.ExportPkcs8PrivateKeyPem() : rsa.ExportRSAPrivateKeyPem());
    }

    /// <summary>An RSA with the (public or private) key of the PEM text.</summary>
    public static RSA RSAFromPem(string pem)
    {
        var rsa = RSA.Create();
        rsa.ImportFromPem(pem);
        return rsa;
    }
}
