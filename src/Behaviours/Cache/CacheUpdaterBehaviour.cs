/*
 * After a get batch or a commit batch, writes the context's items into the in-memory cache. This
 * resets each item's age and may evict the oldest entries of that type.
 */
using System.Threading.Tasks;
using quaritor.Neptune.Stores.Memory;
using quaritor.Neptune.Pipeline;
using quaritor.Neptune.Store;

namespace quaritor.Neptune.Behaviours.Cache
{
    public class CacheUpdaterBehaviour : IBehaviour
    {


        private readonly NeptuneCache _cache;
        public CacheUpdaterBehaviour(NeptuneCache cache)
        {
            _cache = cache;
        }

        [BehaviourGet]
        [PostBatchBehaviour]
        public Task GetAsync(IItems context, PipeContext pipeContext)
        {
            // The message is added before the cache write. The cache task is returned directly, so
            // the pipeline awaits the write itself.
            pipeContext.AddMessage($"CacheUpdaterProvider[BehaviourGet]: Updated cache with {context.Items.Count} items");
            return _cache.CommitAsync(context.SubjectType, context.Items);
        }

        [BehaviourCommit]
        [PostBatchBehaviour]
        public Task CommitAsync(IItems context, PipeContext pipeContext)
        {
            pipeContext.AddMessage($"CacheUpdaterProvider[BehaviourCommit]: Updated cache with {context.Items.Count} items");
            return _cache.CommitAsync(context.SubjectType, context.Items);
        }
    }
}
