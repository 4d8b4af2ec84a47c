/*
 * Drives SelviMexHelper end to end against the storage account. NewUserAsync saves a sign-in row
 * to own the books, Item and With build DataItem trees by hand, and PutBlobAsync stores small PNGs
 * for items to point at. Each test checks both what the helper returns and what reached storage:
 * table rows through PELTAVIAObjetServiceManager and blobs through TestBlobs. Shape flattens a
 * loaded tree into one string so a whole structure can be compared in a single assertion.
 */
using DravaRen.Data;
using DravaRen.Helpers;
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;

namespace SolraBex.Tests
{
    /// <summary>
    /// SelviMexHelper: books created, saved as rows, loaded, copied and deleted with their blobs.
    /// </summary>
    public class BookHelperTests
    {
        static PELTAVIAObjetServiceManager Manager => PELTAVIAObjetServiceManager.Instance;
        static SelviMexHelper Helper => SelviMexHelper.Instance;
        static string Books => PELTAVIAObjetServiceManager.SelviMexDataContainer;

        /// <summary>
        /// The owner's RowKey becomes the PartitionKey of the books it creates and of the books
        /// copied to it.
        /// </summary>
        static async Task<PELTAVIAPlatformUserSignInItemEntity> NewUserAsync()
        {
            await Storage.ReadyAsync();
            var user = new PELTAVIAPlatformUserSignInItemEntity { PartitionKey = "PELTAVIAUser", RowKey = Storage.NewGuid(), UserName = "Author" };
            Assert.True(await Manager.SaveTableDataAsync(user));
            return user;
        }

        /// <summary>
        /// Gives the item a new Guid. Every property is set as a string, including the timestamps,
        /// which callers write in round-trip "O" format.
        /// </summary>
        static DataItem Item(string name, params (string Key, string Value)[] properties)
        {
            var item = new DataItem { Guid = Storage.NewGuid(), Name = name };
            foreach (var (key, value) in properties)
                item.Properties.Set<string>(key, value);
            return item;
        }

        /// <summary>
        /// Returns the same item, so nested trees can be built in one expression.
        /// </summary>
        static DataItem With(DataItem item, params DataItem[] items)
        {
            item.Items.AddRange(items);
            return item;
        }

        /// <summary>
        /// Defaults to a new .png name in the books container, holding a 4 by 4 PNG from
        /// TestBlobs.Png.
        /// </summary>
        static async Task<string> PutBlobAsync(string container = null, string name = null)
        {
            name ??= Storage.NewGuid() + ".png";
            await TestBlobs.PutAsync(container ?? Books, name, TestBlobs.Png(4, 4));
            return name;
        }

        /// <summary>
        /// The items of a loaded book in order: a block as its text, a collection as its name with its items.
        /// </summary>
        static string Shape(IEnumerable<DataItem> items) =>
            string.Join("|", items.Select(i => i.Name == "BlockSection" ? i.Properties.Get("Block.Text") as string : $"{i.Name}({Shape(i.Items)})"));

        /// <summary>
        /// Each row gives the kind string passed to the helper, the stock cover it must copy, the
        /// MDXKind stored on the entity, the editing mode read back from the data, and the DataMode
        /// on every item row. The time line row expects TimeLine for the kind but Timeline for the
        /// row mode.
        /// </summary>
        [Theory]
        [InlineData("EditAsPELTAVIAShortStoryBook", "selvimex_shortstory.jpg", "ShortStory", SelviMexEditingMode.ShortStory, "ShortStory")]
        [InlineData("EditPELTAVIAStoryBook", "selvimex_story_1.jpg", "Story", SelviMexEditingMode.Story, "Story")]
        [InlineData("EditAsPELTAVIATimeLineBook", "selvimex_timeline_1.jpg", "TimeLine", SelviMexEditingMode.TimeLine, "Timeline")]
        [InlineData("EditAsPELTAVIASoicalStoryBook", "selvimex_socialstory_1.jpg", "Social", SelviMexEditingMode.SocialStory, "Social")]
        public async Task CreatesABookOfEachEditingKind(string kind, string stockcover, string mode, SelviMexEditingMode editingmode, string rowmode)
        {
            var user = await NewUserAsync();

            var book = await Helper.CreateSelviMexAsync(user, kind, title: "Moon");

            // The book's PartitionKey is its owner's RowKey.
            Assert.Equal((user.RowKey, mode, "Moon"), (book.PartitionKey, book.MDXKind, book.TitleText));
            // The stock cover comes from the account's set-up.
            Assert.Equal(await TestBlobs.ReadAsync("platformdata", stockcover), await TestBlobs.ReadAsync(Books, book.CoverImage));
            // Creation also writes the book's document blob to the books container.
            Assert.True(await TestBlobs.ExistsAsync(Books, book.MicroDocumentBloBName));
            // Every item row stored for the book carries the row mode.
            Assert.All(await Manager.GetSelviMexDataItemEntityAsync(book.RowKey), row => Assert.Equal(rowmode, row.DataMode));
            var data = await Helper.LoadFromDBAsync(book);
            // A new book holds exactly one item, a BlockSection.
            Assert.Equal("BlockSection", Assert.Single(SelviMexHelper.GetSelviMexItemListV2(data)).Name);
            Assert.Equal(editingmode, SelviMexHelper.GetSelviMexEditingMode(data));
            Assert.Equal(user.RowKey, SelviMexHelper.GetSelviMexAuthorGuid(data));
            // The author entity is found through the guid stored in the book's data, and must be
            // the sign-in row saved above.
            Assert.Equal("Author", (await SelviMexHelper.GetSelviMexAuthorEntityAsync(data)).UserName);
        }

        [Fact]
        public async Task CreatesThePresetBooksWithTheirCovers()
        {
            var user = await NewUserAsync();

            var home = await Helper.CreateDefaultSelviMexAsync(user, "MyHomePageBook");

            // The home-page preset is public, names the common stock cover directly, and starts
            // with the preset opening text followed by an empty collection.
            Assert.Equal(("PublicAuth", "CO_selvimexhp.jpg", "MyHomePageBook", "Story"), (home.AccessLevel, home.CoverImage, home.BookMode, home.MDXKind));
            Assert.Equal("홈페이지 역할을 하는  홈피용 엑시북을 시작합니다.|CollectionSection()", Shape(SelviMexHelper.GetSelviMexItemListV2(await Helper.LoadFromDBAsync(home))));
            foreach (var (kind, mode) in new[] { ("MyStoryBook", "Story"), ("MyMemoBook", "TimeLine"), ("PELTAVIAObjetStoryBook", "Story"), ("PELTAVIAObjetTimelineBook", "TimeLine"), ("PELTAVIAObjetSocialBook", "Social") })
            {
                var book = await Helper.CreateDefaultSelviMexAsync(user, kind);
                // Each of the other presets is private and has the expected MDXKind.
                Assert.Equal(("PrivateAuth", mode), (book.AccessLevel, book.MDXKind));
                Assert.True(await TestBlobs.ExistsAsync(Books, book.MicroDocumentBloBName));
                // A cover starting with CO_ is named where it lies in commondatacontainer; any
                // other cover must exist in the books container. The kind is used as the failure
                // message, so a failing preset can be identified.
                Assert.True(await TestBlobs.ExistsAsync(book.CoverImage.StartsWith("CO_") ? "commondatacontainer" : Books, book.CoverImage), kind);
                Assert.NotNull(await Helper.LoadFromDBAsync(book));
            }
            string picked = Path.Combine(Path.GetTempPath(), Storage.NewGuid() + ".png");
            File.WriteAllBytes(picked, TestBlobs.Png(7, 7));
            // With a file argument, the cover is uploaded from the local file, and the stored
            // bytes must equal the file's bytes.
            var fromfile = await Helper.CreateDefaultSelviMexAsync(user, "PELTAVIAObjetStoryBook", file: picked);
            Assert.Equal(File.ReadAllBytes(picked), await TestBlobs.ReadAsync(Books, fromfile.CoverImage));
            string objetcover = await PutBlobAsync("commondatacontainer");
            // With a container and a blob argument, the cover is copied from that blob into the
            // books container.
            var fromblob = await Helper.CreateDefaultSelviMexAsync(user, "PELTAVIAObjetSocialBook", container: "commondatacontainer", blob: objetcover);
            Assert.Equal(await TestBlobs.ReadAsync("commondatacontainer", objetcover), await TestBlobs.ReadAsync(Books, fromblob.CoverImage));
            // A null user gives a null book.
            Assert.Null(await Helper.CreateDefaultSelviMexAsync(null, "MyStoryBook"));
        }

        [Fact]
        public async Task SavesABookTreeAndLoadsItBackInOrder()
        {
            await Storage.ReadyAsync();
            var start = DateTimeOffset.UtcNow;
            // Each block stamps Data.CreateTimestamp a given number of minutes after start. Day
            // blocks sit at minutes 1, 2 and 9 and the collection at minute 3, so the list order
            // and the timestamp order agree.
            DataItem Text(string text, int minute = 0) => Item("BlockSection", ("Block.BlockKind", "Text"), ("Block.Text", text), ("Data.CreateTimestamp", start.AddMinutes(minute).ToString("O")));
            var root = Item("TitleSection", ("Title.Text", "Days"), ("Document.EditingMode", "TimeLine"));
            var view = With(Item("ViewSection"), Text("day 1", 1), With(Item("CollectionSection", ("Data.CreateTimestamp", start.AddMinutes(3).ToString("O"))),
                Text("c1"), With(Item("InnerDocSection"), Text("deep")), Text("c3")), Text("day 9", 9));
            root.Items.Add(view);
            // The entity's RowKey is the root item's Guid, under a new partition.
            var book = new SelviMexDataEntity(root.Guid, Storage.NewGuid());
            await Helper.SaveOnDBAsync(book, root);
            // Inserted after the first save, so the second save must add a row for day 2 to the
            // rows it already stored.
            view.Items.Insert(1, Text("day 2", 2));

            await Helper.SaveOnDBAsync(book, root);
            var data = await Helper.LoadFromDBAsync(book);

            Assert.Equal("Days", data.Properties.Get("Title.Text"));
            // Both levels of nesting, and the order within them, must survive the round trip.
            Assert.Equal("day 1|day 2|CollectionSection(c1|InnerDocSection(deep)|c3)|day 9", Shape(SelviMexHelper.GetSelviMexItemListV2(data)));
            // An unknown RowKey in the same partition loads as null.
            Assert.Null(await Helper.LoadFromDBAsync(new SelviMexDataEntity(Storage.NewGuid(), book.PartitionKey)));
        }

        [Fact]
        public async Task CopiesABookWithItsItemsAndBlobs()
        {
            var user = await NewUserAsync();
            var reader = await NewUserAsync();
            // The stock cover bytes are read first, so the copied covers can be compared with
            // them.
            byte[] cover = await TestBlobs.ReadAsync("commondatacontainer", "CO_selvimexhp.jpg");
            var book = await Helper.CreateDefaultSelviMexAsync(user, "MyHomePageBook");
            var data = await Helper.LoadFromDBAsync(book);
            string clip = await PutBlobAsync(), original = await PutBlobAsync();
            // Adds a video block whose source and original point at two new blobs, so the copy has
            // media blobs to duplicate.
            SelviMexHelper.GetSelviMexNextItems(data).Add(Item("BlockSection", ("Block.BlockKind", "Video"), ("Block.Text", "video"), ("Block.Source", clip), ("Block.OriginalSource", original)));
            await Helper.SaveOnDBAsync(book, data);
            var progress = new List<(int Total, int Done)>();

            var copy = await Helper.CopySelviMexAsync(book, reader, (total, done) => progress.Add((total, done)));

            // The copy belongs to the reader.
            Assert.Equal(reader.RowKey, copy.PartitionKey);
            Assert.True(await TestBlobs.ExistsAsync(Books, copy.MicroDocumentBloBName));
            Assert.Equal(cover, await TestBlobs.ReadAsync(Books, copy.CoverImage));
            var copied = await Helper.LoadFromDBAsync(copy);
            // The copy's title is the fixed text that the helper gives copies of this preset.
            Assert.Equal("나의 홈피용 엑시북 - 복사본", copied.Properties.Get("Title.Text"));
            // The first owner is kept as OrgOwnerUserGuid and the reader becomes OwnerUserGuid.
            Assert.Equal((user.RowKey, reader.RowKey), (copied.Properties.Get("CopyrightData.OrgOwnerUserGuid"), copied.Properties.Get("CopyrightData.OwnerUserGuid")));
            var items = SelviMexHelper.GetSelviMexItemListV2(copied);
            Assert.Equal("홈페이지 역할을 하는  홈피용 엑시북을 시작합니다.|CollectionSection()|video", Shape(items));
            // The collection's cover is copied into the books container as well, with the stock
            // bytes.
            Assert.Equal(cover, await TestBlobs.ReadAsync(Books, items[1].Properties.Get("Collection.CoverImage") as string));
            string clipcopy = items[2].Properties.Get("Block.Source") as string, originalcopy = items[2].Properties.Get("Block.OriginalSource") as string;
            // The media blobs are duplicated under new names with the same bytes, not shared with
            // the source book.
            Assert.NotEqual(clip, clipcopy);
            Assert.NotEqual(original, originalcopy);
            Assert.Equal(await TestBlobs.ReadAsync(Books, clip), await TestBlobs.ReadAsync(Books, clipcopy));
            // Total stays 4 while Done climbs from 0 to 4: one report before any step and one
            // after each step.
            Assert.Equal(new[] { (4, 0), (4, 1), (4, 2), (4, 3), (4, 4) }, progress);
            Assert.True(await Helper.RemoveFromDBAsync(book));
            // Removing the source book leaves the copy's duplicated blobs in place.
            Assert.True(await TestBlobs.ExistsAsync(Books, originalcopy));
            // Copying a book that has no rows gives null.
            Assert.Null(await Helper.CopySelviMexAsync(new SelviMexDataEntity(Storage.NewGuid(), user.RowKey), reader));
        }

        [Fact]
        public async Task DeletesABooksRowsAndBlobs()
        {
            await Storage.ReadyAsync();
            // Five blobs, one for each place the tree below refers to a blob: title cover, block
            // source, block cover, collection cover, and the source of a block inside the
            // collection.
            string[] blobs = { await PutBlobAsync(), await PutBlobAsync(), await PutBlobAsync(), await PutBlobAsync(), await PutBlobAsync() };
            var collection = With(Item("CollectionSection", ("Collection.CoverImage", blobs[3])), Item("BlockSection", ("Block.BlockKind", "Image"), ("Block.Source", blobs[4])));
            var root = With(Item("TitleSection", ("Title.CoverImage", blobs[0])),
                With(Item("ViewSection"), Item("BlockSection", ("Block.BlockKind", "Image"), ("Block.Source", blobs[1]), ("Block.CoverImage", blobs[2])), collection));
            var book = new SelviMexDataEntity(root.Guid, Storage.NewGuid());
            await Helper.SaveOnDBAsync(book, root);

            Assert.True(await Helper.RemoveFromDBAsync(book));

            Assert.Empty(await Manager.GetSelviMexDataItemEntityAsync(book.RowKey));
            // The collection's child items are stored under the collection's Guid, so those rows
            // must be deleted too.
            Assert.Empty(await Manager.GetSelviMexDataItemEntityAsync(collection.Guid));
            foreach (string blob in blobs)
                Assert.False(await TestBlobs.ExistsAsync(Books, blob), blob);
            // A second removal of the same book gives false.
            Assert.False(await Helper.RemoveFromDBAsync(book));
            // A function item's speech lies under the key the copy reads, FunctionItem.TextToSpeechMediaSource.
            string speech = await PutBlobAsync(name: Storage.NewGuid() + ".mp3");
            // Called directly on an unsaved item tree, blob removal must still reach the function
            // item's speech file.
            await Helper.RemoveSelviMexBlobDataAsync(With(Item("FunctionSection"), Item("FunctionItem", ("FunctionItem.TextToSpeechMediaSource", speech))));
            Assert.False(await TestBlobs.ExistsAsync(Books, speech));
        }
    }
}
