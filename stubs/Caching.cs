// Stand-in for ABP's Volo.Abp.Caching package (not served here): a typed cache over Microsoft's
// IDistributedCache (the memory one), its items serialized as JSON and its keys kept apart per item type.
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Distributed;

namespace Volo.Abp.Caching;

public interface IDistributedCache<TCacheItem> where TCacheItem : class
{
    Task<TCacheItem?> GetOrAddAsync(string key, Func<Task<TCacheItem>> factory);

    Task SetAsync(string key, TCacheItem value);

    Task RemoveAsync(string key);
}

public class DistributedCache<TCacheItem> : IDistributedCache<TCacheItem> where TCacheItem : class
{
    private readonly IDistributedCache _cache;

    public DistributedCache(IDistributedCache cache)
    {
        _cache = cache;
    }

    private static string NormalizeKey(string key) => typeof(TCacheItem).FullName + ":" + key;

    public async Task<TCacheItem?> GetOrAddAsync(string key, Func<Task<TCacheItem>> factory)
    {
        var bytes = await _cache.GetAsync(NormalizeKey(key));
        if (bytes != null)
        {
            return JsonSerializer.Deserialize<TCacheItem>(bytes);
        }
        var value = await factory();
        await SetAsync(key, value);
        return value;
    }

    public Task SetAsync(string key, TCacheItem value) => _cache.SetAsync(NormalizeKey(key), JsonSerializer.SerializeToUtf8Bytes(value));

    public Task RemoveAsync(string key) => _cache.RemoveAsync(NormalizeKey(key));
}
