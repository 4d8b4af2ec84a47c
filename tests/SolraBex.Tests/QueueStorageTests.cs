/*
 * Runs queues through the queue service manager: creating, enqueueing, peeking, receiving,
 * extending visibility, deleting and clearing, and also calls each operation on a queue that
 * doesn't exist. Every test makes its own queue name, so tests don't see each other's messages. A
 * receive hides a message and yields a pop receipt, and the delete must use the latest receipt, so
 * those calls keep that order.
 */
using VelleRio.CloudService.Azure.CloudServices;

namespace SolraBex.Tests
{
    public class QueueStorageTests
    {
        static PELTAVIAQueueServiceManager Queues => PELTAVIAQueueServiceManager.Instance;

        /// <summary>
        /// "q" followed by 32 lowercase hex digits, a new queue for each test.
        /// </summary>
        static string NewQueue() => "q" + Guid.NewGuid().ToString("N");

        [Fact]
        public async Task MessagesGoThroughEnsureEnqueuePeekReceiveUpdateDeleteAndClear()
        {
            await Storage.ReadyAsync();
            string queue = NewQueue();
            Assert.True(await Queues.EnsureQueueAsync(queue));
            // Ensuring a queue that already exists is still expected to return true.
            Assert.True(await Queues.EnsureQueueAsync(queue));
            Assert.True(await Queues.EnqueueAsync(queue, "first"));
            Assert.True(await Queues.EnqueueAsync(queue, "second"));

            // Peek reads one message by default, oldest first, and doesn't hide it.
            Assert.Equal("first", Assert.Single(await Queues.PeekAsync(queue)).MessageText);
            var received = Assert.Single(await Queues.ReceiveAsync(queue, 1, TimeSpan.FromSeconds(30)));
            Assert.Equal("first", received.MessageText);
            // After the receive hides "first" for 30 seconds, a peek of up to 32 messages sees
            // only "second".
            Assert.Equal("second", Assert.Single(await Queues.PeekAsync(queue, 32)).MessageText);

            // Extending the visibility hands back the new receipt, which the delete then takes.
            string receipt = await Queues.UpdateVisibilityAsync(queue, received.MessageId, received.PopReceipt, TimeSpan.FromSeconds(30));
            // Once the visibility update has issued a new receipt, the old one no longer deletes
            // the message.
            Assert.False(await Queues.DeleteAsync(queue, received.MessageId, received.PopReceipt));
            Assert.True(await Queues.DeleteAsync(queue, received.MessageId, receipt));
            Assert.Equal("second", Assert.Single(await Queues.PeekAsync(queue, 32)).MessageText);

            Assert.True(await Queues.EnqueueAsync(queue, "third"));
            Assert.True(await Queues.ClearAsync(queue));
            Assert.Empty(await Queues.PeekAsync(queue, 32));
        }

        [Fact]
        public async Task MissingQueueGivesEmptyOrFalse()
        {
            await Storage.ReadyAsync();
            string queue = NewQueue();

            // A missing queue yields empty lists, false for clear and delete, and null in place of
            // a new receipt.
            Assert.Empty(await Queues.ReceiveAsync(queue));
            Assert.Empty(await Queues.PeekAsync(queue));
            Assert.False(await Queues.ClearAsync(queue));
            Assert.False(await Queues.DeleteAsync(queue, "id", "receipt"));
            Assert.Null(await Queues.UpdateVisibilityAsync(queue, "id", "receipt", TimeSpan.Zero));
        }
    }
}
