// Stand-in for Plugin.Permissions (not served here): the answer for each permission is what the
// phone's user has given, kept in the implementation's state (set with Given); a permission not
// listed there is granted. A request answers from the same state, and, as on Android, the app
// should explain a permission before asking again only after the user has denied it.
using System.Collections.Generic;
using System.Threading.Tasks;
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
        readonly Dictionary<Permission, PermissionStatus> _given = new Dictionary<Permission, PermissionStatus>();

        // What the user answers for a permission from now on (the phone stand-in or a test sets it).
        public void Given(Permission permission, PermissionStatus status)
        {
            lock (_given)
                _given[permission] = status;
        }

        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new() =>
            Task.FromResult(StatusOf(new T().Permission));

        public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new() =>
            CheckPermissionStatusAsync<T>();

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) =>
            Task.FromResult(StatusOf(permission) == PermissionStatus.Denied);

        PermissionStatus StatusOf(Permission permission)
        {
            lock (_given)
                return _given.TryGetValue(permission, out var status) ? status : PermissionStatus.Granted;
        }
    }

    public abstract class BasePermission
    {
        protected BasePermission(Permission permission) => Permission = permission;

        public Permission Permission { get; }
    }

    public class LocationPermission : BasePermission
    {
        public LocationPermission() : base(Permission.Location)
        {
        }
    }
}
