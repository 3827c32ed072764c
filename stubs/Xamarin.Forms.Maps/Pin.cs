// Stand-in for Xamarin.Forms.Maps' Pin, MapElement and Circle (not served here): what a map shows
// on top of its region, kept as set; nothing draws them headless.
namespace Xamarin.Forms.Maps
{
    public enum PinType
    {
        Place = 1
    }

    public class Pin : Element
    {
        public string Label { get; set; }

        public string Address { get; set; }

        public PinType Type { get; set; }

        public Position Position { get; set; }
    }

    public abstract class MapElement : Element
    {
        public Color StrokeColor { get; set; }

        public float StrokeWidth { get; set; }
    }

    public class Circle : MapElement
    {
        public Position Center { get; set; }

        public Distance Radius { get; set; }

        public Color FillColor { get; set; }
    }
}
