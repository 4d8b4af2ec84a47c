/*
 * Table entity whose one column besides the keys, Timestamp and ETag is an optional registration
 * time.
 */
using Azure;
using Azure.Data.Tables;
namespace VelleRio.CloudService.Azure.TableDataEntity
{
    public class PELTAVIAObjetChatItemDataEntity : ITableEntity
    {
        public PELTAVIAObjetChatItemDataEntity(){  }
        public string? PartitionKey { get; set; }
        public string? RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }
        public ETag ETag { get; set; }

        /// <summary>
        /// The column name in the table follows this property's spelling.
        /// </summary>
        public DateTimeOffset? RegitserationTimeStamp { get; set; }
    }
}
