/*
 * Starts and stops the platform's background location service that watches the geofence
 * (Android: AndroidLocationService).
 */
namespace miviTor.Interfaces
{
    public interface ILocationService
    {
        void StartService();
        void StopService();
    }
}
