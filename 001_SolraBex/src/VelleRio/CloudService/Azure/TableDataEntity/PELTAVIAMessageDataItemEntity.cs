/*
 * Table entity for a message row: status, sender and receiver with their kinds, title, content
 * parts and kinds, an objet guid and kind, a link guid, attached data and a DurationTimeStamp, all
 * optional.
 */
using Azure;
using Azure.Data.Tables;
namespace VelleRio.CloudService.Azure.TableDataEntity
{
    public class PELTAVIAMessageDataItemEntity : ITableEntity
    {
        /// <summary>
        /// Parameterless constructor, so the table client can build the entity when it reads rows.
        /// </summary>
        public PELTAVIAMessageDataItemEntity(){  }
        /// <summary>
        /// Puts kind in PartitionKey and guid in RowKey, so all messages of one kind share a
        /// partition and a guid must be unique within that kind.
        /// </summary>
        public PELTAVIAMessageDataItemEntity(string guid, string kind)
        {
            PartitionKey = kind;
            RowKey = guid;
        }
        public string? PartitionKey { get; set; }
        public string? RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }
        public ETag ETag { get; set; }

        public string? Status { get; set; }
        public string? Sender { get; set; }
        public string? SenderKind { get; set; }
        public string? Receiver { get; set; }
        public string? ReceiverKind { get; set; }
        public string? Title { get; set; }
        public string? Content { get; set; }
        public string? ContentMore { get; set; }
        public string? ContentKind { get; set; }
        public string? PELTAVIAObjetGuid { get; set; }
        public string? PELTAVIAObjetKind { get; set; }
        public string? LinkPELTAVIAMsgGuid { get; set; }
        public string? ContentDataKind { get; set; }
        public string? ContentData { get; set; }
        public DateTimeOffset? DurationTimeStamp { get; set; }
    }
}
