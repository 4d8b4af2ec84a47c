/*
 * Runs Azure Table Storage queries for an entity type through the client returned by
 * ResolveTableClientFor<T>. QueryTableAsync streams every match lazily, the two
 * FirstOrDefaultEntityAsync overloads read only the first match, and QueryTablePage returns one
 * page plus a continuation token so paging can resume. The first three methods catch failures in
 * two places, when the query is built and while results are enumerated, because the SDK's
 * AsyncPageable sends its requests only during enumeration. Those methods write any failure to
 * Trace and end with an empty sequence or null instead of throwing.
 */
using Azure;
using Azure.Core;
using Azure.Data.Tables;
using Azure.Data.Tables.Models;
using Azure.Storage.Blobs;
using Azure.Storage.Sas;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Mail;
using System.Net.Mime;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;

namespace VelleRio.CloudService.Azure.CloudServices
{
    public partial class PELTAVIAObjetServiceManager
    {
        /// <summary>
        /// Members take the implicit underlying values 0 through 5 in declaration order, so
        /// reordering them changes any stored or compared numeric value.
        /// </summary>
        public enum UserDataQueryKind
        {
            UserID,
            MobilePhoneNo,
            CertificationID,
            ControlAuthorizationCode,
            RemoteSignAccessCode,
            RemotePeerSignAccessCode
        }

        /// <summary>
        /// Yields matching entities one by one, fetching further pages only as the caller advances.
        /// select limits the returned properties and maxPerPage caps the entities per service
        /// response. Any failure, whether at setup or partway through, is traced and simply ends
        /// the sequence, so a caller cannot tell an empty result or a truncated one from an error.
        /// </summary>
        public async IAsyncEnumerable<T> QueryTableAsync<T>(Expression<Func<T, bool>> filter, IEnumerable<string>? select = default, int? maxPerPage = default) where T : class, ITableEntity, new()
        {
            AsyncPageable<T> queryResults = default;
            TableClient client = default;
            try
            {
                // Resolving the client sits inside the try so that an exception from resolution
                // also ends the sequence quietly instead of reaching the caller.
                client = ResolveTableClientFor<T>();
                queryResults = client.QueryAsync(filter: filter, maxPerPage: maxPerPage, select: select);
            }
            catch (RequestFailedException exception) when (exception.ErrorCode == TableErrorCode.TableNotFound)
            {
                // The filtered catch clauses must come before the plain RequestFailedException
                // clause, because C# rejects a filtered clause placed after an unfiltered one of
                // the same type.
                Trace.WriteLine("The specified table does not exist.");
                yield break;
            }
            catch (RequestFailedException exception) when (exception.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
                yield break;
            }
            catch (RequestFailedException exception)
            {
                Trace.WriteLine($"StorageException at {MethodBase.GetCurrentMethod()?.Name} occurred: {exception.Message}");
                yield break;
            }
            catch (Exception exception)
            {
                Trace.WriteLine($"StorageException at {MethodBase.GetCurrentMethod()?.Name} occurred: {exception.Message}");
                yield break;
            }
            // Every catch above leaves the method, so reaching this line means queryResults was
            // assigned; the null-forgiving operator relies on that.
            var queryResultsEnumerator = queryResults!.GetAsyncEnumerator();
            try
            {
                while (true)
                {
                    // current is copied out of the try and yielded after it, because C# does not
                    // allow yield return inside a try block that has catch clauses.
                    T current;
                    try
                    {
                        // Each MoveNextAsync may issue a request for the next page, which is why
                        // errors are caught here as well as at setup.
                        if (!await queryResultsEnumerator.MoveNextAsync())
                        {
                            yield break;
                        }
                        current = queryResultsEnumerator.Current;
                    }
                    catch (RequestFailedException exception) when (exception.ErrorCode == TableErrorCode.TableNotFound)
                    {
                        Trace.WriteLine("The specified table does not exist.");
                        yield break;
                    }
                    catch (RequestFailedException exception) when (exception.ErrorCode == TableErrorCode.ResourceNotFound)
                    {
                        Trace.WriteLine("The resource does not found.");
                        yield break;
                    }
                    catch (RequestFailedException exception)
                    {
                        Trace.WriteLine($"StorageException at {typeof(T).Name} {MethodBase.GetCurrentMethod()?.Name} occurred: {exception.Message}");
                        yield break;
                    }
                    catch (Exception exception)
                    {
                        Trace.WriteLine($"StorageException at {typeof(T).Name} {MethodBase.GetCurrentMethod()?.Name} occurred: {exception.Message}");
                        yield break;
                    }
                    // If the caller stops enumerating after this yield, the finally below still
                    // runs when the caller's enumerator is disposed.
                    yield return current;
                }
            }
            finally
            {
                if (queryResultsEnumerator is not null)
                {
                    // Disposal runs on normal completion, on every yield break from a catch, and
                    // on early abandonment by the caller.
                    await queryResultsEnumerator.DisposeAsync();
                }
            }
        }

        /// <summary>
        /// Returns the first matching entity, or null when nothing matches or any step fails. With
        /// no maxPerPage the service picks the page size, although only the first entity is kept. A
        /// call that passes only a filter binds to this overload, because C# prefers the candidate
        /// that needs no default arguments.
        /// </summary>
        public async Task<T?> FirstOrDefaultEntityAsync<T>(Expression<Func<T, bool>> filter) where T : class, ITableEntity, new()
        {
            AsyncPageable<T> queryResults = default;
            TableClient client = default;
            try
            {
                client = ResolveTableClientFor<T>();
                queryResults = client.QueryAsync(filter: filter);
            }
            catch (RequestFailedException exception) when (exception.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
                return default;
            }
            catch (RequestFailedException exception) when (exception.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
                return default;
            }
            catch (RequestFailedException exception)
            {
                Trace.WriteLine($"StorageException at {MethodBase.GetCurrentMethod()?.Name} occurred: {exception.Message}");
                return default;
            }
            catch (Exception exception)
            {
                Trace.WriteLine($"StorageException at {MethodBase.GetCurrentMethod()?.Name} occurred: {exception.Message}");
                return default;
            }
            // result stays null when enumeration throws, so a failure and an empty match produce
            // the same return value.
            T? result = default;
            var resultsEnumerator = queryResults!.GetAsyncEnumerator();
            try
            {
                try
                {
                    // A single MoveNextAsync reads only the first entity and never requests a
                    // second page.
                    if (await resultsEnumerator.MoveNextAsync())
                    {
                        result = resultsEnumerator.Current;
                    }
                }
                catch (RequestFailedException exception) when (exception.ErrorCode == TableErrorCode.TableNotFound)
                {
                    Trace.WriteLine("The specified table does not exist.");
                }
                catch (RequestFailedException exception) when (exception.ErrorCode == TableErrorCode.ResourceNotFound)
                {
                    Trace.WriteLine("The resource does not found.");
                }
                catch (RequestFailedException exception)
                {
                    Trace.WriteLine($"StorageException at {typeof(T).Name} {MethodBase.GetCurrentMethod()?.Name} occurred: {exception.Message}");
                }
                catch (Exception exception)
                {
                    Trace.WriteLine($"StorageException at {MethodBase.GetCurrentMethod()?.Name} occurred: {exception.Message}");
                }
            }
            finally
            {
                if (resultsEnumerator is not null)
                {
                    await resultsEnumerator.DisposeAsync();
                }
            }
            return result;
        }

        /// <summary>
        /// Same behaviour as the overload above, but it also forwards select and maxPerPage. For
        /// example, select limited to a couple of properties with maxPerPage 1 asks the service for
        /// one trimmed entity per response.
        /// </summary>
        public async Task<T?> FirstOrDefaultEntityAsync<T>(Expression<Func<T, bool>> filter, IEnumerable<string>? select = default, int? maxPerPage = default) where T : class, ITableEntity, new()
        {
            AsyncPageable<T> queryResults = default;
            TableClient client = default;
            try
            {
                client = ResolveTableClientFor<T>();
                queryResults = client.QueryAsync(filter: filter, maxPerPage: maxPerPage, select: select);
            }
            catch (RequestFailedException exception) when (exception.ErrorCode == TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
                return default;
            }
            catch (RequestFailedException exception) when (exception.ErrorCode == TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
                return default;
            }
            catch (RequestFailedException exception)
            {
                Trace.WriteLine($"StorageException at {MethodBase.GetCurrentMethod()?.Name} occurred: {exception.Message}");
                return default;
            }
            catch (Exception exception)
            {
                Trace.WriteLine($"StorageException at {MethodBase.GetCurrentMethod()?.Name} occurred: {exception.Message}");
                return default;
            }
            // As above, null is returned both when no entity matches and when the fetch fails.
            T? result = default;
            var resultsEnumerator = queryResults!.GetAsyncEnumerator();
            try
            {
                try
                {
                    // This first MoveNextAsync sends the request, so the select and maxPerPage
                    // given to QueryAsync take effect here.
                    if (await resultsEnumerator.MoveNextAsync())
                    {
                        result = resultsEnumerator.Current;
                    }
                }
                catch (RequestFailedException exception) when (exception.ErrorCode == TableErrorCode.TableNotFound)
                {
                    Trace.WriteLine("The specified table does not exist.");
                }
                catch (RequestFailedException exception) when (exception.ErrorCode == TableErrorCode.ResourceNotFound)
                {
                    Trace.WriteLine("The resource does not found.");
                }
                catch (RequestFailedException exception)
                {
                    Trace.WriteLine($"StorageException at {typeof(T).Name} {MethodBase.GetCurrentMethod()?.Name} occurred: {exception.Message}");
                }
                catch (Exception exception)
                {
                    Trace.WriteLine($"StorageException at {typeof(T).Name} {MethodBase.GetCurrentMethod()?.Name} occurred: {exception.Message}");
                }
            }
            finally
            {
                if (resultsEnumerator is not null)
                {
                    // The enumerator is disposed even when a catch above has swallowed an error,
                    // before the result is returned.
                    await resultsEnumerator.DisposeAsync();
                }
            }
            return result;
        }

        /// <summary>
        /// Fetches one page and hands back the token for the next one. A null token means there are
        /// no more pages. Pass a returned token back with the same filter and select to resume. A
        /// failed request for a later page (one with a token) throws, so paging never ends early.
        /// </summary>
        public async Task<(IReadOnlyList<T> page, string? continuationToken)> QueryTablePage<T>(
            Expression<Func<T, bool>> filter,
            IEnumerable<string>? select = null,
            int pageSize = 50,
            string? continuationToken = null) where T : class, ITableEntity, new()
        {
            try
            {
                // Unlike the methods above, this try has a single catch limited to
                // RequestFailedException, so other exceptions propagate even on the first page.
                var client = ResolveTableClientFor<T>();
                var queryResults = client.QueryAsync(filter: filter, maxPerPage: pageSize, select: select);
                // The loop body returns on the first page it receives, so at most one request is
                // made per call. pageSize is passed both as maxPerPage and as pageSizeHint. For
                // example, with pageSize 50 and 120 matches, each call returns at most 50
                // entities, and the token from each page leads to the next until one comes back
                // null.
                await foreach (var page in queryResults
                    .AsPages(continuationToken: continuationToken, pageSizeHint: pageSize))
                {
                    return (page.Values.ToList(), page.ContinuationToken);
                }
                // Reached only when no page is produced at all, which yields an empty list and a
                // null token, the same shape as the end of paging.
                return (Array.Empty<T>(), null);
            }
            catch (RequestFailedException) when (continuationToken == null)
            {
                // The filter lets failures pass through whenever a token was supplied. A
                // first-page failure is indistinguishable from an empty table.
                return (Array.Empty<T>(), null);
            }
        }
    }
}
