using System.Text.RegularExpressions;

namespace RensaTix.Helpers
{
    public static class StringSanitizers
    {
        /// <summary>모든 제어문자(Cc) 제거 + 트림</summary>
        public static string RemoveControlAndTrim(string input)
        {
            if (string.IsNullOrEmpty(input)) return input;
            // \p{C} also removes format characters such as zero-width joiners, not only control
            // characters. Surrogates (Cs) stay, so emoji and other supplementary-plane characters
            // are kept.
            return Regex.Replace(input, @"[\p{C}-[\p{Cs}]]", "").Trim(); // \p{C}: Other(Cc/Cf/Cs/Co/Cn)
        }

        /// <summary>ASCII 영문/숫자 외 문자 제거(기본값: 빈 문자열)</summary>
        public static string ReplaceNonAlphanumericAscii(string input, string replacement = "")
        {
            if (input == null) return null;
            // Every letter outside ASCII, Hangul included, is replaced.
            return Regex.Replace(input, @"[^A-Za-z0-9]", replacement);
        }

        /// <summary>
        /// 유니코드 카테고리(한글/라틴/숫자 포함) 기준 영숫자 외 문자 제거
        /// 한글은 L* 카테고리이므로 자연스럽게 보존됨
        /// </summary>
        public static string ReplaceNonAlphanumericUnicode(string input, string replacement = "")
        {
            if (input == null) return null;
            // \p{L}: 모든 문자, \p{Nd}: 10진수 숫자. A surrogate pair is one character, kept when it
            // is a letter or digit and otherwise replaced once.
            return Regex.Replace(input, @"[\uD800-\uDBFF][\uDC00-\uDFFF]|[^\p{L}\p{Nd}]",
                m => m.Length == 2 && char.IsLetterOrDigit(m.Value, 0) ? m.Value : replacement);
        }

        /// <summary>허용 문자 외 모두 치환/제거 (예: 한글/숫자/언더스코어만 허용)</summary>
        /// <param name="allowedCharClass">
        /// 치환하지 않을 문자를 표현하는 정규식 문법.
        /// 예) @"\p{L}\p{Nd}_"  // 유니코드 문자/숫자/언더스코어 허용
        /// </param>
        /// <param name="replacement">치환 문자열(기본: 빈 문자열)</param>
        public static string ReplaceExceptAllowed(string input, string allowedCharClass, string replacement = "")
        {
            if (input == null) return null;
            // allowedCharClass is inserted as-is inside a character class, so it must be valid
            // class syntax; a ']' or a leading '^' changes the pattern.
            return Regex.Replace(input, @"[^" + allowedCharClass + "]", replacement);
        }

        /// <summary>인접 중복 토큰 정리(예: " " 여러 개 → " " 하나)</summary>
        public static string CollapseDuplicates(string input, string token)
        {
            if (string.IsNullOrEmpty(input) || string.IsNullOrEmpty(token)) return input;
            var escaped = Regex.Escape(token);
            // token.Length가 1이면 같은 문자의 연속 반복, 그 외는 문자열 반복
            var pattern = "(?:" + escaped + ")+";
            // A token left at either end is then removed whole. For example, "  a   b  " with
            // token " " gives "a b".
            return Regex.Replace(Regex.Replace(input, pattern, token), "^(?:" + escaped + ")|(?:" + escaped + @")\z", "");
        }
    }
}
