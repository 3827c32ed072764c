// Stand-in for the smaller Android namespaces 002 calls: Media (sounds), Provider (system settings), Telephony,
// Locations, Graphics, Util (display metrics), Views (window, decor view), Widget (toasts, text views), Text,
// Android.Resource and Android.Manifest constants. Values come from Android.StandIn.Phone; what the user would see
// or hear (toasts, sounds) is recorded there.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.StandIn;

namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
        readonly string name;

        MediaPlayer(string name) => this.name = name;

        /// <summary>A player for a raw resource; null when the app has no such resource (as Android answers).</summary>
        public static MediaPlayer Create(Context context, int resid)
        {
            using var sound = AppResources.Open(resid);
            return sound == null ? null : new MediaPlayer(AppResources.NameOf(resid, "raw"));
        }

        public void Start() => Phone.SoundsPlayed.Add(name);
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionManageWriteSettings = "android.settings.action.MANAGE_WRITE_SETTINGS";

        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>
            /// Any name other than android_id gives null in this stub, whereas Android returns the
            /// stored value of that secure setting.
            /// </summary>
            public static string GetString(ContentResolver resolver, string name) => name == AndroidId ? Phone.AndroidId : null;
        }

        public static class System
        {
            public const string AutoTime = "auto_time";

            /// <summary>
            /// Any name other than auto_time gives def here, whereas Android returns the setting's
            /// stored value and falls back on def only when the setting is missing.
            /// </summary>
            public static int GetInt(ContentResolver cr, string name, int def) => name == AutoTime ? (Phone.AutoTime ? 1 : 0) : def;

            /// <summary>
            /// Always false in this stub, whereas Android answers true once the user has let the
            /// app modify system settings.
            /// </summary>
            public static bool CanWrite(Context context) => false;
        }
    }
}

namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object
    {
        /// <summary>
        /// Both properties give Phone.Imei with no permission check, unlike Android, which throws a
        /// SecurityException when the app lacks the right to read phone state.
        /// </summary>
        [Obsolete("deprecated")]
        public string DeviceId => Phone.Imei;

        public string Imei => Phone.Imei;
    }
}

namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        /// <summary>False for a provider the phone does not have.</summary>
        public bool IsProviderEnabled(string provider) =>
            provider == GpsProvider ? Phone.GpsOn : provider == NetworkProvider && Phone.NetworkLocationOn;
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb) => ToArgb = argb;

        public int ToArgb { get; }

        public byte A => (byte)(ToArgb >> 24);

        public static Color Transparent => new Color(0);

        public static Color Argb(int alpha, int red, int green, int blue) => new Color((alpha << 24) | (red << 16) | (green << 8) | blue);

        public static implicit operator int(Color color) => color.ToArgb;
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public int Alpha { get; set; } = 255;

        public (int Left, int Top, int Right, int Bottom) Bounds { get; private set; }

        public void SetBounds(int left, int top, int right, int bottom) => Bounds = (left, top, right, bottom);
    }
}

namespace Android.Util
{
    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }

        /// <summary>The app's window: the screen less the navigation bar.</summary>
        internal static DisplayMetrics App() => new DisplayMetrics
        {
            WidthPixels = Phone.ScreenWidthPixels,
            HeightPixels = Phone.ScreenHeightPixels - Phone.NavigationBarPixels,
            Density = Phone.Density,
        };
    }

    public static class TypedValue
    {
        /// <summary>
        /// Sp is scaled by Density here, whereas Android scales it by the scaled density, which
        /// includes the user's font size. The two agree only at font scale 1: for example, 10 sp at
        /// density 2 gives 20 on both.
        /// </summary>
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) =>
            unit == ComplexUnitType.Px ? value : value * metrics.Density;
    }
}

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags { TranslucentStatus = 0x04000000, TranslucentNavigation = 0x08000000, KeepScreenOn = 0x80 }

    [Flags]
    public enum SystemUiFlags { Visible = 0, LowProfile = 1, HideNavigation = 2, Fullscreen = 4, LayoutStable = 256, LayoutHideNavigation = 512, LayoutFullscreen = 1024, Immersive = 2048, ImmersiveSticky = 4096 }

    [Flags]
    public enum StatusBarVisibility { Visible = 0, Hidden = 1 }

    [Flags]
    public enum GravityFlags { Top = 48, Bottom = 80, Center = 17 }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    internal sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    public class Display : Java.Lang.Object
    {
        public void GetMetrics(Android.Util.DisplayMetrics outMetrics) => Copy(Android.Util.DisplayMetrics.App(), outMetrics);

        public void GetRealMetrics(Android.Util.DisplayMetrics outMetrics)
        {
            Copy(Android.Util.DisplayMetrics.App(), outMetrics);
            outMetrics.HeightPixels = Phone.ScreenHeightPixels;
        }

        static void Copy(Android.Util.DisplayMetrics from, Android.Util.DisplayMetrics to)
        {
            to.WidthPixels = from.WidthPixels;
            to.HeightPixels = from.HeightPixels;
            to.Density = from.Density;
        }
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; }

        public int BackgroundResource { get; private set; }

        public View DecorView { get; } = new View();

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;

        public void SetBackgroundDrawableResource(int resId) => BackgroundResource = resId;
    }

    public class View : Java.Lang.Object
    {
        readonly Dictionary<int, View> children = new Dictionary<int, View>();

        public StatusBarVisibility SystemUiVisibility { get; set; }

        public int BackgroundColor { get; private set; }

        public int Height { get; set; }

        public int Width { get; set; }

        public (int Left, int Top, int Right, int Bottom) Padding { get; private set; }

        public void SetBackgroundColor(Android.Graphics.Color color) => BackgroundColor = color;

        public void SetPadding(int left, int top, int right, int bottom) => Padding = (left, top, right, bottom);

        /// <summary>
        /// Finds only views put directly on this view by Add, unlike Android, which also matches
        /// the view itself and every view nested under it.
        /// </summary>
        public T FindViewById<T>(int id) where T : View => children.TryGetValue(id, out var v) ? (T)v : null;

        internal void Add(int id, View child) => children[id] = child;
    }

    public class ViewConfiguration : Java.Lang.Object
    {
        public static ViewConfiguration Get(Context context) => new ViewConfiguration();

        public bool HasPermanentMenuKey => false;
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class TextView : Android.Views.View
    {
        public string Text { get; set; }

        public int TextColor { get; private set; }

        public Android.Text.InputTypes InputType { get; set; }

        public Android.Content.Res.ColorStateList BackgroundTintList { get; set; }

        public int TextCursorDrawable { get; private set; }

        public void SetTextColor(Android.Graphics.Color color) => TextColor = color;

        public void SetTextCursorDrawable(int drawable) => TextCursorDrawable = drawable;
    }

    public class EditText : TextView
    {
    }

    public class ProgressBar : Android.Views.View
    {
        public Android.Graphics.Drawables.Drawable ProgressDrawable { get; } = new Android.Graphics.Drawables.Drawable();
    }

    public class SeekBar : ProgressBar
    {
        public Android.Graphics.Drawables.Drawable Thumb { get; } = new Android.Graphics.Drawables.Drawable();
    }

    public class TimePicker : Android.Views.View
    {
    }

    /// <summary>A toast; Show puts its text on the phone's screen (Android.StandIn.Phone.Toasts).</summary>
    public class Toast : Java.Lang.Object
    {
        readonly string text;

        Toast(string text)
        {
            this.text = text;
            var message = new TextView { Text = text };
            View.Add(Android.Resource.Id.Message, message);
        }

        [Obsolete("custom toast views are deprecated")]
        public Android.Views.View View { get; } = new Android.Views.View();

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        /// <summary>
        /// Does nothing in this stub, whereas Android places the toast by this gravity and these
        /// offsets.
        /// </summary>
        public void SetGravity(Android.Views.GravityFlags gravity, int xOffset, int yOffset) { }

        public void Show() => Phone.Toasts.Add(text);
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes { ClassText = 1, ClassNumber = 2, NumberFlagSigned = 4096, NumberFlagDecimal = 8192 }
}

namespace Android
{
    public static class Resource
    {
        public static class Attribute
        {
            public const int StateEnabled = 16842910;
        }

        public static class Id
        {
            public const int Message = 16908299;
        }
    }

    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessBackgroundLocation = "android.permission.ACCESS_BACKGROUND_LOCATION";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string BatteryStats = "android.permission.BATTERY_STATS";
            public const string ChangeNetworkState = "android.permission.CHANGE_NETWORK_STATE";
            public const string Internet = "android.permission.INTERNET";
            public const string ActivityRecognition = "android.permission.ACTIVITY_RECOGNITION";
            public const string ChangeWifiState = "android.permission.CHANGE_WIFI_STATE";
            public const string AccessWifiState = "android.permission.ACCESS_WIFI_STATE";
            public const string ChangeWifiMulticastState = "android.permission.CHANGE_WIFI_MULTICAST_STATE";
            public const string NearbyWifiDevices = "android.permission.NEARBY_WIFI_DEVICES";
            public const string BluetoothAdmin = "android.permission.BLUETOOTH_ADMIN";
            public const string Bluetooth = "android.permission.BLUETOOTH";
            public const string ForegroundService = "android.permission.FOREGROUND_SERVICE";
            public const string ForegroundServiceConnectedDevice = "android.permission.FOREGROUND_SERVICE_CONNECTED_DEVICE";
            public const string ForegroundServiceMicrophone = "android.permission.FOREGROUND_SERVICE_MICROPHONE";
            public const string ForegroundServiceCamera = "android.permission.FOREGROUND_SERVICE_CAMERA";
        }
    }
}
