/*
 * Saves a PELTAVIAPlatformUserSignInItemEntity, looks it up once for every UserDataQueryKind and
 * once by its RowKey, then deletes it and checks that two of those lookups find nothing.
 */
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;
using static VelleRio.CloudService.Azure.CloudServices.PELTAVIAObjetServiceManager;

namespace SolraBex.Tests
{
    public class UserStorageTests
    {
        static PELTAVIAObjetServiceManager Manager => PELTAVIAObjetServiceManager.Instance;

        [Fact]
        public async Task UserIsFoundByEachQueryKindAndGuidThenDeleted()
        {
            await Storage.ReadyAsync();
            string guid = Storage.NewGuid();
            // Every lookup field carries the fresh GUID, so each query can only match this user.
            var user = new PELTAVIAPlatformUserSignInItemEntity
            {
                PartitionKey = "User", RowKey = guid, UserName = "Mina",
                UserID = "id-" + guid, UserPhoneNumberID = "tel-" + guid, CertificationID = "cert-" + guid,
                ControlAuthorizationCode = "ctl-" + guid, RemoteSignAccessCode = "rs-" + guid, RemotePeerSignAccessCode = "rp-" + guid,
            };
            Assert.True(await Manager.SavePELTAVIAPlatformUserSignInItemEntityAsync(user));

            var queries = new Dictionary<UserDataQueryKind, string>
            {
                [UserDataQueryKind.UserID] = user.UserID,
                [UserDataQueryKind.MobilePhoneNo] = user.UserPhoneNumberID,
                [UserDataQueryKind.CertificationID] = user.CertificationID,
                [UserDataQueryKind.ControlAuthorizationCode] = user.ControlAuthorizationCode,
                [UserDataQueryKind.RemoteSignAccessCode] = user.RemoteSignAccessCode,
                [UserDataQueryKind.RemotePeerSignAccessCode] = user.RemotePeerSignAccessCode,
            };
            // Fails if UserDataQueryKind has a value with no entry here, so a new query kind
            // cannot go untested.
            Assert.Equal(Enum.GetValues<UserDataQueryKind>().Length, queries.Count);
            foreach (var (kind, value) in queries)
                Assert.Equal(guid, (await Manager.GetPELTAVIAPlatformUserSignInItemEntityAsync(kind, value))?.RowKey);
            // The single-string overload looks the user up by the GUID that was stored as RowKey.
            Assert.Equal("Mina", (await Manager.GetPELTAVIAPlatformUserSignInItemEntityAsync(guid)).UserName);

            Assert.True(await Manager.DeletePELTAVIAPlatformUserSignInItemEntityAsync(user));
            Assert.Null(await Manager.GetPELTAVIAPlatformUserSignInItemEntityAsync(guid));
            // After the delete, both the direct lookup and a field query give null.
            Assert.Null(await Manager.GetPELTAVIAPlatformUserSignInItemEntityAsync(UserDataQueryKind.UserID, user.UserID));
        }
    }
}
