/*
 * Tests each store on its own: the JSON file store over a temp folder, the in-memory cache with
 * its added and updated lists, expiry and size limit, the web store against a local HTTP listener,
 * and the SQL query fragments. Results that a store may return in any order are sorted before they
 * are compared.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using quaritor.Neptune.Store;
using quaritor.Neptune.Stores.Files;
using quaritor.Neptune.Stores.Memory;
using quaritor.Neptune.Stores.Web;

namespace quaritor.Neptune.Tests;

public class StoreTests
{
    [Fact]
    public async Task Json_file_store_commits_gets_lists_and_deletes()
    {
        // A fresh folder, so no other test's files show up in the listings.
        var folder = Directory.CreateTempSubdirectory().FullName;
        var store = new JsonFileStore(folder);

        await store.CommitAsync(new List<Note> { Note.Of("a", "first") });
        // A subtype committed as its base type is named for, and read back by, the base type.
        await store.CommitAsync(typeof(Note), new List<object> { new SpecialNote { NId = "b" } });
        // Another type's file in the same folder.
        await store.CommitAsync(new List<SpecialNote> { new SpecialNote { NId = "c" } });

        // The saved JSON is indented, with each property on its own line.
        Assert.Contains("\n  \"Text\": \"first\"", File.ReadAllText(Path.Combine(folder, "Note_a.json")));
        // The unknown id is left out, and the items come back in the order asked for.
        Assert.Equal(new[] { "a", "b" }, (await store.GetAsync<Note>(new List<string> { "a", "b", "missing" })).Items.Select(n => n.NId));
        Assert.Equal(new[] { "a", "b" }, (await store.GetAsync<Note>(null)).Items.Select(n => n.NId).Order());
        Assert.Equal(new[] { "a", "b" }, (await store.GetNIds<Note>()).Order());

        var deleted = await store.DeleteAsync<Note>(new List<string> { "a" });

        // A delete reports the removed items in both Deleted and Items.
        Assert.Equal("a", Assert.Single(deleted.Deleted).NId);
        Assert.Equal("a", Assert.Single(deleted.Items).NId);
        Assert.False(File.Exists(Path.Combine(folder, "Note_a.json")));
        // No ids deletes every file of the type, as a get with no ids reads them all.
        Assert.Equal("b", Assert.Single((await store.DeleteAsync<Note>(null!)).Deleted).NId);
        // Only the file of the other type is left in the folder.
        Assert.Equal(new[] { "SpecialNote_c.json" }, Directory.GetFiles(folder).Select(Path.GetFileName));
    }

    [Fact]
    public async Task Cache_reports_added_and_updated_and_keeps_what_a_get_did_not_ask_for()
    {
        var cache = new NeptuneCache();
        var first = await cache.CommitAsync(new List<Note> { Note.Of("a"), Note.Of("b") });
        var second = await cache.CommitAsync(new List<Note> { Note.Of("b"), Note.Of("c") });

        Assert.Equal(new[] { "a", "b" }, first.Added.Select(n => n.NId));
        Assert.Empty(first.Updated);
        Assert.Equal("c", Assert.Single(second.Added).NId);
        // Committing b again counts as an update, while c is new.
        Assert.Equal("b", Assert.Single(second.Updated).NId);

        Assert.Single((await cache.GetAsync<Note>(new List<string> { "a" })).Items);
        // Getting a did not remove it from the cache, and b is still there to get.
        Assert.Single((await cache.GetAsync<Note>(new List<string> { "b" })).Items);
        Assert.Equal("a", Assert.Single((await cache.DeleteAsync<Note>(new List<string> { "a" })).Deleted).NId);
        // Only the deleted id is gone.
        Assert.Equal(new[] { "b", "c" }, (await cache.GetNIds<Note>()).Order());

        cache.Clear();
        Assert.Empty((await cache.GetAsync<Note>(null)).Items);
        await cache.CommitAsync(new List<Note> { Note.Of("d") });
        Assert.Equal("d", Assert.Single((await cache.DeleteAsync<Note>(null!)).Deleted).NId);
        Assert.Empty(await cache.GetNIds<Note>());
    }

    [Fact]
    public async Task Cache_drops_expired_items_and_evicts_the_oldest_past_its_size()
    {
        // Notes expire after 60 seconds and at most 2 are kept.
        var behaviour = new TypeCacheBehaviour { Type = typeof(Note), CacheDurationsSec = 60, CacheSize = 2 };
        var cache = new NeptuneCache(behaviour);
        foreach (var id in new[] { "a", "b", "c" })
        {
            await cache.CommitAsync(new List<Note> { Note.Of(id) });
            // The pause gives each commit a later time, so which note is oldest is clear.
            Thread.Sleep(5);
        }

        // The third commit exceeds the size of 2, so a, the oldest, is evicted.
        Assert.Equal(new[] { "b", "c" }, (await cache.GetAsync<Note>(null)).Items.Select(n => NeptuneId.Value(n)).Order());

        // The cache reads the duration from this same object, so setting it to 0 takes effect at
        // once and every note counts as expired.
        behaviour.CacheDurationsSec = 0;
        Assert.Empty((await cache.GetAsync<Note>(null)).Items);
        // Expired notes are dropped from the id list as well.
        Assert.Empty(await cache.GetNIds<Note>());
    }

    [Fact]
    public async Task Web_store_reads_json_by_url_and_leaves_out_what_is_not_that_json()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var root = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        // Binding to port 0 lets the system choose a free port; the probe stops so that
        // HttpListener can take that port.
        probe.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add(root);
        listener.Start();
        var serving = Task.Run(async () =>
        {
            // Exactly two requests are served, one for each URL in the get.
            for (var served = 0; served < 2; served++)
            {
                var context = await listener.GetContextAsync();
                // Path /a gets a valid note in JSON, any other path a body that is not JSON.
                var body = context.Request.Url!.AbsolutePath == "/a" ? "{\"NId\":\"a\",\"Text\":\"over http\"}" : "not json";
                var bytes = Encoding.UTF8.GetBytes(body);
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        });

        // The ids given to the web store are full URLs.
        var result = await new WebHTTPStores().GetAsync<Note>(new List<string> { root + "a", root + "broken" });
        // Awaiting the server makes sure both requests were answered and lets any server error
        // fail the test.
        await serving;

        // The body that is not JSON gives no item and no exception.
        Assert.Equal("over http", Assert.Single(result.Items).Text);
    }

    [Fact]
    public void Sql_fragments_join_fields_and_clauses()
    {
        Assert.Equal("id,name", new FieldQuery("id", "name").GetSelect());
        // With no fields the select is *.
        Assert.Equal("*", new FieldQuery().GetSelect());
        // Each clause is wrapped in brackets and the clauses are joined with AND; with none the
        // where part is empty.
        Assert.Equal("(a = @a OR b = @b) AND (c = @c)", new WhereClauses("a = @a OR b = @b", "c = @c").GetWhere());
        Assert.Equal("", new WhereClauses().GetWhere());
    }
}
