/*
 * Reads, upserts and deletes rows in three Azure tables that all share one tableServiceClient,
 * each method resolving its own TableClient from a table-name field on every call. Lookups run a
 * filtered query, buffer all matches in a list, and return either the first match or the whole
 * list. Writes and deletes report success as true. Every method catches storage and general
 * exceptions, writes a trace line, and returns null or false instead of throwing. For the
 * single-row getters, a missing row and a failed query therefore look the same to callers, since
 * both give null.
 */
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using VelleRio.CloudService.Azure.TableDataEntity;
using System.Diagnostics;
using System.IO.Compression;
using System.Reflection;

using Azure;
using Azure.Data.Tables;
using Azure.Data.Tables.Models;
using Azure.Storage.Queues;
using Azure.Storage.Queues.Models;

namespace VelleRio.CloudService.Azure.CloudServices
{
    public partial class PELTAVIAObjetServiceManager
    {
        #region User Entity Actions 
        /// <summary>
        /// The kind argument chooses which column querystring is compared against. A kind value
        /// that no case handles runs no query, so the list stays empty and the method returns null.
        /// </summary>
        public async Task<PELTAVIAPlatformUserSignInItemEntity?> GetPELTAVIAPlatformUserSignInItemEntityAsync(UserDataQueryKind kind, string querystring)
        {
            // GetTableClient only builds a client object and makes no request. A missing table
            // shows up later, when the query is enumerated inside the try, and is handled by the
            // TableNotFound filter.
            TableClient tableClient = tableServiceClient.GetTableClient(_axiplatformuserdatatable);
            try
            {
                // Every matching row is read into this list before the first one is taken, so a
                // query on a non-unique column fetches all matches even though only one is
                // returned. Table storage returns rows ordered by PartitionKey and then RowKey.
                // For example, two rows sharing a phone number yield the one with the lower key
                // pair.
                List<PELTAVIAPlatformUserSignInItemEntity> userentity = new List<PELTAVIAPlatformUserSignInItemEntity>();
             
                switch (kind)
                {
                    case UserDataQueryKind.UserID:
                        // The lambda filter is turned into a server-side filter on one property.
                        // None of these filters names a PartitionKey, so each case searches the
                        // whole table rather than a single partition.
                        await foreach (PELTAVIAPlatformUserSignInItemEntity entity in tableClient.QueryAsync<PELTAVIAPlatformUserSignInItemEntity>(e => e.UserID == querystring))
                        {
                            userentity.Add(entity);
                        }
                        break;
                    case UserDataQueryKind.CertificationID:
                        await foreach (PELTAVIAPlatformUserSignInItemEntity entity in tableClient.QueryAsync<PELTAVIAPlatformUserSignInItemEntity>(e => e.CertificationID == querystring))
                        {
                            userentity.Add(entity);
                        }
                        break;
                    case UserDataQueryKind.ControlAuthorizationCode:
                        await foreach (PELTAVIAPlatformUserSignInItemEntity entity in tableClient.QueryAsync<PELTAVIAPlatformUserSignInItemEntity>(e => e.ControlAuthorizationCode == querystring))
                        {
                            userentity.Add(entity);
                        }
                        break;
                    case UserDataQueryKind.MobilePhoneNo:
                        // MobilePhoneNo compares against the UserPhoneNumberID property, so the
                        // stored phone value must be written to that property for this lookup to
                        // find it.
                        await foreach (PELTAVIAPlatformUserSignInItemEntity entity in tableClient.QueryAsync<PELTAVIAPlatformUserSignInItemEntity>(e => e.UserPhoneNumberID == querystring))
                        {
                            userentity.Add(entity);
                        }
                        break;
                    case UserDataQueryKind.RemoteSignAccessCode:
                        await foreach (PELTAVIAPlatformUserSignInItemEntity entity in tableClient.QueryAsync<PELTAVIAPlatformUserSignInItemEntity>(e => e.RemoteSignAccessCode == querystring))
                        {
                            userentity.Add(entity);
                        }
                        break;
                    case UserDataQueryKind.RemotePeerSignAccessCode:
                        await foreach (PELTAVIAPlatformUserSignInItemEntity entity in tableClient.QueryAsync<PELTAVIAPlatformUserSignInItemEntity>(e => e.RemotePeerSignAccessCode == querystring))
                        {
                            userentity.Add(entity);
                        }
                        break;
                }

                // FirstOrDefault on an empty list gives null, the same value returned after a
                // caught failure.
                return userentity.FirstOrDefault();
            }
            catch (RequestFailedException ex)
            when (ex.ErrorCode == TableErrorCode.TableNotFound)
            {
                // The when filters are tried in order, so TableNotFound and ResourceNotFound get
                // their own messages. The unfiltered RequestFailedException handler below them
                // catches every other storage status. Each path falls through to the null return.
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException ex)
            when (ex.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException ex)
            {
                Trace.WriteLine($"StorageException at {MethodBase.GetCurrentMethod()?.Name} occurred: {ex.Message}");
            }
            catch (Exception ex)
            {
                // Any exception that is not a RequestFailedException is also swallowed here, so
                // the method never throws to its caller for any failure inside the try.
                Trace.WriteLine($"StorageException at {MethodBase.GetCurrentMethod()?.Name} occurred: {ex.Message}");
            }
            return null;
        }

        /// <summary>
        /// Matches on RowKey alone without a PartitionKey, so this is a table-wide query rather
        /// than a point read. If the same RowKey exists in several partitions, the one in the
        /// lowest partition is returned.
        /// </summary>
        public async Task<PELTAVIAPlatformUserSignInItemEntity?> GetPELTAVIAPlatformUserSignInItemEntityAsync(string guid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_axiplatformuserdatatable);
            try
            {
                List<PELTAVIAPlatformUserSignInItemEntity> userentity = new List<PELTAVIAPlatformUserSignInItemEntity>();

                await foreach (PELTAVIAPlatformUserSignInItemEntity entity in tableClient.QueryAsync<PELTAVIAPlatformUserSignInItemEntity>(e => e.RowKey == guid))
                {
                    userentity.Add(entity);
                }
                return userentity.FirstOrDefault();
            }
            catch (RequestFailedException ex)
            when (ex.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException ex)
            when (ex.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException ex)
            {
                Trace.WriteLine($"StorageException at {MethodBase.GetCurrentMethod()?.Name} occurred: {ex.Message}");
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"StorageException at {MethodBase.GetCurrentMethod()?.Name} occurred: {ex.Message}");
            }
            return null;
        }

        /// <summary>
        /// UpsertEntityAsync uses Merge mode by default. Properties missing from the passed entity
        /// keep their stored values, and a row that does not exist is inserted. No ETag is checked,
        /// so concurrent saves overwrite each other, with the last write winning.
        /// </summary>
        public async Task<bool> SavePELTAVIAPlatformUserSignInItemEntityAsync(PELTAVIAPlatformUserSignInItemEntity entity)
        {
            try
            {
                // Here the client is created inside the try, unlike the getters, so any error
                // while creating it is also turned into a false result.
                TableClient tableClient = tableServiceClient.GetTableClient(_axiplatformuserdatatable);
                await tableClient.UpsertEntityAsync(entity);
                return true;
            }
            catch (RequestFailedException ex)
            when (ex.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException ex)
            when (ex.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException ex)
            {
                Trace.WriteLine($"StorageException at {MethodBase.GetCurrentMethod()?.Name} occurred: {ex.Message}");
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"StorageException at {MethodBase.GetCurrentMethod()?.Name} occurred: {ex.Message}");
            }
            // Reached only after a caught exception. True is returned only after the upsert
            // completes.
            return false;
        }

        /// <summary>
        /// Only PartitionKey and RowKey are read from the entity, and its other properties are
        /// ignored. A null entity throws NullReferenceException at the key access, which the
        /// general catch turns into false. The delete call is made without an ETag condition, so it
        /// does not check whether the row changed since it was read.
        /// </summary>
        public async Task<bool> DeletePELTAVIAPlatformUserSignInItemEntityAsync(PELTAVIAPlatformUserSignInItemEntity entity)
        {
            try
            {
                TableClient tableClient = tableServiceClient.GetTableClient(_axiplatformuserdatatable);
                await tableClient.DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (RequestFailedException ex)
            when (ex.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException ex)
            when (ex.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException ex)
            {
                Trace.WriteLine($"StorageException at {MethodBase.GetCurrentMethod()?.Name} occurred: {ex.Message}");
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"StorageException at {MethodBase.GetCurrentMethod()?.Name} occurred: {ex.Message}");
            }
            return false;
        }
        #endregion
        #region CPR Entity Actions 
        /// <summary>
        /// Both conditions are combined into one filter, so a row must match platform and device
        /// UID together. When several rows share that pair, the first in key order is returned.
        /// </summary>
        public async Task<PELTAVIACuratorDataEntity?> GetPELTAVIACuratorDataEntityByCuratorUIDAsync(string platform, string duid)
        {
            // Curator lookups use a different table field from the user methods, so user and
            // curator rows never mix.
            TableClient tableClient = tableServiceClient.GetTableClient(_axicuratordatatable);
            try
            {
                List<PELTAVIACuratorDataEntity> entities = new List<PELTAVIACuratorDataEntity>();
                await foreach (PELTAVIACuratorDataEntity entity in tableClient.QueryAsync<PELTAVIACuratorDataEntity>(e => e.CuratorPlatform == platform && e.CuratorDeviceUID == duid))
                {
                    entities.Add(entity);
                }
                return entities.FirstOrDefault();
            }
            catch (RequestFailedException ex)
            when (ex.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException ex)
            when (ex.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException ex)
            {
                Trace.WriteLine($"StorageException at {MethodBase.GetCurrentMethod()?.Name} occurred: {ex.Message}");
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"StorageException at {MethodBase.GetCurrentMethod()?.Name} occurred: {ex.Message}");
            }
            return null;
        }

        /// <summary>
        /// Looks up by RowKey across all partitions of the curator table, with the same first-match
        /// rule as the user GUID lookup.
        /// </summary>
        public async Task<PELTAVIACuratorDataEntity?> GetPELTAVIACuratorDataEntityByCuratorGuidAsync(string guid)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_axicuratordatatable);
            try
            {
                List<PELTAVIACuratorDataEntity> entities = new List<PELTAVIACuratorDataEntity>();
                await foreach (PELTAVIACuratorDataEntity entity in tableClient.QueryAsync<PELTAVIACuratorDataEntity>(e => e.RowKey == guid))
                {
                    entities.Add(entity);
                }
                return entities.FirstOrDefault();
            }
            catch (RequestFailedException ex)
            when (ex.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException ex)
            when (ex.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException ex)
            {
                Trace.WriteLine($"StorageException at {MethodBase.GetCurrentMethod()?.Name} occurred: {ex.Message}");
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"StorageException at {MethodBase.GetCurrentMethod()?.Name} occurred: {ex.Message}");
            }
            return null;
        }

        /// <summary>
        /// MicroCode is an ordinary property, so this query scans the whole table. Null means
        /// either no row or a caught failure.
        /// </summary>
        public async Task<PELTAVIACuratorDataEntity?> GetPELTAVIACuratorDataEntityByMicroCodeAsync(string code)
        {
            TableClient tableClient = tableServiceClient.GetTableClient(_axicuratordatatable);
            try
            {
                List<PELTAVIACuratorDataEntity> entities = new List<PELTAVIACuratorDataEntity>();
                await foreach (PELTAVIACuratorDataEntity entity in tableClient.QueryAsync<PELTAVIACuratorDataEntity>(e => e.MicroCode == code))
                {
                    entities.Add(entity);
                }
                return entities.FirstOrDefault();
            }
            catch (RequestFailedException ex)
            when (ex.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException ex)
            when (ex.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException ex)
            {
                Trace.WriteLine($"StorageException at {MethodBase.GetCurrentMethod()?.Name} occurred: {ex.Message}");
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"StorageException at {MethodBase.GetCurrentMethod()?.Name} occurred: {ex.Message}");
            }
            return null;
        }

        /// <summary>
        /// Same Merge-mode upsert as the user save, applied to the curator table: true on
        /// completion, false after any caught error.
        /// </summary>
        public async Task<bool> SavePELTAVIACuratorDataEntityAsync(PELTAVIACuratorDataEntity entity)
        {
            try
            {
                TableClient tableClient = tableServiceClient.GetTableClient(_axicuratordatatable);
                await tableClient.UpsertEntityAsync(entity);
                return true;
            }
            catch (RequestFailedException ex)
            when (ex.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException ex)
            when (ex.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException ex)
            {
                Trace.WriteLine($"StorageException at {MethodBase.GetCurrentMethod()?.Name} occurred: {ex.Message}");
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"StorageException at {MethodBase.GetCurrentMethod()?.Name} occurred: {ex.Message}");
            }
            return false;
        }

        /// <summary>
        /// Deletes the curator row addressed by the entity's PartitionKey and RowKey. A null entity
        /// or a storage error produces false instead of an exception.
        /// </summary>
        public async Task<bool> DeleteAICPRDataItemEntityAsync(PELTAVIACuratorDataEntity entity)
        {
            try
            {
                TableClient tableClient = tableServiceClient.GetTableClient(_axicuratordatatable);
                await tableClient.DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (RequestFailedException ex)
            when (ex.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException ex)
            when (ex.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException ex)
            {
                Trace.WriteLine($"StorageException at {MethodBase.GetCurrentMethod()?.Name} occurred: {ex.Message}");
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"StorageException at {MethodBase.GetCurrentMethod()?.Name} occurred: {ex.Message}");
            }
            return false;
        }
        #endregion

        #region SelviMex User Links

        /// <summary>
        /// PartitionKey equal to guid keeps this query inside one partition, so it returns every
        /// link row stored for that user in key order.
        /// </summary>
        public async Task<List<SelviMexUserDataEntity>?> GetSelviMexUserDataEntityByUserGuidAsync(string guid)
        {
            // Stays null only when an exception is caught. A query with no matches still assigns
            // an empty list, so callers can tell failure from "no links".
            List<SelviMexUserDataEntity>? bookstaff = null;
            TableClient tableClient = tableServiceClient.GetTableClient(_selvimexuserdatatable);
            try
            {
                List<SelviMexUserDataEntity> entities = new List<SelviMexUserDataEntity>();
                await foreach (SelviMexUserDataEntity entity in tableClient.QueryAsync<SelviMexUserDataEntity>(e => e.PartitionKey == guid))
                {
                    entities.Add(entity);
                }

                // The collection expression copies the buffered matches into the returned list in
                // the order the service produced them.
                bookstaff = [.. entities];
            }
            catch (Exception ex)
            {
                // A single handler covers table-not-found and every other error, logging only the
                // message text without the method name. The null return marks the failure.
                Trace.WriteLine(ex.Message ?? "");
            }
            return bookstaff;
        }

        /// <summary>
        /// Filters on RowKey without a partition, so it returns every row with that RowKey across
        /// all partitions. One SelviMex GUID can therefore come back once for each partition that
        /// holds it.
        /// </summary>
        public async Task<List<SelviMexUserDataEntity>?> GetSelviMexUserDataEntityBySelviMexGuidAsync(string guid)
        {
            List<SelviMexUserDataEntity>? bookstaff = null;
            TableClient tableClient = tableServiceClient.GetTableClient(_selvimexuserdatatable);
            try
            {
                List<SelviMexUserDataEntity> entities = new List<SelviMexUserDataEntity>();
                await foreach (SelviMexUserDataEntity entity in tableClient.QueryAsync<SelviMexUserDataEntity>(e => e.RowKey == guid))
                {
                    entities.Add(entity);
                }

                bookstaff = [.. entities];
            }
            catch (Exception ex)
            {
                // As in the user-side lookup, any exception leaves the result null, while an empty
                // match set returns an empty list.
                Trace.WriteLine(ex.Message ?? "");
            }
            return bookstaff;
        }

        #endregion
    }
}
