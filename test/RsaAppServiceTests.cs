/*
 * Tests the RSA service on a fresh application. Encryption round-trips per range, and decrypting
 * with another range's key, or data that is no ciphertext, gives Success false rather than an
 * exception. Seeding twice leaves range 0 with a single key.
 */
using System.Threading.Tasks;
using Volo.Abp.Data;
using IxvoLio.Abp.Platform.Encrypts;
using Xunit;

namespace IxvoLio.Abp.Platform.Tests;

public class RsaAppServiceTests
{
    [Fact]
    public async Task Encrypts_and_decrypts_with_the_key_of_each_range()
    {
        await using var app = await PlatformTestApplication.CreateAsync();
        var rsa = app.Get<IRsaAppService>();

        var encrypted = await rsa.RsaEncryptAsync(new RsaEncryptInputDto { Range = 0, Data = "a secret text" });
        Assert.True(encrypted.Success);
        Assert.NotEqual("a secret text", encrypted.Data);
        var decrypted = await rsa.RsaDecryptAsync(new RsaEncryptInputDto { Range = 0, Data = encrypted.Data });
        Assert.True(decrypted.Success);
        Assert.Equal("a secret text", decrypted.Data);

        var fromRange5 = await rsa.RsaEncryptAsync(new RsaEncryptInputDto { Range = 5, Data = "range five" });
        Assert.Equal("range five", (await rsa.RsaDecryptAsync(new RsaEncryptInputDto { Range = 5, Data = fromRange5.Data })).Data);
        // Range 6 holds a different key than range 5, so the ciphertext does not decrypt there.
        Assert.False((await rsa.RsaDecryptAsync(new RsaEncryptInputDto { Range = 6, Data = fromRange5.Data })).Success);
        // Three keys, one each for ranges 0, 5 and 6, so the failed decrypt with range 6 also left
        // a key stored.
        Assert.Equal(3, await app.Get<IRsaKeyRepository>().GetCountAsync());
    }

    [Fact]
    public async Task Data_that_is_no_ciphertext_is_not_decrypted()
    {
        await using var app = await PlatformTestApplication.CreateAsync();
        var rsa = app.Get<IRsaAppService>();

        // Text that is not Base64 at all.
        Assert.False((await rsa.RsaDecryptAsync(new RsaEncryptInputDto { Data = "not base64!" })).Success);
        // Well-formed Base64 that no key produced.
        Assert.False((await rsa.RsaDecryptAsync(new RsaEncryptInputDto { Data = "AAECAwQFBgc=" })).Success);
    }

    [Fact]
    public async Task Seeding_gives_range_0_one_key()
    {
        await using var app = await PlatformTestApplication.CreateAsync();
        var seeder = app.Get<IDataSeeder>();

        await seeder.SeedAsync(new DataSeedContext());
        // The second seeding must not add a key; the single key below proves this.
        await seeder.SeedAsync(new DataSeedContext());

        var keys = await app.Get<IRsaKeyRepository>().GetListAsync(x => true);
        Assert.Equal(0, Assert.Single(keys).Range);
    }
}
