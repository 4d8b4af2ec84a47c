/*
 * Table entity with four optional text columns, ObjetKind, Kind, Data and ItemGuid, stored beside
 * the row's PartitionKey and RowKey.
 */
using Azure;
using Azure.Data.Tables;
namespace VelleRio.CloudService.Azure.TableDataEntity
{
    public class PELTAVIAObjetCommentDataEntity : ITableEntity
    {
        /// <summary>
        /// Needed by the table client, which creates instances before it fills them from a row.
        /// </summary>
        public PELTAVIAObjetCommentDataEntity(){  }
        public string? PartitionKey { get; set; }
        public string? RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }
        public ETag ETag { get; set; }

        public string? ObjetKind { get; set; }
        public string? Kind { get; set; }
        public string? Data { get; set; }
        public string? ItemGuid { get; set; }
    }
}
