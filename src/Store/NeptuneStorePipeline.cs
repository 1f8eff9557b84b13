/*
 * Exposes a NeptunePipeline as a store. Each Commit, Get or Delete call publishes a start event,
 * runs the matching CrudBehaviours operation on the pipeline, then publishes an end event and a
 * StoreResult. The Async store methods call these, build a second StoreResult from the response's
 * CrudContext, publish it and return it; their generic forms convert it with StoreResult<T>.From.
 * The three attribute-tagged methods at the end take a CrudContext and forward its fields to
 * Commit, Delete and Get.
 */
using quaritor.Neptune.Pipeline;

namespace quaritor.Neptune.Store;

public class NeptuneStorePipeline : INeptuneStore, IBehaviour
{
    /// <summary>
    /// Its Behaviours.Count is the total used for progress in every pipeline event.
    /// </summary>
    public readonly NeptunePipeline Pipeline;
    public EventSubjectController<StoreResult> StoreObserver { get; private set; } = new EventSubjectController<StoreResult>();
    /// <summary>
    /// Each call sends one NeptunePipelineEvent instance twice and changes it in place between the
    /// sends, so a subscriber that keeps the reference sees the end state.
    /// </summary>
    public readonly EventSubjectController<NeptunePipelineEvent> PipelineEventObserver = new EventSubjectController<NeptunePipelineEvent>();

    public NeptuneStorePipeline(NeptunePipeline pipeline)
    {
        this.Pipeline = pipeline;
    }


    #region Cruds
    public async Task<PipelineResponse> Commit(Type subjectType, List<object> objs, params object[] propData)
    {
        // A null list becomes an empty one for the start event only; the commit itself still gets
        // objs as passed.
        var npe = NeptunePipelineEvent.Create<BehaviourCommitAttribute>(ProgressType.Start, 0, Pipeline.Behaviours.Count, objs?.ToList() ?? new List<object>());
        PipelineEventObserver.Invoke(subjectType, npe);
        var response = await CrudBehaviours.CommitAsync(Pipeline, subjectType, objs, propData);
        // With three behaviours, for example, CurrentProgress goes from 0 straight to 3, with no
        // steps in between.
        npe.CurrentProgress = Pipeline.Behaviours.Count;
        // After the pass, the event's Items become the context's items rather than the input list.
        npe.Items = response.ContextAs<CrudContext>().Items;
        PipelineEventObserver.Invoke(subjectType, npe);
        StoreObserver.Invoke(subjectType, new StoreResult
        {
            ActionType = ActionType.Commit,
            TypeSubject = subjectType,
            Items = response.ContextAs<CrudContext>().Items,
        });
        return response;

    }

    public async Task<PipelineResponse> Get<T>(List<string> ids, params object[] propData) => await Get(typeof(T), ids, propData);

    public async Task<PipelineResponse> Get(Type type, List<string> ids, params object[] propData)
    {
        // The start event carries the requested ids as objects, and the end event carries whatever
        // items the response context holds.
        var npe = NeptunePipelineEvent.Create<BehaviourGetAttribute>(ProgressType.Start, 0, Pipeline.Behaviours.Count, ids?.Cast<object>().ToList() ?? new List<object>());
        PipelineEventObserver.Invoke(type, npe);
        var response = await CrudBehaviours.GetAsync(Pipeline, type, ids, propData);
        npe.CurrentProgress = Pipeline.Behaviours.Count;
        npe.Items = response.ContextAs<CrudContext>().Items;
        PipelineEventObserver.Invoke(type, npe);
        StoreObserver.Invoke(type, new StoreResult
        {
            ActionType = ActionType.Get,
            TypeSubject = type,
            Items = response.ContextAs<CrudContext>().Items,
        });
        return response;
    }

    public async Task<PipelineResponse> Delete<T>(List<string> ids, params object[] propData) => await Delete(typeof(T), ids, propData);

    public async Task<PipelineResponse> Delete(Type type, List<string> ids, params object[] propData)
    {
        // As in Get, the start event lists the ids and the end event lists the context's items.
        var npe = NeptunePipelineEvent.Create<BehaviourDeleteAttribute>(ProgressType.Start, 0, Pipeline.Behaviours.Count, ids.Cast<object>().ToList());
        PipelineEventObserver.Invoke(type, npe);
        var response = await CrudBehaviours.DeleteAsync(Pipeline, type, ids, propData);
        npe.CurrentProgress = Pipeline.Behaviours.Count;
        npe.Items = response.ContextAs<CrudContext>().Items;
        PipelineEventObserver.Invoke(type, npe);
        StoreObserver.Invoke(type, new StoreResult
        {
            ActionType = ActionType.Delete,
            TypeSubject = type,
            Items = response.ContextAs<CrudContext>().Items

        });
        return response;
    }

    #endregion Cruds

    #region Store

    public async Task<StoreResult<T>> CommitAsync<T>(List<T> items, params object[] propData)
    {
        // The items are cast to object into a new list, so the caller's List<T> itself is not
        // passed on.
        var result = await CommitAsync(typeof(T), items.Cast<object>().ToList(), propData);
        return StoreResult<T>.From(result);
    }
    public async Task<StoreResult> CommitAsync(Type subjectType, List<object> items, params object[] propData)
    {
        // StoreObserver fires twice per call, once inside Commit and once below. Items are the
        // pass's own; Added and Updated echo the input list.
        var response = await Commit(subjectType, items, propData);
        var result = new StoreResult
        {
            ActionType = ActionType.Commit,
            TypeSubject = subjectType,
            Items = response.ContextAs<CrudContext>().Items,
            Added = items,
            Updated = items,
        };
        StoreObserver.Invoke(result);
        return result;

    }

    public async Task<StoreResult<T>> DeleteAsync<T>(List<string> ids, params object[] propData)
    {
        var result = await DeleteAsync(typeof(T), ids, propData);
        return StoreResult<T>.From(result);
    }
    public async Task<StoreResult> DeleteAsync(Type subjectType, List<string> ids, params object[] propData)
    {
        var response = await Delete(subjectType, ids, propData);
        // Deleted is set to the items the context holds after the pass, not to the ids that were
        // asked for.
        var result = new StoreResult
        {
            ActionType = ActionType.Delete,
            TypeSubject = subjectType,
            Items = response.ContextAs<CrudContext>().Items,
            Deleted = response.ContextAs<CrudContext>().Items
        };
        StoreObserver.Invoke(result);
        return result;
    }

    public async Task<StoreResult<T>> GetAsync<T>(List<string> ids, params object[] propData)
    {
        var result = await GetAsync(typeof(T), ids, propData);
        return StoreResult<T>.From(result);
    }

    public async Task<StoreResult> GetAsync(Type subjectType, List<string> ids, params object[] propData)
    {
        var response = await Get(subjectType, ids, propData);
        // Get results set only Items; Added, Updated and Deleted stay null.
        var result = new StoreResult
        {
            ActionType = ActionType.Get,
            TypeSubject = subjectType,
            Items = response.ContextAs<CrudContext>().Items,
        };
        // As in CommitAsync, StoreObserver gets two results per call: one from Get and this one.
        StoreObserver.Invoke(result);
        return result;
    }

    public Task<List<string>> GetNIds<T>(params object[] propData) => Task.FromResult(new List<string>());
    public Task<List<string>> GetNIds(Type subjectType, params object[] propData) => Task.FromResult(new List<string>());
    #endregion Store

    #region Behaviours

    /// <summary>
    /// Carries the commit attribute that CrudBehaviours.CommitAsync passes to the pipeline. It
    /// reads SubjectType, Items and PropData from the context and runs Commit with them.
    /// </summary>
    [BehaviourCommit]
    public Task CommitAsync(CrudContext context, PipeContext pipeContext) => this.Commit(context.SubjectType, context.Items, context.PropData);

    /// <summary>
    /// Forwards Ids rather than Items. The PipelineResponse from Delete is dropped, because the
    /// return type is plain Task.
    /// </summary>
    [BehaviourDelete]
    public Task DeleteAsync(CrudContext context, PipeContext pipeContext) => this.Delete(context.SubjectType, context.Ids, context.PropData);

    /// <summary>
    /// Forwards the same way for get; none of these three methods uses pipeContext.
    /// </summary>
    [BehaviourGet]
    public Task GetAsync(CrudContext context, PipeContext pipeContext) => this.Get(context.SubjectType, context.Ids, context.PropData);
    #endregion Behaviours
}
