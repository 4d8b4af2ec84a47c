// Stand-in for the REST services SolraBex calls that can't be had here, answering on 127.0.0.1
// the requests its clients send, each answer computed from the request:
// - the Talk-AI service (PELTAVIATalkAIServiceManager): GET /api/axiapi with a DataItem as JSON
//   body, and GET /api/axiapi/microcode;
// - the translator (AXIlangTransHelper): POST /translate?api-version=3.0&to=..[&from=..];
// - the image generator (AzureOpenAIImageGeneratorService): POST
//   /openai/deployments/{name}/images/generations, and the PNG download its reply links to;
// - the address search API (AddressToolkit): GET /addrlink/addrLinkApi.do, an XML reply.
// Written from those callers only.
using System.Buffers.Binary;
using System.IO.Compression;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace ServiceStandIn
{
    public static class StandInServer
    {
        /// <summary>
        /// Starts the server on url (port 0 takes a free port); the started app's Urls give the address.
        /// </summary>
        public static async Task<WebApplication> StartAsync(string url = "http://127.0.0.1:0")
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            var app = builder.Build();

            // Talk-AI: the item sent comes back as Data, its name as Event and its child count as EventParam.
            app.MapGet("/api/axiapi", async (HttpRequest req) =>
            {
                var item = JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync() is { Length: > 0 } s ? s : "null") as JsonObject;
                if (item == null)
                    return Results.BadRequest(new { Status = "Error", Event = "a DataItem is required" });
                return Results.Json(new { Status = "Success", Event = (string)item["Name"], EventParam = ((item["Items"] as JsonArray)?.Count ?? 0).ToString(), Data = item });
            });
            // A new micro code on every call.
            app.MapGet("/api/axiapi/microcode", () =>
                Results.Json(new { Status = "Success", Event = "MicroCode", EventParam = Guid.NewGuid().ToString("N")[..8].ToUpperInvariant() }));

            // Translator: each text comes back tagged with the target language, in the order sent.
            app.MapPost("/translate", async (HttpRequest req, string to) =>
            {
                if (!Regex.IsMatch(to ?? "", "^[a-z]{2,3}(-[A-Za-z]{2,4})?$"))
                    return Results.BadRequest(new { error = new { message = $"The target language '{to}' is not valid." } });
                var items = JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync()).AsArray();
                return Results.Json(items.Select(i => new { translations = new[] { new { text = $"[{to}] {(string)i["Text"]}", to } } }));
            });

            // Image generator: a plain colour picked from the prompt, at the size asked, linked for download.
            app.MapPost("/openai/deployments/{name}/images/generations", async (HttpRequest req) =>
            {
                if (string.IsNullOrWhiteSpace(req.Headers["api-key"]))
                    return Results.Json(new { error = new { message = "An api-key is required." } }, statusCode: 401);
                var body = JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync());
                string prompt = (string)body["prompt"];
                var size = Regex.Match((string)body["size"] ?? "", @"^(\d{1,4})x(\d{1,4})$");
                if (string.IsNullOrWhiteSpace(prompt) || !size.Success)
                    return Results.BadRequest(new { error = new { message = "A prompt and a size such as 1024x1024 are required." } });
                var url = $"{req.Scheme}://{req.Host}/images/{size.Groups[1]}/{size.Groups[2]}/{Hash(prompt) & 0xFFFFFF:x6}";
                return Results.Json(new { created = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), data = new[] { new { url, revised_prompt = prompt.Trim() } } });
            });
            app.MapGet("/images/{width:int}/{height:int}/{color}", (int width, int height, string color) =>
                Results.File(Png(width, height, Convert.FromHexString(color)), "image/png"));

            // Address search: a common block, then, for a keyword, up to countPerPage hits named after it.
            app.MapGet("/addrlink/addrLinkApi.do", (string keyword, string confmKey, int countPerPage) =>
            {
                bool ok = !string.IsNullOrWhiteSpace(keyword) && !string.IsNullOrWhiteSpace(confmKey);
                int count = ok ? Math.Min(countPerPage, 3) : 0;
                var results = new XElement("results", new XElement("common",
                    new XElement("totalCount", count), new XElement("errorCode", ok ? "0" : "1"),
                    new XElement("errorMessage", ok ? "OK" : "A keyword and a confirm key are required.")));
                for (int i = 1; i <= count; i++)
                    results.Add(new XElement("juso", new XElement("roadAddr", $"{keyword.Trim()} {i}"), new XElement("zipNo", (10000 + (Hash(keyword) + i) % 90000).ToString())));
                return Results.Text(results.ToString(), "application/xml", Encoding.UTF8);
            });

            await app.StartAsync();
            return app;
        }

        public static async Task Main(string[] args)
        {
            var app = await StartAsync(args.FirstOrDefault() ?? "http://127.0.0.1:5080");
            Console.WriteLine($"Service stand-in on {string.Join(", ", app.Urls)}");
            await app.WaitForShutdownAsync();
        }

        static int Hash(string s) => s.Aggregate(17, (h, c) => h * 31 + c) & 0x7FFFFFFF;

        /// <summary>
        /// An 8-bit RGB PNG of one colour.
        /// </summary>
        static byte[] Png(int width, int height, byte[] rgb)
        {
            var rows = new byte[(width * 3 + 1) * height];
            for (int i = 0; i < rows.Length; i++)
                if (i % (width * 3 + 1) is int x && x > 0)
                    rows[i] = rgb[(x - 1) % 3];
            var pixels = new MemoryStream();
            using (var z = new ZLibStream(pixels, CompressionLevel.Fastest, true))
                z.Write(rows);
            var header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, width);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
            header[8] = 8; header[9] = 2;
            var png = new MemoryStream();
            png.Write([137, 80, 78, 71, 13, 10, 26, 10]);
            foreach (var (type, data) in new[] { ("IHDR", header), ("IDAT", pixels.ToArray()), ("IEND", Array.Empty<byte>()) })
            {
                var chunk = new byte[data.Length + 12];
                BinaryPrimitives.WriteInt32BigEndian(chunk, data.Length);
                Encoding.ASCII.GetBytes(type).CopyTo(chunk, 4);
                data.CopyTo(chunk, 8);
                uint crc = 0xFFFFFFFF;
                foreach (var b in chunk.AsSpan(4, data.Length + 4))
                {
                    crc ^= b;
                    for (int k = 0; k < 8; k++)
                        crc = (crc >> 1) ^ (0xEDB88320 & (0 - (crc & 1)));
                }
                BinaryPrimitives.WriteUInt32BigEndian(chunk.AsSpan(data.Length + 8), ~crc);
                png.Write(chunk);
            }
            return png.ToArray();
        }
    }
}
