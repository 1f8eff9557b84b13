namespace quaritor.Neptune.Pipeline;

public enum ProgressType
{
    Start
}

/// <summary>
/// Progress of one pipeline pass: how many of its behaviours have run, and its items.
/// </summary>
public class NeptunePipelineEvent
{
    /// <summary>
    /// The action attribute (BehaviourCommit, BehaviourGet or BehaviourDelete) of the pass.
    /// </summary>
    public Type ActionAttribute { get; set; } = null!;
    public ProgressType ProgressType { get; set; }
    public int CurrentProgress { get; set; }
    public int Total { get; set; }
    public List<object> Items { get; set; } = new List<object>();

    public static NeptunePipelineEvent Create<TAttribute>(ProgressType progressType, int currentProgress, int total, List<object> items) where TAttribute : Attribute =>
        new NeptunePipelineEvent
        {
            ActionAttribute = typeof(TAttribute),
            ProgressType = progressType,
            CurrentProgress = currentProgress,
            Total = total,
            Items = items
        };
}
