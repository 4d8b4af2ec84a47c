/*
 * Stores, reads and deletes four kinds of table entities in Azure Table Storage. Each kind lives
 * in its own table, named by a field of the partial class and reached through the shared
 * tableServiceClient. Each method gets a TableClient for its table, makes one service call or
 * query, and turns every exception into a Trace line plus a failure value: false for saves and
 * deletes, null for reads and lists. Reads load all matching rows into a list before returning
 * either the list or its first element, so a missing row yields null and an empty query yields an
 * empty list. No method depends on another having been called first.
 */
using Azure;
using Azure.Data.Tables;
using Azure.Data.Tables.Models;

using VelleRio.CloudService.Azure.TableDataEntity;

using System.Diagnostics;
using System.Linq.Expressions;

namespace VelleRio.CloudService.Azure.CloudServices
{
    public partial class PELTAVIAObjetServiceManager
    {
        #region "PELTAVIAObjetDataEntity"
        /// <summary>
        /// Writes the entity by its PartitionKey and RowKey with Merge mode. A new row is inserted,
        /// while an existing row keeps any stored properties the entity does not carry and has the
        /// others overwritten. The upsert sends no ETag condition, so when two saves hit the same
        /// keys, whichever write lands last wins. The method returns true once the service accepts
        /// the write and false after any caught exception, so callers see only false and find the
        /// reason in the trace output.
        /// </summary>
        public async Task<bool> SavePELTAVIAObjetDataEntityAsync(PELTAVIAObjetDataEntity entity)
        {
            try
            {
                // GetTableClient only builds a client object for the named table and makes no
                // network call, so a missing table surfaces later as a TableNotFound error from
                // the upsert, caught below.
                var _tableClient = tableServiceClient.GetTableClient(_axiobjetdatatable);

                // 멱등성 보장 업서트 (InsertOrMerge 대체)
                await _tableClient.UpsertEntityAsync(entity, TableUpdateMode.Merge);

                return true;
            }
            catch (RequestFailedException s) when (s.ErrorCode == TableErrorCode.TableNotFound)
            {
                // This clause is reached only when the when filter matched TableNotFound. The
                // filtered clauses sit before the plain RequestFailedException clause because only
                // the first matching catch runs, and reversing them would route these codes to the
                // generic message.
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException s) when (s.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException r)
            {
                // Any other error code reported by the service ends here, with the service's
                // message text appended.
                Trace.WriteLine("StorageException at " + System.Reflection.MethodInfo.GetCurrentMethod()?.Name + " occurred: " + r.Message);
            }
            catch (Exception ex)
            {
                // Any remaining exception type also ends here, so the method does not pass
                // exceptions on to its caller.
                Trace.WriteLine("StorageException at " + System.Reflection.MethodInfo.GetCurrentMethod()?.Name + " occurred: " + ex.Message);
            }

            // Reached only after one of the catch clauses has run.
            return false;
        }
        
        /// <summary>
        /// Removes the row addressed by the entity's PartitionKey and RowKey; no other property of
        /// the entity is used. A null entity throws NullReferenceException at the key lookup inside
        /// the try, and the last catch turns that into false.
        /// </summary>
        public async Task<bool> DeletePELTAVIAObjetDataEntityAsync(PELTAVIAObjetDataEntity entity)
        {
            try
            {
                var _tableClient = tableServiceClient.GetTableClient(_axiobjetdatatable);

                // No ETag is passed, so the delete is unconditional and does not require the row
                // to be unchanged since it was read.
                await _tableClient.DeleteEntityAsync(entity.PartitionKey, entity.RowKey);

                return true;
            }
            catch (RequestFailedException s) when (s.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException s) when (s.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException r)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodInfo.GetCurrentMethod()?.Name + " occurred: " + r.Message);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodInfo.GetCurrentMethod()?.Name + " occurred: " + ex.Message);
            }

            return false;
        }
        #endregion

        #region "PELTAVIAObjetItemDataEntity"
        /// <summary>
        /// Looks up an item by RowKey alone, so the filter has no PartitionKey and the service
        /// scans every partition of the table. All matches are collected and the first is returned.
        /// The service orders rows by PartitionKey, then RowKey, so if the same RowKey exists under
        /// partitions "a" and "b", the row from "a" is returned. No match gives null, the same
        /// value as a caught error, so callers cannot tell the two apart.
        /// </summary>
        public async Task<PELTAVIAObjetItemDataEntity> GetPELTAVIAObjetItemDataEntityAsync(string rowkey)
        {
            try
            {
                var _tableClient = tableServiceClient.GetTableClient(_axiobjetitemdatatable);

                var result = new List<PELTAVIAObjetItemDataEntity>();
                // QueryAsync translates the lambda into a server-side filter and pages through the
                // results. The await foreach follows the pages until every one is read, before
                // FirstOrDefault picks a row.
                await foreach (var entity in _tableClient.QueryAsync<PELTAVIAObjetItemDataEntity>(e => e.RowKey == rowkey))
                {
                    result.Add(entity);
                }

                return result.FirstOrDefault();
            }
            catch (RequestFailedException s) when (s.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException s) when (s.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException r)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodInfo.GetCurrentMethod()?.Name + " occurred: " + r.Message);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodInfo.GetCurrentMethod()?.Name + " occurred: " + ex.Message);
            }

            // Reached only after a caught exception.
            return null;
        }

        /// <summary>
        /// Returns every item whose PartitionKey equals the given guid. An empty list means no
        /// rows, while null means an exception was caught, so callers should check for null before
        /// iterating.
        /// </summary>
        public async Task<List<PELTAVIAObjetItemDataEntity>> GetPELTAVIAObjetItemDataEntityByPELTAVIAObjetGuidAsync(string axiobjetguid)
        {
            try
            {
                var _tableClient = tableServiceClient.GetTableClient(_axiobjetitemdatatable);

                var result = new List<PELTAVIAObjetItemDataEntity>();
                // Filtering on PartitionKey alone keeps the query inside a single partition.
                await foreach (var entity in _tableClient.QueryAsync<PELTAVIAObjetItemDataEntity>(e => e.PartitionKey == axiobjetguid))
                {
                    result.Add(entity);
                }

                // Within one partition the service returns rows in RowKey order, and the list
                // keeps that order.
                return result;
            }
            catch (RequestFailedException s) when (s.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException s) when (s.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException r)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodInfo.GetCurrentMethod()?.Name + " occurred: " + r.Message);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodInfo.GetCurrentMethod()?.Name + " occurred: " + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Applies the same merge-upsert to the item table: stored properties the entity lacks are
        /// kept, and no ETag check is made. Returns true on acceptance and false after any caught
        /// exception.
        /// </summary>
        public async Task<bool> SavePELTAVIAObjetItemDataEntityAsync(PELTAVIAObjetItemDataEntity entity)
        {
            try
            {
                var _tableClient = tableServiceClient.GetTableClient(_axiobjetitemdatatable);

                // 멱등성 보장 업서트 (InsertOrMerge 대체)
                await _tableClient.UpsertEntityAsync(entity, TableUpdateMode.Merge);

                return true;
            }
            catch (RequestFailedException s) when (s.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException s) when (s.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException r)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodInfo.GetCurrentMethod()?.Name + " occurred: " + r.Message);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodInfo.GetCurrentMethod()?.Name + " occurred: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Deletes the item row by its two keys only. Failures, including a null entity, return
        /// false and are written to the trace.
        /// </summary>
        public async Task<bool> DeletePELTAVIAObjetItemDataEntityAsync(PELTAVIAObjetItemDataEntity entity)
        {
            try
            {
                var _tableClient = tableServiceClient.GetTableClient(_axiobjetitemdatatable);

                await _tableClient.DeleteEntityAsync(entity.PartitionKey, entity.RowKey);

                return true;
            }
            catch (RequestFailedException s) when (s.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException s) when (s.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException r)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodInfo.GetCurrentMethod()?.Name + " occurred: " + r.Message);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodInfo.GetCurrentMethod()?.Name + " occurred: " + ex.Message);
            }

            return false;
        }
        #endregion

        #region "PELTAVIAObjetFuelDataEntity"
        /// <summary>
        /// Treats the argument as a PartitionKey and returns the first fuel row in that partition,
        /// which is the one with the lowest RowKey. With rows (g1, r1) and (g1, r2), the result is
        /// the r1 row. All rows of the partition are still read before the pick, and null covers
        /// both an empty partition and a caught error.
        /// </summary>
        public async Task<PELTAVIAObjetFuelDataEntity> GetPELTAVIAObjetFuelDataEntityAsync(string axiobjetguid)
        {
            try
            {
                var _tableClient = tableServiceClient.GetTableClient(_axiobjetfueldatatable);

                var result = new List<PELTAVIAObjetFuelDataEntity>();
                await foreach (var entity in _tableClient.QueryAsync<PELTAVIAObjetFuelDataEntity>(e => e.PartitionKey == axiobjetguid))
                {
                    result.Add(entity);
                }

                // FirstOrDefault on an empty list gives null, so an absent partition is not an
                // error here.
                return result.FirstOrDefault();
            }
            catch (RequestFailedException s) when (s.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException s) when (s.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException r)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodInfo.GetCurrentMethod()?.Name + " occurred: " + r.Message);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodInfo.GetCurrentMethod()?.Name + " occurred: " + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Finds a fuel row by RowKey across all partitions. As with the item lookup, the lowest
        /// PartitionKey wins when the key repeats, and null means either no match or a caught
        /// error.
        /// </summary>
        public async Task<PELTAVIAObjetFuelDataEntity> GetPELTAVIAObjetFuelDataEntityByRowkeyAsync(string rowkey)
        {
            try
            {
                var _tableClient = tableServiceClient.GetTableClient(_axiobjetfueldatatable);

                var result = new List<PELTAVIAObjetFuelDataEntity>();
                await foreach (var entity in _tableClient.QueryAsync<PELTAVIAObjetFuelDataEntity>(e => e.RowKey == rowkey))
                {
                    result.Add(entity);
                }

                return result.FirstOrDefault();
            }
            catch (RequestFailedException s) when (s.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException s) when (s.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException r)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodInfo.GetCurrentMethod()?.Name + " occurred: " + r.Message);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodInfo.GetCurrentMethod()?.Name + " occurred: " + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Upserts a fuel row with Merge mode, so on an existing row, properties absent from the
        /// entity keep their stored values. Returns false after any caught exception.
        /// </summary>
        public async Task<bool> SavePELTAVIAObjetFuelDataEntityAsync(PELTAVIAObjetFuelDataEntity entity)
        {
            try
            {
                var _tableClient = tableServiceClient.GetTableClient(_axiobjetfueldatatable);

                // 멱등성 보장 업서트 (InsertOrMerge 대체)
                await _tableClient.UpsertEntityAsync(entity, TableUpdateMode.Merge);

                return true;
            }
            catch (RequestFailedException s) when (s.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException s) when (s.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException r)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodInfo.GetCurrentMethod()?.Name + " occurred: " + r.Message);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodInfo.GetCurrentMethod()?.Name + " occurred: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Deletes the fuel row at the entity's keys unconditionally; any caught exception gives
        /// false.
        /// </summary>
        public async Task<bool> DeletePELTAVIAObjetFuelDataEntityAsync(PELTAVIAObjetFuelDataEntity entity)
        {
            try
            {
                var _tableClient = tableServiceClient.GetTableClient(_axiobjetfueldatatable);

                await _tableClient.DeleteEntityAsync(entity.PartitionKey, entity.RowKey);

                return true;
            }
            catch (RequestFailedException s) when (s.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException s) when (s.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException r)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodInfo.GetCurrentMethod()?.Name + " occurred: " + r.Message);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodInfo.GetCurrentMethod()?.Name + " occurred: " + ex.Message);
            }

            return false;
        }
        #endregion

        #region "PELTAVIAObjetUserDataEntity"
        /// <summary>
        /// Looks up a user row by RowKey alone, scanning all partitions. This overload ignores
        /// UserKind, unlike the three-argument overload below, and returns the row from the lowest
        /// PartitionKey when the key repeats.
        /// </summary>
        public async Task<PELTAVIAObjetUserDataEntity> GetPELTAVIAObjetUserDataEntityAsync(string rowkey)
        {
            try
            {
                var _tableClient = tableServiceClient.GetTableClient(_axiobjetuserdatatable);

                var result = new List<PELTAVIAObjetUserDataEntity>();
                await foreach (var entity in _tableClient.QueryAsync<PELTAVIAObjetUserDataEntity>(e => e.RowKey == rowkey))
                {
                    result.Add(entity);
                }

                return result.FirstOrDefault();
            }
            catch (RequestFailedException s) when (s.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException s) when (s.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException r)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodInfo.GetCurrentMethod()?.Name + " occurred: " + r.Message);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodInfo.GetCurrentMethod()?.Name + " occurred: " + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Does a point lookup on PartitionKey and RowKey with an extra filter on UserKind, so at
        /// most one row can match. A row with both keys but a different UserKind gives null, just
        /// like a missing row or a caught error.
        /// </summary>
        public async Task<PELTAVIAObjetUserDataEntity> GetPELTAVIAObjetUserDataEntityAsync(string axiobjetguid, string userguid, string userkind)
        {
            try
            {
                var _tableClient = tableServiceClient.GetTableClient(_axiobjetuserdatatable);

                var result = new List<PELTAVIAObjetUserDataEntity>();
                // The three conditions are joined into one server-side filter, so the UserKind
                // comparison is made by the service, not on the client.
                await foreach (var entity in _tableClient.QueryAsync<PELTAVIAObjetUserDataEntity>(e =>
                    e.PartitionKey == axiobjetguid && e.RowKey == userguid && e.UserKind == userkind))
                {
                    result.Add(entity);
                }

                return result.FirstOrDefault();
            }
            catch (RequestFailedException s) when (s.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException s) when (s.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException r)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodInfo.GetCurrentMethod()?.Name + " occurred: " + r.Message);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodInfo.GetCurrentMethod()?.Name + " occurred: " + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Lists every user row in the partition for the given guid, in RowKey order. Returns an
        /// empty list when there are none and null after a caught error.
        /// </summary>
        public async Task<List<PELTAVIAObjetUserDataEntity>> GetPELTAVIAObjetUserDataEntityByPELTAVIAObjetGuidAsync(string axiobjetguid)
        {
            try
            {
                var _tableClient = tableServiceClient.GetTableClient(_axiobjetuserdatatable);

                var result = new List<PELTAVIAObjetUserDataEntity>();
                await foreach (var entity in _tableClient.QueryAsync<PELTAVIAObjetUserDataEntity>(e =>
                    e.PartitionKey == axiobjetguid))
                {
                    result.Add(entity);
                }

                return result;
            }
            catch (RequestFailedException s) when (s.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException s) when (s.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException r)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodInfo.GetCurrentMethod()?.Name + " occurred: " + r.Message);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodInfo.GetCurrentMethod()?.Name + " occurred: " + ex.Message);
            }

            // As with the item list, null rather than an empty list is how callers learn that the
            // query failed.
            return null;
        }
        #endregion
    }
}
