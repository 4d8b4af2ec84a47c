/*
 * Manages books stored as DataItem trees. It reads the author and editing mode from properties and
 * deletes the media blobs a tree refers to. It saves a tree as one table row per section and
 * rebuilds the tree from those rows, copies a whole book with fresh Guids and blob copies, and
 * creates new books from templates. Saving writes the title row at Index 0, then the ViewSection
 * children (or the direct children), and recurses into collection rows keyed by the parent's
 * RowKey; loading and removing follow the same keys back down. Creating a book uploads the JSON
 * document first, then the book entity, then the rows.
 */
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;
using DravaRen.Data;
using System.Diagnostics;
using Azure.Storage.Blobs.Models;
using System.Threading.Tasks;
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using Microsoft.Maui.Storage;
using VelleRio.CloudService.Azure;

namespace DravaRen.Helpers
{
    /// <summary>
    /// All instance methods are reached through Instance. The static helpers read properties from a
    /// DataItem and need no object.
    /// </summary>
    public class SelviMexHelper
    {
        /// <summary>
        /// Blob container holding the stock cover images. A new book copies one of these when the
        /// caller supplies no cover of its own.
        /// </summary>
        private const string platformdata = "platformdata";

        /// <summary>
        /// Stock covers named "CO_..." lie in the common data container, where SCUtility reads
        /// them; every other blob of a book lies in the book data container.
        /// </summary>
        private static string GetSourceContainer(string blob) => blob?.StartsWith("CO_") == true ? "commondatacontainer" : PELTAVIAObjetServiceManager.SelviMexDataContainer;

        /// <summary>
        /// The private constructor leaves Instance as the only way to get an object, so every
        /// caller shares the copy progress counters declared further down.
        /// </summary>
        private SelviMexHelper() { }
        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safety mode runs the factory once, even when the
        /// first calls to Instance race on several threads.
        /// </summary>
        private static readonly Lazy<SelviMexHelper> instanceHolder = new Lazy<SelviMexHelper>(() => new SelviMexHelper());
        public static SelviMexHelper Instance
        {
            get { return instanceHolder.Value; }
        }

        /// <summary>
        /// Returns null when the key is absent or holds a non-string, because of the as cast. The
        /// create and copy methods here set this key on the root TitleSection.
        /// </summary>
        public static string GetSelviMexAuthorGuid(DataItem data)
        {
            return data.Properties.Get("CopyrightData.OwnerUserGuid") as string;
        }

        public static async Task<PELTAVIAPlatformUserSignInItemEntity> GetSelviMexAuthorEntityAsync(DataItem data)
        {
            string ownerguid = data.Properties.Get("CopyrightData.OwnerUserGuid") as string;
            // An empty or missing owner returns null at once, with no service lookup.
            if (string.IsNullOrEmpty(ownerguid)) return null;
            // The owner Guid is passed as stored. Whatever the service returns, null included, is
            // handed back unchanged.
            return await PELTAVIAObjetServiceManager.Instance.GetPELTAVIAPlatformUserSignInItemEntityAsync(ownerguid);
        }

        /// <summary>
        /// Turns the stored mode string into the enum. A null, missing or unknown value gives
        /// Story. Any exception from the property read is swallowed, so the caller always gets a
        /// mode and Story is the fallback.
        /// </summary>
        public static SelviMexEditingMode GetSelviMexEditingMode(DataItem data)
        {
            SelviMexEditingMode mode = SelviMexEditingMode.Story;
            try
            {
                string edmode = data.Properties.Get("Document.EditingMode") as string;

                // Document formats collapse onto the base modes: MDXDoc reads as Story, and both
                // timeline document kinds read as TimeLine. The stored value Social maps to
                // SocialStory, while the other plain names match their enum member.
                switch (edmode)
                {
                    case "Story":
                        mode = SelviMexEditingMode.Story;
                        break;
                    case "TimeLine":
                        mode = SelviMexEditingMode.TimeLine;
                        break;
                    case "ShortStory":
                        mode = SelviMexEditingMode.ShortStory;
                        break;
                    case "Social":
                        mode = SelviMexEditingMode.SocialStory;
                        break;
                    case "MDXDoc":
                        mode = SelviMexEditingMode.Story;
                        break;
                    case "MDXTimelineDoc":
                        mode = SelviMexEditingMode.TimeLine;
                        break;
                    case "CommMDXTimelineDoc":
                        mode = SelviMexEditingMode.TimeLine;
                        break;
                    default:
                        mode = SelviMexEditingMode.Story;
                        break;
                }
            }
            catch (Exception ex) { }
            return mode;
        }

        /// <summary>
        /// Walks the direct children of a section and deletes each one's media blobs. It works
        /// together with RemoveSelviMexBlobDataAsync: that method calls back here for
        /// InnerDocSection and CollectionSection, so nested sections of any depth are reached.
        /// </summary>
        public async Task RemoveSelviMexBlobDataNextAsync(DataItem data)
        {
            // After the per-kind switch, each child is also passed to
            // RemoveSelviMexBlobDataAsync, which dispatches on the same section name again.
            foreach (DataItem item in data.Items)
            {
                // Dispatch is on each child's Name. Children whose names no case lists get nothing
                // removed in this switch.
                string sec = item.Name;
                switch (sec)
                {
                    // A title found among the children loses only its cover here. Its own children
                    // are not walked from this case.
                    case "TitleSection":
                        {
                            string coverimage = item.Properties.Get("Title.CoverImage") as string;
                            if (string.IsNullOrEmpty(coverimage) == false)
                            {
                                await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(coverimage, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                            }
                        }
                        break;
                    // Which properties hold blob names depends on Block.BlockKind. A kind not
                    // listed, such as a Text block, matches no case and has no blob removed.
                    case "BlockSection":
                        {
                            string blockkind = item.Properties.Get("Block.BlockKind") as string;
                            switch (blockkind)
                            {
                                // For an Image block the cover is removed before the source. Each
                                // is skipped when empty, so one missing name does not stop the
                                // other.
                                case "Image":
                                    {
                                        string timage = item.Properties.Get("Block.CoverImage") as string;
                                        string source = item.Properties.Get("Block.Source") as string;
                                        if (string.IsNullOrEmpty(timage) == false)
                                        {
                                            await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(timage, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                        }
                                        if (string.IsNullOrEmpty(source) == false)
                                        {
                                            await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(source, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                        }
                                    }
                                    break;
                                // An image list has its own cover and source, plus one
                                // Block.Source and Block.CoverImage per child image. Only one
                                // level of children is visited.
                                case "ImageList":
                                    {
                                        string timage = item.Properties.Get("Block.CoverImage") as string;
                                        string source = item.Properties.Get("Block.Source") as string;
                                        if (string.IsNullOrEmpty(timage) == false)
                                        {
                                            await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(timage, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                        }
                                        if (string.IsNullOrEmpty(source) == false)
                                        {
                                            await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(source, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                        }
                                        foreach (DataItem im in item.Items)
                                        {
                                            string source2 = im.Properties.Get("Block.Source") as string;
                                            string timage2 = im.Properties.Get("Block.CoverImage") as string;
                                            if (string.IsNullOrEmpty(source2) == false)
                                            {
                                                await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(source2, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                            }
                                            if (string.IsNullOrEmpty(timage2) == false)
                                            {
                                                await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(timage2, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                            }
                                        }
                                    }
                                    break;
                                // A file container is handled like an image list, except for the
                                // key its children store their file under.
                                case "FileContainer":
                                    {
                                        string timage = item.Properties.Get("Block.CoverImage") as string;
                                        string source = item.Properties.Get("Block.Source") as string;
                                        if (string.IsNullOrEmpty(timage) == false)
                                        {
                                            await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(timage, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                        }
                                        if (string.IsNullOrEmpty(source) == false)
                                        {
                                            await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(source, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                        }
                                        foreach (DataItem im in item.Items)
                                        {
                                            // Children of a file container keep their file under
                                            // File.FileSource, not Block.Source, so this key must
                                            // stay different from the ImageList branch.
                                            string source2 = im.Properties.Get("File.FileSource") as string;
                                            string timage2 = im.Properties.Get("Block.CoverImage") as string;
                                            if (string.IsNullOrEmpty(source2) == false)
                                            {
                                                await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(source2, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                            }
                                            if (string.IsNullOrEmpty(timage2) == false)
                                            {
                                                await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(timage2, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                            }
                                        }
                                    }
                                    break;
                                // Case labels must equal the stored Block.BlockKind strings
                                // character for character. This label has to keep its exact
                                // spelling for existing blocks to match.
                                case "PresenationData":
                                    {
                                        string timage = item.Properties.Get("Block.CoverImage") as string;
                                        string source = item.Properties.Get("Block.Source") as string;
                                        if (string.IsNullOrEmpty(timage) == false)
                                        {
                                            await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(timage, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                        }
                                        if (string.IsNullOrEmpty(source) == false)
                                        {
                                            await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(source, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                        }
                                        // Presentation children use Block.Source as image list
                                        // children do. For each child the source is removed before
                                        // the cover.
                                        foreach (DataItem im in item.Items)
                                        {
                                            string source2 = im.Properties.Get("Block.Source") as string;
                                            string timage2 = im.Properties.Get("Block.CoverImage") as string;
                                            if (string.IsNullOrEmpty(source2) == false)
                                            {
                                                await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(source2, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                            }
                                            if (string.IsNullOrEmpty(timage2) == false)
                                            {
                                                await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(timage2, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                            }
                                        }
                                    }
                                    break;
                                // A video holds a third blob name under Block.OriginalSource,
                                // removed after the cover and the source.
                                case "Video":
                                    {
                                        string timage = item.Properties.Get("Block.CoverImage") as string;
                                        string source = item.Properties.Get("Block.Source") as string;
                                        if (string.IsNullOrEmpty(timage) == false)
                                        {
                                            await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(timage, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                        }
                                        if (string.IsNullOrEmpty(source) == false)
                                        {
                                            await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(source, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                        }
                                        string orgsource = item.Properties.Get("Block.OriginalSource") as string;
                                        if (string.IsNullOrEmpty(orgsource) == false)
                                        {
                                            await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(orgsource, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                        }
                                    }
                                    break;
                                // For this kind and the link, map and web page kinds that follow,
                                // only Block.CoverImage is treated as a blob. Their other
                                // properties are left alone.
                                case "YouttubeVideo":
                                    {
                                        string timage = item.Properties.Get("Block.CoverImage") as string;
                                        if (string.IsNullOrEmpty(timage) == false)
                                        {
                                            await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(timage, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                        }
                                    }
                                    break;
                                case "Webpage":
                                    {
                                        string timage = item.Properties.Get("Block.CoverImage") as string;
                                        if (string.IsNullOrEmpty(timage) == false)
                                        {
                                            await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(timage, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                        }
                                    }
                                    break;
                                // PDF blocks hold a cover and a source, with no child entries to
                                // visit.
                                case "PDFDocument":
                                    {
                                        string timage = item.Properties.Get("Block.CoverImage") as string;
                                        string source = item.Properties.Get("Block.Source") as string;
                                        if (string.IsNullOrEmpty(timage) == false)
                                        {
                                            await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(timage, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                        }
                                        if (string.IsNullOrEmpty(source) == false)
                                        {
                                            await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(source, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                        }
                                    }
                                    break;
                                case "MapContainer":
                                    {
                                        string timage = item.Properties.Get("Block.CoverImage") as string;
                                        if (string.IsNullOrEmpty(timage) == false)
                                        {
                                            await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(timage, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                        }
                                    }
                                    break;
                                case "SelviMexLink":
                                    {
                                        string timage = item.Properties.Get("Block.CoverImage") as string;
                                        if (string.IsNullOrEmpty(timage) == false)
                                        {
                                            await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(timage, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                        }
                                    }
                                    break;
                                case "MDXLinkDoc":
                                    {
                                        string timage = item.Properties.Get("Block.CoverImage") as string;
                                        if (string.IsNullOrEmpty(timage) == false)
                                        {
                                            await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(timage, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                        }
                                    }
                                    break;
                            }
                        }
                        break;
                    // The cover key for an inner document is InnerDocument.CoverImage. The call
                    // below hands the section to RemoveSelviMexBlobDataAsync, which walks its
                    // children through this method again.
                    case "InnerDocSection":
                        {
                            string coverimage = item.Properties.Get("InnerDocument.CoverImage") as string;
                            if (string.IsNullOrEmpty(coverimage) == false)
                            {
                                await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(coverimage, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                            }
                            await RemoveSelviMexBlobDataAsync(item);
                        }
                        break;
                    // Collections follow the inner document path. Only the cover key differs.
                    case "CollectionSection":
                        {
                            string coverimage = item.Properties.Get("Collection.CoverImage") as string;
                            if (string.IsNullOrEmpty(coverimage) == false)
                            {
                                await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(coverimage, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                            }
                            await RemoveSelviMexBlobDataAsync(item);
                        }
                        break;
                    // A function section keeps its blobs on its children, each under
                    // FunctionItem.TextToSpeechMediaSource. The section itself has no blob removed
                    // here.
                    case "FunctionSection":
                        {
                            foreach (DataItem im in item.Items)
                            {
                                string blobfile = im.Properties.Get("FunctionItem.TextToSpeechMediaSource") as string;
                                if (string.IsNullOrEmpty(blobfile) == false)
                                {
                                    await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(blobfile, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                }
                            }
                        }
                        break;
                }
                // A child whose Name neither switch lists, such as ViewSection, has nothing
                // removed by this call, and its own children are not visited.
                await RemoveSelviMexBlobDataAsync(item);
            }
        }

        /// <summary>
        /// Deletes the media blobs of one section by its Name. Collections and inner documents then
        /// recurse into their children through RemoveSelviMexBlobDataNextAsync. Empty or
        /// missing blob names are skipped, never sent to the service.
        /// </summary>
        public async Task RemoveSelviMexBlobDataAsync(DataItem data)
        {
            // The item passed must be the section itself, since dispatch reads its Name. A null
            // Name matches no case and nothing happens. Every removal targets
            // SelviMexDataContainer.
            string sec = data.Name;
            switch (sec)
            {
                // A title loses only its cover; its children are not walked from here. Removing a
                // whole stored book therefore relies on RemoveFromDBAsync calling this method once
                // per row.
                case "TitleSection":
                    {
                        string coverimage = data.Properties.Get("Title.CoverImage") as string;
                        if (string.IsNullOrEmpty(coverimage) == false)
                        {
                            await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(coverimage, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                        }
                    }
                    break;
                // The block kinds below repeat those in RemoveSelviMexBlobDataNextAsync, key for
                // key. A kind added or changed in one list needs the same change in the other.
                case "BlockSection":
                    {
                        string blockkind = data.Properties.Get("Block.BlockKind") as string;
                        switch (blockkind)
                        {
                            // Example: an Image block with Block.CoverImage "a.jpg" and an empty
                            // Block.Source sends only "a.jpg" to RemoveFileAtContainer.
                            case "Image":
                                {
                                    string timage = data.Properties.Get("Block.CoverImage") as string;
                                    string source = data.Properties.Get("Block.Source") as string;
                                    if (string.IsNullOrEmpty(timage) == false)
                                    {
                                        await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(timage, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                    }
                                    if (string.IsNullOrEmpty(source) == false)
                                    {
                                        await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(source, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                    }
                                }
                                break;
                            // An image list block removes its own two blobs first, then those of
                            // each child image.
                            case "ImageList":
                                {
                                    string timage = data.Properties.Get("Block.CoverImage") as string;
                                    string source = data.Properties.Get("Block.Source") as string;
                                    if (string.IsNullOrEmpty(timage) == false)
                                    {
                                        await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(timage, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                    }
                                    if (string.IsNullOrEmpty(source) == false)
                                    {
                                        await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(source, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                    }
                                    // Children are read from the block's own Items. Block rows are
                                    // saved with their full JSON, so these children are present
                                    // when a stored block is removed through RemoveFromDBAsync.
                                    foreach (DataItem im in data.Items)
                                    {
                                        string source2 = im.Properties.Get("Block.Source") as string;
                                        string timage2 = im.Properties.Get("Block.CoverImage") as string;
                                        if (string.IsNullOrEmpty(source2) == false)
                                        {
                                            await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(source2, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                        }
                                        if (string.IsNullOrEmpty(timage2) == false)
                                        {
                                            await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(timage2, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                        }
                                    }
                                }
                                break;
                            // A file container removes its own cover and source, then each child's
                            // file and cover.
                            case "FileContainer":
                                {
                                    string timage = data.Properties.Get("Block.CoverImage") as string;
                                    string source = data.Properties.Get("Block.Source") as string;
                                    if (string.IsNullOrEmpty(timage) == false)
                                    {
                                        await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(timage, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                    }
                                    if (string.IsNullOrEmpty(source) == false)
                                    {
                                        await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(source, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                    }
                                    // Example: a container with cover "c.jpg", no source, and two
                                    // children holding "a.pdf" and "b.docx" under File.FileSource
                                    // makes three removals, in the order c.jpg, a.pdf, b.docx.
                                    foreach (DataItem im in data.Items)
                                    {
                                        string source2 = im.Properties.Get("File.FileSource") as string;
                                        string timage2 = im.Properties.Get("Block.CoverImage") as string;
                                        if (string.IsNullOrEmpty(source2) == false)
                                        {
                                            await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(source2, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                        }
                                        if (string.IsNullOrEmpty(timage2) == false)
                                        {
                                            await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(timage2, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                        }
                                    }
                                }
                                break;
                            // The kind string is matched exactly as stored; see the matching label
                            // in RemoveSelviMexBlobDataNextAsync.
                            case "PresenationData":
                                {
                                    string timage = data.Properties.Get("Block.CoverImage") as string;
                                    string source = data.Properties.Get("Block.Source") as string;
                                    if (string.IsNullOrEmpty(timage) == false)
                                    {
                                        await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(timage, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                    }
                                    if (string.IsNullOrEmpty(source) == false)
                                    {
                                        await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(source, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                    }
                                    // Each presentation child removes its source before its cover,
                                    // the reverse of the block's own order. The order has no
                                    // effect on which names get removed.
                                    foreach (DataItem im in data.Items)
                                    {
                                        string source2 = im.Properties.Get("Block.Source") as string;
                                        string timage2 = im.Properties.Get("Block.CoverImage") as string;
                                        if (string.IsNullOrEmpty(source2) == false)
                                        {
                                            await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(source2, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                        }
                                        if (string.IsNullOrEmpty(timage2) == false)
                                        {
                                            await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(timage2, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                        }
                                    }
                                }
                                break;
                            // A video removes its cover, its source and Block.OriginalSource, in
                            // that order. Each one is skipped when empty.
                            case "Video":
                                {
                                    string timage = data.Properties.Get("Block.CoverImage") as string;
                                    string source = data.Properties.Get("Block.Source") as string;
                                    if (string.IsNullOrEmpty(timage) == false)
                                    {
                                        await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(timage, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                    }
                                    if (string.IsNullOrEmpty(source) == false)
                                    {
                                        await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(source, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                    }
                                    string orgsource = data.Properties.Get("Block.OriginalSource") as string;
                                    if (string.IsNullOrEmpty(orgsource) == false)
                                    {
                                        await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(orgsource, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                    }
                                }
                                break;
                            // This kind and the web page, map and link kinds below remove only a
                            // cover image.
                            case "YouttubeVideo":
                                {
                                    string timage = data.Properties.Get("Block.CoverImage") as string;
                                    if (string.IsNullOrEmpty(timage) == false)
                                    {
                                        await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(timage, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                    }
                                }
                                break;
                            case "Webpage":
                                {
                                    string timage = data.Properties.Get("Block.CoverImage") as string;
                                    if (string.IsNullOrEmpty(timage) == false)
                                    {
                                        await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(timage, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                    }
                                }
                                break;
                            // A PDF block removes its cover and its source. It has no child
                            // entries.
                            case "PDFDocument":
                                {
                                    string timage = data.Properties.Get("Block.CoverImage") as string;
                                    string source = data.Properties.Get("Block.Source") as string;
                                    if (string.IsNullOrEmpty(timage) == false)
                                    {
                                        await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(timage, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                    }
                                    if (string.IsNullOrEmpty(source) == false)
                                    {
                                        await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(source, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                    }
                                }
                                break;
                            case "MapContainer":
                                {
                                    string timage = data.Properties.Get("Block.CoverImage") as string;
                                    if (string.IsNullOrEmpty(timage) == false)
                                    {
                                        await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(timage, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                    }
                                }
                                break;
                            case "SelviMexLink":
                                {
                                    string timage = data.Properties.Get("Block.CoverImage") as string;
                                    if (string.IsNullOrEmpty(timage) == false)
                                    {
                                        await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(timage, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                    }
                                }
                                break;
                            case "MDXLinkDoc":
                                {
                                    string timage = data.Properties.Get("Block.CoverImage") as string;
                                    if (string.IsNullOrEmpty(timage) == false)
                                    {
                                        await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(timage, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                                    }
                                }
                                break;
                        }
                    }
                    break;
                // The cover is removed first; then RemoveSelviMexBlobDataNextAsync walks every
                // child and calls back here for nested sections. A collection row loaded from the
                // table has no children, because SimpleDeepCopy cleared them at save time, so from
                // RemoveFromDBAsync only the cover goes here.
                case "InnerDocSection":
                    {
                        string coverimage = data.Properties.Get("InnerDocument.CoverImage") as string;
                        if (string.IsNullOrEmpty(coverimage) == false)
                        {
                            await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(coverimage, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                        }
                        await RemoveSelviMexBlobDataNextAsync(data);
                    }
                    break;
                // Same as inner documents, but the cover is read from Collection.CoverImage.
                case "CollectionSection":
                    {
                        string coverimage = data.Properties.Get("Collection.CoverImage") as string;
                        if (string.IsNullOrEmpty(coverimage) == false)
                        {
                            await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(coverimage, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                        }
                        await RemoveSelviMexBlobDataNextAsync(data);
                    }
                    break;
                // Function items are read from the section's own children. A child without
                // FunctionItem.TextToSpeechMediaSource is skipped.
                case "FunctionSection":
                    {
                        foreach (DataItem im in data.Items)
                        {
                            string blobfile = im.Properties.Get("FunctionItem.TextToSpeechMediaSource") as string;
                            if (string.IsNullOrEmpty(blobfile) == false)
                            {
                                await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(blobfile, PELTAVIAObjetServiceManager.SelviMexDataContainer);
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// The parameters run container then blob, but the service method takes blob then
        /// container, so the order is swapped on the way through.
        /// </summary>
        public async Task<bool> RemoveFileOnContainerAsync(string container, string blob)
        {
            // A null or empty blob name returns false with no service call.
            if (string.IsNullOrEmpty(blob)) return false;
            return await PELTAVIAObjetServiceManager.Instance.RemoveFileAtContainer(blob, container);
        }

        /// <summary>
        /// Copies a blob to a new name inside one container. The source's properties are fetched
        /// first as an existence check.
        /// </summary>
        public async Task<bool> CopyBlobAsync(string container, string src, string target)
        {

            try
            {
                BlobProperties properties = await PELTAVIAObjetServiceManager.Instance.GetBlobProperties(src, container);
                // A missing source gives false before any copy is tried.
                if (properties == null) return false;
                // A false copy result, null properties and any exception all come back as false,
                // so callers have one failure value to test.
                if (!await PELTAVIAObjetServiceManager.Instance.CopyBlobAsync(container, src, target)) return false;
            }
            catch (Exception ex) { return false; }
            return true;
        }

        /// <summary>
        /// Same checks as the single-container overload. The source is looked up in srccontainer,
        /// and target is used unchanged as the name in destcontainer.
        /// </summary>
        public async Task<bool> CopyBlobAsync(string srccontainer, string destcontainer, string src, string target)
        {
            try
            {
                BlobProperties properties = await PELTAVIAObjetServiceManager.Instance.GetBlobProperties(src, srccontainer);
                if (properties == null) return false;
                if (!await PELTAVIAObjetServiceManager.Instance.CopyBlobAsync(srccontainer, destcontainer, src, target)) return false;
            }
            catch (Exception ex) { return false; }
            return true;
        }

        /// <summary>
        /// Round-trips the item through JSON to get a separate object, then empties Items so only
        /// the node's own properties remain. Title and collection rows are saved this way, because
        /// their children are stored as rows of their own.
        /// </summary>
        public static DataItem SimpleDeepCopy(DataItem dataorg)
        {
            string src = JsonDataController.GetJSONStringFromData(dataorg);
            DataItem newdata = JsonDataController.LoadDataFromJSON<DataItem>(src);
            // Clear needs LoadDataFromJSON to have returned an object. A null result throws here.
            newdata.Items.Clear();
            return newdata;
        }

        /// <summary>
        /// Returns the children of a ViewSection child when one exists, otherwise the direct
        /// children, copied into a new list so that changing the result leaves the tree unchanged.
        /// Example: a title with children [ViewSection{A,B}, C] yields [A, B], and C is left out.
        /// </summary>
        public static List<DataItem> GetSelviMexItemListV2(DataItem data)
        {
            List<DataItem> datalist = new List<DataItem>();
            // Both the test and the read look up the ViewSection by name, so the first child with
            // that name is the one used.
            var list = data.GetDataItemByName("ViewSection")!=null ? data.GetDataItemByName("ViewSection").Items : data.Items;

            foreach (DataItem item in list)
            {
                datalist.Add(item);
            }
            return datalist;
        }

        /// <summary>
        /// Makes the same choice as GetSelviMexItemListV2 but returns the live Items list. Adding
        /// or removing through the result changes the tree itself.
        /// </summary>
        public static List<DataItem> GetSelviMexNextItems(DataItem data)
        {
            if (data.GetDataItemByName("ViewSection") == null)
            {
                return data.Items;
            }
            return data.GetDataItemByName("ViewSection").Items;
        }

        /// <summary>
        /// Saves the section children of a collection or inner document as rows keyed under
        /// entityparent.RowKey, and recurses for nested collections. userguid is handed down so
        /// that every row at every depth carries the root owner as Author.
        /// </summary>
        public async Task SaveOnDBNext(SelviMexDataItemEntity entityparent, DataItem dataparent, string userguid)
        {
            // Indexes restart at 1 under each parent. The counter advances for every listed item,
            // including names that are not saved, so stored indexes can have gaps: children
            // [Block, Function, Collection] are saved at 1 and 3.
            int index = 1;// index == 0 TitleSection;
            var list = GetSelviMexItemListV2(dataparent);
            foreach (DataItem data in list)
            {
                string sec = data.Name;
                // The mode is read from each child, not from the book root. A child without
                // Document.EditingMode is saved with DataMode Story.
                string bookmode = data.Properties.Get("Document.EditingMode") as string;
                SelviMexDataItemEntity bookitementity;
                switch (sec)
                {
                    case "BlockSection":
                        {
                            string blockkind = data.Properties.Get("Block.BlockKind") as string;
                            // A block row stores the block's full JSON, children included (image
                            // list entries, files), so blocks need no recursion on save or load.
                            bookitementity = new SelviMexDataItemEntity(data.Guid, entityparent.RowKey)
                            {
                                Section = data.Name,
                                Kind = blockkind,
                                Data = JsonDataController.GetJSONStringFromData(data),
                                DataMode = "Story",
                                Author = userguid,
                                Index = index,
                            };

                            // All three timeline-like modes store the single value Timeline.
                            // Story, MDXDoc and unknown modes keep the default Story.
                            switch (bookmode)
                            {
                                case "Social":
                                    bookitementity.DataMode = "Social";
                                    break;
                                case "ShortStory":
                                    bookitementity.DataMode = "ShortStory";
                                    break;
                                case "TimeLine":
                                    bookitementity.DataMode = "Timeline";
                                    break;
                                case "MDXTimelineDoc":
                                    bookitementity.DataMode = "Timeline";
                                    break;
                                case "CommMDXTimelineDoc":
                                    bookitementity.DataMode = "Timeline";
                                    break;
                                default:
                                    break;
                            }

                            // A failed save is only traced. The loop carries on, so later siblings
                            // are still written.
                            if (await PELTAVIAObjetServiceManager.Instance.SaveSelviMexDataItemEntityAsync(bookitementity) == false)
                            { Trace.WriteLine("SaveSelviMexDataItemEntityAsync faile"); }
                        }
                        break;

                    // Inner documents share this branch. The row's Section is always
                    // CollectionSection, while the JSON keeps the original Name, so the table
                    // treats both kinds alike but the rebuilt item keeps its own kind.
                    case "CollectionSection":
                    case "InnerDocSection":
                        {

                            // Children are stripped from the stored JSON, because each child
                            // becomes a row of its own under this entity's RowKey.
                            SelviMexDataItemEntity entity = new SelviMexDataItemEntity(data.Guid, entityparent.RowKey)
                            {
                                Section = "CollectionSection",
                                Data = JsonDataController.GetJSONStringFromData(SimpleDeepCopy(data)),
                                DataMode = "Story",
                                Author = userguid,
                                Index = index,
                            };
                            switch (bookmode)
                            {
                                case "ShortStory":
                                    entity.DataMode = "ShortStory";
                                    break;
                                case "Social":
                                    entity.DataMode = "Social";
                                    break;
                                case "TimeLine":
                                    entity.DataMode = "Timeline";
                                    break;
                                case "MDXTimelineDoc":
                                    entity.DataMode = "Timeline";
                                    break;
                                case "CommMDXTimelineDoc":
                                    entity.DataMode = "Timeline";
                                    break;
                                default:
                                    break;
                            }
                            // A failed save of the collection row is traced, and its children are
                            // still written below.
                            if (await PELTAVIAObjetServiceManager.Instance.SaveSelviMexDataItemEntityAsync(entity) == false)
                            { Trace.WriteLine("SaveSelviMexDataItemEntityAsync faile"); }
                            // The recursion runs after this row's save call, with the new entity
                            // as parent, so the child rows point at this row's RowKey whether the
                            // save succeeded or not.
                            await SaveOnDBNext(entity, data, userguid);
                        }
                        break;
                }
                // The index advances whatever the section name was, including names the switch
                // skipped.
                index++;
            }
        }

        /// <summary>
        /// Writes a book tree as table rows: the root title at Index 0, then each top-level section
        /// from Index 1 on, recursing through SaveOnDBNext. Mode and owner are read once from the
        /// root and applied to every top-level row.
        /// </summary>
        public async Task SaveOnDBAsync(SelviMexDataEntity selvimexentity, DataItem dataroot)
        {

            string editingmode = dataroot.Properties.Get("Document.EditingMode") as string;
            // The owner Guid on the root becomes the Author of every row written, including the
            // nested rows.
            string userguid = dataroot.Properties.Get("CopyrightData.OwnerUserGuid") as string;

            // Only a root named TitleSection gets a title row. Any other root goes straight to its
            // children, and LoadFromDBAsync returns null for a book that has no TitleSection row.
            if (dataroot.Name == "TitleSection")
            {
                // The title row holds only the root's own properties. SimpleDeepCopy strips the
                // children, since the top-level sections are saved as separate rows below.
                var bookitementity = new SelviMexDataItemEntity(dataroot.Guid, selvimexentity.RowKey)
                {
                    Section = dataroot.Name,
                    Data = JsonDataController.GetJSONStringFromData(SimpleDeepCopy(dataroot)),
                    DataMode = "Story",
                    Author = userguid,
                    Index = 0
                };

                // Maps the editing mode to DataMode with the same rules as the block and
                // collection rows.
                switch (editingmode)
                {
                    case "ShortStory":
                        bookitementity.DataMode = "ShortStory";
                        break;
                    case "Social":
                        bookitementity.DataMode = "Social";
                        break;
                    case "TimeLine":
                        bookitementity.DataMode = "Timeline";
                        break;
                    case "MDXTimelineDoc":
                        bookitementity.DataMode = "Timeline";
                        break;
                    case "CommMDXTimelineDoc":
                        bookitementity.DataMode = "Timeline";
                        break;
                    default:
                        break;
                }
                if (await PELTAVIAObjetServiceManager.Instance.SaveSelviMexDataItemEntityAsync(bookitementity) == false)
                { Trace.WriteLine("SaveSelviMexDataItemEntityAsync faile"); }
            }


            // Index 0 belongs to the title row, so the sections count from 1 in list order.
            int index = 1;//index == 0 TitleSection
            // When the root has a ViewSection, its children are saved and the root's other
            // children are not. Otherwise every direct child is considered.
            var list = GetSelviMexItemListV2(dataroot);
            foreach (DataItem data in list)
            {
                string sec = data.Name;
                switch (sec)
                {
                    // Block rows store the block's full JSON, with kind and index, under the
                    // book's RowKey.
                    case "BlockSection":
                        {
                            string blockkind = data.Properties.Get("Block.BlockKind") as string;
                            var bookitementity = new SelviMexDataItemEntity(data.Guid, selvimexentity.RowKey)
                            {
                                Section = data.Name,
                                Kind = blockkind,
                                Data = JsonDataController.GetJSONStringFromData(data),
                                DataMode = "Story",
                                Author = userguid,
                                Index = index,
                            };

                            switch (editingmode)
                            {
                                case "ShortStory":
                                    bookitementity.DataMode = "ShortStory";
                                    break;
                                case "Social":
                                    bookitementity.DataMode = "Social";
                                    break;
                                case "TimeLine":
                                    bookitementity.DataMode = "Timeline";
                                    break;
                                case "MDXTimelineDoc":
                                    bookitementity.DataMode = "Timeline";
                                    break;
                                case "CommMDXTimelineDoc":
                                    bookitementity.DataMode = "Timeline";
                                    break;
                                default:
                                    break;
                            }
                            if (await PELTAVIAObjetServiceManager.Instance.SaveSelviMexDataItemEntityAsync(bookitementity) == false)
                            { Trace.WriteLine("SaveSelviMexDataItemEntityAsync faile"); }

                        }
                        break;

                    // Collection and inner document sections are stored as CollectionSection rows,
                    // and their children are written through SaveOnDBNext.
                    case "CollectionSection":
                    case "InnerDocSection":
                        {

                            SelviMexDataItemEntity entity = new SelviMexDataItemEntity(data.Guid, selvimexentity.RowKey)
                            {
                                Section = "CollectionSection",
                                Data = JsonDataController.GetJSONStringFromData(SimpleDeepCopy(data)),
                                DataMode = "Story",
                                Author = userguid,
                                Index = index,
                            };
                            switch (editingmode)
                            {
                                case "ShortStory":
                                    entity.DataMode = "ShortStory";
                                    break;
                                case "Social":
                                    entity.DataMode = "Social";
                                    break;
                                case "TimeLine":
                                    entity.DataMode = "Timeline";
                                    break;
                                case "MDXTimelineDoc":
                                    entity.DataMode = "Timeline";
                                    break;
                                case "CommMDXTimelineDoc":
                                    entity.DataMode = "Timeline";
                                    break;
                                default:
                                    break;
                            }

                            if (await PELTAVIAObjetServiceManager.Instance.SaveSelviMexDataItemEntityAsync(entity) == false)
                            { Trace.WriteLine("SaveSelviMexDataItemEntityAsync faile"); }

                            // Recursion starts after the collection row's save call, so nested
                            // rows always name this row's RowKey as their parent.
                            await SaveOnDBNext(entity, data, userguid);
                        }
                        break;
                }

                index++;
            }
        }

        /// <summary>
        /// Rebuilds a book from its rows in three passes. The TitleSection row becomes the root
        /// with a new ViewSection child, DataSection rows are added to the root, and block and
        /// collection rows are appended under the ViewSection in display order. Collections fetch
        /// their own rows through LoadFromDBNext.
        /// </summary>
        public async Task<DataItem> LoadFromDBAsync(SelviMexDataEntity entity)
        {

            List<SelviMexDataItemEntity> itementitylist = await PELTAVIAObjetServiceManager.Instance.GetSelviMexDataItemEntityAsync(entity.RowKey);
            // Sorting by Index first means the title row, saved at 0, and any DataSection rows are
            // met in stored order.
            itementitylist = itementitylist.OrderBy(s => s.Index).ToList();
            DataItem data = null;
            DataItem viewdata = null;

            foreach (SelviMexDataItemEntity itementity in itementitylist)
            {
                if (itementity.Section == "TitleSection")
                {
                    // Stored JSON is split over Data and DataMore, and the two are joined before
                    // parsing. If more than one TitleSection row exists, the last one processed
                    // becomes the root.
                    data = JsonDataController.LoadDataFromJSON<DataItem>(itementity.Data + itementity.DataMore);
                    // The ViewSection reuses the root's Guid. Later copies and saves find it by
                    // name, not by Guid.
                    viewdata = new DataItem()
                    {
                        Guid = data.Guid,
                        Name = "ViewSection",
                        Properties = new Properties(),
                        Items = new List<DataItem>()
                    };
                    data.Items.Add(viewdata);
                }
            }
            foreach (SelviMexDataItemEntity itementity in itementitylist)
            {
                // DataSection rows go straight under the root, beside the ViewSection. None of the
                // save methods in this class writes that section name.
                if (itementity.Section == "DataSection")
                {
                    DataItem newdata = JsonDataController.LoadDataFromJSON<DataItem>(itementity.Data + itementity.DataMore);
                    data.Items.Add(newdata);
                }
            }
            // Story-type books keep their saved Index order. ShortStory, Social and the timeline
            // kinds are ordered by RecordTimestamp, so entries appear in the order their rows were
            // recorded. With no root, editingmode is null and Index order applies.
            string editingmode = data?.Properties.Get("Document.EditingMode") as string;
            if (false == (editingmode == "ShortStory" || editingmode == "Social" || editingmode == "TimeLine" || editingmode == "MDXTimelineDoc" || editingmode == "CommMDXTimelineDoc"))
            {
                itementitylist = itementitylist.OrderBy(s => s.Index).ToList();
            }
            else
            {
                itementitylist = itementitylist.OrderBy(s => s.RecordTimestamp).ToList();
            }

            foreach (SelviMexDataItemEntity itementity in itementitylist)
            {
                switch (itementity.Section)
                {
                    case "BlockSection":
                        {
                            DataItem newdata = JsonDataController.LoadDataFromJSON<DataItem>(itementity.Data + itementity.DataMore);
                            // viewdata is null only when no title row was found. The ?. then drops
                            // each row rather than throwing.
                            viewdata?.Items.Add(newdata);
                        }
                        break;
                    case "CollectionSection":
                        {
                            // The collection row holds the section without children.
                            // LoadFromDBNext fills newdata.Items from the rows keyed by this row's
                            // RowKey.
                            DataItem newdata = JsonDataController.LoadDataFromJSON<DataItem>(itementity.Data + itementity.DataMore);
                            viewdata?.Items.Add(newdata);
                            await LoadFromDBNext(itementity.RowKey, newdata);
                        }
                        break;
                }
            }
            // Null when no TitleSection row exists; otherwise the root with its ViewSection filled
            // in.
            return data;
        }

        /// <summary>
        /// Fills data.Items from the rows stored under guid, recursing for each collection row. The
        /// ordering rule matches LoadFromDBAsync, but the mode is read from the collection itself,
        /// so a collection without Document.EditingMode is ordered by Index.
        /// </summary>
        public async Task LoadFromDBNext(string guid, DataItem data)
        {
            List<SelviMexDataItemEntity> itementitylist = await PELTAVIAObjetServiceManager.Instance.GetSelviMexDataItemEntityAsync(guid);
            string editingmode = data.Properties.Get("Document.EditingMode") as string;
            if (false == (editingmode == "ShortStory" || editingmode == "Social" || editingmode == "TimeLine" || editingmode == "MDXTimelineDoc" || editingmode == "CommMDXTimelineDoc"))
            {
                itementitylist = itementitylist.OrderBy(s => s.Index).ToList();
            }
            else
            {
                itementitylist = itementitylist.OrderBy(s => s.RecordTimestamp).ToList();
            }
            // Rows with any other Section value are ignored at this level.
            foreach (SelviMexDataItemEntity itementity in itementitylist)
            {
                switch (itementity.Section)
                {
                    case "BlockSection":
                        {
                            DataItem newdata = JsonDataController.LoadDataFromJSON<DataItem>(itementity.Data + itementity.DataMore);
                            // Blocks are appended as parsed. Their own children came with them in
                            // the JSON.
                            data.Items.Add(newdata);
                        }
                        break;
                    case "CollectionSection":
                        {
                            DataItem newdata = JsonDataController.LoadDataFromJSON<DataItem>(itementity.Data + itementity.DataMore);
                            data.Items.Add(newdata);
                            // Each nested collection is filled completely, at every depth, before
                            // its next sibling is read, so the tree is built depth first.
                            await LoadFromDBNext(itementity.RowKey, newdata);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Deletes every row under a parent key. Each row's blobs are removed first, and collection
        /// rows are recursed into before being deleted, so child rows go before their parent row.
        /// The return values of blob and row deletions are not checked.
        /// </summary>
        public async Task RemoveFromDBNext(string guid)
        {
            var itementitylist = await PELTAVIAObjetServiceManager.Instance.GetSelviMexDataItemEntityAsync(guid);
            foreach (SelviMexDataItemEntity itementity in itementitylist)
            {

                switch (itementity.Section)
                {
                    // The default label shares this block, so every Section other than
                    // CollectionSection, TitleSection and DataSection included, has its blobs
                    // removed and its row deleted without recursion.
                    case "BlockSection":
                    default:
                        {
                            // A null parse skips the blob removal. The trace line below still runs
                            // with a null value.
                            DataItem loaddata = JsonDataController.LoadDataFromJSON<DataItem>(itementity.Data + itementity.DataMore);
                            if (loaddata != null)
                            {
                                await RemoveSelviMexBlobDataAsync(loaddata);
                            }
                            Trace.WriteLine($"RemoveFromDBAsync CollectionSection {itementity.Section} - {JsonDataController.GetJSONStringFromData(loaddata)} ");
                        }
                        break;
                    case "CollectionSection":
                        {
                            // The collection's stored JSON has no children, so only its cover is
                            // removed here. The children's blobs go when the recursive call visits
                            // their rows.
                            DataItem loaddata = JsonDataController.LoadDataFromJSON<DataItem>(itementity.Data + itementity.DataMore);
                            if (loaddata != null)
                            {
                                await RemoveSelviMexBlobDataAsync(loaddata);
                            }
                            Trace.WriteLine($"RemoveFromDBAsync CollectionSection {itementity.Section} - {JsonDataController.GetJSONStringFromData(loaddata)} ");
                            // The recursion happens before this row is deleted, so the child rows
                            // under its RowKey are still found.
                            await RemoveFromDBNext(itementity.RowKey);
                        }
                        break;
                }
                // If an exception is thrown earlier in the loop, the method exits before this
                // call, and this row and the remaining ones stay in the table.
                await PELTAVIAObjetServiceManager.Instance.DeleteSelviMexDataItemEntityAsync(itementity);
            }
        }

        /// <summary>
        /// Deletes a book's rows and their blobs by the book's RowKey, with the same per-row steps
        /// as RemoveFromDBNext. The book entity and its JSON document blob are not deleted here.
        /// </summary>
        public async Task<bool> RemoveFromDBAsync(SelviMexDataEntity entity)
        {
            var itementitylist = await PELTAVIAObjetServiceManager.Instance.GetSelviMexDataItemEntityAsync(entity.RowKey);

            // Returns false for a null or empty query result. After the loop it returns true,
            // whatever the individual deletions returned.
            if (itementitylist == null) return false;
            if (itementitylist.Count == 0) return false;

            foreach (SelviMexDataItemEntity itementity in itementitylist)
            {
                switch (itementity.Section)
                {
                    case "BlockSection":
                    default:
                        {
                            DataItem loaddata = JsonDataController.LoadDataFromJSON<DataItem>(itementity.Data + itementity.DataMore);
                            if (loaddata != null)
                            {
                                // For the title row this removes Title.CoverImage. For a block row
                                // it also removes the blobs of the block's nested entries.
                                await RemoveSelviMexBlobDataAsync(loaddata);
                            }
                            Trace.WriteLine($"RemoveFromDBAsync BlockSection {itementity.Section} - {JsonDataController.GetJSONStringFromData(loaddata)} ");
                        }
                        break;
                    case "CollectionSection":
                        {
                            DataItem loaddata = JsonDataController.LoadDataFromJSON<DataItem>(itementity.Data + itementity.DataMore);
                            if (loaddata != null)
                            {
                                await RemoveSelviMexBlobDataAsync(loaddata);
                            }
                            Trace.WriteLine($"RemoveFromDBAsync CollectionSection {itementity.Section} - {JsonDataController.GetJSONStringFromData(loaddata)} ");
                            // Nested rows are removed before the collection row itself is deleted
                            // below.
                            await RemoveFromDBNext(itementity.RowKey);
                        }
                        break;
                }
                await PELTAVIAObjetServiceManager.Instance.DeleteSelviMexDataItemEntityAsync(itementity);
            }
            return true;
        }

        private bool IsBlobKey(string key)
        {
            return BlobKeys.Contains(key);
        }

        /// <summary>
        /// Property keys whose values are blob names in the book data container. The switch
        /// statements below list the same ten keys, so a new key has to be added in every one of
        /// them.
        /// </summary>
        private static readonly HashSet<string> BlobKeys = new HashSet<string>
        {

            "FunctionItem.FileFileSource", "FunctionItem.TextToSpeechMediaSource",
            "Block.Source", "Block.OriginalSource",
            "File.FileSource",
            "InnerDocument.CoverImage","Collection.CoverImage",
            "Title.CoverImage", "Block.CoverImage", "Speech.SpeechDataFile"
        };

        /// <summary>
        /// _copyablecount holds the total blob-key count for the copy in progress, and
        /// _copyablecountprog holds the number copied so far. Both go to the progress callback as
        /// (total, done). They sit on the shared singleton and are reset at the start of each
        /// public copy.
        /// </summary>
        private int _copyablecountprog = 0;
        private int _copyablecount = 0;

        /// <summary>
        /// Counts blob-key properties on this item and, recursively, on every descendant. A
        /// matching key counts even when its value is null or empty, and the copy only advances
        /// progress on a successful copy, so the final progress can stay below the total.
        /// </summary>
        public int CountCopyableSelviMexItemNext(DataItem datasrc)
        {
            int count = 0;
            // Example: a title with Title.CoverImage, holding one block with Block.Source and an
            // empty Block.CoverImage, gives 1 + 2 = 3.
            foreach (var item in datasrc.Properties.properties)
            {
                switch (item.Key)
                {
                    case "FunctionItem.FileFileSource":
                    case "FunctionItem.TextToSpeechMediaSource":
                    case "Block.Source":
                    case "File.FileSource":
                    case "InnerDocument.CoverImage":
                    case "Collection.CoverImage":
                    case "Speech.SpeechDataFile":
                    case "Title.CoverImage":
                    case "Block.CoverImage":
                    case "Block.OriginalSource":
                        {
                            // The try only reads item.Value before counting, so the count goes up
                            // once per matching key.
                            try
                            {
                                object val = item.Value;
                                count++;
                            }
                            catch (Exception ex) { Trace.WriteLine("error =" + ex.Message); }
                        }
                        break;
                    default:
                        break;
                }
            }

            // Descendants are added depth first, at every level.
            foreach (var item in datasrc.Items)
            {
                count += CountCopyableSelviMexItemNext(item);
            }

            return count;
        }

        /// <summary>
        /// Does the same work as CountCopyableSelviMexItemNext on the root. The copy methods call
        /// it before copying starts.
        /// </summary>
        public int CountCopyableSelviMexItem(DataItem datasrc)
        {
            int count = 0;
            // Only the keys listed in the switch are counted, the same ten as in BlobKeys.
            foreach (var item in datasrc.Properties.properties)
            {
                switch (item.Key)
                {
                    case "FunctionItem.FileFileSource":
                    case "FunctionItem.TextToSpeechMediaSource":
                    case "Block.Source":
                    case "File.FileSource":
                    case "InnerDocument.CoverImage":
                    case "Collection.CoverImage":
                    case "Speech.SpeechDataFile":
                    case "Title.CoverImage":
                    case "Block.CoverImage":
                    case "Block.OriginalSource":
                        {
                            try
                            {
                                object val = item.Value;
                                count++;
                            }
                            catch (Exception ex) { Trace.WriteLine("error =" + ex.Message); }
                        }
                        break;
                    default:
                        break;
                }
            }

            foreach (var item in datasrc.Items)
            {
                count += CountCopyableSelviMexItemNext(item);
            }

            return count;
        }

        /// <summary>
        /// Deep-copies a subtree with new upper-case Guids for every node, copying each referenced
        /// blob to a new name in the book data container (a "CO_" stock cover is copied from the
        /// common data container). Example: "cover.png" becomes "&lt;NEW-GUID&gt;.png", keeping the
        /// extension. When the source blob is missing or the copy fails, the key is left out of the
        /// copy rather than pointing at the original blob. Errors are traced and do not stop the
        /// copy.
        /// </summary>
        private async Task<DataItem> CopySelviMexNextAsync(DataItem datasrc, Action<int, int> action)
        {
            // Every copied node gets a new upper-case Guid. Name is kept, so section dispatch
            // still works on the copy.
            DataItem newdata = new DataItem()
            {
                Guid = Guid.NewGuid().ToString().ToUpper(),
                Name = datasrc.Name,
                Properties = new Properties(),
                Items = new List<DataItem>()
            };

            foreach (var item in datasrc.Properties.properties)
            {
                switch (item.Key)
                {
                    case "FunctionItem.FileFileSource":
                    case "FunctionItem.TextToSpeechMediaSource":
                    case "Block.Source":
                    case "File.FileSource":
                    case "InnerDocument.CoverImage":
                    case "Collection.CoverImage":
                    case "Speech.SpeechDataFile":
                    case "Title.CoverImage":
                    case "Block.CoverImage":
                    case "Block.OriginalSource":
                        {
                            try
                            {
                                // A non-string value becomes null here. GetSourceContainer then
                                // picks the book data container, and the existence check decides
                                // what follows.
                                string srcblob = item.Value as string;

                                Trace.WriteLine($"{item.Key} srcblob ={srcblob} : {item.Value}");

                                // Existence is checked in the container chosen by name: a CO_ name
                                // in the common data container, any other name in the book data
                                // container. A name that is missing leaves the key unset on the
                                // copy.
                                bool result = await PELTAVIAObjetServiceManager.Instance.IsBlobExistsAsync(srcblob, GetSourceContainer(srcblob));
                                if (result)
                                {
                                    // The new name is a fresh upper-case Guid plus the source's
                                    // extension. A source name with no extension gives a bare
                                    // Guid.
                                    string newblob = Guid.NewGuid().ToString().ToUpper() + Path.GetExtension(srcblob);
                                    // Every copy lands in SelviMexDataContainer, so a copied CO_
                                    // stock cover becomes an ordinary book blob under a new name.
                                    result = await PELTAVIAObjetServiceManager.Instance.CopyBlobAsync(GetSourceContainer(srcblob), PELTAVIAObjetServiceManager.SelviMexDataContainer, srcblob, newblob);
                                    if (result)
                                    {
                                        newdata.Properties.Set<string>(item.Key, newblob);
                                        // Progress only moves when a callback was given and the
                                        // copy returned true.
                                        if (action != null)
                                        {
                                            _copyablecountprog++;
                                            Trace.WriteLine($"CopySelviMexNextAsync copyablecount = {_copyablecount}, copyablecountprog = {_copyablecountprog}");
                                            action?.Invoke(_copyablecount, _copyablecountprog);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex) { Trace.WriteLine("error =" + ex.Message); }
                        }
                        break;
                    default:
                        // Every other property is carried over under the same key.
                        newdata.Properties.Set<object>(item.Key, item.Value);
                        break;
                }
            }

            // Children are copied one at a time in order, so the blob copies run one after another
            // and sibling order is kept.
            foreach (var item in datasrc.Items)
            {
                var newnext = await CopySelviMexNextAsync(item, action);
                // The recursive call always builds a node, so each source child yields one child
                // in the copy.
                if (newnext != null)
                {
                    newdata.Items.Add(newnext);
                }
            }
            return newdata;
        }

        /// <summary>
        /// Copies an in-memory tree without saving it. It resets the shared counters, counts the
        /// blob keys in the whole tree, reports (total, 0) once, then copies the root's properties
        /// and hands each child to CopySelviMexNextAsync. Unlike the entity overload, it keeps
        /// title text, owner and timestamps as they are.
        /// </summary>
        public async Task<DataItem> CopySelviMexAsync(DataItem datasrc, Action<int, int> action = null)
        {
            DataItem newdata = new DataItem()
            {
                Guid = Guid.NewGuid().ToString().ToUpper(),
                Name = datasrc.Name,
                Properties = new Properties(),
                Items = new List<DataItem>()
            };
            // The reset comes before counting, so a previous copy's progress does not carry over
            // into this one.
            _copyablecountprog = 0;
            _copyablecount = 0;
            _copyablecount = CountCopyableSelviMexItem(datasrc);
            if (action != null)
            {
                action?.Invoke(_copyablecount, _copyablecountprog);
            }

            foreach (var item in datasrc.Properties.properties)
            {
                switch (item.Key)
                {
                    case "FunctionItem.FileFileSource":
                    case "FunctionItem.TextToSpeechMediaSource":
                    case "Block.Source":
                    case "File.FileSource":
                    case "InnerDocument.CoverImage":
                    case "Collection.CoverImage":
                    case "Speech.SpeechDataFile":
                    case "Title.CoverImage":
                    case "Block.CoverImage":
                    case "Block.OriginalSource":
                        {
                            try
                            {
                                string srcblob = item.Value as string;

                                // Same existence check and container choice as in
                                // CopySelviMexNextAsync, applied to the root's own properties.
                                bool result = await PELTAVIAObjetServiceManager.Instance.IsBlobExistsAsync(srcblob, GetSourceContainer(srcblob));
                                if (result)
                                {
                                    string newblob = Guid.NewGuid().ToString().ToUpper() + Path.GetExtension(srcblob);
                                    result = await PELTAVIAObjetServiceManager.Instance.CopyBlobAsync(GetSourceContainer(srcblob), PELTAVIAObjetServiceManager.SelviMexDataContainer, srcblob, newblob);
                                    if (result)
                                    {
                                        // The copy receives the new blob name. When the check or
                                        // the copy fails, the key is left off the copy.
                                        newdata.Properties.Set<string>(item.Key, newblob);
                                        if (action != null)
                                        {
                                            _copyablecountprog++;
                                            action?.Invoke(_copyablecount, _copyablecountprog);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex) { Trace.WriteLine("error =" + ex.Message); }
                        }
                        break;
                    default:
                        newdata.Properties.Set<object>(item.Key, item.Value);
                        break;
                }
            }
            foreach (var item in datasrc.Items)
            {
                // Children share the same callback and counters, so progress covers the whole tree
                // against the total counted above.
                var newnext = await CopySelviMexNextAsync(item, action);
                if (newnext != null)
                {
                    newdata.Items.Add(newnext);
                }
            }
            return newdata;
        }

        /// <summary>
        /// Loads a stored book, copies it with new Guids and blobs, and saves it as a new private
        /// book for the given user. Returns null when the source cannot be loaded, when no user is
        /// given, or when the book document cannot be uploaded or its entity saved. Blobs already
        /// copied at that point stay in the container.
        /// </summary>
        public async Task<SelviMexDataEntity> CopySelviMexAsync(SelviMexDataEntity entity, PELTAVIAPlatformUserSignInItemEntity userEntity, Action<int, int> action = null)
        {
            // The source is rebuilt from table rows, so the copy starts from a tree with a
            // ViewSection child. That shape is kept in the copy, and SaveOnDBAsync finds it again.
            var datasrc = await LoadFromDBAsync(entity);
            Trace.WriteLine("LoadFromDBAsync =  " + datasrc?.Name);

            if (datasrc == null) return null;

            _copyablecountprog = 0;
            _copyablecount = 0;
            // Counted after loading, so the total reflects the rebuilt tree, DataSection rows and
            // collection children included.
            _copyablecount = CountCopyableSelviMexItem(datasrc);

            DataItem newdata = new DataItem()
            {
                Guid = Guid.NewGuid().ToString().ToUpper(),
                Name = datasrc.Name,
                Properties = new Properties(),
                Items = new List<DataItem>()
            };
            // The initial callback reports (total, 0) before any blob is copied.
            if (action != null)
            {
                Trace.WriteLine($"CopySelviMexAsync copyablecount = {_copyablecount}, copyablecountprog = {_copyablecountprog}");
                action?.Invoke(_copyablecount, _copyablecountprog);
            }

            foreach (var item in datasrc.Properties.properties)
            {
                switch (item.Key)
                {
                    // The title text gets a fixed suffix appended after " - ". The key is not a
                    // blob key, so it never takes the copy path below.
                    case "Title.Text":
                        newdata.Properties.Set<string>("Title.Text", $"{item.Value} - 복사본");//전시책 이름[복사본]
                        break;
                    case "FunctionItem.FileFileSource":
                    case "FunctionItem.TextToSpeechMediaSource":
                    case "Block.Source":
                    case "File.FileSource":
                    case "InnerDocument.CoverImage":
                    case "Collection.CoverImage":
                    case "Speech.SpeechDataFile":
                    case "Title.CoverImage":
                    case "Block.CoverImage":
                    case "Block.OriginalSource":
                        {
                            try
                            {
                                string srcblob = item.Value as string;
                                Trace.WriteLine($"{item.Key} srcblob ={srcblob} : {item.Value}");

                                // Existence is checked in the common data container for CO_ names
                                // and in the book data container otherwise. The copy always goes
                                // into the book data container.
                                bool result = await PELTAVIAObjetServiceManager.Instance.IsBlobExistsAsync(srcblob, GetSourceContainer(srcblob));
                                if (result)
                                {
                                    string newblob = Guid.NewGuid().ToString().ToUpper() + Path.GetExtension(srcblob);
                                    result = await PELTAVIAObjetServiceManager.Instance.CopyBlobAsync(GetSourceContainer(srcblob), PELTAVIAObjetServiceManager.SelviMexDataContainer, srcblob, newblob);
                                    if (result)
                                    {
                                        newdata.Properties.Set<string>(item.Key, newblob);
                                        if (action != null)
                                        {
                                            _copyablecountprog++;
                                            Trace.WriteLine($"CopySelviMexAsync copyablecount = {_copyablecount}, copyablecountprog = {_copyablecountprog}");
                                            action?.Invoke(_copyablecount, _copyablecountprog);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex) { Trace.WriteLine("error =" + ex.Message); }
                        }
                        break;
                    default:
                        newdata.Properties.Set<object>(item.Key, item.Value);
                        break;
                }
            }
            // Both data timestamps are set after the property loop, so they replace the values the
            // default case copied from the source.
            newdata.Properties.Set<string>("Data.CreateTimestamp", DateTimeOffset.UtcNow.ToString("O"));
            newdata.Properties.Set<string>("Data.UpdateTimestamp", DateTimeOffset.UtcNow.ToString("O"));

            // The source owner is kept as OrgOwnerUserGuid before OwnerUserGuid is replaced.
            newdata.Properties.Set<string>("CopyrightData.OrgOwnerUserGuid", datasrc.Properties.Get("CopyrightData.OwnerUserGuid") as string);
            // With no user the new owner value is null.
            newdata.Properties.Set<string>("CopyrightData.OwnerUserGuid", userEntity?.RowKey);

            // Child sections, including the ViewSection, are copied with new Guids and blob names,
            // using the same counters.
            foreach (var item in datasrc.Items)
            {
                var newnext = await CopySelviMexNextAsync(item, action);
                if (newnext != null)
                {
                    newdata.Items.Add(newnext);
                }
            }

            if (userEntity != null)
            {
                // The entity key is a new Guid, different from newdata.Guid. The document is
                // linked to it through MicroDocumentGuid and MicroDocumentBloBName.
                SelviMexDataEntity newentity = new SelviMexDataEntity(Guid.NewGuid().ToString().ToUpper(), userEntity.RowKey)
                {
                    DocumentCreationTimeStamp = DateTimeOffset.UtcNow,
                    MicroDocumentGuid = newdata.Guid,
                    TitleText = newdata.Properties.Get("Title.Text") as string,
                    AbstractText = newdata.Properties.Get("Abstract.Text") as string,
                    ContentLength = newdata.Properties.Get("Control.TotalDataSize") as string

                };
                // The document blob name is the root Guid followed by .JSON.MDOCX, the same
                // pattern the create methods use.
                string selvimexguid = $"{newdata.Guid}.JSON.MDOCX";
                newentity.AccessLevel = "PrivateAuth";
                newentity.MicroDocumentGuid = newdata.Guid;
                newentity.MicroDocumentBloBName = selvimexguid;
                // MDXKind takes the copied editing mode. This method does not set BookKind.
                newentity.MDXKind = newdata.Properties.Get("Document.EditingMode") as string;
                // The entity's cover is the new blob name, or null when the cover could not be
                // copied.
                newentity.CoverImage = newdata.Properties.Get("Title.CoverImage") as string;
                newentity.TitleText = newdata.Properties.Get("Title.Text") as string;
                newentity.AbstractText = newdata.Properties.Get("Abstract.Text") as string;

                // The upload comes first. The && means the entity is saved only after a successful
                // upload, and rows are written only when both steps succeed.
                if (await PELTAVIAObjetServiceManager.Instance.UploadStringToContainerAsync(JsonDataController.GetJSONStringFromData(newdata), selvimexguid, PELTAVIAObjetServiceManager.SelviMexDataContainer)
                    && await PELTAVIAObjetServiceManager.Instance.SaveSelviMexDataEntityAsync(newentity))
                {
                    // The rows are written from newdata, so the copy's table rows carry the new
                    // Guids and blob names. Save failures inside SaveOnDBAsync are only traced.
                    await SaveOnDBAsync(newentity, newdata);
                    return newentity;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a new book from a bookkind template: a TitleSection root with title, abstract,
        /// owner, cover and editing mode, plus one empty BlockSection as its first entry. It then
        /// uploads the JSON document, saves the book entity and writes the rows.
        /// </summary>
        public async Task<SelviMexDataEntity> CreateSelviMexAsync(PELTAVIAPlatformUserSignInItemEntity userEntity, string bookkind, string bookoption = null, string title = null, string description = null, List<string> files = null)
        {
            SelviMexDataEntity newentity = null;

            DataItem data = new DataItem()
            {
                Guid = Guid.NewGuid().ToString().ToUpper(),
                Name = "TitleSection",
                Properties = new Properties(),
                Items = new List<DataItem>()
            };

            // The document blob name is the root Guid followed by .JSON.MDOCX.
            string selvimexguid = $"{data.Guid}.JSON.MDOCX";


            // Generic defaults are set first. Each known bookkind then sets its own default title
            // and abstract when the caller passed none.
            data.Properties.Set<string>("Title.Text", string.IsNullOrEmpty(title) ? "새로운 엑시북" : title);
            data.Properties.Set<string>("Abstract.Text", string.IsNullOrEmpty(description) ? "엑시북 요약 설명" : description);

            // Data timestamps are UTC strings in the round-trip "O" format.
            data.Properties.Set<string>("Data.CreateTimestamp", DateTimeOffset.UtcNow.ToString("O"));
            data.Properties.Set<string>("Data.UpdateTimestamp", DateTimeOffset.UtcNow.ToString("O"));
            // With no user the owner is null. The document is still uploaded, but no entity or
            // rows are saved.
            data.Properties.Set<string>("CopyrightData.OwnerUserGuid", userEntity?.RowKey);

            // An unrecognized bookkind leaves the title with no cover, no editing mode and no
            // children. The document is still uploaded and, with a user, saved.
            switch (bookkind)
            {
                case "EditAsPELTAVIAShortStoryBook":
                    {

                        // With no files, a stock cover from platformdata is copied under a fresh
                        // Guid name ending in .jpg. With files, only the first path is used. The
                        // results of the copy and the upload are not checked.
                        string nfn = Guid.NewGuid().ToString().ToUpper() + ".jpg";
                        if (files == null)
                        {
                            await CopyBlobAsync(platformdata, PELTAVIAObjetServiceManager.SelviMexDataContainer, "selvimex_shortstory.jpg", nfn);
                        }
                        else
                        {
                            // A list that is present but empty gives null here, and no cover is
                            // uploaded.
                            var src = files.FirstOrDefault();
                            if (src != null)
                            {
                                // The new name keeps the local file's extension, replacing the
                                // .jpg name chosen above.
                                nfn = Guid.NewGuid().ToString().ToUpper() + Path.GetExtension(src);
                                // The resized image is written into the MAUI cache directory under
                                // the blob name. The upload reads that file, not the original
                                // path.
                                await SelviMex.Helpers.ResizeImage.Convert(src, Path.Combine(Microsoft.Maui.Storage.FileSystem.CacheDirectory, nfn), 1024);
                                // The progress handler passed to the upload does nothing with the
                                // byte counts.
                                await PELTAVIAObjetServiceManager.Instance.UploadFileToContainerAsync(Path.Combine(Microsoft.Maui.Storage.FileSystem.CacheDirectory, nfn), nfn, PELTAVIAObjetServiceManager.SelviMexDataContainer, new Progress<long>((long finishedBytes) => { }));
                            }
                        }
                        // The cover name is stored whatever the copy or upload returned.
                        data.Properties.Set<string>("Title.CoverImage", nfn);
                        data.Properties.Set<string>("Document.EditingMode", "ShortStory");
                        data.Properties.Set<string>("Comment.HasComment", "False");
                        data.Properties.Set<string>("Title.Text", string.IsNullOrEmpty(title) ? "쇼츠스토리북" : title);
                        data.Properties.Set<string>("Abstract.Text", string.IsNullOrEmpty(description) ? "나의 쇼츠스토리북을 만듭니다. 새로운 스토리 북을 만들어 보세요." : description);

                        //시작 section
                        DataItem startdata = new DataItem()
                        {
                            Guid = Guid.NewGuid().ToString().ToUpper(),
                            Name = "BlockSection",
                            Properties = new Properties(),
                            Items = new List<DataItem>()
                        };
                        // The start block is added directly under the root, not under a
                        // ViewSection. SaveOnDBAsync therefore reads it from the root's own
                        // children and stores it at Index 1.
                        data.Items.Add(startdata);

                    }
                    break;
                // Story books follow the same cover steps as the short-story case, with their own
                // stock image and Story mode.
                case "EditPELTAVIAStoryBook":
                    {
                        string nfn = Guid.NewGuid().ToString().ToUpper() + ".jpg";
                        if (files == null)
                        {
                            await CopyBlobAsync(platformdata, PELTAVIAObjetServiceManager.SelviMexDataContainer, "selvimex_story_1.jpg", nfn);
                        }
                        else
                        {
                            var src = files.FirstOrDefault();
                            if (src != null)
                            {
                                nfn = Guid.NewGuid().ToString().ToUpper() + Path.GetExtension(src);
                                await SelviMex.Helpers.ResizeImage.Convert(src, Path.Combine(Microsoft.Maui.Storage.FileSystem.CacheDirectory, nfn), 1024);
                                await PELTAVIAObjetServiceManager.Instance.UploadFileToContainerAsync(Path.Combine(Microsoft.Maui.Storage.FileSystem.CacheDirectory, nfn), nfn, PELTAVIAObjetServiceManager.SelviMexDataContainer, new Progress<long>((long finishedBytes) => { }));
                            }
                        }
                        data.Properties.Set<string>("Title.CoverImage", nfn);
                        // Story mode means loaded entries are ordered by Index rather than by
                        // RecordTimestamp.
                        data.Properties.Set<string>("Document.EditingMode", "Story");
                        data.Properties.Set<string>("Comment.HasComment", "False");
                        data.Properties.Set<string>("Title.Text", string.IsNullOrEmpty(title) ? "스토리북" : title);
                        data.Properties.Set<string>("Abstract.Text", string.IsNullOrEmpty(description) ? "나의 스토리북을 만듭니다. 새로운 스토리 북을 만들어 보세요." : description);
                        //시작 section 
                        DataItem startdata = new DataItem()
                        {
                            Guid = Guid.NewGuid().ToString().ToUpper(),
                            Name = "BlockSection",
                            Properties = new Properties(),
                            Items = new List<DataItem>()
                        };
                        data.Items.Add(startdata);

                    }
                    break;
                // Timeline books use TimeLine mode, so their entries load in RecordTimestamp
                // order.
                case "EditAsPELTAVIATimeLineBook":
                    {
                        string nfn = Guid.NewGuid().ToString().ToUpper() + ".jpg";
                        if (files == null)
                        {
                            await CopyBlobAsync(platformdata, PELTAVIAObjetServiceManager.SelviMexDataContainer, "selvimex_timeline_1.jpg", nfn);
                        }
                        else
                        {
                            var src = files.FirstOrDefault();
                            if (src != null)
                            {
                                nfn = Guid.NewGuid().ToString().ToUpper() + Path.GetExtension(src);
                                await SelviMex.Helpers.ResizeImage.Convert(src, Path.Combine(Microsoft.Maui.Storage.FileSystem.CacheDirectory, nfn), 1024);
                                await PELTAVIAObjetServiceManager.Instance.UploadFileToContainerAsync(Path.Combine(Microsoft.Maui.Storage.FileSystem.CacheDirectory, nfn), nfn, PELTAVIAObjetServiceManager.SelviMexDataContainer, new Progress<long>((long finishedBytes) => { }));
                            }
                        }
                        data.Properties.Set<string>("Title.CoverImage", nfn);
                        data.Properties.Set<string>("Document.EditingMode", "TimeLine");
                        data.Properties.Set<string>("Comment.HasComment", "False");
                        data.Properties.Set<string>("Title.Text", string.IsNullOrEmpty(title) ? "타임라인 스토리북" : title);
                        data.Properties.Set<string>("Abstract.Text", string.IsNullOrEmpty(description) ? "타임라인 스토리북으로 소셜미디어형 타임라인 컨텐츠를 만들어보세요" : description);

                        //시작 section
                        DataItem startdata = new DataItem()
                        {
                            Guid = Guid.NewGuid().ToString().ToUpper(),
                            Name = "BlockSection",
                            Properties = new Properties(),
                            Items = new List<DataItem>()
                        };
                        data.Items.Add(startdata);
                    }
                    break;
                // Social books follow the same steps, with Social mode.
                case "EditAsPELTAVIASoicalStoryBook":
                    {

                        string nfn = Guid.NewGuid().ToString().ToUpper() + ".jpg";
                        if (files == null)
                        {
                            await CopyBlobAsync(platformdata, PELTAVIAObjetServiceManager.SelviMexDataContainer, "selvimex_socialstory_1.jpg", nfn);
                        }
                        else
                        {
                            var src = files.FirstOrDefault();
                            if (src != null)
                            {
                                nfn = Guid.NewGuid().ToString().ToUpper() + Path.GetExtension(src);
                                await SelviMex.Helpers.ResizeImage.Convert(src, Path.Combine(Microsoft.Maui.Storage.FileSystem.CacheDirectory, nfn), 1024);
                                await PELTAVIAObjetServiceManager.Instance.UploadFileToContainerAsync(Path.Combine(Microsoft.Maui.Storage.FileSystem.CacheDirectory, nfn), nfn, PELTAVIAObjetServiceManager.SelviMexDataContainer, new Progress<long>((long finishedBytes) => { }));
                            }
                        }
                        data.Properties.Set<string>("Title.CoverImage", nfn);
                        data.Properties.Set<string>("Document.EditingMode", "Social");
                        // Within this method, only the social book has comments turned on.
                        data.Properties.Set<string>("Comment.HasComment", "True");
                        data.Properties.Set<string>("Title.Text", string.IsNullOrEmpty(title) ? "소셜 북" : title);
                        data.Properties.Set<string>("Abstract.Text", string.IsNullOrEmpty(description) ? "소셜 형식 공유 컨텐츠를 만들어보세요" : description);
                        //시작 section
                        DataItem startdata = new DataItem()
                        {
                            Guid = Guid.NewGuid().ToString().ToUpper(),
                            Name = "BlockSection",
                            Properties = new Properties(),
                            Items = new List<DataItem>()
                        };
                        data.Items.Add(startdata);
                    }
                    break;
                default:
                    break;

            }
            // UpdateFlag gets a new Guid for each created book.
            data.Properties.Set<string>("Control.UpdateFlag", Guid.NewGuid().ToString().ToUpper());
            // This timestamp uses local DateTime.Now, unlike the UTC data timestamps set above.
            data.Properties.Set<string>("Control.UpdateTimestamp", DateTime.Now.ToString("O"));

            string contentstring = JsonDataController.GetJSONStringFromData(data);
            // Entity and rows are written only after the document upload succeeds. A failed upload
            // returns null.
            if (await PELTAVIAObjetServiceManager.Instance.UploadStringToContainerAsync(contentstring, selvimexguid, PELTAVIAObjetServiceManager.SelviMexDataContainer))
            {
                if (userEntity != null)
                {
                    // The entity key is the root Guid with the user's RowKey. MicroDocumentGuid is
                    // first set to the blob name and then reassigned to data.Guid below, and that
                    // later value is the one kept.
                    newentity = new SelviMexDataEntity(data.Guid, userEntity.RowKey)
                    {
                        DocumentCreationTimeStamp = DateTimeOffset.UtcNow,
                        MicroDocumentGuid = selvimexguid,
                        MicroDocumentBloBName = selvimexguid,
                        TitleText = data.Properties.Get("Title.Text") as string,
                        AbstractText = data.Properties.Get("Abstract.Text") as string,
                        ContentLength = data.Properties.Get("Control.TotalDataSize") as string

                    };
                    newentity.AccessLevel = "PrivateAuth";
                    newentity.MicroDocumentGuid = data.Guid;
                    newentity.MicroDocumentBloBName = selvimexguid;
                    // BookKind and MDXKind both take the editing mode string, such as ShortStory
                    // or TimeLine.
                    newentity.BookKind = data.Properties.Get("Document.EditingMode") as string;
                    newentity.MDXKind = data.Properties.Get("Document.EditingMode") as string;
                    newentity.CoverImage = data.Properties.Get("Title.CoverImage") as string;
                    newentity.TitleText = data.Properties.Get("Title.Text") as string;
                    newentity.AbstractText = data.Properties.Get("Abstract.Text") as string;

                    // Rows are written only when the entity save succeeds. Either way the entity
                    // already built is returned.
                    if (await PELTAVIAObjetServiceManager.Instance.SaveSelviMexDataEntityAsync(newentity))
                    {
                        await SaveOnDBAsync(newentity, data);
                    }
                }
            }
            return newentity;
        }

        /// <summary>
        /// Builds a preset book for bookkind. Unlike CreateSelviMexAsync, each known kind gets a
        /// ViewSection child to hold its entries, the shape LoadFromDBAsync produces. The three
        /// personal kinds point straight at CO_ stock covers without copying them. The objet kinds
        /// take their cover from a local file, then a given container and blob, then a platform
        /// stock image, in that order.
        /// </summary>
        public async Task<SelviMexDataEntity> CreateDefaultSelviMexAsync(PELTAVIAPlatformUserSignInItemEntity userEntity, string bookkind, string title = null, string description = null, string file = null, string container = null, string blob = null)
        {
            SelviMexDataEntity newentity = null;
            DataItem data = new DataItem()
            {
                Guid = Guid.NewGuid().ToString().ToUpper(),
                Name = "TitleSection",
                Properties = new Properties(),
                Items = new List<DataItem>()
            };
            // The document blob name follows the same Guid plus .JSON.MDOCX pattern as the other
            // creators.
            string selvimexguid = $"{data.Guid}.JSON.MDOCX";
            data.Properties.Set<string>("Data.CreateTimestamp", DateTimeOffset.UtcNow.ToString("O"));
            data.Properties.Set<string>("Data.UpdateTimestamp", DateTimeOffset.UtcNow.ToString("O"));
            data.Properties.Set<string>("CopyrightData.OwnerUserGuid", userEntity?.RowKey);

            // An unknown bookkind gets no ViewSection, cover or mode, only the owner and
            // timestamps.
            switch (bookkind)
            {
                // The home page book starts with one Text block and a profile collection under its
                // ViewSection. It is the only kind made PublicAuth below.
                case "MyHomePageBook":
                    {
                        // The CO_ prefix makes a later copy read this cover from the common data
                        // container through GetSourceContainer. The name is stored as is, and no
                        // blob is copied here.
                        data.Properties.Set<string>("Title.CoverImage", "CO_selvimexhp.jpg");
                        data.Properties.Set<string>("Document.EditingMode", "Story");
                        data.Properties.Set<string>("Comment.HasComment", "False");
                        data.Properties.Set<string>("Title.Text", "나의 홈피용 엑시북");
                        data.Properties.Set<string>("Abstract.Text", "홈페이지 역할을 하는  홈피용 엑시북입니다.");
                        DataItem viewdata = new DataItem()
                        {
                            Guid = Guid.NewGuid().ToString().ToUpper(),
                            Name = "ViewSection",
                            Properties = new Properties(),
                            Items = new List<DataItem>()
                        };
                        data.Items.Add(viewdata);
                        DataItem startdata = new DataItem()
                        {
                            Guid = Guid.NewGuid().ToString().ToUpper(),
                            Name = "BlockSection",
                            Properties = new Properties(),
                            Items = new List<DataItem>()
                        };
                        // The start block is a Text kind, so none of its properties are blob names
                        // for removal.
                        startdata.Properties.Set<string>("Block.BlockKind", "Text");
                        startdata.Properties.Set<string>("Block.Text", "홈페이지 역할을 하는  홈피용 엑시북을 시작합니다.");
                        viewdata.Items.Add(startdata);

                        //나의 프로필
                        DataItem profiledata = new DataItem()
                        {
                            Guid = Guid.NewGuid().ToString().ToUpper(),
                            Name = "CollectionSection",
                            Properties = new Properties(),
                            Items = new List<DataItem>()
                        };
                        // The profile collection's cover is also a CO_ stock name stored without a
                        // copy.
                        profiledata.Properties.Set<string>("Collection.CoverImage", "CO_selvimexhp_profile.jpg");
                        profiledata.Properties.Set<string>("Collection.Text", "나의 프로필");
                        profiledata.Properties.Set<string>("Abstract.Text", "나의 프로필 소개 컬렉션입니다.");
                        viewdata.Items.Add(profiledata);
                    }
                    break;
                // The story and memo books start with an empty ViewSection. The memo book uses
                // TimeLine mode, so its loaded entries are ordered by RecordTimestamp.
                case "MyStoryBook":
                    {
                        data.Properties.Set<string>("Title.CoverImage", "CO_selvimexstory.jpg");
                        data.Properties.Set<string>("Document.EditingMode", "Story");
                        data.Properties.Set<string>("Comment.HasComment", "False");
                        data.Properties.Set<string>("Title.Text", "나의 스토리 엑시북");
                        data.Properties.Set<string>("Abstract.Text", "나의 인생 스토리용  엑시북입니다.");
                        DataItem viewdata = new DataItem()
                        {
                            Guid = Guid.NewGuid().ToString().ToUpper(),
                            Name = "ViewSection",
                            Properties = new Properties(),
                            Items = new List<DataItem>()
                        };
                        data.Items.Add(viewdata);
                    }
                    break;
                case "MyMemoBook":
                    {
                        data.Properties.Set<string>("Title.CoverImage", "CO_selvimexmemo.jpg");
                        data.Properties.Set<string>("Document.EditingMode", "TimeLine");
                        data.Properties.Set<string>("Comment.HasComment", "False");
                        data.Properties.Set<string>("Title.Text", "나의 메모용 엑시북");
                        data.Properties.Set<string>("Abstract.Text", "나의 번뜩이는 아이디어를 위한 메모용 엑시북입니다.");
                        DataItem viewdata = new DataItem()
                        {
                            Guid = Guid.NewGuid().ToString().ToUpper(),
                            Name = "ViewSection",
                            Properties = new Properties(),
                            Items = new List<DataItem>()
                        };
                        data.Items.Add(viewdata);
                    }
                    break;
                // The objet story book picks its cover from a local file first, then from
                // container and blob, then from the platform stock image.
                case "PELTAVIAObjetStoryBook":
                    {

                        string nfn;
                        // A local file path wins over container and blob, and the new blob name
                        // keeps the file's extension.
                        if (file != null)
                        {
                            nfn = Guid.NewGuid().ToString().ToUpper() + Path.GetExtension(file);
                            await PELTAVIAObjetServiceManager.Instance.UploadFileToContainerAsync(file, nfn, PELTAVIAObjetServiceManager.SelviMexDataContainer, new Progress<long>((long finishedBytes) => { }));
                            data.Properties.Set<string>("Title.CoverImage", nfn);
                        }
                        else if (container != null && blob != null)
                        {
                            // Used only when both container and blob are given. The copy result is
                            // not checked, so the cover name is set even when the copy failed.
                            nfn = Guid.NewGuid().ToString().ToUpper() + Path.GetExtension(blob);
                            await CopyBlobAsync(container, PELTAVIAObjetServiceManager.SelviMexDataContainer, blob, nfn);
                            data.Properties.Set<string>("Title.CoverImage", nfn);
                        }
                        else
                        {
                            // The fallback is a platform stock image copied under a new .jpg name.
                            nfn = Guid.NewGuid().ToString().ToUpper() + ".jpg";
                            await CopyBlobAsync(platformdata, PELTAVIAObjetServiceManager.SelviMexDataContainer, "selvimex_story_1.jpg", nfn);
                            data.Properties.Set<string>("Title.CoverImage", nfn);
                        }

                        data.Properties.Set<string>("Document.EditingMode", "Story");
                        data.Properties.Set<string>("Comment.HasComment", "False");
                        data.Properties.Set<string>("Title.Text", string.IsNullOrEmpty(title) ? "오브제 스토리 엑시북" : title);
                        data.Properties.Set<string>("Abstract.Text", string.IsNullOrEmpty(description) ? "오브제 스토리용  엑시북입니다." : description);

                        // The ViewSection starts empty, so the only row written besides the title
                        // is none.
                        DataItem viewdata = new DataItem()
                        {
                            Guid = Guid.NewGuid().ToString().ToUpper(),
                            Name = "ViewSection",
                            Properties = new Properties(),
                            Items = new List<DataItem>()
                        };
                        data.Items.Add(viewdata);
                    }
                    break;
                // The timeline objet book uses the same cover rules as the story one, with the
                // timeline stock image and TimeLine mode.
                case "PELTAVIAObjetTimelineBook":
                    {
                        string nfn;
                        if (file != null)
                        {
                            nfn = Guid.NewGuid().ToString().ToUpper() + Path.GetExtension(file);
                            await PELTAVIAObjetServiceManager.Instance.UploadFileToContainerAsync(file, nfn, PELTAVIAObjetServiceManager.SelviMexDataContainer, new Progress<long>((long finishedBytes) => { }));
                            data.Properties.Set<string>("Title.CoverImage", nfn);
                        }
                        else if (container != null && blob != null)
                        {
                            nfn = Guid.NewGuid().ToString().ToUpper() + Path.GetExtension(blob);
                            await CopyBlobAsync(container, PELTAVIAObjetServiceManager.SelviMexDataContainer, blob, nfn);
                            data.Properties.Set<string>("Title.CoverImage", nfn);
                        }
                        else
                        {
                            nfn = Guid.NewGuid().ToString().ToUpper() + ".jpg";
                            await CopyBlobAsync(platformdata, PELTAVIAObjetServiceManager.SelviMexDataContainer, "selvimex_timeline_1.jpg", nfn);
                            data.Properties.Set<string>("Title.CoverImage", nfn);
                        }

                        data.Properties.Set<string>("Document.EditingMode", "TimeLine");
                        data.Properties.Set<string>("Comment.HasComment", "False");
                        data.Properties.Set<string>("Title.Text", string.IsNullOrEmpty(title) ? "오브제 타임라인북" : title);
                        data.Properties.Set<string>("Abstract.Text", string.IsNullOrEmpty(description) ? "일지형식의 오브제 타임라인  스토리북입니다." : description);
                        DataItem viewdata = new DataItem()
                        {
                            Guid = Guid.NewGuid().ToString().ToUpper(),
                            Name = "ViewSection",
                            Properties = new Properties(),
                            Items = new List<DataItem>()
                        };
                        data.Items.Add(viewdata);
                    }
                    break;
                // The social objet book uses the same cover rules, with Social mode and comments
                // on.
                case "PELTAVIAObjetSocialBook":
                    {
                        string nfn;
                        if (file != null)
                        {
                            nfn = Guid.NewGuid().ToString().ToUpper() + Path.GetExtension(file);
                            await PELTAVIAObjetServiceManager.Instance.UploadFileToContainerAsync(file, nfn, PELTAVIAObjetServiceManager.SelviMexDataContainer, new Progress<long>((long finishedBytes) => { }));
                            data.Properties.Set<string>("Title.CoverImage", nfn);
                        }
                        else if (container != null && blob != null)
                        {
                            nfn = Guid.NewGuid().ToString().ToUpper() + Path.GetExtension(blob);
                            await CopyBlobAsync(container, PELTAVIAObjetServiceManager.SelviMexDataContainer, blob, nfn);
                            data.Properties.Set<string>("Title.CoverImage", nfn);
                        }
                        else
                        {
                            nfn = Guid.NewGuid().ToString().ToUpper() + ".jpg";
                            await CopyBlobAsync(platformdata, PELTAVIAObjetServiceManager.SelviMexDataContainer, "selvimex_socialstory_1.jpg", nfn);
                            data.Properties.Set<string>("Title.CoverImage", nfn);
                        }

                        data.Properties.Set<string>("Document.EditingMode", "Social");
                        data.Properties.Set<string>("Comment.HasComment", "True");
                        data.Properties.Set<string>("Title.Text", string.IsNullOrEmpty(title) ? "오브제 소셜북" : title);
                        data.Properties.Set<string>("Abstract.Text", string.IsNullOrEmpty(description) ? "소셜 피드 형식의 오브제 소셜북입니다." : description);
                        DataItem viewdata = new DataItem()
                        {
                            Guid = Guid.NewGuid().ToString().ToUpper(),
                            Name = "ViewSection",
                            Properties = new Properties(),
                            Items = new List<DataItem>()
                        };
                        data.Items.Add(viewdata);
                    }
                    break;
                default:
                    break;
            }
            // Each preset book gets a new UpdateFlag Guid and a local-time update timestamp.
            data.Properties.Set<string>("Control.UpdateFlag", Guid.NewGuid().ToString().ToUpper());
            data.Properties.Set<string>("Control.UpdateTimestamp", DateTime.Now.ToString("O"));

            string contentstring = JsonDataController.GetJSONStringFromData(data);
            // The whole document JSON is traced before upload.
            Trace.WriteLine("contentstring =" + contentstring);
            // The upload must succeed before any entity exists. Otherwise null is returned.
            if (await PELTAVIAObjetServiceManager.Instance.UploadStringToContainerAsync(contentstring, selvimexguid, PELTAVIAObjetServiceManager.SelviMexDataContainer))
            {
                if (userEntity != null)
                {
                    // BookMode keeps the requested bookkind, for example MyMemoBook, while
                    // BookKind and MDXKind below take the editing mode, for example TimeLine.
                    newentity = new SelviMexDataEntity(data.Guid, userEntity.RowKey)
                    {
                        BookMode = bookkind,
                        DocumentCreationTimeStamp = DateTimeOffset.UtcNow,
                        MicroDocumentGuid = selvimexguid,
                        TitleText = data.Properties.Get("Title.Text") as string,
                        AbstractText = data.Properties.Get("Abstract.Text") as string,
                        ContentLength = data.Properties.Get("Control.TotalDataSize") as string

                    };
                    newentity.AccessLevel = "PrivateAuth";
                    // Only the home page book becomes PublicAuth. Every other kind stays
                    // PrivateAuth.
                    if (bookkind == "MyHomePageBook")
                    {
                        newentity.AccessLevel = "PublicAuth";
                    }
                    newentity.MicroDocumentGuid = data.Guid;
                    newentity.MicroDocumentBloBName = selvimexguid;
                    newentity.BookKind = data.Properties.Get("Document.EditingMode") as string;
                    newentity.MDXKind = data.Properties.Get("Document.EditingMode") as string;
                    newentity.CoverImage = data.Properties.Get("Title.CoverImage") as string;
                    newentity.TitleText = data.Properties.Get("Title.Text") as string;
                    newentity.AbstractText = data.Properties.Get("Abstract.Text") as string;

                    // Rows are written only after the entity save succeeds. SaveOnDBAsync finds
                    // the ViewSection and saves its children from Index 1.
                    if (await PELTAVIAObjetServiceManager.Instance.SaveSelviMexDataEntityAsync(newentity))
                    {
                        await SaveOnDBAsync(newentity, data);
                    }
                }
            }
            // Null when the upload failed or no user was given. Otherwise the built entity, even
            // when its save returned false.
            return newentity;
        }


    }
}
