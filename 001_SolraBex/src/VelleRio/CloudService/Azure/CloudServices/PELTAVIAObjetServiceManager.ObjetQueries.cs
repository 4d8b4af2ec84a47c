    /*
     * Reads object entities from one Azure table through a set of query methods that differ only
     * in the filter they send. Each method gets a TableClient for the table named by
     * _axiobjetdatatable from the shared tableServiceClient. It streams every matching entity from
     * QueryAsync into a list, then returns either the whole list or its first element. No method
     * lets an exception escape: each failure is written to Trace and the method returns null.
     * Callers must therefore treat null as a failed read and an empty list as a successful read
     * with no matches.
     */
    using Azure.Data.Tables;
    using Azure.Data.Tables.Models;
    using VelleRio.CloudService.Azure.TableDataEntity;
    using System.Diagnostics;
    using System.Reflection;

    namespace VelleRio.CloudService.Azure.CloudServices
    {
        public partial class PELTAVIAObjetServiceManager
        {
            /// <summary>
            /// Returns every entity in the table with no filter, so the service reads all
            /// partitions and the whole result is held in memory before the method returns.
            /// </summary>
            public async Task<List<PELTAVIAObjetDataEntity>> GetPELTAVIAObjetDataEntityAsync()
            {
                try
                {
                    // Getting a TableClient does not contact the service, so a missing table only
                    // shows up when the query below is enumerated; that is why the same try block
                    // covers both steps.
                    TableClient tableClient = tableServiceClient.GetTableClient(_axiobjetdatatable);
                    List<PELTAVIAObjetDataEntity> entities = new List<PELTAVIAObjetDataEntity>();

                    // The await foreach walks the pageable result of QueryAsync and asks the
                    // service for the next page whenever the current one runs out. An error on any
                    // page jumps to the catch clauses, and the partly filled list is dropped.
                    await foreach (PELTAVIAObjetDataEntity entity in tableClient.QueryAsync<PELTAVIAObjetDataEntity>())
                        entities.Add(entity);

                    return entities;
                }
                catch (global::Azure.RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.TableNotFound)
                {
                    // Reached when the table does not exist in the account. The two filtered
                    // clauses must stay ahead of the unfiltered RequestFailedException clause, or
                    // that clause would take every storage error first.
                    Trace.WriteLine("The specified table does not exist.");
                }
                catch (global::Azure.RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.ResourceNotFound)
                {
                    // ResourceNotFound is told apart from TableNotFound only by its trace text;
                    // the outcome is the same null result.
                    Trace.WriteLine("The resource does not found.");
                }
                catch (global::Azure.RequestFailedException ex)
                {
                    // Any other storage error status ends up here with the service message logged;
                    // the general Exception clause below takes everything else the same way.
                    Trace.WriteLine($"StorageException at {MethodBase.GetCurrentMethod()?.Name} occurred: {ex.Message}");
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"StorageException at {MethodBase.GetCurrentMethod()?.Name} occurred: {ex.Message}");
                }

                // Reached only after one of the handlers above has logged. This null is distinct
                // from the empty list that a successful query with no rows returns.
                return null;
            }
            /// <summary>
            /// Filters on RowKey alone, so the query is not confined to one partition. If the same
            /// RowKey exists under several partition keys, all of them are collected, and only the
            /// first the service returns is handed back. Null comes back both when nothing matches
            /// and when the read fails, so the caller cannot tell these apart.
            /// </summary>
            public async Task<PELTAVIAObjetDataEntity> GetPELTAVIAObjetDataEntityAsync(string rowkey)
            {
                try
                {
                    TableClient tableClient = tableServiceClient.GetTableClient(_axiobjetdatatable);
                    List<PELTAVIAObjetDataEntity> entities = new List<PELTAVIAObjetDataEntity>();
                    // The lambda is an expression that the client turns into a service-side
                    // filter, so only matching rows are transferred instead of being filtered
                    // locally.
                    await foreach (PELTAVIAObjetDataEntity entity in tableClient.QueryAsync<PELTAVIAObjetDataEntity>(e => e.RowKey == rowkey))
                        entities.Add(entity);

                    return entities.FirstOrDefault();
                }
                catch (global::Azure.RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.TableNotFound)
                {
                    Trace.WriteLine("The specified table does not exist.");
                }
                catch (global::Azure.RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.ResourceNotFound)
                {
                    Trace.WriteLine("The resource does not found.");
                }
                catch (global::Azure.RequestFailedException ex)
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
            /// CreatorGuid is not a key property, so the service must scan the table to evaluate
            /// this filter, and results can come from any partition.
            /// </summary>
            public async Task<List<PELTAVIAObjetDataEntity>> GetPELTAVIAObjetDataEntityByCreatorAsync(string creatorguid)
            {
                try
                {
                    TableClient tableClient = tableServiceClient.GetTableClient(_axiobjetdatatable);
                    List<PELTAVIAObjetDataEntity> entities = new List<PELTAVIAObjetDataEntity>();
                    await foreach (PELTAVIAObjetDataEntity entity in tableClient.QueryAsync<PELTAVIAObjetDataEntity>(e => e.CreatorGuid == creatorguid))
                        entities.Add(entity);

                    return entities;
                }
                catch (global::Azure.RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.TableNotFound)
                {
                    Trace.WriteLine("The specified table does not exist.");
                }
                catch (global::Azure.RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.ResourceNotFound)
                {
                    Trace.WriteLine("The resource does not found.");
                }
                catch (global::Azure.RequestFailedException ex)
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
            /// The PartitionKey equality confines the search to one partition, and Kind then
            /// narrows within it; both are exact string comparisons.
            /// </summary>
            public async Task<List<PELTAVIAObjetDataEntity>> GetPELTAVIAObjetDataEntityByKindAsync(string partitionkey, string kind)
            {
                try
                {
                    TableClient tableClient = tableServiceClient.GetTableClient(_axiobjetdatatable);
                    List<PELTAVIAObjetDataEntity> entities = new List<PELTAVIAObjetDataEntity>();
                    await foreach (PELTAVIAObjetDataEntity entity in tableClient.QueryAsync<PELTAVIAObjetDataEntity>(e => (e.PartitionKey == partitionkey && e.Kind == kind)))
                        entities.Add(entity);

                    return entities;
                }
                catch (global::Azure.RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.TableNotFound)
                {
                    Trace.WriteLine("The specified table does not exist.");
                }
                catch (global::Azure.RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.ResourceNotFound)
                {
                    Trace.WriteLine("The resource does not found.");
                }
                catch (global::Azure.RequestFailedException ex)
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
            /// Partition key and row key together identify at most one entity in a table. The list
            /// therefore holds zero or one item, and FirstOrDefault yields that entity or null.
            /// </summary>
            public async Task<PELTAVIAObjetDataEntity> GetPELTAVIAObjetDataEntityAsync(string rowkey, string partitionkey)
            {
                try
                {
                    TableClient tableClient = tableServiceClient.GetTableClient(_axiobjetdatatable);
                    List<PELTAVIAObjetDataEntity> entities = new List<PELTAVIAObjetDataEntity>();
                    await foreach (PELTAVIAObjetDataEntity entity in tableClient.QueryAsync<PELTAVIAObjetDataEntity>(e => (e.RowKey == rowkey && e.PartitionKey == partitionkey)))
                        entities.Add(entity);

                    return entities.FirstOrDefault();
                }
                catch (global::Azure.RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.TableNotFound)
                {
                    Trace.WriteLine("The specified table does not exist.");
                }
                catch (global::Azure.RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.ResourceNotFound)
                {
                    Trace.WriteLine("The resource does not found.");
                }
                catch (global::Azure.RequestFailedException ex)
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
            /// Looks up by the AXIUIGuid property inside one partition. Nothing here enforces that
            /// the value is unique, so if several rows in the partition share it, the first one
            /// returned wins.
            /// </summary>
            public async Task<PELTAVIAObjetDataEntity> GetPELTAVIAObjetDataEntityByAXIUIGuidAsync(string axiuiguid, string partitionkey)
            {
                try
                {
                    TableClient tableClient = tableServiceClient.GetTableClient(_axiobjetdatatable);
                    List<PELTAVIAObjetDataEntity> entities = new List<PELTAVIAObjetDataEntity>();
                    await foreach (PELTAVIAObjetDataEntity entity in tableClient.QueryAsync<PELTAVIAObjetDataEntity>(e => (e.AXIUIGuid == axiuiguid && e.PartitionKey == partitionkey)))
                        entities.Add(entity);

                    return entities.FirstOrDefault();
                }
                catch (global::Azure.RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.TableNotFound)
                {
                    Trace.WriteLine("The specified table does not exist.");
                }
                catch (global::Azure.RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.ResourceNotFound)
                {
                    Trace.WriteLine("The resource does not found.");
                }
                catch (global::Azure.RequestFailedException ex)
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
            /// Uses the owner guid as the partition key, so every entity stored under that key is
            /// returned, in whatever order the service yields them.
            /// </summary>
            public async Task<List<PELTAVIAObjetDataEntity>> GetPELTAVIAObjetDataEntityByOwnerGuidAsync(string ownerguid)
            {
                try
                {
                    TableClient tableClient = tableServiceClient.GetTableClient(_axiobjetdatatable);
                    List<PELTAVIAObjetDataEntity> entities = new List<PELTAVIAObjetDataEntity>();
                    await foreach (PELTAVIAObjetDataEntity entity in tableClient.QueryAsync<PELTAVIAObjetDataEntity>(e => e.PartitionKey == ownerguid))
                        entities.Add(entity);

                    return entities;
                }
                catch (global::Azure.RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.TableNotFound)
                {
                    Trace.WriteLine("The specified table does not exist.");
                }
                catch (global::Azure.RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.ResourceNotFound)
                {
                    Trace.WriteLine("The resource does not found.");
                }
                catch (global::Azure.RequestFailedException ex)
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
            /// Searches the same partition as the one-argument overload, further limited to rows
            /// whose AccessControlOwner equals accessownerguid exactly. Rows without that property
            /// do not match.
            /// </summary>
            public async Task<List<PELTAVIAObjetDataEntity>> GetPELTAVIAObjetDataEntityByOwnerGuidAsync(string ownerguid, string accessownerguid)
            {
                try
                {
                    TableClient tableClient = tableServiceClient.GetTableClient(_axiobjetdatatable);
                    List<PELTAVIAObjetDataEntity> entities = new List<PELTAVIAObjetDataEntity>();
                    await foreach (PELTAVIAObjetDataEntity entity in tableClient.QueryAsync<PELTAVIAObjetDataEntity>(e => e.PartitionKey == ownerguid && e.AccessControlOwner == accessownerguid))
                        entities.Add(entity);

                    return entities;
                }
                catch (global::Azure.RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.TableNotFound)
                {
                    Trace.WriteLine("The specified table does not exist.");
                }
                catch (global::Azure.RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.ResourceNotFound)
                {
                    Trace.WriteLine("The resource does not found.");
                }
                catch (global::Azure.RequestFailedException ex)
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
            /// The comparison is strict. With since at 10:00:00, a row whose TimestampStart is
            /// exactly 10:00:00 is left out and one at 10:00:01 is included. Passing in the start
            /// time of a row already read therefore does not return that row again.
            /// </summary>
            public async Task<List<PELTAVIAObjetDataEntity>> GetPELTAVIAObjetDataEntityByOwnerGuidAsync(string ownerguid, DateTime since)
            {
                try
                {
                    TableClient tableClient = tableServiceClient.GetTableClient(_axiobjetdatatable);
                    List<PELTAVIAObjetDataEntity> entities = new List<PELTAVIAObjetDataEntity>();
                    await foreach (PELTAVIAObjetDataEntity entity in tableClient.QueryAsync<PELTAVIAObjetDataEntity>(e => e.PartitionKey == ownerguid && e.TimestampStart > since))
                        entities.Add(entity);

                    return entities;
                }
                catch (global::Azure.RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.TableNotFound)
                {
                    Trace.WriteLine("The specified table does not exist.");
                }
                catch (global::Azure.RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.ResourceNotFound)
                {
                    Trace.WriteLine("The resource does not found.");
                }
                catch (global::Azure.RequestFailedException ex)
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
            /// Matches PELTAVIAObjetCode across all partitions, so entities under different
            /// partition keys that share a code are returned together.
            /// </summary>
            public async Task<List<PELTAVIAObjetDataEntity>> GetPELTAVIAObjetDataEntityByPELTAVIAObjetCodeAsync(string peltaviaObjetCode)
            {
                try
                {
                    TableClient tableClient = tableServiceClient.GetTableClient(_axiobjetdatatable);
                    List<PELTAVIAObjetDataEntity> entities = new List<PELTAVIAObjetDataEntity>();
                    await foreach (PELTAVIAObjetDataEntity entity in tableClient.QueryAsync<PELTAVIAObjetDataEntity>(e => e.PELTAVIAObjetCode == peltaviaObjetCode))
                        entities.Add(entity);

                    return entities;
                }
                catch (global::Azure.RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.TableNotFound)
                {
                    Trace.WriteLine("The specified table does not exist.");
                }
                catch (global::Azure.RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.ResourceNotFound)
                {
                    Trace.WriteLine("The resource does not found.");
                }
                catch (global::Azure.RequestFailedException ex)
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
            /// Returns entities whose GCStatus is Active or ActiveBound and whose center lies
            /// inside a latitude and longitude box, with all four bounds inclusive. With latitude
            /// 10 to 20 and longitude 30 to 40, an Active row centered at (20, 35) is included,
            /// while one at (20.5, 35) is not. If a start bound exceeds its end bound, no value can
            /// satisfy both comparisons and the list comes back empty. A box given as longitude 170
            /// to -170 is one such case.
            /// </summary>
            public async Task<List<PELTAVIAObjetDataEntity>> GetPELTAVIAObjetDataEntityByLocationAsync(double latitudestart, double latitudeend, double longitudestart, double longitudeend)
            {
                try
                {
                    TableClient tableClient = tableServiceClient.GetTableClient(_axiobjetdatatable);
                    List<PELTAVIAObjetDataEntity> entities = new List<PELTAVIAObjetDataEntity>();
                    // The status test and the box test are joined with AND. The status pair sits
                    // in its own parentheses so that the OR applies only to the two status values
                    // and not to the coordinate checks.
                    await foreach (PELTAVIAObjetDataEntity entity in tableClient.QueryAsync<PELTAVIAObjetDataEntity>(e => (e.GCStatus == "Active" || e.GCStatus == "ActiveBound") && (e.CenterLat.Value >= latitudestart && e.CenterLat.Value <= latitudeend && e.CenterLng.Value >= longitudestart && e.CenterLng.Value <= longitudeend)))
                        entities.Add(entity);

                    return entities;
                }
                catch (global::Azure.RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.TableNotFound)
                {
                    Trace.WriteLine("The specified table does not exist.");
                }
                catch (global::Azure.RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.ResourceNotFound)
                {
                    Trace.WriteLine("The resource does not found.");
                }
                catch (global::Azure.RequestFailedException ex)
                {
                    Trace.WriteLine($"StorageException at {MethodBase.GetCurrentMethod()?.Name} occurred: {ex.Message}");
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"StorageException at {MethodBase.GetCurrentMethod()?.Name} occurred: {ex.Message}");
                }

                // As in every other method here, null signals a logged failure, while an area with
                // no active entities yields an empty list.
                return null;
            }
        }
    }
