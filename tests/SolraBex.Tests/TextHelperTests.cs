/*
 * Pins the behaviour of StringSanitizers, UrlExtractor and TextCharacterHelper with literal inputs
 * and expected outputs, so each assertion doubles as a worked example.
 */
using System.Net;
using RensaTix.Helpers;

namespace SolraBex.Tests
{
    public class TextHelperTests
    {
        [Fact]
        public void ControlAndFormatCharactersGoButEmojiStay()
        {
            // The bell character and the zero-width space are removed, leading and trailing
            // whitespace is trimmed, and the emoji's surrogate pair survives intact.
            Assert.Equal("ab 😀", StringSanitizers.RemoveControlAndTrim(" a\u0007b\u200B 😀\r\n"));
            Assert.Null(StringSanitizers.RemoveControlAndTrim(null));
        }

        [Fact]
        public void NonAlphanumericsAreReplacedOneForOne()
        {
            // The ASCII variant replaces each non-ASCII letter one for one: the two Hangul letters
            // and the space give three underscores, and the hyphen gives a fourth.
            Assert.Equal("___A_1", StringSanitizers.ReplaceNonAlphanumericAscii("한글 A-1", "_"));
            // The Unicode variant keeps letters in any script, including 𠀀 outside the BMP, and
            // turns the emoji into one underscore even though it is two UTF-16 units.
            Assert.Equal("한글_𠀀_A_1__", StringSanitizers.ReplaceNonAlphanumericUnicode("한글 𠀀 A-1 😀", "_"));
            // The pattern lists the characters to keep; everything else is removed with no
            // replacement, so "a_b-c!" becomes "a_bc".
            Assert.Equal("a_bc", StringSanitizers.ReplaceExceptAllowed("a_b-c!", @"\p{L}_"));
        }

        [Fact]
        public void RunsOfATokenCollapseAndEndTokensGo()
        {
            // Runs of the token shrink to one, and leading and trailing tokens are dropped.
            Assert.Equal("a b", StringSanitizers.CollapseDuplicates("  a   b  ", " "));
            // The same holds for a multi-character token such as "<br>".
            Assert.Equal("bread<br>crumbs", StringSanitizers.CollapseDuplicates("<br><br>bread<br><br><br>crumbs<br>", "<br>"));
        }

        [Fact]
        public void UrlsAreExtractedWholeNormalisedAndOnce()
        {
            var text = "See (https://en.example.org/wiki/Moon_(satellite)), https://example.com/@moon and HTTPS://EXAMPLE.COM/@moon, "
                + "www.example.net. https://example.com/a%20b; not http://user:pw@example.com, https://intranet/x, 홈페이지www.example.org, https://ko.example.org/wiki/서울 or ftp://example.org.";

            Assert.Equal(new[] { "https://en.example.org/wiki/Moon_(satellite)", "https://example.com/@moon", "http://www.example.net/", "https://example.com/a%20b", "http://www.example.org/", "https://ko.example.org/wiki/서울" },
                UrlExtractor.ExtractWebsiteUrls(text));
            // With unique false the case-only repeat is kept, giving the six unique links plus
            // one.
            Assert.Equal(7, UrlExtractor.ExtractWebsiteUrls(text, unique: false).Count);
            Assert.True(UrlExtractor.TryGetFirstWebsiteUrl(text, out var first));
            Assert.Equal("https://en.example.org/wiki/Moon_(satellite)", first);
            Assert.False(UrlExtractor.TryGetFirstWebsiteUrl("no link here", out var none));
            // On failure the out value is an empty string, not null.
            Assert.Equal("", none);
        }

        [Fact]
        public void HeaderCharactersAreHexReferencesInANewListEachRead()
        {
            var helper = new TextCharacterHelper();
            // Each entry is an HTML numeric character reference, which decodes to one of three
            // symbols.
            var list = helper.HeaderUnicodeCharacters;

            Assert.Equal(new[] { "⿀", "◼", "♬" }, list.Select(WebUtility.HtmlDecode));
            // Clearing the returned list must not change the next read, so the property hands out
            // a new list each time.
            list.Clear();
            Assert.Equal(3, helper.HeaderUnicodeCharacters.Count);
        }
    }
}
