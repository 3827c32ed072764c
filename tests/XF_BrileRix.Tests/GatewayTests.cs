using System;
using System.IO;
using System.Text.Json;
using PhoneStandIn;
using Xunit;

namespace XF_BrileRix.Tests
{
    /// <summary>Gateway and MQTT screens, through the phone stand-in against the reader stand-in and the broker.</summary>
    [Collection("App")]
    public class GatewayTests
    {
        // FRONTDOOR with a gateway (the stand-in's default peripherals) and no MQTT account yet.
        const string Seed = @"{ ""Name"": ""FRONTDOOR"", ""Ssid"": ""iN00FRONTDOOR"", ""Password"": ""abcd1234"",
            ""Info"": { ""MainFirmware"": ""1.6.190"", ""IoFirmware"": ""1.2.60"" }, ""Gateway"": { ""Firmware"": ""1.0.20"" } }";

        /// <summary>The app started against the seeded reader and the broker, saved as a BLE reader, connected in admin mode;
        /// the gateway without an account makes the app open MQTT setup.</summary>
        static PhoneSession Connect(out string screen)
        {
            string dir = AppCollection.SeedPhone(Seed, "[{\"Name\":\"FRONTDOOR\",\"SSID\":\"iN00FRONTDOOR\",\"Password\":\"abcd1234\",\"CommunicationType\":1,\"DoorOpenPermission\":true,"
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

        /// <summary>MQTT setup closed (no Wi-Fi set-up, the X), then Settings > advanced: the MQTT settings.</summary>
        static PhoneSession OpenMqttSettings()
        {
            var phone = Connect(out _);
            phone.Do("alert no");
            phone.Do("tap CloseImage");
            phone.Do("tap Settings");
            phone.Do("tap btnAdvancedSettings");
            return phone;
        }

        [Fact]
        public void GatewayWifiSetupRefusesBadInputThenSavesTheWifiIntoTheReader()
        {
            using var phone = Connect(out _);
            phone.Do("alert yes");   // MQTT setup asks to set up the gateway's Wi-Fi first
            Assert.DoesNotContain("Hausé", phone.Do("type txtSSID Hausé"));   // not printable ASCII: the SSID keeps its text
            string screen = phone.Do("type txtPassword ab cd~12");            // filtered to abcd12: too short to confirm
            Assert.Contains("txtPassword: entry \"abcd12\"", screen);
            Assert.Contains("btnConfirm: [Confirm] (disabled)", screen);
            phone.Do("type txtSSID ");
            phone.Do("type txtPassword secret123");
            Assert.Contains("alert: Warning", phone.Do("tap btnConfirm"));    // no SSID
            Assert.Equal("", phone.Reader.Reader.State.Gateway.Ssid);
            phone.Do("alert yes");
            phone.Do("type txtSSID HomeNet");
            phone.Do("tap btnConfirm");
            phone.Do("wait 2000");
            Assert.Equal(("HomeNet", "secret123"), (phone.Reader.Reader.State.Gateway.Ssid, phone.Reader.Reader.State.Gateway.Password));
        }

        [Fact]
        public void AdvancedSettingsReachTheReaderAndFactoryResetResetsBoth()
        {
            using var phone = OpenMqttSettings();
            phone.Do("tap btnAdvancedSettings");
            phone.Do("type MqttEncryptionF 132");
            phone.Do("toggle MqttUserStatus");
            phone.Do("tap btnSaveMqttSettings");
            phone.Do("pick Gateway_NTP 0");
            phone.Do("tap btnSaveGatewaySettings");
            phone.Do("wait 1000");
            var state = phone.Reader.Reader.State;
            Assert.Equal((132, 1, 0), (state.Mqtt.EncryptionF, state.Mqtt.UserStatus, state.Gateway.Ntp));
            Assert.StartsWith("FRONTDOOR", state.Mqtt.User);   // the account MQTT setup made stays
            phone.Do("tap btnFactoryReset");
            phone.Do("wait 3000");
            state = phone.Reader.Reader.State;
            Assert.Equal(("", 0x80, 0, 1), (state.Mqtt.User, state.Mqtt.EncryptionF, state.Mqtt.UserStatus, state.Gateway.Ntp));
        }

        [Fact]
        public void GatewayRelayTimesReachTheReaderAndTheirNamesAndSwitchesStayOnThePhone()
        {
            using var phone = OpenMqttSettings();
            phone.Do("tap Gateway relays");
            phone.Do("toggle GatewayRelay1Enabled");
            phone.Do("type GatewayRelay1Name Garage");
            phone.Do("slide GatewayRelay1Time 12.6");   // from 5 s on in steps of 2 s
            phone.Do("slide GatewayRelay2Time 0.5");
            phone.Do("tap btnSettings");
            phone.Do("wait 2000");
            Assert.Equal((120, 5), (phone.Reader.Reader.State.Gateway.Relay1Time, phone.Reader.Reader.State.Gateway.Relay2Time));
            var saved = JsonDocument.Parse(JsonDocument.Parse(File.ReadAllText(Environment.GetEnvironmentVariable("XF_BRILERIX_PREFS")))
                .RootElement.GetProperty("BrilerixDeviceList").GetString()).RootElement[0];
            Assert.Equal(("Garage", true), (saved.GetProperty("GatewayRelay1Name").GetString(), saved.GetProperty("GatewayRelay1Enabled").GetBoolean()));
        }

        [Fact]
        public void TheDoorOpensOverMqttWithTheAccountMadeAndTheEncryptionTheReaderWasGiven()
        {
            using var phone = Connect(out _);   // the reader's own encryption is 0x80; MQTT setup gives it the phone's 0x82
            foreach (var step in new[] { "alert no", "tap CloseImage", "back", "wait 2000", "back", "bt off", "wait 2000", "row lvDoors 0" })
                phone.Do(step);
            phone.Do("slide Slide to unlock 300");
            phone.Do("wait 3000");
            Assert.Equal(0x82, phone.Reader.Reader.State.Mqtt.EncryptionF);
            Assert.Contains(phone.Reader.Reader.State.Log, l => l.Type == 10);   // door opened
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
