/*
 * Describes a holder of a subject type, items and ids, with default casting and adding helpers,
 * and gives a plain implementation of it.
 */
namespace quaritor.Neptune.Store;

public interface IItems
{
    Type SubjectType { get; set; }
    List<object> Items { get; set; }
    List<string> Ids { get; set; }
    List<T> ItemsAs<T>() => Items.Cast<T>().ToList();
    /// <summary>
    /// Default members are reached only through an IItems reference, because BaseItems declares
    /// none of its own.
    /// </summary>
    void AddRange<T>(List<T> items) => Items.AddRange(items.Cast<object>());
}

public class BaseItems : IItems
{
    public List<object> Items { get; set; } = new List<object>();

    public Type SubjectType { get; set; } = typeof(object);

    public List<string> Ids { get; set; } = new List<string>();
}
