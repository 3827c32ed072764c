/*
 * Gives the map page a home location and geofence radius read from saved preferences, and starts
 * location tracking around them. The constructor loads both values once, so the map can bind
 * before the page appears. Activate reloads them each time the page appears and then passes them
 * to the geolocation service. The property setters raise a notice only when a value actually
 * changes.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;
using XF_BrileRix.Services;

namespace XF_BrileRix.ViewModels
{
    public class MapViewModel : INotifyPropertyChanged, IActivationNotification
    {
        private IGeolocationService _geolocationService;
        private Location _homeLocation;
        private double _fenceRadius;

        public MapViewModel(IGeolocationService geolocationService)
        {
            _geolocationService = geolocationService;
            InitializeGeoServices(_geolocationService);
        }

        private void InitializeGeoServices(IGeolocationService geolocationService)
        {
            try
            {
                // The location is stored as "latitude;longitude" and read back by splitting on ';'
                // and converting each half. A missing key falls back to the built-in pair, and the
                // radius falls back to 50.
                string locString = Preferences.Get("HomeLocation", $"{45.64113215321959};{14.868340649202029}");
                double radius = Preferences.Get("Radius", 50d);
                string[] locList = locString.Split(';');
                FenceRadius = radius;
                HomeLocation = new Location(Convert.ToDouble(locList[0]), Convert.ToDouble(locList[1]));
            }
            catch (Exception)
            {
            }
        }

        public Location HomeLocation
        {
            get => _homeLocation;
            private set => SetProperty(ref _homeLocation, value);
        }

        public double FenceRadius
        {
            get => _fenceRadius;
            private set => SetProperty(ref _fenceRadius, value);
        }


        /// <summary>
        /// Runs as async void from the Appearing handler, so nothing awaits it. A failure while
        /// reading settings or starting the service shows an alert on the main page instead of
        /// propagating.
        /// </summary>
        public async void Activate()
        {
            try
            {
                var locString = Preferences.Get("HomeLocation", $"{45.64113215321959};{14.868340649202029}");
                double radius = Preferences.Get("Radius", 50d);
                string[] locList = locString.Split(';');
                FenceRadius = radius;
                HomeLocation = new Location(Convert.ToDouble(locList[0]), Convert.ToDouble(locList[1]));
                // Runs only after both properties are set, so the service receives the values that
                // were just loaded.
                _geolocationService.StartUpdating(HomeLocation, FenceRadius);
            }
            catch (Exception ex)
            {
                _ = ex;
                await Application.Current.MainPage.DisplayAlert("Info", "Location tracking failed. Please, goto seting tab and check all the parameters", "Ok");
                return;

            }
        }

        public void Deactivate()
        {
        }

        #region protected_methods
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns false and raises nothing when Equals finds the value unchanged, so reloading the
        /// same preferences does not refresh the bindings. CallerMemberName supplies the property
        /// name.
        /// </summary>
        bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(storage, value))
            {
                return false;
            }

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
