/*
 * Test helpers that put, check and read blobs through a BlobContainerClient built on each call
 * from the connection string in the environment variable that StorageSetting names. PutAsync
 * creates the container when it is absent, overwrites any existing blob, then sets metadata in a
 * second request. Png draws a one-colour bitmap and encodes it, and SizeOf decodes a picture file
 * to report its pixel size.
 */
using Azure.Storage.Blobs;
using SkiaSharp;
using VelleRio.CloudService.Azure.CloudServices;

namespace SolraBex.Tests
{
    /// <summary>
    /// Blobs and pictures the tests put in place themselves, in the account the storage setting names.
    /// </summary>
    public static class TestBlobs
    {
        static BlobContainerClient Container(string container) =>
            new BlobServiceClient(Environment.GetEnvironmentVariable(PELTAVIAObjetServiceManager.StorageSetting)).GetBlobContainerClient(container);

        public static async Task PutAsync(string container, string blob, byte[] data, IDictionary<string, string> metadata = null)
        {
            var client = Container(container);
            await client.CreateIfNotExistsAsync();
            // Upload and metadata are separate requests; metadata is only set when the caller
            // passes a dictionary.
            await client.GetBlobClient(blob).UploadAsync(new BinaryData(data), overwrite: true);
            if (metadata != null)
                await client.GetBlobClient(blob).SetMetadataAsync(metadata);
        }

        /// <summary>
        /// A null or empty blob name gives false without any request to storage.
        /// </summary>
        public static async Task<bool> ExistsAsync(string container, string blob) =>
            !string.IsNullOrEmpty(blob) && (await Container(container).GetBlobClient(blob).ExistsAsync()).Value;

        public static async Task<byte[]> ReadAsync(string container, string blob) =>
            (await Container(container).GetBlobClient(blob).DownloadContentAsync()).Value.Content.ToArray();

        /// <summary>
        /// A PNG picture of the given size, in one colour.
        /// </summary>
        public static byte[] Png(int width, int height, SKColor? colour = null)
        {
            using var bitmap = new SKBitmap(width, height);
            // Erase fills every pixel with the colour, SteelBlue when none is given.
            bitmap.Erase(colour ?? SKColors.SteelBlue);
            using var image = SKImage.FromBitmap(bitmap);
            return image.Encode(SKEncodedImageFormat.Png, 100).ToArray();
        }

        public static SKSizeI SizeOf(string file)
        {
            // Decodes the picture file at the given path; only its width and height are kept.
            using var bitmap = SKBitmap.Decode(file);
            return new SKSizeI(bitmap.Width, bitmap.Height);
        }
    }
}
