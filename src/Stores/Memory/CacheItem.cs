/*
 * Wraps a cached object with its NeptuneId, its runtime type and the local time it was stored.
 * Also trims a type's cache to its size limit by evicting the entries stored earliest.
 */
using System;
using System.Linq;

namespace quaritor.Neptune.Stores.Memory
{

    public class CacheItem
    {
        public string NId = string.Empty;
        public Type? Type = null;
        public object? Item = null;
        public System.DateTime LastUpdated = System.DateTime.Now;
    }

    internal static class CacheUtils
    {
        public static CacheItem CreateCacheItem(object item)
        {
            return new CacheItem
            {
                NId = NeptuneId.Value(item),
                Type = item.GetType(),
                Item = item,
                LastUpdated = System.DateTime.Now
            };

        }

        public static string GetStoreId(object item)
        {
            return NeptuneId.Value(item);
        }

        internal static void PopOldestIfExceedsLimit(TypeNeptuneCache cache, TypeCacheBehaviour? behaviour)
        {
            // Types without a registered behaviour have no size limit.
            if (behaviour == null)
            {
                return;
            }
            // Trims to exactly CacheSize. With CacheSize 3 and 5 entries, 5 − 3 = 2 entries with
            // the earliest LastUpdated are removed; at 3 entries the count is 0 and nothing is
            // removed.
            if (behaviour.CacheSize <= cache.Count)
            {
                var count = cache.Count - behaviour.CacheSize;
                var oldEntries = cache.OrderBy(item => item.Value.LastUpdated).Take((int)count).ToList();
                foreach (var item in oldEntries)
                {
                    cache.Remove(item.Key);
                }
            }
        }
    }
}
