/*
 * Copies a caller's stream into a file in the Downloads folder under the user's profile and
 * returns the file's full path, creating that folder first when it is missing. The copy moves 64
 * KB chunks, checks the cancellation token before each read and reports the running byte total
 * after every write.
 */
namespace RensaTix.Services
{
    public static class FileSaveService
    {
        // 사용자 Downloads 폴더에 저장하고 전체 경로를 반환
        public static async Task<string> SaveToDownloadsAsync(string fileName, string contentType, Stream data,
            IProgress<long>? progress = null, CancellationToken ct = default)
        {
            var downloads = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            Directory.CreateDirectory(downloads);

            var filePath = Path.Combine(downloads, fileName);
            // FileMode.Create replaces an existing file of the same name; FileShare.None keeps
            // other openers out until the using block closes the file.
            using (var fs = File.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                await CopyWithProgressAsync(data, fs, progress, ct).ConfigureAwait(false);
            }
            return filePath;
        }

        private static async Task CopyWithProgressAsync(Stream src, Stream dst, IProgress<long>? progress, CancellationToken ct)
        {
            var buffer = new byte[64 * 1024];
            long total = 0;

            while (true)
            {
                ct.ThrowIfCancellationRequested();

                var read = await src.ReadAsync(buffer.AsMemory(0, buffer.Length), ct).ConfigureAwait(false);
                // A read of zero marks the end of the source stream.
                if (read <= 0)
                    break;

                await dst.WriteAsync(buffer.AsMemory(0, read), ct).ConfigureAwait(false);
                total += read;
                progress?.Report(total);
            }

            await dst.FlushAsync(ct).ConfigureAwait(false);
        }
    }
}
