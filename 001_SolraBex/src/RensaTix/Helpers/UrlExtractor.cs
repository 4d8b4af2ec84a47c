using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace RensaTix.Helpers
{
    public static class UrlExtractor
    {
        private static readonly Regex UrlRegex = new Regex(
            // http/https 또는 www.로 시작하는 링크 토큰
            @"(?:(?:https?):\/\/|www\.)[^\s<>]+",
            RegexOptions.IgnoreCase | RegexOptions.Compiled
        );

        // 문장 끝에 붙은 구두점 정리용
        private static readonly char[] TrailingPunctuations = new[]
        {
            '.', ',', ';', ':', '!', '?', '"', '\'', ')', ']', '}', '>', '…'
        };

        /// <summary>
        /// 텍스트에서 web link(http/https) URL들을 추출합니다.
        /// </summary>
        /// <param name="text">입력 텍스트</param>
        /// <param name="unique">중복 제거 여부 (기본: true)</param>
        public static IReadOnlyList<string> ExtractWebsiteUrls(string text, bool unique = true)
        {
            if (string.IsNullOrWhiteSpace(text))
                return Array.Empty<string>();

            var matches = UrlRegex.Matches(text);
            if (matches.Count == 0)
                return Array.Empty<string>();

            var list = new List<string>(matches.Count);
            foreach (Match m in matches)
            {
                var raw = m.Value;

                // 1) 괄호/문장부호 정리
                raw = TrimBalancedParens(raw);
                raw = TrimTrailingPunctuation(raw);

                // 2) 유효성 검사 + 스킴 보정
                if (!TryNormalizeAndValidate(raw, out var normalized))
                    continue;

                list.Add(normalized);
            }

            if (!unique)
                return list;

            // 3) 중복 제거 (대소문자 무시)
            return list.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// 첫 번째 유효한 URL만 반환(없으면 빈 문자열)
        /// </summary>
        public static bool TryGetFirstWebsiteUrl(string text, out string url)
        {
            // Returns the first link in the order it appears in the text, after de-duplication.
            foreach (var u in ExtractWebsiteUrls(text))
            {
                url = u;
                return true;
            }
            url = string.Empty;
                return false;
        }

        private static bool TryNormalizeAndValidate(string raw, out string normalized)
        {
            normalized = raw.Trim();

            // www.로 시작하면 http://를 붙여준다
            if (normalized.StartsWith("www.", StringComparison.OrdinalIgnoreCase))
                normalized = "http://" + normalized;

            // Uri 파싱 시도
            if (!Uri.TryCreate(normalized, UriKind.Absolute, out var uri))
                return false;

            // 오직 http/https만 허용
            if (!uri.Scheme.Equals("http", StringComparison.OrdinalIgnoreCase) &&
                !uri.Scheme.Equals("https", StringComparison.OrdinalIgnoreCase))
                return false;

            // 호스트가 있어야 함
            if (string.IsNullOrWhiteSpace(uri.Host))
                return false;

            // ASCII 전환 가능한 호스트인지 확인 (국제화 도메인 지원)
            try
            {
                var asciiHost = new IdnMapping().GetAscii(uri.Host);
                if (string.IsNullOrWhiteSpace(asciiHost))
                    return false;
            }
            catch
            {
                return false;
            }

            // userinfo(user:pass@host)는 제외
            if (!string.IsNullOrEmpty(uri.UserInfo))
                return false;

            // localhost 또는 점이 포함된 호스트만 허용
            if (!uri.Host.Contains('.') && !uri.Host.Equals("localhost", StringComparison.OrdinalIgnoreCase))
                return false;

            // 웹 링크는 http/https → 그대로 문자열 반환 ("%20" stays "%20")
            normalized = uri.ToString().Replace(" ", "%20");
            return true;
        }

        private static string TrimTrailingPunctuation(string s)
        {
            // A ')' that closes a '(' inside the link stays.
            while (s.Length > 0 && TrailingPunctuations.Contains(s[^1]) && !(s[^1] == ')' && s.Count(c => c == '(') >= s.Count(c => c == ')')))
                s = s[..^1];
            return s;
        }

        private static string TrimBalancedParens(string s)
        {
            // "(...)" 형태의 닫힘 괄호를 과도하게 붙인 경우 제거
            int opens = s.Count(c => c == '(');
            int closes = s.Count(c => c == ')');
            while (closes > opens && s.EndsWith(")", StringComparison.Ordinal))
            {
                s = s[..^1];
                closes--;
            }
            return s;
        }
    }
}
