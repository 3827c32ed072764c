// Stand-in for the AndroidX (AppCompat, Core) and Google Play services (location settings) members 002 calls, and for
// the GetDroidModel library (the phone's model name).
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.StandIn;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Activity
    {
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
            activity.RequestPermissions(permissions, requestCode);
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
    }
}

namespace Android.Gms.Common.Apis
{
    public class ApiException : Java.Lang.Exception
    {
        public ApiException(int statusCode) : base(statusCode + ": ") => StatusCode = statusCode;

        public int StatusCode { get; }
    }

    /// <summary>Status 6 (RESOLUTION_REQUIRED): the settings screen can fix it.</summary>
    public class ResolvableApiException : ApiException
    {
        public ResolvableApiException() : base(6) { }

        /// <summary>Android's "turn on location" dialog: the user accepts.</summary>
        public void StartResolutionForResult(Activity activity, int requestCode) => Phone.GpsOn = true;
    }
}

namespace Android.Gms.Location
{
    public class LocationRequest : Java.Lang.Object
    {
        public const int PriorityHighAccuracy = 100;

        public int Priority { get; private set; }

        public static LocationRequest Create() => new LocationRequest();

        public LocationRequest SetPriority(int priority)
        {
            Priority = priority;
            return this;
        }
    }

    public class LocationSettingsRequest : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder AddLocationRequest(LocationRequest request) => this;

            public LocationSettingsRequest Build() => new LocationSettingsRequest();
        }
    }

    public class LocationSettingsResponse : Java.Lang.Object
    {
    }

    public class SettingsClient : Java.Lang.Object
    {
        /// <summary>Succeeds when location is on; otherwise fails with a resolvable error, as Play services does.</summary>
        public Task<LocationSettingsResponse> CheckLocationSettingsAsync(LocationSettingsRequest request) =>
            Phone.GpsOn ? Task.FromResult(new LocationSettingsResponse())
            : Task.FromException<LocationSettingsResponse>(new Android.Gms.Common.Apis.ResolvableApiException());
    }

    public static class LocationServices
    {
        public static SettingsClient GetSettingsClient(Activity activity) => new SettingsClient();
    }
}

namespace GetDroidModel
{
    public static class DeviceHardware
    {
        /// <summary>The phone's model name.</summary>
        public static string GetModel() => Phone.Model;
    }
}
