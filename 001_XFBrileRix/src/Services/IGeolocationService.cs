/*
 * Follows the phone's position against a home location and a fence radius in metres, and tells when the phone enters
 * or leaves that area (App writes each to the location log).
 */
using System;
using Xamarin.Essentials;

namespace XF_BrileRix.Services
{
    public interface IGeolocationService
    {
        void StartUpdating(Location homeLocation, double radius);

        event EventHandler<GeolocationEventArgs> EnteredArea;

        event EventHandler<GeolocationEventArgs> LeftArea;
    }
}
