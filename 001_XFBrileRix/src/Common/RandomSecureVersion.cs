/*
 * Wraps RNGCryptoServiceProvider to produce ints; Next() turns four random bytes into an int of
 * any sign.
 */
using System;
using System.Security.Cryptography;

namespace XF_BrileRix.Common
{
    internal class RandomSecureVersion
    {
        private readonly RNGCryptoServiceProvider
            _rngProvider = new RNGCryptoServiceProvider();

        public int Next()
        {
            byte[] randomInt = new byte[4];
            _rngProvider.GetBytes(randomInt);
            return BitConverter.ToInt32(randomInt, 0);
        }

        public int Next(int maximumValue)
        {
            return Next(0, maximumValue);
        }

        public int Next(int minimumValue, int maximumValue)
        {
            // Seeds a System.Random with one such int, so results lie in [minimumValue,
            // maximumValue).
            return new Random(Next()).Next(minimumValue, maximumValue);
        }
    }
}
