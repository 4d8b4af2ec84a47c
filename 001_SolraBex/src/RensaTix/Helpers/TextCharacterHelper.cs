/*
 * Exposes three header character strings; each read builds a new list.
 */
using System.Collections.Generic;

namespace RensaTix.Helpers
{
    public class TextCharacterHelper
    {

        public List<string> HeaderUnicodeCharacters => new List<string> { "&#x2FC0;", "&#x25FC;", "&#x266C;", };
    }
}
