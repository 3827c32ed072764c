// Stands in for the air between the phone's Bluetooth LE radio and a door reader: a socket to the
// reader stand-in's BLE endpoint on this machine. Both sides send frames: kind (1 byte), length
// (2 bytes, big-endian), payload. The reader opens with 'A' (its advertisement, JSON: name, id, rssi
// and optionally service/write/notify ids); the phone sends 'M' (the agreed ATT MTU, 2 bytes) and
// 'W' (one GATT write); the reader sends 'N' (one notification).
using System;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.BLE
{
    internal sealed class ReaderLink : IDisposable
    {
        internal class Advertisement
        {
            public string Name { get; set; }
            public Guid Id { get; set; }
            public int Rssi { get; set; } = -60;
            public Guid ServiceId { get; set; }
            public Guid WriteId { get; set; }
            public Guid NotifyId { get; set; }
        }

        readonly TcpClient _client;
        readonly NetworkStream _stream;
        readonly SemaphoreSlim _writeLock = new SemaphoreSlim(1, 1);

        ReaderLink(TcpClient client)
        {
            _client = client;
            _stream = client.GetStream();
        }

        internal Advertisement Advert { get; private set; }

        static (string host, int port) Split(string endpoint)
        {
            var i = endpoint.LastIndexOf(':');
            return (endpoint.Substring(0, i), int.Parse(endpoint.Substring(i + 1)));
        }

        internal static async Task<ReaderLink> ConnectAsync(string endpoint, CancellationToken token)
        {
            var (host, port) = Split(endpoint);
            var client = new TcpClient { NoDelay = true };
            var link = new ReaderLink(client);
            try
            {
                using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(token))
                {
                    timeout.CancelAfter(3000);
                    await client.ConnectAsync(host, port, timeout.Token);
                    var (kind, payload) = await link.ReadFrameAsync(timeout.Token);
                    if (kind != 'A' || payload == null)
                        throw new InvalidOperationException("no advertisement from " + endpoint);
                    link.Advert = ParseAdvert(payload);
                }
                return link;
            }
            catch
            {
                link.Dispose();
                throw;
            }
        }

        /// <summary>Reads a reader's advertisement and hangs up; null when nobody answers.</summary>
        internal static async Task<Advertisement> ProbeAsync(string endpoint, CancellationToken token)
        {
            try
            {
                using (var link = await ConnectAsync(endpoint, token))
                    return link.Advert;
            }
            catch (Exception ex) when (!(ex is OperationCanceledException) || !token.IsCancellationRequested)
            {
                return null;
            }
        }

        static Advertisement ParseAdvert(byte[] payload)
        {
            var json = JsonDocument.Parse(payload).RootElement;
            var advert = new Advertisement();
            foreach (var p in json.EnumerateObject())
            {
                switch (p.Name.ToLowerInvariant())
                {
                    case "name": advert.Name = p.Value.GetString(); break;
                    case "id": advert.Id = Guid.Parse(p.Value.GetString()); break;
                    case "rssi": advert.Rssi = p.Value.GetInt32(); break;
                    case "service": advert.ServiceId = Guid.Parse(p.Value.GetString()); break;
                    case "write": advert.WriteId = Guid.Parse(p.Value.GetString()); break;
                    case "notify": advert.NotifyId = Guid.Parse(p.Value.GetString()); break;
                }
            }
            return advert;
        }

        internal Task WriteAsync(byte[] data, CancellationToken token) => SendFrameAsync('W', data, token);

        internal Task SetMtuAsync(int mtu) => SendFrameAsync('M', new[] { (byte)(mtu >> 8), (byte)mtu }, CancellationToken.None);

        /// <summary>The next notification, or null when the reader hangs up.</summary>
        internal async Task<byte[]> ReadNotificationAsync()
        {
            while (true)
            {
                var (kind, payload) = await ReadFrameAsync(CancellationToken.None);
                if (payload == null || kind == 'N') return payload;
            }
        }

        async Task SendFrameAsync(char kind, byte[] payload, CancellationToken token)
        {
            var frame = new byte[3 + payload.Length];
            frame[0] = (byte)kind;
            frame[1] = (byte)(payload.Length >> 8);
            frame[2] = (byte)payload.Length;
            Buffer.BlockCopy(payload, 0, frame, 3, payload.Length);
            await _writeLock.WaitAsync(token);
            try
            {
                await _stream.WriteAsync(frame, 0, frame.Length, token);
            }
            finally
            {
                _writeLock.Release();
            }
        }

        async Task<(char kind, byte[] payload)> ReadFrameAsync(CancellationToken token)
        {
            var head = new byte[3];
            if (!await ReadExactlyAsync(head, token)) return ('\0', null);
            var payload = new byte[(head[1] << 8) | head[2]];
            if (!await ReadExactlyAsync(payload, token)) return ('\0', null);
            return ((char)head[0], payload);
        }

        async Task<bool> ReadExactlyAsync(byte[] buffer, CancellationToken token)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = await _stream.ReadAsync(buffer, read, buffer.Length - read, token);
                if (n == 0) return false;
                read += n;
            }
            return true;
        }

        public void Dispose()
        {
            try { _client.Client?.Shutdown(SocketShutdown.Both); } catch (Exception) { }
            _client.Dispose();
        }
    }
}
