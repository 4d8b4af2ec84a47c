/*
 * Exercises the table side of the PELTAVIAObjetServiceManager singleton against the storage
 * account that Storage.ReadyAsync provisions. Each test awaits provisioning, then writes rows
 * under a fresh uppercase GUID partition key, so tests never read each other's rows, and reads
 * them back through single-item, streamed, paged and first-or-default queries, some with a column
 * selection. The paging tests pass the continuation token from one call into the next. One test
 * deletes the link table between pages and recreates it in a finally block. The last two tests pin
 * what an empty partition and an entity type without a table give.
 */
using Azure.Data.Tables;
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;

namespace SolraBex.Tests
{
    public class TableStorageTests
    {
        static PELTAVIAObjetServiceManager Manager => PELTAVIAObjetServiceManager.Instance;

        /// <summary>
        /// Provisions storage, then saves count comment rows under a new partition, asserting each
        /// save returns true; count 3 gives RowKeys R0, R1, R2 with Kind "Note" and Data "text 0"
        /// to "text 2". Returns the partition key for the caller's queries.
        /// </summary>
        static async Task<string> SaveCommentsAsync(int count)
        {
            await Storage.ReadyAsync();
            string objet = Storage.NewGuid();
            for (int i = 0; i < count; i++)
                Assert.True(await Manager.SaveTableDataAsync(new PELTAVIAObjetCommentDataEntity { PartitionKey = objet, RowKey = "R" + i, Kind = "Note", Data = "text " + i }));
            return objet;
        }

        /// <summary>
        /// Drains the async sequence into a list so the assertions can count and compare rows.
        /// </summary>
        static async Task<List<T>> ListAsync<T>(IAsyncEnumerable<T> rows)
        {
            var list = new List<T>();
            await foreach (var row in rows)
                list.Add(row);
            return list;
        }

        [Fact]
        public async Task EntityIsSavedReadAndDeletedByType()
        {
            string objet = await SaveCommentsAsync(1);

            var read = await Manager.GetTableDataItemAsync<PELTAVIAObjetCommentDataEntity>(e => e.PartitionKey == objet);
            Assert.Equal("text 0", read.Data);
            Assert.Equal("text 0", (await Manager.FirstOrDefaultEntityAsync<PELTAVIAObjetCommentDataEntity>(e => e.PartitionKey == objet)).Data);

            // Saves R0 again with only ItemGuid set; the next assertion expects Data to still be
            // "text 0", so the save must merge into the stored row rather than replace it.
            Assert.True(await Manager.SaveTableDataAsync(new PELTAVIAObjetCommentDataEntity { PartitionKey = objet, RowKey = "R0", ItemGuid = "G" }));
            read = await Manager.GetTableDataItemAsync<PELTAVIAObjetCommentDataEntity>(e => e.PartitionKey == objet && e.RowKey == "R0");
            Assert.Equal(("text 0", "G"), (read.Data, read.ItemGuid));

            Assert.True(await Manager.DeleteTableDataAsync(read));
            // After the delete, a query that matches nothing must give null rather than throw.
            Assert.Null(await Manager.GetTableDataItemAsync<PELTAVIAObjetCommentDataEntity>(e => e.PartitionKey == objet));
        }

        [Fact]
        public async Task ManyEntitiesAreReadWithSelectedColumns()
        {
            string objet = await SaveCommentsAsync(2);
            // Only Kind is selected, so rows read with this selection are expected to come back
            // with Data null.
            string[] select = { "Kind" };

            var all = await ListAsync(Manager.GetTableDataAsync<PELTAVIAObjetCommentDataEntity>(e => e.PartitionKey == objet));
            // Even with the trailing 1, the count assertion below expects both rows, so that
            // argument must not cap how many rows come back.
            var selected = await ListAsync(Manager.GetTableDataAsync<PELTAVIAObjetCommentDataEntity>(e => e.PartitionKey == objet, select, 1));
            var queried = await ListAsync(Manager.QueryTableAsync<PELTAVIAObjetCommentDataEntity>(e => e.PartitionKey == objet, select));
            var first = await Manager.GetTableDataItemAsync<PELTAVIAObjetCommentDataEntity>(e => e.PartitionKey == objet, select);
            var firstOf = await Manager.FirstOrDefaultEntityAsync<PELTAVIAObjetCommentDataEntity>(e => e.PartitionKey == objet, select, 1);

            Assert.Equal(new[] { "text 0", "text 1" }, all.Select(e => e.Data));
            foreach (var e in selected.Concat(queried).Append(first).Append(firstOf))
                Assert.Equal(("Note", null), (e.Kind, e.Data));
            Assert.Equal(2, selected.Count);
            Assert.Equal(2, queried.Count);
        }

        [Fact]
        public async Task EntitiesArePaged()
        {
            string objet = await SaveCommentsAsync(3);

            // Three rows with a page size of 2: the first call gives R0 and R1 plus a non-null
            // token, and the second, given that token, gives R2 and a null token that ends the
            // paging.
            var (items, token) = await Manager.GetTablePageAsync<PELTAVIAObjetCommentDataEntity>(e => e.PartitionKey == objet, pageSize: 2);
            var (rest, end) = await Manager.GetTablePageAsync<PELTAVIAObjetCommentDataEntity>(e => e.PartitionKey == objet, pageSize: 2, continuationToken: token);
            Assert.Equal(new[] { "R0", "R1", "R2" }, items.Concat(rest).Select(e => e.RowKey));
            Assert.NotNull(token);
            Assert.Null(end);

            // The same two-page walk through QueryTablePage with positional arguments and only
            // RowKey selected.
            var (page, next) = await Manager.QueryTablePage<PELTAVIAObjetCommentDataEntity>(e => e.PartitionKey == objet, new[] { "RowKey" }, 2);
            var (last, none) = await Manager.QueryTablePage<PELTAVIAObjetCommentDataEntity>(e => e.PartitionKey == objet, new[] { "RowKey" }, 2, next);
            Assert.Equal(new[] { "R0", "R1", "R2" }, page.Concat(last).Select(e => e.RowKey));
            Assert.Null(none);
        }

        [Fact]
        public async Task APageRequestThatFailsAfterTheFirstThrowsInsteadOfEndingThePaging()
        {
            await Storage.ReadyAsync();
            string objet = Storage.NewGuid();
            for (int i = 0; i < 2; i++)
                Assert.True(await Manager.SaveTableDataAsync(new PELTAVIAObjetLinkDataEntity { PartitionKey = objet, RowKey = "R" + i }));
            // A page size of 1 over two rows leaves a continuation token for the second row.
            var (_, next) = await Manager.QueryTablePage<PELTAVIAObjetLinkDataEntity>(e => e.PartitionKey == objet, pageSize: 1);
            // The link table, which no other test uses, is gone when the next page is asked for.
            var table = new TableServiceClient(Environment.GetEnvironmentVariable(PELTAVIAObjetServiceManager.StorageSetting)).GetTableClient("axiobjetlinkdatatable");
            // Deleting the table makes the request for the second page fail on the server side.
            await table.DeleteAsync();
            try
            {
                // With a token, the failure has to surface as RequestFailedException instead of an
                // empty last page that would look like the end of the data.
                await Assert.ThrowsAsync<Azure.RequestFailedException>(() => Manager.QueryTablePage<PELTAVIAObjetLinkDataEntity>(e => e.PartitionKey == objet, pageSize: 1, continuationToken: next));
                // Without a token, the same missing table is expected to give an empty page rather
                // than an exception.
                Assert.Empty((await Manager.QueryTablePage<PELTAVIAObjetLinkDataEntity>(e => e.PartitionKey == objet)).page);
            }
            finally
            {
                // Recreates the table even if an assertion failed, so later saves to the link
                // table still have a table to write to.
                await table.CreateIfNotExistsAsync();
            }
        }

        [Fact]
        public async Task NoMatchGivesEmptyResults()
        {
            await Storage.ReadyAsync();
            string objet = Storage.NewGuid();

            Assert.Empty(await ListAsync(Manager.GetTableDataAsync<PELTAVIAObjetCommentDataEntity>(e => e.PartitionKey == objet)));
            Assert.Empty(await ListAsync(Manager.QueryTableAsync<PELTAVIAObjetCommentDataEntity>(e => e.PartitionKey == objet)));
            Assert.Empty((await Manager.GetTablePageAsync<PELTAVIAObjetCommentDataEntity>(e => e.PartitionKey == objet)).Items);
            Assert.Null(await Manager.FirstOrDefaultEntityAsync<PELTAVIAObjetCommentDataEntity>(e => e.PartitionKey == objet));
            // Deleting a row that was never saved is still expected to return true.
            Assert.True(await Manager.DeleteTableDataAsync(new PELTAVIAObjetCommentDataEntity { PartitionKey = objet, RowKey = "R0" }));
        }

        [Fact]
        public async Task TypeWithoutTableGivesEmptyFalseOrThrows()
        {
            await Storage.ReadyAsync();
            // TableEntity maps to no table, so each call below shows how the manager treats an
            // unknown type.
            var entity = new TableEntity(Storage.NewGuid(), "R0");

            Assert.False(await Manager.SaveTableDataAsync(entity));
            Assert.False(await Manager.DeleteTableDataAsync(entity));
            Assert.Empty((await Manager.GetTablePageAsync<TableEntity>(e => e.PartitionKey == entity.PartitionKey)).Items);
            Assert.Empty(await ListAsync(Manager.QueryTableAsync<TableEntity>(e => e.PartitionKey == entity.PartitionKey)));
            Assert.Null(await Manager.FirstOrDefaultEntityAsync<TableEntity>(e => e.PartitionKey == entity.PartitionKey));
            // Unlike the other reads, the single-item read throws NotSupportedException for a type
            // without a table.
            await Assert.ThrowsAsync<NotSupportedException>(() => Manager.GetTableDataItemAsync<TableEntity>(e => e.PartitionKey == entity.PartitionKey));
        }
    }
}
