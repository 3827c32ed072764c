// Stand-in for Xamarin.Essentials' DeviceInfo, DeviceDisplay and FileSystem (the served netstandard
// build throws): the plain values of an Android 13 phone (those the Android stand-in starts with),
// and a cache folder in the app's private folder, as Android keeps it.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The model, Android version and 1080 by 2400 display are fixed here, unlike
    /// Xamarin.Essentials, which reads them from the running phone.
    /// </summary>
    public static class DeviceInfo
    {
        public static string Model => "Pixel 7";

        public static Version Version => new Version(13, 0);

        public static DevicePlatform Platform => DevicePlatform.Android;

        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string _name;

        DevicePlatform(string name) => _name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => _name == other._name;

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => _name?.GetHashCode() ?? 0;

        public override string ToString() => _name ?? string.Empty;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public readonly struct DeviceIdiom
    {
        readonly string _name;

        DeviceIdiom(string name) => _name = name;

        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");

        public override string ToString() => _name ?? string.Empty;
    }

    public static class DeviceDisplay
    {
        /// <summary>
        /// Only stored here, whereas Xamarin.Essentials on Android sets the window's keep-screen-on
        /// flag.
        /// </summary>
        public static bool KeepScreenOn { get; set; }

        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 2400);
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height)
        {
            Width = width;
            Height = height;
        }

        // Pixels.
        public double Width { get; }

        public double Height { get; }
    }

    public static class FileSystem
    {
        public static string CacheDirectory
        {
            get
            {
                // as Android's Context.CacheDir: in the app's private folder
                var path = Path.Combine(Android.StandIn.Phone.DataDir, "cache");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }
}
