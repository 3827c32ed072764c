// Stands in for the door reader device: its links on loopback. TCP as the reader's Wi-Fi access
// point serves it (plain frames, one reply per request, each reply written in one call), and a
// BLE loopback endpoint carrying what GATT writes and notifications carry (frames as in the Response region of 001_XFBrileRix/src/C_MsgsManager.cs).
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Channels;

namespace DoorDevice
{
    /// <summary>Collects bytes of one link and cuts them into request frames by message_len.</summary>
    public sealed class FrameAssembler
    {
        private byte[] _buf = new byte[4096];
        private int _count;

        public IEnumerable<Frame> Add(byte[] data, int count)
        {
            if (_count + count > _buf.Length)
                Array.Resize(ref _buf, Math.Max(_buf.Length * 2, _count + count));
            Array.Copy(data, 0, _buf, _count, count);
            _count += count;
            var frames = new List<Frame>();
            while (true)
            {
                int used;
                Frame f;
                try
                {
                    used = Frame.TryRead(_buf, _count, out f);
                }
                catch (InvalidDataException)
                {
                    _count = 0; // not a frame: drop what is there and wait for the next request
                    break;
                }
                if (used == 0)
                    break;
                frames.Add(f);
                Array.Copy(_buf, used, _buf, 0, _count - used);
                _count -= used;
            }
            if (!Plausible())
                _count = 0; // the rest of a chunk that starts no request (e.g. padding): dropped
            return frames;
        }

        /// <summary>Whether the bytes held could start a request header.</summary>
        private bool Plausible()
        {
            if (_count >= 1 && _buf[0] != 0) return false;
            if (_count >= 2 && (_buf[1] & 0xFA) != 0) return false;
            int id = _count >= 6 ? Frame.U16(_buf, 4) : 0;
            if (id > 45 && id != 0x88 && id != 0x89) return false;
            int len = _count >= 8 ? Frame.U16(_buf, 6) : 12;
            return len >= 12;
        }
    }

    /// <summary>
    /// What one link sends, in order: replies and the frames the reader sends on its own
    /// (Reader.Notify) go through one queue and one writer.
    /// </summary>
    public sealed class LinkWriter
    {
        private readonly Channel<byte[]> _out = Channel.CreateUnbounded<byte[]>();
        private readonly Reader _reader;
        private readonly Action<byte[]> _push;

        public LinkWriter(Reader reader, Func<byte[], Task> write, CancellationToken ct)
        {
            _reader = reader;
            _push = b => _out.Writer.TryWrite(b);
            _reader.Notify += _push;
            _ = Task.Run(async () =>
            {
                try
                {
                    await foreach (var b in _out.Reader.ReadAllAsync(ct))
                        await write(b);
                }
                catch (Exception) { Close(); }
            });
        }

        /// <summary>Answers a request: the reply, then what it changed.</summary>
        public void Answer(Frame f)
        {
            var reply = _reader.Handle(f, this, Send);
            if (reply != null)
                _out.Writer.TryWrite(reply);
            _reader.Flush();
        }

        public void Send(byte[] b) => _out.Writer.TryWrite(b);

        public void Close()
        {
            _reader.LinkClosed(this);
            _reader.Notify -= _push;
            _out.Writer.TryComplete();
        }
    }

    /// <summary>The reader's TCP server (the app's AsynchronousClient connects here).</summary>
    public sealed class TcpEndpoint : IDisposable
    {
        private readonly Reader _reader;
        private readonly TcpListener _listener;
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public TcpEndpoint(Reader reader, IPAddress address, int port)
        {
            _reader = reader;
            _listener = new TcpListener(address, port);
            _listener.Start();
            _ = AcceptLoop();
        }

        private async Task AcceptLoop()
        {
            while (!_cts.IsCancellationRequested)
            {
                Socket s;
                try { s = await _listener.AcceptSocketAsync(_cts.Token); }
                catch (Exception) { return; }
                _ = Serve(s);
            }
        }

        private async Task Serve(Socket s)
        {
            var asm = new FrameAssembler();
            var buf = new byte[4096];
            // one frame per write, a moment apart: the app's TCP client takes each read as one reply
            var link = new LinkWriter(_reader, async b =>
            {
                await s.SendAsync(b, SocketFlags.None, _cts.Token);
                await Task.Delay(20, _cts.Token);
            }, _cts.Token);
            try
            {
                int n;
                while ((n = await s.ReceiveAsync(buf, SocketFlags.None, _cts.Token)) > 0)
                    foreach (var f in asm.Add(buf, n))
                        link.Answer(f);
            }
            catch (Exception) { }
            link.Close();
            await Task.Delay(200);
            s.Dispose();
        }

        public void Dispose()
        {
            _cts.Cancel();
            _listener.Stop();
        }
    }

    /// <summary>
    /// The BLE side on a loopback socket. Records: type u8, length u16 (big-endian), payload.
    /// 0x00 reader to client on connect: advertisement, payload = UTF-8 name, the Bluetooth address and the RSSI, each
    /// after a line feed;
    /// 0x01 client to reader: one write to the write characteristic (dropped until the link is bonded);
    /// 0x02 reader to client: one notification (at most MTU - 3 bytes);
    /// 0x03 client to reader: MTU request u16, answered with 0x03 and the MTU in force, the smaller of
    /// the request and the reader's own (--mtu);
    /// 0x04 client to reader: bonding with the UTF-8 passkey, answered with 0x04 and 1 (bonded: the passkey is the
    /// reader's password) or 0 (refused).
    /// </summary>
    public sealed class BleEndpoint : IDisposable
    {
        public const byte Advert = 0x00, Write = 0x01, Notify = 0x02, Mtu = 0x03, Bond = 0x04;

        private readonly Reader _reader;
        private readonly TcpListener _listener;
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private readonly int _mtu;

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public BleEndpoint(Reader reader, IPAddress address, int port, int mtu)
        {
            _reader = reader;
            _mtu = mtu;
            _listener = new TcpListener(address, port);
            _listener.Start();
            _ = AcceptLoop();
        }

        private async Task AcceptLoop()
        {
            while (!_cts.IsCancellationRequested)
            {
                Socket s;
                try { s = await _listener.AcceptSocketAsync(_cts.Token); }
                catch (Exception) { return; }
                _ = Serve(s);
            }
        }

        private static byte[] Record(byte type, byte[] payload, int offset, int count)
        {
            var r = new byte[3 + count];
            r[0] = type;
            Frame.PutU16(r, 1, count);
            Array.Copy(payload, offset, r, 3, count);
            return r;
        }

        private async Task Serve(Socket s)
        {
            int mtu = _mtu;
            bool bonded = false;
            var asm = new FrameAssembler();
            using var stream = new NetworkStream(s, true);
            // a reply or a frame of the reader's own goes out as notifications of at most MTU - 3 bytes
            var link = new LinkWriter(_reader, async frame =>
            {
                if (frame[0] == Mtu || frame[0] == Bond)
                {
                    await stream.WriteAsync(frame, _cts.Token);
                    return;
                }
                for (int o = 0; o < frame.Length; o += mtu - 3)
                    await stream.WriteAsync(Record(Notify, frame, o, Math.Min(mtu - 3, frame.Length - o)), _cts.Token);
            }, _cts.Token);
            try
            {
                var name = Encoding.UTF8.GetBytes(_reader.State.Name + "\n" + _reader.State.Address + "\n" + _reader.State.Rssi);
                await stream.WriteAsync(Record(Advert, name, 0, name.Length), _cts.Token);
                var head = new byte[3];
                while (true)
                {
                    await stream.ReadExactlyAsync(head, _cts.Token);
                    var payload = new byte[Frame.U16(head, 1)];
                    await stream.ReadExactlyAsync(payload, _cts.Token);
                    if (head[0] == Mtu)
                    {
                        mtu = Math.Min(Math.Clamp(Frame.U16(payload, 0), 23, 517), _mtu);
                        var m = new byte[2];
                        Frame.PutU16(m, 0, mtu);
                        link.Send(Record(Mtu, m, 0, 2));
                        continue;
                    }
                    if (head[0] == Bond)
                    {
                        bonded = Encoding.UTF8.GetString(payload) == _reader.State.Password;
                        link.Send(Record(Bond, new[] { (byte)(bonded ? 1 : 0) }, 0, 1));
                        continue;
                    }
                    if (head[0] != Write || !bonded)
                        continue;
                    foreach (var f in asm.Add(payload, payload.Length))
                        link.Answer(f);
                }
            }
            catch (Exception) { }
            link.Close();
        }

        public void Dispose()
        {
            _cts.Cancel();
            _listener.Stop();
        }
    }
}
