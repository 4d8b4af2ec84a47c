/*
 * Describes the row shape for one platform user in Azure Table Storage. The user kind is the
 * partition key and the user's GUID is the row key, and the parameterless constructor lets the
 * table client create instances on reads.
 */
using Azure;
using Azure.Data.Tables;
using System;
namespace RensaTix.TableDataEntity
{
    public class PELTAVIAPlatformUserItemEntity : ITableEntity
    {
        public PELTAVIAPlatformUserItemEntity() { }  
        public PELTAVIAPlatformUserItemEntity(string guid ,string userkind)
        {
            PartitionKey = userkind;
            RowKey = guid;
        }
        public string? PartitionKey { get; set; }
        public string? RowKey { get; set; }

        public DateTimeOffset? Timestamp { get; set; }
        public ETag ETag { get; set; }

        public string? UserID { get; set; }
        public string? UserPhoneNumberID { get; set; }
        public string? UserEmailAddress { get; set; }
        public string? UserName { get; set; }
        public string? UserKind { get; set; }
        public string? UserStatus { get; set; }
        public string? Country { get; set; }
        public string? UserPhotoThumbnail { get; set; }
        
        /// <summary>
        /// This is a non-nullable DateTimeOffset, so an entity created without setting it holds
        /// DateTimeOffset.MinValue rather than no value; the same holds for LastAccessDate.
        /// </summary>
        public DateTimeOffset FirstRegisteredDate { get; set; } 

        public DateTimeOffset LastAccessDate { get; set; }
        public string? ExtentedTableID { get; set; }
        public string? UseInformationTableID { get; set; }
        public string? ControlAuthorization { get; set; }
        public string? ControlAuthorizationCode { get; set; }
        public string? MobileDeviceKind { get; set; }
        public string? MobileDeviceID { get; set; }
        public string? JsonUserData { get; set; }

        public string? Version { get; set; }

        
        /// <summary>
        /// New entities start at -1 rather than 0, so a credit that was never set can be told apart
        /// from a zero balance.
        /// </summary>
        public double PELTAVIACreditAmount { get; set; } = -1;
    }
}
