/*
 * Before the batch runs, looks up the context's ids in the in-memory cache, adds any hits to the
 * context and logs how many were found.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using quaritor.Neptune.Stores.Memory;
using quaritor.Neptune.Pipeline;
using quaritor.Neptune.Store;

namespace quaritor.Neptune.Behaviours.Cache
{

    public class CacheFetchBehaviour : IBehaviour
    {


        private readonly NeptuneCache _cache;
        public CacheFetchBehaviour(NeptuneCache cache)
        {
            _cache = cache;
        }


        [BehaviourGet]
        [PreBatchBehaviour]
        public Task GetAsync(CrudContext context, PipeContext pipeContext)
        {
            var ids = context.Ids;
            var items = new List<object>();
            // Blocks on the cache lookup. A null Items list adds nothing, and with no ids the
            // cache returns every unexpired item of the type.
            _cache.GetAsync(context.SubjectType, ids).Result.Items?.ForEach(item => items.Add(item));
            context.AddItems(items);
            // Shows hits over requested ids, such as [2/5]; when the context has no ids the total
            // reads -1.
            pipeContext.AddMessage($"CacheProvider: Found [{items.Count}/{ids?.Count ?? -1}] items in cache");
            return Task.CompletedTask;
        }
    }
}
