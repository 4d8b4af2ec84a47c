/*
 * Exercises the book tables and blobs behind the shared service manager. Each test readies
 * storage, makes fresh keys with Storage.NewGuid, saves rows, reads them back through each lookup
 * the manager offers, then deletes them and checks they are gone. Books take the user as partition
 * key and the book guid as row key. Items are built from a row key and a parent key and are listed
 * by that parent, so an item can itself be a parent. The last test deletes a whole book and checks
 * which rows and blobs go with it.
 */
using DravaRen.Data;
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;

namespace SolraBex.Tests
{
    public class BookStorageTests
    {
        /// <summary>
        /// Every test goes through this one shared instance.
        /// </summary>
        static PELTAVIAObjetServiceManager Manager => PELTAVIAObjetServiceManager.Instance;
        /// <summary>
        /// Blob container that the cascade test uploads to and then checks for leftover blobs.
        /// </summary>
        static string Container => PELTAVIAObjetServiceManager.SelviMexDataContainer;

        [Fact]
        public async Task BookIsSavedAndReadBackByGuid()
        {
            // Awaited before any manager call so the storage the manager talks to is ready.
            await Storage.ReadyAsync();
            // A fresh guid per test keeps rows from other tests or runs out of the exact-match
            // assertions.
            string guid = Storage.NewGuid();
            // The second constructor argument becomes the partition key, which the read-back
            // checks. The UTC timestamp must survive the round trip unchanged.
            var book = new SelviMexDataEntity(guid, "USER-1") { TitleText = "Moon", DocumentCreationTimeStamp = new DateTimeOffset(2026, 5, 1, 0, 0, 0, TimeSpan.Zero) };

            // Save reports success as a bool, so the test asserts it instead of waiting for an
            // exception.
            Assert.True(await Manager.SaveSelviMexDataEntityAsync(book));

            // Lookup by guid alone, without the user partition, still finds the row.
            var read = await Manager.GetSelviMexDataEntityByGuidAsync(guid);
            Assert.Equal("Moon", read.TitleText);
            Assert.Equal("USER-1", read.PartitionKey);
            Assert.Equal(book.DocumentCreationTimeStamp, read.DocumentCreationTimeStamp);
        }

        [Fact]
        public async Task BookIsFoundByEveryKeyAndCodeThenDeleted()
        {
            await Storage.ReadyAsync();
            string guid = Storage.NewGuid(), user = Storage.NewGuid();
            // Every indexed field gets a value built from the guid, so each lookup below can match
            // this row and no other.
            var book = new SelviMexDataEntity(guid, user) { MicroDocumentGuid = "md-" + guid, Ukey = "uk-" + guid, PELTAVIAObjetClassCode = "CL", PELTAVIAObjetCode = "oc-" + guid };
            Assert.True(await Manager.SaveSelviMexDataEntityAsync(book));

            // The null-conditional access turns a missing row into a null RowKey, so the test
            // fails on the assertion rather than with a NullReferenceException.
            Assert.Equal(guid, (await Manager.GetSelviMexDataEntityByRowKeyAsync(guid))?.RowKey);
            // The one-argument overload looks up by MicroDocumentGuid. The no-argument overload
            // further down lists every book.
            Assert.Equal(guid, (await Manager.GetSelviMexDataEntityAsync(book.MicroDocumentGuid))?.RowKey);
            // Assert.Single fails on zero rows or on more than one.
            Assert.Equal(guid, Assert.Single(await Manager.GetSelviMexDataEntityByUserIDAsync(user)).RowKey);
            Assert.Equal(guid, Assert.Single(await Manager.GetSelviMexDataEntityByMicroCodeAsync(book.Ukey)).RowKey);
            // Class code plus object code matches. The same object code under class XX finds
            // nothing, and the object code alone also matches.
            Assert.Equal(guid, Assert.Single(await Manager.GetSelviMexDataEntityByPELTAVIAObjetIndexingCodeAsync("CL", book.PELTAVIAObjetCode)).RowKey);
            Assert.Empty(await Manager.GetSelviMexDataEntityByPELTAVIAObjetIndexingCodeAsync("XX", book.PELTAVIAObjetCode));
            Assert.Equal(guid, Assert.Single(await Manager.GetSelviMexDataEntityByPELTAVIAObjetIndexingCodeAsync(book.PELTAVIAObjetCode)).RowKey);
            // The full listing may hold books from other tests, so only containment is checked.
            Assert.Contains(await Manager.GetSelviMexDataEntityAsync(), b => b.RowKey == guid);

            Assert.True(await Manager.DeleteSelviMexDataEntity(book));
            Assert.Null(await Manager.GetSelviMexDataEntityByGuidAsync(guid));
            // Once the book is deleted, its user partition comes back empty.
            Assert.Empty(await Manager.GetSelviMexDataEntityByUserIDAsync(user));
        }

        [Fact]
        public async Task BookUserLinkIsFoundByUserBookAndBothThenDeleted()
        {
            await Storage.ReadyAsync();
            string user = Storage.NewGuid(), book = Storage.NewGuid();
            var link = new SelviMexUserDataEntity { PartitionKey = user, RowKey = book };
            Assert.True(await Manager.SaveSelviMexUserDataEntityAsync(link));

            Assert.Equal(book, Assert.Single(await Manager.GetSelviMexUserDataEntityByUserGuidAsync(user)).RowKey);
            Assert.Equal(user, Assert.Single(await Manager.GetSelviMexUserDataEntityBySelviMexGuidAsync(book)).PartitionKey);
            Assert.NotNull(await Manager.GetSelviMexUserDataEntityAsync(user, book));

            Assert.True(await Manager.DeleteSelviMexUserDataEntityAsync(link));
            Assert.Null(await Manager.GetSelviMexUserDataEntityAsync(user, book));
            Assert.Empty(await Manager.GetSelviMexUserDataEntityByUserGuidAsync(user));
        }

        [Fact]
        public async Task BookItemsAreChildrenOfTheirParent()
        {
            await Storage.ReadyAsync();
            string book = Storage.NewGuid(), item = Storage.NewGuid(), child = Storage.NewGuid();
            // The page is a child of the book, and the text item is a child of the page, giving a
            // two-level tree.
            Assert.True(await Manager.SaveSelviMexDataItemEntityAsync(new SelviMexDataItemEntity(item, book) { Kind = "Page", Index = 1 }));
            Assert.True(await Manager.SaveSelviMexDataItemEntityAsync(new SelviMexDataItemEntity(child, item) { Kind = "Text" }));

            // Listing by the book returns only its direct child, not the grandchild.
            Assert.Equal(item, Assert.Single(await Manager.GetSelviMexDataItemEntityAsync(book)).RowKey);
            Assert.Equal("Text", (await Manager.GetSelviMexDataItemEntityByRowkeyAsync(child)).Kind);

            // Deleting the page item also removes its child, as the two reads below check.
            Assert.True(await Manager.DeleteSelviMexDataItemEntityAsync(item));
            Assert.Null(await Manager.GetSelviMexDataItemEntityByRowkeyAsync(item));
            Assert.Null(await Manager.GetSelviMexDataItemEntityByRowkeyAsync(child));
            // A second delete of the now missing item returns false instead of throwing.
            Assert.False(await Manager.DeleteSelviMexDataItemEntityAsync(item));
        }

        [Fact]
        public async Task BookIsDeletedWithItsItemsAndTheirBlobs()
        {
            await Storage.ReadyAsync();
            string user = Storage.NewGuid(), book = Storage.NewGuid(), item = Storage.NewGuid(), child = Storage.NewGuid();
            // The cover and audio blobs are named directly in item JSON and must be deleted. The
            // keep blob is named only through a ../ path and must survive.
            string cover = Storage.NewGuid() + ".png", audio = Storage.NewGuid() + ".mp3", keep = Storage.NewGuid() + ".png";
            foreach (string blob in new[] { cover, audio, keep })
                Assert.True(await Manager.UploadStringToContainerAsync("data", blob, Container));

            // Builds item JSON from the given top-level properties, plus a nested item whose Media
            // names the audio blob. This puts blob names at two depths of the JSON.
            string Json(params (string Key, object Value)[] values)
            {
                var data = new DataItem { Name = "Page" };
                foreach (var (key, value) in values)
                    data.Properties.Set(key, value);
                var nested = new DataItem { Name = "Nested" };
                nested.Properties.Set("Media", audio);
                data.Items.Add(nested);
                return JsonDataController.GetJSONStringFromData(data);
            }
            // The book row is saved so the cascade has a root to start from.
            Assert.True(await Manager.SaveSelviMexDataEntityAsync(new SelviMexDataEntity(book, user)));
            Assert.True(await Manager.SaveSelviMexDataItemEntityAsync(new SelviMexDataItemEntity(item, book) { Data = Json(("Cover", cover), ("Title", "Welcome"), ("Path", "../" + keep)) }));
            // The child's JSON holds only the nested audio reference, so audio is named from both
            // levels of the tree.
            Assert.True(await Manager.SaveSelviMexDataItemEntityAsync(new SelviMexDataItemEntity(child, item) { Data = Json() }));

            // Takes the book entity, not its guid. It must remove the book row, its items, their
            // children and the blobs their JSON names.
            Assert.True(await Manager.DeleteSelviMexAllDataItemEntityAsync(new SelviMexDataEntity(book, user)));

            Assert.Null(await Manager.GetSelviMexDataEntityByGuidAsync(book));
            Assert.Empty(await Manager.GetSelviMexDataItemEntityAsync(book));
            // The grandchild level is empty as well, so the delete went below the first level.
            Assert.Empty(await Manager.GetSelviMexDataItemEntityAsync(item));
            Assert.False(await Manager.IsBlobExistsAsync(cover, Container));
            Assert.False(await Manager.IsBlobExistsAsync(audio, Container));
            // The blob reached only through the ../ path is left in place.
            Assert.True(await Manager.IsBlobExistsAsync(keep, Container));
        }
    }
}
