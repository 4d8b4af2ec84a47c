/*
 * Calls the HTTP clients for the talk AI service, text translation, image generation and address
 * search against test endpoints from Services.UrlAsync, checking each parsed reply and each
 * failure path. Each client keeps its endpoint in static settings or its constructor, so every
 * test sets them before its first call. Failures show up as null, an "Error" status, an empty list
 * or a thrown exception, depending on the client.
 */
using DravaRen.Data;
using DravaRen.Helpers;
using RensaTix.Helpers;
using RensaTix.Services;
using SolraBex.Host;
using VelleRio.CloudService.Azure.CloudServices;

namespace SolraBex.Tests
{
    public class RestClientTests
    {
        [Fact]
        public async Task TalkAIQueryAnswersTheItemSentAndNullWhenRefused()
        {
            // QueryUrl is static, so the value set here holds for later calls.
            PELTAVIATalkAIServiceManager.QueryUrl = await Services.UrlAsync() + "/api/axiapi";
            var item = new DataItem { Guid = Storage.NewGuid(), Name = "Greeting", Items = { new DataItem { Name = "Line" } } };

            var reply = await PELTAVIATalkAIServiceManager.QueryToPELTAVIA(item);

            // Status, Event and EventParam are compared as one tuple; Event carries the sent
            // item's Name.
            Assert.Equal(("Success", "Greeting", "1"), (reply.Status, reply.Event, reply.EventParam));
            Assert.Equal(item.Guid, reply.Data.Guid);
            Assert.Equal("Line", reply.Data.Items[0].Name);
            // A null item gives a null reply and no exception.
            Assert.Null(await PELTAVIATalkAIServiceManager.QueryToPELTAVIA(null));
        }

        [Fact]
        public async Task TalkAIMicroCodeIsReadAndNullOnAFailingResponse()
        {
            string url = await Services.UrlAsync();
            PELTAVIATalkAIServiceManager.MicroCodeUrl = url + "/api/axiapi/microcode";

            var reply = await PELTAVIATalkAIServiceManager.CreateMicroCode();

            Assert.Equal(("Success", "MicroCode"), (reply.Status, reply.Event));
            // The micro code is eight uppercase hexadecimal digits.
            Assert.Matches("^[0-9A-F]{8}$", reply.EventParam);
            // A path the test server doesn't serve makes CreateMicroCode return null.
            PELTAVIATalkAIServiceManager.MicroCodeUrl = url + "/api/axiapi/none";
            Assert.Null(await PELTAVIATalkAIServiceManager.CreateMicroCode());
        }

        [Fact]
        public async Task TranslationKeepsEachResultInItsInputsPlace()
        {
            // Configure takes the key, the region and the base endpoint used by the calls below.
            AXIlangTransHelper.Configure("test-key", "koreacentral", await Services.UrlAsync() + "/");

            var results = await AXIlangTransHelper.TranslateAsync(new[] { "hello", " ", " world " }, "ko", "en");

            // Results keep their inputs' positions: whitespace alone gives "", and " world " is
            // trimmed before it is translated.
            Assert.Equal(new[] { "[ko] hello", "", "[ko] world" }, results);
            Assert.Equal("[ko] moon", await AXIlangTransHelper.TranslateAsync("moon", "ko"));
            Assert.Equal("", await AXIlangTransHelper.TranslateAsync(" ", "ko"));
        }

        [Fact]
        public async Task TranslationRefusedWithoutKeyOrTargetAndOnAFailingResponse()
        {
            string url = await Services.UrlAsync();
            AXIlangTransHelper.Configure("", "koreacentral", url);
            // An empty key makes the call throw InvalidOperationException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => AXIlangTransHelper.TranslateAsync(new[] { "hello" }, "ko"));

            AXIlangTransHelper.Configure("test-key", "", url);
            // A blank target language is rejected with ArgumentException.
            await Assert.ThrowsAsync<ArgumentException>(() => AXIlangTransHelper.TranslateAsync(new[] { "hello" }, " "));
            // A language the service refuses comes back as HttpRequestException, and its message
            // carries the 400 status.
            var ex = await Assert.ThrowsAsync<HttpRequestException>(() => AXIlangTransHelper.TranslateAsync(new[] { "hello" }, "not a language"));
            Assert.Contains("StatusCode=400", ex.Message);
        }

        [Fact]
        public async Task ImageIsGeneratedAndItsDownloadKeptInTheCache()
        {
            PlatformServices.Start();
            var service = new AzureOpenAIImageGeneratorService(await Services.UrlAsync(), "test-key");

            // The prompt comes back trimmed, and the image is saved in the cache directory.
            var result = await service.GenerateImageAsync(" a red moon ", "64x32");

            Assert.Equal(("Success", "a red moon"), (result.Status, result.Prompt));
            Assert.Equal(FileSystem.CacheDirectory, Path.GetDirectoryName(result.LocalPath));
            // The cached file must match the bytes served at ImageUrl.
            Assert.Equal(await new HttpClient().GetByteArrayAsync(result.ImageUrl), await File.ReadAllBytesAsync(result.LocalPath));
        }

        [Fact]
        public async Task ImageGenerationReportsAFailingResponse()
        {
            var service = new AzureOpenAIImageGeneratorService(await Services.UrlAsync() + "/", "");

            var result = await service.GenerateImageAsync("moon");

            // With an empty key the result has status "Error" and no local path, and its Error
            // text names the api-key header.
            Assert.Equal(("Error", null), (result.Status, result.LocalPath));
            Assert.Contains("api-key", result.Error);
        }

        [Fact]
        public async Task AddressSearchReadsEachHitAndNoneFromAnErrorReply()
        {
            // The format slots are {0} page, {1} count per page, {2} keyword and {3} key.
            AddressToolkit.AddressSearchBase = await Services.UrlAsync() + "/addrlink/addrLinkApi.do?currentPage={0}&countPerPage={1}&keyword={2}&confmKey={3}";

            var hits = await AddressToolkit.GetAddressSearchResearch("달빛로 7");

            // Three hits are read in order, each with a five-digit zip code.
            Assert.Equal(new[] { "달빛로 7 1", "달빛로 7 2", "달빛로 7 3" }, hits.Select(h => h.Address));
            Assert.All(hits, h => Assert.Matches("^[0-9]{5}$", h.ZipCode));
            // A blank keyword gives an empty list.
            Assert.Empty(await AddressToolkit.GetAddressSearchResearch(" "));
        }
    }
}
