// Stand-in for the ProfanityFilter library's ProfanityFilter.ProfanityFilter: it ships no word list of
// its own; whole words found in the list it is given are replaced by asterisks.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ProfanityFilter
{
    public class ProfanityFilter
    {
        private readonly HashSet<string> profanities = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public ProfanityFilter()
        {
        }

        public ProfanityFilter(string[] profanityList)
        {
            if (profanityList == null)
            {
                throw new ArgumentNullException(nameof(profanityList));
            }
            profanities.UnionWith(profanityList);
        }

        public string CensorString(string sentence)
        {
            if (string.IsNullOrEmpty(sentence) || profanities.Count == 0)
            {
                return sentence;
            }
            return Regex.Replace(sentence, @"[\p{L}\p{N}']+", match => profanities.Contains(match.Value) ? new string('*', match.Value.Length) : match.Value);
        }
    }
}
