/*
 * Table entity for an objet row: creator, AXIUI and access-owner references, kind, code, status,
 * cover image and name text, start and registration times, and a center latitude and longitude.
 */
using Azure;
using Azure.Data.Tables;
namespace VelleRio.CloudService.Azure.TableDataEntity
{
    public class PELTAVIAObjetDataEntity : ITableEntity
    {
        public PELTAVIAObjetDataEntity(){  }
        public string? PartitionKey { get; set; }
        public string? RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }
        public ETag ETag { get; set; }

        public string? CreatorGuid { get; set; }
        public string? Kind { get; set; }
        public string? AXIUIGuid { get; set; }
        public string? AccessControlOwner { get; set; }
        public string? PELTAVIAObjetCode { get; set; }
        public string? GCStatus { get; set; }
        public string? CoverImage { get; set; }
        public string? ObjetName { get; set; }
        public DateTimeOffset? TimestampStart { get; set; }
        public DateTimeOffset? RegitserationTimeStamp { get; set; }
        /// <summary>
        /// Latitude and longitude are nullable, so a row without a position stores no value rather
        /// than zero.
        /// </summary>
        public double? CenterLat { get; set; }
        public double? CenterLng { get; set; }
    }
}
