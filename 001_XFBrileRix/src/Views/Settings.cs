/*
 * Builds a device settings page that binds to the shared DataController.SystemSettings object and
 * drives reader configuration through DataController message calls. The constructor sets
 * SystemSettings.Init to true, requests fingerprint info when the FAR setting is available, starts
 * a refresh timer and schedules a one-shot datetime request. Init is cleared either at once (no
 * FAR setting) or when the GET_FP_INFO reply arrives, and while it is true the key sensitivity and
 * FAR handlers open no popups. Replies reach ShowResposne through a MessagingCenter subscription
 * that exists only between OnAppearing and OnDisappearing. Dispose stops the refresh timer and
 * syncs the reader settings.
 */
using System;
using System.Threading.Tasks;
using miviTor;
using miviTor.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using XF_BrileRix.Common;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Switch = Xamarin.Forms.Switch;
using XF_BrileRix.Controls;
using Xamarin.Forms;

namespace XF_BrileRix.Views
{
    public partial class Settings : AdminContentPage, IDisposable
    {

        /// <summary>
        /// Set to true only when a FAR change is accepted (SET_FP_INFO with data_cmd 1); nothing on
        /// this page reads it.
        /// </summary>
        public bool DisconnectNeeded { get; set; }

        /// <summary>
        /// Each popup field is non-null only while its popup is open, because its Disappearing
        /// handler resets it to null; the handlers check for null so a second tap or value change
        /// opens no duplicate.
        /// </summary>
        private KeycodeLengthChangePopup _keycodeLengthPopup;
        private KeySensitivityChangedPopup _keySensitivityChangedPopup;
        private FarChangePopup _farChangePopup;

        /// <summary>
        /// While true, SliderMotorHandleSettings_OnValueChanged ignores value changes; it starts
        /// true so changes raised before the first OnAppearing are ignored as well.
        /// </summary>
        bool _init = true;
        /// <summary>
        /// Time of the last accepted LED power change; MinValue makes the first change pass the 800
        /// ms check.
        /// </summary>
        private DateTime _lastUpdateTime = DateTime.MinValue;

        public Settings()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();

            // Init is raised before BindingContext is assigned, so value-changed handlers fired
            // while bound values are pushed into the controls see Init and skip their popups.
            DataController.SystemSettings.Init = true;

            if (DataController.SystemSettings.FarSettingAvailable)
            {
                // With FAR available, Init stays true until ShowResposne handles the GET_FP_INFO
                // reply.
                DataController.callGetFpInfo();
            }

            BindingContext = DataController.SystemSettings;

            SectionCurStatus.IsVisible = true;

            // Without FAR no GET_FP_INFO reply is expected, so Init is cleared right after
            // binding.
            if (!DataController.SystemSettings.FarSettingAvailable)
            {
                DataController.SystemSettings.Init = false;
            }

            //Get device datetime
            Device.StartTimer(TimeSpan.FromMilliseconds(600), () =>
            {
                // The callback returns false, so the timer fires once, 600 ms after construction.
                DataController.callGetDeviceDatetime();

                return false;
            });

            // The Bluetooth solo model shows the admin menu settings title instead of the default.
            if (DataController.SystemSettings.Device_Model_IO == Evbevio.MODELS_IO.MODEL_IO_BT_SOLO)
            {
                lblTitle.Text = XF_BrileRix.Resources.StringResources.AdminMenuSettings;
            }

            btnMotorSettings.IsVisible = false;

            // Paired with StopRefreshTimer in Dispose.
            DataController.SystemSettings.InitRefreshTimer();

            if(DataController.SystemSettings.MotorHandleAvailable)
                DataController.sendMessage_GetMotorHandleInfo();

            // The LED sliders stay disabled until OnAppearing or a SET_MOTOR_HANDLE_INFO reply
            // enables them.
            MotorHandleLedSlider1.IsEnabled = false;
            MotorHandleLedSlider2.IsEnabled = false;
        }

        /// <summary>
        /// Dispatches a parsed reply by msgType. For SET_FP_INFO, data_cmd 0 means rejection with
        /// unknown error, 1 acceptance and 2 rejection with data_err; any other value does nothing.
        /// A failing cast or conversion lands in the catch block.
        /// </summary>
        private void ShowResposne(EvbevioProtokolMsgResponse evbevioMsgReponse)
        {
            try
            {
                switch (evbevioMsgReponse.msgType)
                {
                    case Evbevio.MSG_TYPE.SET_FP_INFO:
                        var DataGet_SetFpInfo = (C_MsgsManager.C_SetFpInfo_Response)evbevioMsgReponse.parsedResponse;
                        switch (Convert.ToInt16(DataGet_SetFpInfo.data_cmd))
                        {
                            case 0:
                                Rutine.ShortToast("Rejected: unknown error");
                                break;

                            case 1:
                                // The accepted path touches toolbar, popups and an alert, so it is
                                // posted to the main thread; setting Init back to true keeps the
                                // FAR and sensitivity handlers from opening popups afterwards.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    Toolbar.Done();

                                    DataController.SystemSettings.Init = true;
                                    DisconnectNeeded = true;
                                    Rutine.CloseAllPopups();
                                    // Marks the connected door device busy with a value of 15000.
                                    DataController.ReaderConnection.ConnectedDoorDevice.SetBusy(15000);

                                    DisplayAlert(XF_BrileRix.Resources.StringResources.DialogWarningTitle,
                                        XF_BrileRix.Resources.StringResources.FarChangeSuccessWarningDetails,
                                        XF_BrileRix.Resources.StringResources.DialogButtonOKText);
                                });
                                break;

                            case 2:
                                Rutine.ShortToast("Rejected with error " + DataGet_SetFpInfo.data_err);
                                break;
                        }

                        break;

                    case Evbevio.MSG_TYPE.SET_MOTOR_HANDLE_INFO:

                        // This reply re-enables the sliders that
                        // SliderMotorHandleSettings_OnValueChanged disabled when it sent the LED
                        // power.
                        MotorHandleLedSlider1.IsEnabled = true;
                        MotorHandleLedSlider2.IsEnabled = true;

                        break;

                    case Evbevio.MSG_TYPE.GET_FP_INFO:
                        // The FAR info has arrived, so later toggles and slider changes count as
                        // user input.
                        DataController.SystemSettings.Init = false;
                        break;

                    // The motor handle info reply needs no handling on this page.
                    case Evbevio.MSG_TYPE.GET_MOTOR_HANDLE_INFO:

                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure while handling a reply is shown as a toast and reported to App
                // Center Crashes.
                Rutine.ShortToast("Error: " + ex.Message);
                Crashes.TrackError(ex);
            }
        }


        protected override void OnAppearing()
        {
            // Guards the slider handler while the page appears; cleared again at the end of this
            // method.
            _init = true;
            base.OnAppearing();

            // Subscribes on every appearance and is removed in OnDisappearing; replies with a null
            // parsedResponse are dropped before ShowResposne.
            MessagingCenter.Subscribe<EvbevioProtokolMsgResponse>(this, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString(),
                (evbevioMsgReponse) =>
                {
                    if (evbevioMsgReponse.parsedResponse == null)
                        return;

                    ShowResposne(evbevioMsgReponse);
                });

            MotorHandleLedSlider1.IsEnabled = true;
            MotorHandleLedSlider2.IsEnabled = true;

            _init = false;
        }


        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Stops replies reaching this page while it is hidden.
            MessagingCenter.Unsubscribe<EvbevioProtokolMsgResponse>(this, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString());
        }

        private void btnAboutDevice_Tapped(object sender, EventArgs e)
        {
            DeviceInfo DeviceInfoPage = new DeviceInfo();
            Navigation.PushAsync(DeviceInfoPage, false);
        }

        private void btnSetKeycodeLength_OnClicked(object sender, EventArgs e)
        {
            // Creation and push are posted to the main thread, and the field is cleared again by
            // _keycodeLengthPopup_Disappearing.
            if (_keycodeLengthPopup == null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    _keycodeLengthPopup = new KeycodeLengthChangePopup();
                    _keycodeLengthPopup.Disappearing += _keycodeLengthPopup_Disappearing;
                    PopupNavigation.Instance.PushAsync(_keycodeLengthPopup);
                });
            }
        }

        private void _keycodeLengthPopup_Disappearing(object sender, EventArgs e)
        {
            _keycodeLengthPopup = null;
        }

        private void btnAdvancedSettingsUI_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SettingsUI(), true);
        }

        private void btnAdvancedSettingsKey_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SettingsKey(), true);
        }

        /// <summary>
        /// Snaps the slider to whole steps: 3.6 / 1 rounds to 4, giving value 4. Math.Round
        /// defaults to rounding to even, so 2.5 becomes 2.
        /// </summary>
        private void Slider_1_OnValueChanged(object sender, ValueChangedEventArgs e)
        {
            double step = 1d;
            var newStep = Math.Round(e.NewValue / step);
            ((Slider)sender).Value = newStep * step;
        }

        /// <summary>
        /// Same whole-step rounding, then the popup opens only after initialization and only if
        /// none is open.
        /// </summary>
        private void KeySensitivitySlider_OnValueChanged(object sender, ValueChangedEventArgs e)
        {
            double step = 1d;
            var newStep = Math.Round(e.NewValue / step);
            ((Slider)sender).Value = (int)(newStep * step);

            if (!DataController.SystemSettings.Init)
            {
                if (_keySensitivityChangedPopup == null)
                {
                    _keySensitivityChangedPopup = new KeySensitivityChangedPopup();
                    _keySensitivityChangedPopup.Disappearing += _keySensitivityChangedPopup_Disappearing; ;
                    PopupNavigation.Instance.PushAsync(_keySensitivityChangedPopup);
                }
            }
        }

        /// <summary>
        /// Rounds to whole steps with no further side effect.
        /// </summary>
        private void GeoSensitivitySlider_OnValueChanged(object sender, ValueChangedEventArgs e)
        {
            double step = 1d;
            var newStep = Math.Round(e.NewValue / step);
            ((Slider)sender).Value = (int)(newStep * step);
        }

        /// <summary>
        /// Opens the platform map at the device coordinates, labelled with a prefix and the device
        /// name; failures are only reported, with no message to the user. Nothing on this page
        /// calls it.
        /// </summary>
        public async Task NavigateToGeoLocation(BrilerixDoorDevice device)
        {
            var location = new Location(device.Latitude, device.Longitude);
            var options = new MapLaunchOptions { Name = "Vrata " + device.Name };

            try
            {
                await Map.OpenAsync(location, options);
            }
            catch (System.Exception ex)
            {
                Crashes.TrackError(ex);
                // No map application available to open
            }
        }

         /// <summary>
         /// Unlike the other popups, this one is not kept in a field, so no duplicate check
         /// applies.
         /// </summary>
         private void btnExternalSignalSetting_Tapped(object sender, EventArgs e)
        {
            var _usbLockPopup = new ExternalSignalConfigPopup();
            PopupNavigation.Instance.PushAsync(_usbLockPopup);
        }

        private void _keySensitivityChangedPopup_Disappearing(object sender, EventArgs e)
        {
            _keySensitivityChangedPopup = null;
        }

        private void _farChangePopup_Disappearing(object sender, EventArgs e)
        {
            _farChangePopup = null;
        }

        /// <summary>
        /// The switch is disabled for the whole handler. After initialization, if the current level
        /// is 1/20000, 1/50000 or 1/100000 it is set straight to FAR_1_500000 with no popup and the
        /// switch re-enables after 2 seconds; any other level opens FarChangePopup instead. During
        /// Init only the disable and enable happen.
        /// </summary>
        private async void FarSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            swFarSwitch.IsEnabled = false;

            // ne prikazuj popup pri init
            if (!DataController.SystemSettings.Init)
            {
                if (DataController.SystemSettings.FPFAR == Evbevio.FAR_LEVEL.FAR_1_20000 ||
                    DataController.SystemSettings.FPFAR == Evbevio.FAR_LEVEL.FAR_1_50000 ||
                    DataController.SystemSettings.FPFAR == Evbevio.FAR_LEVEL.FAR_1_100000)
                {
                    //SET IMMEDIATELLY
                    DataController.SystemSettings.FPFAR =
                        (Evbevio.FAR_LEVEL) Evbevio.FAR_LEVEL.FAR_1_500000;

                    //sleep.
                    await Task.Delay(2000);
                    swFarSwitch.IsEnabled = true;
                    return;
                }
                else
                {
                    if (_farChangePopup == null)
                    {
                        _farChangePopup = new FarChangePopup();
                        _farChangePopup.Disappearing += _farChangePopup_Disappearing;
                        PopupNavigation.Instance.PushAsync(_farChangePopup);
                    }
                }
            }

            swFarSwitch.IsEnabled = true;
        }

        private void btnAdvancedSettings_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SettingsMqtt(), true);
        }

        private void chkUseMqttCommunication_OnToggled(object sender, ToggledEventArgs e)
        {
            // Toggling only persists the door device list locally.
            DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();
        }

        private void btnMotorHandleSettings_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SettingsMotor(), true);
        }

        private void pickerDoorOpenMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The picker items are key/value pairs whose integer key selects the open mode.
            var newDoorOpenMode =  (System.Collections.Generic.KeyValuePair<int, string>) pickerDoorOpenMode.SelectedItem;

            #region izracun lokacije

            if (DataController.CurrentLocation == null)
            {
                // With no cached location, RetrieveLocation fetches one first and handles the mode
                // itself.
                RetrieveLocation(newDoorOpenMode);
            }
            else
            {
                // Keys 1 and 2 set geofence sensibility to 2, request always-on location
                // permission through App and start the location service.
                if ((newDoorOpenMode.Key == 1) || (newDoorOpenMode.Key == 2))
                {
                    DataController.SystemSettings.GeofenceSensibility = 2;

                    if (Application.Current is App app)
                        app.CheckAlwaysLocationPermissions(true);

                    DependencyService.Get<ILocationService>().StartService();
                }
            }

            #endregion

        }

        /// <summary>
        /// Key 0 does nothing. RetrievingLocation is true during the fetch and cleared in finally,
        /// also when an exception is thrown. Only a non-null location is cached and assigns
        /// DoorOpenMode; keys 1 and 2 then also set geofence sensibility 2 and start the location
        /// service. Every exception is only reported. Being async void, callers do not wait for it.
        /// </summary>
        public async void RetrieveLocation(System.Collections.Generic.KeyValuePair<int, string> newDoorOpenMode)
        {
            if (newDoorOpenMode.Key != 0)
            {
                try
                {
                    DataController.SystemSettings.RetrievingLocation = true;

                    var location = await Geolocation.GetLocationAsync();

                    if (location != null)
                    {
                        DataController.CurrentLocation = location;
                        DataController.SystemSettings.DoorOpenMode = newDoorOpenMode;

                        if ((newDoorOpenMode.Key == 1) || (newDoorOpenMode.Key == 2))
                        {
                            DataController.SystemSettings.GeofenceSensibility = 2;
                            DependencyService.Get<ILocationService>().StartService();
                        }

                    }

                }
                catch (FeatureNotSupportedException fnsEx)
                {
                    Crashes.TrackError(fnsEx);
                    // Handle not supported on device exception
                }
                catch (FeatureNotEnabledException fneEx)
                {
                    Crashes.TrackError(fneEx);
                    // Handle not enabled on device exception
                }
                catch (PermissionException pEx)
                {
                    Crashes.TrackError(pEx);
                    // Handle permission exception
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    // Unable to get location
                }
                finally
                {
                    DataController.SystemSettings.RetrievingLocation = false;
                }
            }
        }

        private async void btnShowGeoLocation_OnTapped(object sender, EventArgs e)
        {
            #region izracun lokacije

            // Opens the map page at the stored coordinates of the connected door device.
            Navigation.PushAsync(new SettingsGeoMap(DataController.ReaderConnection.ConnectedDoorDevice.Latitude, DataController.ReaderConnection.ConnectedDoorDevice.Longitude), false);

            #endregion
        }

        private void btnSetGeoLocation_OnTapped(object sender, EventArgs e)
        {
            #region pridobi lokacijo telefona

            // The phone location is copied to the door device only when PhoneLocationChanged is
            // set, then the device list is saved and a toast confirms it.
            if (DataController.SystemSettings.PhoneLocationChanged)
            {
                DataController.ReaderConnection.ConnectedDoorDevice.Latitude = DataController.CurrentLocation.Latitude;
                DataController.ReaderConnection.ConnectedDoorDevice.Longitude = DataController.CurrentLocation.Longitude;
                DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();
                Rutine.LongToast("Nova lokacija vrat je shranjena");

            }

            #endregion

        }

        /// <summary>
        /// Disposes the base first, then stops the refresh timer and pushes the settings to the
        /// reader.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            DataController.SystemSettings.StopRefreshTimer();
            DataController.SystemSettings.SyncReaderSettings();
        }
            
        /// <summary>
        /// Ignores changes while the page appears.
        /// </summary>
        private void SliderMotorHandleSettings_OnValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (_init)
                return;

            // Changes within 800 ms of the last accepted one are dropped: a send at 0 ms, a change
            // at 500 ms is ignored, one at 900 ms is accepted. The timestamp is updated before the
            // device check, so after the disconnected alert the next 800 ms are dropped too.
            if ((DateTime.Now-_lastUpdateTime).TotalMilliseconds>800)
            {
                _lastUpdateTime = DateTime.Now;

                var doorDevice = DataController.ReaderConnection.ConnectedDoorDevice;

                if (doorDevice == null)
                {
                    DisplayAlert(XF_BrileRix.Resources.StringResources.DialogWarningTitle,
                        XF_BrileRix.Resources.StringResources.FingerprintReaderDisconnected,
                        XF_BrileRix.Resources.StringResources.DialogButtonOKText);
                    return;
                }

                // The send runs once, 200 ms later, reading MotorHandleLed1 and MotorHandleLed2 at
                // that moment, then disables both sliders until the SET_MOTOR_HANDLE_INFO reply
                // enables them.
                Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
                {
                    DataController.sendMessage_SetMotorHandleLedPower(doorDevice.MotorHandleLed1, doorDevice.MotorHandleLed2);
                    MotorHandleLedSlider1.IsEnabled = false;
                    MotorHandleLedSlider2.IsEnabled = false;
                    return false;
                });
            }
        }

    }
}
