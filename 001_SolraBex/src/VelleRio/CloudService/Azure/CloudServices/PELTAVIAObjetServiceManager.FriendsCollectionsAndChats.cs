/*
 * Wraps insert-or-merge, delete and query calls against four Azure Table Storage tables behind
 * methods that never let an exception escape. Each method gets a table client from the shared
 * tableServiceClient using one of the table-name fields and issues a single operation. Any
 * exception becomes a trace line plus a sentinel result: false for saves and deletes, null for
 * reads. Queries stream their results into a list with await foreach, so every match is loaded
 * before the method returns. Calls are independent and need no particular order, but callers must
 * treat null as failure, while a query that matched nothing yields an empty list.
 */
using Azure;
using Azure.Data.Tables;
using Azure.Data.Tables.Models;
using VelleRio.CloudService.Azure.TableDataEntity;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;

namespace VelleRio.CloudService.Azure.CloudServices
{
    public partial class PELTAVIAObjetServiceManager
    {
        // PELTAVIAObjet User
        public async Task<Boolean> SavePELTAVIAObjetUserDataEntityAsync(PELTAVIAObjetUserDataEntity entity)
        {            
            // The try covers both the client lookup and the service call, so a failure while
            // building the request also ends as false instead of being thrown.
            try
            {
                // Merge mode inserts the entity if its PartitionKey/RowKey pair is absent.
                // Otherwise it writes only the properties this object carries and keeps any other
                // stored columns: a stored row with Name and Score, upserted with only Name, keeps
                // Score. No ETag is compared, so the last write to a property wins.
                await this.tableServiceClient.GetTableClient(_axiobjetuserdatatable).UpsertEntityAsync<PELTAVIAObjetUserDataEntity>(entity, TableUpdateMode.Merge);
                return true;
            }
            catch (RequestFailedException requestFailedException)
                when (requestFailedException.ErrorCode == TableErrorCode.TableNotFound)
            {
                // Catch clauses are tried top to bottom. The two when filters pick out specific
                // service error codes, the third catch takes any other service error, and the last
                // takes everything else. All four only log, then fall through to the sentinel
                // return.
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException requestFailedException)
                when (requestFailedException.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                // ResourceNotFound is the service code for a missing entity or resource, as
                // distinct from TableNotFound for a missing table.
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException requestFailedException)
            {
                // Service failures with any other error code land here, and the trace carries the
                // method name and the service message.
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + requestFailedException.Message);
            }
            catch (Exception e)
            {
                // Any other exception type is logged with the same "StorageException" prefix, so
                // the trace text alone does not separate service errors from other failures.
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
            }
            // Reached only after a catch block ran. A single false covers every failure kind, so
            // callers cannot tell a missing table from any other error.
            return false;
        }

        public async Task<Boolean> DeletePELTAVIAObjetUserDataEntityAsync(PELTAVIAObjetUserDataEntity entity)
        {
            try
            {
                // Only the two key properties are read from the argument, so an entity with
                // correct keys and no other data is enough to delete the row. A null argument
                // throws inside the try and ends as false.
                await this.tableServiceClient.GetTableClient(_axiobjetuserdatatable).DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (RequestFailedException requestFailedException)
                when (requestFailedException.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException requestFailedException)
                when (requestFailedException.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException requestFailedException)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + requestFailedException.Message);
            }
            catch (Exception e)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
            }
            return false;
        }

        // PELTAVIA Chat Object Friends
        public async Task<List<PELTAVIARensaTixObjetFriendDataEntity>?> GetPELTAVIARensaTixObjetFriendDataEntityAsync(string ownerguid)
        {
            try
            {
                // GetTableClient only builds a client for the named table and does not create the
                // table. A missing table surfaces later, as TableNotFound, while the query is
                // enumerated.
                var tableClient = this.tableServiceClient.GetTableClient(_rensatixobjetfrienddatatable);
                List<PELTAVIARensaTixObjetFriendDataEntity> listentities = new List<PELTAVIARensaTixObjetFriendDataEntity>();
                // The lambda becomes a server-side filter on PartitionKey, so this fetches every
                // friend row stored under one owner. Nothing is sent until enumeration starts
                // below.
                var results = tableClient.QueryAsync<PELTAVIARensaTixObjetFriendDataEntity>(e => e.PartitionKey == ownerguid);
                // await foreach follows the service's continuation tokens page by page, so a large
                // partition costs several round trips. A failure on any page discards the rows
                // already collected and leads to null.
                await foreach (var entity in results)
                {
                    listentities.Add(entity);
                }

                // On success this is never null; an owner with no rows yields an empty list.
                return listentities;
            }
            catch (RequestFailedException requestFailedException)
                when (requestFailedException.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException requestFailedException)
                when (requestFailedException.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException requestFailedException)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + requestFailedException.Message);
            }
            catch (Exception e)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
            }
            // null marks failure here, so callers must check for it before iterating, unlike the
            // empty list returned for an owner with no entries.
            return null;
        }

       
        public async Task<Boolean> SavePELTAVIARensaTixObjetFriendDataEntityAsync(PELTAVIARensaTixObjetFriendDataEntity entity)
        {
            try
            {
                // This uses the same merge-upsert rule as the user save: the keys select the row
                // and only the supplied properties are overwritten.
                await this.tableServiceClient.GetTableClient(_rensatixobjetfrienddatatable).UpsertEntityAsync<PELTAVIARensaTixObjetFriendDataEntity>(entity, TableUpdateMode.Merge);
                return true;
            }
            catch (RequestFailedException requestFailedException)
                when (requestFailedException.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException requestFailedException)
                when (requestFailedException.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException requestFailedException)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + requestFailedException.Message);
            }
            catch (Exception e)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
            }

            return false;
        }

        public async Task<Boolean> DeletePELTAVIARensaTixObjetFriendDataEntityAsync(PELTAVIARensaTixObjetFriendDataEntity entity)
        {
            try
            {
                // Removes one friend row identified by the entity's keys; other rows under the
                // same PartitionKey stay.
                await this.tableServiceClient.GetTableClient(_rensatixobjetfrienddatatable).DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (RequestFailedException requestFailedException)
                when (requestFailedException.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException requestFailedException)
                when (requestFailedException.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException requestFailedException)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + requestFailedException.Message);
            }
            catch (Exception e)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
            }
            return false;
        }


        // My Collections
        public async Task<PELTAVIAObjetMyCollectionDataEntity?> GetPELTAVIAObjetMyCollectionDataEntityAsync(string rowkey)
        {
            try
            {
                var tableClient = this.tableServiceClient.GetTableClient(_axiobjetmycollectiondatatable);
                List<PELTAVIAObjetMyCollectionDataEntity> listentities = new List<PELTAVIAObjetMyCollectionDataEntity>();
                // Filtering on RowKey alone gives the service no partition, so it must search
                // every partition of the collection table, and rows in different partitions may
                // share this RowKey.
                var results = tableClient.QueryAsync<PELTAVIAObjetMyCollectionDataEntity>(e => e.RowKey == rowkey);
                await foreach (var entity in results)
                {
                    listentities.Add(entity);
                }

                // When several partitions hold this RowKey, the first one returned is kept. The
                // service orders rows by PartitionKey then RowKey, so rows under owners "a" and
                // "b" yield the one under "a". No match gives null, the same value as a failure.
                return listentities.FirstOrDefault();
            }
            catch (RequestFailedException requestFailedException)
                when (requestFailedException.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException requestFailedException)
                when (requestFailedException.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException requestFailedException)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + requestFailedException.Message);
            }
            catch (System.Exception e)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
            }
            // This is the same null as for no match, so a caller cannot tell a storage error from
            // an absent collection.
            return null;
        }
        public async Task<List<PELTAVIAObjetMyCollectionDataEntity>?> GetPELTAVIAObjetMyCollectionDataEntityByOwnerGuidAsync(string ownerguid)
        {
            try
            {
                var tableClient = this.tableServiceClient.GetTableClient(_axiobjetmycollectiondatatable);
                List<PELTAVIAObjetMyCollectionDataEntity> listentities = new List<PELTAVIAObjetMyCollectionDataEntity>();
                // Lists every collection whose PartitionKey equals the owner guid, the same
                // partitioning the friend table uses.
                var results = tableClient.QueryAsync<PELTAVIAObjetMyCollectionDataEntity>(e => e.PartitionKey == ownerguid);
                await foreach (var entity in results)
                {
                    listentities.Add(entity);
                }

                return listentities;
            }
            catch (RequestFailedException requestFailedException)
                when (requestFailedException.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException requestFailedException)
                when (requestFailedException.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException requestFailedException)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + requestFailedException.Message);
            }
            catch (System.Exception e)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
            }
            return null;
        }

        public async Task<Boolean> SavePELTAVIAObjetMyCollectionDataEntityAsync(PELTAVIAObjetMyCollectionDataEntity entity)
        {
            try
            {
                // Writes to the collection table with the same insert-or-merge behaviour, keyed by
                // the entity's PartitionKey and RowKey.
                await this.tableServiceClient.GetTableClient(_axiobjetmycollectiondatatable).UpsertEntityAsync<PELTAVIAObjetMyCollectionDataEntity>(entity, TableUpdateMode.Merge);
                return true;
            }
            catch (RequestFailedException requestFailedException)
                when (requestFailedException.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException requestFailedException)
                when (requestFailedException.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException requestFailedException)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + requestFailedException.Message);
            }
            catch (Exception e)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
            }
            return false;
        }

        public async Task<Boolean> DeletePELTAVIAObjetMyCollectionDataEntityAsync(PELTAVIAObjetMyCollectionDataEntity entity)
        {
            try
            {
                // Deletes by key pair, so the entity's keys must match a stored row, for example
                // one obtained from either collection read above.
                await this.tableServiceClient.GetTableClient(_axiobjetmycollectiondatatable).DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (RequestFailedException requestFailedException)
                when (requestFailedException.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException requestFailedException)
                when (requestFailedException.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException requestFailedException)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + requestFailedException.Message);
            }
            catch (Exception e)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
            }
            return false;
        }

        // PELTAVIAObjetChat
        public async Task<PELTAVIAObjetChatDataEntity?> GetPELTAVIAObjetChatDataEntityAsync(string rowkey)
        {
            try
            {
                var chattable = this.tableServiceClient.GetTableClient(_axiobjetchatdatatable);
                List<PELTAVIAObjetChatDataEntity> listentities = new List<PELTAVIAObjetChatDataEntity>();
                // This is a RowKey lookup across all partitions of the chat table, resolved like
                // the collection lookup: all matches are gathered and only the first is returned.
                var results = chattable.QueryAsync<PELTAVIAObjetChatDataEntity>(e => e.RowKey == rowkey);
                await foreach (var entity in results)
                {
                    listentities.Add(entity);
                }

                // Returns null both when no chat matches and, below, when the query fails.
                return listentities.FirstOrDefault();
            }
            catch (RequestFailedException requestFailedException)
                when (requestFailedException.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException requestFailedException)
                when (requestFailedException.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException requestFailedException)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + requestFailedException.Message);
            }
            catch (System.Exception e)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
            }
            return null;
        }
        public async Task<List<PELTAVIAObjetChatDataEntity>?> GetPELTAVIAObjetChatDataEntityByPELTAVIAObjetGuidAsync(string axiobjetguid)
        {
            try
            {
                var chattable = this.tableServiceClient.GetTableClient(_axiobjetchatdatatable);
                List<PELTAVIAObjetChatDataEntity> listentities = new List<PELTAVIAObjetChatDataEntity>();
                // Here the partition key is the objet guid passed in, so one call returns all chat
                // rows grouped under that objet.
                var results = chattable.QueryAsync<PELTAVIAObjetChatDataEntity>(e => e.PartitionKey == axiobjetguid);
                await foreach (var entity in results)
                {
                    listentities.Add(entity);
                }

                // This list is non-null, and empty if that objet has no chats.
                return listentities;
            }
            catch (RequestFailedException requestFailedException)
                when (requestFailedException.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException requestFailedException)
                when (requestFailedException.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException requestFailedException)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + requestFailedException.Message);
            }
            catch (System.Exception e)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
            }
            return null;
        }

        public async Task<Boolean> SavePELTAVIAObjetChatDataEntityAsync(PELTAVIAObjetChatDataEntity entity)
        {
            try
            {
                // Merge keeps chat columns not set on the passed entity, so saving a chat object
                // with only some fields filled does not blank the others.
                await this.tableServiceClient.GetTableClient(_axiobjetchatdatatable).UpsertEntityAsync<PELTAVIAObjetChatDataEntity>(entity, TableUpdateMode.Merge);
                return true;
            }
            catch (RequestFailedException requestFailedException)
                when (requestFailedException.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException requestFailedException)
                when (requestFailedException.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException requestFailedException)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + requestFailedException.Message);
            }
            catch (Exception e)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
            }
            return false;
        }

        public async Task<Boolean> DeletePELTAVIAObjetChatDataEntityAsync(PELTAVIAObjetChatDataEntity entity)
        {
            try
            {
                // Chat deletion needs both keys; RowKey alone, as used by the single-chat read,
                // does not address the row.
                await this.tableServiceClient.GetTableClient(_axiobjetchatdatatable).DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (RequestFailedException requestFailedException)
                when (requestFailedException.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException requestFailedException)
                when (requestFailedException.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException requestFailedException)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + requestFailedException.Message);
            }
            catch (Exception e)
            {
                Trace.WriteLine("StorageException at " + MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
            }
            // As with the other writers, false is the only failure signal, and the cause appears
            // only in the trace output.
            return false;
        }
    }
}
