/*
 * Platform-neutral contract for resizing encoded image bytes to a target width and height.
 */
namespace SolraBex.Services;

public interface IImageResizer
{
    Task<byte[]> ResizeImageAsync(byte[] imageData, float width, float height);
}
