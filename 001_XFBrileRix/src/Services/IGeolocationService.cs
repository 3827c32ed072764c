/*
 * Follows the phone's position against a home location and a fence radius in metres.
 */
using Xamarin.Essentials;

namespace XF_BrileRix.Services
{
    public interface IGeolocationService
    {
        void StartUpdating(Location homeLocation, double radius);
    }
}
