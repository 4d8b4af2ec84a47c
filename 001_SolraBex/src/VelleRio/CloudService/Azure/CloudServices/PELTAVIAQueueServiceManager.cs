using System.Diagnostics;
using Azure.Storage.Queues;
using Azure.Storage.Queues.Models;

namespace VelleRio.CloudService.Azure.CloudServices
{
    /// <summary>
    /// Thin wrapper over one QueueServiceClient; every operation catches only
    /// RequestFailedException, logs it and returns false, null or an empty array instead of
    /// throwing, so callers must check the result.
    /// </summary>
    public sealed class PELTAVIAQueueServiceManager
    {
        private readonly QueueServiceClient _serviceClient;

        public static PELTAVIAQueueServiceManager Instance => instanceHolder.Value;
        /// <summary>
        /// Lazy gives thread-safe single construction of the shared instance, built from the
        /// parameterless constructor.
        /// </summary>
        private static readonly Lazy<PELTAVIAQueueServiceManager> instanceHolder = new (() => new PELTAVIAQueueServiceManager());

        public PELTAVIAQueueServiceManager()
        {
            _serviceClient = new QueueServiceClient(Environment.GetEnvironmentVariable(PELTAVIAObjetServiceManager.StorageSetting) ?? "DefaultEndpointsProtocol=https;AccountName=<account-name>;AccountKey=<account-key>;EndpointSuffix=core.windows.net");
        }

        /// <summary>
        /// Use this overload to target a different storage account than the shared Instance.
        /// </summary>
        public PELTAVIAQueueServiceManager(string connectionString)
        {
            _serviceClient = new QueueServiceClient(connectionString);
        }

        /// <summary>
        /// Only builds a client object, with no network call, so it succeeds even when the queue
        /// does not exist.
        /// </summary>
        private QueueClient GetQueue(string queueName) => _serviceClient.GetQueueClient(queueName);

        /// Create a queue if not exists
        public async Task<bool> EnsureQueueAsync(string queueName, CancellationToken ct = default)
        {
            try
            {
                var q = GetQueue(queueName);
                // Returns null rather than a response when the queue already exists; either way the
                // queue is there.
                await q.CreateIfNotExistsAsync(cancellationToken: ct);
                // null이면 이미 존재(조용히 종료). ErrorCode = QueueAlreadyExists
                return true;
            }
            catch (global::Azure.RequestFailedException ex) { Trace.WriteLine($"EnsureQueueAsync: {ex.Message}"); return false; }
        }

        /// 메시지 넣기
        public async Task<bool> EnqueueAsync(string queueName, string messageText,
            TimeSpan? visibilityTimeout = null, TimeSpan? timeToLive = null,
            CancellationToken ct = default)
        {
            try
            {
                var q = GetQueue(queueName);
                // Creating first means a send to a missing queue still succeeds, at the cost of an
                // extra request per message.
                await q.CreateIfNotExistsAsync(cancellationToken: ct);

                // A null visibility timeout or time-to-live leaves the service defaults in place.
                await q.SendMessageAsync(messageText, visibilityTimeout, timeToLive, ct);

                return true;
            }
            catch (global::Azure.RequestFailedException ex) { Trace.WriteLine($"EnqueueAsync: {ex.Message}"); return false; }
        }

        /// 메시지 수신(동시에 visibility timeout 적용) default(최대 32 messages)
        public async Task<QueueMessage[]> ReceiveAsync(string queueName,
            int maxMessages = 1, TimeSpan? visibilityTimeout = null,
            CancellationToken ct = default)
        {
            try
            {
                var q = GetQueue(queueName);
                // The service accepts 1 to 32 messages; values outside that range fail and come
                // back as an empty array. Received messages stay invisible for the timeout and
                // reappear unless deleted with their pop receipt.
                var resp = await q.ReceiveMessagesAsync(maxMessages, visibilityTimeout, ct);
               return resp.Value;
            }
            catch (global::Azure.RequestFailedException ex){  Trace.WriteLine($"ReceiveAsync: {ex.Message}"); return Array.Empty<QueueMessage>(); }
        }

        /// 메시지 미리보기(최대 32messages), 가시성에는 영향 없음
        public async Task<PeekedMessage[]> PeekAsync(string queueName, int maxMessages = 1,
            CancellationToken ct = default)
        {
            try
            {
                var q = GetQueue(queueName);
                // Peeked messages carry no pop receipt, so they cannot be passed to DeleteAsync or
                // UpdateVisibilityAsync.
                var resp = await q.PeekMessagesAsync(maxMessages, ct);
                return resp.Value;
            }
            catch (global::Azure.RequestFailedException ex) { Trace.WriteLine($"PeekAsync: {ex.Message}"); return Array.Empty<PeekedMessage>(); }
        }

        /// 메시지 삭제 (ID/팝리치트 필요)
        public async Task<bool> DeleteAsync(string queueName, string messageId, string popReceipt,
            CancellationToken ct = default)
        {
            try
            {
                var q = GetQueue(queueName);
                // The pop receipt must be the latest one from ReceiveAsync or
                // UpdateVisibilityAsync; an older receipt makes the delete fail and return false.
                await q.DeleteMessageAsync(messageId, popReceipt, ct);
                return true;
            }
            catch (global::Azure.RequestFailedException ex) { Trace.WriteLine($"DeleteAsync: {ex.Message}"); return false; }
        }

        /// 메시지 가시성 시간 연장(다른 소비자에게 보이지 않도록)
        /// Returns the message's new pop receipt, or null when the update fails.
        public async Task<string> UpdateVisibilityAsync(string queueName, string messageId, string popReceipt,
            TimeSpan visibilityTimeout, CancellationToken ct = default)
        {
            try
            {
                var q = GetQueue(queueName);
                // Changes the message's pop receipt; the old receipt is no longer valid for a
                // later delete or update, so the new one is handed back.
                var resp = await q.UpdateMessageAsync(messageId, popReceipt, visibilityTimeout: visibilityTimeout, cancellationToken: ct);
                return resp.Value.PopReceipt;
            }
            catch (global::Azure.RequestFailedException ex) { Trace.WriteLine($"UpdateVisibilityAsync: { ex.Message}"); return null; }
        }

        /// 큐 비우기
        public async Task<bool> ClearAsync(string queueName, CancellationToken ct = default)
        {
            try
            {
                var q = GetQueue(queueName);
                // Removes every message, including ones currently invisible to other consumers.
                await q.ClearMessagesAsync(ct);
                return true;
            }
            catch (global::Azure.RequestFailedException ex) { Trace.WriteLine($"ClearAsync: { ex.Message}"); return false; }
        }
    
    }

}  
