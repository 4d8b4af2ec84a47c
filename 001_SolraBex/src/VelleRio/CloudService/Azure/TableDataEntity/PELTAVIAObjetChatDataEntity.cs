/*
 * Table entity that holds nothing beyond ITableEntity's members; PartitionKey and RowKey are the
 * only things that tell its rows apart.
 */
using Azure;
using Azure.Data.Tables;
namespace VelleRio.CloudService.Azure.TableDataEntity
{
    public class PELTAVIAObjetChatDataEntity : ITableEntity
    {
        public PELTAVIAObjetChatDataEntity(){  }
        public string? PartitionKey { get; set; }
        public string? RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }
        public ETag ETag { get; set; }
    }
}
