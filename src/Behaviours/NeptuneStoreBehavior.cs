/*
 * Passes the pipeline's commit, get and delete steps to one wrapped store and records a message
 * for each. The get step only asks the store for ids not already among the context's items, so
 * items put there by earlier steps are not fetched again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using quaritor.Neptune.Pipeline;
using quaritor.Neptune.Store;

namespace quaritor.Neptune.Behaviours
{
    /// <summary>
    /// Pipeline steps that pass commit, get and delete to the wrapped store.
    /// </summary>
    public class NeptuneStoreBehavior : IBehaviour
    {
        private readonly INeptuneStore _store;
        public NeptuneStoreBehavior(INeptuneStore store)
        {
            _store = store;
        }

        [BehaviourCommit]
        public async Task CommitAsync(CrudContext context, PipeContext pipeContext)
        {
            await _store.CommitAsync(context.SubjectType, context.Items);
            // Added after the await, so it appears only when the store commit did not throw.
            pipeContext.AddMessage($"Committed[{context.SubjectType.Name}] Count[{context.Items.Count}]");
        }

        [BehaviourGet]
        public async Task GetAsync(CrudContext context, PipeContext pipeContext)
        {
            // These are the ids of items already loaded. For Ids [a,b,c] with b loaded, only [a,c]
            // go to the store; Except also drops duplicate ids.
            var knownItemIds = context.Items.Select(NeptuneId.Value).ToList();
            var idsToWorkWith = context.Ids ?? new List<string>();
            if (context.Ids == null)
            {
                // With no explicit ids, the store supplies the full id list, and the context's
                // PropData is passed as extra data.
                idsToWorkWith = await _store.GetNIds(context.SubjectType, context.PropData);
            }
            var idsToGet = idsToWorkWith.Except(knownItemIds).ToList();
            var result = await _store.GetAsync(context.SubjectType, idsToGet).ConfigureAwait(false);
            if (result == null || result.Items == null)
            {
                // A null result ends the step without logging a message.
                return;
            }
            context.Items.AddRange(result.Items);
            pipeContext.AddMessage($"Store[{_store.GetType().Name}] FromStore[{result?.Items?.Count}] IdsToWorkWith[{idsToWorkWith?.Count ?? -1}] KnownItemsIds[{knownItemIds.Count}] IdsToGetFromStore[{idsToGet?.Count ?? -1}]");
        }

        [BehaviourDelete]
        public async Task DeleteAsync(CrudContext context, PipeContext pipeContext)
        {

            var result = await _store.DeleteAsync(context.SubjectType, context.Ids).ConfigureAwait(false);
            // Deleted objects are added to Items so later steps can see them; a null result adds
            // nothing.
            context.Items.AddRange(result?.Deleted ?? new List<object>());
            pipeContext.AddMessage($"Deleted[{context.SubjectType.Name}] Result.Deleted[{result?.Deleted?.Count ?? 0}]");
        }

    }
}
