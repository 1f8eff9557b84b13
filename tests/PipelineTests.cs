/*
 * Runs store calls through pipelines, directly with CrudBehaviours and through
 * NeptuneStorePipeline, over a JSON file store and an in-memory cache. The tests check the order
 * steps run in, that a step's exception reaches the caller, returned items and events, time
 * stamping, cached items standing in for store reads, and a store pipeline nested as a step.
 */
using quaritor.Neptune.Behaviours;
using quaritor.Neptune.Behaviours.Cache;
using quaritor.Neptune.Pipeline;
using quaritor.Neptune.Store;
using quaritor.Neptune.Stores.Files;
using quaritor.Neptune.Stores.Memory;

namespace quaritor.Neptune.Tests;

public class PipelineTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test writes to its own empty temp
    /// folder.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

    [Fact]
    public async Task Steps_run_pre_batch_then_untagged_then_post_batch()
    {
        var cache = new NeptuneCache();
        // Note a is written straight to the file store while the cache stays empty, so only the
        // store step can supply it.
        await new JsonFileStore(_folder).CommitAsync(new List<Note> { Note.Of("a") });
        // Listed in the reverse of the order they must run in.
        var pipeline = new NeptunePipeline(new CacheUpdaterBehaviour(cache), new NeptuneStoreBehavior(new JsonFileStore(_folder)), new CacheFetchBehaviour(cache));

        var response = await CrudBehaviours.GetAsync<Note>(pipeline, new List<string> { "a" });

        // Messages come in the order the steps ran: the cache fetch first and the updater last,
        // although the pipeline lists them the other way round, because ProcessPipelineOperation
        // sorts pre-batch steps before untagged ones and post-batch steps after them.
        Assert.Collection(response.Messages,
            message => Assert.StartsWith("CacheProvider", message),
            message => Assert.StartsWith("Store[JsonFileStore]", message),
            message => Assert.StartsWith("CacheUpdaterProvider[BehaviourGet]", message));
        Assert.Equal("a", Assert.Single(response.ContextAs<CrudContext>().ItemsAs<Note>()).NId);
    }

    [Fact]
    public async Task An_exception_in_a_step_reaches_the_caller()
    {
        var pipeline = new NeptunePipeline(new NeptuneObjectTimeUpdateBehaviour());

        // A string is not an INeptuneObject, so the stamping step's cast fails;
        // DoNotWrapExceptions lets the InvalidCastException itself through instead of a
        // TargetInvocationException.
        await Assert.ThrowsAsync<InvalidCastException>(() => CrudBehaviours.CommitAsync(pipeline, new List<string> { "not a NeptuneObject" }));
    }

    [Fact]
    public async Task Store_pipeline_returns_the_items_and_reports_events()
    {
        var cache = new NeptuneCache();
        var store = new NeptuneStorePipeline(new NeptunePipeline(new NeptuneObjectTimeUpdateBehaviour(), new CacheFetchBehaviour(cache),
            new NeptuneStoreBehavior(new JsonFileStore(_folder)), new CacheUpdaterBehaviour(cache)));
        var progress = new List<string>();
        var heardByAll = new List<ActionType>();
        var heardBySubject = new List<ActionType>();
        store.PipelineEventObserver.Subscribe(e => progress.Add($"{e.ActionAttribute.Name} {e.CurrentProgress}/{e.Total}"));
        store.StoreObserver.Subscribe(result => heardByAll.Add(result.ActionType));
        // This listener hears only events raised with Note as their subject type, while the one
        // above hears every event.
        store.StoreObserver.Subscribe(typeof(Note), result => heardBySubject.Add(result.ActionType));

        var committed = await store.CommitAsync(new List<Note> { Note.Of("a"), Note.Of("b") });
        var byIds = await store.GetAsync<Note>(new List<string> { "b" });
        // The Type overload with no ids reads every Note.
        var all = await store.GetAsync(typeof(Note), null!);
        var deleted = await store.DeleteAsync<Note>(new List<string> { "a" });

        Assert.Equal(new[] { "a", "b" }, committed.Items.Select(n => n.NId));
        Assert.Equal("b", Assert.Single(byIds.Items).NId);
        Assert.Equal(new[] { "a", "b" }, all.NIds.Order());
        Assert.Equal("a", Assert.Single(deleted.Items).NId);
        Assert.False(File.Exists(Path.Combine(_folder, "Note_a.json")));
        // Only the first two progress events, those of the commit pass, are checked: 0 of the 4
        // behaviours at the start, then 4 of 4.
        Assert.Equal(new[] { "BehaviourCommitAttribute 0/4", "BehaviourCommitAttribute 4/4" }, progress.Take(2));
        // Each of the four calls raises one event with Note as its subject.
        Assert.Equal(new[] { ActionType.Commit, ActionType.Get, ActionType.Get, ActionType.Delete }, heardBySubject);
        Assert.Contains(ActionType.Get, heardByAll);
    }

    [Fact]
    public async Task Commit_stamps_one_time_for_the_batch_and_keeps_created_times()
    {
        var calls = 0;
        // The clock counts its calls and returns 100 on the first; both notes getting 100 shows it
        // is read once for the whole batch.
        var pipeline = new NeptunePipeline(new NeptuneObjectTimeUpdateBehaviour(() => ++calls * 100));
        var stamped = Note.Of("old");
        stamped.CreatedAt = 5;
        var fresh = Note.Of("new");

        await CrudBehaviours.CommitAsync(pipeline, new List<Note> { stamped, fresh });

        // A CreatedAt already set to 5 is kept and only ModifiedAt moves; the fresh note, still at
        // -1, gets 100 for both.
        Assert.Equal((5L, 100L), (stamped.CreatedAt, stamped.ModifiedAt));
        Assert.Equal((100L, 100L), (fresh.CreatedAt, fresh.ModifiedAt));
    }

    [Fact]
    public async Task Get_takes_cached_items_and_reads_only_the_rest_from_the_store()
    {
        await new JsonFileStore(_folder).CommitAsync(new List<Note> { Note.Of("a", "file"), Note.Of("b", "file") });
        var cache = new NeptuneCache();
        await cache.CommitAsync(new List<Note> { Note.Of("a", "cached") });
        var pipeline = new NeptunePipeline(new CacheFetchBehaviour(cache), new NeptuneStoreBehavior(new JsonFileStore(_folder)), new CacheUpdaterBehaviour(cache));

        // No ids: the store step asks the store for all of its ids.
        var response = await CrudBehaviours.GetAsync<Note>(pipeline, null!);

        // Note a comes from the cache with its cached text, and only b is read from the file.
        Assert.Equal(new[] { "a cached", "b file" }, response.ContextAs<CrudContext>().ItemsAs<Note>().Select(n => $"{n.NId} {n.Text}"));
        // The cache held one of the two ids, so one id is left for the store.
        Assert.Contains(response.Messages, m => m.Contains("IdsToGetFromStore[1]"));
        // After the pass the cache holds b as well, put there once the store had read it.
        Assert.Equal(new[] { "a", "b" }, (await cache.GetNIds<Note>()).Order());
    }

    [Fact]
    public async Task Store_pipeline_as_a_step_runs_its_own_pipeline()
    {
        var inner = new NeptuneStorePipeline(new NeptunePipeline(new NeptuneStoreBehavior(new JsonFileStore(_folder))));
        // The store pipeline sits in the outer pipeline as one of its behaviours, so the outer
        // commit runs the inner pipeline and reaches its file store.
        var outer = new NeptunePipeline(new NeptuneObjectTimeUpdateBehaviour(), inner);

        await CrudBehaviours.CommitAsync(outer, new List<Note> { Note.Of("a") });

        // Files are named by type and id.
        Assert.True(File.Exists(Path.Combine(_folder, "Note_a.json")));
    }
}
