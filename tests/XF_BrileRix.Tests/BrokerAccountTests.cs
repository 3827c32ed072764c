using System;
using System.Linq;
using System.Net.Security;
using System.Threading.Tasks;
using Broker;
using MQTTnet;
using MQTTnet.Formatter;
using Xunit;
using XF_BrileRix.Common;
using XF_BrileRix.Model.MqttBrokerApi;

namespace XF_BrileRix.Tests
{
    // The BRILERIX_BROKER_* settings are process-wide: run with the other tests that set them.
    [Collection("App")]
    public class BrokerAccountTests
    {
        [Fact]
        public async Task GatewayAccountMadeThroughTheApiLogsInAndKeepsToItsReaderTopics()
        {
            await using var broker = await BrokerServer.StartAsync();
            Environment.SetEnvironmentVariable("BRILERIX_BROKER_API", broker.ApiBaseUrl);
            Environment.SetEnvironmentVariable("BRILERIX_BROKER_API_KEY", broker.ApiKey);
            Environment.SetEnvironmentVariable("BRILERIX_BROKER_API_SECRET", broker.ApiSecret);
            var api = new BrokerApiService();
            // As MqttSetupPopup makes the account.
            var user = new MqttBrokerUser
            {
                user_id = "Door" + new PasswordGenerator(minLength: 4, maxLength: 4, upperCase: 0, lowerCase: 0, numbers: 4, special: 0).Generate(),
                password = new PasswordGenerator(minLength: 12, maxLength: 12, upperCase: 1, lowerCase: 1, numbers: 2, special: 1).Generate()
            };

            Assert.False(await api.CheckIfUserExistAsync(user.user_id));
            Assert.Equal(MQTT_BROKER_RESPONSE_CODE.SAVE_SUCCESS, await api.CreateNewUserAsync(user));
            Assert.Equal(MQTT_BROKER_RESPONSE_CODE.SAVE_SUCCESS, await api.SetupUserAclPermissionsAsync(user, "A1B2C3"));
            Assert.True(await api.CheckIfUserExistAsync(user.user_id));
            Assert.Equal(MQTT_BROKER_RESPONSE_CODE.ALREADY_EXISTS, await api.CreateNewUserAsync(user));

            // Logs in as MqttAdapter does: TLS 1.2, no certificate error allowed.
            using var client = new MqttClientFactory().CreateMqttClient();
            var connected = await client.ConnectAsync(new MqttClientOptionsBuilder()
                .WithProtocolVersion(MqttProtocolVersion.V311)
                .WithTcpServer("127.0.0.1", broker.MqttPort)
                .WithCredentials(user.user_id, user.password)
                .WithClientId("app_A1B2C3_12345")
                .WithTlsOptions(new MqttClientTlsOptions
                {
                    UseTls = true,
                    SslProtocol = System.Security.Authentication.SslProtocols.Tls12,
                    CertificateValidationHandler = certificates => certificates.SslPolicyErrors == SslPolicyErrors.None,
                    AllowUntrustedCertificates = false
                })
                .WithCleanSession(true)
                .Build());
            var own = await client.SubscribeAsync(new MqttClientSubscribeOptionsBuilder().WithTopicFilter("BRILERIX/A1B2C3/RX").Build());
            var other = await client.SubscribeAsync(new MqttClientSubscribeOptionsBuilder().WithTopicFilter("BRILERIX/D4E5F6/RX").Build());

            Assert.Equal(MqttClientConnectResultCode.Success, connected.ResultCode);
            Assert.True(own.Items.Single().ResultCode <= MqttClientSubscribeResultCode.GrantedQoS2);
            Assert.True(other.Items.Single().ResultCode > MqttClientSubscribeResultCode.GrantedQoS2);
        }
    }
}
