/*
 * Resizes encoded image bytes on Windows in three steps: it decodes them with a WinRT
 * BitmapDecoder, computes target dimensions that keep the aspect ratio, and re-encodes through a
 * transcoding BitmapEncoder into an in-memory stream that is read back as a byte array.
 */
using Microsoft.Maui.Graphics.Platform;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;

namespace SolraBex.Platforms.Windows;

public class ImageResizer : Services.IImageResizer
{
    public async Task<byte[]> ResizeImageAsync(byte[] imageData, float width, float height)
    {
        using MemoryStream imageStream = new MemoryStream(imageData);
        IRandomAccessStream randomAccessStream = imageStream.AsRandomAccessStream();

        var decoder = await BitmapDecoder.CreateAsync(randomAccessStream);

        float originalWidth = decoder.PixelWidth;
        float originalHeight = decoder.PixelHeight;

        float newWidth = originalWidth,
            newHeight = originalHeight;
        // The longer side is set to width and the other side is scaled in proportion. For example,
        // 4000x3000 with width 1000 gives 1000x750, and 3000x4000 gives 750x1000. Square images
        // take this branch.
        if (originalWidth >= originalHeight)
        {
            newWidth = width;
            newHeight = width * (originalHeight / originalWidth);
        }
        else
        {
            newHeight = width;
            newWidth = width * (originalWidth / originalHeight);
        }

        // Images smaller than both bounds keep their size, so 800x600 with 1024x1024 bounds is not
        // enlarged.
        if (originalWidth < width && originalHeight < height)
        {
            newWidth = originalWidth;
            newHeight = originalHeight;
        }

        using var result = new InMemoryRandomAccessStream();
        // Transcoding from the decoder keeps the source format, and the scaled sizes are truncated
        // to whole pixels.
        var encoder = await BitmapEncoder.CreateForTranscodingAsync(result, decoder);

        encoder.BitmapTransform.InterpolationMode = BitmapInterpolationMode.Linear;
        encoder.BitmapTransform.ScaledHeight = (uint)newHeight;
        encoder.BitmapTransform.ScaledWidth = (uint)newWidth;

        await encoder.FlushAsync();

        // Rewinds after flushing so the read starts at the beginning of the encoded data.
        result.Seek(0);

        var outputBytes = new byte[result.Size];
        await result.ReadAsync(outputBytes.AsBuffer(), (uint)result.Size, InputStreamOptions.None);

        return outputBytes;
    }
}
