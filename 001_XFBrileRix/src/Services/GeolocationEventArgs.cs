/*
 * A position reported when the phone enters or leaves the fenced area.
 */
using System;

namespace XF_BrileRix.Services
{
    public class GeolocationEventArgs : EventArgs
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
