// Stand-in for ABP's Volo.Abp.Caching package (not served here): a typed cache over IMemoryCache.
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Caching.Memory;

namespace Volo.Abp.Caching;

public interface IDistributedCache<TCacheItem, TCacheKey> where TCacheItem : class
{
    Task<TCacheItem?> GetAsync(TCacheKey key);
    Task SetAsync(TCacheKey key, TCacheItem value, DistributedCacheEntryOptions options);
}

public class MemoryDistributedCache<TCacheItem, TCacheKey>(IMemoryCache cache) : IDistributedCache<TCacheItem, TCacheKey>
    where TCacheItem : class
{
    public Task<TCacheItem?> GetAsync(TCacheKey key) => Task.FromResult(cache.Get<TCacheItem>((typeof(TCacheItem), key)));

    public Task SetAsync(TCacheKey key, TCacheItem value, DistributedCacheEntryOptions options)
    {
        // Requires a relative expiration and keeps the object itself; ABP allows null options and
        // serializes items.
        cache.Set((typeof(TCacheItem), key), value, options.AbsoluteExpirationRelativeToNow!.Value);
        return Task.CompletedTask;
    }
}
