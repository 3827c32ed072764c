/*
 * The three flags behind geofence opening; IsPhoneMoving starts true until it is set.
 */
namespace XF_BrileRix
{
    public class GeoFenceOpenningStatus
    {
        public bool AutoOpeningByGeofencingRulesEnabled { get; set; }

        public bool IsInsideGeofence { get; set; }

        public bool IsPhoneMoving { get; set; } = true;
    }
}
