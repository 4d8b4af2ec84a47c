/*
 * Friend entries use the owner as partition key and the friend as row key, and are listed per
 * owner. Collection entries use the owner as partition key and the object as row key, and are
 * found by object or listed by owner. Each kind is saved, read back, deleted and checked gone.
 */
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;

namespace SolraBex.Tests
{
    public class FriendAndCollectionStorageTests
    {
        static PELTAVIAObjetServiceManager Manager => PELTAVIAObjetServiceManager.Instance;

        [Fact]
        public async Task FriendsAreSavedListedByOwnerAndDeleted()
        {
            await Storage.ReadyAsync();
            string owner = Storage.NewGuid(), friend = Storage.NewGuid();
            var entity = new PELTAVIARensaTixObjetFriendDataEntity { PartitionKey = owner, RowKey = friend };
            Assert.True(await Manager.SavePELTAVIARensaTixObjetFriendDataEntityAsync(entity));

            // This one-argument overload takes the owner partition and returns a list.
            Assert.Equal(friend, Assert.Single(await Manager.GetPELTAVIARensaTixObjetFriendDataEntityAsync(owner)).RowKey);

            Assert.True(await Manager.DeletePELTAVIARensaTixObjetFriendDataEntityAsync(entity));
            Assert.Empty(await Manager.GetPELTAVIARensaTixObjetFriendDataEntityAsync(owner));
        }

        [Fact]
        public async Task CollectionEntriesAreSavedFoundAndDeleted()
        {
            await Storage.ReadyAsync();
            string owner = Storage.NewGuid(), objet = Storage.NewGuid();
            var entity = new PELTAVIAObjetMyCollectionDataEntity { PartitionKey = owner, RowKey = objet };
            Assert.True(await Manager.SavePELTAVIAObjetMyCollectionDataEntityAsync(entity));

            // This one-argument overload takes the object row key and returns one entity, or null
            // when there is none.
            Assert.Equal(owner, (await Manager.GetPELTAVIAObjetMyCollectionDataEntityAsync(objet))?.PartitionKey);
            Assert.Equal(objet, Assert.Single(await Manager.GetPELTAVIAObjetMyCollectionDataEntityByOwnerGuidAsync(owner)).RowKey);

            Assert.True(await Manager.DeletePELTAVIAObjetMyCollectionDataEntityAsync(entity));
            Assert.Null(await Manager.GetPELTAVIAObjetMyCollectionDataEntityAsync(objet));
            // Both lookup paths agree that the entry is gone.
            Assert.Empty(await Manager.GetPELTAVIAObjetMyCollectionDataEntityByOwnerGuidAsync(owner));
        }
    }
}
