/*
 * Carries the subject type, items and ids of one CRUD request through a pipeline pass, on top of
 * the shared pipeline context.
 */
using quaritor.Neptune.Pipeline;

namespace quaritor.Neptune.Store;


public class CrudContext : BasePipelineContext, IItems
{
    public Type SubjectType { get; set; }

    public List<object> Items { get; set; } = new List<object>();

    public List<string> Ids { get; set; } = new List<string>();
    public CrudContext()
    {

    }
    public CrudContext(Type subjectType)
    {
        this.SubjectType = subjectType;
    }

    /// <summary>
    /// Copies ids into a fresh list, so later changes to the caller's list don't reach the context;
    /// a null list gives null Ids instead of an empty one.
    /// </summary>
    public CrudContext(Type subjectType, List<string> ids) { this.SubjectType = subjectType; if (ids == null) Ids = null; else Ids.AddRange(ids); }

    public CrudContext AddItems<T>(IEnumerable<T> items)
    {
        Items.AddRange(items.Cast<object>());
        return this;
    }

    /// <summary>
    /// Cast throws InvalidCastException if any item is not a T.
    /// </summary>
    public List<T> ItemsAs<T>() => Items.Cast<T>().ToList();
}
