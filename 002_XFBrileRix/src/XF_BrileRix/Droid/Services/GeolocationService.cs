/*
 * The location tester's IGeolocationService on Android (MainActivity gives it to App.GeolocationService): once
 * StartUpdating names the home location and the radius, it reads the phone's position every UpdateIntervalMs and
 * raises EnteredArea when the phone comes within the radius, LeftArea when it goes beyond it. As a geofence's initial
 * trigger, a phone already inside at the first reading enters; one outside leaves only after it has been inside.
 */
using System;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;
using XF_BrileRix.Services;

namespace XF_BrileRix.Droid.Services
{
    public class GeolocationService : IGeolocationService
    {
        const int UpdateIntervalMs = 5000;

        Location _homeLocation;
        double _radius;
        /// <summary>Whether the last reading was inside the area; null before the first one.</summary>
        bool? _inside;
        bool _updating;

        public event EventHandler<GeolocationEventArgs> EnteredArea;

        public event EventHandler<GeolocationEventArgs> LeftArea;

        public void StartUpdating(Location homeLocation, double radius)
        {
            _homeLocation = homeLocation;
            _radius = radius;
            _inside = null;
            if (_updating)
                return;
            _updating = true;
            Device.StartTimer(TimeSpan.FromMilliseconds(UpdateIntervalMs), () =>
            {
                Update();
                return true;
            });
        }

        async void Update()
        {
            try
            {
                var location = await Geolocation.GetLocationAsync();
                if (location == null)
                    return;

                bool inside = DistanceMeters(location, _homeLocation) <= _radius;
                if (inside == _inside)
                    return;
                bool first = _inside == null;
                _inside = inside;

                var args = new GeolocationEventArgs { Latitude = location.Latitude, Longitude = location.Longitude, Timestamp = DateTime.Now };
                if (inside)
                    EnteredArea?.Invoke(this, args);
                else if (!first)
                    LeftArea?.Invoke(this, args);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>Great-circle distance (haversine, earth radius 6371 km).</summary>
        static double DistanceMeters(Location a, Location b)
        {
            double rad(double deg) => deg * Math.PI / 180;
            var h = Math.Pow(Math.Sin(rad(b.Latitude - a.Latitude) / 2), 2)
                + Math.Cos(rad(a.Latitude)) * Math.Cos(rad(b.Latitude)) * Math.Pow(Math.Sin(rad(b.Longitude - a.Longitude) / 2), 2);
            return 2 * 6371000 * Math.Asin(Math.Sqrt(h));
        }
    }
}
