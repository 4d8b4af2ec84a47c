/*
 * Generates one image from a text prompt through an Azure OpenAI image-generation REST endpoint,
 * saves the returned image into the app cache as a PNG file and reports the outcome as an
 * AIImageResult whose first field is a status word. A single HttpClient, built in the constructor
 * with a two-minute timeout, carries both the generation POST and the image download. No exception
 * leaves GenerateImageAsync: a non-success status returns "Error" with the response body, and
 * anything thrown returns "Exception" with its message.
 */
namespace RensaTix.Services
{
    public sealed class AzureOpenAIImageGeneratorService : IAIImageGeneratorService
    {
        private readonly HttpClient _client;
        private readonly string _endpoint;
        private readonly string _apiKey;

        public AzureOpenAIImageGeneratorService(string endpoint, string apiKey)
        {
            _endpoint = endpoint;
            _apiKey = apiKey;
            _client = new HttpClient { Timeout = TimeSpan.FromMinutes(2) };
        }

        // API 규격에 맞게 URL, Request/Parsing 구현
        public async Task<AIImageResult> GenerateImageAsync(string prompt, string size = "1024x1024", string quality = "standard")
        {
            try
            {
                // The endpoint is taken with or without a trailing slash.
                var url = $"{_endpoint.TrimEnd('/')}/openai/deployments/dall-e-3/images/generations?api-version=2024-02-01";

                // The anonymous type's property names become the JSON keys prompt, size, quality
                // and n; n = 1 asks for a single image, which is why only data[0] is read below.
                var req = new { prompt, size, quality,n =1 };
                var http = new HttpRequestMessage(HttpMethod.Post, url)
                {
                    Content = new StringContent(System.Text.Json.JsonSerializer.Serialize(req),
                                            System.Text.Encoding.UTF8, "application/json")
                };
                http.Headers.Add("api-key", _apiKey);

                var res = await _client.SendAsync(http);
                if (!res.IsSuccessStatusCode)
                {
                    var err = await res.Content.ReadAsStringAsync();
                    return new AIImageResult("Error", null, null,err);
                }

                var json = await res.Content.ReadAsStringAsync();
                using var doc = System.Text.Json.JsonDocument.Parse(json);
                var item = doc.RootElement.GetProperty("data")[0];
                var imageUrl = item.GetProperty("url").GetString();
                // When the reply has no revised_prompt, the caller's own prompt is reported in its
                // place.
                var revisedPrompt = item.TryGetProperty("revised_prompt", out var rpNode) ? rpNode.GetString() : prompt;

                // 다운로드해서 캐시에 저장
                var bytes = await _client.GetByteArrayAsync(imageUrl);
                // A new GUID in N format (32 hex digits, no hyphens) gives each cached file its
                // own name, so repeated calls do not overwrite earlier images.
                var fileName = $"{Guid.NewGuid():N}.png";
                var localPath = Path.Combine(FileSystem.CacheDirectory, fileName);
                await File.WriteAllBytesAsync(localPath, bytes);

                return new AIImageResult("Success", imageUrl,localPath, Prompt: revisedPrompt);
            }
            catch(Exception ex) { return new AIImageResult("Exception", null, null, ex.Message); }

        }
    }
}
