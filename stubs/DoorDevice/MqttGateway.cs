// Stands in for the door reader device: its gateway's MQTT side. It connects to the broker as
// client MqttClientID with the reader's MQTT user and password, takes requests on
// BRILERIX/<id>/TX (JSON {"data": base64}, encrypted by the reader's MQTT encryption) and answers
// on BRILERIX/<id>/RX the same way.
using System.Buffers;
using System.Text;
using System.Text.Json;
using MQTTnet;
using MQTTnet.Protocol;

namespace DoorDevice
{
    public sealed class MqttGateway : IDisposable
    {
        private readonly Reader _reader;
        private readonly bool _tls;
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private CancellationTokenSource _session;
        private string _lastError;

        /// <summary>The gateway connects to the MQTT server and port the reader was told (SET_MQTT_INFO).</summary>
        public MqttGateway(Reader reader, bool tls)
        {
            _reader = reader;
            _tls = tls;
            _reader.GatewaySettingsChanged += () => _session?.Cancel();
            _ = Run();
        }

        private async Task Run()
        {
            while (!_cts.IsCancellationRequested)
            {
                _session = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token);
                try
                {
                    var m = _reader.State.Mqtt;
                    if (!string.IsNullOrEmpty(m.ClientId) && !string.IsNullOrEmpty(m.User) && _reader.State.Gateway.Connect != 0)
                        await Session(m, _session.Token);
                    else
                        await Task.Delay(Timeout.Infinite, _session.Token);
                }
                catch (Exception e) when (e is not OperationCanceledException)
                {
                    if (e.Message != _lastError)
                        Console.Error.WriteLine("[gateway] " + e.Message);
                    _lastError = e.Message;
                }
                catch (OperationCanceledException) { }
                _reader.MqttConnected = _reader.MqttSubscribed = false;
                try { await Task.Delay(2000, _cts.Token); } catch (OperationCanceledException) { }
            }
        }

        private async Task Session(MqttSettings m, CancellationToken ct)
        {
            var factory = new MqttClientFactory();
            using var client = factory.CreateMqttClient();
            var builder = new MqttClientOptionsBuilder()
                .WithProtocolVersion(MQTTnet.Formatter.MqttProtocolVersion.V311)
                .WithTcpServer(m.Server, m.Port)
                .WithClientId(m.ClientId)
                .WithCleanSession(true);
            if (!string.IsNullOrEmpty(m.User))
                builder.WithCredentials(m.User, m.Password);
            if (_tls)
                builder.WithTlsOptions(o => o.UseTls(true).WithSslProtocols(System.Security.Authentication.SslProtocols.Tls12));
            string rx = $"BRILERIX/{m.ClientId}/RX", tx = $"BRILERIX/{m.ClientId}/TX";
            var key = Convert.FromHexString(m.SecretKey);
            var closed = new TaskCompletionSource();
            LinkWriter link = null;
            client.DisconnectedAsync += _ => { closed.TrySetResult(); return Task.CompletedTask; };
            client.ApplicationMessageReceivedAsync += e =>
            {
                _reader.MqttLastPacket = DateTime.UtcNow;
                var json = JsonDocument.Parse(e.ApplicationMessage.Payload.ToArray());
                var data = Crypto.Decrypt(m.EncryptionF, json.RootElement.GetProperty("data").GetBytesFromBase64(), key, m.ClientId);
                if (data != null)
                    foreach (var f in new FrameAssembler().Add(data, data.Length))
                        link?.Answer(f);
                return Task.CompletedTask;
            };
            await client.ConnectAsync(builder.Build(), ct);
            _reader.MqttConnected = true;
            // replies and the reader's own frames go out on /RX in order, encrypted as the reader's settings say
            link = new LinkWriter(_reader, async frame =>
            {
                var payload = JsonSerializer.Serialize(new { data = Crypto.Encrypt(m.EncryptionF, frame, key, m.ClientId) });
                await client.PublishAsync(new MqttApplicationMessageBuilder().WithTopic(rx).WithPayload(payload)
                    .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtMostOnce).WithRetainFlag(false).Build(), ct);
            }, ct);
            try
            {
                var sub = await client.SubscribeAsync(factory.CreateSubscribeOptionsBuilder()
                    .WithTopicFilter(f => f.WithTopic(tx).WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtMostOnce)).Build(), ct);
                _reader.MqttSubscribed = sub.Items.All(i => i.ResultCode <= MqttClientSubscribeResultCode.GrantedQoS2);
                Console.Error.WriteLine($"[gateway] connected, listening on {tx}");
                using (ct.Register(() => closed.TrySetResult()))
                    await closed.Task;
                if (client.IsConnected)
                    await client.DisconnectAsync();
            }
            finally
            {
                link.Close();
            }
        }

        public void Dispose()
        {
            _cts.Cancel();
        }
    }
}
