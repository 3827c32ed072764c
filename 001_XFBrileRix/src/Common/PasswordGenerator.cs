/*
 * Makes random user names and passwords for the MQTT broker account of a reader's gateway. The
 * upperCase, lowerCase, numbers and special arguments are the least number of characters of each
 * kind; a kind given 0 is not used at all. The length is picked between minLength and maxLength,
 * and the places not taken by those minimums are filled from the kinds in use.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace XF_BrileRix.Common
{
    public class PasswordGenerator
    {
        private const string UpperCaseChars = "ABCDEFGHJKLMNPQRSTUVWXYZ";
        private const string LowerCaseChars = "abcdefghijkmnopqrstuvwxyz";
        private const string NumberChars = "0123456789";
        private const string SpecialChars = "!#$%&*+-=?@_";

        private readonly RandomSecureVersion _random = new RandomSecureVersion();
        private readonly int _minLength;
        private readonly int _maxLength;
        private readonly List<KeyValuePair<string, int>> _kinds;

        public PasswordGenerator(int minLength, int maxLength, int upperCase, int lowerCase, int numbers, int special)
        {
            _minLength = minLength;
            _maxLength = maxLength;
            _kinds = new List<KeyValuePair<string, int>>
            {
                new KeyValuePair<string, int>(UpperCaseChars, upperCase),
                new KeyValuePair<string, int>(LowerCaseChars, lowerCase),
                new KeyValuePair<string, int>(NumberChars, numbers),
                new KeyValuePair<string, int>(SpecialChars, special)
            }.Where(k => k.Value > 0).ToList();
        }

        public string Generate()
        {
            var chars = new List<char>();
            foreach (var kind in _kinds)
                for (int i = 0; i < kind.Value; i++)
                    chars.Add(Pick(kind.Key));

            var all = string.Concat(_kinds.Select(k => k.Key));
            var length = _random.Next(_minLength, _maxLength + 1);
            while (chars.Count < length)
                chars.Add(Pick(all));

            // shuffle, so the kinds do not stand in a fixed order
            var result = new StringBuilder();
            while (chars.Count > 0)
            {
                var i = _random.Next(chars.Count);
                result.Append(chars[i]);
                chars.RemoveAt(i);
            }
            return result.ToString();
        }

        private char Pick(string from)
        {
            return from[_random.Next(from.Length)];
        }
    }
}
