/*
 * Messenger message carrying a DataItem; recipients register for this type to receive it.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using DravaRen.Data;

namespace SolraBex
{
    public class RensaTixMessage : ValueChangedMessage<DataItem>
    {
        public RensaTixMessage(DataItem value) : base(value)
        {
        }
    }
}
