// Stand-in for Xamarin.Essentials' Share, Map, Browser and AppInfo.ShowSettingsUI (the served
// netstandard build throws): each hands work to another app on the phone; here each call is
// recorded in Launched.Calls, which the phone stand-in shows and a test can read.
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launched
    {
        static readonly List<string> _calls = new List<string>();

        public static IReadOnlyList<string> Calls
        {
            get
            {
                lock (_calls)
                    return _calls.ToArray();
            }
        }

        internal static Task Record(string call)
        {
            lock (_calls)
                _calls.Add(call);
            return Task.CompletedTask;
        }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request) =>
            Launched.Record($"share file {request.File?.FullPath} title \"{request.Title}\"");
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }

        public ShareFile File { get; set; }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath) => FullPath = fullPath;

        public string FullPath { get; }
    }

    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options) =>
            Launched.Record(string.Format(CultureInfo.InvariantCulture, "map {0},{1} name \"{2}\"", location.Latitude, location.Longitude, options?.Name));
    }

    public class MapLaunchOptions
    {
        public string Name { get; set; }
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri) => Launched.Record("browser " + uri);
    }

    public static class AppInfo
    {
        public static void ShowSettingsUI() => Launched.Record("app settings");
    }
}
