/*
 * Describes the row shape for one platform event in Azure Table Storage. The event kind becomes
 * the partition key and its GUID the row key, so events of one kind share a partition. The
 * parameterless constructor lets the table client create instances when it reads rows back.
 */
using Azure;
using Azure.Data.Tables;
namespace RensaTix.TableDataEntity
{
    public class PELTAVIAPlatformEventDataEntity : ITableEntity
    {
        public PELTAVIAPlatformEventDataEntity(){  }
        public PELTAVIAPlatformEventDataEntity(string guid,string kind)
        {
            PartitionKey = kind;
            RowKey = guid;
        }
        public string? PartitionKey { get; set; }
        public string? RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }
        public ETag ETag { get; set; }

        public string? SourceKind { get; set; }
        public string? Source { get; set; }
        public string? SourceGuid { get; set; }
        public string? Status { get; set; }

        public string? Content { get; set; }
        public string? ContentKind { get; set; }

        public DateTimeOffset? StartDate { get; set; }
        public DateTimeOffset? EndDate { get; set; }
    }
}
