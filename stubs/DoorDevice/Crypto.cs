// Stands in for the door reader device: the gateway's MQTT payload encryption (RC6-32/20 in ECB
// and the 0x80/0x81/0x82/0x84 schemes that 001's MqttAdapter decrypts, around
// the frames of the Response region of C_MsgsManager.cs), from the reader's side.
using System.Buffers.Binary;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;

namespace DoorDevice
{
    /// <summary>
    /// Runs RC6 with 32-bit words and 20 rounds in ECB over 16-byte blocks, and wraps it in four
    /// payload schemes. 0x80 encrypts directly. 0x81 uses a key made from the first 16 bytes of
    /// SHA-1 over the client id followed by the key. 0x82 adds a big-endian length before the data
    /// and the first 4 SHA-1 bytes after it, and checks both on decrypt. 0x84 puts a big-endian
    /// Unix timestamp in front, and decrypt accepts it only within 60 seconds. Any other scheme
    /// value passes the payload through unchanged.
    /// </summary>
    public static class Crypto
    {
        private const int Rounds = 20;

        private static uint[] Schedule(byte[] key)
        {
            var k = new byte[(key.Length + 3) / 4 * 4];
            key.CopyTo(k, 0);
            int c = Math.Max(1, k.Length / 4), t = 2 * Rounds + 4;
            var l = new uint[c];
            for (int i = 0; i < k.Length / 4; i++)
                l[i] = BinaryPrimitives.ReadUInt32LittleEndian(k.AsSpan(i * 4));
            var s = new uint[t];
            s[0] = 0xB7E15163;
            for (int i = 1; i < t; i++)
                s[i] = s[i - 1] + 0x9E3779B9;
            uint a = 0, b = 0;
            for (int n = 0, i = 0, j = 0; n < 3 * Math.Max(c, t); n++, i = (i + 1) % t, j = (j + 1) % c)
            {
                a = s[i] = BitOperations.RotateLeft(s[i] + a + b, 3);
                b = l[j] = BitOperations.RotateLeft(l[j] + a + b, (int)(a + b));
            }
            return s;
        }

        private static void Block(uint[] s, Span<byte> x, bool encrypt)
        {
            uint a = BinaryPrimitives.ReadUInt32LittleEndian(x), b = BinaryPrimitives.ReadUInt32LittleEndian(x[4..]),
                c = BinaryPrimitives.ReadUInt32LittleEndian(x[8..]), d = BinaryPrimitives.ReadUInt32LittleEndian(x[12..]);
            if (encrypt)
            {
                b += s[0]; d += s[1];
                for (int i = 1; i <= Rounds; i++)
                {
                    uint t = BitOperations.RotateLeft(b * (2 * b + 1), 5), u = BitOperations.RotateLeft(d * (2 * d + 1), 5);
                    a = BitOperations.RotateLeft(a ^ t, (int)u) + s[2 * i];
                    c = BitOperations.RotateLeft(c ^ u, (int)t) + s[2 * i + 1];
                    (a, b, c, d) = (b, c, d, a);
                }
                a += s[2 * Rounds + 2]; c += s[2 * Rounds + 3];
            }
            else
            {
                c -= s[2 * Rounds + 3]; a -= s[2 * Rounds + 2];
                for (int i = Rounds; i >= 1; i--)
                {
                    (a, b, c, d) = (d, a, b, c);
                    uint u = BitOperations.RotateLeft(d * (2 * d + 1), 5), t = BitOperations.RotateLeft(b * (2 * b + 1), 5);
                    c = BitOperations.RotateRight(c - s[2 * i + 1], (int)t) ^ u;
                    a = BitOperations.RotateRight(a - s[2 * i], (int)u) ^ t;
                }
                d -= s[1]; b -= s[0];
            }
            BinaryPrimitives.WriteUInt32LittleEndian(x, a);
            BinaryPrimitives.WriteUInt32LittleEndian(x[4..], b);
            BinaryPrimitives.WriteUInt32LittleEndian(x[8..], c);
            BinaryPrimitives.WriteUInt32LittleEndian(x[12..], d);
        }

        /// <summary>Pads with 0x80 then zeros to the next 16-byte boundary (always at least one byte), ECB.</summary>
        public static byte[] Rc6Encrypt(byte[] data, byte[] key)
        {
            var s = Schedule(key);
            var o = new byte[(data.Length / 16 + 1) * 16];
            data.CopyTo(o, 0);
            o[data.Length] = 0x80;
            for (int i = 0; i < o.Length; i += 16)
                Block(s, o.AsSpan(i, 16), true);
            return o;
        }

        /// <summary>ECB decryption; the padding stays.</summary>
        public static byte[] Rc6Decrypt(byte[] data, byte[] key)
        {
            var s = Schedule(key);
            var o = new byte[(data.Length + 15) / 16 * 16];
            data.CopyTo(o, 0);
            for (int i = 0; i < o.Length; i += 16)
                Block(s, o.AsSpan(i, 16), false);
            return o;
        }

        public static byte[] Key0x81(string clientId, byte[] key) =>
            SHA1.HashData(Encoding.UTF8.GetBytes(clientId ?? "").Concat(key).ToArray()).Take(16).ToArray();

        /// <summary>Encrypts a payload by the reader's MQTT encryption setting (other values: plain).</summary>
        public static byte[] Encrypt(int scheme, byte[] d, byte[] key, string clientId)
        {
            switch (scheme)
            {
                case 0x80: return Rc6Encrypt(d, key);
                case 0x81: return Rc6Encrypt(d, Key0x81(clientId, key));
                case 0x82:
                    {
                        var p = new byte[2 + d.Length + 4];
                        BinaryPrimitives.WriteUInt16BigEndian(p, (ushort)d.Length);
                        d.CopyTo(p, 2);
                        SHA1.HashData(d).AsSpan(0, 4).CopyTo(p.AsSpan(2 + d.Length));
                        return Rc6Encrypt(p, key);
                    }
                case 0x84:
                    {
                        var p = new byte[4 + d.Length];
                        BinaryPrimitives.WriteUInt32BigEndian(p, (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds());
                        d.CopyTo(p, 4);
                        return Rc6Encrypt(p, key);
                    }
                default: return d;
            }
        }

        /// <summary>Decrypts a payload; null when the 0x82 check or the 0x84 age (60 s) fails.</summary>
        public static byte[] Decrypt(int scheme, byte[] d, byte[] key, string clientId)
        {
            switch (scheme)
            {
                case 0x80: return Rc6Decrypt(d, key);
                case 0x81: return Rc6Decrypt(d, Key0x81(clientId, key));
                case 0x82:
                    {
                        var p = Rc6Decrypt(d, key);
                        if (p.Length < 2) return null;
                        int n = BinaryPrimitives.ReadUInt16BigEndian(p);
                        if (2 + n + 4 > p.Length) return null;
                        var data = p.AsSpan(2, n).ToArray();
                        return SHA1.HashData(data).AsSpan(0, 4).SequenceEqual(p.AsSpan(2 + n, 4)) ? data : null;
                    }
                case 0x84:
                    {
                        var p = Rc6Decrypt(d, key);
                        if (p.Length < 4) return null;
                        long ts = BinaryPrimitives.ReadUInt32BigEndian(p);
                        return Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - ts) <= 60 ? p.AsSpan(4).ToArray() : null;
                    }
                default: return d;
            }
        }
    }
}
