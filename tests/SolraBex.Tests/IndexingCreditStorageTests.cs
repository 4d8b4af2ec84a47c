/*
 * Indexing records use the owner as partition key and a guid as row key. They are looked up by
 * guid, by owner, by code, by class plus code, and by kind plus class plus code. Credit items use
 * the user as partition key, are found by guid and are listed per user. Each record is saved,
 * queried and deleted.
 */
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;

namespace SolraBex.Tests
{
    public class IndexingCreditStorageTests
    {
        static PELTAVIAObjetServiceManager Manager => PELTAVIAObjetServiceManager.Instance;

        [Fact]
        public async Task IndexingRecordIsFoundByOwnerAndCodesThenDeleted()
        {
            await Storage.ReadyAsync();
            string owner = Storage.NewGuid(), guid = Storage.NewGuid(), code = "oc-" + guid;
            // Kind, class code and code are the three fields the narrowing lookups below match on.
            var entity = new PELTAVIAObjetIndexingDataEntity { PartitionKey = owner, RowKey = guid, PELTAVIAObjetKind = "Shop", PELTAVIAObjetClassCode = "CL", PELTAVIAObjetCode = code };
            Assert.True(await Manager.SavePELTAVIAObjetIndexingDataEntityAsync(entity));

            Assert.Equal(owner, (await Manager.GetPELTAVIAObjetIndexingDataEntityAsync(guid))?.PartitionKey);
            Assert.Equal(guid, Assert.Single(await Manager.GetPELTAVIAObjetIndexingDataEntityByOwnerGuidAsync(owner)).RowKey);
            // The code alone finds the row, and so does class CL with the code. Class XX with the
            // code finds none.
            Assert.Single(await Manager.GetPELTAVIAObjetIndexingDataEntityByMicroCodeAsync(code));
            Assert.Single(await Manager.GetPELTAVIAObjetIndexingDataEntityByMicroCodeAsync("CL", code));
            Assert.Empty(await Manager.GetPELTAVIAObjetIndexingDataEntityByMicroCodeAsync("XX", code));
            // With kind added, the lookup returns one entity instead of a list: Shop finds it and
            // Park gives null.
            Assert.Equal(guid, (await Manager.GetPELTAVIAObjetIndexingDataEntityByMicroCodeAsync("Shop", "CL", code))?.RowKey);
            Assert.Null(await Manager.GetPELTAVIAObjetIndexingDataEntityByMicroCodeAsync("Park", "CL", code));

            Assert.True(await Manager.DeletePELTAVIAObjetIndexingDataEntityAsync(entity));
            Assert.Null(await Manager.GetPELTAVIAObjetIndexingDataEntityAsync(guid));
        }

        [Fact]
        public async Task CreditRecordIsFoundByGuidAndUserThenDeleted()
        {
            await Storage.ReadyAsync();
            string user = Storage.NewGuid(), guid = Storage.NewGuid();
            var entity = new PELTAVIACreditItemDataEntity { PartitionKey = user, RowKey = guid };
            Assert.True(await Manager.SavePELTAVIACreditItemDataEntityAsync(entity));

            Assert.Equal(user, (await Manager.GetPELTAVIACreditItemDataEntityAsync(guid))?.PartitionKey);
            Assert.Equal(guid, Assert.Single(await Manager.GetPELTAVIACreditItemDataEntityByUserGuidAsync(user)).RowKey);

            Assert.True(await Manager.DeletePELTAVIACreditItemDataEntityAsync(entity));
            // After the delete, the user's credit list is empty.
            Assert.Empty(await Manager.GetPELTAVIACreditItemDataEntityByUserGuidAsync(user));
        }
    }
}
