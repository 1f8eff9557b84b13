/*
 * Holds the outcome of one store action as an event: its subject type, its action and its item
 * lists. A generic form retypes those lists to T.
 */
namespace quaritor.Neptune.Store;

public class StoreResult : IEvent
{
    public Type TypeSubject { get; set; } = null;
    public ActionType ActionType { get; set; }
    public List<object> Items { get; set; }
    /// <summary>
    /// Recomputed on each read by mapping every item through NeptuneId.Value; null when Items is
    /// null.
    /// </summary>
    public List<string> NIds => Items?.Select(x => NeptuneId.Value(x)).ToList();
    public List<object> Added { get; set; }
    public List<object> Updated { get; set; }
    public List<object> Deleted { get; set; }

    #region As
    public List<T> AddedAs<T>() => Added?.Cast<T>().ToList();
    public List<T> UpdatedAs<T>() => Updated?.Cast<T>().ToList();
    public List<T> DeletedAs<T>() => Deleted?.Cast<T>().ToList();



    #endregion As

    /// <summary>
    /// TypeSubject and EventId are not set here, so they stay null.
    /// </summary>
    public static StoreResult Create(ActionType actionType, List<object> items, List<object> added = null, List<object> updated = null, List<object> deleted = null)
    {
        return new StoreResult
        {
            ActionType = actionType,
            Items = items,
            Added = added,
            Updated = updated,
            Deleted = deleted
        };
    }
    public object EventId { get; set; } = null;
}

public class StoreResult<T> : StoreResult
{
    /// <summary>
    /// These new members hide the base ones, so an instance read through a StoreResult reference
    /// shows null TypeSubject, Items, Added, Updated, Deleted and NIds.
    /// </summary>
    public new Type TypeSubject => typeof(T);
    public new List<T> Items { get; set; }

    public List<TAs> ItemsAs<TAs>() => Items?.Cast<TAs>().ToList();
    public new List<T> Added { get; set; }
    public new List<T> Updated { get; set; }
    public new List<T> Deleted { get; set; }

    public static StoreResult<T> Create(ActionType actionType, List<T> items, List<T> added = null, List<T> updated = null, List<T> deleted = null)
    {
        return new StoreResult<T>
        {
            ActionType = actionType,
            Items = items,
            Added = added,
            Updated = updated,
            Deleted = deleted
        };
    }

    /// <summary>
    /// Copies ActionType and casts each list to T. Added, Updated and Deleted stay null where the
    /// source's are null, any item that is not a T makes the cast throw, and EventId is not copied.
    /// </summary>
    public static StoreResult<T> From(StoreResult storeResult)
    {
        return new StoreResult<T>
        {
            ActionType = storeResult.ActionType,
            Items = storeResult.Items.Cast<T>().ToList(),
            Added = storeResult.AddedAs<T>(),
            Updated = storeResult.UpdatedAs<T>(),
            Deleted = storeResult.DeletedAs<T>(),
        };
    }
}
