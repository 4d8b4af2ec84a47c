/*
 * Covers three chat tables behind the service manager. Chat entries use the object as partition
 * key and the chat as row key. Chat items use the chat as partition key and the item as row key,
 * and carry a registration timestamp. Chat users use the object as partition key and the user as
 * row key, and carry a kind. Each test saves rows, reads them through every lookup, deletes them
 * and checks the result.
 */
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;

namespace SolraBex.Tests
{
    public class ChatStorageTests
    {
        /// <summary>
        /// Every test goes through this one shared instance.
        /// </summary>
        static PELTAVIAObjetServiceManager Manager => PELTAVIAObjetServiceManager.Instance;

        [Fact]
        public async Task ChatsAreSavedFoundAndDeleted()
        {
            await Storage.ReadyAsync();
            string objet = Storage.NewGuid(), chat = Storage.NewGuid();
            var entity = new PELTAVIAObjetChatDataEntity { PartitionKey = objet, RowKey = chat };
            Assert.True(await Manager.SavePELTAVIAObjetChatDataEntityAsync(entity));

            // Lookup by the chat row key alone returns the row with its object partition.
            Assert.Equal(objet, (await Manager.GetPELTAVIAObjetChatDataEntityAsync(chat))?.PartitionKey);
            Assert.Equal(chat, Assert.Single(await Manager.GetPELTAVIAObjetChatDataEntityByPELTAVIAObjetGuidAsync(objet)).RowKey);

            Assert.True(await Manager.DeletePELTAVIAObjetChatDataEntityAsync(entity));
            Assert.Null(await Manager.GetPELTAVIAObjetChatDataEntityAsync(chat));
        }

        [Fact]
        public async Task ChatItemsAreListedAllAndSinceATime()
        {
            await Storage.ReadyAsync();
            string chat = Storage.NewGuid(), early = Storage.NewGuid(), late = Storage.NewGuid();
            // Fixed UTC reference time. The early item is registered one second before it.
            var at = new DateTimeOffset(2026, 4, 1, 10, 0, 0, TimeSpan.Zero);
            Assert.True(await Manager.SavePELTAVIAObjetChatItemDataEntityAsync(new() { PartitionKey = chat, RowKey = early, RegitserationTimeStamp = at.AddSeconds(-1) }));
            var item = new PELTAVIAObjetChatItemDataEntity { PartitionKey = chat, RowKey = late, RegitserationTimeStamp = at };
            Assert.True(await Manager.SavePELTAVIAObjetChatItemDataEntityAsync(item));

            Assert.Equal(chat, (await Manager.GetPELTAVIAObjetChatItemDataEntityAsync(late))?.PartitionKey);
            Assert.Equal(2, (await Manager.GetPELTAVIAObjetChatItemDataEntityByPELTAVIAObjetGuidAsync(chat)).Count);
            // The since-time overload called with at returns only the late item, whose timestamp
            // equals at. So the bound includes at, and the item one second earlier is left out.
            Assert.Equal(late, Assert.Single(await Manager.GetPELTAVIAObjetChatItemDataEntityByPELTAVIAObjetGuidAsync(chat, at)).RowKey);

            // Only the late item is deleted. The early item stays in the chat partition.
            Assert.True(await Manager.DeletePELTAVIAObjetChatItemDataEntityAsync(item));
            Assert.Null(await Manager.GetPELTAVIAObjetChatItemDataEntityAsync(late));
        }

        [Fact]
        public async Task ChatUsersAreFoundByObjetUserAndKindThenDeleted()
        {
            await Storage.ReadyAsync();
            string objet = Storage.NewGuid(), user = Storage.NewGuid();
            var entity = new PELTAVIAObjetChatUserDataEntity { PartitionKey = objet, RowKey = user, UserKind = "Member" };
            Assert.True(await Manager.SavePELTAVIAObjetChatUserDataEntityAsync(entity));

            Assert.Equal(objet, (await Manager.GetPELTAVIAObjetChatUserDataEntityAsync(user))?.PartitionKey);
            Assert.Equal(user, Assert.Single(await Manager.GetPELTAVIAObjetChatUserDataEntityByPELTAVIAObjetGuidAsync(objet)).RowKey);
            // The three-argument lookup also matches on UserKind: Member finds the row and Guest
            // gives null.
            Assert.NotNull(await Manager.GetPELTAVIAObjetChatUserDataEntityAsync(objet, user, "Member"));
            Assert.Null(await Manager.GetPELTAVIAObjetChatUserDataEntityAsync(objet, user, "Guest"));

            Assert.True(await Manager.DeletePELTAVIAObjetChatUserDataEntityAsync(entity));
            // After the delete, the object's partition lists no users.
            Assert.Empty(await Manager.GetPELTAVIAObjetChatUserDataEntityByPELTAVIAObjetGuidAsync(objet));
        }
    }
}
