// Stand-in for Plugin.Permissions (not served here): as the plug-in does on Android, a permission is granted when the
// phone holds the Android permissions behind it, a request shows the phone's permission dialog on the activity in
// front, and the app should explain a permission before asking again only after the user has refused it
// (stubs/Android: the phone's permission state and its dialog).
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.StandIn;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Location = 3
    }

    public enum PermissionStatus
    {
        Denied,
        Granted = 2,
        Unknown = 4
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new();

        Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new();

        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new PermissionsImplementation();
    }

    public class PermissionsImplementation : IPermissions
    {
        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new() =>
            Task.FromResult(Holds(new T().AndroidPermissions) ? PermissionStatus.Granted : PermissionStatus.Denied);

        public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new()
        {
            if (!Holds(new T().AndroidPermissions))
                Xamarin.Essentials.Platform.CurrentActivity?.RequestPermissions(new T().AndroidPermissions, 0);
            return CheckPermissionStatusAsync<T>();
        }

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission)
        {
            string[] android = AndroidPermissionsOf(permission);
            return Task.FromResult(!Holds(android) && Phone.PermissionRequests.Any(asked => asked.Intersect(android).Any()));
        }

        static bool Holds(string[] androidPermissions) =>
            androidPermissions.All(p => Application.Context.CheckSelfPermission(p) == Android.Content.PM.Permission.Granted);

        internal static string[] AndroidPermissionsOf(Permission permission) => permission switch
        {
            Permission.Location => new[] { "android.permission.ACCESS_COARSE_LOCATION", "android.permission.ACCESS_FINE_LOCATION" },
            _ => new string[0],
        };
    }

    public abstract class BasePermission
    {
        protected BasePermission(Permission permission) => Permission = permission;

        public Permission Permission { get; }

        internal string[] AndroidPermissions => PermissionsImplementation.AndroidPermissionsOf(Permission);
    }

    public class LocationPermission : BasePermission
    {
        public LocationPermission() : base(Permission.Location)
        {
        }
    }
}
