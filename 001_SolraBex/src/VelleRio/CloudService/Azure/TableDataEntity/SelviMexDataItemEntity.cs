/*
 * Table entity for one item row with section, kind, data, extra data, data mode and author text,
 * an integer Index and an optional record time.
 */
using Azure;
using Azure.Data.Tables;
namespace VelleRio.CloudService.Azure.TableDataEntity
{
    public class SelviMexDataItemEntity : ITableEntity
    {
        public SelviMexDataItemEntity(){  }
        public SelviMexDataItemEntity(string rowKey, string partitionKey)
        {
            PartitionKey = partitionKey;
            RowKey = rowKey;
        }
        public string? PartitionKey { get; set; }
        public string? RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }
        public ETag ETag { get; set; }

        public string? Section { get; set; }
        public string? Kind { get; set; }
        public string? Data { get; set; }
        public string? DataMore { get; set; }
        public string? DataMode { get; set; }
        public string? Author { get; set; }
        /// <summary>
        /// A plain int that starts at zero; the table sorts rows by PartitionKey and then RowKey,
        /// not by Index.
        /// </summary>
        public int Index { get; set; }
        public DateTimeOffset? RecordTimestamp { get; set; }
    }
}
