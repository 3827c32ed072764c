using System;
using System.IO;
using System.Linq;
using PhoneStandIn;
using Xunit;

namespace XF_BrileRix.Tests
{
    /// <summary>Timers and free entrance, through the phone stand-in against the reader stand-in.</summary>
    [Collection("App")]
    public class TimerTests
    {
        // FRONTDOOR with Ana (id 1, keypad code 1234) and the timer Office (08:00-17:00, MON-FRI), no LED timer yet.
        const string Seed = @"{ ""Name"": ""FRONTDOOR"", ""Ssid"": ""iN00FRONTDOOR"", ""Password"": ""abcd1234"", ""System"": { ""KeyLength"": 4 },
            ""Users"": [ { ""Id"": 1, ""Name"": ""Ana"" } ], ""Keycodes"": [ { ""Id"": 0, ""UserIx"": 1, ""Code"": ""1234"" } ],
            ""Timers"": [ { ""Id"": 1, ""Name"": ""Office"", ""TStart"": 28800, ""TEnd"": 61200, ""MDay"": 31, ""Io"": 0 } ] }";

        /// <summary>The app started against the seeded reader, saved as a BLE reader (its id follows the reader's
        /// Bluetooth address), connected in admin mode, on the timers page with the LED timer's warning closed.</summary>
        static PhoneSession OpenTimers()
        {
            string dir = AppCollection.SeedPhone(Seed, "[{\"Name\":\"FRONTDOOR\",\"SSID\":\"iN00FRONTDOOR\",\"Password\":\"abcd1234\",\"CommunicationType\":1,"
                + "\"DeviceUuid\":\"" + AppCollection.BleId("C0:FF:EE:00:00:01") + "\"}]");
            var phone = PhoneSession.Start(new PhoneOptions { NoBroker = true, ReaderState = Path.Combine(dir, "reader.json") });
            phone.Do("location 48.2 16.37");
            phone.Do("tap leftButtonLayout");
            phone.Do("row lvDevices 0");
            phone.Do("tap btnConnect");
            phone.Do("wait 3000");
            // The firmware notice is closed only when it shows, and the second wait lets the admin
            // load finish.
            if (phone.Screen().Contains("popup FirmwareUpgradePopup"))
                phone.Do("tap btnCancel");
            phone.Do("wait 3000");
            // The tap's screen and the screen after two seconds are joined, so the warning is
            // found whichever one shows it.
            Assert.Contains("popup WarningAddLedTimerPopup", phone.Do("tap Timers") + phone.Do("wait 2000"));
            phone.Do("tap btnClose");
            return phone;
        }

        static DoorDevice.DeviceState Reader(PhoneSession phone) => phone.Reader.Reader.State;

        [Fact]
        public void ANewTimerNeedsAFreeNameAndReachesTheReader()
        {
            using var phone = OpenTimers();
            phone.Do("tap imgRight");
            phone.Do("type Name Office");
            // Office already exists in the seed, so the same name is refused, and a name of only a
            // space is refused as empty.
            Assert.Contains("alert: Warning | A timer with this name already exists.", phone.Do("tap leftButtonLayout"));
            phone.Do("alert no");
            phone.Do("type Name  ");
            Assert.Contains("alert: Warning | Timer name is required.", phone.Do("tap leftButtonLayout"));
            phone.Do("alert no");
            // Ž takes two bytes in UTF-8, so ten typed become eight: 8 × 2 = 16 bytes.
            Assert.Contains("entry \"ŽŽŽŽŽŽŽŽ\"", phone.Do("type Name ŽŽŽŽŽŽŽŽŽŽ"));   // cut to the reader's 16 bytes
            phone.Do("type Name Night");
            phone.Do("type tpStartTime 20:00");
            phone.Do("type tpEndTime 23:30");
            phone.Do("tap btnSunday");
            phone.Do("tap leftButtonLayout");

            var night = Reader(phone).Timers.Single(t => t.Name == "Night");
            // 20:00 is 20 × 3600 = 72000 and 23:30 is 23.5 × 3600 = 84600, and 63 is the day mask
            // expected once Sunday is tapped.
            Assert.Equal((72000, 84600, 63), (night.TStart, night.TEnd, night.MDay));
        }

        [Fact]
        public void ATimerIsDisabledThenDeleted()
        {
            using var phone = OpenTimers();
            // Office is opened as row 1, and the checks then find it by name rather than by
            // position.
            phone.Do("row TimerList 1");
            phone.Do("toggle swEnabled");
            phone.Do("tap leftButtonLayout");
            Assert.False(Reader(phone).Timers.Single(t => t.Name == "Office").Enabled);

            phone.Do("row TimerList 1");
            Assert.Contains("alert: Warning", phone.Do("tap basket"));
            phone.Do("alert yes");
            phone.Do("wait 1000");
            Assert.DoesNotContain(Reader(phone).Timers, t => t.Name == "Office");
        }

        [Fact]
        public void UsersAssignedToATimerHaveItOnTheirItems()
        {
            using var phone = OpenTimers();
            phone.Do("row TimerList 1");
            phone.Do("tap SectionTimers");
            phone.Do("row LvUserList 0");
            phone.Do("tap btnClose");
            phone.Do("tap leftButtonLayout");

            var code = Reader(phone).Keycodes.Single();
            // Timerx 1 is the seeded Office timer's Id, set on Ana's only keycode.
            Assert.Equal((1, 1), (code.Timerx, code.TimerxEn));
        }

        // Opening the list made the automatic LED timer, gave the reader the phone's position and read back the sun times
        // of that position (the reader's earlier one is Ljubljana's).
        [Fact]
        public void TheLedTimerIsMadeWithThePhonesPosition()
        {
            using var phone = OpenTimers();

            Assert.Contains(Reader(phone).Timers, t => t.Name == "LED");
            // The reader stores degrees in millionths, so 48.2 × 1,000,000 = 48200000, while the
            // app keeps the decimal 48.2.
            Assert.Equal((48200000, 16370000), (Reader(phone).Geo.Latitude, Reader(phone).Geo.Longitude));
            Assert.Equal(48.2M, DataController.SystemSettings.TimerGeoData.Latitude);
        }

        [Fact]
        public void FreeEntranceIsSwitchedOnAfterTheAdminFingerAndOff()
        {
            using var phone = OpenTimers();
            phone.Do("tap btnFreeEntrance");
            phone.Do("toggle swEnabled");
            phone.Do("type txtLengthMinutes 30");
            Assert.Contains("Confirm with an administrator fingerprint on the reader.", phone.Do("tap btnConfirm"));
            Assert.Contains("Free entrance enabled.", phone.Do("reader admin-confirm"));
            phone.Do("tap btnClose");
            Assert.Equal(30, Reader(phone).FreeEntrance.Minutes);

            phone.Do("tap btnFreeEntrance");
            phone.Do("toggle swEnabled");
            // Switching off also needs the finger, after which the reader's minutes are 0.
            phone.Do("tap btnConfirm");
            phone.Do("reader admin-confirm");
            Assert.Equal(0, Reader(phone).FreeEntrance.Minutes);
        }
    }
}
