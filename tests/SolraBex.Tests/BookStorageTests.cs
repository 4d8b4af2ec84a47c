using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;

namespace SolraBex.Tests
{
    public class BookStorageTests
    {
        static PELTAVIAObjetServiceManager Manager => PELTAVIAObjetServiceManager.Instance;

        [Fact]
        public async Task BookIsSavedAndReadBackByGuid()
        {
            await Storage.ReadyAsync();
            string guid = Storage.NewGuid();
            var book = new SelviMexDataEntity(guid, "USER-1") { TitleText = "Moon", DocumentCreationTimeStamp = new DateTimeOffset(2026, 5, 1, 0, 0, 0, TimeSpan.Zero) };

            Assert.True(await Manager.SaveSelviMexDataEntityAsync(book));

            var read = await Manager.GetSelviMexDataEntityByGuidAsync(guid);
            Assert.Equal("Moon", read.TitleText);
            Assert.Equal("USER-1", read.PartitionKey);
            Assert.Equal(book.DocumentCreationTimeStamp, read.DocumentCreationTimeStamp);
        }
    }
}
