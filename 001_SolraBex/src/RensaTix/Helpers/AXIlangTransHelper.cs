using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Runtime;

namespace RensaTix.Helpers
{
    /// <summary>
    /// Thin client for the Translator v3 REST translate call. Settings are static and shared
    /// process-wide.
    /// </summary>
    public static class AXIlangTransHelper
    {
        /// <summary>
        /// A single static HttpClient is reused for all requests rather than one per call.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();

        public static string Endpoint { get; private set; } = "https://api.cognitive.microsofttranslator.com";

        public static string SubscriptionKey { get; private set; } = "<translator-subscription-key>";

		public static string Location { get; private set; } = "koreacentral";

        /// <summary>
        /// 언어팩 시스템 다운로드 후 초기화.
        /// </summary>
        /// <param name="subscriptionKey">언어팩 시스템 키 값</param>
        /// <param name="location">언어팩 시스템 위치 (키의 'Free Trial' 토글 설정)</param>
        public static void Configure(string subscriptionKey, string location, string endpoint = "https://api.cognitive.microsofttranslator.com")
        {
            SubscriptionKey = subscriptionKey;
            Location = location;
            // A blank endpoint falls back to the default. A trailing slash is trimmed because the
            // path is appended as "/translate...".
            Endpoint = string.IsNullOrWhiteSpace(endpoint)
                ? "https://api.cognitive.microsofttranslator.com"
                : endpoint.TrimEnd('/');
        }

        /// <summary>
        /// 선언부에서 초기화했는지 확인.
        /// </summary>
        public static bool IsConfigured => !string.IsNullOrWhiteSpace(Endpoint) && !string.IsNullOrWhiteSpace(SubscriptionKey);

        /// <summary>
        /// 텍스트 번역 메서드 [from:Source / to:Destination]
        /// </summary>
        /// <param name="input">번역할 문자열</param>
        /// <param name="to">목표 언어명</param>
        /// <param name="from">원본 언어명 빈칸 넣어주면 자동 탐색</param>
        /// <param name="cancellationToken">비동기 취소 토큰값</param>
        public static async Task<string> TranslateAsync(string input, string to, string? from = null, CancellationToken cancellationToken = default)
        {
            // Blank input returns an empty string without touching the network or checking
            // configuration.
            if (string.IsNullOrWhiteSpace(input))
            {
                return string.Empty;
            }

            var results = await TranslateAsync(new[] { input }, to, from, cancellationToken);
            return results.FirstOrDefault() ?? string.Empty;
        }

        /// <summary>
        /// 텍스트 번역 메서드 [from:Source / to:Destination]
        /// </summary>
        /// <param name="inputs">번역할 문자열 배열</param>
        /// <param name="to">목표 언어명</param>
        /// <param name="from">원본 언어명 빈칸 넣어주면 자동 탐색</param>
        /// <param name="cancellationToken">비동기 취소 토큰값</param>
        public static async Task<IReadOnlyList<string>> TranslateAsync(IEnumerable<string> inputs, string to, string? from = null, CancellationToken cancellationToken = default)
        {
            EnsureConfigured();

            if (string.IsNullOrWhiteSpace(to))
            {
                throw new ArgumentException("Target language is required.", nameof(to));
            }

            // Entries are trimmed and blank ones are not sent; each blank entry gets an empty
            // string in its own place, so results line up with the input. A null sequence counts
            // as empty.
            var texts = inputs?.Select(s => s?.Trim()).ToList() ?? new List<string>();
            var payloadItems = texts
                .Where(s => !string.IsNullOrEmpty(s))
                .ToList();

            if (payloadItems.Count == 0)
            {
                return texts.Select(s => string.Empty).ToList();
            }

            var queryBuilder = new StringBuilder($"/translate?api-version=3.0&to={Uri.EscapeDataString(to)}");
            // Without from, the query omits the source language, so the service detects it.
            if (!string.IsNullOrWhiteSpace(from))
            {
                queryBuilder.Append($"&from={Uri.EscapeDataString(from)}");
            }

            var json = JsonConvert.SerializeObject(payloadItems.Select(text => new TranslationRequestItem { Text = text }).ToArray());

            using var request = new HttpRequestMessage(HttpMethod.Post, new Uri($"{Endpoint}{queryBuilder}"));
            request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            request.Headers.Add("Ocp-Apim-Subscription-Key", SubscriptionKey);

            // The region header is only sent when Location is set.
            if (!string.IsNullOrWhiteSpace(Location))
            {
                request.Headers.Add("Ocp-Apim-Subscription-Region", Location);
            }

            using var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            var responseBody = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);

            // Non-success throws with the status code and raw body. A cancelled token throws from
            // the send or read instead.
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException($"Azure Translator request failed. StatusCode={(int)response.StatusCode}, Response={responseBody}");
            }

            var apiResponse = JsonConvert.DeserializeObject<List<TranslationResponseItem>>(responseBody);
            if (apiResponse == null || apiResponse.Count == 0)
            {
                return Array.Empty<string>();
            }

            // One string per response item, put back in its input's place. An item with no
            // translations yields an empty string, not null.
            var translated = new Queue<string>(apiResponse
                .Select(item => item.Translations?.FirstOrDefault()?.Text ?? string.Empty));
            return texts
                .Select(s => string.IsNullOrEmpty(s) || translated.Count == 0 ? string.Empty : translated.Dequeue())
                .ToList();
        }

        private static void EnsureConfigured()
        {
            if (!IsConfigured)
            {
                throw new InvalidOperationException("AXIlangTransHelper is not configured. Call Configure(subscriptionKey, location, endpoint) before using the translator.");
            }
        }

        private sealed class TranslationRequestItem
        {
            public string Text { get; set; }
        }

        private sealed class TranslationResponseItem
        {
            [JsonProperty("translations")]
            public List<TranslationTextItem>? Translations { get; set; }
        }

        private sealed class TranslationTextItem
        {
            [JsonProperty("text")]
            public string? Text { get; set; }

            [JsonProperty("to")]
            public string? To { get; set; }
        }
    }
}
