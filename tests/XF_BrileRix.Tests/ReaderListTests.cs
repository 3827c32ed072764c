using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Broker;
using DoorDevice;
using PhoneStandIn;
using Xunit;

namespace XF_BrileRix.Tests
{
    /// <summary>The saved readers and adding / removing one, through the phone stand-in against the reader stand-in.</summary>
    [Collection("App")]
    public class ReaderListTests
    {
        static PhoneSession Start(string savedList, PhoneOptions options = null)
        {
            string prefs = Path.Combine(Path.GetTempPath(), "readers-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(prefs, "{\"BrilerixDeviceList\":" + savedList + "}");
            Environment.SetEnvironmentVariable("XF_BRILERIX_PREFS", prefs);
            return PhoneSession.Start(options);
        }

        /// <summary>A reader already set up (FRONTDOOR), saved as seen over Bluetooth; the reader runs outside the phone,
        /// so its radio address is known before the app starts.</summary>
        static PhoneSession StartBesideReader(DoorDeviceHost reader, string fields)
        {
            string ble = "127.0.0.1:" + reader.Ble.Port;
            var uuid = AppCollection.BleId(reader.Reader.State.Address);
            var phone = Start("\"[{\\\"Name\\\":\\\"FRONTDOOR\\\",\\\"Password\\\":\\\"abcd1234\\\",\\\"CommunicationType\\\":1,\\\"DeviceUuid\\\":\\\"" + uuid + "\\\"" + fields + "}]\"",
                new PhoneOptions { ReaderTcp = "127.0.0.1:" + reader.Tcp.Port, ReaderBle = ble, NoBroker = true });
            phone.Do("wait 3000");                     // the first scan finds it in range
            return phone;
        }

        static DoorDeviceHost SetUpReader() => DoorDeviceHost.Start(new DeviceOptions { TcpPort = 0, BlePort = 0, Mqtt = false },
            new DeviceState { Name = "iN00FRONTDOOR", Ssid = "iN00FRONTDOOR", Password = "abcd1234" });

        [Fact]
        public void TheSavedReadersShowWhetherTheyAreInRangeOrBehindAGateway()
        {
            // FRONTDOOR is the reader the phone reaches; BACKDOOR is out of range with its gateway's account; SIDEDOOR is out of range
            string dir = AppCollection.SeedPhone("{\"Name\":\"iN00FRONTDOOR\",\"Ssid\":\"iN00FRONTDOOR\",\"Password\":\"abcd1234\"}",
                "[{\"Name\":\"FRONTDOOR\",\"Password\":\"abcd1234\",\"CommunicationType\":1,\"DoorOpenPermission\":true}," +
                "{\"Name\":\"BACKDOOR\",\"CommunicationType\":1,\"DoorOpenPermission\":true,\"MqttBrokerUrl\":\"127.0.0.1\",\"MqttBrokerPort\":8883," +
                "\"MqttBrokerUsername\":\"BRILERIX_00011234\",\"MqttBrokerPassword\":\"Pa55word!xyz\",\"MqttClientID\":\"GW0001\"}," +
                "{\"Name\":\"SIDEDOOR\",\"CommunicationType\":1,\"DoorOpenPermission\":true}]");
            using var phone = PhoneSession.Start(new PhoneOptions { NoBroker = true, ReaderState = Path.Combine(dir, "reader.json") });
            string screen = phone.Do("wait 3000");     // the first scan finds FRONTDOOR
            Assert.Contains("[0] FRONTDOOR | image locked_white\n", screen.Replace("\r", ""));
            Assert.Contains("[1] BACKDOOR | image locked_gray | Open the door over the internet", screen);
            Assert.Contains("[2] SIDEDOOR | image locked_gray | The reader is not in Bluetooth range.", screen);

            screen = phone.Do("tap leftButtonLayout");
            Assert.Contains("[0] image door_white | FRONTDOOR | Reader | image signal_4 | image bt_blue_small", screen);
            Assert.Contains("[1] image door_gray | BACKDOOR | Reader | image cloud_small", screen);
            Assert.Contains("[2] image door_gray | SIDEDOOR | Reader | image  | image bt_gray_small", screen);
        }

        [Fact]
        public void ADoorInRangeOpensOverBleForAPhoneTheReaderHoldsAndTheReaderLogsIt()
        {
            using var reader = SetUpReader();
            using var phone = StartBesideReader(reader, ",\\\"DoorOpenPermission\\\":true");
            reader.Reader.State.Phones.Add(new PhoneRecord { Id = 1, Imei = "11111111111111L" });   // another phone, not this one
            Assert.Contains("This phone has no permission to open the door.", Until(phone, "row lvDoors 0", "This phone has no permission to open the door."));
            phone.Do("wait 3500");                     // the refusal shows 3 s
            AppCollection.HoldThisPhone(reader.Reader.State);
            Assert.Contains("Door opened", Until(phone, "row lvDoors 0", "Door opened"));
            Assert.Contains(reader.Reader.State.Log, l => l.Type == 10);
        }

        /// <summary>The reader list, the reader's action popup, Connect: the initial load, then the admin menu.</summary>
        static string EnterAdminMode(PhoneSession phone)
        {
            phone.Do("tap leftButtonLayout");
            return ConnectFromTheList(phone);
        }

        /// <summary>On the reader list: the first reader's action popup, Connect, the initial load, then the admin menu.</summary>
        static string ConnectFromTheList(PhoneSession phone)
        {
            phone.Do("row lvDevices 0");
            phone.Do("tap btnConnect");
            Xamarin.Forms.Platform.Android.Headless.Loop.RunUntil(() => phone.Screen().StartsWith("AdminMenu") && !phone.Screen().Contains("LoadingPopup"), 10000);
            string screen = phone.Do("show");
            // the admin menu's own notices (firmware update, gateway set-up) are closed
            for (int i = 0; i < 3 && screen.Contains("popup "); i++)
                screen = phone.Do("tap btnCancel");
            return screen;
        }

        [Fact]
        public void AdminModeLoadsTheReaderThenShowsTheAdminMenu()
        {
            using var reader = SetUpReader();
            using var phone = StartBesideReader(reader, "");
            string screen = EnterAdminMode(phone);
            Assert.StartsWith("AdminMenu", screen);
            Assert.DoesNotContain("popup LoadingPopup", screen);           // the load has ended
            Assert.Contains(reader.Reader.AdminToken, b => b != 0);        // in the admin session the reader granted
        }

        [Fact]
        public void AReaderWithAnotherAdminPhoneDeniesAdminModeAndWaitAdminModePopupAsksAgainUntilTheAdminFinger()
        {
            var state = new DeviceState { Name = "iN00FRONTDOOR", Ssid = "iN00FRONTDOOR", Password = "abcd1234" };
            state.System.AdminImei = "0000000000000001";
            using var reader = DoorDeviceHost.Start(new DeviceOptions { TcpPort = 0, BlePort = 0, Mqtt = false }, state);
            using var phone = StartBesideReader(reader, "");
            phone.Do("tap leftButtonLayout");
            phone.Do("row lvDevices 0");
            phone.Do("tap btnConnect");
            Xamarin.Forms.Platform.Android.Headless.Loop.RunUntil(() => phone.Screen().Contains("popup WaitAdminModePopup"), 10000);
            Assert.StartsWith("AdminDeviceList", phone.Screen());
            Assert.Contains("popup WaitAdminModePopup", phone.Screen());

            reader.Act("admin-confirm");               // the admin finger at the reader: the login asked again is granted
            var saved = DataController.ReaderConnection.BrilerixDoorDevices.BrilerixDoorDeviceList[0];
            Xamarin.Forms.Platform.Android.Headless.Loop.RunUntil(() => saved.DoorOpenPermission, 10000);
            Assert.True(saved.DoorOpenPermission);
            phone.Do("tap btnCancel");
            Assert.StartsWith("AdminMenu", ConnectFromTheList(phone));   // this phone is the reader's admin phone now
        }

        [Fact]
        public void TheReaderIsRenamedAndGetsANewWifiPassword()
        {
            using var reader = SetUpReader();
            using var phone = StartBesideReader(reader, "");
            EnterAdminMode(phone);
            phone.Do("tap FRONTDOOR");                 // the reader's name heads the admin menu
            phone.Do("tap btnRename");
            phone.Do("type txtDeviceName BACKDOOR");
            string screen = phone.Do("tap btnConfirm");
            Assert.Contains("alert: Warning | The reader has been renamed to BACKDOOR.", screen);
            Assert.Equal("iN00BACKDOOR", reader.Reader.State.Name);
            // the app has left the reader, which restarts (busy): admin mode again for the new password
            for (int i = 0; i < 3 && screen.Contains("alert: "); i++)
                screen = phone.Do("alert yes");
            phone.Do("wait 5500");
            ConnectFromTheList(phone);
            phone.Do("tap BACKDOOR");
            phone.Do("tap btnShowPassword");
            phone.Do("type txtPassword wxyz9876");
            phone.Do("tap btnConfirm");
            phone.Do("wait 2000");
            Assert.Equal("wxyz9876", reader.Reader.State.Password);
        }

        [Theory]
        [InlineData("Slide to unlock", 10)]
        [InlineData("Slide to trigger", 14)]  // gateway relay 1
        public void ADoorOutOfRangeOpensOverMqttWithTheSlide(string slider, int logged)
        {
            var broker = Task.Run(() => BrokerServer.StartAsync()).GetAwaiter().GetResult();   // off the UI thread of the last session
            broker.Store.AddUser("BRILERIX_00011234", "Pa55word!xyz");
            broker.Store.SetRules("BRILERIX_00011234", new[] { new AclRule { action = "all", permission = "allow", topic = "BRILERIX/GW0001/#" } }, true);
            var state = new DeviceState { Name = "iN00FRONTDOOR", Ssid = "iN00FRONTDOOR", Password = "abcd1234" };
            (state.Mqtt.User, state.Mqtt.Password, state.Mqtt.ClientId) = ("BRILERIX_00011234", "Pa55word!xyz", "GW0001");
            (state.Mqtt.SecretKey, state.Mqtt.EncryptionF, state.Mqtt.Server, state.Mqtt.Port) = ("00112233445566778899AABBCCDDEEFF", 0x82, "127.0.0.1", broker.MqttPort);
            using var reader = DoorDeviceHost.Start(new DeviceOptions { TcpPort = 0, BlePort = 0 }, state);
            string saved = "\"[{\\\"Name\\\":\\\"FRONTDOOR\\\",\\\"Password\\\":\\\"abcd1234\\\",\\\"CommunicationType\\\":1,\\\"DoorOpenPermission\\\":true," +
                "\\\"MqttBrokerUrl\\\":\\\"127.0.0.1\\\",\\\"MqttBrokerPort\\\":" + broker.MqttPort + ",\\\"MqttBrokerUsername\\\":\\\"BRILERIX_00011234\\\",\\\"MqttBrokerPassword\\\":\\\"Pa55word!xyz\\\"," +
                "\\\"MqttClientID\\\":\\\"GW0001\\\",\\\"MqttSecretKey\\\":\\\"00112233445566778899AABBCCDDEEFF\\\",\\\"MqttEncryptionF\\\":130,\\\"GatewayRelay1Enabled\\\":true}]\"";
            try
            {
                // out of Bluetooth range: the phone reaches only the reader's Wi-Fi side and the broker
                using var phone = Start(saved, new PhoneOptions { ReaderTcp = "127.0.0.1:" + reader.Tcp.Port, Broker = "127.0.0.1:" + broker.MqttPort, BrokerApi = broker.ApiBaseUrl });
                AppCollection.HoldThisPhone(reader.Reader.State);
                Assert.Contains("Open the door over the internet", Until(phone, "show", "Open the door over the internet"));
                for (int i = 0; i < 20 && !reader.Reader.MqttSubscribed; i++)   // the reader listens before the phone sends
                    phone.Do("wait 500");
                phone.Do("row lvDoors 0");
                phone.Do("slide " + slider + " 300");
                for (int i = 0; i < 20 && !reader.Reader.State.Log.Any(l => l.Type == logged); i++)
                    phone.Do("wait 500");
                Assert.Contains(reader.Reader.State.Log, l => l.Type == logged);
            }
            finally
            {
                Task.Run(() => broker.DisposeAsync().AsTask()).Wait();
            }
        }

        [Theory]
        [InlineData("abcd1234", "toast: The reader has been added to the list.")]
        [InlineData("wrong123", "popup BleErrorPopup")]     // its access point does not take a wrong password
        public void AReaderSetUpIsAddedOverItsWifiAccessPointWithItsPassword(string password, string shown)
        {
            string state = Path.Combine(Path.GetTempPath(), "reader-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(state, "{\"Name\":\"iN00FRONTDOOR\",\"Ssid\":\"iN00FRONTDOOR\",\"Password\":\"abcd1234\"}");
            using var phone = Start("\"[]\"", new PhoneOptions { ReaderState = state, NoBroker = true });
            phone.Do("tap leftButtonLayout");
            string screen = Until(phone, "tap btnConfirm", "image wifi | FRONTDOOR");
            var rows = screen.Split('\n').Where(l => l.Contains("] image ")).ToList();
            phone.Do("row lvDevices " + rows.FindIndex(l => l.Contains("image wifi | FRONTDOOR")));
            phone.Do("type txtPassword " + password);
            screen = Until(phone, "tap btnConnect", shown);
            Assert.Contains(shown, screen);
            Assert.Equal(password == "abcd1234", File.ReadAllText(Environment.GetEnvironmentVariable("XF_BRILERIX_PREFS")).Contains("\\u0022CommunicationType\\u0022:0"));
        }

        [Theory]
        [InlineData("\"[]\"", "btnConfirm", "tap btnConfirm")]   // adding: the first-reader help's Connect
        [InlineData("\"[{\\\"Name\\\":\\\"GARAGE\\\",\\\"Password\\\":\\\"gara9999\\\",\\\"CommunicationType\\\":0}]\"", "lvDevices: list (1 rows)", "row lvDevices 0", "btnConnect", "tap btnConnect")]   // Connect on a saved Wi-Fi reader
        public void WithWifiOffAddingOrConnectingAReaderShowsNoWifiPopup(string saved, params string[] shownThenDone)
        {
            // no reader in Bluetooth range: a new one found by the scan would show its own popup instead
            using var phone = Start(saved, new PhoneOptions { NoBroker = true, NoReader = true });
            Android.StandIn.Phone.WifiEnabled = false;
            try
            {
                phone.Do("tap leftButtonLayout");
                for (int i = 0; i < shownThenDone.Length; i += 2)
                {
                    Until(phone, "show", shownThenDone[i]);   // the view shows, then the tap
                    phone.Do(shownThenDone[i + 1]);
                }
                Assert.Contains("popup NoWifiPopup", Until(phone, "show", "popup NoWifiPopup"));
            }
            finally
            {
                Android.StandIn.Phone.WifiEnabled = true;
            }
        }

        /// <summary>The reader list with none saved, the first-reader help's Connect (the search), then the new reader's
        /// Bluetooth row (its access point is listed too); the list page's own notice of a new reader, when it shows
        /// first, goes on to the search.</summary>
        static void ChooseTheNewReader(PhoneSession phone)
        {
            phone.Do("tap leftButtonLayout");
            string screen = phone.Do("tap btnConfirm");
            for (int i = 0; i < 20 && (screen.Contains("popup NewBtDevicePopup") || !screen.Contains("small | BRILERIX_0001")) && !screen.Contains("txtPassword"); i++)
                screen = phone.Do(screen.Contains("popup NewBtDevicePopup") ? "tap btnConfirm" : "wait 500");
            if (!screen.Contains("txtPassword"))       // not chosen through the new-reader notice
                phone.Do("row lvDevices " + screen.Split('\n').Where(l => l.Contains("] image ")).ToList().FindIndex(l => l.Contains("small | BRILERIX_0001")));
        }

        [Fact]
        public void AReaderOutOfReachWhenAddedShowsBleErrorPopupAndOkTriesAgain()
        {
            using var phone = Start("\"[]\"", new PhoneOptions { NoBroker = true });
            ChooseTheNewReader(phone);
            phone.Do("type txtPassword abcd1234");
            phone.Reader.Ble.Dispose();                // the reader goes out of reach
            Assert.Contains("popup BleErrorPopup", Until(phone, "tap btnConnect", "popup BleErrorPopup"));
            Assert.Contains("popup BleErrorPopup", Until(phone, "tap btnConfirm", "popup BleErrorPopup"));   // OK tries again
        }

        /// <summary>The action, then waits of half a second until the screen shows the text, 10 s at most: a connection
        /// fails or answers on another thread, later than the screen settles when the machine is busy.</summary>
        static string Until(PhoneSession phone, string action, string text)
        {
            string screen = phone.Do(action);
            for (int i = 0; i < 20 && !screen.Contains(text); i++)
                screen = phone.Do("wait 500");
            return screen;
        }

        [Fact]
        public void ANewReaderRefusesAWrongPasswordAtPairingAndPairingPopupShows()
        {
            using var phone = Start("\"[]\"", new PhoneOptions { NoBroker = true });
            ChooseTheNewReader(phone);
            phone.Do("type txtPassword wrongpw99");
            string screen = Until(phone, "tap btnConnect", "popup PairingPopup");
            Assert.Contains("popup PairingPopup", screen);
            Assert.DoesNotContain("txtDeviceName", screen);       // no way on to the rename, which would store the password
        }

        [Fact]
        public void ANewReaderFoundOverBleIsPairedRenamedAndSaved()
        {
            using var phone = Start("\"[]\"");
            ChooseTheNewReader(phone);
            phone.Do("type txtPassword 12345678");     // the new reader's password
            string screen = Until(phone, "tap btnConnect", "txtDeviceName");
            phone.Do("type txtDeviceName FRONTDOOR");
            phone.Do("tap btnConfirm");
            phone.Do("wait 3000");

            Assert.Equal("iN00FRONTDOOR", phone.Reader.Reader.State.Name);
            Assert.Equal("12345678", phone.Reader.Reader.State.Password);
            Assert.Contains("FRONTDOOR", File.ReadAllText(Environment.GetEnvironmentVariable("XF_BRILERIX_PREFS")));
        }

        [Fact]
        public void HelpPlaysTheVideoAndOpensTheManualInTheBrowser()
        {
            // No reader in range: a new one found by the scan would put "New reader found" over the help.
            using var phone = Start("\"[]\"", new PhoneOptions { NoBroker = true, NoReader = true });
            phone.Do("tap leftButtonLayout");
            phone.Do("tap btnHelp");                   // on the first-reader help
            Assert.Contains("web https://www.youtube.com/embed/", phone.Do("tap btnVideoHelp3"));
            phone.Do("tap CloseImage");
            Xamarin.Forms.Platform.Android.Headless.Loop.RunUntil(() => phone.Screen().Contains("imgRight"), 10000);
            phone.Do("tap imgRight");
            Xamarin.Forms.Platform.Android.Headless.Loop.RunUntil(() => phone.Screen().Contains("btnPdfHelp"), 10000);
            phone.Do("tap btnPdfHelp");
            Assert.Contains(Xamarin.Forms.Platform.Android.Headless.OpenedUris, u => u.AbsoluteUri.StartsWith("https://www.manuals-portal.example/wp-content/uploads/"));
        }

        [Fact]
        public void ARemovedReaderStaysRemovedAfterARestart()
        {
            string saved = "\"[{\\\"Name\\\":\\\"FRONTDOOR\\\",\\\"SSID\\\":\\\"iN00FRONTDOOR\\\",\\\"Password\\\":\\\"abcd1234\\\",\\\"CommunicationType\\\":1}]\"";
            using (var phone = Start(saved))
            {
                Assert.Contains("FRONTDOOR", phone.Do("tap leftButtonLayout"));
                phone.Do("row lvDevices 0");
                Assert.Contains("Remove reader FRONTDOOR", phone.Do("tap btnRemove"));
                Assert.Contains("lvDevices: list (0 rows)", phone.Do("alert yes"));
            }
            string prefs = Environment.GetEnvironmentVariable("XF_BRILERIX_PREFS");
            using (var phone = PhoneSession.Start())
            {
                Assert.Contains("lvDevices: list (0 rows)", phone.Do("tap leftButtonLayout"));
            }
            Assert.DoesNotContain("FRONTDOOR", File.ReadAllText(prefs));
        }
    }
}
