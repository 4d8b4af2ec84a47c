/*
 * Manages the app's connection to the Azure Web PubSub hub "PELTAVIAAgentHub" through a lazy
 * singleton. StartAsync and RestartAsync share a one-slot semaphore, so only one of them builds or
 * tears down the client at a time. StartAsync creates the client with automatic reconnect and
 * group rejoin, hooks its events and rejoins every group recorded in _groups. IsStarted follows
 * the Connected and Disconnected events, and SendTo and Disconnect read it to decide whether the
 * socket is usable. JSON group messages become DataItems broadcast as RensaTixMessage, while
 * status changes and errors go out as MessageData on the "GlobalMessage" token.
 */
using System.Diagnostics;
using SolraBex;
using Azure;
using Azure.Messaging.WebPubSub;
using Azure.Messaging.WebPubSub.Clients;
using CommunityToolkit.Mvvm.Messaging;
using DravaRen.Helpers;

namespace VelleRio.CloudService.Azure.CloudServices
{

    public class RensaTixWebPubSubManager
    {
        public static RensaTixWebPubSubManager Instance => instanceHolder.Value;

        /// <summary>
        /// Holds the groups the app wants to be in, and the set outlives each client. Connect adds
        /// a group; Disconnect and a failed join remove one; StartAsync rejoins each group left in
        /// it. Adding a group that is already present changes nothing.
        /// </summary>
        private readonly HashSet<string> _groups = [];
        private static readonly Lazy<RensaTixWebPubSubManager> instanceHolder = new(() => new RensaTixWebPubSubManager());
        public RensaTixWebPubSubManager()
        {
        }
        /// <summary>
        /// Holds one permit, so StartAsync and RestartAsync's teardown cannot build or dispose the
        /// client at the same time.
        /// </summary>
        readonly SemaphoreSlim _sync = new(1, 1);
        /// <summary>
        /// Within this class it becomes true only in the Connected handler. It becomes false on
        /// disconnect, on a failed start and at the beginning of a restart.
        /// </summary>
        public bool IsStarted { get; set; } = false;

        /// <summary>
        /// The environment variable that holds the Web PubSub connection string with its access
        /// key, so that no key is built into the app; while it is unset no client starts.
        /// </summary>
        public const string PubSubSetting = "SOLRABEX_PUBSUB";

        private WebPubSubClient _client;

        public async Task StartAsync()
        {
            await _sync.WaitAsync();
            try
            {
                var service = new WebPubSubServiceClient(
       Environment.GetEnvironmentVariable(PubSubSetting),
       "PELTAVIAAgentHub");
                var uri = service.GetClientAccessUri(roles: ["webpubsub.sendToGroup", "webpubsub.joinLeaveGroup"]);


                // AutoReconnect lets the client recover a dropped connection on its own, and
                // AutoRejoinGroups rejoins groups it had joined. The loop below covers groups
                // recorded before this client existed.
                _client = new WebPubSubClient(uri, new WebPubSubClientOptions { AutoReconnect = true, AutoRejoinGroups = true });
                _client.GroupMessageReceived += _client_GroupMessageReceived;
                _client.ServerMessageReceived += _client_ServerMessageReceived;
                _client.Disconnected += _client_Disconnected;
                _client.Connected += _client_Connected;
                await _client.StartAsync();

                // 등록된 그룹 재가입 (a copy, since Connect and Disconnect may change the set
                // while a join is awaited)
                foreach (var g in _groups.ToArray())
                    await _client.JoinGroupAsync(g);
            }
            catch
            {
                // A failed start is not rethrown or broadcast; IsStarted being false is the only
                // sign, and SendTo then reports NotConnected.
                IsStarted = false;
            }
            finally { _sync.Release(); }
        }
        private Task _client_Connected(WebPubSubConnectedEventArgs arg)
        {
            IsStarted = true;
            // Sent with the "GlobalMessage" token, so only recipients registered under that token
            // receive it.
            WeakReferenceMessenger.Default.Send(new MessageData() { Command = "RensaTixWebPubSubManager_Connected" }, "GlobalMessage");
            return Task.CompletedTask;
        }

        private Task _client_Disconnected(WebPubSubDisconnectedEventArgs arg)
        {
            IsStarted = false;
            WeakReferenceMessenger.Default.Send(new MessageData() { Command = "RensaTixWebPubSubManager_Disconnected" }, "GlobalMessage");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Tells whether the group is recorded in _groups, not whether the server has confirmed
        /// membership; Connect records the group before its join is awaited.
        /// </summary>
        public bool IsGroupConnected(string  group)
        {
            if(false == _groups.Contains(group))
                return false;

            return true;
        }
        public  async void Connect(string group)
        {
            try
            {
                if (false == _groups.Contains(group))
                {
                    _groups.Add(group);
                }
                // With a null _client, the ?. yields a null Task, and awaiting it throws; that
                // sends control into the catch below and a restart.
                await _client?.JoinGroupAsync(group);
            }
            catch (Exception ex)
            {
                // 상태 초기화: only the group that failed is forgotten; the restarted client
                // rejoins every other registered group.
                _groups.Remove(group);
                // The restart is awaited before the failure message goes out, so listeners hear of
                // the error after a new client has been attempted.
                await RestartAsync();
                WeakReferenceMessenger.Default.Send(new MessageData() { Command = "RensaTixWebPubSubManager_Connect", CommandParam = $"{ex.Message} {ex.StackTrace} {ex.InnerException?.Message}" }, "GlobalMessage");
            }
        }
        public async Task RestartAsync()
        {
            await _sync.WaitAsync();
            try
            {
                // Cleared first, so SendTo and Disconnect treat the socket as unusable while the
                // old client is stopped.
                IsStarted = false;

                if (_client is not null)
                {
                    // Handlers are detached before StopAsync, so the old client's Disconnected
                    // event does not change IsStarted or broadcast a disconnect for a client that
                    // is being replaced.
                    _client.GroupMessageReceived -= _client_GroupMessageReceived;
                    _client.ServerMessageReceived -= _client_ServerMessageReceived;
                    _client.Disconnected -= _client_Disconnected;
                    _client.Connected -= _client_Connected;

                    await _client.StopAsync();
                    await _client.DisposeAsync();
                    _client = null;
                }
            }
            finally
            {
                _sync.Release();
            }

            // StartAsync is called only after the finally block has released the semaphore,
            // because StartAsync waits on that same semaphore and SemaphoreSlim is not reentrant.
            await StartAsync();
        }

        public async void Disconnect(string group)
        {
            try
            {
                // Removed first so a restart below does not rejoin the group being left.
                _groups.Remove(group);
                // 소켓 상태 확보: RestartAsync stops and disposes a client that is not connected
                // before a new one is built.
                if (!IsStarted || _client == null)
                {
                    await RestartAsync();
                }

                // 보내기 가능 상태일 때만 보냄
                if (IsStarted)
                {
                    // If IsStarted is still false after the restart, the leave is skipped. The
                    // group is already out of _groups, so no later start rejoins it.
                    await _client?.LeaveGroupAsync(group);
                }
            }
            catch
            {
                // 정책: 조용히 무시
            }
        }
        /// <summary>
        /// Server messages are only traced and are not forwarded to any listener.
        /// </summary>
        private Task _client_ServerMessageReceived(WebPubSubServerMessageEventArgs arg)
        {
            Trace.WriteLine($"arg.Message.Group = {arg.Message.DataType} Message.Data = {arg.Message.Data.ToString()}");

            return Task.CompletedTask;
        }

        private Task _client_GroupMessageReceived(WebPubSubGroupMessageEventArgs arg)
        {
            Trace.WriteLine($"arg.Message.Group = {arg.Message.DataType} Message.Data = {arg.Message.Data.ToString()}");

            if (arg.Message.DataType == WebPubSubDataType.Json)
            {
                try
                {
                    var data = JsonDataController.LoadDataFromJSON<DravaRen.Data.DataItem>(arg.Message.Data.ToString());
                    WeakReferenceMessenger.Default.Send(new RensaTixMessage(data));
                }
                catch (Exception ex) { Trace.WriteLine($"arg.Message.Group = {arg.Message.Group} Message.Data = {arg.Message.Data} {ex.Message}"); }
            }
            return Task.CompletedTask;
        }



        public async void SendTo(string group, string data)
        {
            try
            {
                // When not started, nothing is sent and nothing is queued; listeners get
                // RensaTixWebPubSubManager_NotConnected instead.
                if (IsStarted)
                {

                    // A failed send, including one with a null _client, restarts the client and
                    // then reports RensaTixWebPubSubManager_SendTo with the error. The data itself
                    // is not resent.
                    await _client?.SendToGroupAsync(
                     group: @group,
                     content: BinaryData.FromString(data),
                     dataType: WebPubSubDataType.Json,
                     ackId: null,
                     noEcho: true,
                     fireAndForget: false,
                     cancellationToken: default);


                    return;
                }

                WeakReferenceMessenger.Default.Send(new MessageData() { Command = "RensaTixWebPubSubManager_NotConnected" }, "GlobalMessage");
                             
            }
            catch (Exception ex) { await RestartAsync(); WeakReferenceMessenger.Default.Send(new MessageData() { Command = "RensaTixWebPubSubManager_SendTo", CommandParam = $"{ex.Message} {ex.StackTrace} {ex.InnerException?.Message}" }, "GlobalMessage"); }

        }

    }
}
