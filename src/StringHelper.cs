/*
 * Extension that removes rich-text color opening tags of any value, and closing color tags, while
 * keeping the text between them.
 */
using System.Text.RegularExpressions;

namespace LansaLix
{
    public static class StringHelper
    {
        static readonly Regex colorCodeRegex = new Regex(@"(<color=[^>]+>)|(</color>)");

        public static string StripColorCodes(this string str)
        {
            return colorCodeRegex.Replace(str, string.Empty);
        }
    }
}
