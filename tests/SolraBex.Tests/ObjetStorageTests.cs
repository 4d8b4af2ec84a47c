/*
 * Saves table rows for an objet and for its items, fuel and users through the shared objet service
 * manager. Each row is then read back by every lookup the manager offers and deleted, after which
 * the lookups must find nothing. Keys and field values come from new guids, so rows left by other
 * runs don't match. Each test awaits Storage.ReadyAsync first, so storage is up before the first
 * call.
 */
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;

namespace SolraBex.Tests
{
    public class ObjetStorageTests
    {
        static PELTAVIAObjetServiceManager Manager => PELTAVIAObjetServiceManager.Instance;

        [Fact]
        public async Task ObjetIsFoundByEachKeyAndFieldThenDeleted()
        {
            await Storage.ReadyAsync();
            // g is the same value as guid and serves as the suffix that makes each searchable
            // field unique.
            string owner = Storage.NewGuid(), guid = Storage.NewGuid(), g = guid;
            var start = new DateTimeOffset(2026, 3, 1, 9, 0, 0, TimeSpan.Zero);
            // A random point between -61 and -60 latitude and 150 and 151 longitude keeps the
            // small location boxes below from catching other runs' rows.
            double lat = -60 - Random.Shared.NextDouble(), lng = 150 + Random.Shared.NextDouble();
            var objet = new PELTAVIAObjetDataEntity
            {
                PartitionKey = owner, RowKey = guid, CreatorGuid = "cr-" + g, Kind = "Shop", AXIUIGuid = "ui-" + g, AccessControlOwner = "ac-" + g,
                PELTAVIAObjetCode = "oc-" + g, GCStatus = "Active", CenterLat = lat, CenterLng = lng, TimestampStart = start, RegitserationTimeStamp = start,
            };
            // CreatorGuid, Kind, AXIUIGuid, AccessControlOwner and PELTAVIAObjetCode each get
            // their own lookup below, and both timestamps are set to start for the time filters.
            Assert.True(await Manager.SavePELTAVIAObjetDataEntityAsync(objet));

            // The call without arguments lists all objets; Contains is used because other rows may
            // be in the table.
            Assert.Contains(await Manager.GetPELTAVIAObjetDataEntityAsync(), o => o.RowKey == guid);
            // With one argument the lookup goes by row key alone and returns the owner partition;
            // with two it takes the row key and then the owner.
            Assert.Equal(owner, (await Manager.GetPELTAVIAObjetDataEntityAsync(guid))?.PartitionKey);
            Assert.Equal("Shop", (await Manager.GetPELTAVIAObjetDataEntityAsync(guid, owner))?.Kind);
            Assert.Equal(guid, Assert.Single(await Manager.GetPELTAVIAObjetDataEntityByCreatorAsync(objet.CreatorGuid)).RowKey);
            // Kind is matched exactly within the owner's partition, so "Park" finds nothing.
            Assert.Single(await Manager.GetPELTAVIAObjetDataEntityByKindAsync(owner, "Shop"));
            Assert.Empty(await Manager.GetPELTAVIAObjetDataEntityByKindAsync(owner, "Park"));
            Assert.Equal(guid, (await Manager.GetPELTAVIAObjetDataEntityByAXIUIGuidAsync(objet.AXIUIGuid, owner))?.RowKey);
            Assert.Single(await Manager.GetPELTAVIAObjetDataEntityByOwnerGuidAsync(owner));
            Assert.Single(await Manager.GetPELTAVIAObjetDataEntityByOwnerGuidAsync(owner, objet.AccessControlOwner));
            // The DateTime overload keeps rows whose time is strictly after the given one: a
            // minute before start matches, start itself does not.
            Assert.Single(await Manager.GetPELTAVIAObjetDataEntityByOwnerGuidAsync(owner, start.UtcDateTime.AddMinutes(-1)));
            Assert.Empty(await Manager.GetPELTAVIAObjetDataEntityByOwnerGuidAsync(owner, start.UtcDateTime));
            // GetObjectsSinceAsync includes a row stamped exactly at the given time, unlike the
            // overload above, and drops it once the time is a minute later.
            Assert.Single(await Manager.GetObjectsSinceAsync(owner, start.UtcDateTime));
            Assert.Empty(await Manager.GetObjectsSinceAsync(owner, start.UtcDateTime.AddMinutes(1)));
            Assert.Equal(guid, Assert.Single(await Manager.GetPELTAVIAObjetDataEntityByPELTAVIAObjetCodeAsync(objet.PELTAVIAObjetCode)).RowKey);
            // A box of ±0.001 degrees around the point, for example -60.401 to -60.399 when lat is
            // -60.4, must contain the objet.
            Assert.Contains(await Manager.GetPELTAVIAObjetDataEntityByLocationAsync(lat - 0.001, lat + 0.001, lng - 0.001, lng + 0.001), o => o.RowKey == guid);
            // This box lies wholly above the point's latitude, so the objet must be outside it.
            Assert.DoesNotContain(await Manager.GetPELTAVIAObjetDataEntityByLocationAsync(lat + 0.001, lat + 0.002, lng - 0.001, lng + 0.001), o => o.RowKey == guid);

            // Deleting is checked by the row key lookup and the owner lookup both coming back
            // empty.
            Assert.True(await Manager.DeletePELTAVIAObjetDataEntityAsync(objet));
            Assert.Null(await Manager.GetPELTAVIAObjetDataEntityAsync(guid));
            Assert.Empty(await Manager.GetPELTAVIAObjetDataEntityByOwnerGuidAsync(owner));
        }

        [Fact]
        public async Task ObjetItemsAreSavedFoundAndDeleted()
        {
            await Storage.ReadyAsync();
            string objet = Storage.NewGuid(), guid = Storage.NewGuid();
            // An item row uses the objet's guid as its partition key and its own guid as its row
            // key.
            var item = new PELTAVIAObjetItemDataEntity { PartitionKey = objet, RowKey = guid };
            Assert.True(await Manager.SavePELTAVIAObjetItemDataEntityAsync(item));

            // The item lookup by row key alone returns the objet guid as its partition.
            Assert.Equal(objet, (await Manager.GetPELTAVIAObjetItemDataEntityAsync(guid))?.PartitionKey);
            Assert.Equal(guid, Assert.Single(await Manager.GetPELTAVIAObjetItemDataEntityByPELTAVIAObjetGuidAsync(objet)).RowKey);

            Assert.True(await Manager.DeletePELTAVIAObjetItemDataEntityAsync(item));
            Assert.Null(await Manager.GetPELTAVIAObjetItemDataEntityAsync(guid));
            Assert.Empty(await Manager.GetPELTAVIAObjetItemDataEntityByPELTAVIAObjetGuidAsync(objet));
        }

        [Fact]
        public async Task ObjetFuelIsSavedFoundAndDeleted()
        {
            await Storage.ReadyAsync();
            string objet = Storage.NewGuid(), guid = Storage.NewGuid();
            var fuel = new PELTAVIAObjetFuelDataEntity { PartitionKey = objet, RowKey = guid };
            Assert.True(await Manager.SavePELTAVIAObjetFuelDataEntityAsync(fuel));

            // Fuel is looked up by the objet guid, its partition, and returns the one fuel row;
            // the ByRowkey lookup goes the other way.
            Assert.Equal(guid, (await Manager.GetPELTAVIAObjetFuelDataEntityAsync(objet))?.RowKey);
            Assert.Equal(objet, (await Manager.GetPELTAVIAObjetFuelDataEntityByRowkeyAsync(guid))?.PartitionKey);

            Assert.True(await Manager.DeletePELTAVIAObjetFuelDataEntityAsync(fuel));
            Assert.Null(await Manager.GetPELTAVIAObjetFuelDataEntityAsync(objet));
        }

        [Fact]
        public async Task ObjetUsersAreSavedFoundAndDeleted()
        {
            await Storage.ReadyAsync();
            string objet = Storage.NewGuid(), user = Storage.NewGuid();
            // The link row is keyed by objet and user, and UserKind is what the three-argument
            // lookup filters on.
            var link = new PELTAVIAObjetUserDataEntity { PartitionKey = objet, RowKey = user, UserKind = "Owner" };
            Assert.True(await Manager.SavePELTAVIAObjetUserDataEntityAsync(link));

            Assert.Equal(objet, (await Manager.GetPELTAVIAObjetUserDataEntityAsync(user))?.PartitionKey);
            Assert.NotNull(await Manager.GetPELTAVIAObjetUserDataEntityAsync(objet, user, "Owner"));
            // The same objet and user with a different UserKind finds nothing.
            Assert.Null(await Manager.GetPELTAVIAObjetUserDataEntityAsync(objet, user, "Guest"));
            Assert.Equal(user, Assert.Single(await Manager.GetPELTAVIAObjetUserDataEntityByPELTAVIAObjetGuidAsync(objet)).RowKey);

            Assert.True(await Manager.DeletePELTAVIAObjetUserDataEntityAsync(link));
            Assert.Empty(await Manager.GetPELTAVIAObjetUserDataEntityByPELTAVIAObjetGuidAsync(objet));
        }
    }
}
