/*
 * Encrypts and decrypts strings with an RSA key pair chosen by an integer Range, and creates and
 * stores a new 2048-bit pair the first time a Range is requested. Both public methods get the key
 * through GetRsaKeyAsync, load its PEM text into an RSA instance and use OAEP padding with SHA-1.
 * Ciphertext is exchanged as Base64 and plaintext as UTF-8. Either method catches any exception
 * and returns a result with Success = false and no Data.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using NETCore.Encrypt;
using Volo.Abp.Application.Services;

namespace IxvoLio.Abp.Platform.Encrypts;

/// <summary>
/// RSA非对称加密,需要前端引入 jsencrypt
/// </summary>
public class RsaAppService : ApplicationService, IRsaAppService
{
    /// <summary>
    /// Both methods look up the pair by the caller's Range, so encrypting and decrypting must pass
    /// the same Range to use the same pair.
    /// </summary>
    readonly IRsaKeyRepository _rsaKeyRepository;

    public RsaAppService(IRsaKeyRepository rsaKeyRepository)
    {
        _rsaKeyRepository = rsaKeyRepository;
    }

    private async Task<RsaKey> GetRsaKeyAsync(int range)
    {
        // When no pair exists for this range, a new one is generated and inserted. A decrypt call
        // for an unseen Range therefore gets a fresh pair that cannot open the given ciphertext,
        // and it ends with Success = false.
        var key = await _rsaKeyRepository.FindAsync(x => x.Range == range).ConfigureAwait(false);
        if (key == null)
        {
            //生成RSA秘钥对
            (string publicKey, string privateKey) = EncryptProvider.RSAToPem(false, 2048);

            //写入数据库
            key = await _rsaKeyRepository.InsertAsync(new RsaKey
            {
                PublicKey = publicKey,
                PrivateKey = privateKey,
                Range = range
            }).ConfigureAwait(false);
        }
        return key;
    }

    /// <summary>
    /// RSA私钥解密
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public async Task<RsaEncryptOutputDto> RsaDecryptAsync(RsaEncryptInputDto input)
    {
        try
        {
            var key = await GetRsaKeyAsync(input.Range).ConfigureAwait(false);

            //根据私钥初始化RSA
            var rsa = EncryptProvider.RSAFromPem(key.PrivateKey);
            // Input must be Base64. Malformed text throws FormatException, which is caught below
            // and reported as Success = false.
            var data = Convert.FromBase64String(input.Data);
            //参考：https://www.rfc-editor.org/rfc/rfc8017.html#section-9.4
            var decryptedBytes = rsa.Decrypt(data, RSAEncryptionPadding.OaepSHA1);
            var resultData = Encoding.UTF8.GetString(decryptedBytes);
            return new RsaEncryptOutputDto()
            {
                Success = true,
                Data = resultData
            };
        }
        catch (Exception)
        {
        }
        return new RsaEncryptOutputDto()
        {
            Success = false
        };
    }
    /// <summary>
    /// RSA公钥加密
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public async Task<RsaEncryptOutputDto> RsaEncryptAsync(RsaEncryptInputDto input)
    {
        try
        {
            var key = await GetRsaKeyAsync(input.Range).ConfigureAwait(false);
            var rsa = EncryptProvider.RSAFromPem(key.PublicKey);

            //参考：https://www.rfc-editor.org/rfc/rfc8017.html#section-9.4
            var encryptedBytes = rsa.Encrypt(Encoding.UTF8.GetBytes(input.Data), RSAEncryptionPadding.OaepSHA1);
            var resultData = Convert.ToBase64String(encryptedBytes);
            return new RsaEncryptOutputDto()
            {
                Success = true,
                Data = resultData
            };
        }
        catch
        {
        }
        return new RsaEncryptOutputDto()
        {
            Success = false
        };
    }
}
