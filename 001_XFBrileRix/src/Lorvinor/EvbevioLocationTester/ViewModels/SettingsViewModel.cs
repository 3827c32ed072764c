/*
 * Backs a settings page that reads, appends to and truncates a text file named LocationStorage.txt
 * in the personal documents folder, checks location permissions, and keeps a home position under
 * the "HomeLocation" preference key. The commands, the "refresh" message and Activate all read the
 * file through ReadLocationDataAsync. They publish results through Logs and LocationInfo, whose
 * setters raise PropertyChanged only when the value actually changes. Failures become text in Logs
 * or LocationInfo instead of propagating to the caller.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using XF_BrileRix.ViewModels;

namespace Lorvinor.EvbevioLocationTester.ViewModels
{
    public class SettingsViewModel : INotifyPropertyChanged, IActivationNotification
    {
        private string _locationInfo;
        private string _logs;
        public SettingsViewModel()
        {
            // App sends "refresh" after it logs the phone entering or leaving the area, and the log
            // is reloaded here; the handler is async, so its exceptions must be caught inside
            // because the sender cannot observe them.
            MessagingCenter.Subscribe<XF_BrileRix.App>(this, "refresh", async (sender) =>
            {
                try
                {
                    Logs = await ReadLocationDataAsync();
                }
                catch (Exception ex)
                {
                    Logs = "Napaka " + ex.Message;
                }
            });

            // Every can-execute delegate in this constructor returns true, so the bound controls
            // are always enabled.
            ReadFileCommand = new Command(async () =>
             {
                 try
                 {
                     Logs = await ReadLocationDataAsync();
                 }
                 catch (Exception ex)
                 {
                     Logs = "Napaka " + ex.Message;
                 }
             },
                () =>
                {
                    return true;
                });
            WriteDummyTextCommand = new Command(() =>
            {
                try
                {
                    // This path is built the same way in three other places; all of them must name
                    // the same file or the reader and the writers would drift apart.
                    var filePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "LocationStorage.txt");
                    // AppendAllText creates the file if it does not exist, so this also makes an
                    // empty log readable afterwards.
                    System.IO.File.AppendAllText(filePath, "test" + Environment.NewLine);
                }
                catch (Exception ex)
                {
                    Logs = "Napaka " + ex.Message;
                }
            },
                () =>
                {
                    return true;
                });
            ClearFileCommand = new Command(() =>
            {
                try
                {
                    var filePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "LocationStorage.txt");
                    // CreateText creates the file or truncates it to zero length, and the writer
                    // is disposed at once so that later reads and appends can open the file.
                    System.IO.File.CreateText(filePath).Dispose();
                    Logs = "";

                }
                catch (Exception ex)
                {
                    Logs = "Napaka " + ex.Message;
                }
            },
                () =>
                {
                    return true;
                });



            CheckPermissionsCommand = new Command(async () =>
            {
                try
                {

                    // The ok message appears only when both the "when in use" and the "always"
                    // statuses are Granted; any other status shows an alert and then opens the
                    // app's system settings page for manual change.
                    var whenInUseStatus = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                    if (whenInUseStatus == PermissionStatus.Granted)
                    {
                        var alwaysStatus = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();
                        if (alwaysStatus != PermissionStatus.Granted)
                        {
                            await Application.Current.MainPage.DisplayAlert("Info", "Location always must be granted", "Ok");
                            AppInfo.ShowSettingsUI();
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("Info", "Location always granted, all ok", "Ok");
                        }
                    }
                    else
                    {
                        // The "when in use" permission is requested here; if it is still not Granted
                        // the user goes to settings, otherwise the "always" check runs as in the
                        // first branch.
                        var whenInUseRequestStatus = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                        if (whenInUseRequestStatus != PermissionStatus.Granted)
                        {
                            await Application.Current.MainPage.DisplayAlert("Info", "Location always must be granted", "Ok");
                            AppInfo.ShowSettingsUI();
                        }
                        else
                        {
                            var alwaysStatus = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();
                            if (alwaysStatus != PermissionStatus.Granted)
                            {
                                await Application.Current.MainPage.DisplayAlert("Info", "Location always must be granted", "Ok");
                                AppInfo.ShowSettingsUI();
                            }
                            else
                            {
                                await Application.Current.MainPage.DisplayAlert("Info", "Location always granted, all ok", "Ok");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Unlike the other handlers, this one appends the error to the current Logs,
                    // so the log text already shown stays visible.
                    Logs = Logs + "Napaka " + ex.Message;
                }
            },
                () =>
                {
                    return true;
                });

            SaveCurrentLocationCommand = new Command(async () =>
            {
                try
                {
                    // GetLastKnownLocationAsync returns a cached fix or null; on null nothing is
                    // stored and LocationInfo keeps its old value.
                    var location = await Geolocation.GetLastKnownLocationAsync();
                    if (location != null)
                    {
                        // Stored as "latitude;longitude", for example "46.05;14.5", and then read
                        // back so the page shows exactly what was persisted.
                        Preferences.Set("HomeLocation", $"{location.Latitude};{location.Longitude}");
                        var h = Preferences.Get("HomeLocation", "");
                        LocationInfo = h;
                    }
                }
                catch (Exception ex)
                {
                    LocationInfo = "Napaka " + ex.Message;
                }
            },
                () =>
                {
                    return true;
                });
            // The typed text arrives as the command parameter and is stored verbatim without
            // parsing, so the "lat;lon" format is not enforced; a null parameter is ignored, and
            // LocationInfo is not refreshed here.
            SaveUpdatedLocationCommand = new Command<string>((locationInfo) =>
            {
                try
                {
                    if (locationInfo != null)
                    {
                        Preferences.Set("HomeLocation", locationInfo);
                    }
                }
                catch (Exception ex)
                {
                    LocationInfo = "Napaka " + ex.Message;
                }
            },
           (text) => true);
        }

        public ICommand CheckPermissionsCommand { get; private set; }
        public ICommand ReadFileCommand { get; private set; }
        public ICommand WriteDummyTextCommand { get; private set; }
        public ICommand ClearFileCommand { get; private set; }
        public ICommand SaveCurrentLocationCommand { get; private set; }
        public ICommand SaveUpdatedLocationCommand { get; private set; }
        /// <summary>
        /// The file is read synchronously and wrapped in an already completed task, so awaiting it
        /// does not move the read off the calling thread.
        /// </summary>
        private Task<String> ReadLocationDataAsync()
        {
            try
            {
                var filePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "LocationStorage.txt");
                return Task<string>.FromResult(System.IO.File.ReadAllText(filePath)); 
            }
            catch (Exception)
            {
                // On a read failure this returns the error text, which callers then
                // assign to Logs.
                return Task<string>.FromResult("Napaka pri branju.");
            }
            return Task<string>.FromResult("");
        }
        public string LocationInfo
        {
            get { return _locationInfo; }
            private set { SetProperty(ref _locationInfo, value); }
        }

        public string Logs
        {
            get { return _logs; }
            private set { SetProperty(ref _logs, value); }
        }

        /// <summary>
        /// Called when the page is shown; it is async void, so the caller cannot await it and all
        /// exceptions are handled inside. The home location is loaded before the log.
        /// </summary>
        public async void Activate()
        {
            try
            {
                LocationInfo = Preferences.Get("HomeLocation", "");
                Logs = await ReadLocationDataAsync();
            }
            catch (Exception ex)
            {
                Logs = "Napaka " + ex.Message;
            }
        }

        public void Deactivate()
        {

        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Returns false and raises no event when the value is unchanged, so setting Logs to ""
        /// twice notifies only once; CallerMemberName supplies the property name.
        /// </summary>
        bool SetProperty<T>(ref T storage, T value,
            [System.Runtime.CompilerServices.CallerMemberName] String propertyName = null)
        {
            if (Equals(storage, value))
                return false;

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
