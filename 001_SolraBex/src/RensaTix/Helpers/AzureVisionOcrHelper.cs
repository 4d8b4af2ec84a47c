/*
 * Runs text recognition on a local image file through the Azure AI Vision image analysis client
 * and returns the recognized text as one string. One shared instance is created lazily on first
 * use of Instance and holds one client with a fixed endpoint and key, and every call uses that
 * client.
 */
using Azure;
using Azure.AI.Vision.ImageAnalysis;
using DravaRen.Data;
using DravaRen.Helpers;
using System;
using System.IO;
using System.Threading.Tasks;

namespace RensaTix.Helpers;
public sealed class AzureVisionOcrHelper
    {
    private static readonly Lazy<AzureVisionOcrHelper> instanceHolder = new Lazy<AzureVisionOcrHelper>(() => new AzureVisionOcrHelper());
    public static AzureVisionOcrHelper Instance => instanceHolder.Value;
    private ImageAnalysisClient _client;
    private AzureVisionOcrHelper()
    {
        _client = new ImageAnalysisClient(new Uri("https://vision-service.example/"), new AzureKeyCredential("<vision-api-key>"));
    }
    /// <summary>
    /// 이미지 텍스트 읽기 함수.
    /// </summary>
    /// <param name="file">이미지파일</param>
    /// <returns>읽은 텍스트.</returns>
    public async Task<string> ReadTextFromImageFileAsync(string file)
    {
        try
        {
            // A missing or unreadable file throws here, and the catch below turns that into the
            // returned text.
            using var stream = new FileStream(file, FileMode.Open);
            ImageAnalysisResult result = _client.Analyze(BinaryData.FromStream(stream), VisualFeatures.Read);

            var text = new System.Text.StringBuilder();
            // Words in a line are joined with no separator, and each line ends with CRLF, so block
            // boundaries leave no mark of their own.
            foreach (DetectedTextBlock block in result.Read.Blocks)
                foreach (DetectedTextLine line in block.Lines)
                {
                    foreach (DetectedTextWord word in line.Words)
                        text.Append(word.Text);
                    text.Append("\r\n");
                }
            return text.ToString();
        }
        catch (Exception ex)
        {
            // Any failure comes back as text starting with "Error: " instead of as an exception.
            return "Error: " + ex.Message;
        }
    }
    }
