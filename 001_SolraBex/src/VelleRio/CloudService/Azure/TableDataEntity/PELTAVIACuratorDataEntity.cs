/*
 * Table entity that adds three optional text columns, the curator platform, curator device UID and
 * MicroCode, to the keys every ITableEntity has.
 */
using Azure;
using Azure.Data.Tables;
namespace VelleRio.CloudService.Azure.TableDataEntity
{
    public class PELTAVIACuratorDataEntity : ITableEntity
    {
        /// <summary>
        /// The empty constructor lets the table client create instances when it reads rows.
        /// </summary>
        public PELTAVIACuratorDataEntity(){  }
        public string? PartitionKey { get; set; }
        public string? RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }
        public ETag ETag { get; set; }

        public string? CuratorPlatform { get; set; }
        public string? CuratorDeviceUID { get; set; }
        public string? MicroCode { get; set; }
    }
}
