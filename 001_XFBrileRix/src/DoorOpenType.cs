/*
 * How the phone opens a saved reader's door: by hand, or by the geofence when the phone arrives.
 * The values follow Evbevio.DOOR_OPEN_MODE and the keys of SystemSettingsViewModel.DoorOpenModes.
 */
namespace XF_BrileRix
{
    public enum DoorOpenType
    {
        Manual = 0,
        Geofence = 1
    }
}
