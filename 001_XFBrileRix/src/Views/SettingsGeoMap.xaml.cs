/*
 * Map page that centres on the given position with a 0.5 km radius and marks that point with a 150
 * m circle. The navigation bar is hidden, and the connected door device becomes the binding
 * context before InitializeComponent, so XAML bindings resolve against it from the start.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using XF_BrileRix.Controls;
using static XF_BrileRix.Controls.CustomToolbar;

namespace XF_BrileRix.Views
{
    public partial class SettingsGeoMap : AdminContentPage, IDisposable
    {
        public SettingsGeoMap(double latitude, double longitude)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            BindingContext = DataController.ReaderConnection.ConnectedDoorDevice;

            InitializeComponent();

            var center = MapSpan.FromCenterAndRadius(
                    new Position(latitude, longitude), Distance.FromKilometers(0.5));

            map.MoveToRegion(center);

            map.MapElements.Add(new Circle
            {
                ClassId = "CurrentLocation",
                StrokeColor = Color.Blue,
                StrokeWidth = 2,
                FillColor = Color.FromHex("#550000FF"),
                Center = center.Center,
                Radius = Distance.FromMeters(150)
            });
      
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// There are no resources for Dispose to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
