/*
 * Encrypts and decrypts byte arrays with RC6 using 32-bit words and 20 rounds, each 16-byte block
 * processed on its own. Every public method zero-pads the key to a multiple of four bytes and runs
 * the key schedule. It stores the 44-word result in the static _s, which EncryptBloc and
 * DecryptBloc read, so the schedule must run before any block is processed and each call replaces
 * it. Encryption appends 0x80 and zeros up to a multiple of 16 bytes, and Decrypt keeps that
 * padding.
 */
using System;
using System.Linq;

namespace XF_BrileRix.Common
{
    public static class RC6
    {
        private const int w = 32;  //registry size    
        private const int r = 20;  //Number of cycles 

        private const double _goldenRatio = 1.6180339887496482;
        private const double _e = 2.718281828459045;

        private static readonly uint Pw = 3084996963u;
        private static readonly uint Qw = 2654435769u;

        /// <summary>
        /// Subkey table of 2r + 4 = 44 words: entries 0 and 1 go to b and d before the rounds,
        /// round i uses 2i and 2i + 1, and 42 and 43 go to a and c at the end.
        /// </summary>
        private static int[] _s;

        /// <summary>
        /// Packs bytes into c little-endian words, so 01 02 03 04 becomes 0x04030201; key must hold
        /// at least 4 * c bytes.
        /// </summary>
        private static int[] ConvBytesWords(byte[] key, int u, int c)
        {
            int[] l = new int[c];

            for (int i = 0; i < l.Length; i++)
            {
                l[i] = 0;
            }

            for (int i = 0, j = 0; i < c; i++)
            {
                l[i] = (key[j++] & 0xFF) | ((key[j++] & 0xFF) << 8) |
                        ((key[j++] & 0xFF) << 16) | ((key[j++] & 0xFF) << 24);
            }

            return l;
        }

        private static int[] GenerateSubkeys(byte[] key)
        {
            int u = 4; //width/8 
            // Number of key words, so a 10-byte key padded to 12 gives b = 3; an empty key gives b
            // = 0 and l[d] is out of range on the first mixing step.
            int b = key.Length / u;
            int c = 2 * (r + 2);     //length S
            int[] l = ConvBytesWords(key, u, b);

            int[] sw = new int[c];
            // Table starts at Pw and each next entry adds Qw, with int arithmetic wrapping on
            // overflow.
            sw[0] = (int)Pw;

            for (int n = 1; n < c; n++)
            {
                sw[n] = (sw[n - 1] + (int)Qw);
            }

            int a = 0,
            j = 0,
            i = 0,
            d = 0;

            // Three passes over the longer array: a 16-byte key gives b = 4, c = 44 and 132 steps,
            // with i and d cycling independently.
            int iter = 3 * Math.Max(b, c);

            for (int k = 0; k < iter; k++)
            {
                a = sw[i] = Rotl(sw[i] + a + j, 3);
                j = l[d] = Rotl(l[d] + a + j, a + j);
                i = (i + 1) % c;
                d = (d + 1) % b;
            }

            return sw;
        }

        /// <summary>
        /// Left rotation from a left shift by pas combined with Rutine.TripleShiftInt by 32 - pas;
        /// Rotr mirrors it.
        /// </summary>
        private static int Rotl(int val, int pas)
        {
            return ((val << pas) | (int)Rutine.TripleShiftInt(val, w - pas));
        }

        private static int Rotr(int val, int pas)
        {
            return ((int)Rutine.TripleShiftInt(val, pas) | (val << (w - pas)));
        }

        /// <summary>
        /// Inverts EncryptBloc on one 16-byte block: undoes the closing additions to a and c, runs
        /// rounds 20 down to 1, then removes the opening additions to b and d.
        /// </summary>
        private static byte[] DecryptBloc(byte[] input)
        {
            byte[] convert = new byte[input.Length];
            int t, u;

            int[] l = new int[(input.Length) / 4];

            for (int i = 0; i < l.Length; i++)
            {
                l[i] = 0;
            }
            for (int i = 0, j = 0; i < l.Length; i++)
            {
                l[i] = (input[j++] & 0xFF) | ((input[j++] & 0xFF) << 8) |
                        ((input[j++] & 0xFF) << 16) | ((input[j++] & 0xFF) << 24);
            }

            int a = l[0],
                b = l[1],
                c = l[2],
                d = l[3];

            c -= _s[2 * r + 3];
            a -= _s[2 * r + 2];

            for (int i = r; i >= 1; i--)
            {
                // Rotates registers back first, reversing the shuffle that ends each encryption
                // round, so t and u are recomputed from the same b and d encryption used.
                int e = d;
                d = c;
                c = b;
                b = a;
                a = e;

                u = Rotl((d * (2 * d + 1)), 5);
                t = Rotl((b * (2 * b + 1)), 5);

                c = Rotr((c - _s[2 * i + 1]), t) ^ u;
                a = Rotr((a - _s[2 * i]), u) ^ t;
            }

            d -= _s[1];
            b -= _s[0];

            l[0] = a;
            l[1] = b;
            l[2] = c;
            l[3] = d;

            for (int i = 0; i < convert.Length; i++)
            {
                convert[i] = (byte)(Rutine.TripleShiftInt(l[(i / 4)], (i % 4) * 8) & 0xFF);
            }

            return convert;
        }

        /// <summary>
        /// Encrypts one 16-byte block with _s, which must already hold the subkeys; bytes are read
        /// and written as four little-endian words.
        /// </summary>
        private static byte[] EncryptBloc(byte[] input)
        {
            byte[] convert = new byte[input.Length];
            int t, u;

            int[] l = new int[(input.Length) / 4];

            for (int i = 0; i < l.Length; i++)
            {
                l[i] = 0;
            }

            for (int i = 0, j = 0; i < l.Length; i++)
            {
                l[i] = (input[j++] & 0xFF) | ((input[j++] & 0xFF) << 8) |
                        ((input[j++] & 0xFF) << 16) | ((input[j++] & 0xFF) << 24);
            }

            int a = l[0],
                b = l[1],
                c = l[2],
                d = l[3];

            b += _s[0];
            d += _s[1];

            for (int i = 1; i <= r; i++)
            {
                // Both are x * (2x + 1) rotated left by 5, for x = b and d, wrapping mod 2^32; t
                // is XORed into a and sets the rotation of c, u the reverse.
                t = Rotl((b * (2 * b + 1)), 5);
                u = Rotl((d * (2 * d + 1)), 5);

                a = Rotl(a ^ t, u) + _s[(2 * i)];
                c = Rotl(c ^ u, t) + _s[(2 * i + 1)];

                // Shifts (a, b, c, d) to (b, c, d, a) so each register takes a new role next
                // round.
                int e = a;
                a = b;
                b = c;
                c = d;
                d = e;
            }

            a += _s[2 * r + 2];
            c += _s[2 * r + 3];

            l[0] = a;
            l[1] = b;
            l[2] = c;
            l[3] = d;

            for (int i = 0; i < convert.Length; i++)
            {
                convert[i] = (byte)(Rutine.TripleShiftInt(l[(i / 4)], (i % 4) * 8) & 0xFF);
            }

            return convert;
        }

        /// <summary>
        /// Appends zeros up to a multiple of four, so 10 bytes become 12; an aligned key is
        /// returned as the same array.
        /// </summary>
        private static byte[] PaddingKey(byte[] key)
        {
            int temp = key.Length % 4;

            if (temp != 0)
            {
                byte[] padded = new byte[key.Length + 4 - temp];
                Array.Copy(key, 0, padded, 0, key.Length);
                key = padded;
            }

            return key;
        }

        /// <summary>
        /// Pads and encrypts like Encrypt but returns only the first 16-byte ciphertext block.
        /// </summary>
        public static byte[] Encrypt16(byte[] data, byte[] key)
        {
            byte[] block = new byte[16];
            key = PaddingKey(key);  //adding      
            _s = GenerateSubkeys(key);  //generate subkeys
            // Padding is 1 to 16 bytes: 20 bytes of data gives 12 (0x80 then 11 zeros, 32 bytes
            // out), and 32 bytes gives a full extra block.
            int temp = 16 - data.Length % 16;
            byte[] pad = new byte[temp];
            pad[0] = 0x80;
            for (int i = 1; i < temp; i++)
            {
                pad[i] = 0;
            }
            int k = 0;
            var dSalida = new byte[data.Length + temp];
            for (int j = 0; j < (data.Length + temp); j++)
            {
                // At each 16-byte boundary the filled block is encrypted and stored at j - 16
                // before the next byte is written; the last block is handled after the loop.
                if (j > 0 && j % 16 == 0)
                {
                    block = EncryptBloc(block);
                    Array.Copy(block, 0, dSalida, j - 16, block.Length);
                }
                if (j < data.Length)
                {
                    block[j % 16] = data[j];
                }
                else
                {
                    block[j % 16] = pad[k];
                    k++;
                    if (k > temp - 1)
                    {
                        k = 1;
                    }
                }
            }
            block = EncryptBloc(block);
            Array.Copy(block, 0, dSalida, dSalida.Length - 16, block.Length);
            Array.Copy(dSalida, 0, block, 0, 16);
            return block;
        }

        public static byte[] Encrypt(byte[] data, byte[] key)
        {
            byte[] block = new byte[16];
            key = PaddingKey(key);    //adding                    
            _s = GenerateSubkeys(key);  //generate subkeys
            int temp = 16 - data.Length % 16;
            byte[] pad = new byte[temp];
            pad[0] = 0x80;
            for (int i = 1; i < temp; i++)
            {
                pad[i] = 0;
            }
            int k = 0;
            var dSalida = new byte[data.Length + temp];
            int j;
            for (j = 0; j < (data.Length + temp); j++)
            {
                if (j > 0 && j % 16 == 0)
                {
                    block = EncryptBloc(block);
                    Array.Copy(block, 0, dSalida, j - 16, block.Length);
                }
                if (j < data.Length)
                {
                    block[j % 16] = data[j];
                }
                else
                {
                    block[j % 16] = pad[k];
                    k++;
                    if (k > temp - 1)
                    {
                        k = 1;
                    }
                }
            }
            block = EncryptBloc(block);
            Array.Copy(block, 0, dSalida, j - 16, block.Length);
            return dSalida;
        }

        /// <summary>
        /// Returns data.Length bytes with padding still present; data must be a non-empty multiple
        /// of 16, since the last block is copied to j - 16.
        /// </summary>
        public static byte[] Decrypt(byte[] data, byte[] key)
        {
            byte[] original = new byte[data.Length];
            byte[] block = new byte[16];
            key = PaddingKey(key); //adding
            _s = GenerateSubkeys(key); //generate subkeys

            int j;
            for (j = 0; j < data.Length; j++)
            {
                if (j > 0 && j % 16 == 0)
                {
                    block = DecryptBloc(block);
                    Array.Copy(block, 0, original, j - 16, block.Length);
                }
                if (j < data.Length)
                {
                    block[j % 16] = data[j];
                }
            }
            block = DecryptBloc(block);     //Extra
            Array.Copy(block, 0, original, j - 16, block.Length);

            return original;
        }

        /// <summary>
        /// Drops trailing zeros plus the 0x80 before them: ... AA 80 00 00 gives count 2 and
        /// removes three bytes.
        /// </summary>
        private static byte[] DeletePadding(byte[] input)
        {
            int count = 0;
            try
            {
                for (int i = input.Length - 1; input[i] == 0; i--)
                {
                    count++;
                }
                byte[] vs = new byte[input.Length - count - 1];

                Rutine.Byte2HexStr(input, 0, input.Length);

                Array.Copy(input, 0, vs, 0, vs.Length);

                return vs;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
