/*
 * Android implementation of the shared feature interface, registered through the assembly
 * attribute below so Xamarin.Forms DependencyService can resolve it. It reads the state of Wi-Fi,
 * location, permissions, automatic time and the connected SSID from system services on the
 * application context. It sends the user to permission, location-settings and battery-optimization
 * prompts, using Xamarin.Essentials' current activity for the dialogs that need one. Exceptions on
 * the location paths are reported to App Center Crashes instead of being thrown. The only shared
 * state it writes is DataController.SystemSettings.IsLocationOn, set during TryToGetPermissions.
 */
using Android.Content.PM;
using Android.Gms.Location;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Microsoft.AppCenter.Crashes;
using System;
using System.Linq;
using System.Runtime.CompilerServices;

[assembly: Xamarin.Forms.Dependency(typeof(XF_BrileRix.Droid.Services.FeatureService))]

namespace XF_BrileRix.Droid.Services
{
    public class FeatureService : XF_BrileRix.Services.IFeatureService
    {
        /// <summary>
        /// DependencyService creates the implementation through this parameterless constructor.
        /// </summary>
        public FeatureService() { }

        /// Check if wifi is available
        public bool IsWifiAvailable()
        {
            // On API 29 and above the result is true only if the Wi-Fi service exists and Wi-Fi is
            // switched on.
            if ((int) global::Android.OS.Build.VERSION.SdkInt >= 29)
                return global::Android.App.Application.Context.GetSystemService("wifi") is global::Android.Net.Wifi.WifiManager manager && manager.IsWifiEnabled;
            // Below API 29 the result only says whether a WifiManager service exists, without
            // reading whether Wi-Fi is enabled.
            return global::Android.App.Application.Context.GetSystemService("wifi") is global::Android.Net.Wifi.WifiManager;
        }

        /// Change wifi state
        public void ChangeWifiState(bool state) => (global::Android.App.Application.Context.GetSystemService("wifi") as global::Android.Net.Wifi.WifiManager).SetWifiEnabled(state);

        /// Check if any location provider is enabled. Only the Gps is checked
        public bool IsLocationAvailable()
        {
            var result = false;

            // Any exception raised while querying GPS is reported to Crashes, and the method
            // returns false instead of throwing.
            try
            {
                if (isGpsAvailable())
                    result = true;
            }
            catch(global::Xamarin.Essentials.FeatureNotSupportedException ex)
            {
                Crashes.TrackError(ex);
            }
            catch(global::Xamarin.Essentials.FeatureNotEnabledException ex)
            {
                Crashes.TrackError(ex);
            }
            catch(global::Xamarin.Essentials.PermissionException ex)
            {
                Crashes.TrackError(ex);
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return result;
        }

        /// Is Gps available
        /// TRUE if GPS_PROVIDER is true.
        public bool isGpsAvailable()
        {
            var locationManager = (global::Android.Locations.LocationManager)global::Android.App.Application.Context.GetSystemService("location");
            // Only the "gps" provider is queried, so a device with network location alone still
            // reports false.
            return locationManager.IsProviderEnabled("gps");
        }

        /// Open the location setting menu
        public async void OpenLocationSetting()
        {
            // This is async void, so callers cannot await it, and every failure has to be caught
            // here.
            try
            {
                // Builds a high-accuracy location request and asks the settings client whether the
                // current device settings satisfy it. If they do, the awaited call succeeds and
                // nothing is shown.
                LocationRequest locationRequest = LocationRequest.Create();
                locationRequest.SetPriority(LocationRequest.PriorityHighAccuracy);
                var locationSettings = new LocationSettingsRequest.Builder().AddLocationRequest(locationRequest);
                await LocationServices.GetSettingsClient(Xamarin.Essentials.Platform.CurrentActivity).CheckLocationSettingsAsync(locationSettings.Build());
                return;
            }
            catch(Android.Gms.Common.Apis.ApiException ex)
            {
                // For status code 6 the exception is cast to ResolvableApiException and its
                // resolution dialog is started on the current activity with request code 1. The
                // result arrives in that activity's OnActivityResult. The error is still reported
                // afterwards.
                if(ex.StatusCode == 6)
                    ((Android.Gms.Common.Apis.ResolvableApiException)ex).StartResolutionForResult(Xamarin.Essentials.Platform.CurrentActivity, 1);

                Crashes.TrackError(ex);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// Check if location permission is given
        /// TRUE if permission is given
        public bool LocationPermisson()
        {
            global::Android.Content.Context permissionContext = global::Android.App.Application.Context;
            // Both coarse and fine location must be granted. If either one is denied, the result
            // is false.
            return permissionContext.CheckSelfPermission("android.permission.ACCESS_COARSE_LOCATION") == global::Android.Content.PM.Permission.Granted &&
                permissionContext.CheckSelfPermission("android.permission.ACCESS_FINE_LOCATION") == global::Android.Content.PM.Permission.Granted;
        }

        /// Check if location permission is given
        /// TRUE if permission is given
        public bool BlePermission()
        {
            global::Android.Content.Context permissionContext = global::Android.App.Application.Context;
            // Starts from the same coarse-plus-fine location check as LocationPermisson.
            bool result = permissionContext.CheckSelfPermission("android.permission.ACCESS_COARSE_LOCATION") == global::Android.Content.PM.Permission.Granted &&
                permissionContext.CheckSelfPermission("android.permission.ACCESS_FINE_LOCATION") == global::Android.Content.PM.Permission.Granted;
            // From API 33 on, Nearby Wi-Fi devices and post-notification permission must also be
            // granted. For example, with location granted and notifications denied the result is
            // false.
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 33)
                result &= permissionContext.CheckSelfPermission("android.permission.NEARBY_WIFI_DEVICES") == global::Android.Content.PM.Permission.Granted &&
                    permissionContext.CheckSelfPermission("android.permission.POST_NOTIFICATIONS") == global::Android.Content.PM.Permission.Granted;
            return result;
        }

        /// <summary>
        /// Check if System Time is on automatic
        /// </summary>
        /// <returns>returns TRUE if automatic mode</returns>
        public bool IsTimeAutomatic()
        {
            global::Android.Content.Context context = global::Android.App.Application.Context;
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 17)
                return global::Android.Provider.Settings.System.GetInt(context.ContentResolver, global::Android.Provider.Settings.System.AutoTime, 0) == 1;
            else return global::Android.Provider.Settings.System.GetInt(context.ContentResolver, global::Android.Provider.Settings.System.AutoTime, 0) == 1;
        }

        /// Get app permission from user
        public bool TryToGetPermissions(bool bt, bool wifi, bool foregroundService, bool force)
        {
            foregroundService = false;
            // Stays null when the current activity is not a MainActivity.
            var CurrentActivity = global::Xamarin.Essentials.Platform.CurrentActivity as MainActivity;
            // This base set is requested on every call, whatever the flags.
            System.Collections.Generic.List<string> permissions = new System.Collections.Generic.List<string>
                    {
                        global::Android.Manifest.Permission.AccessCoarseLocation,
                        global::Android.Manifest.Permission.AccessFineLocation,
                        global::Android.Manifest.Permission.AccessBackgroundLocation,
                        global::Android.Manifest.Permission.WriteExternalStorage,
                        global::Android.Manifest.Permission.BatteryStats,
                        global::Android.Manifest.Permission.ChangeNetworkState,
                        global::Android.Manifest.Permission.Internet,
                    };

            // Activity recognition is only added on API 29 and above.
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 29)
                permissions.Add(global::Android.Manifest.Permission.ActivityRecognition);

            if (wifi)
            {
                permissions.Add(global::Android.Manifest.Permission.ChangeWifiState);
                permissions.Add(global::Android.Manifest.Permission.AccessWifiState);
                permissions.Add(global::Android.Manifest.Permission.ChangeWifiMulticastState);
                // The Nearby Wi-Fi devices permission is only added when wifi is set and the API
                // level is 33 or above.
                if ((int)global::Android.OS.Build.VERSION.SdkInt >= 33)
                    permissions.Add(global::Android.Manifest.Permission.NearbyWifiDevices);
            }

            if (bt)
            {
                permissions.Add(global::Android.Manifest.Permission.BluetoothAdmin);
                permissions.Add(global::Android.Manifest.Permission.Bluetooth);
                if (foregroundService)
                {
                    permissions.Add(global::Android.Manifest.Permission.ForegroundService);
                    permissions.Add(global::Android.Manifest.Permission.ForegroundServiceConnectedDevice);
                    permissions.Add(global::Android.Manifest.Permission.ForegroundServiceMicrophone);
                    permissions.Add(global::Android.Manifest.Permission.ForegroundServiceCamera);
                }
                // The Bluetooth connect and scan permissions are added only on API 31 and above,
                // and are passed as raw strings.
                if ((int)global::Android.OS.Build.VERSION.SdkInt >= 31)
                {
                    permissions.Add("android.permission.BLUETOOTH_CONNECT");
                    permissions.Add("android.permission.BLUETOOTH_SCAN");
                }
            }

            // First asks for the whole list in one request with request code 0.
            AndroidX.Core.App.ActivityCompat.RequestPermissions(CurrentActivity, permissions.ToArray(), 0);
            var count = 0;
            // Then asks again, one request per permission that still reads as not granted. Each
            // request code is that permission's index in the list, so the fourth entry uses 3. The
            // counter also advances for permissions already granted, which keeps codes matched to
            // positions.
            foreach(var p in permissions)
            {
                if (global::AndroidX.Core.Content.ContextCompat.CheckSelfPermission(CurrentActivity, p) != global::Android.Content.PM.Permission.Granted)
                {
                    AndroidX.Core.App.ActivityCompat.RequestPermissions(CurrentActivity, new string[] { p }, count);
                    // Waits 100 ms between single requests.
                    Java.Lang.Thread.Sleep(100);
                }
                count++;
            }

            // Stores the GPS provider state in DataController.SystemSettings.IsLocationOn, a side
            // effect other code can read after this call.
            if (global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.LocationService) is global::Android.Locations.LocationManager locationManager)
                global::XF_BrileRix.DataController.SystemSettings.IsLocationOn = locationManager.IsProviderEnabled(global::Android.Locations.LocationManager.GpsProvider);

            if (foregroundService)
                RequestBatteryOptimization(global::Android.App.Application.Context);

            // Returns true whatever the user granted. Callers must check permissions separately,
            // for example with LocationPermisson or BlePermission.
            return true;
        }

        /// <summary>
        /// Request the battery optimization for the recording service. 
        /// If the app is not ignoring battery optimization then it asks for a permission.
        /// If the app is already ignoring battery optimization then it will skip
        /// </summary>
        /// <param name="context">app context</param>
        public static void RequestBatteryOptimization(global::Android.Content.Context context)
        {
            // Battery-optimization exemption only exists from API 23, so older devices skip this
            // step.
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 23)
            {
                string packageName = context.PackageName;
                // The prompt opens only when the package is not already exempt.
                if (!((global::Android.OS.PowerManager)context.GetSystemService(global::Android.Content.Context.PowerService)).IsIgnoringBatteryOptimizations(packageName))
                {
                    global::Android.Content.Intent intent = new global::Android.Content.Intent();
                    // NewTask is needed because the context may be the application context rather
                    // than an activity.
                    intent.AddFlags(global::Android.Content.ActivityFlags.NewTask);
                    intent.SetAction("android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS");
                    // The intent data names this app as "package:" followed by its package name,
                    // so the system dialog targets it.
                    intent.SetData(global::Android.Net.Uri.Parse("package:" + packageName));
                    context.StartActivity(intent);
                }
            }
        }

        /// <summary>
        /// Get current wifi id
        /// </summary>
        /// <returns>string id</returns>
        public string GetCurrentWifiSSID()
        {
            // Returns null when there is no WifiManager or the reported SSID is empty.
            if (global::Android.App.Application.Context.GetSystemService("wifi") is global::Android.Net.Wifi.WifiManager wifiManager)
                if (!string.IsNullOrEmpty(wifiManager.ConnectionInfo.SSID))
                    return wifiManager.ConnectionInfo.SSID.TrimStart('\"').TrimEnd('\"');
            return null;
        }

        /// Method to close the application
        public void CloseApplication()
        {
            var currentActivity = global::Android.App.Application.Context;
        }

        /// <summary>
        /// Finds the foreground activity by reflection on the framework's ActivityThread. It reads
        /// the private mActivities map and returns the activity of the first record whose paused
        /// flag is false. It returns null when no record is unpaused or the map has an unknown
        /// type.
        /// </summary>
        public static global::Android.App.Activity GetCurrentActivity()
        {
            System.Collections.Generic.List<global::Java.Lang.Object> objList;
            global::Android.App.Activity activity = null;

            Java.Lang.Class activityThreadClass = Java.Lang.Class.ForName("android.app.ActivityThread");
            Java.Lang.Object activityThread = activityThreadClass.GetMethod("currentActivityThread", new Java.Lang.Class[] { }).Invoke(null, new Java.Lang.Object[] { });
            Java.Lang.Reflect.Field activitiesField = activityThreadClass.GetDeclaredField("mActivities");
            activitiesField.Accessible = true;
            Java.Lang.Object activitiesObj = activitiesField.Get(activityThread);

            // The map may surface either as a JavaDictionary or as a Java IMap, and both forms are
            // turned into a list of activity records.
            if (activitiesObj is Android.Runtime.JavaDictionary)
            {
                objList = ((Android.Runtime.JavaDictionary)activitiesObj).Values.Cast<Java.Lang.Object>().ToList();
            }
            else if (activitiesObj is Java.Util.IMap)
            {
                objList = ((Java.Util.IMap)activitiesField.Get(activityThread)).Values().Cast<Java.Lang.Object>().ToList();
            }
            else
            {
                objList = null;
            }

            if (objList != null && objList.Any())
            {
                foreach (Java.Lang.Object objItem in objList)
                {
                    Java.Lang.Class activityRecordClass = objItem.Class;
                    Java.Lang.Reflect.Field pausedField = activityRecordClass.GetDeclaredField("paused");
                    pausedField.Accessible = true;

                    // Records are checked in the order the map returns them, and the loop stops at
                    // the first one that is not paused.
                    if (pausedField.GetBoolean(objItem) == false)
                    {
                        Java.Lang.Reflect.Field activityField = activityRecordClass.GetDeclaredField("activity");

                        activityField.Accessible = true;

                        activity = (global::Android.App.Activity)activityField.Get(objItem);
                        break;
                    }
                }
            }

            return activity;
        }
    }
}
