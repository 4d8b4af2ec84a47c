/*
 * Checks that the MainTaskQueueHelper singleton runs queued async work strictly one item at a time
 * and in enqueue order, and that FireAndForgetSafeAsync passes only faults to an IErrorHandler.
 */
using System.Collections.Concurrent;
using RensaTix.Helpers;
using RensaTix.Services;

namespace SolraBex.Tests
{
    public class TaskHelperTests
    {
        static MainTaskQueueHelper Queue => MainTaskQueueHelper.Instance;

        [Fact]
        public async Task QueueRunsItemsOneAtATimeInOrder()
        {
            // A throwing item must fault the caller's task, and the queue must still run the items
            // enqueued after it.
            await Assert.ThrowsAsync<InvalidOperationException>(() => Queue.Enqueue<int>(() => throw new InvalidOperationException()));
            int running = 0, most = 0;
            var order = new ConcurrentQueue<int>();

            // All five items are enqueued at once; the running counter rises above 1 only if two
            // items overlap, so most staying 1 proves serial execution, and results come back as i
            // * 10 in order.
            var results = await Task.WhenAll(Enumerable.Range(0, 5).Select(i => Queue.Enqueue(async () =>
            {
                most = Math.Max(most, Interlocked.Increment(ref running));
                await Task.Delay(10);
                order.Enqueue(i);
                Interlocked.Decrement(ref running);
                return i * 10;
            })));

            Assert.Equal(new[] { 0, 10, 20, 30, 40 }, results);
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, order);
            Assert.Equal(1, most);
        }

        [Fact]
        public async Task AContinuationWaitingOnTheQueueDoesNotStallIt()
        {
            // RunContinuationsAsynchronously stops SetResult from running the first item's
            // continuation inline on this thread.
            var gate = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The continuation enqueues a second item and blocks on its Result, so the second item
            // can only run once the queue has moved on from the first.
            var second = Queue.Enqueue(() => gate.Task)
                .ContinueWith(first => Queue.Enqueue(() => Task.FromResult(first.Result + 1)).Result, TaskContinuationOptions.ExecuteSynchronously);

            gate.SetResult(1);

            // The 5 second delay turns a stalled queue into a failed assertion instead of a hung
            // test.
            Assert.Same(second, await Task.WhenAny(second, Task.Delay(5000)));
            Assert.Equal(2, await second);
        }

        class Errors : IErrorHandler
        {
            /// <summary>
            /// SetResult throws if called a second time, so the handler accepts exactly one error.
            /// </summary>
            public readonly TaskCompletionSource<Exception> Seen = new();
            public void HandleError(Exception ex) => Seen.SetResult(ex);
        }

        [Fact]
        public async Task FireAndForgetHandsOnlyAFaultToTheHandler()
        {
            var errors = new Errors();
            var fault = new InvalidOperationException("late");

            // The completed task must not reach the handler; if it did, Seen would hold something
            // other than fault.
            Task.CompletedTask.FireAndForgetSafeAsync(errors);
            Task.Delay(10).ContinueWith(_ => throw fault).FireAndForgetSafeAsync(errors);

            Assert.Same(fault, await errors.Seen.Task);
        }
    }
}
