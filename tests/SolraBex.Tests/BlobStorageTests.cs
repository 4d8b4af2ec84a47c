/*
 * Exercises PELTAVIAObjetServiceManager's blob methods against a live storage account, checking
 * each upload route through a different download or read route. Every test first awaits
 * Storage.ReadyAsync and gives each blob a new name from Storage.NewGuid. Most tests share
 * WorkLoadDataContainer; the copy and move tests also use RensatixDataContainer, and the container
 * tests make their own containers. The last test pins the failure contract: with a missing blob or
 * container, each call returns false, null, zero or an empty list instead of throwing, except that
 * removing a missing blob reports true.
 */
using System.Text;
using Azure.Storage.Blobs;
using VelleRio.CloudService.Azure.CloudServices;

namespace SolraBex.Tests
{
    public class BlobStorageTests
    {
        static PELTAVIAObjetServiceManager Manager => PELTAVIAObjetServiceManager.Instance;
        static string Container => PELTAVIAObjetServiceManager.WorkLoadDataContainer;
        /// <summary>
        /// Metadata sent with some uploads. Later reads look up the contentmd5 key, and the listing
        /// test expects it back as each blob's MD5Checksum, which is null where an upload sent no
        /// metadata.
        /// </summary>
        static readonly Dictionary<string, string> Meta = new() { ["contentmd5"] = "MD5-TEST" };

        /// <summary>
        /// Keeps only the last value reported, so a test can check the byte count at the end of a
        /// transfer.
        /// </summary>
        class Recorder : IProgress<long>
        {
            public long Last;
            public void Report(long value) => Last = value;
        }

        /// <summary>
        /// The name is a new id from Storage.NewGuid followed by ext, which defaults to .txt.
        /// </summary>
        static string NewBlob(string ext = ".txt") => Storage.NewGuid() + ext;

        /// <summary>
        /// Nothing creates this file, so a test that never writes to the path holds a path to a
        /// missing file.
        /// </summary>
        static string TempFile() => Path.Combine(Path.GetTempPath(), Storage.NewGuid());

        [Fact]
        public async Task StringIsUploadedAndDownloadedAsStringWithProgress()
        {
            await Storage.ReadyAsync();
            string a = NewBlob(), b = NewBlob();
            var up = new Recorder();
            long down = 0;

            Assert.True(Manager.UploadStringToContainer("héllo moon", a, Container, up));
            // "héllo moon" has 10 characters, but é takes two bytes in UTF-8, so a final report of
            // 11 means progress counts encoded bytes, not characters.
            Assert.Equal(11, up.Last);
            Assert.True(await Manager.UploadStringToContainerAsync("héllo sun", b, Container));
            // An empty string gives false.
            Assert.False(await Manager.UploadStringToContainerAsync("", NewBlob(), Container));

            Assert.Equal("héllo moon", Manager.DownloadToStringFromContainer(a, Container, p => down = p.TransferByte));
            // The download callback's TransferByte ends on the same 11 bytes that the upload
            // reported.
            Assert.Equal(11, down);
            Assert.Equal("héllo sun", await Manager.DownloadToStringFromContainerAsync(b, Container, null));
        }

        [Fact]
        public async Task FileIsUploadedAndDownloadedToFiles()
        {
            await Storage.ReadyAsync();
            string a = NewBlob(".png"), b = NewBlob(".png"), src = TempFile();
            byte[] bytes = Encoding.UTF8.GetBytes("cover bytes");
            File.WriteAllBytes(src, bytes);
            var up = new Recorder();

            // The sync overload also takes progress, metadata and a content type; the end of the
            // test reads the content type back from blob a.
            Assert.True(Manager.UploadFileToContainer(src, a, Container, up, Meta, "image/png"));
            // The progress count ends at the file length, which is 11 bytes for "cover bytes".
            Assert.Equal(bytes.Length, up.Last);
            Assert.True(await Manager.UploadFileToContainerAsync(src, b, Container, null));
            // The path was never written, so the upload gives false instead of an exception.
            Assert.False(await Manager.UploadFileToContainerAsync(TempFile(), NewBlob(), Container, null));

            string f1 = TempFile(), f2 = TempFile(), f3 = TempFile();
            // Three download routes write to three new files, and each must reproduce the source
            // bytes exactly.
            Assert.True(Manager.DownloadFileFromContainer(f1, a, Container, null));
            Assert.True(await Manager.DownloadFileFromContainerAsync(f2, b, Container));
            Assert.True(Manager.DownloadToMemoryStreamFileFromContainer(f3, a, Container, null));
            Assert.Equal(bytes, File.ReadAllBytes(f1));
            Assert.Equal(bytes, File.ReadAllBytes(f2));
            Assert.Equal(bytes, File.ReadAllBytes(f3));
            Assert.Equal("image/png", (await Manager.GetBlobProperties(a, Container)).ContentType);
        }

        [Fact]
        public async Task StreamsAreUploadedAndDownloadedToAStream()
        {
            await Storage.ReadyAsync();
            string[] names = { NewBlob(), NewBlob(), NewBlob(), NewBlob() };
            // Each call gives a new stream at position zero, so no upload depends on where an
            // earlier upload left a shared stream.
            MemoryStream Data() => new MemoryStream(Encoding.UTF8.GetBytes("stream data"));

            Assert.True(Manager.UploadMemoryStreamToContainer(Data(), names[0], Container, null, Meta));
            Assert.True(await Manager.UploadMemoryStreamToContainerAsync(Data(), names[1], Container, null, Meta));
            Assert.True(Manager.UploadStreamToContainer(Data(), names[2], Container));
            Assert.True(await Manager.UploadStreamToContainerAsync(Data(), names[3], Container));

            foreach (string name in names)
            {
                // Passes null as the first argument and reads the content from the returned
                // stream.
                using var ms = await Manager.DownloadToMemoryStreamFromContainerAsync(null, name, Container, null);
                Assert.Equal("stream data", Encoding.UTF8.GetString(ms.ToArray()));
            }
            // Only the async memory-stream upload is checked for its metadata.
            Assert.Equal("MD5-TEST", (await Manager.GetFileMetaDataAsync(names[1], Container))["contentmd5"]);
        }

        [Fact]
        public async Task ExistenceSizePropertiesAndMetadataAreRead()
        {
            await Storage.ReadyAsync();
            string name = NewBlob();
            // Five ASCII characters make a 5-byte blob, so every size reader below must return 5.
            Assert.True(await Manager.UploadStringToContainerAsync("12345", name, Container, null, Meta));

            // All of the existence, size, property and metadata readers, sync and async, run
            // against one blob, so they must agree with each other.
            Assert.True(await Manager.IsBlobExistsAsync(name, Container));
            Assert.True(Manager.IsFileOnBlob(name, Container));
            Assert.Equal(5, await Manager.GetBlobFileSize(name, Container));
            Assert.Equal(5, await Manager.GetBlobFileSizeAsync(name, Container));
            Assert.Equal(5, Manager.GetBlobFileSizeNoAsync(name, Container));
            Assert.Equal(5, (await Manager.GetBlobProperties(name, Container)).ContentLength);
            Assert.Equal("MD5-TEST", (await Manager.GetBlobMetadata(name, Container))["contentmd5"]);
            Assert.Equal("MD5-TEST", Manager.GetFileMetaData(name, Container)["contentmd5"]);
        }

        [Fact]
        public async Task BlobsAreCopiedWithinAndAcrossContainersAndMoved()
        {
            await Storage.ReadyAsync();
            string other = PELTAVIAObjetServiceManager.RensatixDataContainer;
            string src = NewBlob(), inside = NewBlob(), across = NewBlob();
            Assert.True(await Manager.UploadStringToContainerAsync("copied", src, Container));

            // The three-argument overload copies within one container. The four-argument overload
            // takes the source container, then the destination container, then the two blob names.
            Assert.True(await Manager.CopyBlobAsync(Container, src, inside));
            Assert.True(await Manager.CopyBlobAsync(Container, other, src, across));
            Assert.Equal("copied", await Manager.DownloadToStringFromContainerAsync(inside, Container, null));
            Assert.Equal("copied", await Manager.DownloadToStringFromContainerAsync(across, other, null));

            // MoveBlob keeps the blob name: afterwards src holds the same content in the other
            // container and no longer exists in Container.
            Assert.True(await Manager.MoveBlob(src, Container, other));
            Assert.Equal("copied", await Manager.DownloadToStringFromContainerAsync(src, other, null));
            Assert.False(await Manager.IsBlobExistsAsync(src, Container));
        }

        [Fact]
        public async Task BlobsAreDeleted()
        {
            await Storage.ReadyAsync();
            string a = NewBlob(), b = NewBlob();
            Assert.True(await Manager.UploadStringToContainerAsync("a", a, Container));
            Assert.True(await Manager.UploadStringToContainerAsync("b", b, Container));

            Assert.True(await Manager.RemoveFileAtContainer(a, Container));
            // Both delete routes, async and sync, must leave their blob gone.
            Assert.True(Manager.RemoveFileAtContainerNoAsync(b, Container));

            Assert.False(await Manager.IsBlobExistsAsync(a, Container));
            Assert.False(await Manager.IsBlobExistsAsync(b, Container));
        }

        [Fact]
        public async Task ContainersAreCreatedAndListedWithChecksums()
        {
            await Storage.ReadyAsync();
            // A leading letter plus the 32 lowercase hex digits of the "N" format gives a valid
            // container name of 33 characters.
            string c1 = "t" + Guid.NewGuid().ToString("N"), c2 = "t" + Guid.NewGuid().ToString("N");
            Manager.CreateBlobContainerIfNotExist(c1);
            await Manager.CreateBlobContainerIfNotExistAsync(c2);
            // A second create on an existing container must not throw.
            await Manager.CreateBlobContainerIfNotExistAsync(c2);
            // A newly created container lists as empty.
            Assert.Empty(Manager.GetContainerFileList(c1));

            foreach (string c in new[] { c1, c2 })
            {
                // In each container, a.txt carries metadata and b.txt carries none.
                Assert.True(await Manager.UploadStringToContainerAsync("x", "a.txt", c, null, Meta));
                Assert.True(await Manager.UploadStringToContainerAsync("y", "b.txt", c));
            }

            foreach (var list in new[] { Manager.GetContainerFileList(c1), await Manager.GetContainerFileListAsync(c2) })
            {
                // Names come back in lexicographic order. MD5Checksum is "MD5-TEST" for the blob
                // whose contentmd5 metadata was set and null for the other.
                Assert.Equal(new[] { "a.txt", "b.txt" }, list.Select(f => f.BlobName));
                Assert.Equal(new[] { "MD5-TEST", null }, list.Select(f => f.MD5Checksum));
            }
        }

        [Fact]
        public async Task ReadOnlySasLinkDownloadsTheBlob()
        {
            await Storage.ReadyAsync();
            string name = NewBlob();
            Assert.True(await Manager.UploadStringToContainerAsync("shared", name, Container));

            Uri uri = Manager.GetServiceSasUriForBlob(name, Container);

            // The SAS URI is built on the endpoint from the storage setting, here the local
            // loopback address, and sp=r grants read permission only.
            Assert.Equal("127.0.0.1", uri.Host);
            Assert.Contains("sp=r", uri.Query);
            var client = new BlobClient(uri);
            Assert.Equal("shared", (await client.DownloadContentAsync()).Value.Content.ToString());
            // Writing through the read-only SAS must be refused by the service.
            await Assert.ThrowsAsync<Azure.RequestFailedException>(() => client.UploadAsync(BinaryData.FromString("no"), overwrite: true));
        }

        [Fact]
        public async Task MissingBlobGivesFalseNullOrZero()
        {
            await Storage.ReadyAsync();
            string name = NewBlob(), file = TempFile();

            // Each download route returns null or false for a missing blob.
            Assert.Null(Manager.DownloadToStringFromContainer(name, Container, null));
            Assert.Null(await Manager.DownloadToStringFromContainerAsync(name, Container, null));
            Assert.Null(await Manager.DownloadToMemoryStreamFromContainerAsync(file, name, Container, null));
            Assert.False(Manager.DownloadFileFromContainer(file, name, Container, null));
            Assert.False(await Manager.DownloadFileFromContainerAsync(file, name, Container));
            Assert.False(Manager.DownloadToMemoryStreamFileFromContainer(file, name, Container, null));
            // A failed download must not leave an empty file at the target path.
            Assert.False(File.Exists(file));

            Assert.False(await Manager.IsBlobExistsAsync(name, Container));
            Assert.False(Manager.IsFileOnBlob(name, Container));
            // The size of a missing blob is 0; properties and metadata are null.
            Assert.Equal(0, await Manager.GetBlobFileSizeAsync(name, Container));
            Assert.Null(await Manager.GetBlobProperties(name, Container));
            Assert.Null(await Manager.GetBlobMetadata(name, Container));
            Assert.Null(Manager.GetFileMetaData(name, Container));
            Assert.False(await Manager.CopyBlobAsync(Container, name, NewBlob()));
            Assert.False(await Manager.MoveBlob(name, Container, PELTAVIAObjetServiceManager.RensatixDataContainer));
            // Removing a missing blob still reports true, so a caller cannot use this result to
            // tell whether anything was deleted.
            Assert.True(await Manager.RemoveFileAtContainer(name, Container));

            // This container name is never created, so the tests below cover the missing-container
            // case.
            string missing = "t" + Guid.NewGuid().ToString("N");
            Assert.False(await Manager.UploadStringToContainerAsync("x", name, missing));
            Assert.False(await Manager.DownloadFileFromContainerAsync(file, name, missing));
            Assert.Empty(Manager.GetContainerFileList(missing));
            Assert.Empty(await Manager.GetContainerFileListAsync(missing));
        }
    }
}
