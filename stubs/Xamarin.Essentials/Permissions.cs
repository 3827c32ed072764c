// Stand-in for Xamarin.Essentials.Permissions (the served netstandard build throws): the answer for
// each permission is what the phone's user has given, kept in Permissions.Given; a permission not
// listed there is granted. A request answers from the same state.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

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
        static readonly object _locker = new object();

        static readonly Dictionary<Type, PermissionStatus> _given = new Dictionary<Type, PermissionStatus>();

        // What the user answers for a permission from now on (the phone stand-in or a test sets it).
        public static void Given<TPermission>(PermissionStatus status) where TPermission : BasePermission
        {
            lock (_locker)
                _given[typeof(TPermission)] = status;
        }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().RequestAsync();

        public abstract class BasePermission
        {
            public Task<PermissionStatus> CheckStatusAsync()
            {
                lock (_locker)
                    return Task.FromResult(_given.TryGetValue(GetType(), out var status) ? status : PermissionStatus.Granted);
            }

            public Task<PermissionStatus> RequestAsync() => CheckStatusAsync();
        }

        public class LocationWhenInUse : BasePermission
        {
        }

        public class LocationAlways : BasePermission
        {
        }
    }
}
