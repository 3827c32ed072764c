using System;
using System.IO;
using System.Linq;
using PhoneStandIn;
using Xunit;

namespace XF_BrileRix.Tests
{
    /// <summary>The reader settings pages, through the phone stand-in against the reader stand-in.</summary>
    [Collection("App")]
    public class SettingsTests
    {
        /// <summary>The app started against a saved reader FRONTDOOR with current firmware and Ana's keypad code 1234
        /// (READER: more of its state, INFO: more of its device info, PERIPHERAL: its peripherals), connected, on the settings page.</summary>
        static PhoneSession OpenSettings(string reader = "", string info = "", int peripheral = 1, bool located = true)
        {
            // A non-empty reader or info argument is pasted inside a JSON object after its last
            // member, so it must begin with a comma, as the callers' ", "FpFar": 4" does.
            string dir = AppCollection.SeedPhone("{ \"Name\": \"FRONTDOOR\", \"Ssid\": \"FRONTDOOR\", \"Password\": \"12345678\","
                + " \"Info\": { \"Peripheral\": " + peripheral + ", \"MainFirmware\": \"1.6.190\", \"IoFirmware\": \"1.2.60\" " + info + " },"
                + " \"Users\": [ { \"Id\": 1, \"Name\": \"Ana\" } ], \"Keycodes\": [ { \"Id\": 0, \"UserIx\": 1, \"Code\": \"1234\" } ] " + reader + " }",
                "[{\"Name\":\"FRONTDOOR\",\"SSID\":\"FRONTDOOR\",\"Password\":\"12345678\",\"CommunicationType\":1}]");
            var phone = PhoneSession.Start(new PhoneOptions { NoBroker = true, ReaderState = Path.Combine(dir, "reader.json") });
            // The position is set before admin mode, and the MQTT test later expects these 48.2
            // and 16.37 in the saved reader list.
            if (located)
                phone.Do("location 48.2 16.37");
            AppCollection.EnterAdminMode(phone);
            phone.Do("tap Settings");
            // Gives the Settings page time to read its values from the reader before a test acts
            // on it.
            phone.Do("wait 1500");
            return phone;
        }

        static DoorDevice.DeviceState Reader(PhoneSession phone) => phone.Reader.Reader.State;

        [Fact]
        public void TheKeySensitivityLevelSetsTheReadersKeypadThreshold()
        {
            using var phone = OpenSettings();
            // The slide alone brings up the popup, and the wait lets the new threshold reach the
            // reader, which keeps it at Ui.Values index 5.
            Assert.Contains("popup KeySensitivityChangedPopup", phone.Do("slide KeySensitivitySlider 3"));
            phone.Do("wait 1000");

            Assert.Equal(20, Reader(phone).Ui.Values[5]);   // model R: level 3 of 30, 25, 20, 18
        }

        [Fact]
        public void AReaderWithoutAKeypadHasNoKeySensitivity()
        {
            using var phone = OpenSettings(info: ", \"Model\": 81");   // model Rs
            string screen = phone.Do("show");
            Assert.Contains("btnSetKeycodeLength", screen);   // the Settings page is open
            Assert.DoesNotContain("KeySensitivitySlider", screen);
        }

        [Fact]
        public void ANewKeycodeLengthReachesTheReaderAndTheUsersCodesGo()
        {
            using var phone = OpenSettings();
            phone.Do("tap btnSetKeycodeLength");
            // Picker entry 2 is expected to give a six-digit length, after which Ana's single code
            // 1234 is gone from the app's user list.
            phone.Do("pick pickerCodeLength 2");
            Assert.Contains("deletes all keypad codes", phone.Do("tap btnConfirm"));
            phone.Do("alert yes");
            phone.Do("wait 1000");

            Assert.Equal(6, Reader(phone).System.KeyLength);
            Assert.Empty(DataController.Users.UserList.Single().KeyCodeList);
        }

        [Fact]
        public void TheLowFingerprintSecurityLevelIsSetAfterItsPopup()
        {
            // The reader starts at FpFar 4, and toggling the switch and confirming the popup is
            // expected to leave it at 3.
            using var phone = OpenSettings(", \"FpFar\": 4");
            Assert.Contains("popup FarChangePopup", phone.Do("toggle swFarSwitch"));
            phone.Do("tap btnConfirm");

            Assert.Contains("The fingerprint security level has been changed.", phone.Do("wait 1000"));
            Assert.Equal(3, Reader(phone).FpFar);
        }

        [Fact]
        public void TheLedAndBuzzerLevelsReachTheReader()
        {
            using var phone = OpenSettings();
            phone.Do("slide ExternalLEDPower 60");
            phone.Do("slide IntegratedLEDPower 45");   // waits for the 1 s throttle
            phone.Do("toggle swDemoMode");               // sent at once: its reply comes first
            phone.Do("tap btnAdvancedSettingsUI");
            phone.Do("slide KeyboardLEDPower 70");
            phone.Do("slide KeyboardLEDActPower 60");
            phone.Do("slide RgbLEDPower 40");
            phone.Do("slide RgbLEDActPower 90");
            phone.Do("slide BuzzerSoundVolume 30");
            phone.Do("wait 1500");

            // Ui.Values starts with the buzzer, then the RGB active, RGB, keyboard LED and
            // keyboard active levels, so the slides 30, 90, 40, 70 and 60 appear in that order.
            // The external and integrated LED levels go to System as SLed and HLed.
            Assert.Equal(new[] { 30, 90, 40, 70, 60 }, Reader(phone).Ui.Values.Take(5));
            Assert.Equal((60, 45), (Reader(phone).System.SLed, Reader(phone).System.HLed));
        }

        [Fact]
        public void TheKeyboardSetUpIsSavedAndRecalibratedThenSetBackToTheFactoryDefault()
        {
            using var phone = OpenSettings();
            phone.Do("tap btnAdvancedSettingsKey");
            // LP_MODE and TTD land at Ui.Values indexes 7 and 8, and the reset is expected to put
            // back 0 and 5.
            phone.Do("type LP_MODE 1");
            phone.Do("type TTD 7");
            Assert.Contains("toast: Calibration in progress ...", phone.Do("tap btnSaveKeyboardSettings") + phone.Do("wait 1000"));
            Assert.Equal(new[] { 1, 7 }, Reader(phone).Ui.Values.Skip(7).Take(2));

            phone.Do("tap btnResetKeyboardSettings");
            phone.Do("wait 1000");
            Assert.Equal(new[] { 0, 5 }, Reader(phone).Ui.Values.Skip(7).Take(2));
        }

        [Fact]
        public void TheExternalSignalAndTheUserRelayTimeReachTheReader()
        {
            // IoUser 5 is shown as 0.5 s, so the unit is tenths of a second, and sliding to 8 is
            // expected to store 8 × 10 = 80.
            using var phone = OpenSettings(", \"System\": { \"IoUser\": 5 }");
            Assert.Contains("UserRelayTime: slider 0.5 ", phone.Do("show"));   // the reader's 0.5 s
            phone.Do("slide UserRelayTime 8");
            phone.Do("tap btnExternalSignalSetting");
            phone.Do("toggle ExternalKeyRelay");
            Assert.Contains("ExternalKeyRelay: switch on", phone.Do("toggle ExternalKeyRelay"));   // off again: the setting stays
            phone.Do("tap btnConfirm");

            Assert.Equal((80, 1), (Reader(phone).System.IoUser, Reader(phone).System.SensorIo));
        }

        [Fact]
        public void TheMotorHandlesLedPowerOnSettingsReachesTheReaderAndTheLeftPageStaysQuiet()
        {
            // Peripheral 0x11 instead of the default 1 brings the motor handle's LED slider onto
            // the page, at 50 within 0 to 60.
            using var phone = OpenSettings(peripheral: 0x11);
            Assert.Contains("MotorHandleLedSlider1: slider 50 (0-60)", phone.Do("show"));
            phone.Do("slide MotorHandleLedSlider1 40");
            phone.Do("wait 1000");
            Assert.Equal(40, Reader(phone).MotorHandle.Led1);
            phone.Do("back");
            phone.Do("wait 500");
            phone.Do("back");   // admin mode left: the reader is disconnected
            // The screens of two waits are joined, so a late disconnection notice would still be
            // caught.
            Assert.DoesNotContain("The reader is not connected.", phone.Do("wait 1000") + phone.Do("wait 1000"));
        }

        [Fact]
        public void MqttOffAndTheGeofenceModeWithThePhonesPositionAreSavedForTheReader()
        {
            using var phone = OpenSettings(", \"Mqtt\": { \"User\": \"frontdoor\", \"Password\": \"pw123456\", \"Server\": \"127.0.0.1\","
                + " \"ClientId\": \"A1B2C3D4E5F6\" }, \"Gateway\": { \"Firmware\": \"1.0.20\" }", peripheral: 0x09);
            phone.Do("toggle chkUseMqttCommunication");
            phone.Do("pick pickerDoorOpenMode 1");
            phone.Do("wait 1000");

            // The saved reader list is read back under the same preference key the seed writes,
            // and its position is the one OpenSettings gave the phone.
            string saved = Xamarin.Essentials.Preferences.Get("BrilerixDeviceList", "");
            Assert.Contains("\"UseMqttConnection\":false", saved);
            Assert.Contains("\"DoorOpenMode\":1", saved);
            Assert.Contains("\"Latitude\":48.2,\"Longitude\":16.37", saved);
        }

        [Fact]
        public void WithoutThePhonesPositionTheGeofenceModeWaitsNoLonger()
        {
            // The check is that the page does not stay busy waiting for a position and that
            // DoorOpenMode 1 never reaches the saved list.
            using var phone = OpenSettings(located: false);
            phone.Do("pick pickerDoorOpenMode 1");

            Assert.DoesNotContain("(busy)", phone.Do("wait 1000"));
            Assert.DoesNotContain("\"DoorOpenMode\":1", Xamarin.Essentials.Preferences.Get("BrilerixDeviceList", ""));
        }
    }
}
