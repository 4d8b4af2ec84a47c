/*
 * Checks curator records stored under the fixed Curator partition. A record is saved once, found
 * by platform plus device id, by guid and by micro code, then deleted through
 * DeleteAICPRDataItemEntityAsync. After that, lookup by guid returns null.
 */
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;

namespace SolraBex.Tests
{
    public class CuratorStorageTests
    {
        static PELTAVIAObjetServiceManager Manager => PELTAVIAObjetServiceManager.Instance;

        [Fact]
        public async Task CuratorIsFoundByDeviceGuidAndCodeThenDeleted()
        {
            await Storage.ReadyAsync();
            string guid = Storage.NewGuid();
            // The device id and micro code include the guid, so each lookup can match only this
            // record.
            var curator = new PELTAVIACuratorDataEntity { PartitionKey = "Curator", RowKey = guid, CuratorPlatform = "Android", CuratorDeviceUID = "dev-" + guid, MicroCode = "mc-" + guid };
            Assert.True(await Manager.SavePELTAVIACuratorDataEntityAsync(curator));

            Assert.Equal(guid, (await Manager.GetPELTAVIACuratorDataEntityByCuratorUIDAsync("Android", curator.CuratorDeviceUID))?.RowKey);
            // The same device id under another platform finds nothing, so the lookup matches on
            // both fields.
            Assert.Null(await Manager.GetPELTAVIACuratorDataEntityByCuratorUIDAsync("WinUI", curator.CuratorDeviceUID));
            Assert.Equal(curator.MicroCode, (await Manager.GetPELTAVIACuratorDataEntityByCuratorGuidAsync(guid))?.MicroCode);
            Assert.Equal(guid, (await Manager.GetPELTAVIACuratorDataEntityByMicroCodeAsync(curator.MicroCode))?.RowKey);

            Assert.True(await Manager.DeleteAICPRDataItemEntityAsync(curator));
            Assert.Null(await Manager.GetPELTAVIACuratorDataEntityByCuratorGuidAsync(guid));
        }
    }
}
