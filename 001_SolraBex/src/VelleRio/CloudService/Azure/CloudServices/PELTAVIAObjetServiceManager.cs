/*
 * Wraps Azure Blob Storage work over a single blob client: copying, moving, existence checks, size
 * and metadata reads, read-only SAS links, container creation, listing, and uploading strings,
 * files and streams. The constructor builds the blob client and a table client once, from the
 * SOLRABEX_STORAGE connection string when that variable is set and from the built-in account
 * otherwise. Every method then goes through `_BlobServiceClient`, so no call order is needed
 * beyond construction. Most methods catch every exception and return false, 0, null or a partial
 * list instead of throwing, so callers must check the result. The sync method
 * `UploadFileToContainer` has no such catch.
 */
using Azure.Data.Tables;
using Azure.Storage;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs.Specialized;
using Azure.Storage.Sas;

namespace VelleRio.CloudService.Azure.CloudServices
{
    public partial class PELTAVIAObjetServiceManager
    {
        /// <summary>
        /// Table client, assigned once in the constructor. It uses the environment connection
        /// string when set, otherwise an endpoint URI with a shared key credential.
        /// </summary>
        private TableServiceClient tableServiceClient;
        /// <summary>
        /// Blob connection string used only when SOLRABEX_STORAGE is unset; the constructor picks
        /// it through `??`.
        /// </summary>
        private const string _blobconnectionstring = "DefaultEndpointsProtocol=https;AccountName=sampleaccount;AccountKey=<account-key>;EndpointSuffix=core.windows.net";
        /// <summary>
        /// Shared entry point for every blob call in this class. It is assigned once in the
        /// constructor and never replaced.
        /// </summary>
        private BlobServiceClient _BlobServiceClient;
        /// <summary>
        /// Azure table names, which must be alphanumeric and start with a letter; each constant
        /// here is lowercase letters only.
        /// </summary>
        private const string _axiobjetcommentdatatable = "axiobjetcommentdatatable";
        private const string _axiobjetpostingdatatable = "axiobjetpostingdatatable";
        private const string _exchangemessagedatatable = "exchangemessagedatatable";
        private const string _aximessagedatatable = "aximessagedatatable";
        private const string _axiplatformlogdatatable = "axiplatformlogdatatable";
        private const string _axirobotlicensekeytable = "axirobotlicensekeytable";
        private const string _axiobjetobservationtable = "axiobjetobservationtable";
        private const string _axiobjeteventtable = "axiobjeteventtable";
        private const string _axiplatformeventtable = "axiplatformeventtable";
        private const string _axilangdatatable = "axilangdatatable";
        private const string _axiobjetlinkdatatable = "axiobjetlinkdatatable";
        private const string _axiplatformuserdatatable = "axiplatformuserdatatable";
        private const string _axicuratordatatable = "axicuratordatatable";
        private const string _selvimexuserdatatable = "selvimexuserdatatable";
        private const string selvimexdatatable = "selvimexdatatable";
        private const string selvimexitemdatatable = "selvimexitemdatatable";
        private const string _axiobjetdatatable = "axiobjetdatatable";
        private const string _axiobjetitemdatatable = "axiobjetitemdatatable";
        private const string _axiobjetfueldatatable = "axiobjetfueldatatable";
        private const string _axiobjetuserdatatable = "axiobjetuserdatatable";
        private const string _rensatixobjetfrienddatatable = "rensatixobjetfrienddatatable";
        private const string _axiobjetmycollectiondatatable = "axiobjetmycollectiondatatable";
        private const string _axiobjetchatdatatable = "axiobjetchatdatatable";
        private const string _axiobjetchatitemdatatable = "axiobjetchatitemdatatable";
        private const string _axiobjetchatuserdatatable = "axiobjetchatuserdatatable";
        private const string _axiobjetindexingdatatable = "axiobjetindexingdatatable";
        private const string _axicreditdatatable = "axicreditdatatable";

        #region Static
        /// <summary>
        /// Shared instance taken from instanceHolder. The constructor is still public, so other
        /// instances can exist, and each one reads the environment variable again.
        /// </summary>
        public static PELTAVIAObjetServiceManager Instance => instanceHolder.Value;

        /// <summary>
        /// The environment variable whose storage connection string, when set, points Tables,
        /// Blobs and Queues at that account instead of the built-in one.
        /// </summary>
        public const string StorageSetting = "SOLRABEX_STORAGE";
        #endregion

        /// <summary>
        /// Only builds client objects locally, with no network call, so neither the container nor
        /// the blob has to exist yet.
        /// </summary>
        public BlobClient GetBlobClient(string containerName, string blobName)
        {
            return _BlobServiceClient.GetBlobContainerClient(containerName).GetBlobClient(blobName);

        }

        /// <summary>
        /// The environment variable is read once here, so changing it later does not affect an
        /// instance that already exists.
        /// </summary>
        public PELTAVIAObjetServiceManager()
        {
            string storage = Environment.GetEnvironmentVariable(StorageSetting);
            // A non-null value, even a malformed one, is passed straight to the connection-string
            // constructor, so a bad value fails here rather than falling back.
            tableServiceClient = storage != null ? new TableServiceClient(storage) : new TableServiceClient(
                new Uri("https://sampleaccount.table.core.windows.net"),
                new TableSharedKeyCredential("sampleaccount", "<account-key>"));

            // Blobs follow the same choice as tables: the environment string when present,
            // otherwise the constant.
            _BlobServiceClient = new BlobServiceClient(storage ?? _blobconnectionstring);
        }

        /// <summary>
        /// Copies within one container. StartCopyFromUriAsync only starts a server-side copy, so
        /// true means the service accepted it, not that the destination is complete; MoveBlob waits
        /// instead.
        /// </summary>
        public async Task<bool> CopyBlobAsync(string blobcontainer, string srcblob, string desblob)
        {
            try
            {
                BlobContainerClient containerClient = _BlobServiceClient.GetBlobContainerClient(blobcontainer);
                BlobClient sourceBlob = containerClient.GetBlobClient(srcblob);
                BlobClient destBlob = containerClient.GetBlobClient(desblob);
                await destBlob.StartCopyFromUriAsync(sourceBlob.Uri);

                return true;
            }
            catch (Exception)
            {
                // Any exception is discarded here, so the caller sees only false with no reason.
                return false;
            }
        }

        /// <summary>
        /// Same as the single-container overload, except that source and destination containers
        /// differ while both blob names are kept as given.
        /// </summary>
        public async Task<bool> CopyBlobAsync(string srcblobcontainer, string desblobcontainer, string srcblob, string desblob)
        {
            try
            {
                BlobContainerClient srccontainerClient = _BlobServiceClient.GetBlobContainerClient(srcblobcontainer);
                BlobContainerClient destcontainerClient = _BlobServiceClient.GetBlobContainerClient(desblobcontainer);

                BlobClient sourceBlob = srccontainerClient.GetBlobClient(srcblob);
                BlobClient destBlob = destcontainerClient.GetBlobClient(desblob);

                await destBlob.StartCopyFromUriAsync(sourceBlob.Uri);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// One GetPropertiesAsync round trip. It returns the metadata dictionary, or null after
        /// tracing the error message, for example when the blob does not exist.
        /// </summary>
        public async Task<IDictionary<string, string>> GetBlobMetadata(string refname, string blobcontainer)
        {
            try
            {
                var response = await _BlobServiceClient.GetBlobContainerClient(blobcontainer)
                                                                                    .GetBlobClient(refname)
                                                                                    .GetPropertiesAsync();

                return response?.Value?.Metadata;
            }
            catch (Exception err)
            {
                System.Diagnostics.Trace.WriteLine("GetBlobMetadata = " + err.Message);
            }

            return null;
        }

        /// <summary>
        /// Makes two requests, ExistsAsync and then GetPropertiesAsync. It returns ContentLength,
        /// so a 2048-byte blob gives 2048, but a missing blob, a failed call and an empty blob all
        /// give 0.
        /// </summary>
        public async Task<long> GetBlobFileSize(string refname, string blobcontainer)
        {
            try
            {
                var container = _BlobServiceClient.GetBlobContainerClient(blobcontainer);

                var blob = container.GetBlobClient(refname);

                if (await blob.ExistsAsync())
                {
                    var propertyResult = await blob.GetPropertiesAsync();

                    return propertyResult.Value.ContentLength;
                }
            }
            catch (Exception err)
            {

            }

            return 0;
        }
        /// <summary>
        /// Same existence-then-properties pattern, but returns the whole BlobProperties object, or
        /// null when the blob is missing or any call throws.
        /// </summary>
        public async Task<BlobProperties> GetBlobProperties(string refname, string blobcontainer)
        {
            try
            {
                var container = _BlobServiceClient.GetBlobContainerClient(blobcontainer);

                var blob = container.GetBlobClient(refname);

                if (await blob.ExistsAsync())
                {
                    var propertyResult = await blob.GetPropertiesAsync();

                    return propertyResult.Value;
                }
            }
            catch (Exception err)
            {

            }

            return null;
        }
        /// <summary>
        /// Same logic and return rules as GetBlobFileSize: 0 for a missing blob, an error or an
        /// empty blob.
        /// </summary>
        public async Task<long> GetBlobFileSizeAsync(string refname, string blobcontainer)
        {
            try
            {
                var container = _BlobServiceClient.GetBlobContainerClient(blobcontainer);
                var blob = container.GetBlobClient(refname);

                if (await blob.ExistsAsync())
                {
                    var propertyResult = await blob.GetPropertiesAsync();

                    return propertyResult.Value.ContentLength;
                }
            }
            catch (Exception err)
            {

            }

            return 0;
        }

        /// <summary>
        /// Blocking twin of GetBlobFileSizeAsync, using Exists and GetProperties on the calling
        /// thread.
        /// </summary>
        public long GetBlobFileSizeNoAsync(string refname, string blobcontainer)
        {
            try
            {
                BlobClient blob = _BlobServiceClient.GetBlobContainerClient(blobcontainer).GetBlobClient(refname);

                if (blob.Exists())
                {
                    var propertyResult = blob.GetProperties();
                    return propertyResult.Value.ContentLength;
                }
            }
            catch (Exception err)
            {

            }

            return 0;
        }

        /// <summary>
        /// CanGenerateSasUri is true only when the client holds a shared key credential, as it does
        /// when built from a connection string with an account key. Resource "b" scopes the token
        /// to this single blob.
        /// </summary>
        static Uri GetServiceSasUriForBlob(BlobClient blobClient, string storedPolicyName = null)
        {
            // Check whether this BlobClient object has been authorized with Shared Key.
            if (blobClient.CanGenerateSasUri)
            {
                // Create a SAS token that's valid for ten hours.
                BlobSasBuilder sasBuilder = new BlobSasBuilder()
                {
                    BlobContainerName = blobClient.GetParentBlobContainerClient().Name,
                    BlobName = blobClient.Name,
                    Resource = "b"
                };

                // Without a stored policy the token carries its own expiry and read permission.
                // With one, both come from the container's named access policy, so the builder
                // sets neither.
                if (storedPolicyName == null)
                {
                    sasBuilder.ExpiresOn = DateTimeOffset.UtcNow.AddHours(10);
                    sasBuilder.SetPermissions(BlobSasPermissions.Read);
                }
                else
                {
                    sasBuilder.Identifier = storedPolicyName;
                }

                // Signing happens locally, so the link is produced even if the blob does not
                // exist; that only shows up when the URI is used.
                return blobClient.GenerateSasUri(sasBuilder);
            }
            else
            {
                // Client object is not authorized via Shared Key
                return null;
            }
        }

        /// <summary>
        /// Always passes no policy name, so the result is a read-only link for ten hours, or null
        /// when the client cannot sign.
        /// </summary>
        public Uri GetServiceSasUriForBlob(string refname, string containername)
        {
            BlobContainerClient container = _BlobServiceClient.GetBlobContainerClient(containername);

            // Get a reference to the blob
            BlobClient blob = container.GetBlobClient(refname);

            return GetServiceSasUriForBlob(blob);
        }

        /// <summary>
        /// Signs a read-only link that expires 60 minutes from now, through the blob client's own
        /// GenerateSasUri overload rather than a builder.
        /// </summary>
        private static Uri GetSharedAccessUri(BlobClient blob, BlobContainerClient container)
        {
            DateTimeOffset expirytime = DateTimeOffset.UtcNow.AddMinutes(60);

            return blob.GenerateSasUri(BlobSasPermissions.Read, expirytime);
        }
        /// <summary>
        /// The target keeps the same blob name, refname, in the destination container. True means
        /// the copy completed and the source was deleted.
        /// </summary>
        public async Task<bool> MoveBlob(string refname, string srcblobcontainer, string desblobcontainer)
        {
            // The copy is awaited to completion by the operation's WaitForCompletionAsync before
            // the delete. A failure in the copy therefore leaves the source in place, while a
            // failure in the delete returns false with both copies present.
            try
            {
                BlobContainerClient sourceContainer = _BlobServiceClient.GetBlobContainerClient(srcblobcontainer);
                BlobClient sourceBlob = sourceContainer.GetBlobClient(refname);
                BlobContainerClient targetContainer = _BlobServiceClient.GetBlobContainerClient(desblobcontainer);
                BlobClient targetBlob = targetContainer.GetBlobClient(refname);
                Uri sourceuri = sourceBlob.Uri;

                // Start copy process, wait for it, then remove the source
                await (await targetBlob.StartCopyFromUriAsync(sourceuri)).WaitForCompletionAsync();
                await sourceBlob.DeleteAsync();

                return true;
            }
            catch (Exception err)
            {
                return false;
            }
        }
        /// <summary>
        /// Treats any GetProperties exception as absent, so auth or network errors also read as
        /// false.
        /// </summary>
        public bool IsFileOnBlob(string refname, string blobcontainer)
        {
            var container = _BlobServiceClient.GetBlobContainerClient(blobcontainer);

            var blob = container.GetBlobClient(refname);

            try
            {
                blob.GetProperties();

                return true;
            }
            catch (Exception)
            {

                return false;
            }
        }
        /// <summary>
        /// Uses the service's existence check; an exception is treated the same as a missing blob.
        /// </summary>
        public async Task<bool> IsBlobExistsAsync(string refname, string blobcontainer)
        {
            var container = _BlobServiceClient.GetBlobContainerClient(blobcontainer);

            var blob = container.GetBlobClient(refname);

            try
            {
                if (await blob.ExistsAsync()) return true;
            }
            catch (Exception)
            {

            }

            return false;
        }
        /// <summary>
        /// Blocking metadata read that returns null on any failure without tracing, unlike
        /// GetBlobMetadata.
        /// </summary>
        public IDictionary<string, string> GetFileMetaData(string refname, string blobcontainer)
        {
            var container = _BlobServiceClient.GetBlobContainerClient(blobcontainer);

            var blob = container.GetBlobClient(refname);

            try
            {
                var props = blob.GetProperties();

                return props.Value.Metadata;
            }
            catch (Exception)
            {

            }

            return null;
        }
        /// <summary>
        /// Async twin of GetFileMetaData with the same null-on-failure rule.
        /// </summary>
        public async Task<IDictionary<string, string>> GetFileMetaDataAsync(string refname, string blobcontainer)
        {
            var container = _BlobServiceClient.GetBlobContainerClient(blobcontainer);

            var blob = container.GetBlobClient(refname);

            try
            {
                var props = await blob.GetPropertiesAsync();

                return props.Value.Metadata;
            }
            catch (Exception)
            {

            }

            return null;
        }
        /// <summary>
        /// CreateBlobContainer throws when the container already exists, and discarding that
        /// exception is what gives the if-not-exists behavior. It also hides every other failure,
        /// such as an invalid name.
        /// </summary>
        public void CreateBlobContainerIfNotExist(string blobcontainer)
        {

            try
            {
                _BlobServiceClient.CreateBlobContainer(blobcontainer);
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Async twin with the same swallow-every-exception rule.
        /// </summary>
        public async Task CreateBlobContainerIfNotExistAsync(string blobcontainer)
        {

            try
            {
                await _BlobServiceClient.CreateBlobContainerAsync(blobcontainer);
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Requesting the Metadata trait returns each blob's metadata with the listing, so no
        /// per-blob request is needed. An error while paging is traced and the blobs gathered so
        /// far are returned.
        /// </summary>
        public List<BlobFileInfo> GetContainerFileList(string blobcontainer)
        {
            var list = new List<BlobFileInfo>();

            try
            {
                var container = _BlobServiceClient.GetBlobContainerClient(blobcontainer);

                var blobs = container.GetBlobs(new GetBlobsOptions { Traits = BlobTraits.Metadata });

                foreach (var b in blobs)
                {
                    var file = new BlobFileInfo();
                    file.BlobName = b.Name;

                    try
                    {
                        // The dictionary indexer throws when "contentmd5" is absent; the empty
                        // catch leaves MD5Checksum null and the blob is still listed.
                        file.MD5Checksum = b.Metadata != null ? b.Metadata["contentmd5"] : null;

                    }
                    catch
                    {

                    }
                    list.Add(file);
                }
            }
            catch (Exception err)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Error in GetContainerFileList: {0}", err.Message));
            }

            return list;
        }
        /// <summary>
        /// This listing omits the Metadata trait, so each blob costs one extra GetPropertiesAsync
        /// request. A failure on any blob ends the loop and returns only the blobs gathered so far.
        /// </summary>
        public async Task<List<BlobFileInfo>> GetContainerFileListAsync(string blobcontainer)
        {
            var list = new List<BlobFileInfo>();

            try
            {
                var container = _BlobServiceClient.GetBlobContainerClient(blobcontainer);

                var blobs = container.GetBlobsAsync();

                await foreach (var b in blobs)
                {
                    var file = new BlobFileInfo();
                    file.BlobName = b.Name;

                    var pp = await container.GetBlobClient(b.Name).GetPropertiesAsync();

                    try
                    {
                        file.MD5Checksum = pp.Value.Metadata != null ? pp.Value.Metadata["contentmd5"] : null;

                    }
                    catch
                    {

                    }
                    // Writes every metadata pair of every blob to the trace output as "key,
                    // value".
                    foreach (var item in pp.Value.Metadata)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0}, {1}", item.Key, item.Value));

                    }
                    list.Add(file);
                }
            }
            catch (Exception err)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Error in GetContainerFileListAsync: {0}", err.Message));
            }

            return list;
        }
        /// <summary>
        /// Null or empty content uploads nothing and returns false. Metadata is set in a second
        /// request, so if that request fails the method returns false while the blob exists without
        /// metadata.
        /// </summary>
        public bool UploadStringToContainer(string content, string refname, string blobcontainer, IProgress<long> progressHandler, IDictionary<string, string> metadata = null)
        {
            try
            {

                BlobClient blob = _BlobServiceClient.GetBlobContainerClient(blobcontainer).GetBlobClient(refname);

                if (!string.IsNullOrEmpty(content))
                {
                    using (var stream = GenerateStreamFromString(content))
                    {
                        blob.Upload(stream, progressHandler: progressHandler);
                    }


                    if (metadata != null)
                    {
                        blob.SetMetadata(metadata);
                    }
                    return true;
                }
            }
            catch (Exception)
            {

                return false;
            }

            return false;
        }

        public async Task<bool> UploadStringToContainerAsync(string content, string refname, string blobcontainer, IProgress<long> progressHandler = null, IDictionary<string, string> metadata = null)
        {
            try
            {

                var container = _BlobServiceClient.GetBlobContainerClient(blobcontainer);

                var blob = container.GetBlobClient(refname);

                if (!string.IsNullOrEmpty(content))
                {
                    using (var stream = GenerateStreamFromString(content))
                    {
                        await blob.UploadAsync(stream, progressHandler: progressHandler);
                    }


                    if (metadata != null)
                    {
                        await blob.SetMetadataAsync(metadata);
                    }
                    return true;
                }
            }
            catch (Exception)
            {

                return false;
            }

            return false;
        }

        /// <summary>
        /// StreamWriter defaults to UTF-8 without a byte-order mark, so "hi" becomes 2 bytes. The
        /// writer is flushed but not disposed, because disposing it would close the stream.
        /// Position is reset to 0 so uploads read from the start, and the caller owns and disposes
        /// the returned stream.
        /// </summary>
        public static Stream GenerateStreamFromString(string s)
        {
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }
        /// <summary>
        /// No try/catch here, so a storage or file error propagates to the caller. A missing local
        /// file returns false. The Content-Type header is sent only when contenttype is non-empty.
        /// </summary>
        public bool UploadFileToContainer(string file, string refname, string blobcontainer, IProgress<long> progressHandler, IDictionary<string, string> metadata = null, string? contenttype = null)
        {
            var container = _BlobServiceClient.GetBlobContainerClient(blobcontainer);

            var blob = container.GetBlobClient(refname);

            if (File.Exists(file))
            {
                using (var stream = File.OpenRead(file))
                {
                    if (!string.IsNullOrEmpty(contenttype))
                    {
                        blob.Upload(stream, new BlobHttpHeaders() { ContentType = contenttype }, progressHandler: progressHandler);
                    }
                    else
                    {
                        blob.Upload(stream, progressHandler: progressHandler);
                    }
                }


                if (metadata != null)
                {
                    blob.SetMetadata(metadata);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The upload reads from the stream's current position, so a stream just written must be
        /// rewound to 0 first or the blob is empty or short. Failures are traced and give false.
        /// </summary>
        public bool UploadMemoryStreamToContainer(MemoryStream ms, string refname, string blobcontainer, IProgress<long> progressHandler, IDictionary<string, string> metadata = null)
        {
            try
            {
                BlobClient blob = _BlobServiceClient.GetBlobContainerClient(blobcontainer).GetBlobClient(refname);

                blob.Upload(ms, progressHandler: progressHandler);

                if (metadata != null)
                {
                    blob.SetMetadata(metadata);
                }
                return true;
            }
            catch (Exception err)
            {
                System.Diagnostics.Trace.WriteLine("UploadMemoryStreamToContainer Error = " + err.Message);
                return false;
            }


        }

        /// <summary>
        /// The upload is awaited but the metadata is set with the blocking SetMetadata. The trace
        /// text matches the sync method's, so the log cannot tell the two apart.
        /// </summary>
        public async Task<bool> UploadMemoryStreamToContainerAsync(MemoryStream ms, string refname, string blobcontainer, IProgress<long> progressHandler, IDictionary<string, string> metadata = null)
        {
            try
            {
                BlobContainerClient container = _BlobServiceClient.GetBlobContainerClient(blobcontainer);

                BlobClient blob = container.GetBlobClient(refname);

                await blob.UploadAsync(ms, progressHandler: progressHandler);

                if (metadata != null)
                {
                    blob.SetMetadata(metadata);
                }
                return true;
            }
            catch (Exception err)
            {
                System.Diagnostics.Trace.WriteLine("UploadMemoryStreamToContainer Error = " + err.Message);
                return false;
            }


        }
        /// <summary>
        /// Same as UploadMemoryStreamToContainer but accepts any Stream; progressHandler and
        /// metadata are optional here.
        /// </summary>
        public bool UploadStreamToContainer(Stream ms, string refname, string blobcontainer, IProgress<long> progressHandler = null, IDictionary<string, string> metadata = null)
        {
            try
            {
                BlobClient blob = _BlobServiceClient.GetBlobContainerClient(blobcontainer).GetBlobClient(refname);

                blob.Upload(ms, progressHandler: progressHandler);

                if (metadata != null)
                {
                    blob.SetMetadata(metadata);
                }
                return true;
            }
            catch (Exception err)
            {
                System.Diagnostics.Trace.WriteLine("UploadStreamToContainer Error = " + err.Message);
                return false;
            }


        }

        /// <summary>
        /// Async upload followed by a blocking SetMetadata call, with the same trace text as the
        /// sync version.
        /// </summary>
        public async Task<bool> UploadStreamToContainerAsync(Stream ms, string refname, string blobcontainer, IProgress<long> progressHandler = null, IDictionary<string, string> metadata = null)
        {
            try
            {
                var container = _BlobServiceClient.GetBlobContainerClient(blobcontainer);

                var blob = container.GetBlobClient(refname);

                await blob.UploadAsync(ms, progressHandler: progressHandler);

                if (metadata != null)
                {
                    blob.SetMetadata(metadata);
                }
                return true;
            }
            catch (Exception err)
            {
                System.Diagnostics.Trace.WriteLine("UploadStreamToContainer Error = " + err.Message);
                return false;
            }


        }

        /// <summary>
        /// The cancellation token reaches only the upload, not SetMetadataAsync. Cancellation
        /// surfaces as an exception, which is caught and returned as false.
        /// </summary>
        public async Task<bool> UploadFileToContainerAsync(string file, string refname, string blobcontainer, IProgress<long> progressHandler, IDictionary<string, string> metadata = null, CancellationToken cancellationToken = default)
        {
            try
            {
                var container = _BlobServiceClient.GetBlobContainerClient(blobcontainer);

                var blob = container.GetBlobClient(refname);
                if (File.Exists(file))
                {
                    using (var stream = File.OpenRead(file))
                    {
                        await blob.UploadAsync(stream, progressHandler: progressHandler, cancellationToken: cancellationToken);
                    }

                    if (metadata != null)
                    {
                        await blob.SetMetadataAsync(metadata);
                    }
                    return true;
                }
                return false;
            }
            catch (Exception err)
            {
                // Trace.Write adds no line break, so consecutive failures run together on one
                // trace line.
                System.Diagnostics.Trace.Write("UploadFileToContainerAsync = " + err.Message);
            }
            return false;

        }
    }
}
