// A caller of the library: keeps books as JSON files in the folder given as the first argument,
// with a cache in front, through one store pipeline.
using quaritor.Neptune.Behaviours;
using quaritor.Neptune.Behaviours.Cache;
using quaritor.Neptune.Model;
using quaritor.Neptune.Pipeline;
using quaritor.Neptune.Store;
using quaritor.Neptune.Stores.Files;
using quaritor.Neptune.Stores.Memory;

// With no folder argument the books go to a fixed folder under the temp path, so files from
// earlier runs are still there.
var folder = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "neptune-example");
Directory.CreateDirectory(folder);
var cache = new NeptuneCache();
// The order the steps are listed in does not decide the order they run in: the cache fetch still
// runs before the store and the cache update after it.
var store = new NeptuneStorePipeline(new NeptunePipeline(
    new NeptuneObjectTimeUpdateBehaviour(),
    new CacheFetchBehaviour(cache),
    new NeptuneStoreBehavior(new JsonFileStore(folder)),
    new CacheUpdaterBehaviour(cache)));
// Only Book events reach this handler.
store.StoreObserver.Subscribe(typeof(Book), result => Console.WriteLine($"  event: {result.ActionType} {result.TypeSubject.Name} [{string.Join(", ", result.NIds)}]"));

var books = new List<Book> { new() { NId = "dune", Title = "Dune" }, new() { NId = "emma", Title = "Emma" } };
Print("commit", (await store.CommitAsync(books)).Items);
Print("get by id", (await store.GetAsync<Book>(new List<string> { "dune", "emma" })).Items);
// Null ids reads every stored book.
Print("get all", (await store.GetAsync<Book>(null!)).Items);
Print("delete", (await store.DeleteAsync<Book>(new List<string> { "emma" })).Items);
// Sorted because the order Directory.GetFiles returns is not fixed.
Console.WriteLine($"files in {folder}: {string.Join(", ", Directory.GetFiles(folder).Select(Path.GetFileName).Order())}");

static void Print(string action, List<Book> books) =>
    Console.WriteLine($"{action}: {string.Join(", ", books.Select(book => $"{book.NId} \"{book.Title}\" created {book.CreatedAt}"))}");

public class Book : NeptuneObject
{
    public string Title { get; set; } = string.Empty;
}
