/*
 * Asks the user for location permissions and then starts the injected geolocation service tracking
 * a fixed home point with a 150 fence radius. The constructor starts this work but does not wait
 * for it. The permission check first requests foreground access and then background access. Each
 * branch shows an alert, and it opens the app settings page when background access is missing.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using XF_BrileRix.ViewModels;

namespace XF_BrileRix.Services
{
    public class GeoLocationActivate
    {
        IGeolocationService _geolocationService;
        
        public GeoLocationActivate(IGeolocationService geolocationService)
        {
            _geolocationService = geolocationService;
            // Not awaited, so the constructor returns while the permission prompts may still be
            // open. HomeLocation stays null and FenceRadius stays 0 until that task gets past the
            // permission request.
            InitializeGeoServicesAsync(_geolocationService);
        }


        private async Task InitializeGeoServicesAsync(IGeolocationService geolocationService)
        {
            try
            {
                // Awaited so the prompts and alerts finish before tracking starts. An exception
                // here skips StartUpdating and is only written to the debug output.
                await RequestPermissionsAsync();
                
                FenceRadius = 150;
                HomeLocation = new Location(45.64113124522764, 14.868337504404735);
                // Runs whichever permission outcome the user chose. Only an exception stops it.
                _geolocationService.StartUpdating(HomeLocation, FenceRadius);
            }
            catch (Exception ex)
            {                
                System.Diagnostics.Debug.WriteLine(ex);
            }
        }

        public Xamarin.Essentials.Location HomeLocation { get; set; }

        public double FenceRadius { get; set; }


        public async Task RequestPermissionsAsync()
        {            
            try
            {

                // The background (always) request is made only after foreground access comes back
                // granted.
                if (await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>() == Xamarin.Essentials.PermissionStatus.Granted)
                {                    
                    if (await Xamarin.Essentials.Permissions.RequestAsync<Permissions.LocationAlways>() == PermissionStatus.Granted)
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Info", "Location always granted, all ok", "Ok");
                    }
                    else
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Info", "Location always must be granted", "Ok");
                        // Opens settings only after the user dismisses the awaited alert.
                        Xamarin.Essentials.AppInfo.ShowSettingsUI();
                    }                   
                }
                else
                {                    
                    // The foreground request was not granted, so this path re-checks the current
                    // statuses and shows an alert without asking again.
                    if (await Xamarin.Essentials.Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() != Xamarin.Essentials.PermissionStatus.Granted)
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Info", "Location always must be granted", "Ok");                        
                        Xamarin.Essentials.AppInfo.ShowSettingsUI();
                    }                    
                    else if (await Xamarin.Essentials.Permissions.CheckStatusAsync<Permissions.LocationAlways>() == PermissionStatus.Granted)
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Info", "Location always granted, all ok", "Ok");
                    }
                    else
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Info", "Location always must be granted", "Ok");
                        Xamarin.Essentials.AppInfo.ShowSettingsUI();
                    }
                }
            }
            catch (Exception ex)
            {
            }
            
        }




    }
}
