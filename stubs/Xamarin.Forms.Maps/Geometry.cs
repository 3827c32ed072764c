// Stand-in for Xamarin.Forms.Maps' Position, Distance and MapSpan (not served here): a point on the
// earth, a length, and the span of latitude and longitude a map shows, with the package's own
// conversion of a radius into degrees on a sphere of 6371 km.
using System;

namespace Xamarin.Forms.Maps
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public struct Distance
    {
        Distance(double meters) => Meters = meters;

        public double Meters { get; }

        public double Kilometers => Meters / 1000;

        public static Distance FromMeters(double meters) => new Distance(meters);

        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);
    }

    public sealed class MapSpan
    {
        const double EarthCircumferenceKm = 6371 * 2 * Math.PI;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(latitudeDegrees, 90.0);
            LongitudeDegrees = Math.Min(longitudeDegrees, 180.0);
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latitudeCircumferenceKm = EarthCircumferenceKm * Math.Cos(center.Latitude * Math.PI / 180.0);
            return new MapSpan(center,
                2 * radius.Kilometers / EarthCircumferenceKm * 360,
                2 * radius.Kilometers / latitudeCircumferenceKm * 360);
        }
    }
}
