/*
 * Lists the stored door devices and drives how devices are added and picked. The constructor binds
 * the page to the shared device collection, disconnects any device that is still connected and
 * subscribes to wrong-password messages for the page's whole life. OnAppearing resets global
 * flags, subscribes to Wifi and Bluetooth messages and may show help, firmware or admin popups;
 * OnDisappearing removes those two subscriptions, and Dispose removes the password one. Each popup
 * field holds the one instance on screen and its Disappearing handler sets it back to null, so
 * checking for null stops a second copy from stacking. Most state is shared through the static
 * DataController.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using XF_BrileRix.Common;
using XF_BrileRix.Messages;
using XF_BrileRix.Services;
using XF_BrileRix.Controls;
using System.IO;
using Rg.Plugins.Popup.Services;

namespace XF_BrileRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminDeviceList : ContentPage
    {

        /// <summary>
        /// Each popup field is non-null only while its popup is open; every handler that creates
        /// one checks for null first and sets the field before pushing.
        /// </summary>
        DeviceSearchPopup _deviceSearchPopup;
        DeviceActionPopup _actionDialog;
        NewBtDevicePopup _newBleDeviceDialog;
        NewControlUnitPopup _newBTControlUnitDialog;
        /// <summary>
        /// Set to true once the new BLE device popup has been pushed and never cleared here, so
        /// that popup appears at most once per page instance.
        /// </summary>
        bool _newBleDeviceDialogClosed = false;
        /// <summary>
        /// Blocks further control unit popups once one is shown; it is cleared again only when that
        /// popup ends with OK and both devices are present.
        /// </summary>
        bool _newBTControlUnitDialogClosed = false;
        /// <summary>
        /// Read by the Wifi state handler, which changes DataSync only while this is false.
        /// </summary>
        bool _connecting = false;
        /// <summary>
        /// Limits the first-device help popup to the first OnAppearing, whatever happens in it.
        /// </summary>
        bool _firstTime = true;
        /// <summary>
        /// The last device tapped in the list; the Wifi handler tells it about every connection
        /// state message.
        /// </summary>
        BrilerixDoorDevice _selectedDoorDevice;
        DeviceAddFirstHelpPopup _deviceAddFirstHelpPopup;
        BleErrorPopup _bleErrorDialog;
        NoWifiPopup _noWifiDialog;
        WaitAdminModePopup _waitForAdminPopup;

        public AdminDeviceList()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();

            // Binding to the shared collection means XAML bindings see the same object that scans
            // and the popups change.
            BindingContext = DataController.ReaderConnection.BrilerixDoorDevices;

            //Make sure that all device communication is disconnected (if a connected device exists)
            BrilerixDoorDevice doorDevice = DataController.ReaderConnection.ConnectedDoorDevice;

            // With no connected device there is nothing to disconnect and the switch is skipped.
            if (doorDevice != null)
            {
                // Only MQTT, Wifi and BLE have a disconnect step; any other communication type
                // does nothing here.
                switch (DataController.ReaderConnection.CommunicationType)
                {
                    case CurrentCommunicationType.MQTT:
                        MessagingCenter.Send(doorDevice, Evbevio.MessageCenterMsgs.DisconnectMqttDevice.ToString());
                        break;
                    case CurrentCommunicationType.Wifi:
                        ((App)Application.Current).StopConnectionManagers(true);
                        break;
                    case CurrentCommunicationType.BLE:
                        MessagingCenter.Send(doorDevice, Evbevio.MessageCenterMsgs.DisconnectBleDevice.ToString());
                        break;
                }
            }

            // Subscribed in the constructor rather than OnAppearing, so the alert can still fire
            // while the page is hidden until Dispose removes it.
            MessagingCenter.Subscribe<BrilerixDoorDevice>(this, Evbevio.MessageCenterMsgs.MismatchPassOrUsername.ToString(), (BrilerixDoorDevice message) =>
            {
                // The message can come from a background thread, so the alert is moved to the main
                // thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert(XF_BrileRix.Resources.StringResources.DialogWarningTitle, XF_BrileRix.Resources.StringResources.WrongPasswordText, XF_BrileRix.Resources.StringResources.DialogButtonOKText);
                });
            });


        }

        /// <summary>
        /// Called from every OnAppearing; OnDisappearing removes both handlers, so they run only
        /// while the page is on screen.
        /// </summary>
        void SubscribeToConnectionChanges()
        {
            MessagingCenter.Subscribe<ConnectionViewModel>(this, Evbevio.MessageCenterMsgs.WifiConnectionState.ToString(), (ConnectionViewModel message) =>
            {
                // The selected device is told about the change before the filter below, so it
                // hears about every Wifi message.
                _selectedDoorDevice?.StateChanged();

                // Wifi state only governs DataSync while Bluetooth is disconnected and no
                // connection is in progress.
                if (_connecting == false && DataController.ReaderConnection.BTConnectionState == Evbevio.BTState.BTDisconnected)
                {
                    switch (message.WifiConnectionState)
                    {
                        // Both "no selected device" and "not connected" switch data sync off;
                        // states not listed leave DataSync as it is.
                        case Evbevio.WifiState.WifiNoSelectedDevice:
                        case Evbevio.WifiState.WifiNotConnected:
                            DataController.ReaderConnection.DataSync = false;
                            break;

                        case Evbevio.WifiState.WifiOff:

                            DataController.ReaderConnection.DataSync = false;

                            //If we are scanning and on the list of scans, we set device to not found if we lost our wifi connection
                            if (_actionDialog != null)
                            {
                                // An open action popup must be told that Wifi is gone, otherwise
                                // it would keep showing a scan that can no longer find the device.
                                _actionDialog.NoDeviceWifiFound(false);
                            }

                            break;
                    }
                    _connecting = false;
                }
            });

            MessagingCenter.Subscribe<BTEvent>(this, Evbevio.MessageCenterMsgs.BTEvent.ToString(), (BTEvent result) =>
            {
                // Only scan results for new devices are handled. The first branch needs no stored
                // BLE door devices, at least one newly found device, the popup not shown before
                // and none open.
                if (result.State == Evbevio.BTState.BTScanNewDeviceResults)
                {
                    //User can have mqtt devices and new ble door devices added or one control unit device that can be bot mqtt and ble
                    if (!_newBleDeviceDialogClosed && DataController.ReaderConnection.BrilerixBleDoorDeviceList.Count == 0 && DataController.ReaderConnection.BrilerixDoorDevices.FoundNewDoorDeviceList.Count > 0 && _newBleDeviceDialog == null)
                    {
                        _newBleDeviceDialog = new NewBtDevicePopup();
                        // Hooked before the push so the popup's result is always handled when it
                        // closes.
                        _newBleDeviceDialog.Disappearing += _newBleDeviceDialog_Disappearing;

                        Device.BeginInvokeOnMainThread(() =>
                        {
                           // The push is not awaited; the add button stays disabled until
                           // _newBleDeviceDialog_Disappearing enables it again.
                           PopupNavigation.Instance.PushAsync(_newBleDeviceDialog);
                           _newBleDeviceDialogClosed = true;
                           btnAddNewDevice.IsEnabled = false;
                        });
                    }

                    // _newBleDeviceDialog is set synchronously above, so in an event where the BLE
                    // popup was just created this branch is skipped.
                    if (_newBleDeviceDialog == null && !_newBTControlUnitDialogClosed && DataController.ReaderConnection.BrilerixDoorDevices.FoundDoorDeviceList.Count > 0)
                    {
                        // Both lists are copied with ToList so the loop does not run over
                        // collections that other code may change while it runs.
                        List<BrilerixDoorDevice> curDeviceList = DataController.ReaderConnection.BrilerixDoorDevices.BrilerixDoorDeviceList.ToList();
                        //Check if one of the found devices are the bluetooth device associated with the wifi device
                        List<BrilerixDoorDevice> btDevices = DataController.ReaderConnection.BrilerixDoorDevices.FoundDoorDeviceList.ToList();
                        btDevices.ForEach(nd => {
                            // A found device with the same Name as a stored device but a different
                            // DeviceUuid counts as the Bluetooth side of that unit. Example:
                            // stored "Door A" with uuid X and found "Door A" with uuid Y give a
                            // match. The null check means only the first match in an event opens a
                            // popup.
                            if (curDeviceList.Any(d => d.Name == nd.Name && d.DeviceUuid != nd.DeviceUuid) && _newBTControlUnitDialog == null)
                            {
                                // The same predicate picks the first stored match, which becomes
                                // the popup's Wifi device next to the found Bluetooth device.
                                _newBTControlUnitDialog = new NewControlUnitPopup(curDeviceList.FirstOrDefault(d => d.Name == nd.Name && d.DeviceUuid != nd.DeviceUuid), nd);
                                _newBTControlUnitDialog.Disappearing += _newBTControlUnitDialog_Disappearing;

                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    PopupNavigation.Instance.PushAsync(_newBTControlUnitDialog);
                                    // Set on the main thread after the push starts; from then on
                                    // no new control unit popup opens until a successful OK clears
                                    // it.
                                    _newBTControlUnitDialogClosed = true;
                                });
                            }
                        });
                    }
                }
            });

        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // These global flags are reset every time the list comes back into view, not only on
            // first load.
            DataController.ReaderConnection.DataSync = false;

            DataController.InitLoadOK = false;

            DataController.AddingNewDeviceProcess = false;

            // Forces a full garbage collection every time the page appears.
            GC.Collect();

            // Must run again on each appearance because OnDisappearing removed these
            // subscriptions.
            SubscribeToConnectionChanges();

            // DoConnect is wired to the same handler as the add button, so the help popup can
            // start the normal add flow with its permission checks.
            if (_firstTime && DataController.ReaderConnection.BrilerixDoorDevices.BrilerixDoorDeviceList.Count == 0 && _deviceAddFirstHelpPopup == null)
            {
                _deviceAddFirstHelpPopup = new DeviceAddFirstHelpPopup();
                _deviceAddFirstHelpPopup.DoConnect += AddNewReaderDevice_Tapped;
                _deviceAddFirstHelpPopup.Disappearing += DeviceAddFirstHelpPopup_Disappearing;
                // Awaited, so this popup is pushed before the firmware and admin popups below.
                await PopupNavigation.Instance.PushAsync(_deviceAddFirstHelpPopup);
            }

            // Cleared even when no help was shown, so a list that becomes empty later does not
            // bring the help popup back.
            _firstTime = false;

            // One-shot flag: it is cleared after the popup is pushed, so the message appears once
            // per successful upload.
            if (DataController.SystemSettings.FirmwareUploadSuccess == true)
            {
                FirmwareFinishedPopup popup = new FirmwareFinishedPopup();
                await PopupNavigation.Instance.PushAsync(popup);
                DataController.SystemSettings.FirmwareUploadSuccess = false;
            }

            if (DataController.SystemSettings.AdminSessionIsNotActive)
            {
                // The flag is cleared before the popup check, so it is used up even when a wait
                // popup is already open.
                DataController.SystemSettings.AdminSessionIsNotActive = false;
                if (_waitForAdminPopup == null)
                {
                    _waitForAdminPopup = new WaitAdminModePopup();
                    _waitForAdminPopup.Disappearing += waitForAdminPopup_Disappearing;
                    
                    await PopupNavigation.Instance.PushAsync(_waitForAdminPopup);
                    // Runs only after the wait popup has been pushed, and only when this page
                    // created it.
                    MessagingCenter.Unsubscribe<InitDataLoad>(this, Evbevio.MessageCenterMsgs.AdminModeDisabled.ToString());
                }
            }

            if (DataController.SystemSettings.AdminSession)
            {
                // The admin session flag is used up on the first appearance after it was set.
                DataController.SystemSettings.AdminSession = false;

                // The null-conditional chain with == true treats a missing collection as "no
                // restart needed" instead of throwing.
                if (DataController.ReaderConnection?.BrilerixDoorDevices?.BrilerixDoorDeviceList?.Any(d => d.ConnectionManagerRestartRequired) == true)
                {
                    DataController.ReaderConnection.BrilerixDoorDevices.BrilerixDoorDeviceList.ForEach(d => {
                        d.ConnectionManagerRestartRequired = false;
                    });
                }

            }

        }

        protected override void OnDisappearing()
        {
            // Only the two subscriptions from SubscribeToConnectionChanges are removed; the
            // wrong-password subscription stays until Dispose.
            MessagingCenter.Unsubscribe<ConnectionViewModel>(this, Evbevio.MessageCenterMsgs.WifiConnectionState.ToString());
            MessagingCenter.Unsubscribe<BTEvent>(this, Evbevio.MessageCenterMsgs.BTEvent.ToString());
            base.OnDisappearing();
        }

        internal void Dispose()
        {
            // Counterpart of the constructor's subscription; the page keeps receiving that message
            // until a caller invokes this.
            MessagingCenter.Unsubscribe<BrilerixDoorDevice>(this, Evbevio.MessageCenterMsgs.MismatchPassOrUsername.ToString());
        }

        private void waitForAdminPopup_Disappearing(object sender, EventArgs e)
        {
            _waitForAdminPopup = null;
        }
        private void ListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Stored before the popup check, so tapping while the action popup is open changes the
            // selection the Wifi handler notifies but not the open popup.
            _selectedDoorDevice = (BrilerixDoorDevice)e.Item;

            DataController.AddingNewDeviceProcess = false;

            Device.BeginInvokeOnMainThread(() =>
            {
                if (_actionDialog == null)
                {
                    _actionDialog = new DeviceActionPopup(_selectedDoorDevice, this);
                    _actionDialog.Disappearing += _actionDialog_Disappearing;

                    PopupNavigation.Instance.PushAsync(_actionDialog);
                }

            });

        }

        private async void _actionDialog_Disappearing(object sender, EventArgs e)
        {
            // Clearing the field lets the next tap open a new action popup.
            _actionDialog = null;
        }

        async void AddNewReaderDevice_Tapped(object sender, System.EventArgs e)
        {
            // Only the four results below are handled; any other result does nothing.
            switch (Rutine.PermissionsCheck(true, true))
            {
                case Rutine.PermissionCheckResult.Ok:
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (_deviceSearchPopup == null)
                        {
                            // The connected device is cleared before a new search starts.
                            DataController.ReaderConnection.ConnectedDoorDevice = null;
                            _deviceSearchPopup = new DeviceSearchPopup(this);
                            _deviceSearchPopup.Disappearing += _deviceSearchPopup_Disappearing;


                            PopupNavigation.Instance.PushAsync(_deviceSearchPopup);

                        }
                    });
                    break;
                case Rutine.PermissionCheckResult.LocationPermissionIsMissing:
                    await DisplayAlert(XF_BrileRix.Resources.StringResources.NoPermissionAlertTitleText, XF_BrileRix.Resources.StringResources.NoLocationPermissionAlertText, XF_BrileRix.Resources.StringResources.DialogButtonOKText);
                    break;
                case Rutine.PermissionCheckResult.BlePermissionIsMissing:
                    await DisplayAlert(XF_BrileRix.Resources.StringResources.NoPermissionAlertTitleText, XF_BrileRix.Resources.StringResources.NoBlePermissionAlertText, XF_BrileRix.Resources.StringResources.DialogButtonOKText);
                    break;

                case Rutine.PermissionCheckResult.WifiOff:
                    // Every open popup is closed first so the no-Wifi popup is the only one on
                    // screen.
                    Rutine.CloseAllPopups();

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (_noWifiDialog == null)
                        {
                            DataController.ReaderConnection.ConnectedDoorDevice = null;
                            _noWifiDialog = new NoWifiPopup();
                            _noWifiDialog.Disappearing += NoWifiDialog_Disappearing;

                            PopupNavigation.Instance.PushAsync(_noWifiDialog);
                        }

                    });
                    break;
            }
        }

        private void NoWifiDialog_Disappearing(object sender, EventArgs e)
        {
            _noWifiDialog = null;
        }

        /// <summary>
        /// Returns true when the feature service reports Wifi; otherwise it closes all popups,
        /// clears the connected device, shows a no-Wifi popup and returns false. The popup made
        /// here is not kept in _noWifiDialog.
        /// </summary>
        private bool CheckWifiAvailable()
        {
            if (!DependencyService.Get<IFeatureService>().IsWifiAvailable())
            {
                Rutine.CloseAllPopups();

                Device.BeginInvokeOnMainThread(() =>
                {
                    DataController.ReaderConnection.ConnectedDoorDevice = null;
                    NoWifiPopup dialog = new NoWifiPopup();

                    PopupNavigation.Instance.PushAsync(dialog);
                });
                return false;
            } else
            {
                return true;
            }
        }

        private void _deviceSearchPopup_Disappearing(object sender, EventArgs e)
        {
            _deviceSearchPopup = null;
        }

        private void btnLogViewer_Clicked(object sender, EventArgs e)
        {
            // Opens the event log viewer for the named file, pushed without animation.
            Navigation.PushAsync(new EventlogList("BrilerixReaderInfo.txt"), false);
        }

        private void onHelp(Object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                DataController.ReaderConnection.ConnectedDoorDevice = null;
                HelpPopup dialog = new HelpPopup(2);

                PopupNavigation.Instance.PushAsync(dialog);
            });
        }

        private void DeviceAddFirstHelpPopup_Disappearing(object sender, EventArgs e)
        {
            _deviceAddFirstHelpPopup = null;
        }

        private async void _newBleDeviceDialog_Disappearing(object sender, EventArgs e)
        {
            // Only an OK result continues into the add flow; a popup closed any other way simply
            // enables the add button again.
            if(_newBleDeviceDialog != null && _newBleDeviceDialog.Result == NewBtDevicePopup.ResultType.OK)
            {
                switch (Rutine.PermissionsCheck(true, false))
                {
                    case Rutine.PermissionCheckResult.Ok:
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (_deviceSearchPopup == null)
                            {
                                DataController.ReaderConnection.ConnectedDoorDevice = null;
                                // The search starts from the first newly found device;
                                // FirstOrDefault gives null when that list is already empty.
                                _deviceSearchPopup = new DeviceSearchPopup(this, DataController.ReaderConnection.BrilerixDoorDevices.FoundNewDoorDeviceList.FirstOrDefault());
                                _deviceSearchPopup.Disappearing += _deviceSearchPopup_Disappearing;
                                
                                PopupNavigation.Instance.PushAsync(_deviceSearchPopup);
                                // Enabled only when a search popup is actually opened here; with
                                // one already open the button stays as it is.
                                btnAddNewDevice.IsEnabled = true;
                            }
                        });
                        break;
                    case Rutine.PermissionCheckResult.LocationPermissionIsMissing:
                        btnAddNewDevice.IsEnabled = true;
                        await DisplayAlert(XF_BrileRix.Resources.StringResources.NoPermissionAlertTitleText, XF_BrileRix.Resources.StringResources.NoLocationPermissionAlertText, XF_BrileRix.Resources.StringResources.DialogButtonOKText);
                        break;
                    case Rutine.PermissionCheckResult.BlePermissionIsMissing:
                        btnAddNewDevice.IsEnabled = true;
                        await DisplayAlert(XF_BrileRix.Resources.StringResources.NoPermissionAlertTitleText, XF_BrileRix.Resources.StringResources.NoBlePermissionAlertText, XF_BrileRix.Resources.StringResources.DialogButtonOKText);
                        break;
                }
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    btnAddNewDevice.IsEnabled = true;
                });
            }

            // Cleared after any alert has been awaited; the queued main-thread action in the OK
            // case does not read this field.
            _newBleDeviceDialog = null;
        }

        private void _newBTControlUnitDialog_Disappearing(object sender, EventArgs e)
        {
            // On OK the stored Wifi entry is replaced by the found Bluetooth device, which is also
            // taken out of both found lists so it is not offered again.
            if (_newBTControlUnitDialog.Result == NewControlUnitPopup.ResultType.OK)
            {
                //Remove Wifi door device
                DataController.ReaderConnection.BrilerixDoorDevices.BrilerixDoorDeviceList.Remove(_newBTControlUnitDialog.WifiDevice);
                //And add new BT device 
                DataController.ReaderConnection.BrilerixDoorDevices.AddNewDevice(_newBTControlUnitDialog.BTDevice);
                DataController.ReaderConnection.BrilerixDoorDevices.FoundDoorDeviceList.Remove(_newBTControlUnitDialog.BTDevice);
                DataController.ReaderConnection.BrilerixDoorDevices.FoundNewDoorDeviceList.Remove(_newBTControlUnitDialog.BTDevice);


                // This queued action reads _newBTControlUnitDialog when it runs and clears the
                // field only at its end.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_newBTControlUnitDialog.WifiDevice != null && _newBTControlUnitDialog.BTDevice != null)
                    {
                        //Update password if we have one from MQTT server (in case it has been changed)
                        _newBTControlUnitDialog.BTDevice.Password = _newBTControlUnitDialog.WifiDevice.Password;
                        // The password is copied before saving, so the stored list already holds
                        // the Bluetooth device with the Wifi device's password.
                        DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();
                        DisplayAlert(XF_BrileRix.Resources.StringResources.DialogWarningTitle, String.Format(XF_BrileRix.Resources.StringResources.NewBTControlUnitChangedSuccess, _newBTControlUnitDialog.BTDevice.Name), XF_BrileRix.Resources.StringResources.DialogButtonOKText);
                        // Clearing the flag lets a later scan offer another control unit swap.
                        _newBTControlUnitDialogClosed = false;

                    }
                    _newBTControlUnitDialog = null;
                });
            }

            else
            {
                _newBTControlUnitDialog = null;
            }
        }

        private async Task ShareDeviceDebugInfo()
        {
            // The file sits in the app cache and is overwritten on every share, so it always holds
            // only the latest snapshot.
            string fileName = "BrilerixReaderDebugInfo.txt";
            string file = Path.Combine(FileSystem.CacheDirectory, fileName);

            // Log events come first, one per line, in the order LogEventListOrdered gives them.
            string events = string.Join(Environment.NewLine, DataController.DeviceLogEvents.LogEventListOrdered);
            string jsonLastDevicesSaved = string.Empty;

            // The saved device list from Preferences is added under a "JSON CONTENT" header when
            // that key exists.
            if (Preferences.ContainsKey("BrilerixDeviceList"))
            {
                jsonLastDevicesSaved += Environment.NewLine + "JSON CONTENT: " + Environment.NewLine;
                jsonLastDevicesSaved += Preferences.Get("BrilerixDeviceList", null).ToString();
            }

            // The copy in Application.Properties is added under an "XML CONTENT" header, but only
            // when it is not blank.
            if (Application.Current.Properties.ContainsKey("BrilerixDeviceList"))
            {
                string lastDevices = Application.Current.Properties["BrilerixDeviceList"].ToString();

                if (!string.IsNullOrWhiteSpace(lastDevices))
                {
                    jsonLastDevicesSaved += Environment.NewLine + "XML CONTENT: " + Environment.NewLine;
                    jsonLastDevicesSaved += lastDevices;
                }
            }

            // With neither stored list present the file holds just the log events.
            File.WriteAllText(file, events + jsonLastDevicesSaved);

            // Opens the platform share sheet for the file; the method finishes when that request
            // completes.
            await Share.RequestAsync(new ShareFileRequest
            {
                Title = "Share Brilerix Reader support info",
                File = new ShareFile(file)
            });
        }
    }
}
