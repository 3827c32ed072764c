// Stand-in for Xamarin.Essentials.Permissions (the served netstandard build throws): as Essentials does on Android, a
// permission is granted when the phone holds the Android permissions behind it, and a request shows the phone's
// permission dialog on the activity in front (stubs/Android: the phone's permission state and its dialog).
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Granted
    }

    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().RequestAsync();

        public abstract class BasePermission
        {
            /// <summary>The Android permissions this one stands for.</summary>
            internal abstract string[] AndroidPermissions { get; }

            public Task<PermissionStatus> CheckStatusAsync() =>
                Task.FromResult(AndroidPermissions.All(p => Application.Context.CheckSelfPermission(p) == Permission.Granted)
                    ? PermissionStatus.Granted : PermissionStatus.Denied);

            public Task<PermissionStatus> RequestAsync()
            {
                if (CheckStatusAsync().Result != PermissionStatus.Granted)
                    Platform.CurrentActivity?.RequestPermissions(AndroidPermissions, 0);
                return CheckStatusAsync();
            }
        }

        public class LocationWhenInUse : BasePermission
        {
            internal override string[] AndroidPermissions => new[] { "android.permission.ACCESS_COARSE_LOCATION", "android.permission.ACCESS_FINE_LOCATION" };
        }

        public class LocationAlways : BasePermission
        {
            // From Android 10 on, the position in the background is a permission of its own.
            internal override string[] AndroidPermissions => Build.VERSION.SdkInt >= BuildVersionCodes.Q
                ? new[] { "android.permission.ACCESS_COARSE_LOCATION", "android.permission.ACCESS_FINE_LOCATION", "android.permission.ACCESS_BACKGROUND_LOCATION" }
                : new[] { "android.permission.ACCESS_COARSE_LOCATION", "android.permission.ACCESS_FINE_LOCATION" };
        }
    }
}
