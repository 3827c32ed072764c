using System;
using System.IO;
using PhoneStandIn;
using Xunit;

namespace XF_BrileRix.Tests
{
    /// <summary>Gateway and MQTT screens (issue 14), through the phone stand-in against the reader stand-in and the broker.</summary>
    [Collection("App")]
    public class GatewayTests
    {
        // FRONTDOOR with a gateway (the stand-in's default peripherals) and no MQTT account yet.
        const string Seed = @"{ ""Name"": ""FRONTDOOR"", ""Ssid"": ""iN00FRONTDOOR"", ""Password"": ""abcd1234"",
            ""Info"": { ""MainFirmware"": ""1.6.190"", ""IoFirmware"": ""1.2.60"" } }";

        /// <summary>The app started against the seeded reader and the broker, saved as a BLE reader, connected in admin mode;
        /// the gateway without an account makes the app open MQTT setup.</summary>
        static PhoneSession Connect(out string screen)
        {
            string dir = AppCollection.SeedPhone(Seed, "[{\"Name\":\"FRONTDOOR\",\"SSID\":\"iN00FRONTDOOR\",\"Password\":\"abcd1234\",\"CommunicationType\":1,"
                + "\"DeviceUuid\":\"" + AppCollection.BleId("C0:FF:EE:00:00:01") + "\"}]");
            var phone = PhoneSession.Start(new PhoneOptions { ReaderState = Path.Combine(dir, "reader.json") });
            phone.Do("location 48.2 16.37");
            phone.Do("tap leftButtonLayout");
            phone.Do("row lvDevices 0");
            phone.Do("tap btnConnect");
            screen = phone.Do("wait 3000");
            screen += phone.Do("wait 3000") + phone.Do("wait 8000");
            return phone;
        }

        [Fact]
        public void MqttSetupMakesABrokerAccountAndStoresItInTheReader()
        {
            using var phone = Connect(out string screen);
            Assert.True(phone.Reader.Reader.State.Mqtt.User != "", screen);
            var mqtt = phone.Reader.Reader.State.Mqtt;
            Assert.StartsWith("FRONTDOOR", mqtt.User);
            Assert.Equal(12, mqtt.Password.Length);
        }

        [Fact]
        public void MqttSettingsSaveTheGatewaysWifiIntoTheReader()
        {
            using var phone = Connect(out _);
            phone.Do("tap btnCancel");
            phone.Do("tap Settings");
            phone.Do("tap btnAdvancedSettings");
            phone.Do("type Gateway_AP_SSID HomeNet");
            phone.Do("type Gateway_AP_Password secret123");
            phone.Do("tap btnSettings");
            phone.Do("wait 3000");
            Assert.Equal(("HomeNet", "secret123"), (phone.Reader.Reader.State.Gateway.Ssid, phone.Reader.Reader.State.Gateway.Password));
        }
    }
}
