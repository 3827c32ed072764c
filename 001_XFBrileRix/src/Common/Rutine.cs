/*
 * Shared helpers of the reader protocol: hex text <-> bytes (all numbers big-endian, upper-case hex),
 * the 16-byte frame padding, message type lookup, the RC6/SHA1 routines for the MQTT payload
 * (0x80..0x84) and the NFC bodies, firmware version comparison and the text checks of the input
 * pages. The UI and permission members are in Rutine.UI.cs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace XF_BrileRix.Common
{
    public static partial class Rutine
    {
        #region byte / hex / string

        /// <summary>Two's complement of value as byteLen*2 upper-case hex digits ("FF" for -1, 1).</summary>
        public static string Int2HexStr(int value, int byteLen)
        {
            return Long2HexStr(value, byteLen);
        }

        public static string Long2HexStr(long value, int byteLen)
        {
            string hex = value.ToString("X16");
            int digits = byteLen * 2;
            return digits >= 16 ? hex.PadLeft(digits, value < 0 ? 'F' : '0') : hex.Substring(16 - digits);
        }

        /// <summary>Upper- or lower-case hex text to bytes; null or "" gives an empty array.</summary>
        public static byte[] HexStr2ByteArray(string hex)
        {
            if (string.IsNullOrEmpty(hex)) return new byte[0];
            return Convert.FromHexString(hex);
        }

        public static string Byte2HexStr(byte[] data, int offset, int count)
        {
            return Convert.ToHexString(data, offset, count);
        }

        public static string Byte2AsciiStr(byte[] data, int offset, int count)
        {
            return Encoding.ASCII.GetString(data, offset, count);
        }

        /// <summary>a followed by b; a may be null.</summary>
        public static byte[] Join2ByteArray(byte[] a, byte[] b)
        {
            a = a ?? new byte[0];
            b = b ?? new byte[0];
            byte[] ret = new byte[a.Length + b.Length];
            Buffer.BlockCopy(a, 0, ret, 0, a.Length);
            Buffer.BlockCopy(b, 0, ret, a.Length, b.Length);
            return ret;
        }

        /// <summary>
        /// Pads a frame in hex text with '0' to a whole number of 16-byte blocks (the RC6 block);
        /// a frame already on a block boundary is left as it is. The padding is not counted in
        /// message_len, so the reader ignores it.
        /// </summary>
        public static string DataPaddingString(string hex)
        {
            int rest = hex.Length % 32;
            return rest == 0 ? hex : hex + new string('0', 32 - rest);
        }

        /// <summary>Java's unsigned right shift (>>>).</summary>
        public static int TripleShiftInt(int value, int shift)
        {
            return (int)((uint)value >> shift);
        }

        /// <summary>The message id of a frame (header bytes 4-5), UNDEFINED when short or unknown.</summary>
        public static Evbevio.MSG_TYPE GetMessageType(byte[] msg)
        {
            if (msg == null || msg.Length < 6) return Evbevio.MSG_TYPE.UNDEFINED;
            int id = (msg[4] << 8) | msg[5];
            return Enum.IsDefined(typeof(Evbevio.MSG_TYPE), id) ? (Evbevio.MSG_TYPE)id : Evbevio.MSG_TYPE.UNDEFINED;
        }

        /// <summary>Seconds from 1970-01-01 to the phone's local wall-clock time (the reader keeps local time).</summary>
        public static long CurrentDateTimeToUnixTimestamp()
        {
            return (long)(DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        public static int Utf8EncodedLength(string text)
        {
            return Encoding.UTF8.GetByteCount(text ?? "");
        }

        /// <summary>TEXT cut at its end to at most MAX UTF-8 bytes, a whole character at a time (a surrogate pair goes whole).</summary>
        public static string CutToUtf8Length(string text, int max)
        {
            while (Utf8EncodedLength(text) > max)
                text = text.Substring(0, text.Length - (text.Length > 1 && char.IsSurrogatePair(text[text.Length - 2], text[text.Length - 1]) ? 2 : 1));
            return text;
        }

        /// <summary>Android reports an SSID in quotes: "ABC" gives ABC.</summary>
        public static string CleanSSID(string ssid)
        {
            if (string.IsNullOrEmpty(ssid)) return ssid;
            return ssid.Trim('"');
        }

        /// <summary>Each leading '0' becomes the marker, so a number parse can't lose it: 007L, "L" gives LL7L.</summary>
        public static string ReplaceLeadingZeros(string value, string marker)
        {
            if (string.IsNullOrEmpty(value)) return value;
            int zeros = value.Length - value.TrimStart('0').Length;
            return string.Concat(Enumerable.Repeat(marker, zeros)) + value.Substring(zeros);
        }

        public static string GenerateAlphaNumPassword(int length)
        {
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789";
            return new string(Enumerable.Range(0, length).Select(_ => chars[RandomNumberGenerator.GetInt32(chars.Length)]).ToArray());
        }

        #endregion

        #region version

        /// <summary>Sign of b - a by dotted numeric parts: above 0 when b is newer ("1.6.9", "1.6.10" gives 1).</summary>
        public static int CompareFirmwareVersion(string a, string b)
        {
            int[] va = VersionParts(a), vb = VersionParts(b);
            for (int i = 0; i < Math.Max(va.Length, vb.Length); i++)
            {
                int x = i < va.Length ? va[i] : 0, y = i < vb.Length ? vb[i] : 0;
                if (x != y) return y > x ? 1 : -1;
            }
            return 0;
        }

        private static int[] VersionParts(string v)
        {
            return (v ?? "").Split('.').Select(p => int.TryParse(new string(p.TakeWhile(char.IsDigit).ToArray()), out int n) ? n : 0).ToArray();
        }

        #endregion

        #region checks of the input pages

        public static bool ValidatePasswordExist(string password)
        {
            return !string.IsNullOrWhiteSpace(password);
        }

        /// <summary>A Wi-Fi (WPA2) password: 8 characters up to max.</summary>
        public static bool ValidatePasswordLength(string password, int max)
        {
            return password != null && password.Length >= 8 && password.Length <= max;
        }

        /// <summary>Printable ASCII only.</summary>
        public static bool ValidateSSID(string ssid)
        {
            return ssid != null && ssid.All(c => c >= 0x20 && c <= 0x7E);
        }

        /// <summary>1 to 32 bytes, the Wi-Fi limit.</summary>
        public static bool ValidateSSIDLength(string ssid)
        {
            int len = Utf8EncodedLength(ssid);
            return len >= 1 && len <= 32;
        }

        /// <summary>A reader name: the SSID is the 4-char prefix plus the name, so 1 to 28 characters.</summary>
        public static bool ValidateUsernameLength(string name)
        {
            return !string.IsNullOrWhiteSpace(name) && name.Length <= 28;
        }

        /// <summary>True when no saved reader has this name yet (case ignored).</summary>
        public static bool ValidateUsernameExist(string name, List<BrilerixDoorDevice> devices)
        {
            return !devices.Any(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        #region crypto

        public static byte[] Encrypt_0x80(byte[] data, byte[] key)
        {
            return RC6.Encrypt(data, key);
        }

        public static byte[] Decrypt_0x80(byte[] data, byte[] key)
        {
            return RC6.Decrypt(data, key);
        }

        /// <summary>Key of mode 0x81: the first 16 bytes of SHA1(UTF8(clientId) + key).</summary>
        public static byte[] Key_0x81(string clientId, byte[] key)
        {
            return SHA1.HashData(Join2ByteArray(Encoding.UTF8.GetBytes(clientId ?? ""), key)).Take(16).ToArray();
        }

        public static byte[] Encrypt_0x81(byte[] data, byte[] sha1Key)
        {
            return RC6.Encrypt(data, sha1Key);
        }

        public static byte[] Decrypt_0x81(byte[] data, byte[] sha1Key)
        {
            return RC6.Decrypt(data, sha1Key);
        }

        /// <summary>Mode 0x82: u16 length + data + 4 bytes of SHA1(data), RC6.</summary>
        public static byte[] Encrypt_0x82(byte[] data, byte[] key)
        {
            byte[] plain = Join2ByteArray(HexStr2ByteArray(Int2HexStr(data.Length, 2)), data);
            return RC6.Encrypt(Join2ByteArray(plain, SHA1.HashData(data).Take(4).ToArray()), key);
        }

        /// <summary>null when the length or the check bytes don't match.</summary>
        public static byte[] Decrypt_0x82(byte[] data, byte[] key)
        {
            byte[] plain = RC6.Decrypt(data, key);
            if (plain == null || plain.Length < 6) return null;
            int n = (plain[0] << 8) | plain[1];
            if (2 + n + 4 > plain.Length) return null;
            byte[] body = plain.Skip(2).Take(n).ToArray();
            return SHA1.HashData(body).Take(4).SequenceEqual(plain.Skip(2 + n).Take(4)) ? body : null;
        }

        /// <summary>Mode 0x84: u32 UTC Unix time + data, RC6.</summary>
        public static byte[] Encrypt_0x84(byte[] data, byte[] key)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            return RC6.Encrypt(Join2ByteArray(HexStr2ByteArray(Long2HexStr(now, 4)), data), key);
        }

        /// <summary>The data after the time stamp, or null when it is more than maxAgeSeconds off.</summary>
        public static byte[] Decrypt_0x84(byte[] data, int maxAgeSeconds, byte[] key)
        {
            byte[] plain = RC6.Decrypt(data, key);
            if (plain == null || plain.Length < 4) return null;
            long ts = ((long)plain[0] << 24) | ((long)plain[1] << 16) | ((long)plain[2] << 8) | plain[3];
            if (Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - ts) > maxAgeSeconds) return null;
            return plain.Skip(4).ToArray();
        }

        /// <summary>NFC unlock body: SHA1 of nfcData followed by the phone id, as hex.</summary>
        public static string EncryptSHA1_S1(string nfcData, string imei)
        {
            byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(nfcData + imei));
            return Byte2HexStr(hash, 0, hash.Length);
        }

        /// <summary>NFC pairing body: the phone id RC6-encrypted with the first 16 bytes of SHA1(nfcData), as hex.</summary>
        public static string EncryptRC6_S1(string imei, string nfcData)
        {
            byte[] key = SHA1.HashData(Encoding.UTF8.GetBytes(nfcData)).Take(16).ToArray();
            byte[] enc = RC6.Encrypt(Encoding.UTF8.GetBytes(imei), key);
            return Byte2HexStr(enc, 0, enc.Length);
        }

        /// <summary>The phone id as SET_SYSTEM_INFO's 8-byte admin_IMEI field (16 hex digits).</summary>
        public static string EncyptIMEI4BT(long imei)
        {
            return Long2HexStr(imei, 8);
        }

        /// <summary>NFC well-known URI record type "U" and the URI prefix code 0x13 ("urn:nfc:").</summary>
        public static readonly byte[] RTD_URI = { 0x55 };
        public const byte URN_NFC = 0x13;

        #endregion
    }
}
