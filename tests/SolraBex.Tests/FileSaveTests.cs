/*
 * Saves 200 KiB of random bytes through FileSaveService and checks the result. It checks the
 * returned path under the user profile's Downloads folder, the written bytes and the progress
 * reports. It also checks that an already cancelled token throws OperationCanceledException. The
 * file is removed in finally whatever the assertions do.
 */
using RensaTix.Services;

namespace SolraBex.Tests
{
    /// <summary>
    /// FileSaveService: a stream saved to the user's Downloads folder, with its progress.
    /// </summary>
    public class FileSaveTests
    {
        /// <summary>
        /// Collects each value passed to Report, in call order.
        /// </summary>
        class Reports : List<long>, IProgress<long>
        {
            public void Report(long value) => Add(value);
        }

        [Fact]
        public async Task SavesAFileToDownloadsReportingProgress()
        {
            // 200 * 1024 = 204800 bytes.
            byte[] data = new byte[200 * 1024];
            Random.Shared.NextBytes(data);
            string name = Storage.NewGuid() + ".bin";
            var reports = new Reports();

            string path = await FileSaveService.SaveToDownloadsAsync(name, "application/octet-stream", new MemoryStream(data), reports);

            try
            {
                Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads", name), path);
                Assert.Equal(data, File.ReadAllBytes(path));
                // Reports are running byte totals. After each full 64 KiB chunk they read 65536,
                // 131072 and 196608, then 204800 after the last 8192 bytes.
                Assert.Equal(new long[] { 65536, 131072, 196608, 204800 }, reports);
                // Same name again but with a cancelled token: the call throws
                // OperationCanceledException.
                await Assert.ThrowsAsync<OperationCanceledException>(() => FileSaveService.SaveToDownloadsAsync(name, "application/octet-stream", new MemoryStream(data), ct: new CancellationToken(true)));
            }
            finally
            {
                // Runs even when an assertion fails, so the test file does not stay in Downloads.
                File.Delete(path);
            }
        }
    }
}
