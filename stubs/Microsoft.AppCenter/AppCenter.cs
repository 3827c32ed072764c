// Stand-in for Microsoft.AppCenter (not served here): AppCenter.Start, Analytics.TrackEvent and
// Crashes.TrackError write what they are given to the log (standard error) instead of a service.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    /// <summary>
    /// Calls go to standard error, not to the App Center service as in the real SDK; TrackError
    /// drops properties and attachments.
    /// </summary>
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
            Log.Write("AppCenter", "started with " + string.Join(", ", services.Select(s => s.Name)));
        }
    }

    internal static class Log
    {
        public static void Write(string area, string text) => Console.Error.WriteLine($"[{area}] {text}");
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            Log.Write("Analytics", name + (properties == null ? "" : " " + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value))));
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params object[] attachments) =>
            Log.Write("Crashes", exception?.GetType().Name + ": " + exception?.Message);
    }
}
