/*
 * Seeds one RSA key pair when the key repository is empty, so running the seeder again leaves
 * existing keys untouched. It generates 2048-bit PEM public and private keys and stores them with
 * Range 0.
 */
using NETCore.Encrypt;
using System.Threading.Tasks;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;

namespace IxvoLio.Abp.Platform.Encrypts;

public class RsaDataSeeder : IDataSeedContributor, ITransientDependency
{
    private readonly IRsaKeyRepository _rsaKeyRepository;
    public RsaDataSeeder(IRsaKeyRepository rsaKeyRepository)
    {
        _rsaKeyRepository = rsaKeyRepository;
    }
    public async Task SeedAsync(DataSeedContext context)
    {
        // Any existing row, whatever its Range, skips generation.
        if (await _rsaKeyRepository.GetCountAsync() == 0)
        {
            (string publicKey, string privateKey) = EncryptProvider.RSAToPem(false, 2048);
            await _rsaKeyRepository.InsertAsync(new RsaKey
            {
                PublicKey = publicKey,
                PrivateKey = privateKey,
                Range = 0
            });
        }
    }
}
