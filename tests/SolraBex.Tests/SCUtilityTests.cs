/*
 * Checks SCUtility against storage and a started app: user lookups by ID or guid, blob files
 * cached in the app cache, image files by size option, default images and byte resizing. Every
 * storage test first readies storage and then awaits the one shared host, so the image resizer
 * registered in MauiProgram can be found. Cached files are refreshed only when asked, and images
 * that can't be found or read fall back to bundled file names.
 */
using System.Security.Cryptography;
using DravaRen.Helpers;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using SkiaSharp;
using SolraBex.Host;
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;

namespace SolraBex.Tests
{
    /// <summary>
    /// SCUtility: user lookups, blob files cached locally, image files by size option and image resizing.
    /// </summary>
    public class SCUtilityTests
    {
        /// <summary>
        /// Users holds profile pictures and Books holds general data blobs; the tests upload
        /// through TestBlobs into both.
        /// </summary>
        static SCUtility Utility => SCUtility.Instance;
        static string Users => PELTAVIAObjetServiceManager.UserPublicContainer;
        static string Books => PELTAVIAObjetServiceManager.SelviMexDataContainer;

        /// <summary>
        /// The app started by the host stand-in, so that IPlatformApplication.Current gives the image
        /// resizer that MauiProgram registers.
        /// </summary>
        static readonly Lazy<Task<AppHost>> host = new(() => AppHost.StartAsync());

        /// <summary>
        /// Storage is readied before the host is awaited, and each test calls this before touching
        /// SCUtility.
        /// </summary>
        static async Task StartAsync()
        {
            await Storage.ReadyAsync();
            await host.Value;
        }

        /// <summary>
        /// Uploads the picture under UserPhotoThumbnail in the user container, then saves the user
        /// row; the phone ID uses the first 8 characters of a new guid.
        /// </summary>
        static async Task<PELTAVIAPlatformUserSignInItemEntity> NewUserAsync(byte[] picture)
        {
            await StartAsync();
            string id = Storage.NewGuid();
            var user = new PELTAVIAPlatformUserSignInItemEntity
            {
                PartitionKey = "PELTAVIAUser", RowKey = Storage.NewGuid(), UserID = "id-" + id, UserName = "Mina", UserPhoneNumberID = "010-" + id[..8], UserPhotoThumbnail = id + ".png"
            };
            await TestBlobs.PutAsync(Users, user.UserPhotoThumbnail, picture);
            Assert.True(await PELTAVIAObjetServiceManager.Instance.SaveTableDataAsync(user));
            return user;
        }

        /// <summary>
        /// Fails the test unless the source is a FileImageSource, then gives its file name.
        /// </summary>
        static string FileOf(ImageSource source) => Assert.IsType<FileImageSource>(source).File;

        /// <summary>
        /// Builds blob metadata with the data's MD5 as lowercase hex under "contentmd5", so an
        /// upload carries a hash that differs from the cached file's.
        /// </summary>
        static Dictionary<string, string> MD5Of(byte[] data) => new() { ["contentmd5"] = Convert.ToHexStringLower(MD5.HashData(data)) };

        [Fact]
        public async Task LooksUpAUsersGuidPictureNamePhoneAndName()
        {
            var user = await NewUserAsync(TestBlobs.Png(4, 4));

            Assert.Equal(user.RowKey, await Utility.GetUserGuid(user.UserID));
            Assert.Equal(user.UserPhotoThumbnail, await Utility.GetUserTImageBlobName(user.UserID));
            Assert.Equal(user.UserPhoneNumberID, await Utility.GetUserMobilePhoneNo(user.UserID));
            Assert.Equal("Mina", await Utility.GetUserNameAsync(user.UserID));
            Assert.Equal("Mina", await Utility.GetUserNameByGuidAsync(user.RowKey));
            // The URL must serve the same bytes as the stored thumbnail blob.
            string url = await Utility.GetUserTImageUrl(user.UserID);
            using (var http = new HttpClient())
                Assert.Equal(await TestBlobs.ReadAsync(Users, user.UserPhotoThumbnail), await http.GetByteArrayAsync(url));

            string missing = Storage.NewGuid();
            Assert.Null(await Utility.GetUserGuid(missing));
            Assert.Null(await Utility.GetUserNameAsync(missing));
            Assert.Null(await Utility.GetUserNameByGuidAsync(missing));
            Assert.Null(await Utility.GetUserTImageUrl(missing));
            // Fallback pictures differ by case: an unknown guid gives user_b_128.png, a null guid
            // gives deleteuser_b_96.png, and an empty thumbnail name gives user_48.png.
            Assert.Equal("user_b_128.png", FileOf(await Utility.GetUserTImageSourceByGuidAsync(missing)));
            Assert.Equal("deleteuser_b_96.png", FileOf(await Utility.GetUserTImageSourceByGuidAsync(null)));
            Assert.Equal("user_48.png", FileOf(await Utility.GetUserTImageSourceByTImage("")));
        }

        [Fact]
        public async Task CachesBlobFilesAndRefreshesThemByMD5()
        {
            await StartAsync();
            string blob = Storage.NewGuid() + ".txt";
            byte[] first = "first"u8.ToArray(), second = "second"u8.ToArray(), third = "third"u8.ToArray();
            await TestBlobs.PutAsync(Books, blob, first);

            // The first read downloads the blob into the cache under its own name.
            string file = await Utility.GetFileAsync(Books, blob);

            Assert.Equal(Path.Combine(FileSystem.CacheDirectory, blob), file);
            Assert.Equal(first, File.ReadAllBytes(file));
            await TestBlobs.PutAsync(Books, blob, second, MD5Of(second));
            // After the blob changes, GetFileAsync without the refresh flag still returns the
            // cached path, and GetFileFromAzureAsync still reads "first".
            Assert.Equal(file, await Utility.GetFileAsync(Books, blob));
            Assert.Equal(first, File.ReadAllBytes(await Utility.GetFileFromAzureAsync(Books, blob)));
            // Passing true forces a new download, so the cached file now holds "second"; the same
            // holds for GetFileFromAzureAsync with "third".
            Assert.Equal(second, File.ReadAllBytes(await Utility.GetFileAsync(Books, blob, true)));
            await TestBlobs.PutAsync(Books, blob, third, MD5Of(third));
            Assert.Equal(third, File.ReadAllBytes(await Utility.GetFileFromAzureAsync(Books, blob, true)));
            string prefetch = Storage.NewGuid() + ".png";
            await TestBlobs.PutAsync(Books, prefetch, first);
            // DownloadImageFileAsync returns no path, so the test reads the expected cache file
            // directly.
            await Utility.DownloadImageFileAsync(Books, prefetch);
            Assert.Equal(first, File.ReadAllBytes(Path.Combine(FileSystem.CacheDirectory, prefetch)));

            string missing = Storage.NewGuid() + ".txt";
            // A blob that doesn't exist gives null and leaves no cache file behind.
            Assert.Null(await Utility.GetFileAsync(Books, missing));
            Assert.Null(await Utility.GetFileFromAzureAsync(Books, missing));
            await Utility.DownloadImageFileAsync(Books, missing);
            Assert.False(File.Exists(Path.Combine(FileSystem.CacheDirectory, missing)));
            // A blob name with a parent-directory part gives null.
            Assert.Null(await Utility.GetFileAsync(Books, "../" + blob));
        }

        [Fact]
        public async Task GivesImageFilesBySizeOption()
        {
            var user = await NewUserAsync(TestBlobs.Png(200, 100));
            string blob = Storage.NewGuid() + ".png";
            await TestBlobs.PutAsync(Books, blob, TestBlobs.Png(800, 400));

            // An 800×400 source keeps its 2:1 ratio with the long side set per option: 64, 150,
            // 500 and 1024, so "fit" enlarges it, while "org" keeps 800×400.
            foreach (var (option, width, height) in new[] { ("thumbnail", 64, 32), ("coverimagesmall", 150, 75), ("coverimage", 500, 250), ("fit", 1024, 512), ("org", 800, 400) })
                Assert.Equal(new SKSizeI(width, height), TestBlobs.SizeOf(FileOf(await Utility.GetImageFileAsync(Books, blob, option))));

            string userpicture = FileOf(await Utility.GetUserTImageSourceByGuidAsync(user.RowKey));
            // The user's 200×100 picture comes back at thumbnail size, 64×32, and lookups by guid
            // and by blob name give the same file.
            Assert.Equal(new SKSizeI(64, 32), TestBlobs.SizeOf(userpicture));
            Assert.Equal(userpicture, FileOf(await Utility.GetUserTImageSourceByTImage(user.UserPhotoThumbnail)));
            await TestBlobs.PutAsync(Books, blob, TestBlobs.Png(300, 600));
            // A portrait 300×600 upload gives 32×64, so the thumbnail limit applies to whichever
            // side is longer.
            Assert.Equal(new SKSizeI(32, 64), TestBlobs.SizeOf(FileOf(await Utility.GetImageFileAsync(Books, blob, "thumbnail"))));
            string stock = "CO_" + Storage.NewGuid() + ".png";
            await TestBlobs.PutAsync("commondatacontainer", stock, TestBlobs.Png(40, 40));
            // A name starting with "CO_" is read from commondatacontainer, not from Books, and
            // with no option given the 40×40 image keeps its size.
            Assert.Equal(new SKSizeI(40, 40), TestBlobs.SizeOf(FileOf(await Utility.GetImageFileAsync(Books, stock))));

            string notapicture = Storage.NewGuid() + ".png";
            await TestBlobs.PutAsync(Books, notapicture, "not a picture"u8.ToArray());
            // Bytes that aren't an image, a blob that doesn't exist, a .webp name and a null name
            // all fall back to noimage_200.png.
            Assert.Equal("noimage_200.png", FileOf(await Utility.GetImageFileAsync(Books, notapicture, "thumbnail")));
            Assert.Equal("noimage_200.png", FileOf(await Utility.GetImageFileAsync(Books, Storage.NewGuid() + ".png", "thumbnail")));
            Assert.Equal("noimage_200.png", FileOf(await Utility.GetImageFileAsync(Books, Storage.NewGuid() + ".webp")));
            Assert.Equal("noimage_200.png", FileOf(await Utility.GetImageFileAsync(Books, null)));
            // Default images are picked by kind: mc_128.png for "PELTAVIAObjet" and noimage.jpg
            // for "SelviMex".
            Assert.Equal("mc_128.png", FileOf(Utility.GetDefaultImage("PELTAVIAObjet")));
            Assert.Equal("noimage.jpg", FileOf(Utility.GetDefaultImage("SelviMex")));
        }

        [Fact]
        public void ResizesImageBytes()
        {
            SKSizeI SizeOf(byte[] data)
            {
                using var bitmap = SKBitmap.Decode(data);
                return new SKSizeI(bitmap.Width, bitmap.Height);
            }

            // With width and height 0, the last argument caps the longer side and keeps the ratio:
            // 300×200 gives 150×100, and 200×300 gives 100×150.
            Assert.Equal(new SKSizeI(150, 100), SizeOf(SCUtility.ResizeImage(TestBlobs.Png(300, 200), 0, 0, 150)));
            Assert.Equal(new SKSizeI(100, 150), SizeOf(SCUtility.ResizeImage(TestBlobs.Png(200, 300), 0, 0, 150)));
            // An explicit width and height are used as given, so 200×300 becomes 40×10 without
            // keeping the ratio.
            Assert.Equal(new SKSizeI(40, 10), SizeOf(SCUtility.ResizeImage(TestBlobs.Png(200, 300), 40, 10)));
            Assert.Equal(new SKSizeI(30, 20), SizeOf(SCUtility.ImageResizer.ResizeImage(TestBlobs.Png(200, 300), 30, 20)));
            // Bytes that can't be decoded give null.
            Assert.Null(SCUtility.ResizeImage("not a picture"u8.ToArray(), 10, 10));
        }
    }
}
