/*
 * Copies user-picked files into the app cache and rescales images with Microsoft.Maui.Graphics
 * PlatformImage, either to a cap on the longer side, to a given width and height, or stretched to
 * exact dimensions. Each method decodes from a file or stream and writes the result to a file or a
 * MemoryStream. Apart from the retry in LoadFileAsync, errors are swallowed: GetSize then returns
 * an empty Size and the stream-returning Convert returns null.
 */
using System;
using System.IO;

using Microsoft.Maui.Storage;
using System.Threading.Tasks;
using SkiaSharp;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Platform;

namespace SelviMex.Helpers
{
    public class ResizeImage
    {
        /// <summary>
        /// Returns the cache path of a copy of the picked file. It first copies through the
        /// picker's own stream; if any step of that throws, it retries by opening FullPath
        /// directly, and an exception in the retry reaches the caller.
        /// </summary>
        public static async Task<String> LoadFileAsync(FileResult file)
        {

            // The cached copy keeps the picked file's name, so picking two files with the same
            // name targets the same cache path; the later pick replaces the earlier copy.
            var newFile = Path.Combine(FileSystem.CacheDirectory, file.FileName);

            try
            {
                System.Diagnostics.Trace.WriteLine("newFile = " + file.FullPath + " Exists= " + File.Exists (file.FullPath ) +" =>" + newFile);
                using (var stream = await file.OpenReadAsync())
                using (System.IO.FileStream newStream = System.IO.File.Create(newFile))
                {
                    // Rewinds in case the stream was already read. On a stream that cannot seek
                    // this throws NotSupportedException, which sends control to the FullPath retry
                    // below.
                    stream.Position = 0;
                    await stream.CopyToAsync(newStream);
                    await newStream.FlushAsync();
                }
            }
            catch (Exception)
            {
                // File.Create truncates whatever the first attempt partly wrote, so the retry
                // starts from an empty file.
                using (System.IO.FileStream inStream = System.IO.File.OpenRead(file.FullPath))
                using (System.IO.FileStream newStream = System.IO.File.Create(newFile))
                {
                    inStream.Position = 0;
                    await inStream.CopyToAsync(newStream);
                    await newStream.FlushAsync();
                }
            }
            return newFile;
        }



        /// <summary>
        /// Runs synchronously despite being async, since nothing is awaited. A missing or
        /// undecodable file yields a default Size of 0 by 0, so callers should test for zero rather
        /// than catch.
        /// </summary>
        public static async Task<Size> GetSize(string inputPath)
        {
            try
            {
                using (System.IO.FileStream stream = System.IO.File.OpenRead(inputPath))
                {
                    var inputImage = PlatformImage.FromStream(stream);

                    if (inputImage != null)
                    {
                        return new Size { Width = inputImage.Width, Height = inputImage.Height };
                    }
                }
            }
            catch (Exception) { }
            return new Size();
        }


        /// <summary>
        /// The input stream is left open; the caller keeps ownership and must dispose it.
        /// </summary>
        public static async Task Convert(System.IO.Stream input, string outputPath, int longside)
        {
            try
            {
                using (System.IO.FileStream stream = System.IO.File.Create(outputPath))
                {

                    var inputImage = Microsoft.Maui.Graphics.Platform.PlatformImage.FromStream(input);
                    if (inputImage != null)
                    {
                        // Downsize keeps the aspect ratio so the longer side becomes longside,
                        // e.g. 4000x3000 with 1000 gives 1000x750.
                        inputImage.Downsize(longside, true).Save(stream);

                    }
                }

            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns the resized image in a new MemoryStream, or null on any failure. After Save the
        /// position is at the end of the stream, so a caller must set Position to 0 before reading
        /// and must dispose the stream.
        /// </summary>
        public static async Task<System.IO.Stream> Convert(string inputPath, double width, double height)
        {

            try
            {
                using (System.IO.FileStream stream = System.IO.File.OpenRead(inputPath))
                {
                    var inputImage = PlatformImage.FromStream(stream);
                    if (inputImage != null)
                    {
                        var resModel = inputImage.Resize((float)width, (float)height);
                        var resStream = new System.IO.MemoryStream();
                        resModel.Save(resStream);
                        return resStream;
                    }

                }
            }
            catch (Exception) { }
            return null;
        }

        public static async Task Convert(string inputPath, string outputPath, int longlength)
        {
            System.Diagnostics.Trace.WriteLine(" inputPath= " + inputPath);
            try
            {
                using (System.IO.FileStream stream = System.IO.File.OpenRead(inputPath))
                {
                    var inputImage = PlatformImage.FromStream(stream);
                    if (inputImage != null)
                    {
                        // The true argument makes Downsize dispose the original image, so only
                        // resModel is used from here on.
                        var resModel = inputImage.Downsize(longlength, true);

                        using (System.IO.FileStream outStream = System.IO.File.Create(outputPath))
                        {
                            // The input path's lower-cased extension, not the image content, picks
                            // the encoder: photo.JPG gives .jpg and so Jpeg. An extension with no
                            // branch here, such as .webp or .tif, leaves the output file with no
                            // image data.
                            var fextension = Path.GetExtension(inputPath).ToLower();
                            if (fextension == ".png")
                            {
                                //png파일
                                await resModel.SaveAsync(outStream, Microsoft.Maui.Graphics.ImageFormat.Png);
                            }
                            else if (fextension == ".jpeg" || fextension == ".jpg")
                            {
                                //jpeg
                                await resModel.SaveAsync(outStream, Microsoft.Maui.Graphics.ImageFormat.Jpeg);
                            }
                            else if (fextension == ".bmp")
                            {
                                //위도우 bmp
                                await resModel.SaveAsync(outStream, Microsoft.Maui.Graphics.ImageFormat.Bmp);
                            }
                            else if (fextension == ".tiff")
                            {
                                //tiff
                                await resModel.SaveAsync(outStream, Microsoft.Maui.Graphics.ImageFormat.Tiff);
                            }
                            else if (fextension == ".gif")
                            {
                                //gif
                                await resModel.SaveAsync(outStream, Microsoft.Maui.Graphics.ImageFormat.Gif);
                            }
                            

                        }


                    }

                }

            }
            catch (Exception) { }

        }

        public static async Task Convert(string inputPath, string outputPath, int x, int y, int width, int height)
        {
            try
            {
                using (System.IO.FileStream stream = System.IO.File.OpenRead(inputPath))
                {
                    var inputImage = PlatformImage.FromStream(stream);
                    if (inputImage != null)
                    {
                        // Stretch scales to exactly width by height without keeping the aspect
                        // ratio, so a 4000x3000 image squeezed into 500x500 is narrowed more than
                        // it is shortened. The true argument disposes the original image.
                        var resModel = inputImage.Resize(width, height, ResizeMode.Stretch, true);



                        using (System.IO.FileStream outStream = System.IO.File.Create(outputPath))
                        {
                            // No format is passed, so the library's default format is written
                            // whatever the output path's extension is.
                            resModel.Save(outStream);
                        }

                    }

                }

            }
            catch (Exception) { }
        }
    }
}
