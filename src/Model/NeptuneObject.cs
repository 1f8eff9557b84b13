namespace quaritor.Neptune.Model;

/// <summary>
/// Base model class. A new object is never stamped: CreatedAt and ModifiedAt start at -1.
/// </summary>
public class NeptuneObject : INeptuneObject
{
    public string NId { get; set; } = string.Empty;
    public long CreatedAt { get; set; } = -1;
    public long ModifiedAt { get; set; } = -1;
}
