// Stand-in for Android.Content, .PM and .Res: contexts, intents, receivers, permissions, package info and the app's
// resources (read from the Resources/ files embedded in the app assembly, ids from its Resource class).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.StandIn;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string TelephonyService = "phone";
        public const string WifiService = "wifi";
        public const string ConnectivityService = "connectivity";
        public const string LocationService = "location";
        public const string PowerService = "power";
        public const string ActivityService = "activity";
        public const string WindowService = "window";
        public const string NotificationService = "notification";

        static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();
        Resources resources;

        public Context ApplicationContext => Android.App.Application.Context;

        public string PackageName => AppResources.PackageName;

        public PackageManager PackageManager { get; } = new PackageManager();

        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public virtual Resources Resources => resources ??= new Resources();

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            lock (services)
            {
                if (!services.TryGetValue(name, out var service))
                {
                    service = name switch
                    {
                        TelephonyService => new Android.Telephony.TelephonyManager(),
                        WifiService => new Android.Net.Wifi.WifiManager(),
                        ConnectivityService => new Android.Net.ConnectivityManager(),
                        LocationService => new Android.Locations.LocationManager(),
                        PowerService => new PowerManager(),
                        ActivityService => new ActivityManager(),
                        WindowService => new Android.Views.WindowManager(),
                        NotificationService => new NotificationManager(),
                        _ => null,
                    };
                    services[name] = service;
                }
                return service;
            }
        }

        // Android runs the start of an activity or service later, on the UI thread.
        public void StartActivity(Intent intent) => Xamarin.Forms.Platform.Android.Headless.Loop.Post(_ => Phone.StartActivity(intent), null);

        public ComponentName StartService(Intent intent)
        {
            Xamarin.Forms.Platform.Android.Headless.Loop.Post(_ => Phone.StartService(intent), null);
            // Here the start is always posted. For apps targeting API 26 or higher, Android throws
            // IllegalStateException when the app calls StartService while in the background, which
            // this stub does not check.
            return new ComponentName(intent.ComponentType);
        }

        /// <summary>As StartService; the service must then call StartForeground in time (Phone.StartService).</summary>
        public ComponentName StartForegroundService(Intent intent)
        {
            Xamarin.Forms.Platform.Android.Headless.Loop.Post(_ => Phone.StartService(intent, foreground: true), null);
            return new ComponentName(intent.ComponentType);
        }

        public bool StopService(Intent intent) => Phone.StopService(intent);

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Phone.Receivers.Add((receiver, filter));
            // Always null here. Android returns the last sticky broadcast that matches the filter
            // (the battery status, for one), or null when there is none.
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            if (Phone.Receivers.RemoveAll(r => r.Receiver == receiver) == 0)
                throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
        }

        public Permission CheckSelfPermission(string permission) =>
            Phone.GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;

        /// <summary>
        /// The configuration is ignored here, so the new context keeps the default resources.
        /// Android gives a context whose resources follow the overriding configuration, such as its
        /// font scale.
        /// </summary>
        public Context CreateConfigurationContext(Configuration overrideConfiguration) => new ContextWrapper();

        /// <summary>The app's folder of a kind on the phone's shared storage (made when missing), under Phone.StorageDir.</summary>
        public Java.IO.File GetExternalFilesDir(string type)
        {
            var dir = Path.Combine(Phone.StorageDir, "Android", "data", PackageName, "files", type ?? "");
            Directory.CreateDirectory(dir);
            return new Java.IO.File(dir);
        }
    }

    public class ContextWrapper : Context
    {
    }

    public class ContentResolver : Java.Lang.Object
    {
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public string Name { get; set; }
    }

    public enum IntentFilterPriority { HighPriority = 1000, LowPriority = -1000 }

    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000, SingleTop = 0x20000000, ClearTop = 0x04000000, NoHistory = 0x40000000 }

    public class Intent : Java.Lang.Object
    {
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";

        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent() { }

        public Intent(string action) => Action = action;

        public Intent(Context packageContext, Type type) => ComponentType = type;

        /// <summary>The class the intent names (an explicit intent), or null.</summary>
        public Type ComponentType { get; }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; private set; }

        public ActivityFlags Flags { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent PutExtra(string name, IParcelable value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, IParcelable[] value)
        {
            extras[name] = value;
            return this;
        }

        public IParcelable GetParcelableExtra(string name) => extras.TryGetValue(name, out var v) ? v as IParcelable : null;

        public IParcelable[] GetParcelableArrayExtra(string name) => extras.TryGetValue(name, out var v) ? v as IParcelable[] : null;
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action) => Actions.Add(action);

        public List<string> Actions { get; } = new List<string>();

        public void AddAction(string action) => Actions.Add(action);
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(Type type) => ClassName = Java.Lang.Class.FromType(type).CanonicalName;

        public string ClassName { get; }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) => Which = which;

        public int Which { get; }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum ConfigChanges { Keyboard = 16, KeyboardHidden = 32, Locale = 4, Orientation = 128, ScreenLayout = 256, ScreenSize = 1024, UiMode = 512, SmallestScreenSize = 2048 }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

    [Flags]
    public enum PackageInfoFlags { Activities = 1 }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// Any package name gives info here, with only the name and install time filled in, and the
        /// Activities flag fills nothing. Android throws PackageManager.NameNotFoundException for a
        /// package that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, [GeneratedEnum] PackageInfoFlags flags) =>
            new PackageInfo
            {
                PackageName = packageName,
                FirstInstallTime = new DateTimeOffset(Phone.InstalledAt).ToUnixTimeMilliseconds(),
            };
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public long FirstInstallTime { get; set; }
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        public float FontScale { get; set; } = 1;

        public void SetToDefaults() => FontScale = 1;
    }

    public class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(int[][] states, int[] colors)
        {
            States = states;
            Colors = colors;
        }

        public int[][] States { get; }
        public int[] Colors { get; }
    }

    public class Resources : Java.Lang.Object
    {
        public class NotFoundException : Java.Lang.Exception
        {
            public NotFoundException(string message) : base(message) { }
        }

        public Android.Util.DisplayMetrics DisplayMetrics => Android.Util.DisplayMetrics.App();

        /// <summary>
        /// Only the default values/strings.xml is read here. Android picks the string from a
        /// locale's values- folder when the app has one.
        /// </summary>
        public string GetString(int id) =>
            AppResources.Value("string", AppResources.NameOf(id, "string")) ?? throw new NotFoundException("String resource ID #0x" + id.ToString("x"));

        /// <summary>
        /// For the android package, only navigation_bar_height as dimen is known here, and any
        /// other name gives 0. Android would find the framework's id.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage) =>
            defPackage == "android" ? FrameworkResources.Id(name, defType) : AppResources.IdOf(name, defType);

        public bool GetBoolean(int id) => FrameworkResources.Boolean(id);

        public int GetDimensionPixelSize(int id) => FrameworkResources.DimensionPixels(id);

        /// <summary>
        /// Empty here. Android applies the configuration and metrics to these resources, so a
        /// changed font scale has no effect in this stub.
        /// </summary>
        public void UpdateConfiguration(Configuration config, Android.Util.DisplayMetrics metrics) { }
    }

    /// <summary>The app's resources: ids from the Resource class the build made (found through its
    /// [assembly: ResourceDesigner] attribute), values from the Resources/ files embedded beside it.</summary>
    internal static class AppResources
    {
        static Assembly assembly;
        static Type designer;
        static Dictionary<int, (string Type, string Name)> byId;
        static Dictionary<string, string> strings;

        static void Load()
        {
            if (designer != null)
                return;
            byId = new Dictionary<int, (string, string)>();
            strings = new Dictionary<string, string>();
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                var attr = asm.GetCustomAttribute<ResourceDesignerAttribute>();
                if (attr == null || !attr.IsApplication)
                    continue;
                assembly = asm;
                designer = asm.GetType(attr.FullName);
            }
            if (designer == null)
                return;
            foreach (var kind in designer.GetNestedTypes())
                foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                    byId[(int)field.GetValue(null)] = (kind.Name.ToLowerInvariant(), field.Name);
            using var stream = assembly.GetManifestResourceStream("Resources/values/strings.xml");
            if (stream != null)
                foreach (var e in XDocument.Load(stream).Root.Elements("string"))
                    strings[(string)e.Attribute("name")] = e.Value;
        }

        public static string PackageName
        {
            get
            {
                Load();
                using var stream = assembly?.GetManifestResourceStream("Properties/AndroidManifest.xml");
                return stream == null ? "app" : (string)XDocument.Load(stream).Root.Attribute("package");
            }
        }

        public static string NameOf(int id, string type)
        {
            Load();
            return byId.TryGetValue(id, out var r) && r.Type == type ? r.Name : null;
        }

        public static int IdOf(string name, string type)
        {
            Load();
            return byId.FirstOrDefault(r => r.Value.Type == type && r.Value.Name.ToLowerInvariant() == name.ToLowerInvariant()).Key;
        }

        public static string Value(string type, string name)
        {
            Load();
            return name != null && type == "string" && strings.TryGetValue(name, out var v) ? v : null;
        }

        /// <summary>An embedded resource file of the app (e.g. raw/sound_basic), by id.</summary>
        public static Stream Open(int id)
        {
            Load();
            if (!byId.TryGetValue(id, out var r))
                return null;
            var prefix = ("Resources/" + r.Type + "/" + r.Name + ".").ToLowerInvariant();
            var file = assembly.GetManifestResourceNames().FirstOrDefault(n => n.ToLowerInvariant().StartsWith(prefix));
            return file == null ? null : assembly.GetManifestResourceStream(file);
        }
    }

    /// <summary>The few values of Android's own resources that 002 looks up (the navigation bar's height).</summary>
    internal static class FrameworkResources
    {
        const int NavigationBarHeight = 0x01050030;

        public static int Id(string name, string type) => name == "navigation_bar_height" && type == "dimen" ? NavigationBarHeight : 0;

        public static int DimensionPixels(int id) => id == NavigationBarHeight ? Phone.NavigationBarPixels : throw new Resources.NotFoundException("0x" + id.ToString("x"));

        public static bool Boolean(int id) => id == NavigationBarHeight ? Phone.NavigationBarPixels > 0 : throw new Resources.NotFoundException("0x" + id.ToString("x"));
    }
}
