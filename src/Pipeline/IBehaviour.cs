namespace quaritor.Neptune.Pipeline;

/// <summary>
/// A pipeline step. Its public methods tagged with an action attribute (BehaviourCommit,
/// BehaviourGet or BehaviourDelete) take (context, PipeContext) and return a Task.
/// </summary>
public interface IBehaviour
{
}

/// <summary>
/// Runs before the untagged methods of the same action.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class PreBatchBehaviourAttribute : Attribute { }

/// <summary>
/// Runs after the untagged methods of the same action.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class PostBatchBehaviourAttribute : Attribute { }

/// <summary>
/// The behaviours of a pipeline, in the order they run.
/// </summary>
public class NeptunePipeline
{
    public List<IBehaviour> Behaviours { get; } = new List<IBehaviour>();

    public NeptunePipeline(params IBehaviour[] behaviours)
    {
        Behaviours.AddRange(behaviours);
    }
}
