namespace quaritor.Neptune.Pipeline;

/// <summary>
/// The objects given to a CRUD call, carried to the behaviours; it converts back to the object[]
/// that the stores take as their other data.
/// </summary>
public class PropData
{
    public object[] Data { get; }

    public PropData(params object[] data)
    {
        Data = data;
    }

    public static implicit operator object[](PropData propData) => propData.Data;
}

public class BasePipelineContext
{
    public PropData PropData { get; set; } = new PropData();
}

/// <summary>
/// What the steps of one pass say, collected for the caller.
/// </summary>
public class PipeContext
{
    public List<string> Messages { get; } = new List<string>();

    public void AddMessage(string message) => Messages.Add(message);
}

public class PipelineResponse
{
    public BasePipelineContext Context { get; }
    public List<string> Messages { get; }

    public PipelineResponse(BasePipelineContext context, PipeContext pipeContext)
    {
        Context = context;
        Messages = pipeContext.Messages;
    }

    public T ContextAs<T>() where T : BasePipelineContext => (T)Context;
}
