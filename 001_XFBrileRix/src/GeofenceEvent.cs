/*
 * One geofence reading: inside or not, speed, accuracy, distance, and an error text that defaults
 * to empty.
 */
namespace XF_BrileRix
{
    public class GeofenceEvent
    {
        public bool IsInsideGeofence { get; set; }

        public double Speed { get; set; }

        public double Accuracy { get; set; }

        public double Distance { get; set; }

        public string Error { get; set; } = "";
    }
}
