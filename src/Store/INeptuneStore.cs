/*
 * Defines the store contract as four separate capabilities: commit, get, delete and listing ids.
 * They are joined into one interface that also exposes an observer of store results.
 */
namespace quaritor.Neptune.Store;

public interface INeptuneStore : ICommit, IGet, IDelete, IGetNIds
{
    public EventSubjectController<StoreResult> StoreObserver { get; }
}

public interface ICommit
{
    Task<StoreResult> CommitAsync(Type subjectType, List<object> items, params object[] otherData);
}

public interface IGet
{

    Task<StoreResult> GetAsync(Type subjectType, List<string> ids, params object[] props);

}

public interface IDelete
{
    Task<StoreResult> DeleteAsync(Type subjectType, List<string> ids, params object[] otherData);
}

public interface IGetNIds
{
    /// <summary>
    /// GetNIds comes in a generic form and a Type-based form, and implementers supply both.
    /// </summary>
    Task<List<string>> GetNIds<T>(params object[] otherData);
    Task<List<string>> GetNIds(Type subjectType, params object[] otherData);
}
