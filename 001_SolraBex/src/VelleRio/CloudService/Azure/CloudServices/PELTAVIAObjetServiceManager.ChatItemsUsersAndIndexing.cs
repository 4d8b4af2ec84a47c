/*
 * Reads, writes and deletes rows in three Azure Table Storage tables: chat items, chat users and
 * indexing records, each named by its own field of the class. Every method gets a TableClient for
 * its table from the shared tableServiceClient, runs one query or one write, and reports the
 * outcome through its return value instead of throwing. Reads gather every page of the query into
 * a list, and single-row reads then take the first element. Any exception is written to Trace and
 * becomes null for reads or false for writes, so callers must check results rather than catch. No
 * method changes any field, so the methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Azure;
using Azure.Data.Tables;
using Azure.Data.Tables.Models;

using VelleRio.CloudService.Azure.TableDataEntity;

namespace VelleRio.CloudService.Azure.CloudServices
{
    public partial class PELTAVIAObjetServiceManager
    {
        #region PELTAVIAObjetChatItem

        /// <summary>
        /// Looks up a chat item by RowKey alone, with no PartitionKey, so the service has to search
        /// every partition of the table. Both "no such row" and any failure give null, so a caller
        /// cannot tell them apart.
        /// </summary>
        public async Task<PELTAVIAObjetChatItemDataEntity> GetPELTAVIAObjetChatItemDataEntityAsync(string rowkey)
        {
            try
            {
                // Creating the TableClient makes no network call and does not create the table. A
                // missing table only shows up as TableNotFound when the query below is enumerated.
                TableClient tableClient = tableServiceClient.GetTableClient(_axiobjetchatitemdatatable);
                var items = new List<PELTAVIAObjetChatItemDataEntity>();
                // QueryAsync is lazy and sends no request here. The await foreach below fetches
                // one page at a time and follows continuation tokens until the results run out.
                AsyncPageable<PELTAVIAObjetChatItemDataEntity> queryResultsLINQ = tableClient.QueryAsync<PELTAVIAObjetChatItemDataEntity>(e => e.RowKey == rowkey);
                // Every matching row is buffered before one is picked. If the same RowKey exists
                // in several partitions, all of those rows are downloaded.
                await foreach (var item in queryResultsLINQ)
                {
                    items.Add(item);
                }
                // The table service returns rows ordered by PartitionKey and then RowKey, so with
                // duplicates the row with the lowest PartitionKey is returned. With no match,
                // FirstOrDefault gives null.
                return items.FirstOrDefault();
            }
            catch (RequestFailedException e) when (e.ErrorCode == TableErrorCode.TableNotFound)
            {
                // The two filtered catches must stay ahead of the plain RequestFailedException
                // catch. Otherwise that catch would take every storage error, and these messages
                // would never be written.
                Trace.WriteLine("The specified table does not exist.");
                // A missing table returns the same null as a missing row.
                return null;
            }
            catch (RequestFailedException e) when (e.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
                return null;
            }
            catch (RequestFailedException e)
            {
                // Storage errors with any other code, such as authorization or throttling
                // responses, end up here and are logged with the exception message only.
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
                return null;
            }
            catch (Exception e)
            {
                // Any exception of another type also ends as null, so nothing escapes this method
                // to the caller.
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
                return null;
            }
        }
        /// <summary>
        /// Returns all chat items of one chat. The guid is compared with PartitionKey, so the query
        /// stays inside a single partition. An empty list means the chat has no items, and null
        /// means the query failed.
        /// </summary>
        public async Task<List<PELTAVIAObjetChatItemDataEntity>> GetPELTAVIAObjetChatItemDataEntityByPELTAVIAObjetGuidAsync(String axiobjetchatguid)
        {
            try
            {
                TableClient tableClient = tableServiceClient.GetTableClient(_axiobjetchatitemdatatable);
                var items = new List<PELTAVIAObjetChatItemDataEntity>();

                AsyncPageable<PELTAVIAObjetChatItemDataEntity> queryResultsFilter = tableClient.QueryAsync<PELTAVIAObjetChatItemDataEntity>(e => e.PartitionKey == axiobjetchatguid);
                await foreach (var item in queryResultsFilter)
                {
                    items.Add(item);
                }
                // Items come back in RowKey order within the partition.
                return items;
            }
            catch (RequestFailedException e) when (e.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
                return null;
            }
            catch (RequestFailedException e) when (e.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
                return null;
            }
            catch (RequestFailedException e)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
                return null;
            }
            catch (Exception e)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
                return null;
            }
        }
        
        /// <summary>
        /// This overload adds a lower time bound on RegitserationTimeStamp to the same partition
        /// query.
        /// </summary>
        public async Task<List<PELTAVIAObjetChatItemDataEntity>> GetPELTAVIAObjetChatItemDataEntityByPELTAVIAObjetGuidAsync(String axiobjetchatguid, DateTimeOffset since)
        {
            try
            {
                TableClient tableClient = tableServiceClient.GetTableClient(_axiobjetchatitemdatatable);
                var items = new List<PELTAVIAObjetChatItemDataEntity>();

                // The bound is inclusive. With since at 10:00:00, an item stamped exactly 10:00:00
                // is returned and one stamped 09:59:59 is not. RegitserationTimeStamp is not a
                // key, so the service reads the whole partition and filters it. Results keep
                // RowKey order and are not sorted by the timestamp.
                AsyncPageable<PELTAVIAObjetChatItemDataEntity> queryResultsFilter = tableClient.QueryAsync<PELTAVIAObjetChatItemDataEntity>(e => e.PartitionKey == axiobjetchatguid && e.RegitserationTimeStamp >= since);
                await foreach (var item in queryResultsFilter)
                {
                    items.Add(item);
                }
                // An empty list means no item in the chat is that recent. It differs from the null
                // returned on failure.
                return items;
            }
            catch (RequestFailedException e) when (e.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
                return null;
            }
            catch (RequestFailedException e) when (e.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
                return null;
            }
            catch (RequestFailedException e)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
                return null;
            }
            catch (Exception e)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Inserts the entity if its PartitionKey and RowKey are new, and updates the existing row
        /// otherwise. True means the service accepted the write.
        /// </summary>
        public async Task<bool> SavePELTAVIAObjetChatItemDataEntityAsync(PELTAVIAObjetChatItemDataEntity entity)
        {
            try
            {
                TableClient tableClient = tableServiceClient.GetTableClient(_axiobjetchatitemdatatable);
                // No update mode is given, so UpsertEntityAsync merges. Properties stored on the
                // existing row but absent from entity are kept rather than removed. No ETag is
                // checked either, so a concurrent change to the same row is overwritten.
                await tableClient.UpsertEntityAsync(entity);
                return true;
            }
            catch (RequestFailedException e) when (e.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
                return false;
            }
            catch (RequestFailedException e) when (e.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
                return false;
            }
            catch (RequestFailedException e)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
                return false;
            }
            catch (Exception e)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Deletes by the entity's PartitionKey and RowKey only. Its other properties are ignored.
        /// </summary>
        public async Task<bool> DeletePELTAVIAObjetChatItemDataEntityAsync(PELTAVIAObjetChatItemDataEntity entity)
        {
            try
            {
                TableClient tableClient = tableServiceClient.GetTableClient(_axiobjetchatitemdatatable);
                // No ETag is passed, so the delete is unconditional and removes the row even if it
                // changed since it was read. A null entity throws NullReferenceException here, and
                // the last catch turns it into false.
                await tableClient.DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (RequestFailedException e) when (e.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
                return false;
            }
            catch (RequestFailedException e) when (e.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
                return false;
            }
            catch (RequestFailedException e)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
                return false;
            }
            catch (Exception e)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
                return false;
            }
        }

        #endregion

        #region PELTAVIAObjetChatUser

        /// <summary>
        /// Looks up a user row by RowKey across every partition. The three-key lookup below
        /// compares RowKey with a user guid. If that holds for a user who appears in several chats,
        /// only the row with the lowest PartitionKey is returned.
        /// </summary>
        public async Task<PELTAVIAObjetChatUserDataEntity> GetPELTAVIAObjetChatUserDataEntityAsync(string rowkey)
        {
            try
            {
                TableClient tableClient = tableServiceClient.GetTableClient(_axiobjetchatuserdatatable);
                var items = new List<PELTAVIAObjetChatUserDataEntity>();
                AsyncPageable<PELTAVIAObjetChatUserDataEntity> queryResultsLINQ = tableClient.QueryAsync<PELTAVIAObjetChatUserDataEntity>(e => e.RowKey == rowkey);
                await foreach (var item in queryResultsLINQ)
                {
                    items.Add(item);
                }
                // Null here covers both "no such user" and a failed query.
                return items.FirstOrDefault();
            }
            catch (RequestFailedException e) when (e.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
                return null;
            }
            catch (RequestFailedException e) when (e.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
                return null;
            }
            catch (RequestFailedException e)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
                return null;
            }
            catch (Exception e)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Looks up one participant by both keys plus UserKind: axiobjetguid is the PartitionKey and
        /// userguid the RowKey. Returns null if no row matches all three values or if the query
        /// fails.
        /// </summary>
        public async Task<PELTAVIAObjetChatUserDataEntity> GetPELTAVIAObjetChatUserDataEntityAsync(String axiobjetguid, String userguid, String userkind)
        {
            try
            {
                TableClient tableClient = tableServiceClient.GetTableClient(_axiobjetchatuserdatatable);
                var items = new List<PELTAVIAObjetChatUserDataEntity>();
                // PartitionKey and RowKey together identify at most one row, so UserKind acts only
                // as a check. A row with the right keys but another kind yields null.
                AsyncPageable<PELTAVIAObjetChatUserDataEntity> queryResultsLINQ = tableClient.QueryAsync<PELTAVIAObjetChatUserDataEntity>(e => e.PartitionKey == axiobjetguid && e.RowKey == userguid && e.UserKind == userkind);
                await foreach (var item in queryResultsLINQ)
                {
                    items.Add(item);
                }
                // Because at most one row can match, FirstOrDefault picks either that row or null.
                return items.FirstOrDefault();
            }
            catch (RequestFailedException e) when (e.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
                return null;
            }
            catch (RequestFailedException e) when (e.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
                return null;
            }
            catch (RequestFailedException e)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
                return null;
            }
            catch (Exception e)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
                return null;
            }
        }
        /// <summary>
        /// Lists every user row whose PartitionKey is the given guid. An empty list means no users
        /// are stored for it, and null means the query failed.
        /// </summary>
        public async Task<List<PELTAVIAObjetChatUserDataEntity>> GetPELTAVIAObjetChatUserDataEntityByPELTAVIAObjetGuidAsync(String axiobjetguid)
        {
            try
            {
                TableClient tableClient = tableServiceClient.GetTableClient(_axiobjetchatuserdatatable);
                var items = new List<PELTAVIAObjetChatUserDataEntity>();

                AsyncPageable<PELTAVIAObjetChatUserDataEntity> queryResultsFilter = tableClient.QueryAsync<PELTAVIAObjetChatUserDataEntity>(e => e.PartitionKey == axiobjetguid);
                await foreach (var item in queryResultsFilter)
                {
                    items.Add(item);
                }
                // Rows come back in RowKey order within the partition.
                return items;
            }
            catch (RequestFailedException e) when (e.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
                return null;
            }
            catch (RequestFailedException e) when (e.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
                return null;
            }
            catch (RequestFailedException e)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
                return null;
            }
            catch (Exception e)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Uses the same insert-or-update rule as the chat item save: the keys pick the row, and
        /// true means the write was accepted.
        /// </summary>
        public async Task<bool> SavePELTAVIAObjetChatUserDataEntityAsync(PELTAVIAObjetChatUserDataEntity entity)
        {
            try
            {
                TableClient tableClient = tableServiceClient.GetTableClient(_axiobjetchatuserdatatable);
                // Merge mode keeps stored properties that the entity does not carry. There is no
                // ETag check, so the last writer wins.
                await tableClient.UpsertEntityAsync(entity);
                return true;
            }
            catch (RequestFailedException e) when (e.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
                return false;
            }
            catch (RequestFailedException e) when (e.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
                return false;
            }
            catch (RequestFailedException e)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
                return false;
            }
            catch (Exception e)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Removes the user row named by the entity's two keys, whatever its other properties hold.
        /// </summary>
        public async Task<bool> DeletePELTAVIAObjetChatUserDataEntityAsync(PELTAVIAObjetChatUserDataEntity entity)
        {
            try
            {
                TableClient tableClient = tableServiceClient.GetTableClient(_axiobjetchatuserdatatable);
                // The delete is unconditional because no ETag is passed. A null entity fails on
                // the key access and yields false.
                await tableClient.DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (RequestFailedException e) when (e.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
                return false;
            }
            catch (RequestFailedException e) when (e.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
                return false;
            }
            catch (RequestFailedException e)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
                return false;
            }
            catch (Exception e)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
                return false;
            }
        }

        #endregion
        #region PELTAVIAObjetIndexing

        /// <summary>
        /// Fetches an indexing record by RowKey across every partition. With duplicates, the row
        /// with the lowest PartitionKey is returned, and no match or a failure gives null.
        /// </summary>
        public async Task<PELTAVIAObjetIndexingDataEntity> GetPELTAVIAObjetIndexingDataEntityAsync(string rowkey)
        {
            try
            {
                // This uses the indexing table, so a RowKey is only looked up among indexing
                // records and never among chat rows.
                TableClient tableClient = tableServiceClient.GetTableClient(_axiobjetindexingdatatable);
                var items = new List<PELTAVIAObjetIndexingDataEntity>();
                AsyncPageable<PELTAVIAObjetIndexingDataEntity> queryResultsLINQ = tableClient.QueryAsync<PELTAVIAObjetIndexingDataEntity>(e => e.RowKey == rowkey);
                await foreach (var item in queryResultsLINQ)
                {
                    items.Add(item);
                }
                // The list can hold several rows, but only the first in PartitionKey order is
                // returned. The rest are dropped.
                return items.FirstOrDefault();
            }
            catch (RequestFailedException e) when (e.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
                return null;
            }
            catch (RequestFailedException e) when (e.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
                return null;
            }
            catch (RequestFailedException e)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
                return null;
            }
            catch (Exception e)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
                return null;
            }
        }
        /// <summary>
        /// Lists indexing records whose PELTAVIAObjetCode equals code. The result can hold several rows.
        /// An empty list means no match, and null means failure.
        /// </summary>
        public async Task<List<PELTAVIAObjetIndexingDataEntity>> GetPELTAVIAObjetIndexingDataEntityByMicroCodeAsync(String code)
        {
            try
            {
                // As in the other reads, creating the client sends no request. Failures appear
                // only during enumeration below.
                TableClient tableClient = tableServiceClient.GetTableClient(_axiobjetindexingdatatable);
                var items = new List<PELTAVIAObjetIndexingDataEntity>();

                // PELTAVIAObjetCode is an ordinary property, not a key, so the service scans the whole
                // table for this filter. The cost grows with the table size rather than with the
                // number of matches.
                AsyncPageable<PELTAVIAObjetIndexingDataEntity> queryResultsFilter = tableClient.QueryAsync<PELTAVIAObjetIndexingDataEntity>(e => e.PELTAVIAObjetCode == code);
                // Every matching row is collected into one list with no cap. A code shared by many
                // records returns them all, and they are held in memory together.
                await foreach (var item in queryResultsFilter)
                {
                    items.Add(item);
                }
                // Rows come back in PartitionKey and then RowKey order, because the filter spans
                // partitions.
                return items;
            }
            catch (RequestFailedException e) when (e.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
                // A missing indexing table yields null, the same as any other failure. An existing
                // table with no matching code yields an empty list.
                return null;
            }
            catch (RequestFailedException e) when (e.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
                return null;
            }
            catch (RequestFailedException e)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
                return null;
            }
            catch (Exception e)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
                // The last catch also covers non-storage exceptions, so this method never throws
                // to its caller.
                return null;
            }
        }
        #endregion
    }
}
