/*
 * On commit, stamps the context's items with one Unix time in seconds. The time comes from a
 * replaceable clock that defaults to the current UTC time.
 */
using System;
using System.Threading.Tasks;
using quaritor.Neptune.Behaviours;
using quaritor.Neptune.Model;
using quaritor.Neptune.Pipeline;
using quaritor.Neptune.Store;

namespace quaritor.Neptune.Behaviours
{
    public class NeptuneObjectTimeUpdateBehaviour : IBehaviour
    {
        public Func<long> GetCommitUnixTimeStamp { get; set; } = () => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        public NeptuneObjectTimeUpdateBehaviour()
        {

        }
        public NeptuneObjectTimeUpdateBehaviour(Func<long> getCommitUnixTimeStamp)
        {
            GetCommitUnixTimeStamp = getCommitUnixTimeStamp;
        }

        [BehaviourCommit]
        public Task CommitAsync(CrudContext context, PipeContext pipeContext)
        {
            // The clock is read once per commit, so every item in the batch gets the same value.
            StoreUtils.UpdateTimeStamps(context.Items, GetCommitUnixTimeStamp.Invoke());
            return Task.CompletedTask;
        }
    }
}
