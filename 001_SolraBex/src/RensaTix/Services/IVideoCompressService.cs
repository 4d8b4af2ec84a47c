/*
 * Contract for extracting a thumbnail stream at a usecond position and compressing a video file to
 * given dimensions and bitrate.
 */
using RensaTix.Helpers;
using Microsoft.Maui.Graphics;

namespace RensaTix.Services;

public interface IVideoCompressService
{
    Stream GenerateThumbnailImageStream(string url, long usecond);

    bool CompressVideo(string inputFilePath, string outputFilePath, int width, int height, int bitrate);
}
