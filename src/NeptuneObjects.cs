namespace quaritor.Neptune;

/// <summary>
/// An object the stores keep: its id and its unix-second time stamps.
/// </summary>
public interface INeptuneObject
{
    string NId { get; set; }
    long CreatedAt { get; set; }
    long ModifiedAt { get; set; }
}

public static class NeptuneId
{
    public static string Value(object item) => ((INeptuneObject)item).NId;
}

public static class OtherDataUtils
{
    /// <summary>
    /// The first element that is a T, else the default.
    /// </summary>
    public static T? Get<T>(object[]? otherData) => otherData == null ? default : otherData.OfType<T>().FirstOrDefault();
}

public static class Logger
{
    public static void Debug(string message) => Console.Error.WriteLine($"DEBUG {message}");

    public static void Error(string message) => Console.Error.WriteLine($"ERROR {message}");
}
