// Stands in for the air between the phone's Bluetooth LE radio and a door reader: a socket to the
// reader stand-in's BLE endpoint on this machine (stubs/DoorDevice, BleEndpoint). Both sides send
// records: type (1 byte), length (2 bytes, big-endian), payload. The reader opens with 0x00 (its
// advertisement: the UTF-8 name, its radio address and RSSI); the phone sends 0x01 (one GATT write), 0x03 (the ATT
// MTU asked for, answered by 0x03 with the MTU in force) and 0x04 (bonding with a passkey, answered by 0x04: 1 bonded,
// 0 refused); the reader sends 0x02 (one notification).
using System;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.BLE
{
    internal sealed class ReaderLink : IDisposable
    {
        const byte AdvertRecord = 0x00, WriteRecord = 0x01, NotifyRecord = 0x02, MtuRecord = 0x03, BondRecord = 0x04;

        /// <summary>
        /// What a scan shows of a reader: its name, an id made from its radio address (it stays the same) and
        /// the strength it is received with.
        /// </summary>
        internal class Advertisement
        {
            public string Name { get; set; }
            public Guid Id { get; set; }
            public int Rssi { get; set; }
        }

        readonly TcpClient _client;
        NetworkStream _stream;
        readonly SemaphoreSlim _writeLock = new SemaphoreSlim(1, 1);
        TaskCompletionSource<int> _mtuAnswer, _bondAnswer;

        ReaderLink(TcpClient client)
        {
            _client = client;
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
                    link._stream = client.GetStream();
                    var (kind, payload) = await link.ReadFrameAsync(timeout.Token);
                    if (kind != AdvertRecord || payload == null)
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
            using (var md5 = MD5.Create())
            {
                // name, Bluetooth address and RSSI, a line each: the id follows the address, as Android's does.
                var advert = Encoding.UTF8.GetString(payload).Split('\n');
                return new Advertisement
                {
                    Name = advert[0],
                    Id = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes("reader " + advert[1]))),
                    Rssi = int.Parse(advert[2])
                };
            }
        }

        internal Task WriteAsync(byte[] data, CancellationToken token) => SendFrameAsync(WriteRecord, data, token);

        /// <summary>Asks for an MTU and gives the one the reader puts in force.</summary>
        internal async Task<int> ExchangeMtuAsync(int mtu)
        {
            var answer = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
            _mtuAnswer = answer;
            await SendFrameAsync(MtuRecord, new[] { (byte)(mtu >> 8), (byte)mtu }, CancellationToken.None);
            if (await Task.WhenAny(answer.Task, Task.Delay(3000)) != answer.Task)
                throw new TimeoutException("no MTU answer");
            return answer.Task.Result;
        }

        /// <summary>Bonds with the passkey; false when the reader refuses it.</summary>
        internal async Task<bool> BondAsync(string passkey)
        {
            var answer = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
            _bondAnswer = answer;
            await SendFrameAsync(BondRecord, Encoding.UTF8.GetBytes(passkey ?? ""), CancellationToken.None);
            if (await Task.WhenAny(answer.Task, Task.Delay(3000)) != answer.Task)
                throw new TimeoutException("no pairing answer");
            return answer.Task.Result == 1;
        }

        /// <summary>The next notification, or null when the reader hangs up.</summary>
        internal async Task<byte[]> ReadNotificationAsync()
        {
            while (true)
            {
                var (kind, payload) = await ReadFrameAsync(CancellationToken.None);
                if (payload == null || kind == NotifyRecord) return payload;
                if (kind == MtuRecord && payload.Length == 2)
                    _mtuAnswer?.TrySetResult((payload[0] << 8) | payload[1]);
                if (kind == BondRecord && payload.Length == 1)
                    _bondAnswer?.TrySetResult(payload[0]);
            }
        }

        async Task SendFrameAsync(byte kind, byte[] payload, CancellationToken token)
        {
            var frame = new byte[3 + payload.Length];
            frame[0] = kind;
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

        async Task<(byte kind, byte[] payload)> ReadFrameAsync(CancellationToken token)
        {
            var head = new byte[3];
            if (!await ReadExactlyAsync(head, token)) return (0, null);
            var payload = new byte[(head[1] << 8) | head[2]];
            if (!await ReadExactlyAsync(payload, token)) return (0, null);
            return (head[0], payload);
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
