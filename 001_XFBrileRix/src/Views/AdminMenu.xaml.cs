/*
 * Admin page for the connected reader. It binds to the connected door device, then checks the
 * admin session and firmware on a background task, and can force a firmware upgrade popup. It also
 * handles rename and device-reset events and rotates a description label on a timer. Each popup is
 * kept in a field that stays non-null while it is shown, so at most one of each kind is open, and
 * its Disappearing handler clears it. Dispose tears down the link, resets DataController and
 * unsubscribes, and the back button, a cancelled load or a disconnect request from Settings all
 * lead to it.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using XF_BrileRix.Common;
using XF_BrileRix.Messages;
using XF_BrileRix.Resources;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XF_BrileRix.Views.ModalDialog;

namespace XF_BrileRix.Views
{ 
    public partial class AdminMenu : AdminContentPage
    {
        /// <summary>
        /// Index of the text shown in lblDeviceDesc. The timer keeps it at 1 or 2.
        /// </summary>
        private int _descStateNo = 1;
        /// <summary>
        /// Set in OnDisappearing so the next 5-second tick returns false, which ends the
        /// Device.StartTimer loop. OnAppearing clears it before it starts a new timer.
        /// </summary>
        private bool _stopTimer;
        /// <summary>
        /// Non-null from the moment a firmware popup is created until its Disappearing fires. Every
        /// opener checks it, and _loadingDialog_Disappearing polls it to hold back the MQTT setup
        /// popup.
        /// </summary>
        private FirmwareUpgradePopup _fwUpdateDialog;
        public bool HasBackButton { get; set; }
        /// <summary>
        /// Set by the popup's UpdateStarted. It is cleared by UpdateFinished, by a successful
        /// version match in the constructor task, or by the error ids in AdminMenu_DeviceReset.
        /// </summary>
        private bool _inFirmwareUpdate;
        /// <summary>
        /// Stays non-null while the rename/action popup is open. AdminMenu_SystemInfoChanged reads
        /// NewDeviceName from it.
        /// </summary>
        private DeviceActionAdminPopup _actionDialog;
        private LoadingPopup _loadingDialog;
        private FPTestPopup _fpTestDialog;
        private MqttSetupPopup _mqttSetupPopup;

        /// <summary>
        /// Makes Dispose do its teardown only once, because the back button, Settings and a
        /// cancelled load can each call it.
        /// </summary>
        private bool _disposed;

        public AdminMenu()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();

            // Views bind to the connected device itself, so a device rename shows up through
            // bindings.
            BindingContext = DataController.ReaderConnection.ConnectedDoorDevice;
            DeviceReset += AdminMenu_DeviceReset;
            SystemInfoChanged += AdminMenu_SystemInfoChanged;
            bUpload.IsVisible = false;
            debugTools.IsVisible = false;

            // The wait runs off the UI thread, so the constructor returns at once. It polls every
            // 250 ms until initial data loading ends, and stops early if the device disconnects in
            // the meantime.
            Task.Run(async () =>
            {
                while (DataController.IsInitDataLoading && DataController.ReaderConnection.ConnectedDoorDevice != null)
                {
                    await Task.Delay(250);
                }
                if (DataController.ReaderConnection.ConnectedDoorDevice == null)
                {
                    return;
                }
                // Leaves the page once loading ends if the reader did not grant an admin session.
                // Popups are closed before the pop so none stays over the previous page.
                if (DataController.SystemSettings.AdminSessionIsNotActive)
                {
                    // the reader denied administration: the reader list waits for it (WaitAdminModePopup) on this link
                    Rutine.CloseAllPopups();
                    Device.BeginInvokeOnMainThread(() => { Navigation.PopAsync(); });
                    return;
                }
                // The automatic check runs only on a renamed device (not the factory SSID), with
                // no update in progress, not already checked this session and not over MQTT.
                if (!DataController.ReaderConnection.ConnectedDoorDevice.IsFactorySSID() && !_inFirmwareUpdate && !DataController.SystemSettings.FirmwareVersionChecked && !DataController.ReaderConnection.CommunicationTypeMqtt)
                {
                    CheckFirmwareVersion();
                }
                // Once an update is running, success is detected here when both modules compare
                // equal (0) to the latest files. On a BT_SOLO IO model the main-module test fails,
                // so success is not reported from here. Ping is re-enabled whenever an update is
                // in progress on a renamed device.
                if (_inFirmwareUpdate && !DataController.ReaderConnection.ConnectedDoorDevice.IsFactorySSID())
                {
                    if (DataController.SystemSettings.Device_Model_IO != Evbevio.MODELS_IO.MODEL_IO_BT_SOLO &&
                        Rutine.CompareFirmwareVersion(DataController.SystemSettings.Device_MainModulFirmWareVersion,
                            Rutine.GetLatestFirmwareVersion(DataController.SystemSettings.Device_Model, DataController.SystemSettings.Device_FP_SW, DataController.SystemSettings.Device_Model_IO)) == 0)
                    {
                        if (Rutine.CompareFirmwareVersion(DataController.SystemSettings.Device_IOModulFirmWareVersion,
                            Rutine.GetLatestFirmwareVersion(null, DataController.SystemSettings.Device_FP_SW, DataController.SystemSettings.Device_Model_IO)) == 0)
                        {
                            _inFirmwareUpdate = false;
                            _fwUpdateDialog?.OnSuccess();
                        }
                    }
                    DataController.ReaderConnection.PingEnabled = true;
                }
            });
            // The manual upgrade button starts hidden. CheckFirmwareVersion shows it only for the
            // firmware ranges it tests.
            btnNewFirmwareUpgrade.IsVisible = false;
        }

        /// <summary>
        /// Sender must be a C_SetSystemInfo_Request. Its data_mask is hex text, so "1F" parses to
        /// 31, which equals 0x1F and triggers the rename completion. Any other mask does nothing.
        /// </summary>
        private void AdminMenu_SystemInfoChanged(object sender, EventArgs e)
        {
            if (Convert.ToInt32(((C_MsgsManager.C_SetSystemInfo_Request)sender).data_mask, 16) == 0x1F)
            {
                //meneta vardu
                if (_actionDialog != null)
                {
                    DataController.ReaderConnection.ConnectedDoorDevice.Name = _actionDialog.NewDeviceName;
                }
                // Saves the device list before the link is dropped, so a name taken from the
                // action popup is kept locally.
                DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();
                Rutine.CloseAllPopups();
                Device.BeginInvokeOnMainThread(() =>
                {
                    // A BLE reader is marked busy for 5 s and a disconnect message is broadcast.
                    // Other links are marked busy for 13 s and the page is popped. The inner
                    // BeginInvokeOnMainThread calls are queued, so SetBusy runs after the current
                    // main-thread block ends.
                    if (DataController.ReaderConnection.ConnectedDoorDevice != null &&
                        DataController.ReaderConnection.ConnectedDoorDevice.CommunicationType ==
                        ReaderCommunicationType.BLE)
                    {

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DataController.ReaderConnection.ConnectedDoorDevice.SetBusy(5000);
                        });
                        MessagingCenter.Send(DataController.ReaderConnection.ConnectedDoorDevice,
                            Evbevio.MessageCenterMsgs.DisconnectBleDevice.ToString());
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DataController.ReaderConnection.ConnectedDoorDevice?.SetBusy(13000);
                        });
                        Navigation.PopAsync();

                    }

                    DisplayAlert(StringResources.DialogWarningTitle,
                        string.Format(StringResources.DeviceRenamedSuccess,
                            DataController.ReaderConnection.ConnectedDoorDevice?.Name), StringResources.DialogButtonOKText);
                });
            }
        }

        /// <summary>
        /// Handles the reader's answer to a firmware reset. Ids 1 and 6 show success toasts. Ids 0
        /// and 2–10 clear _inFirmwareUpdate, show the id in an error alert and close popups. Any
        /// other id only triggers the reload below.
        /// </summary>
        private void AdminMenu_DeviceReset(object sender, ResponseEventArgs e)
        {
            switch (e.Id)
            {
                case 1:
                case 6: //success
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Rutine.LongToast(StringResources.ToastFWUpgradeSuccess);
                        Rutine.ShortToast(StringResources.ToastFWUpgradeCheck);
                    });
                    break;
                case 0: //ok, device restarts
                case 2: //different file name
                case 3: // different firmware type
                case 4: // no file 
                case 5: // no header
                case 7: // failed to receive annough data from previous messages
                case 8: // the firmware is encrypted
                case 9: // firmware version check failed
                case 10: // unable to write flash memory
                    _inFirmwareUpdate = false;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlert(StringResources.ErrorTextLabel, string.Format(StringResources.ToastFWUpgradeError, e.Id), StringResources.DialogCloseButtonText);
                    });
                    Rutine.CloseAllPopups();
                    break;

            }

            // For every id, waits 2 s on the main thread, then reloads device info and turns ping
            // back on.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(2000);
                DataController.LoadDeviceInfo();
                DataController.ReaderConnection.PingEnabled = true;
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Keeps the screen awake while admin pages are open. Dispose turns this off.
            DeviceDisplay.KeepScreenOn = true;

            // If the device is already gone, leaves at once. The checks below still run, and the
            // ones that use the device guard against null.
            if (DataController.ReaderConnection.ConnectedDoorDevice == null)
            {
                Rutine.LongToast(StringResources.FingerprintReaderDisconnected);
                Rutine.CloseAllPopups();
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PopAsync();
                });
            }

            // A reader still on its factory SSID must be named first. The rename dialog opens
            // after a 250 ms delay so the page can finish appearing.
            if (DataController.ReaderConnection.ConnectedDoorDevice != null && DataController.ReaderConnection.ConnectedDoorDevice.IsFactorySSID())
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(250);
                    Rutine.LongToast(StringResources.DeviceNameRequired);
                    OpenDeviceActionDialog();
                });
            }

            // Subscriptions are added on each appearance and removed in OnDisappearing and
            // Dispose.
            MessagingCenter.Subscribe<EvbevioProtokolMsgResponse>(this, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString(),
                evbevioMsgReponse =>
                {
                    if (evbevioMsgReponse.parsedResponse == null) return; //the parsed response has not been received yet (fragmented message)

                    // After a SET_SYSTEM_INFO response for a renamed device that has a password,
                    // the device is added to the saved list. Only if AddNewDevice returns true is
                    // the list saved and the device marked busy for 13 s.
                    if (evbevioMsgReponse.msgType == Evbevio.MSG_TYPE.SET_SYSTEM_INFO && !DataController.ReaderConnection.ConnectedDoorDevice.IsFactorySSID() && !string.IsNullOrWhiteSpace(DataController.ReaderConnection.ConnectedDoorDevice.Password))
                    {
                        //device from factory is registered to list after succesfull renaming
                        if (DataController.ReaderConnection.BrilerixDoorDevices.AddNewDevice(DataController.ReaderConnection.ConnectedDoorDevice))
                        {
                            DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                DataController.ReaderConnection.ConnectedDoorDevice.SetBusy(13000);
                            });
                        }
                    }

                });

            // The StopScanBTDevices message is shown to the admin as the add-admin IMEI error.
            MessagingCenter.Subscribe<InitDataLoad>(this, Evbevio.MessageCenterMsgs.StopScanBTDevices.ToString(),
                evbevioMsgReponse =>
                {
                    DisplayAlert(StringResources.DialogWarningTitle,
                        StringResources.AddAdminImeiErrorText,
                        StringResources.DialogButtonOKText);
                });

            _stopTimer = false;

            // Every 5 s the label switches between the reader label (1) and its help text (2).
            // _descStateNo starts at 1, so the first tick shows help text, and 2 wraps back to 1
            // after that.
            Device.StartTimer(TimeSpan.FromSeconds(5), () =>
            {
                if (_stopTimer)
                {
                    return false;
                }

                _descStateNo++;
                if (_descStateNo > 2)
                {
                    _descStateNo = 1;
                }

                switch (_descStateNo)
                {
                    case 1:
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lblDeviceDesc.Text = StringResources.FingerprintReaderLabel;
                        });
                        break;
                    case 2:
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lblDeviceDesc.Text = StringResources.FingerprintReaderOptionHelpText;
                        });
                        break;
                }

                return true;
            });


            // The loading popup is shown only while initial data is loading and none is already
            // open. Its Disappearing handler continues the flow.
            if (_loadingDialog == null && DataController.IsInitDataLoading)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    _loadingDialog = new LoadingPopup();
                    _loadingDialog.Disappearing += _loadingDialog_Disappearing;
                    PopupNavigation.Instance.PushAsync(_loadingDialog);
                });
            }

            // Redraws an open fingerprint-test popup after the page appears again, for example on
            // return from another page.
            if (_fpTestDialog != null)
            {
                _fpTestDialog.Redraw();
            }
        }

        /// <summary>
        /// When the user cancels loading, tears down the connection and leaves the page. In either
        /// case the field is cleared, so a later OnAppearing can open a new loading popup.
        /// </summary>
        private async void _loadingDialog_Disappearing(object sender, EventArgs e)
        {
            if (_loadingDialog.Canceled)
            {
                Dispose();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    Navigation.PopAsync();
                });

                Rutine.CloseAllPopups();
            } 
            _loadingDialog = null;
            // When a gateway exists but the link is not MQTT and the device has no MQTT info, MQTT
            // setup is offered. It waits in 100 ms steps until any firmware popup closes, so the
            // two popups never stack, then checks the device again before pushing.
            if (DataController.ReaderConnection.GatewayExistNotMqttConnection && !DataController.ReaderConnection.ConnectedDoorDevice.MqttInfoAvailable)
            {
                await Task.Delay(100);
                while (_fwUpdateDialog != null)
                {
                    await Task.Delay(100);
                }

                if (DataController.ReaderConnection.ConnectedDoorDevice != null &&
                    !DataController.ReaderConnection.ConnectedDoorDevice.MqttInfoAvailable)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        _mqttSetupPopup = new MqttSetupPopup(DataController.ReaderConnection.ConnectedDoorDevice);
                        _mqttSetupPopup.Disappearing += MqttSetupPopupOnDisappearing;
                        await PopupNavigation.Instance.PushAsync(_mqttSetupPopup);
                    });
                }
            }
        }

        /// <summary>
        /// Chains into gateway Wi-Fi setup when the MQTT popup asks for it, then clears the field
        /// so a new MQTT popup can be created.
        /// </summary>
        private void MqttSetupPopupOnDisappearing(object sender, EventArgs e)
        {
            if (_mqttSetupPopup.WifiConfiguration)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var gatewayWifiSetupPopup = new GatewayWifiSetupPopup(DataController.ReaderConnection.ConnectedDoorDevice);
                    await PopupNavigation.Instance.PushAsync(gatewayWifiSetupPopup);
                });
            }
            _mqttSetupPopup = null;
        }
        /// <summary>
        /// Runs on a background task. It finds whether the gateway firmware compares positive
        /// against the latest gateway file, then applies the gating ranges below before any popup
        /// is opened.
        /// </summary>
        private void CheckFirmwareVersion()
        {
            // check firmware ..
            Task.Run(async () =>
            {
                var gatewayFwAvaialbe = false;
                if (DataController.SystemSettings.GatewayAvailable)
                {
                    var latestFirmwareFileGW = Rutine.GetLatestFirmwareVersion(null, null, null, true);
                    gatewayFwAvaialbe = Rutine.CompareFirmwareVersion(DataController.ReaderConnection.ConnectedDoorDevice.Gateway_FirmwareVersion, latestFirmwareFileGW) > 0;
                }

                // This branch needs the gateway to be unavailable, so gatewayFwAvaialbe is always
                // false inside it. Both paths return early without setting FirmwareVersionChecked,
                // and the check can repeat the next time the page is built. At most, the manual
                // upgrade button becomes visible.
                if (!DataController.SystemSettings.GatewayAvailable && DataController.SystemSettings.Device_Model_IO != Evbevio.MODELS_IO.MODEL_IO_BT_SOLO && Rutine.CompareFirmwareVersion(DataController.SystemSettings.Device_MainModulFirmWareVersion, "1.6.178") <= 0 &&
                    Rutine.CompareFirmwareVersion(DataController.SystemSettings.Device_IOModulFirmWareVersion, Rutine.GetLatestFirmwareVersion(null, "17", DataController.SystemSettings.Device_Model_IO)) <= 0)
                {
                    if (Rutine.CompareFirmwareVersion(DataController.SystemSettings.Device_MainModulFirmWareVersion, "1.6.182") <= 0 ||
                         Rutine.CompareFirmwareVersion(DataController.SystemSettings.Device_IOModulFirmWareVersion, "1.0.58") <= 0)
                    {
                        if (Rutine.CompareFirmwareVersion(DataController.SystemSettings.Device_MainModulFirmWareVersion, Rutine.GetLatestFirmwareVersion(DataController.SystemSettings.Device_Model, "17", DataController.SystemSettings.Device_Model_IO)) > 0 || 
                            Rutine.CompareFirmwareVersion(DataController.SystemSettings.Device_IOModulFirmWareVersion, Rutine.GetLatestFirmwareVersion(null, "17", DataController.SystemSettings.Device_Model_IO)) > 0)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                btnNewFirmwareUpgrade.IsVisible = true;
                            });
                        }

                        if (!gatewayFwAvaialbe) return;
                    }
                    else
                    {
                        return;
                    }
                }

                // Marked as checked before waiting, so a page built during the wait does not start
                // a second check.
                DataController.SystemSettings.FirmwareVersionChecked = true;

                // Waits in 500 ms steps for data sync to finish before it pushes any upgrade
                // popup.
                while (DataController.SystemSettings.DataSync)
                {
                    await Task.Delay(500);
                }
                // The popup is forced when either module compares positive against its latest
                // file. A BT_SOLO IO model skips the main-module test, so only its IO module is
                // checked.
                if (!((DataController.SystemSettings.Device_Model_IO == Evbevio.MODELS_IO.MODEL_IO_BT_SOLO ||
                    Rutine.CompareFirmwareVersion(DataController.SystemSettings.Device_MainModulFirmWareVersion,
                        Rutine.GetLatestFirmwareVersion(DataController.SystemSettings.Device_Model, "17", DataController.SystemSettings.Device_Model_IO)) <= 0) && Rutine.CompareFirmwareVersion(DataController.SystemSettings.Device_IOModulFirmWareVersion,
                    Rutine.GetLatestFirmwareVersion(null, "17", DataController.SystemSettings.Device_Model_IO)) <= 0))
                {
                    // forced upgrade
                    if (_fwUpdateDialog == null)
                    {
                        // The null test is repeated on the main thread because another opener can
                        // create the popup between the background check and this queued callback.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (_fwUpdateDialog == null)
                            {
                                _fwUpdateDialog = new FirmwareUpgradePopup(false, 17, false);
                                _fwUpdateDialog.UpdateStarted += _fwUpdateDialog_UpdateStarted;
                                _fwUpdateDialog.UpdateFinished += _fwUpdateDialog_UpdateFinished;
                                _fwUpdateDialog.Disappearing += _fwUpdateDialog_Disappearing;
                                PopupNavigation.Instance.PushAsync(_fwUpdateDialog);
                            }
                        });
                    }
                }
                else
                {
                    // When the module firmware passes, a gateway-only upgrade popup is offered,
                    // created with its third argument set to true.
                    if (gatewayFwAvaialbe && _fwUpdateDialog == null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (_fwUpdateDialog == null)
                            {
                                _fwUpdateDialog = new FirmwareUpgradePopup(false, 17, true);
                                _fwUpdateDialog.UpdateStarted += _fwUpdateDialog_UpdateStarted;
                                _fwUpdateDialog.UpdateFinished += _fwUpdateDialog_UpdateFinished;
                                _fwUpdateDialog.Disappearing += _fwUpdateDialog_Disappearing;
                                PopupNavigation.Instance.PushAsync(_fwUpdateDialog);
                            }
                        });
                    }
                }
            });
        }

        /// <summary>
        /// Ends the description timer and drops the subscriptions added in OnAppearing. Popups and
        /// the connection stay as they are.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<EvbevioProtokolMsgResponse>(this, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString());
            MessagingCenter.Unsubscribe<DataChanged>(this, Evbevio.MessageCenterMsgs.DeviceInfoChanged.ToString());
            MessagingCenter.Unsubscribe<InitDataLoad>(this, Evbevio.MessageCenterMsgs.StopScanBTDevices.ToString());
            MessagingCenter.Unsubscribe<InitDataLoad>(this, Evbevio.MessageCenterMsgs.InitDataLoad.ToString());
            _stopTimer = true;
        }

        private Settings _settingsPage;
        private void GoToSettings(object sender, EventArgs e)
        {
            _settingsPage = new Settings();
            _settingsPage.Disappearing += SettingsPage_Disappearing;
            Navigation.PushAsync(_settingsPage, false);
        }

        /// <summary>
        /// When Settings asks for a disconnect, waits 1 s on a background thread, then disposes,
        /// pops this page and closes popups on the main thread.
        /// </summary>
        private void SettingsPage_Disappearing(object sender, EventArgs e)
        {
            if (_settingsPage.DisconnectNeeded)
            {
                Task.Run(() =>
                {
                    System.Threading.Thread.Sleep(1000);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Dispose();
                        Navigation.PopAsync();
                        Rutine.CloseAllPopups();
                    });

                });
            }
        }

        private void GoToEventlog(object sender, EventArgs e)
        {
            Navigation.PushAsync(new EventlogList(""), false);
        }

        private void GoToUsers(object sender, EventArgs e)
        {
            var userList = new UsersList();
            Navigation.PushAsync(userList, false);
        }

        /// <summary>
        /// The button is disabled during the push so a second tap in the same moment does not push
        /// two pages.
        /// </summary>
        private void GoToTimers(object sender, EventArgs e)
        {
            btnTimers.IsEnabled = false;
            Navigation.PushAsync(new TimersList(), false);
            btnTimers.IsEnabled = true;
        }

        /// <summary>
        /// Removes every character that is not an ASCII letter, digit, hyphen or whitespace. For
        /// example, "Door#1!" becomes "Door1".
        /// </summary>
        private void DeviceName_TextChanged(object sender, TextChangedEventArgs e)
        {
            Regex rgx = new Regex("[^a-zA-Z0-9\\-\\s]");
            DataController.ReaderConnection.ConnectedDoorDevice.Name = rgx.Replace(e.NewTextValue, "");
        }

        /// <summary>
        /// Cancels the toolbar's Done when the name is null, empty or whitespace, so the name
        /// cannot be left blank.
        /// </summary>
        private void toolBar_DoneTapped(object sender, CancelEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(DataController.ReaderConnection?.ConnectedDoorDevice?.Name))
            {
                toolBar.IsDone = true;
            }
            else
            {
                DisplayAlert(StringResources.DialogWarningTitle, StringResources.DeviceNameRequired, StringResources.DialogButtonOKText);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Sends the system settings to the reader only after the user confirms the SSID change.
        /// </summary>
        private async void DeviceName_Unfocused(object sender, FocusEventArgs e)
        {
            if (await DisplayAlert(StringResources.DialogWarningTitle, StringResources.DialogChangeSSIDText, StringResources.DialogConfirmButtonText, StringResources.DialogCancelButtonText))
            {
                DataController.sendMessages_SaveSystemSettings(8);
            }
        }

        private void DeviceNameHeader_Tapped(object sender, EventArgs e)
        {
            OpenDeviceActionDialog();
        }

        /// <summary>
        /// Opens the action popup only if none is open and a device is connected. The field is
        /// cleared on Disappearing so the popup can be opened again.
        /// </summary>
        private void OpenDeviceActionDialog()
        {
            if (_actionDialog == null && DataController.ReaderConnection.ConnectedDoorDevice != null)
            {
                _actionDialog = new DeviceActionAdminPopup(DataController.ReaderConnection.ConnectedDoorDevice);
                PopupNavigation.Instance.PushAsync(_actionDialog);

                _actionDialog.Disappearing += _actionDialog_Disappearing;
            }
        }

        private void _actionDialog_Disappearing(object sender, EventArgs e)
        {
            _actionDialog = null;
        }

        /// <summary>
        /// Handles the upload button, which the constructor hides. It opens the popup with its
        /// first argument set to true.
        /// </summary>
        private void Upload_Clicked(object sender, System.EventArgs e)
        {
            if (_fwUpdateDialog == null)
            {
                _fwUpdateDialog = new FirmwareUpgradePopup(true, 17, true);
                _fwUpdateDialog.UpdateStarted += _fwUpdateDialog_UpdateStarted;
                _fwUpdateDialog.UpdateFinished += _fwUpdateDialog_UpdateFinished;
                _fwUpdateDialog.Disappearing += _fwUpdateDialog_Disappearing;
                PopupNavigation.Instance.PushAsync(_fwUpdateDialog);
            }
        }

        private void _fwUpdateDialog_Disappearing(object sender, EventArgs e)
        {
            _fwUpdateDialog = null;
        }
        
        /// <summary>
        /// This flag lets the constructor task detect a finished update and lets
        /// AdminMenu_DeviceReset clear it on error.
        /// </summary>
        private void _fwUpdateDialog_UpdateStarted(object sender, EventArgs e)
        {
            _inFirmwareUpdate = true;
        }

        /// <summary>
        /// After an update, leaves the page, closes popups, resets all data and re-enables ping so
        /// the reader can be found again.
        /// </summary>
        private void _fwUpdateDialog_UpdateFinished(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() => { Navigation.PopAsync(); });
            Rutine.CloseAllPopups();
            DataController.ResetData(true);
            _inFirmwareUpdate = false;
            DataController.ReaderConnection.PingEnabled = true;
        }

        /// <summary>
        /// Handles a debug button, which the constructor hides. It sends a file-download init for
        /// main and IO firmware on the IO bus and shows a toast.
        /// </summary>
        private void Init_Clicked(object sender, EventArgs e)
        {
            DataController.sendMessages_FileDownloadInit(Evbevio.UPLOAD_TYPE.MAIN_AND_IO_MODULE_FW, 0, Evbevio.MSG_BUS.IO);
            Rutine.ShortToast("INIT (0x10) sent");
        }

        /// <summary>
        /// Opens the same forced-upgrade popup as the automatic check, with the same double null
        /// test for a race with other openers.
        /// </summary>
        void BtnFirmwareUpgrade_OnClicked(System.Object sender, System.EventArgs e)
        {
            if (_fwUpdateDialog == null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_fwUpdateDialog == null)
                    {
                        _fwUpdateDialog = new FirmwareUpgradePopup(false, 17, false);
                        _fwUpdateDialog.UpdateStarted += _fwUpdateDialog_UpdateStarted;
                        _fwUpdateDialog.UpdateFinished += _fwUpdateDialog_UpdateFinished;
                        _fwUpdateDialog.Disappearing += _fwUpdateDialog_Disappearing;
                        PopupNavigation.Instance.PushAsync(_fwUpdateDialog);
                    }
                });
            }
        }

        /// <summary>
        /// The fingerprint test is refused over MQTT. Otherwise it follows the same one-popup
        /// guard.
        /// </summary>
        void BtnFPTest_OnTapped(System.Object sender, System.EventArgs e)
        {
            if (_fpTestDialog == null)
            {
                if (DataController.ReaderConnection.CommunicationTypeMqtt)
                {
                    DisplayAlert(StringResources.DialogWarningTitle, StringResources.FunctionNotAvailableOnMqtt, StringResources.DialogButtonOKText);
                    return;
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_fpTestDialog == null)
                    {
                        _fpTestDialog = new FPTestPopup();
                        _fpTestDialog.Disappearing += _fpTestDialog_Disappearing;
                        PopupNavigation.Instance.PushAsync(_fpTestDialog);
                    }
                });
            }
        }

        private void _fpTestDialog_Disappearing(object sender, EventArgs e)
        {
            _fpTestDialog = null;
        }

        /// <summary>
        /// Shown only when CheckFirmwareVersion makes the button visible. It opens the upgrade
        /// popup with the same guard as the other openers.
        /// </summary>
        private void btnNewFirmwareUpgrade_OnTapped(object sender, EventArgs e)
        {
            if (_fwUpdateDialog == null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_fwUpdateDialog == null)
                    {
                        _fwUpdateDialog = new FirmwareUpgradePopup(false, 17,false);
                        _fwUpdateDialog.UpdateStarted += _fwUpdateDialog_UpdateStarted;
                        _fwUpdateDialog.UpdateFinished += _fwUpdateDialog_UpdateFinished;
                        _fwUpdateDialog.Disappearing += _fwUpdateDialog_Disappearing;
                        PopupNavigation.Instance.PushAsync(_fwUpdateDialog);
                    }
                });
            }
        }

        /// <summary>
        /// Tears down the connection before base navigation removes the page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Dispose();

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Only the first call runs the teardown, but every call turns KeepScreenOn off. Over MQTT
        /// it sends a disconnect with the first BLE list entry (FirstOrDefault yields null if the
        /// list is empty) and later disconnects the adapter. On other links it stops the connection
        /// managers and broadcasts a new Bluetooth scan. Both paths end with ResetData(true).
        /// </summary>
        public override void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;

                if (DataController.ReaderConnection.ConnectedDoorDevice != null && DataController.ReaderConnection.CommunicationType == CurrentCommunicationType.MQTT)
                {
                    MessagingCenter.Send(DataController.ReaderConnection.BrilerixBleDoorDeviceList.FirstOrDefault(), Evbevio.MessageCenterMsgs.DisconnectMqttDevice.ToString());
                }

                // Drops the subscriptions here as well, because Dispose can run without
                // OnDisappearing firing first.
                MessagingCenter.Unsubscribe<EvbevioProtokolMsgResponse>(this, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString());
                MessagingCenter.Unsubscribe<DataChanged>(this, Evbevio.MessageCenterMsgs.DeviceInfoChanged.ToString());
                MessagingCenter.Unsubscribe<InitDataLoad>(this, Evbevio.MessageCenterMsgs.StopScanBTDevices.ToString());

                base.Dispose();

                if (DataController.ReaderConnection.CommunicationType != CurrentCommunicationType.MQTT)
                {
                    if (DataController.ReaderConnection.ConnectedDoorDevice != null && DataController.ReaderConnection.ConnectedDoorDevice.CommunicationType == ReaderCommunicationType.BLE)
                    {
                        ((App)Application.Current).StopConnectionManagers(true);
                    }
                    else
                    {
                        ((App)Application.Current).StopConnectionManagers(true);
                    }

                    MessagingCenter.Send(new BTEvent(), Evbevio.MessageCenterMsgs.ScanBTDevices.ToString());
                }
                else
                {
                    Rutine.DisconnectCommunicationAdapter();
                }
                
                DataController.ResetData(true);
            }
            DeviceDisplay.KeepScreenOn = false;
        }
    }
    
}
