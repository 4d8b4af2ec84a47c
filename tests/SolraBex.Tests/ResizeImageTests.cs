/*
 * Checks that a picked image file is copied into the app cache under its own name and replaced
 * when a file with the same name is picked again. It also checks that an unreadable path gives a
 * zero size, a null conversion result and no output file. The platform is started before loading
 * because the cache directory comes from FileSystem.
 */
using Microsoft.Maui.Storage;
using SolraBex.Host;
using SelviMexResizeImage = SelviMex.Helpers.ResizeImage;

namespace SolraBex.Tests
{
    /// <summary>
    /// SelviMex.Helpers.ResizeImage. Measuring and converting go through Microsoft.Maui.Graphics'
    /// PlatformImage, which on plain net10.0 decodes no real size and cannot downsize,
    /// so here only loading and the paths for an unreadable file run.
    /// </summary>
    public class ResizeImageTests
    {
        static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Storage.NewGuid())).FullName;

        [Fact]
        public async Task LoadsAPickedImageIntoTheCache()
        {
            PlatformServices.Start();
            // Both files are named picked.png in separate folders, so both land on the same cache
            // path.
            string first = Path.Combine(NewFolder(), "picked.png"), second = Path.Combine(NewFolder(), "picked.png");
            File.WriteAllBytes(first, TestBlobs.Png(300, 200));
            File.WriteAllBytes(second, TestBlobs.Png(3, 2));

            string cached = await SelviMexResizeImage.LoadFileAsync(new FileResult(first));

            Assert.Equal(Path.Combine(FileSystem.CacheDirectory, "picked.png"), cached);
            Assert.Equal(File.ReadAllBytes(first), File.ReadAllBytes(cached));
            await SelviMexResizeImage.LoadFileAsync(new FileResult(second));
            // The second load overwrites the cached copy with the 3×2 image's bytes.
            Assert.Equal(File.ReadAllBytes(second), File.ReadAllBytes(cached));
        }

        [Fact]
        public async Task AnUnreadableImageGivesNoSizeAndNoFile()
        {
            string missing = Path.Combine(NewFolder(), "missing.png"), output = Path.Combine(NewFolder(), "small.png");

            // A file that can't be read gives the default Size, zero by zero, and no exception.
            Assert.Equal(new Microsoft.Maui.Graphics.Size(), await SelviMexResizeImage.GetSize(missing));
            Assert.Null(await SelviMexResizeImage.Convert(missing, 10.0, 10.0));
            // The overload with an output path returns nothing, so the test checks that no file
            // was written.
            await SelviMexResizeImage.Convert(missing, output, 10);
            Assert.False(File.Exists(output));
        }
    }
}
