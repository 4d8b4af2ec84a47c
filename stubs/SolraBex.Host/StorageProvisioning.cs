// Stand-in for the cloud account's set-up, which the program expects to find done: creates every
// table that PELTAVIAObjetServiceManager's table map names, and the blob containers it names, in
// the account that the SOLRABEX_STORAGE setting points at (Azurite here), and the stock covers
// that SelviMexHelper copies or names, each a blank placeholder (the app's noimage.jpg). The map
// is private, so it is read by reflection.
using System.Reflection;
using Azure.Data.Tables;
using Azure.Storage.Blobs;
using VelleRio.CloudService.Azure.CloudServices;

namespace SolraBex.Host
{
    public static class StorageProvisioning
    {
        public static async Task ProvisionAsync()
        {
            string storage = Environment.GetEnvironmentVariable(PELTAVIAObjetServiceManager.StorageSetting)
                ?? throw new InvalidOperationException($"{PELTAVIAObjetServiceManager.StorageSetting} is not set");
            var map = (Dictionary<Type, string>)typeof(PELTAVIAObjetServiceManager)
                .GetField("s_tableNameMap", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var tables = new TableServiceClient(storage);
            foreach (string table in map.Values)
                await tables.CreateTableIfNotExistsAsync(table);
            var blobs = new BlobServiceClient(storage);
            foreach (var field in typeof(PELTAVIAObjetServiceManager).GetFields(BindingFlags.Public | BindingFlags.Static)
                         .Where(f => f.FieldType == typeof(string) && f.Name.EndsWith("Container")))
                await blobs.GetBlobContainerClient((string)field.GetValue(null)).CreateIfNotExistsAsync();
            var placeholder = BinaryData.FromStream(typeof(StorageProvisioning).Assembly.GetManifestResourceStream("noimage.jpg"));
            var stock = new Dictionary<string, string[]>
            {
                ["platformdata"] = new[] { "selvimex_shortstory.jpg", "selvimex_story_1.jpg", "selvimex_timeline_1.jpg", "selvimex_socialstory_1.jpg" },
                ["commondatacontainer"] = new[] { "CO_selvimexhp.jpg", "CO_selvimexhp_profile.jpg", "CO_selvimexstory.jpg", "CO_selvimexmemo.jpg" },
            };
            foreach (var (container, names) in stock)
            {
                var client = blobs.GetBlobContainerClient(container);
                await client.CreateIfNotExistsAsync();
                foreach (string name in names)
                    await client.GetBlobClient(name).UploadAsync(placeholder, true);
            }
        }
    }
}
