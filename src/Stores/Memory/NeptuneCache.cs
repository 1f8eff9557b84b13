/*
 * Keeps items in memory, with one concurrent dictionary per subject type keyed by NeptuneId, and
 * serves the same commit, get, delete and id-listing calls as the file store. A type may have a
 * registered behaviour that sets how long entries stay valid and how many are kept. Expiry is
 * checked only when entries are read, and the size limit is applied after each add. The async
 * methods do their work synchronously and return completed tasks.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using quaritor.Neptune.Store;

namespace quaritor.Neptune.Stores.Memory
{
    public class NeptuneCache : INeptuneStore, ICommit, IGet, IDelete, IGetNIds
    {

        private readonly ConcurrentDictionary<Type, TypeNeptuneCache> _caches;
        /// <summary>
        /// A plain dictionary filled only in the constructor; a later behaviour for the same Type
        /// replaces an earlier one.
        /// </summary>
        private readonly Dictionary<Type, TypeCacheBehaviour> _behaviours;
        public EventSubjectController<StoreResult> StoreObserver { get; private set; } = new EventSubjectController<StoreResult>();


        public NeptuneCache(params TypeCacheBehaviour[] behaviours)
        {
            _caches = new ConcurrentDictionary<Type, TypeNeptuneCache>();
            _behaviours = new Dictionary<Type, TypeCacheBehaviour>();
            foreach (var behaviour in behaviours)
            {
                AddBehaviour(behaviour);
            }
        }

        public void Add<T>(T item)
        {
            // Files the item under its runtime type, not T, so a derived object goes into its own
            // type's cache.
            Add(item: item, itemType: item.GetType());
        }

        public void Add(object item, Type itemType)
        {
            var cache = GetCache(itemType);
            // Re-adding an existing id replaces the entry and resets its LastUpdated, so it counts
            // as newest for eviction.
            cache[CacheUtils.GetStoreId(item)] = CacheUtils.CreateCacheItem(item);
            CacheUtils.PopOldestIfExceedsLimit(cache, GetBehaviour(itemType));
        }


        public void AddRange(IEnumerable<object> items)
        {
            // Uses the first item's runtime type for all items; an empty sequence makes First
            // throw.
            AddRange(items, items.First().GetType());
        }

        public void AddRange(IEnumerable<object> items, Type itemType)
        {
            var cache = GetCache(itemType);
            for (var i = 0; i < items.Count(); i++)
            {
                var item = items.ElementAt(i);
                cache[CacheUtils.GetStoreId(item)] = CacheUtils.CreateCacheItem(item);
            }
            // The limit is applied once after the whole range. A batch larger than CacheSize
            // therefore loses its own earliest-stamped items.
            CacheUtils.PopOldestIfExceedsLimit(cache, GetBehaviour(itemType));
        }

        public List<object> Get(Type subjectType, List<string>? ids, params object[] otherData)
        {
            var cache = GetCache(subjectType);
            var result = new List<object>();
            // A null ids list means every cached id of the type.
            var idsWType = ids ?? cache.Keys.Cast<string>().ToList();
            var keysToRemoveBecauseTheyWereExpired = new List<object>();
            Logger.Debug($"{nameof(NeptuneCache)}.{nameof(Get)}[{subjectType.Name}]: KnownTypeIdCount[{idsWType.Count}] CacheMemoryCount[{cache.Count}]");
            foreach (var id in idsWType)
            {
                if (cache.TryGetValue(id, out var item))
                {
                    var behaviour = GetBehaviour(subjectType);
                    // Without a registered behaviour the limit is Int32.MaxValue seconds, so
                    // entries in effect never expire. A behaviour left at its default of 0 expires
                    // anything stored more than 0 seconds ago.
                    int cacheDurationForItemType = behaviour?.CacheDurationsSec ?? Int32.MaxValue;
                    var secondsSinceLastUpdated = (DateTime.Now - item.LastUpdated).TotalSeconds;
                    // With a 60-second limit, an entry stored 75 seconds ago is skipped and queued
                    // for removal, while one stored 30 seconds ago is returned.
                    if (secondsSinceLastUpdated > cacheDurationForItemType)
                    {
                        keysToRemoveBecauseTheyWereExpired.Add(id);
                        Logger.Debug($"{nameof(NeptuneCache)}.{nameof(GetAsync)}: Removing expired item {id} {secondsSinceLastUpdated} {cacheDurationForItemType}");
                        continue;

                    }
                    // Ids absent from the cache are ignored, so the result can be shorter than ids
                    // and follows their order.
                    result.Add(item.Item);
                }
            }

            foreach (var key in keysToRemoveBecauseTheyWereExpired)
            {
                cache.Remove(key);
            }
            return result;
        }

        public void Clear()
        {
            // Empties each type's entries but keeps the per-type dictionaries and the registered
            // behaviours.
            foreach (var cache in _caches.Values)
            {
                cache.Clear();
            }
        }

        /// <summary>
        /// The check and the insert are one step, so two racing first calls share one cache.
        /// </summary>
        private TypeNeptuneCache GetCache(Type type)
        {
            return _caches.GetOrAdd(type, _ => new TypeNeptuneCache());
        }

        private void AddBehaviour(TypeCacheBehaviour behaviour)
        {
            _behaviours[behaviour.Type] = behaviour;
        }

        private TypeCacheBehaviour? GetBehaviour(Type type)
        {
            if (_behaviours.TryGetValue(type, out var behaviour))
            {
                return behaviour;
            }
            return null;
        }

        public async Task<StoreResult<T>> CommitAsync<T>(List<T> items, params object[] otherData)
        {
            var result = await CommitAsync(typeof(T), items.Cast<object>().ToList(), otherData);
            return StoreResult<T>.From(result);
        }

        public Task<StoreResult> CommitAsync(Type subjectType, List<object> items, params object[] otherData)
        {
            var cache = GetCache(subjectType);
            // Added and updated are worked out before AddRange, so they reflect what was in the
            // cache before this commit.
            var result = StoreResult.Create(
                actionType: ActionType.Commit,
                items: items,
                added: items.Where(item => !cache.ContainsKey(CacheUtils.GetStoreId(item))).ToList(),
                updated: items.Where(item => cache.ContainsKey(CacheUtils.GetStoreId(item))).ToList());
            result.TypeSubject = subjectType;
            // Items are filed under subjectType and the size limit is applied afterwards, so the
            // added and updated lists can name items that are then evicted.
            AddRange(items, subjectType);
            return Task.FromResult(result);
        }

        public async Task<StoreResult<T>> DeleteAsync<T>(List<string> ids, params object[] otherData)
        {
            var result = await DeleteAsync(typeof(T), ids, otherData);
            return StoreResult<T>.From(result);
        }


        public Task<StoreResult> DeleteAsync(Type subjectType, List<string>? ids, params object[] otherData)
        {
            var cache = GetCache(subjectType);
            // A null ids list deletes every entry of the type.
            ids ??= cache.Keys.Cast<string>().ToList();
            // Removed objects are collected first so the result can return them; ids not in the
            // cache contribute nothing and removing them does nothing.
            var deleted = cache
                .Where(item => ids.Contains(item.Key))
                .Select(item => item.Value.Item)
                .ToList();
            var result = StoreResult.Create(actionType: ActionType.Delete, items: deleted, deleted: deleted);
            foreach (var id in ids)
            {
                cache.Remove(id);
            }
            return Task.FromResult(result);
        }

        public async Task<StoreResult<T>> GetAsync<T>(List<string>? ids, params object[] otherData)
        {
            var result = await GetAsync(typeof(T), ids, otherData);
            return StoreResult<T>.From(result);
        }

        public Task<StoreResult> GetAsync(Type subjectType, List<string>? ids, params object[] otherData)
        {
            var result = new StoreResult();
            // Goes through Get, so reading also drops expired entries.
            result.Items = Get(subjectType, ids, otherData);
            Logger.Debug($"{nameof(NeptuneCache)}.{nameof(GetAsync)}: Items in result.Items[{result.Items.Count}]");
            return Task.FromResult(result);
        }

        public Task<List<string>> GetNIds<T>(params object[] otherData)
        {
            return GetNIds(typeof(T), otherData);
        }

        public Task<List<string>> GetNIds(Type subjectType, params object[] otherData)
        {
            // Lists every cached id, including entries that have expired but have not been read
            // since.
            return Task.FromResult(GetCache(subjectType).Keys.Cast<string>().ToList());
        }


    }


    /// <summary>
    /// Per-type settings: CacheDurationsSec is the age in seconds an entry may reach before a read
    /// drops it, and CacheSize is the most entries kept after an add.
    /// </summary>
    public class TypeCacheBehaviour
    {
        public Type Type { get; set; } = null!;
        public int CacheDurationsSec { get; set; } = 0;
        public uint CacheSize { get; set; } = uint.MaxValue;
    }

    /// <summary>
    /// A cache for the items of a specific type
    /// </summary>
    public class TypeNeptuneCache : ConcurrentDictionary<object, CacheItem>
    {
        /// <summary>
        /// Removing an id that is not present does nothing.
        /// </summary>
        public void Remove(object id)
        {
            TryRemove(id, out _);
        }
    }
}
