/*
 * Puts a space between the words of a camel-case name ("GatewayConnection" gives
 * "Gateway Connection"), for enum names shown in pickers.
 */
using System.Text.RegularExpressions;

namespace XF_BrileRix
{
    public static class StringExtensions
    {
        public static string SplitCamelCase(this string value)
        {
            return Regex.Replace(Regex.Replace(value, @"(\P{Ll})(\P{Ll}\p{Ll})", "$1 $2"), @"(\p{Ll})(\P{Ll})", "$1 $2");
        }
    }
}
