/*
 * Reads recent entities from Azure Table storage for this partial class. GetAllRecentBooks and
 * GetObjectsSinceAsync each get a table client from the shared tableServiceClient by a table-name
 * field, buffer every matching entity into a list, and return null instead of throwing when the
 * query fails, after writing the error to Trace. QueryTableEntity is a generic streaming variant:
 * it resolves the table through ResolveTableClientFor<T>, yields entities one at a time, and logs
 * and ends the sequence on errors raised either while building the query or while fetching pages.
 * A caller of the streaming method therefore sees a failure as a shorter or empty sequence, while
 * the list methods signal failure with null.
 */
using Azure;
using Azure.Data.Tables;
using Azure.Data.Tables.Models;
using Azure.Storage.Blobs;

using Azure.Storage.Queues;
using VelleRio.CloudService.Azure.TableDataEntity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;

namespace VelleRio.CloudService.Azure.CloudServices
{
    public partial class PELTAVIAObjetServiceManager
    {
        #region Book Access
        /// <summary>
        /// Matches on DocumentCreationTimeStamp at or after the given value across all partitions,
        /// so it returns an empty list when nothing matches and null only when an exception was
        /// caught.
        /// </summary>
        private async Task<List<SelviMexDataEntity>> GetAllRecentBooks(DateTime today)
        {
            try
            {
                var accesstable = tableServiceClient.GetTableClient(selvimexdatatable);
                var bookList = new List<SelviMexDataEntity>();
                // The lambda is translated into a filter that the service evaluates, and await
                // foreach pulls every page, so the whole result sits in memory before it is
                // returned.
                await foreach (var bookEntity in accesstable.QueryAsync<SelviMexDataEntity>(e => e.DocumentCreationTimeStamp >= today))
                {
                    bookList.Add(bookEntity);
                }
                return bookList;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message ?? "");
            }
            // Only reachable through the catch block above, which is what makes null mean failure
            // rather than no matches.
            return null;
        }
        #endregion
        #region Object Access
        /// <summary>
        /// Limits the query to a single partition, with ownerguid used as the PartitionKey, and to
        /// RegitserationTimeStamp &gt;= since; for example, with since at 10:00, an entity stamped
        /// exactly 10:00 is included.
        /// </summary>
        public async Task<List<PELTAVIAObjetDataEntity>> GetObjectsSinceAsync(string ownerguid, DateTime since)
        {
            try
            {
                var objetstable = tableServiceClient.GetTableClient(_axiobjetdatatable);
                var objects = new List<PELTAVIAObjetDataEntity>();
                await foreach (var entity in objetstable.QueryAsync<PELTAVIAObjetDataEntity>(e => e.PartitionKey == ownerguid  && e.RegitserationTimeStamp >= since))
                {
                    objects.Add(entity);
                }
                return objects;
            }
            catch (RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.TableNotFound)
            {
                // Handle the case where the table does not exist
                System.Diagnostics.Trace.WriteLine("The specified table does not exist.");
            }
            catch (RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                // Handle the case where the entity (file) is not found
                System.Diagnostics.Trace.WriteLine("The resource does not found.");
            }
            catch (RequestFailedException e)
            {
                // Handles storage errors other than a missing table or resource; the filtered
                // catches stay above it because the first matching catch clause wins.
                System.Diagnostics.Trace.WriteLine("StorageException at " + System.Reflection.MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("StorageException at " + System.Reflection.MethodBase.GetCurrentMethod()?.Name + " occurred: " + e.Message);
            }
            return null;
        }
     
        /// <summary>
        /// The new() and ITableEntity constraints are what QueryAsync&lt;T&gt; requires to build
        /// each entity from the returned rows.
        /// </summary>
        async IAsyncEnumerable<T> QueryTableEntity<T>(System.Linq.Expressions.Expression<Func<T, bool>> filter)
        where T : class, global::Azure.Data.Tables.ITableEntity, new()
        {
            AsyncPageable<T> queryResultsFilter = null;
            try
            {
                // QueryAsync is lazy, so this try only covers errors raised while resolving the
                // table or building the query; request failures appear later in MoveNextAsync.
                queryResultsFilter = ResolveTableClientFor<T>().QueryAsync<T>(filter);
            }
            catch (RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.TableNotFound)
            {
                // Handle the case where the table does not exist
                System.Diagnostics.Trace.WriteLine("The specified table does not exist.");
                yield break; // Exit the function
            }
            catch (RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                // Handle the case where the entity (file) is not found
                System.Diagnostics.Trace.WriteLine("The resource does not found.");
                yield break; // Exit the function
            }
            catch (RequestFailedException e)
            {
                System.Diagnostics.Trace.WriteLine($"StorageException at {typeof(T).Name}  {System.Reflection.MethodBase.GetCurrentMethod()?.Name} occurred: {e.Message}");
                yield break; // Exit the function
            }
            catch (Exception ex) // Catch any other exceptions
            {
                System.Diagnostics.Trace.WriteLine($"StorageException at{typeof(T).Name} {System.Reflection.MethodBase.GetCurrentMethod()?.Name} occurred: {ex.Message}");
                yield break; // Exit the function
            }

            // The enumerator is driven by hand instead of with await foreach so that each
            // MoveNextAsync call can be wrapped in its own try/catch.
            var enumerator = queryResultsFilter.GetAsyncEnumerator();
            try
            {
                while (true)
                {
                    T current;
                    try
                    {
                        // Each call may send a request for the next page, so table, resource and
                        // network errors surface here in the middle of the sequence.
                        if (!await enumerator.MoveNextAsync())
                        {
                            yield break; // Exit the function
                        }
                        current = enumerator.Current;
                    }
                    catch (RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.TableNotFound)
                    {
                        // Handle the case where the table does not exist
                        System.Diagnostics.Trace.WriteLine("The specified table does not exist.");
                        yield break; // Exit the function
                    }
                    catch (RequestFailedException ex) when (ex.ErrorCode == TableErrorCode.ResourceNotFound)
                    {
                        // Handle the case where the entity (file) is not found
                        System.Diagnostics.Trace.WriteLine("The resource does not found.");
                        yield break; // Exit the function
                    }
                    catch (RequestFailedException e)
                    {
                        System.Diagnostics.Trace.WriteLine($"StorageException at {typeof(T).Name} {System.Reflection.MethodBase.GetCurrentMethod()?.Name} occurred: {e.Message}");
                        yield break; // Exit the function
                    }
                    catch (Exception e)
                    {
                        System.Diagnostics.Trace.WriteLine($"StorageException at {typeof(T).Name} {System.Reflection.MethodBase.GetCurrentMethod()?.Name} occurred: {e.Message}");
                        yield break; // Exit the function
                    }
                    // Yielded outside the inner try because C# forbids yield return inside a try
                    // block that has catch clauses; the outer try has only a finally, which is
                    // allowed.
                    yield return current;
                }
            }
            finally
            {
                // Runs when the sequence ends, when an error stops it, or when the caller stops
                // enumerating early and disposes the iterator, so the page enumerator is always
                // released.
                if (enumerator != null) await enumerator.DisposeAsync();
            }
        }
        #endregion
    }

}
