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
        public void TheSavedReadersShowWhetherTheyAreInRangeBehindAGatewayOrBusy()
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

            // a renamed reader restarts: busy on the list
            phone.Do("row lvDevices 0");
            phone.Do("tap btnConnect");
            screen = phone.Do("wait 3000");
            for (int i = 0; i < 3 && screen.Contains("popup "); i++)
                screen = phone.Do("tap btnCancel");
            phone.Do("tap FRONTDOOR");
            phone.Do("tap btnRename");
            phone.Do("type txtDeviceName MAINDOOR");
            phone.Do("tap btnConfirm");
            phone.Do("tap btnCancel");
            Assert.Contains("[0] (busy) | MAINDOOR |", phone.Do("back"));
        }

        [Fact]
        public void ADoorInRangeOpensOverBleAndTheReaderLogsIt()
        {
            using var reader = SetUpReader();
            using var phone = StartBesideReader(reader, ",\\\"DoorOpenPermission\\\":true");
            Assert.Contains("Door opened", phone.Do("row lvDoors 0"));
            Assert.Contains(reader.Reader.State.Log, l => l.Type == 10);
        }

        /// <summary>The reader list, the reader's action popup, Connect: the initial load, then the admin menu.</summary>
        static string EnterAdminMode(PhoneSession phone)
        {
            phone.Do("tap leftButtonLayout");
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
            phone.Do("tap btnConfirm");
            phone.Do("wait 2000");
            Assert.Equal("iN00BACKDOOR", reader.Reader.State.Name);
            phone.Do("tap btnCancel");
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
            (state.Mqtt.SecretKey, state.Mqtt.EncryptionF) = ("00112233445566778899AABBCCDDEEFF", 0x82);
            using var reader = DoorDeviceHost.Start(new DeviceOptions { TcpPort = 0, BlePort = 0, Broker = "127.0.0.1:" + broker.MqttPort }, state);
            string saved = "\"[{\\\"Name\\\":\\\"FRONTDOOR\\\",\\\"Password\\\":\\\"abcd1234\\\",\\\"CommunicationType\\\":1,\\\"DoorOpenPermission\\\":true," +
                "\\\"MqttBrokerUrl\\\":\\\"127.0.0.1\\\",\\\"MqttBrokerPort\\\":" + broker.MqttPort + ",\\\"MqttBrokerUsername\\\":\\\"BRILERIX_00011234\\\",\\\"MqttBrokerPassword\\\":\\\"Pa55word!xyz\\\"," +
                "\\\"MqttClientID\\\":\\\"GW0001\\\",\\\"MqttSecretKey\\\":\\\"00112233445566778899AABBCCDDEEFF\\\",\\\"MqttEncryptionF\\\":130,\\\"GatewayRelay1Enabled\\\":true}]\"";
            try
            {
                // out of Bluetooth range: the phone reaches only the reader's Wi-Fi side and the broker
                using var phone = Start(saved, new PhoneOptions { ReaderTcp = "127.0.0.1:" + reader.Tcp.Port, Broker = "127.0.0.1:" + broker.MqttPort, BrokerApi = broker.ApiBaseUrl });
                Assert.Contains("Open the door over the internet", phone.Do("wait 1000"));
                phone.Do("row lvDoors 0");
                phone.Do("slide " + slider + " 300");
                phone.Do("wait 3000");
                Assert.Contains(reader.Reader.State.Log, l => l.Type == logged);
            }
            finally
            {
                Task.Run(() => broker.DisposeAsync().AsTask()).Wait();
            }
        }

        [Fact]
        public void AReaderSetUpIsAddedOverItsWifiAccessPoint()
        {
            string state = Path.Combine(Path.GetTempPath(), "reader-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(state, "{\"Name\":\"iN00FRONTDOOR\",\"Ssid\":\"iN00FRONTDOOR\",\"Password\":\"abcd1234\"}");
            using var phone = Start("\"[]\"", new PhoneOptions { ReaderState = state, NoBroker = true });
            phone.Do("tap leftButtonLayout");
            string screen = phone.Do("tap btnConfirm");
            for (int i = 0; i < 10 && !screen.Contains("image wifi | FRONTDOOR"); i++)
                screen = phone.Do("wait 500");
            var rows = screen.Split('\n').Where(l => l.Contains("] image ")).ToList();
            phone.Do("row lvDevices " + rows.FindIndex(l => l.Contains("image wifi | FRONTDOOR")));
            phone.Do("type txtPassword abcd1234");
            phone.Do("tap btnConnect");
            phone.Do("wait 3000");
            Assert.Contains("\\u0022CommunicationType\\u0022:0", File.ReadAllText(Environment.GetEnvironmentVariable("XF_BRILERIX_PREFS")));
        }

        [Fact]
        public void WithWifiOffAddingAReaderShowsNoWifiPopup()
        {
            using var phone = Start("\"[]\"", new PhoneOptions { NoBroker = true });
            Android.StandIn.Phone.WifiEnabled = false;
            try
            {
                phone.Do("tap leftButtonLayout");
                Assert.Contains("popup NoWifiPopup", phone.Do("tap btnConfirm"));
            }
            finally
            {
                Android.StandIn.Phone.WifiEnabled = true;
            }
        }

        [Fact]
        public void AReaderOutOfReachWhenAddedShowsBleErrorPopupAndOkTriesAgain()
        {
            using var phone = Start("\"[]\"", new PhoneOptions { NoBroker = true });
            phone.Do("tap leftButtonLayout");
            string screen = phone.Do("tap btnConfirm");
            for (int i = 0; i < 20 && (screen.Contains("popup NewBtDevicePopup") || !screen.Contains("small | BRILERIX_0001")); i++)
                screen = phone.Do(screen.Contains("popup NewBtDevicePopup") ? "tap btnConfirm" : "wait 500");
            var rows = screen.Split('\n').Where(l => l.Contains("] image ")).ToList();
            if (!screen.Contains("txtPassword"))       // not chosen through the new-reader notice
                phone.Do("row lvDevices " + rows.FindIndex(l => l.Contains("small | BRILERIX_0001")));
            phone.Do("type txtPassword abcd1234");
            phone.Reader.Ble.Dispose();                // the reader goes out of reach
            Assert.Contains("popup BleErrorPopup", phone.Do("tap btnConnect"));
            Assert.Contains("popup BleErrorPopup", phone.Do("tap btnConfirm"));   // OK tries again
        }

        [Fact]
        public void ANewReaderFoundOverBleIsPairedRenamedAndSaved()
        {
            using var phone = Start("\"[]\"");
            phone.Do("tap leftButtonLayout");          // the reader list; with none saved, the first-reader help
            phone.Do("tap btnConfirm");                // Connect: the search
            // the list page shows its own notice of a new reader as soon as the scan finds one: OK goes on to the search
            string screen = phone.Do("wait 2000");
            for (int i = 0; i < 20 && (screen.Contains("popup NewBtDevicePopup") || !screen.Contains("small | BRILERIX_0001")) && !screen.Contains("txtPassword"); i++)
                screen = phone.Do(screen.Contains("popup NewBtDevicePopup") ? "tap btnConfirm" : "wait 500");
            if (!screen.Contains("txtPassword"))       // its row over Bluetooth (its access point is listed too)
                phone.Do("row lvDevices " + screen.Split('\n').Where(l => l.Contains("] image ")).ToList().FindIndex(l => l.Contains("small | BRILERIX_0001")));
            phone.Do("type txtPassword abcd1234");
            screen = phone.Do("tap btnConnect");
            for (int i = 0; i < 10 && !screen.Contains("txtDeviceName"); i++)
                screen = phone.Do("wait 1000");
            phone.Do("type txtDeviceName FRONTDOOR");
            phone.Do("tap btnConfirm");
            phone.Do("wait 3000");

            Assert.Equal("iN00FRONTDOOR", phone.Reader.Reader.State.Name);
            Assert.Equal("abcd1234", phone.Reader.Reader.State.Password);
            Assert.Contains("FRONTDOOR", File.ReadAllText(Environment.GetEnvironmentVariable("XF_BRILERIX_PREFS")));
        }

        [Fact]
        public void HelpPlaysTheVideoAndOpensTheManualInTheBrowser()
        {
            using var phone = Start("\"[]\"", new PhoneOptions { NoBroker = true });
            phone.Do("tap leftButtonLayout");
            phone.Do("tap btnHelp");                   // on the first-reader help
            Assert.Contains("web https://www.youtube.com/embed/", phone.Do("tap btnVideoHelp3"));
            phone.Do("tap CloseImage");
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
