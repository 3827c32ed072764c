/*
 * Holds a location, with optional latitude and longitude, plus altitude, geo timer status and
 * validity, and sunrise and sunset times, as plain properties without logic.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace XF_BrileRix
{
    public class GeoData
    {

        #region Properties

        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }

        public int Altitude { get; set; }
        public Evbevio.GEOTIMER_STATUS Status { get; set; }

        public bool TimerValid { get; set; }

        public DateTime Sunrise { get; set; }
        public DateTime Sunset { get; set; }

        #endregion
    }
}
