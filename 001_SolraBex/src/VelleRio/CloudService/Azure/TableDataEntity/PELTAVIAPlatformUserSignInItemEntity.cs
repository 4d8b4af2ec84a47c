/*
 * Table entity for a user sign-in row: user ID, name, photo thumbnail, phone number ID,
 * certification ID and three access codes, all optional text.
 */
using Azure;
using Azure.Data.Tables;
namespace VelleRio.CloudService.Azure.TableDataEntity
{
    /// <summary>
    /// GlobalParameters.UserEntity holds one of these for the signed-in user, or null when nobody
    /// is signed in.
    /// </summary>
    public class PELTAVIAPlatformUserSignInItemEntity : ITableEntity
    {
        public PELTAVIAPlatformUserSignInItemEntity(){  }
        public string? PartitionKey { get; set; }
        public string? RowKey { get; set; }
        public DateTimeOffset? Timestamp { get; set; }
        public ETag ETag { get; set; }

        public string? UserID { get; set; }
        public string? UserName { get; set; }
        public string? UserPhotoThumbnail { get; set; }
        public string? UserPhoneNumberID { get; set; }
        public string? CertificationID { get; set; }
        public string? ControlAuthorizationCode { get; set; }
        public string? RemoteSignAccessCode { get; set; }
        public string? RemotePeerSignAccessCode { get; set; }
    }
}
