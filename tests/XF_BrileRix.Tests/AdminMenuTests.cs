using System;
using System.IO;
using PhoneStandIn;
using Xunit;

namespace XF_BrileRix.Tests
{
    /// <summary>The admin menu, device information, event log, firmware upgrade, TCP debug and reset, through
    /// the phone stand-in against the reader stand-in.</summary>
    [Collection("App")]
    public class AdminMenuTests
    {
        /// <summary>The app started against a saved reader FRONTDOOR with current firmware and no gateway (INFO, READER: more of
        /// its device info and state), connected, on the admin menu; before that the user leaves the app with back and
        /// opens it again REOPENED times, in the same process.</summary>
        static PhoneSession OpenAdminMenu(string info = "", string reader = "", int reopened = 0)
        {
            // INFO is spliced into the Info object and READER into the top-level object, so both
            // must start with a comma. For example, info ", \"CounterMainLock\": 42" gives Info {
            // ..., "IoFirmware": "1.2.60" , "CounterMainLock": 42 }. A test that passes
            // MainFirmware or IoFirmware repeats that key after the default one, and the tests
            // below expect the later value to be the one the reader holds.
            string dir = AppCollection.SeedPhone("{ \"Name\": \"FRONTDOOR\", \"Ssid\": \"FRONTDOOR\", \"Password\": \"12345678\","
                + " \"Info\": { \"Peripheral\": 1, \"MainFirmware\": \"1.6.190\", \"IoFirmware\": \"1.2.60\" " + info + " } " + reader + " }",
                "[{\"Name\":\"FRONTDOOR\",\"SSID\":\"FRONTDOOR\",\"Password\":\"12345678\",\"CommunicationType\":1}]");
            Android.StandIn.Phone.StorageDir = dir;
            var phone = PhoneSession.Start(new PhoneOptions { NoBroker = true, ReaderState = Path.Combine(dir, "reader.json") });
            // With reopened 0 the loop is skipped. Otherwise each round leaves with back, launches
            // the same activity type again in this process, and waits 500 ms for it to come up.
            for (int i = 0; i < reopened; i++)
            {
                phone.Do("back");
                Android.StandIn.Phone.Launch(phone.Launched.GetType());
                phone.Do("wait 500");
            }
            // Runs after any reopening, so every test begins connected, on the admin menu.
            AppCollection.EnterAdminMode(phone);
            return phone;
        }

        static DoorDevice.DeviceState Reader(PhoneSession phone) => phone.Reader.Reader.State;

        [Fact]
        public void TheFingerprintTestOpensFromTheMenuAndLeavingReturnsToTheReaderList()
        {
            using var phone = OpenAdminMenu();
            Assert.Contains("popup FPTestPopup", phone.Do("tap btnFPTest"));
            phone.Do("tap btnClose");

            // The screen text begins with the page name, so StartsWith checks which page is in
            // front.
            Assert.StartsWith("AdminDeviceList", phone.Do("tap leftButtonLayout"));
        }

        [Fact]
        public void DeviceInformationShowsTheReaderWhoseClockThePhoneSet()
        {
            // The reader starts with its clock offset at -90000. The range check below passes only
            // if connecting made the app set the reader's clock, bringing the offset within 60 of
            // zero.
            using var phone = OpenAdminMenu(", \"CounterMainLock\": 42", ", \"ClockOffset\": -90000");
            phone.Do("tap Settings");
            string screen = phone.Do("tap btnAboutDevice");

            Assert.Contains("FW version: 1.6.190", screen);
            Assert.Contains("Control unit FW version: 1.2.60", screen);
            Assert.Contains("Door locker counter: 42", screen);
            Assert.Contains(DateTime.Now.ToString("dd.MM.yyyy"), screen);
            Assert.InRange(Reader(phone).ClockOffset, -60, 60);
        }

        [Fact]
        public void TheEventLogShowsTheReadersEntriesNewestFirst()
        {
            using var phone = OpenAdminMenu(reader: @", ""Users"": [ { ""Id"": 1, ""Name"": ""Ana"" }, { ""Id"": 2, ""Name"": ""Bor"" } ],
                ""Fingers"": [ { ""Id"": 0, ""UserIx"": 1, ""FingerNo"": 1 } ], ""Keycodes"": [ { ""Id"": 3, ""UserIx"": 2, ""Code"": ""2468"" } ],
                ""Log"": [ { ""Id"": 1, ""Type"": 2, ""Time"": 1765000000, ""UserIx"": 1, ""AuthId"": 0, ""Source"": 0 },
                           { ""Id"": 2, ""Type"": 10, ""Time"": 1765000000, ""Source"": 0 },
                           { ""Id"": 3, ""Type"": 24, ""Time"": 1765003600, ""UserIx"": 2, ""Source"": 1 },
                           { ""Id"": 4, ""Type"": 4, ""Time"": 1765007200, ""UserIx"": 2, ""AuthId"": 3, ""Source"": 0 },
                           { ""Id"": 5, ""Type"": 10, ""Time"": 1765007200, ""Source"": 0 },
                           { ""Id"": 6, ""Type"": 4, ""Time"": 1764990000, ""Source"": 0 },
                           { ""Id"": 7, ""Type"": 10, ""Time"": 1764990000, ""Source"": 0 } ]");   // a code the reader names no item for
            // Three entries have Type 10 and are left out, so 7 entries give 4 rows, newest first.
            // Row 0 is Id 4 (1765007200), row 1 is Id 3 (1765003600), row 2 is Id 1 (1765000000)
            // and row 3 is Id 6 (1764990000).
            string shortLog = phone.Do("tap Event history");
            Assert.Contains("lvEventlogList: list (4 rows)", shortLog);
            Assert.Matches(@"\[3\] [^\n]*Door opened", shortLog);
            // UserIx 2 resolves to Bor, and AuthId 3 to his keycode 2468. In row 2, AuthId 0
            // resolves to Ana's finger.
            Assert.Matches(@"\[0\] [^\n]*Door opened \| Bor - 2468 \|", shortLog);
            Assert.Matches(@"\[1\] [^\n]*User added \| Bor", shortLog);
            Assert.Matches(@"\[2\] [^\n]*fingerprint[^\n]*Door opened \| Ana", shortLog);

            phone.Do("tap layoutTitle");               // a double tap on the title: TCP debug, and there on its toolbar: the full log
            string fullLog = phone.Do("tap slPing");
            // The full log keeps all seven entries. Row 2 is Id 3 at 1765003600, and AUTH_FP (Id
            // 1) lands at row 4, after Id 2 at the same time, so ties in time must list the higher
            // Id first.
            Assert.Contains("lvEventlogList: list (7 rows)", fullLog);
            Assert.Matches(@"\[2\] [^\n]*ADD_USER", fullLog);
            Assert.Matches(@"\[4\] [^\n]*AUTH_FP", fullLog);
        }

        [Fact]
        public void AFirmwareUpgradeGoesOutAndTheReaderReportsTheNewVersion()
        {
            // 1.6.180 is below the app's 1.6.190, so an upgrade is offered.
            using var phone = OpenAdminMenu(", \"MainFirmware\": \"1.6.180\", \"FpSoftware\": \"17.1\"");
            phone.Do("tap btnNewFirmwareUpgrade");
            string screen = phone.Do("tap btnConfirm");
            // At most 40 waits of 500 ms, 20 seconds in all, stopping as soon as the finished
            // popup shows.
            for (int i = 0; i < 40 && !screen.Contains("popup FirmwareFinishedPopup"); i++)     // the upload takes longer under load
                screen = phone.Do("wait 500");
            Assert.Contains("popup FirmwareFinishedPopup", screen);
            Assert.Equal("1.6.190", Reader(phone).Info.MainFirmware);

            // Reconnects from the reader list, so the version shown below is read back from the
            // reader.
            phone.Do("alert yes");
            phone.Do("tap btnConfirm");
            phone.Do("row lvDevices 0");
            phone.Do("tap btnConnect");
            phone.Do("wait 3000");
            phone.Do("tap Settings");
            Assert.Contains("FW version: 1.6.190", phone.Do("tap btnAboutDevice"));
        }

        [Fact]
        public void BothModulesBehindGetTheMainImageThenTheIoImage()
        {
            // the app offers the upgrade on connecting: the main image (INIT 16), then the IO image, one EOT
            using var phone = OpenAdminMenu(", \"MainFirmware\": \"1.6.180\", \"IoFirmware\": \"1.2.50\", \"FpSoftware\": \"17.1\"");
            phone.Do("tap btnConfirm");
            // Polls the reader's own state rather than the screen, for up to 20 seconds, until the
            // IO image has landed.
            for (int i = 0; i < 40 && Reader(phone).Info.IoFirmware != "1.2.60"; i++)
                phone.Do("wait 500");
            // Compares both versions at once, so a failure shows the pair.
            Assert.Equal(("1.6.190", "1.2.60"), (Reader(phone).Info.MainFirmware, Reader(phone).Info.IoFirmware));

            string screen = phone.Screen();   // the reader restarts: the phone lets it go as after the main image alone
            for (int i = 0; i < 40 && !screen.Contains("popup FirmwareFinishedPopup"); i++)
                screen = phone.Do("wait 500");
            Assert.Contains("popup FirmwareFinishedPopup", screen);
        }

        [Fact]
        public void AnImageTheReaderRefusesShowsTheError()
        {
            using var phone = OpenAdminMenu();
            // a download newer than the app's own image, too long for the reader
            string image = Path.Combine(DataController.SystemSettings.DeviceDownloadDir, "SmartHandle_1_6_b200_model_R.imgmain");
            // 17 MiB of zeros, that is 17,825,792 bytes.
            File.WriteAllBytes(image, new byte[17 * 1024 * 1024]);
            phone.Do("tap btnFirmwareUpgrade");
            string screen = phone.Do("tap btnConfirm");

            Assert.Contains("lblTitle: Firmware update failed.", screen);
            Assert.Equal("1.6.190", Reader(phone).Info.MainFirmware);
            // The download folder is shared by the tests that follow, so the oversized image is
            // removed.
            File.Delete(image);
        }

        [Fact]
        public void TcpDebugUploadsAFileFromTheDownloadFolderAndClearsItsLog()
        {
            using var phone = OpenAdminMenu();
            // The upload reads the file by name from the download folder.
            File.WriteAllText(Path.Combine(DataController.SystemSettings.DeviceDownloadDir, "modelK.imgmain"), "test image, version 1.6.191\n");
            phone.Do("tap Event history");
            phone.Do("tap layoutTitle");
            // ResetEventList empties the list, leaving 0 rows.
            Assert.Contains("LvUserList: list (0 rows)", phone.Do("tap ResetEventList"));

            phone.Do("type txtFilename missing.imgmain");
            // The text is matched as the app spells it.
            Assert.Contains("File missing.imgmain does not exists", phone.Do("tap bUpload"));
            phone.Do("alert yes");
            phone.Do("type txtFilename modelK.imgmain");   // the page is given back
            phone.Do("tap bUpload");
            string screen = phone.Do("wait 1000");
            // Both the init and the data commands of the transfer appear in the screen's log.
            Assert.Contains("alert: Message | Download finished", screen);
            Assert.Contains("FILE_DOWNLOAD_DATA", screen);
            Assert.Contains("FILE_DOWNLOAD_INIT", screen);
        }

        [Fact]
        public void TcpDebugStillUploadsAfterTheAppIsOpenedAgainFourTimes()
        {
            // Four back-and-relaunch rounds in one process before entering admin mode; the upload
            // must still complete afterwards.
            using var phone = OpenAdminMenu(reopened: 4);
            File.WriteAllText(Path.Combine(DataController.SystemSettings.DeviceDownloadDir, "modelK.imgmain"), "test image, version 1.6.191\n");
            phone.Do("tap Event history");
            phone.Do("tap layoutTitle");
            phone.Do("type txtFilename modelK.imgmain");
            phone.Do("tap bUpload");
            string screen = phone.Do("wait 1000");

            Assert.Contains("alert: Message | Download finished", screen);
            Assert.Contains("FILE_DOWNLOAD_DATA", screen);
        }

        [Fact]
        public void AReaderBelowFirmware140IsNotUpgradedAndThePopupCanBeClosed()
        {
            using var phone = OpenAdminMenu(", \"MainFirmware\": \"1.3.9\"");
            // The toast and the title may show after confirming or during the following second, so
            // both screens are searched together.
            string screen = phone.Do("tap btnConfirm") + phone.Do("wait 1000");

            Assert.Contains("toast: Your Firmware is to old and cannot be updated.", screen);
            Assert.Contains("lblTitle: Firmware update failed.", screen);
            // The reader's firmware is left untouched.
            Assert.Equal("1.3.9", Reader(phone).Info.MainFirmware);
        }

        [Fact]
        public void TheReaderIsResetAfterTheUpgradeFromAnOldFirmware()
        {
            using var phone = OpenAdminMenu(", \"MainFirmware\": \"1.5.60\"");
            // From 1.5.60 the app offers 1.5.89, not its newest 1.6.190.
            Assert.Contains("New version: 1.5.89", phone.Screen());
            phone.Do("tap btnConfirm");
            string screen = phone.Do("wait 3000");

            Assert.Contains("toast: Firmware updated.", screen);
            Assert.Equal("1.5.89", Reader(phone).Info.MainFirmware);   // installed at the reset, no EOT
        }
    }
}
