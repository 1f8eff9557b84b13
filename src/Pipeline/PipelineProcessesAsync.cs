using System.Reflection;

namespace quaritor.Neptune.Pipeline;

public static class PipelineProcessesAsync
{
    /// <summary>
    /// Calls every method of the pipeline's behaviours tagged with actionAttribute, one after
    /// another and awaited: first those tagged PreBatchBehaviour, then the untagged, then those
    /// tagged PostBatchBehaviour, each group in the pipeline's order. An exception in a step
    /// reaches the caller.
    /// </summary>
    public static async Task<PipelineResponse> ProcessPipelineOperation(Type actionAttribute, NeptunePipeline pipeline, BasePipelineContext context)
    {
        var pipeContext = new PipeContext();
        var steps = pipeline.Behaviours
            .SelectMany(behaviour => behaviour.GetType().GetMethods()
                .Where(method => method.IsDefined(actionAttribute))
                .Select(method => (Behaviour: behaviour, Method: method)))
            .OrderBy(step => step.Method.IsDefined(typeof(PreBatchBehaviourAttribute)) ? 0
                : step.Method.IsDefined(typeof(PostBatchBehaviourAttribute)) ? 2 : 1)
            .ToList();
        foreach (var (behaviour, method) in steps)
        {
            var result = method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, new object[] { context, pipeContext }, null);
            if (result is Task task)
            {
                await task;
            }
        }
        return new PipelineResponse(context, pipeContext);
    }
}
