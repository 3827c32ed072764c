// Stand-in for the phone the app runs on: it does Android's part and no more. It starts the door reader stand-in and
// the broker on loopback (unless told where they run), points the app's settings at them, launches the app's launcher
// activity as Android does (SplashActivity, which starts MainActivity), and then acts as the user: one action a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Nfc;
using Android.StandIn;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace PhoneStandIn
{
    public sealed class PhoneOptions
    {
        /// <summary>host:port of a reader's TCP (Wi-Fi) side and BLE endpoint already running; null: start one here.</summary>
        public string ReaderTcp, ReaderBle;
        /// <summary>The reader's state file (stubs/DoorDevice --state) when it is started here.</summary>
        public string ReaderState;
        /// <summary>host:port of a broker already running, its admin API URL, key, secret and CA file; null: start one here.</summary>
        public string Broker, BrokerApi, BrokerApiKey, BrokerApiSecret, BrokerCa;
        /// <summary>Nothing of the reader's or broker's is started or pointed at.</summary>
        public bool NoReader, NoBroker;
        /// <summary>What the in-process reader says (its display), e.g. Console.WriteLine.</summary>
        public Action<string> ReaderSaid;

        public const string Usage =
            "options: --script FILE  --reader-tcp HOST:PORT --reader-ble HOST:PORT  --reader-state FILE.json  --no-reader\n" +
            "         --broker HOST:PORT --broker-api URL --broker-api-key K --broker-api-secret S --broker-ca ca.pem  --no-broker\n" +
            Actions;

        public const string Actions =
            "actions: tap NAME | type NAME TEXT | toggle NAME | slide NAME VALUE | pick NAME INDEX | row LIST INDEX\n" +
            "         | alert yes|no | back | nfc URI|reader|on|off | location LAT LON | bt on|off | wifi on|off|[SSID ...] | sleep | resume | boot\n" +
            "         | reader ACTION (at the reader: finger, code DIGITS, ...) | wait MS | show | quit\n";
    }

    public sealed class PhoneSession : IDisposable
    {
        int toastsSeen, urisSeen, launchesSeen = Xamarin.Essentials.Launched.Calls.Count;
        string readerSsid;
        // What the calling thread ran before it became the phone's UI thread; it gets it back on Dispose.
        System.Threading.SynchronizationContext callerContext;

        public DoorDevice.DoorDeviceHost Reader { get; private set; }
        public Broker.BrokerServer Broker { get; private set; }
        public Activity Launched { get; private set; }

        /// <summary>Starts the reader and the broker, points the app's settings at them and launches the app on the
        /// calling thread, which becomes the UI thread (call Do from it).</summary>
        public static PhoneSession Start(PhoneOptions o = null)
        {
            o ??= new PhoneOptions();
            var s = new PhoneSession { callerContext = System.Threading.SynchronizationContext.Current };
            // The broker first: it hands its CA to .NET (SSL_CERT_FILE) before anything in the process opens TLS.
            if (o.Broker == null && !o.NoBroker)
            {
                s.Broker = Task.Run(() => global::Broker.BrokerServer.StartAsync(new global::Broker.BrokerOptions())).GetAwaiter().GetResult();
                o.Broker = "127.0.0.1:" + s.Broker.MqttPort;
                o.BrokerApi = s.Broker.ApiBaseUrl;
                o.BrokerApiKey = s.Broker.ApiKey;
                o.BrokerApiSecret = s.Broker.ApiSecret;
            }
            else if (o.BrokerCa != null)
                global::Broker.BrokerCertificates.TrustCa(o.BrokerCa);
            if (o.Broker != null)
            {
                var (host, port) = Split(o.Broker);
                Environment.SetEnvironmentVariable("BRILERIX_BROKER_HOST", host);
                Environment.SetEnvironmentVariable("BRILERIX_BROKER_PORT", port);
                Environment.SetEnvironmentVariable("BRILERIX_BROKER_API", o.BrokerApi);
                Environment.SetEnvironmentVariable("BRILERIX_BROKER_API_KEY", o.BrokerApiKey);
                Environment.SetEnvironmentVariable("BRILERIX_BROKER_API_SECRET", o.BrokerApiSecret);
            }
            if (o.ReaderTcp == null && !o.NoReader)
            {
                s.Reader = DoorDevice.DoorDeviceHost.Start(new DoorDevice.DeviceOptions
                {
                    StateFile = o.ReaderState, TcpPort = 0, BlePort = 0, Mqtt = o.Broker != null,
                });
                if (o.ReaderSaid != null)
                    s.Reader.Reader.Said += o.ReaderSaid;
                o.ReaderTcp = "127.0.0.1:" + s.Reader.Tcp.Port;
                o.ReaderBle = "127.0.0.1:" + s.Reader.Ble.Port;
                // The reader's access point is in range (until the reader goes: Dispose).
                if (!Phone.WifiNetworks.Contains(s.Reader.Reader.State.Ssid))
                    Phone.WifiNetworks.Add(s.readerSsid = s.Reader.Reader.State.Ssid);
                var reader = s.Reader.Reader;
                Phone.WifiPassphrases[reader.State.Ssid] = () => reader.State.Password;
            }
            if (o.ReaderTcp != null)
                Environment.SetEnvironmentVariable("BRILERIX_READER_ADDRESS", o.ReaderTcp);
            CrossBluetoothLE.ReaderEndpoints = o.ReaderBle == null ? new List<string>() : new List<string> { o.ReaderBle };
            // Preferences live in the app's data folder, as Android's shared preferences do.
            if (Environment.GetEnvironmentVariable("XF_BRILERIX_PREFS") == null)
                Environment.SetEnvironmentVariable("XF_BRILERIX_PREFS", Path.Combine(Phone.DataDir, "preferences.json"));

            // A fresh process of the app, started from its launcher icon (the manifest's MainLauncher activity).
            var app = Assembly.Load("XF_BrileRix.Android");
            FreshProcess(app);
            Phone.Reset();
            // The phone's user has allowed the app's notifications in the phone's settings (the app never asks).
            Phone.GrantedPermissions.Add("android.permission.POST_NOTIFICATIONS");
            PopupNavigation.SetInstance(new PopupNavigationImpl());
            var launcher = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("the app names no launcher activity (MainLauncher)");
            s.Launched = Phone.Launch(launcher);
            Headless.Loop.Pump(300);
            return s;
        }

        // A crash ends the app's process as a restart does.
        static PhoneSession() => Phone.ProcessEnded += EndProcess;

        /// <summary>A new process holds nothing of the last one: the app's static fields start again from their
        /// initial values, no message subscriptions are left and its Bluetooth object is a new one.</summary>
        static void FreshProcess(Assembly app)
        {
            EndProcess();
            var own = app.GetReferencedAssemblies().Where(n => n.Name.StartsWith("XF_BrileRix")).Select(Assembly.Load).Append(app);
            foreach (var type in own.SelectMany(a => a.GetTypes()).Where(t => !t.ContainsGenericParameters))
            {
                foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!field.IsLiteral && !field.IsInitOnly)
                        field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                if (type.TypeInitializer != null)
                {
                    // Reflection runs a type initializer once only: its body is called as a plain method.
                    var rerun = new System.Reflection.Emit.DynamicMethod("cctor", null, Type.EmptyTypes, type, true);
                    var il = rerun.GetILGenerator();
                    il.Emit(System.Reflection.Emit.OpCodes.Call, type.TypeInitializer);
                    il.Emit(System.Reflection.Emit.OpCodes.Ret);
                    rerun.Invoke(null, null);
                }
            }
        }

        /// <summary>The app's process ends: its Bluetooth links drop, its message subscriptions, timers and queued work go.</summary>
        static void EndProcess()
        {
            CrossBluetoothLE.Reset();
            typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            Headless.Loop.Clear();
        }

        static (string Host, string Port) Split(string hostPort)
        {
            int i = hostPort.LastIndexOf(':');
            return (hostPort.Substring(0, i), hostPort.Substring(i + 1));
        }

        /// <summary>One action (a line), then the screen as it is after the work it started has run.</summary>
        public string Do(string line)
        {
            var p = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (p.Length == 0 || p[0].StartsWith("#"))
                return "";
            string a1 = p.Length > 1 ? p[1] : null, a2 = p.Length > 2 ? p[2] : null;
            string said = null;
            // The screen has its size: what the finger does depends on where things are.
            foreach (var page in new[] { Screens.Shown(Xamarin.Forms.Application.Current?.MainPage), PopupNavigation.Instance.PopupStack.LastOrDefault() })
                if (page != null)
                    Screens.Layout(page);
            switch (p[0])
            {
                case "tap": Tap(a2 == null ? a1 : a1 + " " + a2); break;
                case "type":
                    // A time picker's dialog (the picker itself stays hidden) takes the time typed into it.
                    if (Screens.Named(Front, hidden: true).FirstOrDefault(v => v.Name == a1).View is TimePicker picker)
                        picker.Time = TimeSpan.Parse(a2, CultureInfo.InvariantCulture);
                    else { View<InputView>(a1).Text = a2 ?? ""; (View<InputView>(a1) as Entry)?.SendCompleted(); }
                    break;
                case "toggle":
                    if (View<View>(a1) is Switch sw) sw.IsToggled = !sw.IsToggled;
                    else View<CheckBox>(a1).IsChecked = !View<CheckBox>(a1).IsChecked;
                    break;
                case "slide":
                    int k = line.Trim().LastIndexOf(' ');
                    Slide(line.Trim().Substring(5, k - 5).Trim(), Number(line.Trim().Substring(k + 1)));
                    break;
                case "pick": View<Picker>(a1).SelectedIndex = int.Parse(a2); break;
                case "row": Row(a1, int.Parse(a2)); break;
                case "alert": Alert(a1 == "yes"); break;
                case "back": Phone.Back(); break;
                case "nfc" when a1 == "on" || a1 == "off": Phone.NfcEnabled = a1 == "on"; break;
                case "nfc": said = Nfc(line.Trim().Substring(4).Trim()); break;
                case "location": Xamarin.Essentials.Geolocation.Current = new Xamarin.Essentials.Location(Number(a1), Number(a2)); break;
                case "bt": CrossBluetoothLE.Radio.State = a1 == "off" ? BluetoothState.Off : BluetoothState.On; break;
                case "wifi" when a1 == "on" || a1 == "off": Phone.WifiEnabled = a1 == "on"; break;
                case "wifi":
                    Phone.WifiNetworks.Clear();
                    Phone.WifiNetworks.AddRange(p.Skip(1).SelectMany(x => x.Split(' ', StringSplitOptions.RemoveEmptyEntries)));
                    break;
                case "sleep": Phone.Sleep(); break;
                case "resume": Phone.Resume(); break;
                case "boot": Boot(); break;
                case "reader": said = Reader?.Act(line.Trim().Substring(6)) ?? "no reader started here"; break;
                case "wait": Headless.Loop.RunUntil(() => false, int.Parse(a1)); break;
                case "show": break;
                default: return "? " + PhoneOptions.Actions;
            }
            // A connected reader keeps the main thread busy with its status: the screen is read after 3 s at most.
            Headless.Loop.Pump(300, 3000);
            return (said == null ? "" : "[reader] " + said + "\n") + Screen();
        }

        /// <summary>The phone restarts: the app's process ends and a fresh one gets BOOT_COMPLETED, as Android sends it
        /// to the receivers the manifest names; no activity starts.</summary>
        static void Boot()
        {
            foreach (var activity in Phone.Activities.ToList())
                activity.Finish();
            FreshProcess(Assembly.Load("XF_BrileRix.Android"));
            typeof(Forms).GetProperty(nameof(Forms.IsInitialized)).SetValue(null, false);
            Phone.Reset();
            PopupNavigation.SetInstance(new PopupNavigationImpl());
            Phone.SendBroadcast(new Android.Content.Intent(Android.Content.Intent.ActionBootCompleted));
        }

        static double Number(string s) => double.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>The page in front, or the popup on top of it.</summary>
        static Page Front =>
            (Page)PopupNavigation.Instance.PopupStack.LastOrDefault() ?? Screens.Shown(Xamarin.Forms.Application.Current?.MainPage);

        static T View<T>(string name) where T : class
        {
            var found = Screens.Named(Front).FirstOrDefault(v => v.Name == name).View as T
                ?? Screens.Named(Front).FirstOrDefault(v => (v.View as Button)?.Text == name).View as T
                ?? Screens.Named(Front).FirstOrDefault(v => (v.View as Label)?.Text == name).View as T
                ?? Screens.Named(Front).FirstOrDefault(v => ((v.View as Image)?.Source as FileImageSource)?.File == name).View as T;
            return found ?? throw new ArgumentException("no " + typeof(T).Name + " '" + name + "' on the screen");
        }

        static void Tap(string name)
        {
            // A tab of a tabbed page on screen goes by its title.
            for (var page = Xamarin.Forms.Application.Current?.MainPage; page is IPageContainer<Page> container; page = container.CurrentPage)
                if (page is TabbedPage tabbed && tabbed.Children.FirstOrDefault(t => t.Title == name) is Page tab)
                {
                    tabbed.CurrentPage = tab;
                    return;
                }
            var view = View<View>(name);
            if (view is Button button)
                button.SendClicked();
            else if (view is ImageButton imageButton)
                imageButton.SendClicked();
            else if (Screens.Tappable(view) is View tappable)
                tappable.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(tappable);
            else
                throw new ArgumentException("'" + name + "' takes no tap");
        }

        /// <summary>A slider or stepper is set; a view with a pan gesture (found by name or by its text) is dragged VALUE
        /// units to the right and let go.</summary>
        static void Slide(string name, double value)
        {
            var view = Screens.Named(Front).FirstOrDefault(v => v.Name == name).View
                ?? Screens.Named(Front).Select(v => v.View).FirstOrDefault(v => v.GestureRecognizers.OfType<PanGestureRecognizer>().Any()
                    && Screens.Named(v).Any(t => (t.View as Label)?.Text == name))
                ?? throw new ArgumentException("nothing to slide named '" + name + "' on the screen");
            if (view is Slider slider)
                slider.Value = value;
            else if (view is Stepper stepper)
                stepper.Value = value;
            else
            {
                var pan = view.GestureRecognizers.OfType<PanGestureRecognizer>().First();
                pan.SendPanStarted(view, 1);
                ((IPanGestureController)pan).SendPan(view, value, 0, 1);
                pan.SendPanCompleted(view, 1);
            }
        }

        static void Row(string name, int index)
        {
            var list = View<ListView>(name);
            var cell = ((ITemplatedItemsView<Cell>)list).TemplatedItems[index];
            list.NotifyRowTapped(index, cell);
        }

        static void Alert(bool yes)
        {
            if (Headless.Alerts.Count > 0)
                Headless.Answer(yes);
            else if (AlertDialog.Shown.Count > 0)
                AlertDialog.Shown[0].Click(yes ? 0 : 1);
            else
                throw new ArgumentException("no alert waits for an answer");
        }

        /// <summary>A tag held to the phone; "reader": the reader's own NFC field, which reads what the phone writes.</summary>
        string Nfc(string uri)
        {
            bool reader = uri == "reader" && Reader != null;
            var tag = new Tag(new NdefMessage(new[] { UriRecord(reader ? Reader.Reader.NfcUri() : uri) }));
            Phone.TouchTag(tag);
            return reader ? Reader.Reader.NfcWritten(tag.Content.GetRecords()[0].GetPayload()) : null;
        }

        // The NDEF URI record a tag holds (NdefRecord.createUri): the longest known prefix becomes its code byte.
        static readonly string[] UriPrefixes = { "", "http://www.", "https://www.", "http://", "https://", "tel:", "mailto:",
            "ftp://anonymous:anonymous@", "ftp://ftp.", "ftps://", "sftp://", "smb://", "nfs://", "ftp://", "dav://", "news:",
            "telnet://", "imap:", "rtsp://", "urn:", "pop:", "sip:", "sips:", "tftp:", "btspp://", "btl2cap://", "btgoep://",
            "tcpobex://", "irdaobex://", "file://", "urn:epc:id:", "urn:epc:tag:", "urn:epc:pat:", "urn:epc:raw:", "urn:epc:",
            "urn:nfc:" };

        static NdefRecord UriRecord(string uri)
        {
            int code = Enumerable.Range(1, UriPrefixes.Length - 1).Where(i => uri.StartsWith(UriPrefixes[i], StringComparison.Ordinal))
                .OrderByDescending(i => UriPrefixes[i].Length).FirstOrDefault();
            var payload = new[] { (byte)code }.Concat(Encoding.UTF8.GetBytes(uri.Substring(UriPrefixes[code].Length))).ToArray();
            return new NdefRecord(NdefRecord.TnfWellKnown, NdefRecord.RtdUri, Array.Empty<byte>(), payload);
        }

        /// <summary>What the user sees now: the page, the popup on top, alerts waiting, toasts since the last look.</summary>
        public string Screen()
        {
            var text = new StringBuilder();
            var page = Screens.Shown(Xamarin.Forms.Application.Current?.MainPage);
            if (Phone.Activities.Count == 0)
                text.AppendLine("(the app is closed)");
            else if (page == null)
                text.AppendLine("(no page)");
            else
                Screens.Print(page, text);
            foreach (var popup in PopupNavigation.Instance.PopupStack.Reverse().Take(1))
            {
                text.Append("popup ");
                Screens.Print(popup, text);
            }
            foreach (var alert in Headless.Alerts)
                text.AppendLine($"alert: {alert.Title} | {alert.Message} [{alert.Accept ?? "-"} / {alert.Cancel}]");
            foreach (var dialog in AlertDialog.Shown)
                text.AppendLine($"alert: {dialog.Title} | {dialog.Message}");
            foreach (var sheet in Headless.ActionSheets)
                text.AppendLine($"sheet: {sheet.Title} [{string.Join(" / ", sheet.Buttons)}]");
            foreach (var toast in Phone.Toasts.Skip(toastsSeen))
                text.AppendLine("toast: " + toast);
            toastsSeen = Phone.Toasts.Count;
            // What the app handed to the phone's browser or another app (share, map, settings) since the last look.
            if (urisSeen > Headless.OpenedUris.Count)
                urisSeen = 0;                          // a restart cleared them
            foreach (var uri in Headless.OpenedUris.Skip(urisSeen))
                text.AppendLine("opened: browser " + uri);
            urisSeen = Headless.OpenedUris.Count;
            foreach (var call in Xamarin.Essentials.Launched.Calls.Skip(launchesSeen))
                text.AppendLine("opened: " + call);
            launchesSeen = Xamarin.Essentials.Launched.Calls.Count;
            foreach (var crash in Phone.Crashes)
                text.AppendLine("crash: " + crash);
            Phone.Crashes.Clear();
            foreach (var error in Headless.Loop.Errors)
                text.AppendLine("error: " + error.GetType().Name + ": " + error.Message);
            Headless.Loop.Errors.Clear();
            return text.ToString();
        }

        public void Dispose()
        {
            foreach (var activity in Phone.Activities.ToList())
                activity.Finish();
            EndProcess();
            Reader?.Dispose();
            // The reader's access point goes with it: the phone no longer sees it nor stays joined to it.
            if (readerSsid != null)
            {
                Phone.WifiNetworks.Remove(readerSsid);
                Phone.WifiPassphrases.Remove(readerSsid);
                if (Phone.ConnectedSsid == readerSsid)
                    Phone.ConnectedSsid = null;
            }
            if (Broker != null)
                Task.Run(() => Broker.DisposeAsync().AsTask()).Wait();
            System.Threading.SynchronizationContext.SetSynchronizationContext(callerContext);
        }
    }
}
