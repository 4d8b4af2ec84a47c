/*
 * Table entity with three optional text columns, the objet code, class code and kind, beside the
 * required key pair, Timestamp and ETag.
 */
using Azure;
using Azure.Data.Tables;
namespace VelleRio.CloudService.Azure.TableDataEntity
{
    public class PELTAVIAObjetIndexingDataEntity : ITableEntity
    {
        public PELTAVIAObjetIndexingDataEntity(){  }
        public string? PartitionKey { get; set; }
        public string? RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }
        public ETag ETag { get; set; }

        public string? PELTAVIAObjetCode { get; set; }
        public string? PELTAVIAObjetClassCode { get; set; }
        public string? PELTAVIAObjetKind { get; set; }
    }
}
