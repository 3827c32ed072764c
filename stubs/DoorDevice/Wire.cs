// Stands in for the door reader device: the frame layout as the reader reads and writes it
// (16-byte header, body by message_len, zero padding to 16 bytes; the Response region of 001_XFBrileRix/src/C_MsgsManager.cs).
using System.Text;

namespace DoorDevice
{
    /// <summary>One request frame as the reader received it.</summary>
    public sealed class Frame
    {
        public const int HeaderLength = 16;

        public int TypeAndBus;
        public int PacketId;
        public int MessageId;
        public int MessageLen;
        public byte[] Flags = new byte[4];
        public byte[] Reserved = new byte[4];
        public byte[] Body = Array.Empty<byte>();

        public int Bus => TypeAndBus & 0xFE;

        /// <summary>
        /// Reads one frame at the start of buf (message_len + 4 bytes). Returns the bytes used,
        /// including the zero padding up to the next 16-byte boundary when it is there; 0 when
        /// the frame is not complete yet.
        /// </summary>
        public static int TryRead(byte[] buf, int count, out Frame frame)
        {
            frame = null;
            if (count < HeaderLength)
                return 0;
            var f = new Frame
            {
                TypeAndBus = U16(buf, 0),
                PacketId = U16(buf, 2),
                MessageId = U16(buf, 4),
                MessageLen = U16(buf, 6),
            };
            if (f.MessageLen < 12)
                throw new InvalidDataException("message_len " + f.MessageLen + " is below the header's 12 bytes");
            int total = f.MessageLen + 4;
            if (count < total)
                return 0;
            Array.Copy(buf, 8, f.Flags, 0, 4);
            Array.Copy(buf, 12, f.Reserved, 0, 4);
            f.Body = buf.AsSpan(HeaderLength, total - HeaderLength).ToArray();
            frame = f;

            int padded = (total + 15) / 16 * 16;
            int used = total;
            while (used < padded && used < count && buf[used] == 0)
                used++;
            return used == padded ? padded : total;
        }

        /// <summary>
        /// The reply frame: type with the reply bit, packet_id, message_id and flags echoed, byte 12
        /// the packet index, bytes 13-15 echoed from the request; padded with zeros to 16 bytes.
        /// </summary>
        public byte[] Reply(byte[] body, int packetIndex = 0)
        {
            int len = HeaderLength + body.Length;
            var r = new byte[(len + 15) / 16 * 16];
            PutU16(r, 0, TypeAndBus | 1);
            PutU16(r, 2, PacketId);
            PutU16(r, 4, MessageId);
            PutU16(r, 6, 12 + body.Length);
            Array.Copy(Flags, 0, r, 8, 4);
            Array.Copy(Reserved, 0, r, 12, 4);
            r[12] = (byte)packetIndex;
            Array.Copy(body, 0, r, HeaderLength, body.Length);
            return r;
        }

        /// <summary>A frame the reader sends on its own: reply bit, bus IO, packet index and session 0.</summary>
        public static byte[] Unsolicited(int messageId, byte[] body) =>
            new Frame { MessageId = messageId }.Reply(body);

        public static int U16(byte[] b, int o) => (b[o] << 8) | b[o + 1];

        public static void PutU16(byte[] b, int o, int v)
        {
            b[o] = (byte)(v >> 8);
            b[o + 1] = (byte)v;
        }
    }

    /// <summary>Reads a request body field by field, big-endian.</summary>
    public sealed class BodyReader
    {
        private readonly byte[] _b;
        private int _pos;

        public BodyReader(byte[] body) { _b = body; }

        public int U8() => _b[_pos++];
        public int U16() { int v = Frame.U16(_b, _pos); _pos += 2; return v; }
        public int S8() => (sbyte)_b[_pos++];
        public int S32() => (int)U32();

        public uint U32()
        {
            uint v = ((uint)_b[_pos] << 24) | ((uint)_b[_pos + 1] << 16) | ((uint)_b[_pos + 2] << 8) | _b[_pos + 3];
            _pos += 4;
            return v;
        }

        public long U64() { long hi = U32(); long lo = U32(); return (hi << 32) | lo; }

        public byte[] Bytes(int n) { var r = _b.AsSpan(_pos, n).ToArray(); _pos += n; return r; }

        public byte[] Rest() => Bytes(_b.Length - _pos);

        /// <summary>UTF-8 text up to and including its 0x00 (the end of the body also ends it).</summary>
        public string Str0()
        {
            int end = Array.IndexOf(_b, (byte)0, _pos);
            if (end < 0) end = _b.Length;
            var s = Encoding.UTF8.GetString(_b, _pos, end - _pos);
            _pos = Math.Min(end + 1, _b.Length);
            return s;
        }
    }

    /// <summary>Builds a reply body field by field, big-endian.</summary>
    public sealed class BodyWriter
    {
        private readonly List<byte> _b = new List<byte>();

        public int Length => _b.Count;

        public BodyWriter U8(int v) { _b.Add((byte)v); return this; }
        public BodyWriter U16(int v) { _b.Add((byte)(v >> 8)); _b.Add((byte)v); return this; }
        public BodyWriter U32(long v) { U16((int)(v >> 16) & 0xFFFF); return U16((int)v & 0xFFFF); }
        public BodyWriter U64(long v) { U32(v >> 32); return U32(v & 0xFFFFFFFF); }
        public BodyWriter Bytes(byte[] v, int n) { for (int i = 0; i < n; i++) _b.Add(v != null && i < v.Length ? v[i] : (byte)0); return this; }
        public BodyWriter Bytes(byte[] v) { _b.AddRange(v); return this; }
        public BodyWriter Str0(string s) { _b.AddRange(Encoding.UTF8.GetBytes((s ?? "").Trim())); _b.Add(0); return this; }
        public BodyWriter Patch8(int at, int v) { _b[at] = (byte)v; return this; }
        public BodyWriter Patch16(int at, int v) { _b[at] = (byte)(v >> 8); _b[at + 1] = (byte)v; return this; }
        public byte[] ToArray() => _b.ToArray();
    }
}
