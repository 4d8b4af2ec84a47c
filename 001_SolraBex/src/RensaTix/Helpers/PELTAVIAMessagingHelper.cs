/*
 * Sends a message from the signed-in user by saving a message entity to table storage, after first
 * uploading any attached files to a blob container. The message text is split across the Content
 * and ContentMore columns. Each attached file gets a new blob name and a metadata record, and
 * those records are stored as JSON in ContentData. The method returns true only when the final
 * save reports success. It returns false when there is no current user, when the text has 64000 or
 * more characters, or when any exception occurs along the way.
 */
using DravaRen.Data;
using DravaRen.Helpers;
using VelleRio.CloudService.Azure.CloudServices;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using VelleRio.CloudService.Azure.TableDataEntity;
using System.Threading.Tasks;
using System.IO;

namespace RensaTix.Helpers
{
    public class PELTAVIAMessagingHelper
    {
        private PELTAVIAMessagingHelper() { }

        private static readonly Lazy<PELTAVIAMessagingHelper> instanceHolder
                            = new Lazy<PELTAVIAMessagingHelper>(
                            () => new PELTAVIAMessagingHelper());


        public static PELTAVIAMessagingHelper Instance => instanceHolder.Value;


        /// <summary>
        /// The most characters stored in one content column; the two columns together hold less
        /// than twice this many.
        /// </summary>
        private const int msgsizelimit = 32000;

        /// <summary>
        /// The action receives the file's 1-based number, the file count and the fraction of that
        /// file uploaded. For example, after 5000 of 10000 bytes of the second of three files it
        /// reports (2, 3, 0.5).
        /// </summary>
        public async Task<bool> SendSimpleMessageAsync(string msgkind, string status, string tokind, string to, string message, string messagecontent, string messagecontentkind = "Text", string? axiobjetkind = null, string? axiobjetguid = null, DateTimeOffset? duration = null, List<string> files = null, Action<int, int, double> action = null)
        {
            bool result = false;
            try
            {
                var myuser = GlobalParameters.Instance.UserEntity;
                if (myuser != null)
                {
                    // Each message is created with a new uppercase GUID and msgkind.
                    var msg = new PELTAVIAMessageDataItemEntity(Guid.NewGuid().ToString().ToUpper(), msgkind);
                    msg.Status = status;
                    msg.Sender = myuser.RowKey;

                    msg.SenderKind = "PELTAVIAUser";

                    msg.Receiver = to;
                    msg.ReceiverKind = tokind;
                    msg.Title = message;
                    // Content is only set for text shorter than 64000 characters. Longer text does
                    // not fit the two columns, so nothing is saved and false is returned. Example:
                    // 40000 characters gives Content 0–31999 and ContentMore the last 8000. A null
                    // messagecontent throws and is caught below, returning false.
                    if (messagecontent.Length < 64000)
                    {
                        msg.Content = messagecontent.Substring(0, messagecontent.Length < msgsizelimit ? messagecontent.Length : msgsizelimit);
                        if (messagecontent.Length > msgsizelimit)
                        {
                            msg.ContentMore = messagecontent.Substring(msgsizelimit, messagecontent.Length - msgsizelimit);
                        }
                        msg.ContentKind = messagecontentkind;
                    }
                    else
                    {
                        return false;
                    }
                    msg.PELTAVIAObjetGuid = axiobjetguid;
                    msg.PELTAVIAObjetKind = axiobjetkind;
                    msg.LinkPELTAVIAMsgGuid = "Root";
                    if (duration != null)
                    {
                        msg.DurationTimeStamp = duration;
                    }

                    // With a null file list, ContentData and ContentDataKind are left unset.
                    if (files != null)
                    {
                        // One parent record with a UTC timestamp collects one child record for
                        // each file.
                        DataItem data = new DataItem
                        {
                            Guid = Guid.NewGuid().ToString().ToUpper(),
                            Name = "MessageContentData",
                            Properties = new DravaRen.Data.Properties(),
                            Items = new List<DataItem>()
                        };
                        data.Properties.Set<string>("Timestamp", DateTimeOffset.UtcNow.ToString());
                        foreach(var file in files)
                        {
                            DataItem newdata = new DataItem
                            {
                                Guid = Guid.NewGuid().ToString().ToUpper(),
                                Name = "MessageContentData",
                                Properties = new DravaRen.Data.Properties(),
                                Items = new List<DataItem>()
                            };
                            // The blob gets a new uppercase GUID name with the original extension,
                            // kept as BlobName, while FileName keeps the local name for display.
                            var filename = Guid.NewGuid().ToString().ToUpper() + Path.GetExtension(file);
                            var finfo = new FileInfo(file);
                            var filesize = finfo.Length;
                            newdata.Properties.Set<string>("FileName", Path.GetFileName(file));
                            newdata.Properties.Set<string>("FileSize", filesize.ToString());
                            newdata.Properties.Set<string>("BlobContainer", PELTAVIAObjetServiceManager.PELTAVIAMessageDataContainer);
                            newdata.Properties.Set<string>("BlobName", filename);
                            // The file number comes from IndexOf, so a path listed twice reports
                            // the number of its first entry. A progress report for a zero-byte
                            // file divides by zero, so its fraction is not a finite number.
                            var progress = new Progress<long>(finishedBytes => action?.Invoke(files.IndexOf(file) + 1, files.Count, (double)finishedBytes / filesize));

                            // Uploads run one at a time; if one throws, later files are skipped
                            // and nothing is saved, and blobs already uploaded are not removed
                            // here.
                            await PELTAVIAObjetServiceManager.Instance.UploadFileToContainerAsync(file, filename, PELTAVIAObjetServiceManager.PELTAVIAMessageDataContainer, progress);

                            data.Items.Add(newdata);
                        }
                        msg.ContentDataKind = "FileData";
                        msg.ContentData = JsonDataController.GetJSONStringFromData(data);
                    }
                    // The save runs whether or not files were attached, and its result becomes the
                    // return value.
                    result = await PELTAVIAObjetServiceManager.Instance.SaveTableDataAsync(msg);

                }
            }
            catch (Exception ex) {
                // Exceptions are logged with the inner message and the stack trace, and result
                // stays false.
                Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
            }
            return result;
        }
    }
}
