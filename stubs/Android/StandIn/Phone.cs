// Stand-in for the phone itself and Android's system server: the device's settings and radios, the activity stack
// and running services (what ActivityThread does), and what the user sees besides the app's pages (toasts, sounds,
// system screens opened). The phone stand-in (stubs/Phone) and tests set these and read them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Nfc;
using Android.OS;

namespace Android.StandIn
{
    public static class Phone
    {
        static string dataDir;

        /// <summary>Android API level (Build.VERSION.SdkInt): setting ANDROID_SDK_INT, default 33.</summary>
        public static int SdkInt { get; set; } = int.TryParse(Environment.GetEnvironmentVariable("ANDROID_SDK_INT"), out var sdk) ? sdk : 33;

        public static string Model { get; set; } = Environment.GetEnvironmentVariable("ANDROID_MODEL") ?? "Pixel 7";

        public static string Serial { get; set; } = "unknown";

        public static string Imei { get; set; } = "358240051111110";

        /// <summary>The app's private folder (files, Application.Properties): setting ANDROID_DATA_DIR.</summary>
        public static string DataDir
        {
            get => dataDir ??= Environment.GetEnvironmentVariable("ANDROID_DATA_DIR")
                ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "android-data-" + Environment.UserName);
            set => dataDir = value;
        }

        /// <summary>The phone's shared storage (/storage/emulated/0): setting ANDROID_STORAGE_DIR.</summary>
        public static string StorageDir { get; set; } = Environment.GetEnvironmentVariable("ANDROID_STORAGE_DIR")
            ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "android-storage-" + Environment.UserName);

        /// <summary>Settings.Secure.ANDROID_ID: made once per data folder, as Android makes it once per install.</summary>
        public static string AndroidId
        {
            get
            {
                var file = System.IO.Path.Combine(DataDir, "android_id");
                if (!File.Exists(file))
                {
                    Directory.CreateDirectory(DataDir);
                    File.WriteAllText(file, Convert.ToHexString(Guid.NewGuid().ToByteArray(), 0, 8).ToLowerInvariant());
                }
                return File.ReadAllText(file).Trim();
            }
        }

        /// <summary>When the app was installed: when its data folder was made.</summary>
        public static DateTime InstalledAt
        {
            get
            {
                Directory.CreateDirectory(DataDir);
                return Directory.GetCreationTimeUtc(DataDir);
            }
        }

        public static bool NfcPresent { get; set; } = true;
        public static bool NfcEnabled { get; set; } = true;
        public static bool GpsOn { get; set; } = true;
        public static bool NetworkLocationOn { get; set; } = true;
        public static bool AutoTime { get; set; } = true;
        public static bool IgnoringBatteryOptimizations { get; set; }

        public static bool WifiEnabled { get; set; } = true;

        /// <summary>SSIDs of the Wi-Fi networks the phone sees (a scan lists these).</summary>
        public static List<string> WifiNetworks { get; } = new List<string>();

        /// <summary>The passphrase each secured network holds now, by SSID (a reader's access point: its live password);
        /// a network not listed is open.</summary>
        public static Dictionary<string, Func<string>> WifiPassphrases { get; } = new Dictionary<string, Func<string>>();

        /// <summary>The Wi-Fi network the phone is joined to (null: none); DhcpServer is its DHCP server's address.</summary>
        public static string ConnectedSsid { get; set; }
        public static string DhcpServer { get; set; }

        /// <summary>Permissions the user has granted.</summary>
        public static HashSet<string> GrantedPermissions { get; } = new HashSet<string>();

        /// <summary>Whether the user grants what the app asks for in the permission dialog.</summary>
        public static bool GrantOnRequest { get; set; } = true;

        /// <summary>Permission dialogs shown (each the list the app asked for).</summary>
        public static List<string[]> PermissionRequests { get; } = new List<string[]>();

        public static int ScreenWidthPixels { get; set; } = 1080;
        public static int ScreenHeightPixels { get; set; } = 2400;
        public static int NavigationBarPixels { get; set; } = 132;
        public static float Density { get; set; } = 2.75f;

        /// <summary>Toasts shown, oldest first.</summary>
        public static List<string> Toasts { get; } = new List<string>();

        /// <summary>Names of the raw sounds played.</summary>
        public static List<string> SoundsPlayed { get; } = new List<string>();

        /// <summary>Intents for screens outside the app (system settings and the like) that the app opened.</summary>
        public static List<Intent> SystemScreens { get; } = new List<Intent>();

        public static List<Notification> Notifications { get; } = new List<Notification>();

        /// <summary>The app's activities, the one in front last.</summary>
        public static List<Activity> Activities { get; } = new List<Activity>();

        /// <summary>Crashes that ended the app's process ("the app keeps stopping"), not yet shown.</summary>
        public static List<string> Crashes { get; } = new List<string>();

        /// <summary>The app's process has ended by a crash: what the phone stand-in holds of it goes too.</summary>
        public static event Action ProcessEnded;

        /// <summary>Services started and not stopped.</summary>
        public static Dictionary<Type, Service> Services { get; } = new Dictionary<Type, Service>();

        internal static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> Receivers = new List<(BroadcastReceiver, IntentFilter)>();

        /// <summary>A fresh start of the app's process: no activities, services, receivers or records left from before
        /// (the device's settings stay).</summary>
        public static void Reset()
        {
            Activities.Clear();
            // The old process ends: its services stop with it.
            foreach (var service in Services.Values.ToList())
                service.OnDestroy();
            Services.Clear();
            Receivers.Clear();
            Toasts.Clear();
            SoundsPlayed.Clear();
            SystemScreens.Clear();
            Notifications.Clear();
            PermissionRequests.Clear();
            AlertDialog.Shown.Clear();
            NfcAdapter.StopDispatch();
            Xamarin.Forms.Platform.Android.Headless.Reset();
        }

        /// <summary>The launcher starts an activity (the app's icon is tapped) on the calling thread, which becomes the
        /// UI thread: it must pump Headless.Loop from then on.</summary>
        public static Activity Launch(Type activityType)
        {
            Xamarin.Forms.Platform.Android.Headless.Loop.Attach();
            return StartActivity(new Intent(Application.Context, activityType));
        }

        internal static Activity StartActivity(Intent intent)
        {
            if (intent.ComponentType == null || !typeof(Activity).IsAssignableFrom(intent.ComponentType))
            {
                SystemScreens.Add(intent);
                return null;
            }
            var top = Activities.LastOrDefault();
            if (top != null && top.GetType() == intent.ComponentType && (intent.Flags & ActivityFlags.SingleTop) != 0)
            {
                // A resumed activity is paused for the new intent and resumed after it.
                bool resumed = top.IsResumed;
                if (resumed)
                    top.PerformPause();
                top.PerformNewIntent(intent);
                if (resumed)
                    top.PerformResume();
                return top;
            }
            if (top != null && top.IsResumed)
                top.PerformPause();
            var activity = (Activity)Activator.CreateInstance(intent.ComponentType);
            activity.Intent = intent;
            Activities.Add(activity);
            activity.PerformCreate(null);
            activity.PerformStart();
            activity.PerformResume();
            if (top != null)
            {
                if (!top.IsStopped)
                    top.PerformStop();
                if (top.NoHistory)
                    top.Finish();
            }
            return activity;
        }

        internal static void Finished(Activity activity)
        {
            if (activity.IsResumed)
                activity.PerformPause();
            if (!activity.IsStopped)
                activity.PerformStop();
            activity.PerformDestroy();
            bool wasTop = Activities.LastOrDefault() == activity;
            Activities.Remove(activity);
            var below = Activities.LastOrDefault();
            if (wasTop && below != null && below.IsStopped)
            {
                below.PerformRestart();
                below.PerformStart();
                below.PerformResume();
            }
        }

        /// <summary>The user leaves the app (home button, screen off): the front activity pauses and stops.</summary>
        public static void Sleep()
        {
            var top = Activities.LastOrDefault();
            if (top == null || top.IsStopped)
                return;
            if (top.IsResumed)
                top.PerformPause();
            top.PerformStop();
        }

        /// <summary>The user comes back to the app.</summary>
        public static void Resume()
        {
            var top = Activities.LastOrDefault();
            if (top == null || !top.IsStopped)
                return;
            top.PerformRestart();
            top.PerformStart();
            top.PerformResume();
        }

        /// <summary>The back button.</summary>
        public static void Back() => Activities.LastOrDefault()?.OnBackPressed();

        /// <summary>A tag is held to the phone: the activity that enabled foreground dispatch gets it, as Android
        /// delivers it with no filters (ACTION_TAG_DISCOVERED). False when no app takes it.</summary>
        public static bool TouchTag(Tag tag) => NfcAdapter.Dispatch(tag);

        internal static void StartService(Intent intent, bool foreground = false)
        {
            if (!Services.TryGetValue(intent.ComponentType, out var service))
            {
                service = (Service)Activator.CreateInstance(intent.ComponentType);
                Services[intent.ComponentType] = service;
                service.OnCreate();
            }
            service.OnStartCommand(intent, StartCommandFlags.None, ++startIds);
            // A service started with StartForegroundService that has not called StartForeground within Android's
            // 10 s ends the app's process.
            if (foreground && !service.IsForeground)
                Xamarin.Forms.Platform.Android.Headless.Loop.StartTimer(TimeSpan.FromSeconds(10), () =>
                {
                    if (!service.IsForeground)
                        Crash("ForegroundServiceDidNotStartInTimeException: Context.startForegroundService() did not then call Service.startForeground()");
                    return false;
                });
        }

        static int startIds;

        /// <summary>Android ends the app's process for a fault it finds in the app (a crash): nothing of it runs on.</summary>
        internal static void Crash(string error)
        {
            Reset();
            Crashes.Add(error);
            ProcessEnded?.Invoke();
        }

        internal static bool StopService(Intent intent)
        {
            if (!Services.Remove(intent.ComponentType, out var service))
                return false;
            Xamarin.Forms.Platform.Android.Headless.Loop.Post(_ => service.OnDestroy(), null);
            return true;
        }

        /// <summary>The system sends a broadcast to the receivers registered for its action: those the app registered
        /// while running, and those its manifest names ([BroadcastReceiver] with an [IntentFilter], e.g. BOOT_COMPLETED).</summary>
        public static void SendBroadcast(Intent intent)
        {
            foreach (var (receiver, filter) in Receivers.ToList())
                if (filter.Actions.Contains(intent.Action))
                    receiver.OnReceive(Application.Context, intent);
            var declared = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == typeof(Phone).Assembly.GetName().Name))
                .SelectMany(a => a.GetTypes())
                .Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract
                    && t.GetCustomAttribute<BroadcastReceiverAttribute>()?.Enabled == true
                    && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)));
            foreach (var type in declared.ToList())
                ((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(Application.Context, intent);
        }
    }
}
