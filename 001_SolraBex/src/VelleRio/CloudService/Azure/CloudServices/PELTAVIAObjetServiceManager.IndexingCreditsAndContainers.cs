/*
 * Reads and writes two Azure Table Storage tables, one for indexing rows and one for credit items,
 * and also holds the shared state of the partial class: the lazy singleton holder, the blob
 * container names, a map from entity type to table name, and two small data carriers. Each storage
 * method takes a TableClient from the shared tableServiceClient field, runs one query, upsert or
 * delete, and returns the result. Failures are caught and written to Trace, and the method then
 * returns null or false, so callers must check the result rather than expect an exception. Queries
 * buffer every returned entity into a list before returning.
 */
using Azure;
using Azure.Data.Tables;
using Azure.Data.Tables.Models;
using VelleRio.CloudService.Azure.TableDataEntity;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.Http;
using System.Resources;
using RensaTix.TableDataEntity;

namespace VelleRio.CloudService.Azure.CloudServices
{
    /// <summary>
    /// Implements Singleton pattern. This class contains all PELTAVIAObjet application level service calls.
    /// </summary>
    public partial class PELTAVIAObjetServiceManager
    {
        #region Table Storage

        /// <summary>
        /// Returns every indexing row in the partition whose key equals ownerguid. A list with no
        /// items means no rows matched, while null means the call failed, so callers can tell the
        /// two cases apart.
        /// </summary>
        public async Task<List<PELTAVIAObjetIndexingDataEntity>> GetPELTAVIAObjetIndexingDataEntityByOwnerGuidAsync(string ownerguid)
        {
            try
            {
                TableClient table = this.tableServiceClient.GetTableClient(_axiobjetindexingdatatable);
                List<PELTAVIAObjetIndexingDataEntity> entities = new List<PELTAVIAObjetIndexingDataEntity>();

                // The lambda is translated by the SDK into an OData filter on PartitionKey, which
                // keeps the query to a single partition; await foreach walks all result pages, so
                // a large partition is loaded into memory whole.
                await foreach (var entity in table.QueryAsync<PELTAVIAObjetIndexingDataEntity>(e => e.PartitionKey == ownerguid))
                {
                    entities.Add(entity);
                }

                return entities;
            }
            catch (RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.TableNotFound)
            {
                // The filtered clauses must come before the unfiltered RequestFailedException
                // clause, because C# rejects a catch clause that an earlier unfiltered clause of
                // the same type already covers.
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException ex)
            {
                // Only ex.Message is logged, not the stack trace; the null-conditional operator
                // keeps the log call from throwing when no method is returned.
                Trace.WriteLine("StorageException at " + System.Reflection.MethodBase.GetCurrentMethod()?.Name + " occurred: " + ex.Message);
            }
            catch (Exception ex)
            {
                // Errors that are not storage errors end up here too, for example a null argument
                // or a filter the SDK cannot translate, so the method still returns null instead
                // of throwing.
                Trace.WriteLine("StorageException at " + System.Reflection.MethodBase.GetCurrentMethod()?.Name + " occurred: " + ex.Message);
            }
            // Reached only after one of the catch clauses has run; a successful query always
            // returns from inside the try block.
            return null;
        }

        /// <summary>
        /// Matches on the code and class code properties only, with no partition or row key, so the
        /// service has to scan the whole table, and rows from any owner may be returned.
        /// </summary>
        public async Task<List<PELTAVIAObjetIndexingDataEntity>> GetPELTAVIAObjetIndexingDataEntityByMicroCodeAsync(
            string classcode, string code)
        {
            try
            {
                TableClient table = this.tableServiceClient.GetTableClient(_axiobjetindexingdatatable);
                List<PELTAVIAObjetIndexingDataEntity> entities = new List<PELTAVIAObjetIndexingDataEntity>();

                // Both conditions are sent together as one filter; a row must match both values
                // exactly, with no case folding.
                await foreach (var entity in table.QueryAsync<PELTAVIAObjetIndexingDataEntity>(
                    e => e.PELTAVIAObjetCode == code && e.PELTAVIAObjetClassCode == classcode))
                {
                    entities.Add(entity);
                }

                return entities;
            }
            catch (RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException ex)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodBase.GetCurrentMethod()?.Name + " occurred: " + ex.Message);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodBase.GetCurrentMethod()?.Name + " occurred: " + ex.Message);
            }
            return null;

        }

        /// <summary>
        /// This overload adds the kind to the filter and returns a single entity. Because the table
        /// service returns rows in PartitionKey then RowKey order, the first match is the one with
        /// the lowest keys. It returns null both when nothing matches and when the call fails.
        /// </summary>
        public async Task<PELTAVIAObjetIndexingDataEntity> GetPELTAVIAObjetIndexingDataEntityByMicroCodeAsync(
            string axiobjetkind,
            string classcode, string code)
        {
            try
            {
                TableClient table = this.tableServiceClient.GetTableClient(_axiobjetindexingdatatable);
                List<PELTAVIAObjetIndexingDataEntity> entities = new List<PELTAVIAObjetIndexingDataEntity>();

                await foreach (var entity in table.QueryAsync<PELTAVIAObjetIndexingDataEntity>(
                    e => e.PELTAVIAObjetKind == axiobjetkind && e.PELTAVIAObjetCode == code && e.PELTAVIAObjetClassCode == classcode))
                {
                    entities.Add(entity);
                }

                // FirstOrDefault gives null for an empty list, so an empty result and a failed
                // result look the same to the caller.
                return entities.FirstOrDefault();
            }
            catch (RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException ex)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodBase.GetCurrentMethod()?.Name + " occurred: " + ex.Message);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodBase.GetCurrentMethod()?.Name + " occurred: " + ex.Message);
            }
            return null;

        }

        /// <summary>
        /// Writes the entity to the indexing table and returns true on success and false after any
        /// caught failure.
        /// </summary>
        public async Task<bool> SavePELTAVIAObjetIndexingDataEntityAsync(PELTAVIAObjetIndexingDataEntity entity)
        {
            try
            {
                TableClient table = this.tableServiceClient.GetTableClient(_axiobjetindexingdatatable);
                // UpsertEntityAsync inserts the row when the keys are new. By default it merges
                // into an existing row, so properties the entity does not carry are kept. No ETag
                // condition is applied, so a concurrent writer's change can be overwritten.
                await table.UpsertEntityAsync(entity);
                return true;
            }
            catch (RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException ex)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodBase.GetCurrentMethod()?.Name + " occurred: " + ex.Message);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodBase.GetCurrentMethod()?.Name + " occurred: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Removes the indexing row addressed by the entity's keys and returns true on success or
        /// false after a caught failure.
        /// </summary>
        public async Task<bool> DeletePELTAVIAObjetIndexingDataEntityAsync(PELTAVIAObjetIndexingDataEntity entity)
        {
            try
            {
                TableClient table = tableServiceClient.GetTableClient(_axiobjetindexingdatatable);
                // Only PartitionKey and RowKey are read from the entity, and the delete is not
                // conditioned on its ETag; a null entity raises an exception that the general
                // catch turns into false.
                await table.DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException ex)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodBase.GetCurrentMethod()?.Name + " occurred: " + ex.Message);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodBase.GetCurrentMethod()?.Name + " occurred: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Looks up a credit item by RowKey alone, which means a query across all partitions. If
        /// more than one partition holds the same row key, the row from the lowest partition key is
        /// returned; null covers both no match and failure.
        /// </summary>
        public async Task<PELTAVIACreditItemDataEntity> GetPELTAVIACreditItemDataEntityAsync(string rowkey)
        {
            try
            {
                TableClient table = this.tableServiceClient.GetTableClient(_axicreditdatatable);
                List<PELTAVIACreditItemDataEntity> entities = new List<PELTAVIACreditItemDataEntity>();

                // Without a PartitionKey condition the service cannot use the partition index, so
                // the cost of this query grows with the size of the table.
                await foreach (var entity in table.QueryAsync<PELTAVIACreditItemDataEntity>(e => e.RowKey == rowkey))
                {
                    entities.Add(entity);
                }

                return entities.FirstOrDefault();
            }
            catch (RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException ex)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodBase.GetCurrentMethod()?.Name + " occurred: " + ex.Message);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodBase.GetCurrentMethod()?.Name + " occurred: " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Loads all credit items in the partition keyed by guid. It returns a list with no items
        /// when there are none and null on failure, the same as the owner query above.
        /// </summary>
        public async Task<List<PELTAVIACreditItemDataEntity>> GetPELTAVIACreditItemDataEntityByUserGuidAsync(string guid)
        {
            try
            {
                TableClient table = this.tableServiceClient.GetTableClient(_axicreditdatatable);
                List<PELTAVIACreditItemDataEntity> entities = new List<PELTAVIACreditItemDataEntity>();

                await foreach (var entity in table.QueryAsync<PELTAVIACreditItemDataEntity>(e => e.PartitionKey == guid))
                {
                    entities.Add(entity);
                }

                return entities;
            }
            catch (RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException ex)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodBase.GetCurrentMethod()?.Name + " occurred: " + ex.Message);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodBase.GetCurrentMethod()?.Name + " occurred: " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Upsert into the credit table. It behaves like the indexing save: the default merge mode,
        /// no concurrency check, and true or false as the result.
        /// </summary>
        public async Task<bool> SavePELTAVIACreditItemDataEntityAsync(PELTAVIACreditItemDataEntity entity)
        {
            try
            {
                TableClient table = this.tableServiceClient.GetTableClient(_axicreditdatatable);
                // Two saves of the same keys both succeed, and where their properties differ the
                // later one wins.
                await table.UpsertEntityAsync(entity);
                return true;
            }
            catch (RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException ex)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodBase.GetCurrentMethod()?.Name + " occurred: " + ex.Message);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodBase.GetCurrentMethod()?.Name + " occurred: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Deletes the credit row by its keys, with the same unconditional delete and the same true
        /// or false result as the indexing delete.
        /// </summary>
        public async Task<bool> DeletePELTAVIACreditItemDataEntityAsync(PELTAVIACreditItemDataEntity entity)
        {
            try
            {
                TableClient table = tableServiceClient.GetTableClient(_axicreditdatatable);
                // Any ETag the entity carries is ignored here, so the row is removed even if
                // someone changed it after it was read.
                await table.DeleteEntityAsync(entity.PartitionKey, entity.RowKey);
                return true;
            }
            catch (RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException ex)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodBase.GetCurrentMethod()?.Name + " occurred: " + ex.Message);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("StorageException at " + System.Reflection.MethodBase.GetCurrentMethod()?.Name + " occurred: " + ex.Message);
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Lazy&lt;T&gt; defaults to thread-safe execution-and-publication mode, so the constructor
        /// runs once, on the first access to Value, even when threads race.
        /// </summary>
        static readonly Lazy<PELTAVIAObjetServiceManager> instanceHolder = new Lazy<PELTAVIAObjetServiceManager>(() => new PELTAVIAObjetServiceManager());

        /// <summary>
        /// These container names are public static fields that are not readonly, so a reassignment
        /// anywhere changes the name for every later caller. Blob container names must be lowercase
        /// letters, digits or hyphens, 3 to 63 characters long, and the values here keep to that.
        /// </summary>
        public static string UserPublicContainer = "userinfopublic";
        public static string WorkLoadDataContainer = "workloaddatacontainer";
        public static string PELTAVIAMessageDataContainer = "aximessagedatacontainer";
        public static string RensatixDataContainer = "rensatixdatacontainer";
        public static string SelviMexDataContainer = "microdocumentcontainer";
        public static string PELTAVIAObjetDataContainer = "axobjetdatacontainer";
        public static string SelmeRaDataContainer = "selmeradatacontainer";
        public static string PELTAVIACuratorDataContainer = "axicuratordatacontainer";
        public static string AXIUIContentDataContainer = "axiuicontentcontainer";


        /// <summary>
        /// Maps each entity type to the table that stores it. Table names must be alphanumeric,
        /// begin with a letter and be 3 to 63 characters long. Each type appears once here; a
        /// duplicate key would throw ArgumentException while the type is being initialized, which
        /// would leave the whole class unusable. The indexing entry uses the same
        /// _axiobjetindexingdatatable field that the indexing methods above use, so the map and
        /// those methods name the same table.
        /// </summary>
        static readonly Dictionary<Type, string> s_tableNameMap = new Dictionary<Type, string>()
        {
            { typeof(SelviMexDataEntity), "selvimexdatatable" },
            { typeof(SelviMexDataItemEntity), "selvimexitemdatatable" },
            { typeof(SelviMexUserDataEntity), "selvimexuserdatatable" },

            { typeof(PELTAVIAObjetDataEntity), "axiobjetdatatable" },
            { typeof(PELTAVIAObjetItemDataEntity), "axiobjetitemdatatable" },
            { typeof(PELTAVIAObjetFuelDataEntity), "axiobjetfueldatatable" },
            { typeof(PELTAVIAObjetIndexingDataEntity), _axiobjetindexingdatatable },
            { typeof(PELTAVIAObjetMyCollectionDataEntity), "axiobjetmycollectiondatatable" },
            { typeof(PELTAVIAObjetUserDataEntity), "axiobjetuserdatatable" },
            { typeof(PELTAVIAObjetChatDataEntity), "axiobjetchatdatatable" },
            { typeof(PELTAVIAObjetChatItemDataEntity), "axiobjetchatitemdatatable" },
            { typeof(PELTAVIAObjetChatUserDataEntity), "axiobjetchatuserdatatable" },
            { typeof(PELTAVIARensaTixObjetFriendDataEntity), "rensatixobjetfrienddatatable" },

            { typeof(PELTAVIACuratorDataEntity), "axicuratordatatable" },
            { typeof(PELTAVIACreditItemDataEntity), "axicreditdatatable" },

            { typeof(PELTAVIAPlatformUserSignInItemEntity), "axiplatformuserdatatable" },
            { typeof(PELTAVIAMessageDataItemEntity), "aximessagedatatable" },
            { typeof(LogItemEntity), "axiplatformlogdatatable" },
            { typeof(ExchangeMessageDataEntity), "exchangemessagedatatable" },
            { typeof(PELTAVIAObjetPostingDataEntity), "axiobjetpostingdatatable" },
            { typeof(PELTAVIAObjetCommentDataEntity), "axiobjetcommentdatatable" },
            { typeof(PELTAVIARobotLicenseKeyDataEntity), "axirobotlicensekeytable" },
            { typeof(PELTAVIAObjetObservationDataEntity), "axiobjetobservationtable" },
            { typeof(PELTAVIAObjetEventDataEntity), "axiobjeteventtable" },
            { typeof(PELTAVIAPlatformEventDataEntity), "axiplatformeventtable" },
            { typeof(PELTAVIALangDataItemEntity), "axilangdatatable" },
            { typeof(PELTAVIAObjetLinkDataEntity), "axiobjetlinkdatatable" },
        };

        /// <summary>
        /// Generic blob file info
        /// </summary>
        public class BlobFileInfo
        {
            /// <summary>
            /// Name of the blob inside its container.
            /// </summary>
            public string BlobName { get; set; }

            /// <summary>
            /// Checksum text kept with the blob name; the shown code does not compute or compare
            /// it.
            /// </summary>
            public string MD5Checksum { get; set; }

            /// <summary>
            /// Set to true for every new instance unless the creator assigns false.
            /// </summary>
            public bool IsNoMoreNeed { get; set; } = true;
        }

        /// <summary>
        /// General Progress Report Arguments
        /// </summary>
        public class ProgressEventArg : EventArgs
        {
            /// <summary>
            /// Total transfer data in byte.
            /// </summary>
            public long TotalByte { get; set; } = 0;

            /// <summary>
            /// Transferred data in byte.
            /// </summary>
            public long TransferByte { get; set; } = 0;
        }
    }
}
