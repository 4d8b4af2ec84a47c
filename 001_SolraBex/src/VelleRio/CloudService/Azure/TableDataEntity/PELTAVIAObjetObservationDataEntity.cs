using Azure;
using Azure.Data.Tables;
namespace VelleRio.CloudService.Azure.TableDataEntity
{
    /// <summary>
    /// Table entity with an optional Kind text column and an IndexData integer.
    /// </summary>
    public class PELTAVIAObjetObservationDataEntity : ITableEntity
    {
        public PELTAVIAObjetObservationDataEntity(){  }
        public string? PartitionKey { get; set; }
        public string? RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }
        public ETag ETag { get; set; }

        public string? Kind { get; set; }
        /// <summary>
        /// A plain int, not nullable, so a new entity starts with IndexData at zero.
        /// </summary>
        public int IndexData { get; set; }
    }
}
