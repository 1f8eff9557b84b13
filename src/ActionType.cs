namespace quaritor.Neptune;

/// <summary>
/// The store action that a result or an event reports.
/// </summary>
public enum ActionType
{
    Commit,
    Get,
    Delete
}
