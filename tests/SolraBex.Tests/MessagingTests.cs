/*
 * Sends one message with two attachments written to a temp folder, then checks the saved message
 * row, the attachment list kept in its content, the uploaded blob bytes and the upload progress. A
 * second send that names a nonexistent file is expected to return false. The sender is set as the
 * global user on the main thread just before the send. A kind made from a new guid keeps this
 * message apart from rows left by other runs.
 */
using DravaRen.Data;
using DravaRen.Helpers;
using RensaTix.Helpers;
using SolraBex.Host;
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;

namespace SolraBex.Tests
{
    /// <summary>
    /// PELTAVIAMessagingHelper: a message row saved with its attachments uploaded.
    /// </summary>
    public class MessagingTests
    {
        [Fact]
        public async Task SendsAMessageWithItsAttachmentsUploaded()
        {
            await Storage.ReadyAsync();
            // kind becomes the message's partition key, so the lookup below finds only this
            // message; folder is a fresh temp directory that holds the attachments.
            string kind = "Msg" + Storage.NewGuid(), folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Storage.NewGuid())).FullName;
            string[] files = { Path.Combine(folder, "note.txt"), Path.Combine(folder, "photo.png") };
            File.WriteAllText(files[0], "See the photo.");
            File.WriteAllBytes(files[1], TestBlobs.Png(20, 10));
            var sender = new PELTAVIAPlatformUserSignInItemEntity { PartitionKey = "PELTAVIAUser", RowKey = Storage.NewGuid() };
            // Each report holds the number of the file being uploaded, the file count and the
            // fraction done; the asserts below show files are counted from 1.
            var progress = new List<(int File, int Files, double Done)>();

            // On the main thread, so the upload progress comes back there, in order.
            bool sent = await PlatformServices.RunOnMainThreadAsync(() =>
            {
                // The saved message's Sender must equal sender.RowKey, so the helper reads the
                // sender from this global user entity.
                GlobalParameters.Instance.UserEntity = sender;
                return PELTAVIAMessagingHelper.Instance.SendSimpleMessageAsync(kind, "Sent", "PELTAVIAUser", "RECEIVER", "Hello", "Body", files: files.ToList(), action: (file, count, done) => progress.Add((file, count, done)));
            });
            // A second, empty trip through the main thread lets progress reports already queued
            // there run before the asserts read the list.
            await PlatformServices.RunOnMainThreadAsync(() => Task.CompletedTask);

            Assert.True(sent);
            var msg = await PELTAVIAObjetServiceManager.Instance.GetTableDataItemAsync<PELTAVIAMessageDataItemEntity>(e => e.PartitionKey == kind);
            // Tuples compare all seven fields at once; ContentKind "Text" and ContentDataKind
            // "FileData" are what a message with attachments is expected to carry.
            Assert.Equal(("Sent", sender.RowKey, "RECEIVER", "Hello", "Body", "Text", "FileData"), (msg.Status, msg.Sender, msg.Receiver, msg.Title, msg.Content, msg.ContentKind, msg.ContentDataKind));
            var attachments = JsonDataController.LoadDataFromJSON<DataItem>(msg.ContentData).Items;
            // Attachments keep the order of the files list, which lets the loop below pair them by
            // index.
            Assert.Equal(new[] { "note.txt", "photo.png" }, attachments.Select(a => a.Properties.Get("FileName") as string));
            for (int i = 0; i < files.Length; i++)
                Assert.Equal(File.ReadAllBytes(files[i]), await TestBlobs.ReadAsync(attachments[i].Properties.Get("BlobContainer") as string, attachments[i].Properties.Get("BlobName") as string));
            // With two files, file 1 must reach 1.0 at some point, and the last report must be
            // file 2 of 2 fully done.
            Assert.Contains((1, 2, 1.0), progress);
            Assert.Equal((2, 2, 1.0), progress[^1]);

            Assert.False(await PELTAVIAMessagingHelper.Instance.SendSimpleMessageAsync(kind, "Sent", "PELTAVIAUser", "RECEIVER", "Lost", "Body", files: new List<string> { Path.Combine(folder, "missing.txt") }));
        }
    }
}
