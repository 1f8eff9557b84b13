/*
 * Builds a CrudContext for a commit, get or delete request and hands it, with the matching
 * behaviour attribute type, to PipelineProcessesAsync.ProcessPipelineOperation on the given
 * pipeline, returning that call's PipelineResponse. The generic overloads only turn TSubject into
 * a Type and forward. Commit fills the context's Items, while get and delete fill its Ids.
 */
using quaritor.Neptune.Pipeline;

namespace quaritor.Neptune.Store
{
    /// <summary>
    /// Static functions that behaviours must have
    /// </summary>
    public static class CrudBehaviours
    {
        public static Task<PipelineResponse> CommitAsync<TSubject>(NeptunePipeline pipeline, List<TSubject> items, params object[] propData) =>
            CommitAsync(pipeline, typeof(TSubject), items.Cast<object>().ToList(), propData);

        public static async Task<PipelineResponse> CommitAsync(NeptunePipeline pipeline, Type subjectType, List<object> items, params object[] propData)
        {
            // AddItems copies the items into the context's own list and returns that same context,
            // so the initializer and the add form one expression; propData is wrapped once in
            // PropData.
            var context = new CrudContext(subjectType) { PropData = new PropData(propData) }.AddItems<object>(items);
            return await PipelineProcessesAsync.ProcessPipelineOperation(typeof(BehaviourCommitAttribute), pipeline, context);

        }

        public static Task<PipelineResponse> GetAsync<TSubject>(NeptunePipeline pipeline, List<string> ids, params object[] propData) =>
            GetAsync(pipeline, typeof(TSubject), ids, propData);        

        public static async Task<PipelineResponse> GetAsync(NeptunePipeline pipeline, Type subjectType, List<string> ids, params object[] propData)
        {
            // Items starts empty here; callers such as NeptuneStorePipeline read the Items of the
            // response's context after the pass.
            var context = new CrudContext(subjectType, ids) { PropData = new PropData(propData) };
            return await PipelineProcessesAsync.ProcessPipelineOperation(typeof(BehaviourGetAttribute), pipeline, context);

        }

        public static async Task<PipelineResponse> DeleteAsync<TSubject>(NeptunePipeline pipeline, List<string> ids, params object[] propData) =>
            await DeleteAsync(pipeline, typeof(TSubject), ids, propData);

        public static async Task<PipelineResponse> DeleteAsync(NeptunePipeline pipeline, Type type, List<string> ids, params object[] propData)
        {
            var context = new CrudContext(type, ids) { PropData = new PropData(propData) };
            return await PipelineProcessesAsync.ProcessPipelineOperation(typeof(BehaviourDeleteAttribute), pipeline, context);
        }

    }

}
