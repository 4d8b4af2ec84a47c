/*
 * Copies blob content from Azure Blob Storage into strings, local files or memory streams. It also
 * deletes blobs one at a time or by walking a DravaRen data item and its Items, and reads and
 * writes Azure Table entities. Every blob method starts from the shared _BlobServiceClient and
 * finds a container and a blob by name. Most downloads create the container if it is missing,
 * check that the blob exists, then copy its content stream through a large buffer, reporting
 * cumulative progress to an optional callback. Most failures are traced and returned as null,
 * false or an empty page instead of thrown. The table methods get their table from
 * tableServiceClient through ResolveTableClientFor, so each entity type needs an entry in
 * s_tableNameMap before use.
 */
using Azure;
using Azure.Data.Tables;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Queues;

using DravaRen.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace VelleRio.CloudService.Azure.CloudServices
{
    public partial class PELTAVIAObjetServiceManager
    {
        /// <summary>
        /// Reads the whole blob into memory and decodes it as text. A missing blob and any failure
        /// both return null, while an existing empty blob returns an empty string, because the copy
        /// loop never runs and ReadToEnd yields "".
        /// </summary>
        public string DownloadToStringFromContainer(string refname, string blobcontainer, Action<PELTAVIAObjetServiceManager.ProgressEventArg> action)
        {
            try
            {
                var container = _BlobServiceClient.GetBlobContainerClient(blobcontainer);
                // The container is created as a side effect, so even looking up a missing blob
                // leaves an empty container behind.
                container.CreateIfNotExists();
                global::Azure.Storage.Blobs.BlobClient blob = container.GetBlobClient(refname);
                if (blob.Exists())
                {
                    global::Azure.Storage.Blobs.Models.BlobDownloadInfo blobToDownload = blob.Download().Value;
                    MemoryStream outputStream = new MemoryStream();

                    // One Read returns at most 8,192,000 bytes and may return fewer. Each read
                    // that returns data triggers one progress callback.
                    byte[] downloadBuffer = new byte[8192000];

                    // Track total bytes transfered
                    int totalBytesDownloaded = 0;
                    int bytesRead;

                    // Read chunks of our blob into our downloadBuffer
                    while ((bytesRead = blobToDownload.Content.Read(downloadBuffer, 0, downloadBuffer.Length)) != 0)
                    {
                        outputStream.Write(downloadBuffer, 0, bytesRead);

                        // Incremented total bytes downloaded
                        totalBytesDownloaded += bytesRead;

                        // TransferByte is cumulative. For a 20,000,000-byte blob read in full
                        // buffers, the callback sees 8,192,000, 16,384,000 and 20,000,000, each
                        // time with TotalByte 20,000,000 taken from the download's ContentLength.
                        if (action != null)
                            action.Invoke(new ProgressEventArg { TransferByte = totalBytesDownloaded, TotalByte = blobToDownload.ContentLength});


                    }
                    
                    Trace.WriteLine($"DownloadToStringFromContainer={outputStream.Length}");

                    string text = null;
                    // Writing left the position at the end of the stream. Without this rewind,
                    // ReadToEnd would return an empty string.
                    outputStream.Position = 0;
                    // StreamReader decodes the bytes as UTF-8 unless they start with a byte order
                    // mark for another encoding. Disposing the reader also disposes outputStream.
                    using (StreamReader streamReader = new StreamReader(outputStream))
                    {
                        text = streamReader.ReadToEnd();
                }

                    return text;
            }
                else
                    return null;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("DownloadToStringFromContainer=" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Same flow as DownloadToStringFromContainer, except that the existence check, the
        /// download and each read are awaited. The container is still created synchronously.
        /// </summary>
        public async Task<string> DownloadToStringFromContainerAsync(string refname, string blobcontainer, System.Action<PELTAVIAObjetServiceManager.ProgressEventArg> action)
        {
            try
            {
                var container = _BlobServiceClient.GetBlobContainerClient(blobcontainer);
                container.CreateIfNotExists();
                global::Azure.Storage.Blobs.BlobClient blob = container.GetBlobClient(refname);
                if (await blob.ExistsAsync())
                {
                    global::Azure.Response<global::Azure.Storage.Blobs.Models.BlobDownloadInfo> blobToDownload = await blob.DownloadAsync();
                    MemoryStream outputStream = new MemoryStream();

                    byte[] downloadBuffer = new byte[8192000];

                    // Track total bytes transfered
                    int totalBytesDownloaded = 0;
                    int bytesRead;

                    // Read chunks of our blob into our downloadBuffer
                    while ((bytesRead = await blobToDownload.Value.Content.ReadAsync(downloadBuffer, 0, downloadBuffer.Length)) != 0)
                    {
                        outputStream.Write(downloadBuffer, 0, bytesRead);

                        // Incremented total bytes downloaded
                        totalBytesDownloaded += bytesRead;

                        if (action != null)
                            action.Invoke(new ProgressEventArg { TransferByte = totalBytesDownloaded, TotalByte = blobToDownload.Value.ContentLength });


                    }

                    string text = null;
                    outputStream.Position = 0;
                    using (StreamReader streamReader = new StreamReader(outputStream))
                    {
                        text = streamReader.ReadToEnd();
                    }

                    return text;


                }
            else
                    return null;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("DownloadToStringFromContainerAsync=" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Writes the blob to the local path, overwriting any existing file. Returns false when the
        /// blob does not exist, and in that case no file is created.
        /// </summary>
        public bool DownloadFileFromContainer(string file, string refname,string blobcontainer, System.Action<PELTAVIAObjetServiceManager.ProgressEventArg> action)
        {
            try
            {
                var container = _BlobServiceClient.GetBlobContainerClient(blobcontainer);
                // Creates the container if it is missing, as the string downloads do.
                container.CreateIfNotExists();
                global::Azure.Storage.Blobs.BlobClient blob = container.GetBlobClient(refname);
                if (blob.Exists())
                {
                    global::Azure.Storage.Blobs.Models.BlobDownloadInfo blobToDownload = blob.Download().Value;

                    byte[] downloadBuffer = new byte[8192000];

                    // Track total bytes transfered
                    int totalBytesDownloaded = 0;
                    int bytesRead;
                    // File.Create truncates any existing file at this path before the first read.
                    // If a read fails later, the using block still closes the file, which keeps
                    // the bytes written so far, and the method returns false.
                    using (FileStream fs = File.Create(file))
                    {
                        // Read chunks of our blob into our downloadBuffer
                        while ((bytesRead = blobToDownload.Content.Read(downloadBuffer, 0, downloadBuffer.Length)) != 0)
                        {
                            // Write the downloaded bytes to our local file
                            fs.Write(downloadBuffer, 0, bytesRead);

                            // Incremented total bytes downloaded
                            totalBytesDownloaded += bytesRead;

                            if (action != null)
                                action.Invoke(new ProgressEventArg { TransferByte = totalBytesDownloaded, TotalByte = blobToDownload.ContentLength });


                        }
                    }
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // Any failure, including a bad local path or a network error, yields false and is
                // not traced.
                return false;
            }
        }


        /// <summary>
        /// Reads the blob into a MemoryStream, then writes it to the local file in one go. Returns
        /// false when the blob does not exist or the read fails.
        /// </summary>
        public bool DownloadToMemoryStreamFileFromContainer(string file, string refname, string blobcontainer, System.Action<PELTAVIAObjetServiceManager.ProgressEventArg> action)
        {
            try
            {
                var container = _BlobServiceClient.GetBlobContainerClient(blobcontainer);
                container.CreateIfNotExists();
                global::Azure.Storage.Blobs.BlobClient blob = container.GetBlobClient(refname);
                if (blob.Exists())
                {
                    global::Azure.Storage.Blobs.Models.BlobDownloadInfo blobToDownload = blob.Download().Value;
                    
                    // Holds the whole blob in memory. ToArray below makes a second full copy
                    // before the write.
                    var outputStream = new MemoryStream();

                    byte[] downloadBuffer = new byte[8192000];

                    // Track total bytes transfered
                    int totalBytesDownloaded = 0;
                    int bytesRead;
                        // Read chunks of our blob into our downloadBuffer
                        while ((bytesRead = blobToDownload.Content.Read(downloadBuffer, 0, downloadBuffer.Length)) != 0)
                        {
                        outputStream.Write(downloadBuffer, 0, bytesRead);

                            // Incremented total bytes downloaded
                            totalBytesDownloaded += bytesRead;

                            if (action != null)
                                action.Invoke(new ProgressEventArg { TransferByte = totalBytesDownloaded, TotalByte = blobToDownload.ContentLength });


                        }
                    // The local file is touched only after every read has succeeded, so a failed
                    // download leaves any existing file at this path unchanged. WriteAllBytes
                    // overwrites that file otherwise.
                    File.WriteAllBytes(file, outputStream.ToArray());
                    return true;
                    }

                return false;
                }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike the other downloads, this method does not create a missing container. The token
        /// reaches the download and each read but not the existence check. A cancellation surfaces
        /// as an exception and ends in false.
        /// </summary>
        public async Task<bool> DownloadFileFromContainerAsync(string file, string refname, string blobcontainer, Action<ProgressEventArg> action = null, CancellationToken cancellationToken = default)
        {
            try
            {
                var container = _BlobServiceClient.GetBlobContainerClient(blobcontainer);
                global::Azure.Storage.Blobs.BlobClient blob = container.GetBlobClient(refname);
                if (await blob.ExistsAsync())
                {
                    global::Azure.Response<global::Azure.Storage.Blobs.Models.BlobDownloadInfo> blobToDownload = await blob.DownloadAsync(cancellationToken);
                    // The download's content stream is released however the copy below ends.
                    using var blobContent = blobToDownload.Value;

                    byte[] downloadBuffer = new byte[8192000];

                    // Track total bytes transfered
                    int totalBytesDownloaded = 0;
                    int bytesRead;
                    // This inner handler covers opening the file and the copy loop, and it logs
                    // the blob name. Errors before this point, such as in the existence check or
                    // when the download starts, reach the outer handler, which logs the local path
                    // and the stack trace.
                    try
                    {
                        using (FileStream fs = File.Open(file, FileMode.Create, FileAccess.ReadWrite))
                        {
                            // Read chunks of our blob into our downloadBuffer
                            while ((bytesRead = await blobToDownload.Value.Content.ReadAsync(downloadBuffer, 0, downloadBuffer.Length, cancellationToken)) != 0)
                            {
                                // Write the downloaded bytes to our local file
                                fs.Write(downloadBuffer, 0, bytesRead);

                                // Incremented total bytes downloaded
                                totalBytesDownloaded += bytesRead;

                                if (action != null)
                                    action.Invoke(new ProgressEventArg { TransferByte = totalBytesDownloaded, TotalByte = blobToDownload.Value.ContentLength });

                            }
                            await fs.FlushAsync();

                            // Close here and the Dispose at the end of the using block both end
                            // the stream. The second call has no further effect.
                            fs.Close();
                        }
                        
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("DownloadFileFromContainerAsync blob " + refname + " has error " + ex.Message);
                        return false;
                    }

                    return true;
                }
                else
                {
                    Trace.WriteLine($"DownloadFileFromContainerAsync blob {blobcontainer}/{refname} to save {file} is not existed");

                    return false;
                }
                
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"DownloadFileFromContainerAsync ={file} - {ex.Message} {ex.StackTrace?.ToString()}");

                return false;
            }
        }

        /// <summary>
        /// Returns the filled stream without rewinding it, so Position equals Length and callers
        /// must set Position to 0 before reading. Null means the blob is missing or an error
        /// occurred. The caller owns the returned stream and must dispose it.
        /// </summary>
        public async Task<MemoryStream> DownloadToMemoryStreamFromContainerAsync(string file, string refname, string blobcontainer, Action<ProgressEventArg> action)
        {
            try
            {
                var container = _BlobServiceClient.GetBlobContainerClient(blobcontainer);
                await container.CreateIfNotExistsAsync();
                global::Azure.Storage.Blobs.BlobClient blob = container.GetBlobClient(refname);
                if (await blob.ExistsAsync())
                {
                    global::Azure.Response<global::Azure.Storage.Blobs.Models.BlobDownloadInfo> blobToDownload = await blob.DownloadAsync();
                    MemoryStream outputStream = new MemoryStream();

                    // This buffer is 819,200 bytes, a tenth of the size used by the other
                    // downloads, so a progress callback fires at least once for every 819,200
                    // bytes read.
                    byte[] downloadBuffer = new byte[819200];

                    // Track total bytes transfered
                    int totalBytesDownloaded = 0;
                    int bytesRead;
                    // Read chunks of our blob into our downloadBuffer
                    while ((bytesRead = await blobToDownload.Value.Content.ReadAsync(downloadBuffer, 0, downloadBuffer.Length)) != 0)
                    {
                        outputStream.Write(downloadBuffer, 0, bytesRead);

                        // Incremented total bytes downloaded
                        totalBytesDownloaded += bytesRead;

                        if (action != null)
                            action.Invoke(new ProgressEventArg { TransferByte = totalBytesDownloaded, TotalByte = blobToDownload.Value.ContentLength });


                    }

                    return outputStream;
                }
                else
                {
                    Trace.WriteLine("DownloadToMemoryStreamFromContainerAsync : " + refname + " is not existed!");
                    return null;
                }

            }
            catch (Exception ex)
            {
                Trace.WriteLine("DownloadToMemoryStreamFromContainerAsync = " + ex.Message);
                return null;
            }

        }

        /// <summary>
        /// Returns true whenever the delete call completes, whether or not the blob was there. The
        /// two branches differ only in their trace message.
        /// </summary>
        public async Task<bool> RemoveFileAtContainer(string refname, string blobcontainer)
        {
            try
            {
                var container = _BlobServiceClient.GetBlobContainerClient(blobcontainer);
                global::Azure.Storage.Blobs.BlobClient blob = container.GetBlobClient(refname);
                // IncludeSnapshots deletes the blob's snapshots together with it. The service
                // refuses to delete a blob that still has snapshots. The Response<bool> converts
                // to its Value, which is false when there was nothing to delete.
                if (await blob.DeleteIfExistsAsync(DeleteSnapshotsOption.IncludeSnapshots))
                {
                    Trace.WriteLine("RemoveFileAtContainer Write Complete = " + refname);
            }
            else
                {
                    Trace.WriteLine("Cannot RemoveFileAtContainer Write Complete = " + refname);
                }
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("RemoveFileAtContainer = " + ex.Message);
                return false;
            }

        }

        /// <summary>
        /// Passes no snapshot option, so unlike RemoveFileAtContainer it does not ask the service
        /// to remove snapshots along with the blob.
        /// </summary>
        public bool RemoveFileAtContainerNoAsync(string refname, string blobcontainer)
        {
            try
            {
                var container = _BlobServiceClient.GetBlobContainerClient(blobcontainer);
                global::Azure.Storage.Blobs.BlobClient blob = container.GetBlobClient(refname);
                // The delete runs to its end, so a failed delete lands in the catch and gives false.
                blob.DeleteIfExists();
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("RemoveFileAtContainerNoAsync = " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Uploads empty content to a fixed source name, then starts a server-side copy of it to a
        /// fixed destination name. StartCopyFromUriAsync returns once the copy has started, not
        /// when it has finished.
        /// </summary>
        static async Task CopyBlobAsync(BlobContainerClient container)
        {
           
                try
                {
                    BlobClient srcBlob = container.GetBlobClient("srcBlob.txt");

                    // Without an overwrite flag, this upload fails when srcBlob.txt already
                    // exists. The RequestFailedException is caught and traced below.
                    await srcBlob.UploadAsync(Stream.Null);

                    BlobClient destBlob = container.GetBlobClient("destBlob.txt");

                    await destBlob.StartCopyFromUriAsync(srcBlob.Uri);
                }
                catch (global::Azure.RequestFailedException e)
                {
                    Trace.WriteLine(e);
                    
                }
           
            
        }

        /// <summary>
        /// Applies the same blob-name filter as RemoveAllDataItemPropertyBlobDataAsync and hands
        /// each child back to that method, so the two methods call each other one level at a time
        /// down the Items tree. Exceptions from ExistsAsync are not caught here and propagate to
        /// the caller.
        /// </summary>
        async Task<bool>  RemoveAllDataItemPropertyBlobDataNextAsync(string blobcontainer, DravaRen.Data.DataItem data)
        {
            var container = _BlobServiceClient.GetBlobContainerClient(blobcontainer);
            foreach (KeyValuePair<string, object> value in data.Properties.properties)
            {
                // The as-string test skips null values, non-string values and empty strings. Only
                // text values are treated as possible blob names.
                if (!string.IsNullOrEmpty(value.Value as string))
                {
                    // Worked cases: photo.jpg passes every check and is deleted if it exists.
                    // readme is skipped because it has no extension, and photo. is skipped because
                    // its extension is empty too. docs/a.pdf fails the invalid-character test
                    // because '/' is never a valid file-name character. a..b.txt fails the '..'
                    // test.
                    if (value.Value.ToString().Length <= 255 && !string.IsNullOrEmpty(Path.GetExtension(value.Value.ToString())))
                    {
                        char[] invalidChars = Path.GetInvalidFileNameChars();

                        if (!string.IsNullOrEmpty(value.Value.ToString()) &&
                            !value.Value.ToString().Any(c => invalidChars.Contains(c)))
                        {

                            if (!string.IsNullOrEmpty(value.Value.ToString()) &&
                                !value.Value.ToString().Contains(Path.DirectorySeparatorChar) &&
                                !value.Value.ToString().Contains(Path.AltDirectorySeparatorChar) &&
                                !value.Value.ToString().Contains(".."))
                            {
                                global::Azure.Storage.Blobs.BlobClient blob = container.GetBlobClient(value.Value.ToString());
                                if (await blob.ExistsAsync())
                                {
                                    // The bool result is not checked, so a blob that fails to
                                    // delete does not stop the walk.
                                    await RemoveFileAtContainer(value.Value.ToString(), blobcontainer);
                                }
                            }

                        }
                    }
                }
            }
            // Children are processed one at a time, after this item's own properties, depth first.
            foreach (DravaRen.Data.DataItem n in data.Items)
            {
                await this.RemoveAllDataItemPropertyBlobDataAsync(blobcontainer, n);
            }
            // This is the only return, so the result is always true. Failures show only as
            // exceptions or in trace output.
            return true;
        }

        /// <summary>
        /// Public entry point of the pair. It narrows this item's string properties to bare file
        /// names with an extension, deletes the matching blobs, then recurses through
        /// RemoveAllDataItemPropertyBlobDataNextAsync for each child.
        /// </summary>
        public async Task<bool>  RemoveAllDataItemPropertyBlobDataAsync(string blobcontainer, DravaRen.Data.DataItem data)
        {
            // The container is not created here. ExistsAsync checks each name once, and
            // RemoveFileAtContainer checks again through DeleteIfExistsAsync.
            var container = _BlobServiceClient.GetBlobContainerClient(blobcontainer);
            foreach (KeyValuePair<string, object> value in data.Properties.properties)
            {
                if (!string.IsNullOrEmpty(value.Value as string))
                {
                    if (value.Value.ToString().Length <= 255 && !string.IsNullOrEmpty(Path.GetExtension(value.Value.ToString())))
                    {
                        char[] invalidChars = Path.GetInvalidFileNameChars();

                        if (!string.IsNullOrEmpty(value.Value.ToString()) &&
                            !value.Value.ToString().Any(c => invalidChars.Contains(c)))
                        {

                            // Both separators are already caught by the invalid-character test on
                            // Windows and Unix. In practice, the '..' test is the one here that
                            // can still reject a name such as a..b.txt.
                            if (!string.IsNullOrEmpty(value.Value.ToString()) &&
                                !value.Value.ToString().Contains(Path.DirectorySeparatorChar) &&
                                !value.Value.ToString().Contains(Path.AltDirectorySeparatorChar) &&
                                !value.Value.ToString().Contains(".."))
                            {
                                global::Azure.Storage.Blobs.BlobClient blob = container.GetBlobClient(value.Value.ToString());
                                if (await blob.ExistsAsync())
                                {
                                    await RemoveFileAtContainer(value.Value.ToString(), blobcontainer);
                                }
                            }

                        }
                    }
                }
            }
            foreach (DravaRen.Data.DataItem n in data.Items)
            {
                await this.RemoveAllDataItemPropertyBlobDataNextAsync(blobcontainer, n);
            }
            return true;
        }






        /// <summary>
        /// Looks up the table name for T in s_tableNameMap, and a type with no entry throws
        /// NotSupportedException. The page, save and delete methods catch this, trace it and return
        /// an empty or false result. The streaming and single-item queries let it escape to the
        /// caller.
        /// </summary>
        private TableClient ResolveTableClientFor<T>() where T : class, ITableEntity, new()
        {
            Type t = typeof(T);
            if (!s_tableNameMap.TryGetValue(t, out var tableName))
                throw new NotSupportedException("Unsupported entity type: " + t.FullName);

            return tableServiceClient.GetTableClient(tableName);
        }


        /// <summary>
        /// Fetches exactly one page of matching entities. Pass the returned token back to get the
        /// next page; a null token means there is no further page. For example, with pageSize 100
        /// and 250 matches, the calls typically return up to 100, 100 and 50 rows, with the last
        /// token null, though the service may return fewer rows per page. Any error also returns an
        /// empty list and a null token, which looks the same as the end of the results.
        /// </summary>
        public async Task<(IReadOnlyList<T> Items, string ContinuationToken)> GetTablePageAsync<T>(System.Linq.Expressions.Expression<Func<T, bool>> filter, IEnumerable<string> select = null, int pageSize = 100, string continuationToken = null) where T : class, ITableEntity, new()
        {
            try
            {
                var client = ResolveTableClientFor<T>();

                // Server-side filtering first

                // Build query with paging hints
                var query = select == null
                    ? client.QueryAsync<T>(filter)
                    : client.QueryAsync<T>(filter, select: select);

                // await using disposes the enumerator, so the query ends after the first page
                // instead of fetching more.
                await using var enumerator = query
                    .AsPages(continuationToken, pageSize)
                    .GetAsyncEnumerator();

                // We want exactly one page
                if (!await enumerator.MoveNextAsync())
                    return (Array.Empty<T>(), null);

                var page = enumerator.Current;

                // Values may be empty while a continuation token is still returned, so callers
                // should loop on the token rather than stop at an empty list.
                return (page.Values, page.ContinuationToken);
            }
            catch (global::Azure.RequestFailedException e) when (e.ErrorCode == global::Azure.Data.Tables.Models.TableErrorCode.TableNotFound)
            {
                // The filters are tested in order, so a missing table is logged here, a missing
                // resource by the next handler, and any other service error by the general handler
                // below.
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (global::Azure.RequestFailedException e) when (e.ErrorCode == global::Azure.Data.Tables.Models.TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (global::Azure.RequestFailedException e)
            {
                Trace.WriteLine("StorageException at " + MethodInfo.GetCurrentMethod().Name + " occurred: " + e.Message);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("StorageException at " + MethodInfo.GetCurrentMethod().Name + " occurred: " + ex.Message);
            }

            return (Array.Empty<T>(), null);
        }

        public async IAsyncEnumerable<T> GetTableDataAsync<T>(System.Linq.Expressions.Expression<Func<T, bool>> filter) where T : class, ITableEntity, new()
        {
            // Lazy: nothing is sent until the caller enumerates, and the SDK fetches further pages
            // as rows are consumed. An unmapped type or a service error throws during enumeration
            // instead of returning an empty sequence.
            var client = ResolveTableClientFor<T>();

            // Server-side filtering first

            await foreach (var row in client.QueryAsync<T>(filter))
            {
                yield return row;
            }
        }

        // Overload with projection and paging hints for heavy scans:
        public async IAsyncEnumerable<T> GetTableDataAsync<T>(System.Linq.Expressions.Expression<Func<T, bool>> filter, IEnumerable<string> select, int? maxPerPage = null) where T : class, ITableEntity, new()
        {
            // select limits which properties the service returns, so unselected properties of T
            // keep their default values. A null maxPerPage leaves the page size to the service.
            var client = ResolveTableClientFor<T>();

            //  Server-side filterer first

            // Build query with paging hints
            await foreach (var row in client.QueryAsync<T>(filter, maxPerPage: maxPerPage, select: select))
            {
                yield return row;
            }
        }

        public async Task<T> GetTableDataItemAsync<T>(System.Linq.Expressions.Expression<Func<T, bool>> filter) where T : class, ITableEntity, new()
        {
            // Returns the first matching row, or null when nothing matches, since T is a class.
            // Leaving the loop after one row keeps the query from fetching later pages.
            var client = ResolveTableClientFor<T>();

            // Server-side filtering first

            await foreach (var row in client.QueryAsync<T>(filter))
            {
                return row;
            }
            return default;
        }

        // Overload with projection and paging hints for heavy scans:
        public async Task<T> GetTableDataItemAsync<T>(System.Linq.Expressions.Expression<Func<T, bool>> filter, IEnumerable<string> select, int? maxPerPage = null) where T : class, ITableEntity, new()
        {
            // Same as the overload above, but with select the returned entity has only the chosen
            // properties filled.
            var client = ResolveTableClientFor<T>();

            //  Server-side filterer first

            // Build query with paging hints
            await foreach (var row in client.QueryAsync<T>(filter, maxPerPage: maxPerPage, select: select))
            {
                return row;
            }
            return default;
        }

        public async Task<bool> SaveTableDataAsync<T>(T entity) where T : class, ITableEntity, new()
        {
            try
            {
                // Merge mode keeps stored properties that the entity does not carry, while Replace
                // would drop them. The upsert is not conditioned on the entity's ETag. Any
                // failure, including an unmapped type, is traced and returns false.
                var client = ResolveTableClientFor<T>();

                // Upsert by default; AzureTables handles create/update atomically
                await client.UpsertEntityAsync(entity, TableUpdateMode.Merge);

                return true;
            }
            catch (global::Azure.RequestFailedException e) when (e.ErrorCode == global::Azure.Data.Tables.Models.TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (global::Azure.RequestFailedException e) when (e.ErrorCode == global::Azure.Data.Tables.Models.TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (global::Azure.RequestFailedException e)
            {
                Trace.WriteLine("StorageException at " + MethodInfo.GetCurrentMethod().Name + " occurred: " + e.Message);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("StorageException at " + MethodInfo.GetCurrentMethod().Name + " occurred: " + ex.Message);
            }

            return false;
        }

        public async Task<bool> DeleteTableDataAsync<T>(T entity) where T : class, ITableEntity, new()
        {
            try
            {
                // Only PartitionKey and RowKey locate the row, and the entity's other properties
                // are ignored. Any failure is traced and returns false.
                var client = ResolveTableClientFor<T>();

                // Delete is idempotent; no-op if already gone.
                await client.DeleteEntityAsync(entity.PartitionKey, entity.RowKey);

                return true;
            }
            catch (global::Azure.RequestFailedException e) when (e.ErrorCode == global::Azure.Data.Tables.Models.TableErrorCode.TableNotFound)
            {
                Trace.WriteLine("The specified table does not exist.");
            }
            catch (global::Azure.RequestFailedException e) when (e.ErrorCode == global::Azure.Data.Tables.Models.TableErrorCode.ResourceNotFound)
            {
                Trace.WriteLine("The resource does not found.");
            }
            catch (global::Azure.RequestFailedException e)
            {
                Trace.WriteLine("StorageException at " + MethodInfo.GetCurrentMethod().Name + " occurred: " + e.Message);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("StorageException at " + MethodInfo.GetCurrentMethod().Name + " occurred: " + ex.Message);
            }

            return false;
        }

    }
}
