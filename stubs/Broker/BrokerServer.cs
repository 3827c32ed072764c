// Stand-in for the MQTT broker the app and the reader's gateway connect to (mqtt.broker-host.example:8883 in the
// app): an MQTTnet server on 127.0.0.1 with TLS only, checking user name and password on connect and the user's
// ACL rules on publish and subscribe, plus the admin HTTP API that sets users and rules (AdminApi).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using MQTTnet.Protocol;
using MQTTnet.Server;

namespace Broker
{
    public class BrokerOptions
    {
        /// <summary>TLS MQTT port on 127.0.0.1; 0 = a free port.</summary>
        public int MqttPort { get; set; }
        /// <summary>Admin HTTP API port on 127.0.0.1; 0 = a free port.</summary>
        public int ApiPort { get; set; }
        /// <summary>Where the CA (ca.pem, ca.pfx; kept when there) and server.pfx (new each start) go. Default: one folder per process in the temp folder.</summary>
        public string CertFolder { get; set; }
        /// <summary>Point SSL_CERT_FILE of this process at the CA (BrokerCertificates.TrustCa).</summary>
        public bool TrustCa { get; set; } = true;
        public string ApiKey { get; set; } = "brilerix-app";
        public string ApiSecret { get; set; } = "brilerix-secret";
        public Action<string> Log { get; set; }
    }

    public class BrokerServer : IAsyncDisposable
    {
        static readonly object CertLock = new object();

        public BrokerStore Store { get; } = new BrokerStore();
        public int MqttPort { get; private set; }
        public int ApiPort { get; private set; }
        public string CaFile { get; private set; }
        public string ApiKey { get; private set; }
        public string ApiSecret { get; private set; }
        /// <summary>http://127.0.0.1:PORT/api/v5</summary>
        public string ApiBaseUrl => "http://127.0.0.1:" + ApiPort + AdminApi.BasePath;

        MqttServer _mqtt;
        AdminApi _api;
        Action<string> _log;

        public static async Task<BrokerServer> StartAsync(BrokerOptions options = null)
        {
            options = options ?? new BrokerOptions();
            var broker = new BrokerServer();
            await broker.Start(options);
            return broker;
        }

        async Task Start(BrokerOptions options)
        {
            _log = options.Log;
            ApiKey = options.ApiKey;
            ApiSecret = options.ApiSecret;
            MqttPort = options.MqttPort > 0 ? options.MqttPort : FreePort();
            ApiPort = options.ApiPort > 0 ? options.ApiPort : FreePort();

            var folder = options.CertFolder ?? Path.Combine(Path.GetTempPath(), "broker-certs-" + Environment.ProcessId);
            X509Certificate2 certificate;
            byte[] crl;
            lock (CertLock)
            {
                CaFile = BrokerCertificates.Generate(folder, "http://127.0.0.1:" + ApiPort + AdminApi.CrlPath);
                certificate = BrokerCertificates.LoadServerCertificate(folder);
                crl = BrokerCertificates.BuildCrl(folder);
            }
            if (options.TrustCa)
                BrokerCertificates.TrustCa(CaFile);

            var serverOptions = new MqttServerOptionsBuilder()
                .WithoutDefaultEndpoint()
                .WithEncryptedEndpoint()
                .WithEncryptedEndpointBoundIPAddress(IPAddress.Loopback)
                .WithEncryptedEndpointBoundIPV6Address(IPAddress.None)
                .WithEncryptedEndpointPort(MqttPort)
                .WithEncryptionCertificate(certificate)
                .WithEncryptionSslProtocol(SslProtocols.Tls12 | SslProtocols.Tls13)
                .Build();
            _mqtt = new MqttServerFactory().CreateMqttServer(serverOptions);
            _mqtt.ValidatingConnectionAsync += OnValidatingConnection;
            _mqtt.InterceptingPublishAsync += OnInterceptingPublish;
            _mqtt.InterceptingSubscriptionAsync += OnInterceptingSubscription;
            await _mqtt.StartAsync();

            _api = new AdminApi(Store, ApiPort, ApiKey, ApiSecret, crl, _log);
            _api.Start();
            _log?.Invoke("broker mqtts://127.0.0.1:" + MqttPort + " api " + ApiBaseUrl + " ca " + CaFile);
        }

        Task OnValidatingConnection(ValidatingConnectionEventArgs e)
        {
            if (!Store.Authenticate(e.UserName, e.Password))
                e.ReasonCode = MqttConnectReasonCode.BadUserNameOrPassword;
            _log?.Invoke("connect " + e.ClientId + " user " + e.UserName + " -> " + e.ReasonCode);
            return Task.CompletedTask;
        }

        Task OnInterceptingPublish(InterceptingPublishEventArgs e)
        {
            if (!Store.IsAllowed(e.UserName, "publish", e.ApplicationMessage.Topic))
            {
                e.ProcessPublish = false;
                e.Response.ReasonCode = MqttPubAckReasonCode.NotAuthorized;
                _log?.Invoke("publish denied " + e.ClientId + " user " + e.UserName + " " + e.ApplicationMessage.Topic);
            }
            return Task.CompletedTask;
        }

        Task OnInterceptingSubscription(InterceptingSubscriptionEventArgs e)
        {
            if (!Store.IsAllowed(e.UserName, "subscribe", e.TopicFilter.Topic))
            {
                e.ProcessSubscription = false;
                e.Response.ReasonCode = MqttSubscribeReasonCode.NotAuthorized;
                _log?.Invoke("subscribe denied " + e.ClientId + " user " + e.UserName + " " + e.TopicFilter.Topic);
            }
            return Task.CompletedTask;
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public async Task StopAsync()
        {
            _api?.Stop();
            if (_mqtt != null)
                await _mqtt.StopAsync();
            _mqtt?.Dispose();
            _mqtt = null;
        }

        public async ValueTask DisposeAsync()
        {
            await StopAsync();
        }
    }
}
