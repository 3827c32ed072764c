// Stand-in for Xamarin.Essentials.Geolocation and Location (the served netstandard build throws):
// the phone's position is Geolocation.Current, which the phone stand-in sets; at start it is read
// from XF_BRILERIX_LOCATION ("LAT,LON", invariant culture) if that is set. As on the phone, a
// position needs the location permission, and no known position gives null.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double? Altitude { get; set; }

        // Metres; a position the phone is given is exact.
        public double? Accuracy { get; set; }

        public double? Speed { get; set; }
    }

    public enum GeolocationAccuracy
    {
        Medium = 3
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; }

        public TimeSpan Timeout { get; set; }
    }

    public static class Geolocation
    {
        public static Location Current { get; set; } = FromSetting(Environment.GetEnvironmentVariable("XF_BRILERIX_LOCATION"));

        public static Task<Location> GetLastKnownLocationAsync() => GetLocationAsync();

        public static Task<Location> GetLocationAsync() => GetLocationAsync(null, CancellationToken.None);

        public static async Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            if (await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() != PermissionStatus.Granted)
                throw new PermissionException("LocationWhenInUse permission was not granted: " + PermissionStatus.Denied);
            cancelToken.ThrowIfCancellationRequested();
            var current = Current;
            return current == null ? null : new Location(current.Latitude, current.Longitude)
            {
                Altitude = current.Altitude,
                Accuracy = current.Accuracy ?? 0,
                Speed = current.Speed
            };
        }

        static Location FromSetting(string value)
        {
            var parts = value?.Split(',');
            if (parts == null || parts.Length != 2)
                return null;
            return new Location(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
        }
    }
}
