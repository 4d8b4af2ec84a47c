/*
 * Table entity for a document row: micro document guid and blob name, title, abstract, length,
 * access level, kinds and mode, cover image, objet codes, Ukey and creation time.
 */
using Azure;
using Azure.Data.Tables;
namespace VelleRio.CloudService.Azure.TableDataEntity
{
    public class SelviMexDataEntity : ITableEntity
    {
        public SelviMexDataEntity(){  }
        /// <summary>
        /// Takes the row key first and the partition key second; swapping the arguments addresses a
        /// different row.
        /// </summary>
        public SelviMexDataEntity(string rowKey, string partitionKey)
        {
            PartitionKey = partitionKey;
            RowKey = rowKey;
        }
        public string? PartitionKey { get; set; }
        public string? RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }
        public ETag ETag { get; set; }

        public string? MicroDocumentGuid { get; set; }
        public string? MicroDocumentBloBName { get; set; }
        public string? TitleText { get; set; }
        public string? AbstractText { get; set; }
        /// <summary>
        /// Kept as text, not as a number.
        /// </summary>
        public string? ContentLength { get; set; }
        public string? AccessLevel { get; set; }
        public string? MDXKind { get; set; }
        public string? CoverImage { get; set; }
        public string? BookKind { get; set; }
        public string? BookMode { get; set; }
        public string? PELTAVIAObjetCode { get; set; }
        public string? PELTAVIAObjetClassCode { get; set; }
        public string? Ukey { get; set; }
        /// <summary>
        /// Unlike the other times here, not nullable: a new entity holds DateTimeOffset's default
        /// value until it is set.
        /// </summary>
        public DateTimeOffset DocumentCreationTimeStamp { get; set; }
    }
}
