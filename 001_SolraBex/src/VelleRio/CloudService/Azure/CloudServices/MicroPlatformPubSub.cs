/*
 * Keeps one Azure Web PubSub client for the hub "dravaren", reached through the lazy singleton
 * Instance. Start builds a client access URI from the connection string in the environment
 * variable named by RensaTixWebPubSubManager.PubSubSetting and opens the connection; Connect then
 * joins a group, and SendTo posts JSON text to a group. Incoming JSON group messages are parsed
 * into a DataItem and broadcast through WeakReferenceMessenger as a RensaTixMessage. Start must
 * finish before Connect or SendTo can work, and because all three are async void, callers cannot
 * await them and failures are only traced or dropped.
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

    public class MicroPlatformPubSub
    {
        public static MicroPlatformPubSub Instance => instanceHolder.Value;
        /// <summary>
        /// Lazy&lt;T&gt; builds the shared instance on the first read of Instance and is
        /// thread-safe by default; the public constructor still allows separate instances.
        /// </summary>
        private static readonly Lazy<MicroPlatformPubSub> instanceHolder = new(() => new MicroPlatformPubSub());
        private WebPubSubClient _client;
        public MicroPlatformPubSub()
        {
        }
        /// <summary>
        /// True only when a client exists and has a non-empty connection ID; after a failed Start
        /// the client is null, so this reads false.
        /// </summary>
        public bool IsConnected 
        {
           
           get
           {
                if (_client != null)
                {
                    if (string.IsNullOrEmpty(_client.ConnectionId))
                        return false;
                    return true;
                }
                else
                {
                    return false;

                }
           }
         }
        public async void Start()
        {
            try
            {
  var service = new WebPubSubServiceClient(
        Environment.GetEnvironmentVariable(RensaTixWebPubSubManager.PubSubSetting),
        "dravaren");
                // The access token is limited to sending to groups and to joining or leaving them.
                var uri = service.GetClientAccessUri(roles: ["webpubsub.sendToGroup", "webpubsub.joinLeaveGroup"]);


                _client = new WebPubSubClient(uri);
                // The handler is attached before StartAsync, so messages that arrive right after
                // the connection opens are not missed.
                _client.GroupMessageReceived += _client_GroupMessageReceived;

                await _client.StartAsync();


            }catch(Exception e)
            {
                Trace.WriteLine($"{this.GetType().Name}= {e.Message}{e.InnerException?.Message} {e.StackTrace}");

                // Reset to null so IsConnected reports false after a failed start.
                _client = null;
            }
          
        }
        public async void Connect(string group)
        {
            try
            {
                // Any failure, including a null _client when Start has not succeeded, is dropped
                // by the empty catch, so the group is simply not joined and the caller is not
                // told.
                await _client.JoinGroupAsync(group);
            }
            catch
            {
            }
        }

        private Task _client_GroupMessageReceived(WebPubSubGroupMessageEventArgs arg)
        {

            // Only JSON payloads are handled, and text or binary messages are ignored. A payload
            // that fails to parse is traced and not forwarded.
            if (arg.Message.DataType == WebPubSubDataType.Json)
            {

                Trace.WriteLine($"arg.Message.Group = {arg.Message.Group} Message.Data = {arg.Message.Data}");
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
           // With a null _client (Start not done or failed) the await throws; it is caught here,
           // since nothing outside an async void method can.
           await _client?.SendToGroupAsync(
                     group: @group,
                     content: BinaryData.FromString(data),
                     dataType: WebPubSubDataType.Json,
                     ackId: null,
                     noEcho: true,
                     fireAndForget: false,
                     cancellationToken: default);
            }
            catch (Exception e)
            {
                Trace.WriteLine($"{this.GetType().Name}= {e.Message}{e.InnerException?.Message} {e.StackTrace}");
            }
        }

    }
}
