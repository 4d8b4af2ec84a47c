using CommunityToolkit.Mvvm.Messaging.Messages;
using DravaRen.Data;

namespace SolraBex
{
    /// <summary>
    /// Same payload as RensaTixMessage, but a separate type, so only device recipients get it.
    /// </summary>
    public class DeviceMessage : ValueChangedMessage<DataItem>
    {
        public DeviceMessage(DataItem value) : base(value)
        {
        }
    }
}
