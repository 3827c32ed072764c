/*
 * Rutine members for the screen and the phone: toasts through the platform's IToastMessage,
 * closing all popups, the UI language, and the permission and location checks through the
 * platform's IFeatureService, and dropping the reader link. The byte, hex and crypto helpers are in Rutine.cs.
 */
using System.Globalization;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using XF_BrileRix.Resources;
using XF_BrileRix.Services;

namespace XF_BrileRix.Common
{
    public static partial class Rutine
    {
        /// <summary>
        /// What PermissionsCheck found first: BLE needs the location and BLE permissions, a Wi-Fi
        /// reader needs the location permission (to read the network name) and Wi-Fi turned on.
        /// </summary>
        public enum PermissionCheckResult
        {
            Ok,
            LocationPermissionIsMissing,
            BlePermissionIsMissing,
            WifiOff
        }

        public static void LongToast(string message)
        {
            DependencyService.Get<IToastMessage>().LongAlert(message);
        }

        public static void ShortToast(string message)
        {
            DependencyService.Get<IToastMessage>().ShortAlert(message);
        }

        /// <summary>
        /// Pops every open popup on the main thread; callers go on without waiting for it.
        /// </summary>
        public static void CloseAllPopups()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await PopupNavigation.Instance.PopAllAsync();
                }
            });
        }

        /// <summary>
        /// Shows the strings in the given language (a culture name such as "en-GB"); a name the
        /// runtime does not know leaves the current language.
        /// </summary>
        public static void SetLocale(string lang)
        {
            try
            {
                var culture = new CultureInfo(lang);
                StringResources.Culture = culture;
                CultureInfo.CurrentUICulture = culture;
                CultureInfo.DefaultThreadCurrentUICulture = culture;
            }
            catch (CultureNotFoundException)
            {
            }
        }

        /// <summary>
        /// Checks the permissions the given links need, in the order location, BLE, Wi-Fi on.
        /// The foreground service needs no permission of its own to be checked here.
        /// </summary>
        public static PermissionCheckResult PermissionsCheck(bool ble, bool wifi, bool foregroundService = false)
        {
            var features = DependencyService.Get<IFeatureService>();

            if ((ble || wifi) && !features.LocationPermisson())
                return PermissionCheckResult.LocationPermissionIsMissing;

            if (ble && !features.BlePermission())
                return PermissionCheckResult.BlePermissionIsMissing;

            if (wifi && !features.IsWifiAvailable())
                return PermissionCheckResult.WifiOff;

            return PermissionCheckResult.Ok;
        }

        /// <summary>
        /// Asks the user for the permissions the given links need.
        /// </summary>
        public static void RequestPermissions(bool bt, bool wifi, bool foregroundService, bool force)
        {
            DependencyService.Get<IFeatureService>().TryToGetPermissions(bt, wifi, foregroundService, force);
        }

        /// <summary>
        /// Opens the phone's location settings when location is turned off (BLE scans and the
        /// Wi-Fi network name need it).
        /// </summary>
        public static void OpenLocationSettingIfNecessary()
        {
            var features = DependencyService.Get<IFeatureService>();

            if (!features.IsLocationAvailable())
                features.OpenLocationSetting();
        }

        /// <summary>
        /// Disconnects the connected reader over the link in use (Wi-Fi, BLE or MQTT) and clears
        /// it, as App.StopConnectionManagers does, without starting a new scan.
        /// </summary>
        public static void DisconnectCommunicationAdapter()
        {
            ((App)Application.Current).StopConnectionManagers(false);
        }
    }
}
