/*
 * Fetches items over HTTP, treating each requested id as an absolute URL whose response body is
 * the JSON of one item of the subject type. One task per URL runs concurrently, and all results
 * are gathered into a single shared list.
 */
using Newtonsoft.Json;
using quaritor.Neptune.Model;
using quaritor.Neptune.Store;
using quaritor.Neptune.Pipeline;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace quaritor.Neptune.Stores.Web
{

    public class WebHTTPStores : INeptuneStore, ICommit, IGet, IDelete, IGetNIds
    {
        public EventSubjectController<StoreResult> StoreObserver { get; private set; } = new EventSubjectController<StoreResult>();

        public async Task<StoreResult<T>> GetAsync<T>(List<string> ids, params object[] otherData)
        {
            var result = await GetAsync(typeof(T), ids, otherData);
            return StoreResult<T>.From(result);
        }

        public Task<StoreResult> GetAsync(Type subjectType, List<string>? ids, params object[] otherData)
        {
            // ids must not be null, and each id must parse as an absolute URI, or the Uri
            // constructor throws before any request starts.
            var urls = ids.Select(id => new Uri(id)).ToList();
            var tasks = new List<Task<StoreResult>>();
            var result = new List<object>();
            foreach (var url in urls)
            {
                // Each task is created cold and started explicitly, so it runs on the thread pool
                // and blocks on its own request and body read.
                var httpTask = new Task<StoreResult>(() =>
                {

                    using var httpClient = new System.Net.Http.HttpClient();
                    using var httpResponse = httpClient.GetAsync(url).Result;
                    var jsonAsString = httpResponse.Content.ReadAsStringAsync().Result;
                    try
                    {
                        // A null deserialization result is left out, so the list can hold fewer
                        // items than ids.
                        var item = JsonConvert.DeserializeObject(jsonAsString, subjectType);
                        if (item != null)
                        {
                            // The lock is needed because several tasks add to the same list at
                            // once; items end up in completion order, not id order.
                            lock (result)
                            {
                                result.Add(item);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error($"WebHTTPStore.{nameof(GetAsync)}: {e.Message}");
                    }
                    // Each task's result shares the one list, but only the combined result below
                    // is returned.
                    return new StoreResult { Items = result };
                });
                tasks.Add(httpTask);
                httpTask.Start();
            }
            // Blocks the caller until every request finishes, then returns an already completed
            // task.
            Task.WaitAll(tasks.ToArray());
            return Task.FromResult(new StoreResult { Items = result });
        }


        public Task<StoreResult<T>> CommitAsync<T>(List<T> items, params object[] otherData)
        {
            throw new NotImplementedException();
        }

        public Task<StoreResult<T>> DeleteAsync<T>(List<string> ids, params object[] otherData)
        {
            throw new NotImplementedException();
        }

        public Task<StoreResult> DeleteAsync(Type subjectType, List<string>? ids, params object[] otherData)
        {
            throw new NotImplementedException();
        }

        public Task<List<string>> GetNIds<T>(params object[] otherData)
        {
            throw new NotImplementedException();
        }

        public Task<List<string>> GetNIds(Type subjectType, params object[] otherData)
        {
            throw new NotImplementedException();
        }

        public Task<StoreResult> CommitAsync(Type subjectType, List<object> items, params object[] otherData)
        {
            throw new NotImplementedException();
        }
    }
}
