/*
 * The location tester's map (MapPage): a Xamarin.Forms.Maps.Map that shows a home location and the geofence circle of
 * CircleRadius metres around it, and moves there whenever either is set (MapViewModel binds HomeLocation and
 * FenceRadius to them). The circle is drawn as SettingsGeoMap draws the door's.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace XF_BrileRix.Controls
{
    public class CustomMap : Xamarin.Forms.Maps.Map
    {
        public static readonly BindableProperty CurrentLocationProperty =
            BindableProperty.Create(nameof(CurrentLocation), typeof(Location), typeof(CustomMap), propertyChanged: OnFenceChanged);

        public static readonly BindableProperty CircleRadiusProperty =
            BindableProperty.Create(nameof(CircleRadius), typeof(double), typeof(CustomMap), 0d, propertyChanged: OnFenceChanged);

        public Location CurrentLocation
        {
            get => (Location)GetValue(CurrentLocationProperty);
            set => SetValue(CurrentLocationProperty, value);
        }

        public double CircleRadius
        {
            get => (double)GetValue(CircleRadiusProperty);
            set => SetValue(CircleRadiusProperty, value);
        }

        static void OnFenceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var map = (CustomMap)bindable;
            if (map.CurrentLocation == null)
                return;

            var center = new Position(map.CurrentLocation.Latitude, map.CurrentLocation.Longitude);
            map.MoveToRegion(MapSpan.FromCenterAndRadius(center, Distance.FromMeters(map.CircleRadius * 2)));
            map.MapElements.Clear();
            map.MapElements.Add(new Circle
            {
                ClassId = "CurrentLocation",
                StrokeColor = Color.Blue,
                StrokeWidth = 2,
                FillColor = Color.FromHex("#550000FF"),
                Center = center,
                Radius = Distance.FromMeters(map.CircleRadius)
            });
        }
    }
}
