/*
 * Gives one shared instance for two jobs: looking up user details and turning blob names into
 * local files and MAUI ImageSources. User lookups first search the "UserData" list that
 * LocalStorageController keeps, and ask PELTAVIAObjetServiceManager only on a miss; some of them
 * add the fetched record to that list. Image requests go through GetImageFileAsync, which picks
 * the container, confines the path to the cache folder and downloads only when sizes differ,
 * through a temp file. It then shrinks the file with the IImageResizer from the app's services and
 * caches the resulting ImageSource by its final path. All callers share the caches and the
 * _checkingblobnames list, which GetFileAsync and GetFileFromAzureAsync use to hold back
 * overlapping checks of one blob.
 */
using SolraBex.Services;
using RensaTix.Helpers;
using DravaRen.Data;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Storage;
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace DravaRen.Helpers
{
    public class SCUtility
    {
        /// <summary>
        /// Blobs whose names start with "CO_" are always read from this container, whatever
        /// container the caller passes to GetImageFileAsync.
        /// </summary>
        const string commondatacontainer = "commondatacontainer";
        /// <summary>
        /// Maps a user guid (the table RowKey) to that user's thumbnail or default image. Entries
        /// are added only when the table lookup finds the user and are never removed here, so a
        /// photo changed later keeps showing the old source.
        /// </summary>
        private Dictionary<string, ImageSource> _userimagecache = new Dictionary<string, ImageSource>();

        /// <summary>
        /// Private so that the only instance is the one built through instanceHolder.
        /// </summary>
        private SCUtility()
        {
        }

        /// <summary>
        /// Lazy&lt;T&gt; with its default thread-safety mode runs the factory once, on first access
        /// to Instance, and every caller gets that same object.
        /// </summary>
        static readonly Lazy<SCUtility> instanceHolder =
             new Lazy<SCUtility>(() => new SCUtility());

        public static SCUtility Instance => instanceHolder.Value;

        /// <summary>
        /// Blob names whose existing local copy is being checked. Being a List, a name can appear
        /// more than once, and each Remove drops one occurrence.
        /// </summary>
        private List<string> _checkingblobnames = new List<string>();

        static object obj = new object();
        /// <summary>
        /// Keyed by the final local path, which may be the resized file, the original download or
        /// the placeholder name "noimage_200.png". A repeated request then returns the same
        /// ImageSource object.
        /// </summary>
        private Dictionary<string, ImageSource> _imagecache = new Dictionary<string, ImageSource>();
        

        /// <summary>
        /// Looks the user up by UserID in the sign-in table and returns the stored phone number, or
        /// null when no record is found.
        /// </summary>
        public async Task<string> GetUserMobilePhoneNo(string userid)
        {
            var userEntity = await PELTAVIAObjetServiceManager.Instance.GetPELTAVIAPlatformUserSignInItemEntityAsync(PELTAVIAObjetServiceManager.UserDataQueryKind.UserID, userid);
            if (userEntity != null)
            {
                return userEntity.UserPhoneNumberID;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Builds a SAS URI for the user's thumbnail blob in UserPublicContainer. That call runs on
        /// the thread pool through Task.Run. The result is null when the user is unknown or no URI
        /// comes back.
        /// </summary>
        public async Task<string> GetUserTImageUrl(string userid)
        {
            var userEntity = await PELTAVIAObjetServiceManager.Instance.GetPELTAVIAPlatformUserSignInItemEntityAsync(PELTAVIAObjetServiceManager.UserDataQueryKind.UserID, userid);
            if (userEntity != null)
            {
                var result = await Task.Run(() =>
                {
                    return PELTAVIAObjetServiceManager.Instance.GetServiceSasUriForBlob(userEntity.UserPhotoThumbnail, PELTAVIAObjetServiceManager.UserPublicContainer);
                });
                return result?.AbsoluteUri;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Order of checks: an empty guid gives the deleted-user icon, a cached guid returns at
        /// once, and otherwise the table is queried by RowKey. Any exception is swallowed and ends
        /// in the null at the bottom.
        /// </summary>
        public async Task<ImageSource> GetUserTImageSourceByGuidAsync(string guid)
        {
            try
            {
                if (string.IsNullOrEmpty(guid))
                {
                    return ImageSource.FromFile("deleteuser_b_96.png");
                }
                if (_userimagecache.ContainsKey(guid))
                {
                    return _userimagecache[guid];
                }

                // Only these columns are fetched, enough for the name and thumbnail.
                string[] columns = { "RowKey", "PartitionKey", "UserName", "UserPhotoThumbnail", "UserID" };
                var entity = await PELTAVIAObjetServiceManager.Instance.GetTableDataItemAsync<PELTAVIAPlatformUserSignInItemEntity>(e => e.RowKey == guid, columns);
                if (entity != null)
                {
                    // A found user without a thumbnail gets user_b_128.png, and that default is
                    // cached like a real photo. An unknown user also gets user_b_128.png but is
                    // not cached, so it is queried again on every call.
                    var imageSource = string.IsNullOrEmpty(entity.UserPhotoThumbnail) ? ImageSource.FromFile("user_b_128.png") :
                        await SCUtility.Instance.GetImageFileAsync(PELTAVIAObjetServiceManager.UserPublicContainer, entity.UserPhotoThumbnail, "thumbnail", false);
                    // Checked again because another call can add the same guid while this one
                    // awaits. Dictionary.Add would throw on a duplicate key, and the catch would
                    // then turn it into null.
                    if (!_userimagecache.ContainsKey(guid))
                    {
                        _userimagecache.Add(guid, imageSource);
                    }
                    return imageSource;
                }
                else
                {
                    return ImageSource.FromFile("user_b_128.png");
                }
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Searches the local UserData list by UserID. A local entry with an empty name ends in
        /// null without asking the service, because the remote query sits only in the else branch.
        /// </summary>
        public async Task<string> GetUserNameAsync(string userid)
        {
            DataItem datafile = LocalStorageController.Instance.GetFileContainerDataItem();
            DataItem userdata = LocalStorageController.Instance.GetDataItem(datafile, "UserData");
            // Find gives null when no item matches. Properties.Get is read with "as string", so a
            // value of another type counts as missing.
            DataItem item = userdata.Items.Find(s => (s.Properties.Get("UserID") as string) == userid);
            if (item != null)
            {
                string value = item.Properties.Get("UserName") as string;
                if (!string.IsNullOrEmpty(value))
                {
                    return value;
                }
            }
            else
            {
                // On a miss, the service is queried by UserID with the same reduced column set as
                // the guid lookup.
                string[] columns = { "RowKey", "PartitionKey", "UserName", "UserPhotoThumbnail", "UserID" };
                var userEntity = await PELTAVIAObjetServiceManager.Instance.GetTableDataItemAsync<PELTAVIAPlatformUserSignInItemEntity>(e => e.UserID == userid, columns);
                if (userEntity != null)
                {
                    // The new local record gets its own upper-case GUID and copies the user's ID,
                    // name, RowKey (as UserGuid) and thumbnail blob name. The same four keys are
                    // read back by this method and by the other user lookups.
                    var item1 = new DataItem { Guid = Guid.NewGuid().ToString().ToUpper(), Name = "UserDataItem", Properties = new Properties(), Items = new List<DataItem>() };
                    item1.Properties.Set("UserID", userEntity.UserID);
                    item1.Properties.Set("UserName", userEntity.UserName);
                    item1.Properties.Set("UserGuid", userEntity.RowKey);
                    item1.Properties.Set<string>("UserTImage", userEntity.UserPhotoThumbnail);
                    // The record is added to the in-memory list only. This method does not save
                    // the container, unlike GetUserNameByGuidAsync.
                    userdata.Items.Add(item1);
                    return userEntity.UserName;
                }
            }
            return null;
        }

        /// <summary>
        /// Same flow as GetUserNameAsync, but matches local items on "UserGuid" and queries the
        /// table by RowKey.
        /// </summary>
        public async Task<string> GetUserNameByGuidAsync(string guid)
        {
            DataItem datafile = LocalStorageController.Instance.GetFileContainerDataItem();
            DataItem userdata = LocalStorageController.Instance.GetDataItem(datafile, "UserData");
            DataItem item = userdata.Items.Find(s => (s.Properties.Get("UserGuid") as string) == guid);
            if (item != null)
            {
                string value = item.Properties.Get("UserName") as string;
                if (!string.IsNullOrEmpty(value))
                {
                    return value;
                }
            }
            else
            {
                string[] columns = { "RowKey", "PartitionKey", "UserName", "UserPhotoThumbnail", "UserID" };
                var userEntity = await PELTAVIAObjetServiceManager.Instance.GetTableDataItemAsync<PELTAVIAPlatformUserSignInItemEntity>(e => e.RowKey == guid, columns);
                if (userEntity != null)
                {
                    var item1 = new DataItem { Guid = Guid.NewGuid().ToString().ToUpper(), Name = "UserDataItem", Properties = new Properties(), Items = new List<DataItem>() };
                    item1.Properties.Set("UserID", userEntity.UserID);
                    item1.Properties.Set("UserName", userEntity.UserName);
                    item1.Properties.Set("UserGuid", userEntity.RowKey);
                    item1.Properties.Set<string>("UserTImage", userEntity.UserPhotoThumbnail);
                    userdata.Items.Add(item1);
                    // Writes the container to storage, so the added user outlives the current
                    // session.
                    LocalStorageController.Instance.SaveFileContainerDataItem();
                    return userEntity.UserName;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the user's table RowKey. The local list is searched by UserID first; on a miss,
        /// the sign-in entity is fetched through the service's UserID query.
        /// </summary>
        public async Task<string> GetUserGuid(string userid)
        {
            DataItem datafile = LocalStorageController.Instance.GetFileContainerDataItem();
            DataItem userdata = LocalStorageController.Instance.GetDataItem(datafile, "UserData");
            DataItem item = userdata.Items.Find(s => (s.Properties.Get("UserID") as string) == userid);
            if (item != null)
            {
                string value = item.Properties.Get("UserGuid") as string;
                if (!string.IsNullOrEmpty(value))
                {
                    return value;
                }
            }
            else
            {
                var userEntity = await PELTAVIAObjetServiceManager.Instance.GetPELTAVIAPlatformUserSignInItemEntityAsync(PELTAVIAObjetServiceManager.UserDataQueryKind.UserID, userid);
                if (userEntity != null)
                {
                    // This record is built but not added to UserData, so a later call for the same
                    // user queries the service again.
                    var item1 = new DataItem { Guid = Guid.NewGuid().ToString().ToUpper(), Name = "UserDataItem", Properties = new Properties(), Items = new List<DataItem>() };
                    item1.Properties.Set("UserID", userEntity.UserID);
                    item1.Properties.Set("UserName", userEntity.UserName);
                    item1.Properties.Set("UserGuid", userEntity.RowKey);
                    item1.Properties.Set<string>("UserTImage", userEntity.UserPhotoThumbnail);
                    return userEntity.RowKey;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the user's thumbnail blob name, which GetUserTImageSourceByTImage accepts.
        /// Lookup order and miss handling match GetUserGuid.
        /// </summary>
        public async Task<string> GetUserTImageBlobName(string userid)
        {
            DataItem datafile = LocalStorageController.Instance.GetFileContainerDataItem();
            DataItem userdata = LocalStorageController.Instance.GetDataItem(datafile, "UserData");
            DataItem item = userdata.Items.Find(s => (s.Properties.Get("UserID") as string) == userid);
            if (item != null)
            {
                string value = item.Properties.Get("UserTImage") as string;
                if (!string.IsNullOrEmpty(value))
                {
                    return value;
                }
            }
            else
            {
                var userEntity = await PELTAVIAObjetServiceManager.Instance.GetPELTAVIAPlatformUserSignInItemEntityAsync(PELTAVIAObjetServiceManager.UserDataQueryKind.UserID, userid);
                if (userEntity != null)
                {
                    var item1 = new DataItem { Guid = Guid.NewGuid().ToString().ToUpper(), Name = "UserDataItem", Properties = new Properties(), Items = new List<DataItem>() };
                    item1.Properties.Set("UserID", userEntity.UserID);
                    item1.Properties.Set("UserName", userEntity.UserName);
                    item1.Properties.Set("UserGuid", userEntity.RowKey);
                    item1.Properties.Set<string>("UserTImage", userEntity.UserPhotoThumbnail);
                    return userEntity.UserPhotoThumbnail;
                }
            }
            return null;
        }
        

        /// <summary>
        /// An empty blob name gives the small user_48.png icon. Otherwise the blob is fetched from
        /// UserPublicContainer and shrunk to the 64-pixel "thumbnail" size.
        /// </summary>
        public async Task<ImageSource> GetUserTImageSourceByTImage(string timage)
        {
            return string.IsNullOrEmpty(timage) ? ImageSource.FromFile("user_48.png") :
                        await SCUtility.Instance.GetImageFileAsync(PELTAVIAObjetServiceManager.UserPublicContainer, timage, "thumbnail", false);
        }
        /// <summary>
        /// Produces a lowercase hex digest with no dashes. For example, BitConverter's
        /// "9E-10-7D..." becomes "9e107d...", 32 characters long. GetFileAsync compares this string
        /// with the blob's "contentmd5" metadata.
        /// </summary>
        public string ComputeMD5(string filename)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                using (var stream = File.OpenRead(filename))
                {
                    return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
                }
            }
        }

        /// <summary>
        /// Synchronous variant: the output is "t_" plus the full file name in the cache folder,
        /// e.g. "photo.png" gives "t_photo.png". Once that output exists it is returned without
        /// checking age. A file that cannot be decoded gives null.
        /// </summary>
        private string ResizeAsThumbnail(string file, float longside)
        {
            string newfile = Path.Combine(FileSystem.CacheDirectory, "t_" + Path.GetFileName(file));
            if (!File.Exists(newfile))
            {
                using (var temp = File.OpenRead(file))
                {
                    var image = PlatformImage.FromStream(temp);
                    if (image != null)
                    {
                        Trace.WriteLine($"ResizeAsThumbnail {newfile} = {image.Width} {image.Height}");
                        // Downsize keeps the aspect ratio so that neither side exceeds longside.
                        // The true argument disposes the decoded source image.
                        var newimg = image.Downsize(longside, true);
                        using (var fileStream = File.OpenWrite(newfile))
                        {
                            newimg.Save(fileStream);
                        }
                        return newfile;
                    }
                }
                return null;
            }
            else
            {
                return newfile;
            }
        }

        /// <summary>
        /// When longside is above zero it replaces width and height and keeps the aspect ratio on
        /// the longer side. For example, 1920x1080 with 500 gives 500x281 (281.25 truncated).
        /// Square images use the height branch. Any failure, including undecodable data, is traced
        /// and returns null.
        /// </summary>
        public static byte[] ResizeImage(byte[] imageData, int width, int height, int longside = 0, SKEncodedImageFormat format = SKEncodedImageFormat.Png)
        {
            try
            {
                // SKBitmap.Decode gives null for unreadable data. The first member access on it
                // then throws, and the catch below returns null.
                using (var imageStream = new MemoryStream(imageData))
                using (var originalBitmap = SKBitmap.Decode(imageStream))
                {
                    // Calculate new dimensions maintaining aspect ratio
                    if (longside > 0)
                    {
                        if (originalBitmap.Width > originalBitmap.Height)
                        {
                            width = longside;
                            height = (int)(longside * ((float)originalBitmap.Height / originalBitmap.Width));
                        }
                        else
                        {
                            height = longside;
                            // Portrait example: 1080x1920 with longside 500 gives height 500 and
                            // width (int)(500 * 0.5625) = 281.
                            width = (int)(longside * ((float)originalBitmap.Width / originalBitmap.Height));
                        }
                    }
                    // With longside 0, the given width and height are used as they are, so the
                    // image is stretched to them.
                    using (var resizedBitmap = originalBitmap.Resize(new SKImageInfo(width, height), SKSamplingOptions.Default))
                    using (var image = SKImage.FromBitmap(resizedBitmap))
                    using (MemoryStream data = new MemoryStream())
                    {
                        // The quality value 90 only affects lossy formats such as Jpeg.
                        image.Encode(format, 90).SaveTo(data);
                        return data.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("ResizeImage error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Output is "t_" + sizeoption + "_" + base name + ".jpg" in the cache folder; for example,
        /// "photo.png" with "thumbnail" gives "t_thumbnail_photo.jpg". Sources that differ only by
        /// extension share one output. An existing output is reused unless the source, downloaded
        /// again, is newer.
        /// </summary>
        private async Task<string> ResizeAsThumbnail(string file, float longside, string? sizeoption = null)
        {
            try
            {
                // An empty or null name gets past this check but still ends in null further down,
                // either through the extension test or through one of the catch blocks.
                if (!string.IsNullOrEmpty(file) && !File.Exists(file))
                {
                    return null;
                }
                string newfile = Path.Combine(FileSystem.CacheDirectory, "t_" + sizeoption + "_" + Path.GetFileNameWithoutExtension(file) + ".jpg");
                if (!File.Exists(newfile) || File.GetLastWriteTimeUtc(newfile) < File.GetLastWriteTimeUtc(file))
                {
                    try
                    {
                        var ext = Path.GetExtension(file).ToLower();
                        if (ext != ".png" && ext != ".jpeg" && ext != ".jpg" && ext != ".bmp" && ext != ".gif")
                        {
                            return null;
                        }
                        byte[] imageData = File.ReadAllBytes(file);

                        // Both sides get longside. The registered IImageResizer decides how aspect
                        // is kept; SCUtility.ImageResizer treats the width as the long side.
                        int targetWidth = (int)longside;
                        int targetHeight = (int)longside;
                        // GetService returns null when no resizer is registered. The call on the
                        // next line then throws, and the inner catch returns null.
                        var imageResizer = IPlatformApplication.Current.Services.GetService<IImageResizer>();
                        byte[] resizedImageData = await imageResizer.ResizeImageAsync(imageData, targetWidth, targetHeight);

                        if (resizedImageData != null)
                        {
                            // Overwrites a stale output, so its write time moves past the source's
                            // and the next call reuses it.
                            File.WriteAllBytes(newfile, resizedImageData);
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("ResizeAsThumbnail error: " + ex.Message);
                        return null;
                    }
                    // No file when the resizer gave no data, e.g. for an undecodable image.
                    return File.Exists(newfile) ? newfile : null;
                }
                else
                {
                    return newfile;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("ResizeAsThumbnail outer error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The decision uses the raw name, before any "Link_" prefix is removed. For example,
        /// "CO_banner.png" maps to commondatacontainer, while "Link_CO_banner.png" keeps the given
        /// container. A null name keeps the given container.
        /// </summary>
        private string GetBlobContainerUsingName(string container, string blobname)
        {
            if(blobname?.StartsWith("CO_") == true)
            {
                return commondatacontainer;
            }

            return container;
        }

        /// <summary>
        /// Strips one leading "Link_", e.g. "Link_photo.png" becomes "photo.png" and
        /// "Link_Link_a.png" becomes "Link_a.png". Other names pass through unchanged.
        /// </summary>
        private string GetLinkBlobUsingName(string container, string blobname)
        {
            if (blobname.StartsWith("Link_", StringComparison.Ordinal))
            {
                string? prefix = blobname.StartsWith("Link_") ? "Link_" : null;
                if (prefix != null)
                {
                    return blobname.Substring(prefix.Length);
                }
                return blobname;
            }
            return blobname;
        }

        /// <summary>
        /// Resolves name against basedir and returns the full path only if it lies below that
        /// folder. For example, base "/cache" with "sub/a.png" gives "/cache/sub/a.png", while
        /// "../a.png", a rooted path, or an empty name (which resolves to the folder itself) gives
        /// null.
        /// </summary>
        private static string GetPathInFolder(string basedir, string name)
        {
            string basefull = Path.GetFullPath(basedir);
            string full = Path.GetFullPath(Path.Combine(basefull, name));
            // The trailing separator stops a sibling folder such as "/cache2" from matching the
            // prefix "/cache".
            string prefix = Path.EndsInDirectorySeparator(basefull) ? basefull : basefull + Path.DirectorySeparatorChar;
            return full.StartsWith(prefix, StringComparison.Ordinal) ? full : null;
        }

        /// <summary>
        /// Returns false only when the local file exists, the blob reports a size above zero and
        /// both lengths match. For example, 2048 and 2048 reuse the file, while a size of 0 or any
        /// mismatch forces a download. A same-length change in content is not detected.
        /// </summary>
        private async Task<bool> MustDownloadBlob(string file, string container, string blobname)
        {
            if (File.Exists(file))
            {
                var fileInfo = new FileInfo(file);
                long sourcelen = fileInfo.Length;
                var bloblen = await PELTAVIAObjetServiceManager.Instance.GetBlobFileSizeAsync(blobname, container);
                if (bloblen > 0 && sourcelen == bloblen)
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
            return true;
        }

        /// <summary>
        /// Main image entry point. It turns a blob name into a local, optionally resized file and a
        /// cached ImageSource, and falls back to placeholder images rather than throwing. The
        /// checkblob parameter is not read in this method.
        /// </summary>
        public async Task<ImageSource> GetImageFileAsync(string container, string blobname, string? sizeoption = null, bool checkblob = false)
        {
            string newfile = null;

            try
            {
                if (string.IsNullOrEmpty(blobname))
                {
                    return ImageSource.FromFile("noimage_200.png");
                }
                var ext = Path.GetExtension(blobname).ToLower();
                // .tiff is accepted here but ResizeAsThumbnail rejects it. A .tiff blob is returned
                // as the original only with "org" or no size option; every resizing option turns
                // it into noimage_200.png.
                if (ext != ".png" && ext != ".jpeg" && ext != ".jpg" && ext != ".bmp" && ext != ".tiff" && ext != ".gif")
                {
                    return ImageSource.FromFile("noimage_200.png");
                }

                // Container choice must come before the prefix strip, because it looks at the
                // original name.
                container = GetBlobContainerUsingName(container, blobname);
                blobname = GetLinkBlobUsingName(container, blobname);

                // The final copy and the temp download share the same relative name, one in the
                // cache folder and one in its "temp" subfolder. Both must stay inside those
                // folders, or the placeholder is returned.
                string dnfile = GetPathInFolder(FileSystem.CacheDirectory, blobname);
                string dntempfile = GetPathInFolder(Path.Combine(FileSystem.CacheDirectory, @"temp"), blobname);
                if (dnfile == null || dntempfile == null)
                {
                    return ImageSource.FromFile("noimage_200.png");
                }
                try
                {
                    // The whole check, download and resize sequence runs through
                    // MainTaskQueueHelper.Instance.Enqueue, and its result is returned.
                    return await MainTaskQueueHelper.Instance.Enqueue(async () =>
                    {
                        try
                        {
                            if (!Directory.Exists(Path.Combine(FileSystem.CacheDirectory, @"temp")))
                            {
                                Directory.CreateDirectory(Path.Combine(FileSystem.CacheDirectory, @"temp"));
                            }
                            // A local copy whose size matches the blob is used without
                            // downloading.
                            if (!await MustDownloadBlob(dnfile, container, blobname))
                            {
                                // Long-side limits in pixels: thumbnail 64, coverimagesmall 150,
                                // coverimage 500, fit 1024. "org", null and any other option use
                                // the original file.
                                switch (sizeoption)
                                {
                                    case "thumbnail":
                                        {
                                            newfile = await ResizeAsThumbnail(dnfile, 64, sizeoption);
                                            // After this fallback, newfile is never empty. So
                                            // dnfile always becomes either the resized path or the
                                            // bare placeholder name, and the placeholder name then
                                            // serves as the cache key.
                                            if (string.IsNullOrEmpty(newfile)) { newfile = "noimage_200.png"; }
                                            dnfile = string.IsNullOrEmpty(newfile) ? dnfile : newfile;
                                        }
                                        break;
                                    case "coverimagesmall":
                                        {
                                            newfile = await ResizeAsThumbnail(dnfile, 150, sizeoption);
                                            if (string.IsNullOrEmpty(newfile)) { newfile = "noimage_200.png"; }
                                            dnfile = string.IsNullOrEmpty(newfile) ? dnfile : newfile;
                                        }
                                        break;
                                    case "coverimage":
                                        {
                                            newfile = await ResizeAsThumbnail(dnfile, 500, sizeoption);
                                            if (string.IsNullOrEmpty(newfile)) { newfile = "noimage_200.png"; }
                                            dnfile = string.IsNullOrEmpty(newfile) ? dnfile : newfile;
                                        }
                                        break;
                                    case "fit":
                                        {
                                            newfile = await ResizeAsThumbnail(dnfile, 1024, sizeoption);
                                            if (string.IsNullOrEmpty(newfile)) { newfile = "noimage_200.png"; }
                                            dnfile = string.IsNullOrEmpty(newfile) ? dnfile : newfile;
                                        }
                                        break;
                                    case "org":
                                        break;
                                    default:
                                        break;
                                }
                                // A hit returns the earlier ImageSource for the same path rather
                                // than building a new one.
                                if(_imagecache.ContainsKey(dnfile))
                                {
                                    return _imagecache[dnfile];
                                }
                                var image_source = ImageSource.FromFile(dnfile);
                                _imagecache.Add(dnfile, image_source);
                                return image_source;
                            }
                            // The download goes to the temp path and is moved over the cache file
                            // only on success. A failed download therefore leaves the existing
                            // cached copy as it was.
                            if (await PELTAVIAObjetServiceManager.Instance.DownloadFileFromContainerAsync(dntempfile, blobname, container))
                            {
                                System.IO.File.Move(dntempfile, dnfile, true);
                                switch (sizeoption)
                                {
                                    case "thumbnail":
                                        {
                                            // Same size handling as the branch above, now applied
                                            // to the freshly moved file.
                                            newfile = await ResizeAsThumbnail(dnfile, 64, sizeoption);
                                            if (string.IsNullOrEmpty(newfile)) { newfile = "noimage_200.png"; }
                                            dnfile = string.IsNullOrEmpty(newfile) ? dnfile : newfile;
                                        }
                                        break;
                                    case "coverimagesmall":
                                        {
                                            newfile = await ResizeAsThumbnail(dnfile, 150, sizeoption);
                                            if (string.IsNullOrEmpty(newfile)) { newfile = "noimage_200.png"; }
                                            dnfile = string.IsNullOrEmpty(newfile) ? dnfile : newfile;
                                        }
                                        break;
                                    case "coverimage":
                                        {
                                            newfile = await ResizeAsThumbnail(dnfile, 500, sizeoption);
                                            if (string.IsNullOrEmpty(newfile)) { newfile = "noimage_200.png"; }
                                            dnfile = string.IsNullOrEmpty(newfile) ? dnfile : newfile;
                                        }
                                        break;
                                    case "fit":
                                        {
                                            newfile = await ResizeAsThumbnail(dnfile, 1024, sizeoption);
                                            if (string.IsNullOrEmpty(newfile)) { newfile = "noimage_200.png"; }
                                            dnfile = string.IsNullOrEmpty(newfile) ? dnfile : newfile;
                                        }
                                        break;
                                    case "org":
                                        break;
                                    default:
                                        break;
                                }
                                if (_imagecache.ContainsKey(dnfile))
                                {
                                    return _imagecache[dnfile];
                                }
                                var image_source = ImageSource.FromFile(dnfile);
                                _imagecache.Add(dnfile, image_source);
                                return image_source;

                            }
                        }
                        catch (Exception ex)
                        {
                            // Any error inside the queued work is logged and shown as the
                            // placeholder. A download that returns false also reaches the
                            // placeholder return below.
                            LogHelper.CreateLogWithException("Error", "Utility.ResizeImageAsync", ex);
                            return ImageSource.FromFile("noimage_200.png");
                        }
                        return ImageSource.FromFile("noimage_200.png");
                    });
                }
                catch (Exception)
                {

                }
                // Reached when Enqueue itself throws.
                return ImageSource.FromFile("noimage_200.png");
            }
            catch (Exception ex)
            {
            }
            // Reached only when an exception escapes the checks before queuing, for example an
            // invalid path in GetPathInFolder.
            return null;
        }

        /// <summary>
        /// Only the exact, case-sensitive kind "PELTAVIAObjet" gets mc_128.png. Anything else,
        /// including null, gets noimage.jpg.
        /// </summary>
        public ImageSource GetDefaultImage(string kind)
        {
            ImageSource image_source = null;
            if (kind == "PELTAVIAObjet")
            {
                image_source = ImageSource.FromFile("mc_128.png");
            }
            else
            {
                image_source = ImageSource.FromFile("noimage.jpg");
            }
            return image_source;
        }

        /// <summary>
        /// Returns the local path of the blob in the cache folder, downloading it only when
        /// missing. An existing file is returned as is unless checkblob is set. With checkblob, the
        /// file is downloaded again when its MD5 differs from the "contentmd5" metadata, and null
        /// is returned when no metadata is available. Null also results from a name outside the
        /// cache folder or a failed download.
        /// </summary>
        public async Task<string> GetFileAsync(string container, string blobname, bool checkblob = false)
        {
            // A name that resolves outside the cache folder gives null before any network call.
            string dnfile = GetPathInFolder(FileSystem.CacheDirectory, blobname);
            if (dnfile == null)
            {
                return null;
            }
            // A missing file is downloaded straight to its final path, not through a temp file as
            // in GetImageFileAsync.
            if (!File.Exists(dnfile))
            {
                try
                {
                    if (await PELTAVIAObjetServiceManager.Instance.DownloadFileFromContainerAsync(dnfile, blobname, container))
                    {
                        _checkingblobnames.Remove(blobname);
                        return dnfile;
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("GetImageFileAsync = " + ex.Message);
                }
            }
            else
            {
                // _checkingblobnames marks names whose existing file is being checked. A second caller polls up
                // to 10 times at 200 ms, about 2 s in all, and then proceeds even if the name is
                // still marked.
                if (_checkingblobnames.Contains(blobname))
                {
                    Trace.WriteLine("Has to download blobname = " + blobname + " dnfile =" + dnfile);
                    int i = 0;
                    for (i = 0; i < 10; i++)
                    {
                        await Task.Delay(200);
                        if (!_checkingblobnames.Contains(blobname))
                        {
                            break;
                        }
                    }
                }
                // Added even when the wait above timed out, so two callers can then hold the name
                // at once.
                _checkingblobnames.Add(blobname);
                try
                {
                    if (checkblob)
                    {
                        var dict = await PELTAVIAObjetServiceManager.Instance.GetBlobMetadata(blobname, container);
                        if (dict != null)
                        {
                            string localMD5 = ComputeMD5(dnfile);
                            // The file is downloaded again only when the metadata has "contentmd5"
                            // and it differs from the local digest. Missing metadata keys or equal
                            // digests keep the local file.
                            if (dict.ContainsKey("contentmd5") && !String.Equals(dict["contentmd5"], localMD5))
                            {
                                // The result of this download is not checked, and dnfile is
                                // returned in either case.
                                await PELTAVIAObjetServiceManager.Instance.DownloadFileFromContainerAsync(dnfile, blobname, container);
                                _checkingblobnames.Remove(blobname);
                                return dnfile;
                            }
                            else
                            {
                                _checkingblobnames.Remove(blobname);
                                return dnfile;
                            }
                        }
                        else
                        {
                            _checkingblobnames.Remove(blobname);
                        }
                        return null;
                    }
                    else
                    {
                        _checkingblobnames.Remove(blobname);
                        return dnfile;
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("GetFileAsync = " + ex.Message);
                }
            }
            // Reached after a failed first download or an exception during the check. Both give
            // null.
            _checkingblobnames.Remove(blobname);
            return null;
        }

        /// <summary>
        /// Fetches a blob into the cache folder only when no local copy exists; an existing file is
        /// never checked for freshness. An empty name or a path outside the cache folder does
        /// nothing. Download errors are traced, and the caller learns nothing about the outcome.
        /// </summary>
        public async Task DownloadImageFileAsync(string container, string blobname)
        {
            if (string.IsNullOrEmpty(blobname))
            {
                return;
            }
            // Creates a "cachedata" folder under LocalApplicationData, while the downloaded file
            // itself goes to FileSystem.CacheDirectory.
            string dnpath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"cachedata");
            string dnfile = GetPathInFolder(FileSystem.CacheDirectory, blobname);
            if (dnfile == null)
            {
                return;
            }
            if (!Directory.Exists(dnpath))
            {
                Directory.CreateDirectory(dnpath);
            }
            if (!System.IO.File.Exists(dnfile))
            {
                try
                {
                    await PELTAVIAObjetServiceManager.Instance.DownloadFileFromContainerAsync(dnfile, blobname, container);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("GetImageFileAsync = " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Same flow as GetFileAsync. A caller that finds the name already marked polls up to 50
        /// times at 100 ms, about 5 seconds, instead of about 2.
        /// </summary>
        public async Task<string> GetFileFromAzureAsync(string container, string blobname, bool checkblob = false)
        {
            string dnpath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"cachedata");
            string dnfile = GetPathInFolder(FileSystem.CacheDirectory, blobname);
            if (dnfile == null)
            {
                return null;
            }
            if (!Directory.Exists(dnpath))
            {
                Directory.CreateDirectory(dnpath);
            }
            if (!System.IO.File.Exists(dnfile))
            {
                try
                {
                    if (await PELTAVIAObjetServiceManager.Instance.DownloadFileFromContainerAsync(dnfile, blobname, container))
                    {
                        _checkingblobnames.Remove(blobname);
                        return dnfile;
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("GetImageFileAsync = " + ex.Message);
                }
            }
            else
            {
                if (_checkingblobnames.Contains(blobname))
                {
                    Trace.WriteLine("Has to download blobname = " + blobname + " dnfile =" + dnfile);
                    int i = 0;
                    for (i = 0; i < 50; i++)
                    {
                        await Task.Delay(100);
                        if (!_checkingblobnames.Contains(blobname))
                        {
                            break;
                        }
                    }
                }
                _checkingblobnames.Add(blobname);
                try
                {
                    if (checkblob)
                    {
                        var dict = await PELTAVIAObjetServiceManager.Instance.GetBlobMetadata(blobname, container);
                        if (dict != null)
                        {
                            string localMD5 = ComputeMD5(dnfile);
                            // As in GetFileAsync, the file is downloaded again only when a
                            // "contentmd5" value exists and differs. Null metadata leads to the
                            // null return below.
                            if (dict.ContainsKey("contentmd5") && !String.Equals(dict["contentmd5"], localMD5))
                            {
                                await PELTAVIAObjetServiceManager.Instance.DownloadFileFromContainerAsync(dnfile, blobname, container);
                                _checkingblobnames.Remove(blobname);
                                return dnfile;
                            }
                            else
                            {
                                _checkingblobnames.Remove(blobname);
                                return dnfile;
                            }
                        }
                        else
                        {
                            _checkingblobnames.Remove(blobname);
                        }
                        return null;
                    }
                    else
                    {
                        _checkingblobnames.Remove(blobname);
                        return dnfile;
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("GetImageFileAsync = " + ex.Message);
                }
            }
            _checkingblobnames.Remove(blobname);
            return null;
        }

        /// <summary>
        /// Stretches to exactly width x height with no aspect handling and always encodes Png.
        /// Unlike SCUtility.ResizeImage, it lets exceptions propagate. As the IImageResizer of the
        /// targets without their own, it scales the longer side to width and keeps the aspect.
        /// </summary>
        public class ImageResizer : IImageResizer
        {
            /// <summary>
            /// Passes width as the long side, so the aspect ratio is kept. For example, a 1920x1080
            /// image asked for 64 comes out 64x36 (1080/1920 = 0.5625). SCUtility.ResizeImage
            /// returns null on any failure, and Task.FromResult wraps that null; the work runs on
            /// the calling thread.
            /// </summary>
            public Task<byte[]> ResizeImageAsync(byte[] imageData, float width, float height) =>
                Task.FromResult(SCUtility.ResizeImage(imageData, (int)width, (int)height, (int)width));

            /// <summary>
            /// Uses Mitchell cubic resampling, where SCUtility.ResizeImage uses
            /// SKSamplingOptions.Default.
            /// </summary>
            public static byte[] ResizeImage(byte[] imageData, int width, int height)
            {
                using (var imageStream = new MemoryStream(imageData))
                using (var originalBitmap = SKBitmap.Decode(imageStream))
                using (var resizedBitmap = originalBitmap.Resize(new SKImageInfo(width, height), new SKSamplingOptions(SKCubicResampler.Mitchell)))
                using (var image = SKImage.FromBitmap(resizedBitmap))
                using (MemoryStream data = new MemoryStream())
                {
                    image.Encode(SKEncodedImageFormat.Png, 90).SaveTo(data);
                    return data.ToArray();
                }
            }
        }
    }
}
