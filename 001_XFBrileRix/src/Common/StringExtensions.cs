/*
 * Text helpers the pages and models call on strings: SplitCamelCase puts a space between a lower-
 * and an upper-case letter (enum names shown in pickers), TrimStart cuts a leading prefix.
 */
using System.Text.RegularExpressions;

namespace XF_BrileRix
{
    public static class StringExtensions
    {
        public static string SplitCamelCase(this string text)
        {
            return Regex.Replace(text, "([a-z])([A-Z])", "$1 $2");
        }

        public static string TrimStart(string text, string prefix)
        {
            return text != null && text.StartsWith(prefix) ? text.Substring(prefix.Length) : text;
        }
    }
}
