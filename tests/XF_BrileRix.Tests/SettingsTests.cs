using System;
using System.IO;
using System.Linq;
using PhoneStandIn;
using Xunit;

namespace XF_BrileRix.Tests
{
    /// <summary>The reader settings pages (issue 13), through the phone stand-in against the reader stand-in.</summary>
    [Collection("App")]
    public class SettingsTests
    {
        /// <summary>The app started against a saved reader FRONTDOOR with current firmware and Ana's keypad code 1234
        /// (READER: more of its state, INFO: more of its device info), connected, on the settings page.</summary>
        static PhoneSession OpenSettings(string reader = "", string info = "")
        {
            string dir = AppCollection.SeedPhone("{ \"Name\": \"FRONTDOOR\", \"Ssid\": \"FRONTDOOR\", \"Password\": \"12345678\","
                + " \"Info\": { \"Peripheral\": 1, \"MainFirmware\": \"1.6.190\", \"IoFirmware\": \"1.2.60\" " + info + " },"
                + " \"Users\": [ { \"Id\": 1, \"Name\": \"Ana\" } ], \"Keycodes\": [ { \"Id\": 0, \"UserIx\": 1, \"Code\": \"1234\" } ] " + reader + " }",
                "[{\"Name\":\"FRONTDOOR\",\"SSID\":\"FRONTDOOR\",\"Password\":\"12345678\",\"CommunicationType\":1}]");
            var phone = PhoneSession.Start(new PhoneOptions { NoBroker = true, ReaderState = Path.Combine(dir, "reader.json") });
            phone.Do("tap leftButtonLayout");
            phone.Do("wait 3000");
            phone.Do("row lvDevices 0");
            phone.Do("tap btnConnect");
            phone.Do("wait 3000");
            phone.Do("tap Settings");
            phone.Do("wait 1500");
            return phone;
        }

        static DoorDevice.DeviceState Reader(PhoneSession phone) => phone.Reader.Reader.State;

        [Fact]
        public void ANewKeycodeLengthReachesTheReaderAndTheUsersCodesGo()
        {
            using var phone = OpenSettings();
            phone.Do("tap btnSetKeycodeLength");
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
            using var phone = OpenSettings(", \"FpFar\": 4");
            Assert.Contains("popup FarChangePopup", phone.Do("toggle swFarSwitch"));
            phone.Do("tap btnConfirm");

            Assert.Contains("The fingerprint security level has been changed.", phone.Do("wait 1000"));
            Assert.Equal(3, Reader(phone).FpFar);
        }
    }
}
