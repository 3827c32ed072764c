/*
 * Popup page for one stored door device. From it the user can connect over Wifi, Bluetooth LE,
 * MQTT or a BLE-to-MQTT bridge, show or remove the stored password, or set up remote access.
 * Button handlers collect and check a password, switch the popup to a connecting layout and send
 * MessagingCenter requests to other components. The results come back as Wifi-state, BTEvent and
 * MqttEvent messages, which are subscribed in OnAppearing according to the device's communication
 * type. These handlers either open the admin menu through GoToAdminPortal and
 * NavigateToAdminMenuUI or show a not-found state. Shared flags (_connecting, _pairing,
 * _bridgeMode, _setMqttAccess) and global DataController state steer every step.
 */
using Evbevio;
using System;
using System.Drawing;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.StyleSheets;
using Xamarin.Forms.Xaml;
using XF_BrileRix.Services;
using Color = Xamarin.Forms.Color;
using Point = Xamarin.Forms.Point;

namespace XF_BrileRix.Views
{
    public partial class DeviceActionPopup : Rg.Plugins.Popup.Pages.PopupPage, IDisposable
    {
        /// <summary>
        /// Set to true once a connection attempt is under way or finished. It gates
        /// NoDeviceWifiFound unless that method is forced, stops the Wifi handlers from starting a
        /// second attempt, and decides with _pairing whether OnCloseButtonTapped stops the
        /// connection managers.
        /// </summary>
        private bool _connecting = false;
        private bool _redirecting = false;
        private bool _redirecting2 = false;
        private ContentPage _parent;
        private BrilerixDoorDevice _selectedDevice;
        /// <summary>
        /// Non-null once the no-Wifi popup has been pushed. This class never resets it, so that
        /// popup is pushed at most once per instance. While it is set, Wifi failure states do not
        /// close this popup.
        /// </summary>
        private NoWifiPopup _noWifiDialog;
        /// <summary>
        /// Holds the pairing-failure popup while it is shown. Its Disappearing handler sets it back
        /// to null, so a later failure can show the popup again.
        /// </summary>
        private PairingPopup _pairingFailedPopup;
        private AdminMenu _adminMenuPage;
        /// <summary>
        /// True from BTParingStarting until pairing succeeds or fails. While it is true,
        /// OnDisappearing keeps the message subscriptions and OnAppearing does not add them a
        /// second time.
        /// </summary>
        private bool _pairing = false;
        /// <summary>
        /// Set by the WifiConnected state message and polled by the Wifi-mode BTEvent handler
        /// before it navigates.
        /// </summary>
        private bool _wifiConnected = false;
        /// <summary>
        /// True after the bridge button is used. It makes BTConnected and MqttState.Connected keep
        /// this popup open with a status text instead of opening the admin menu.
        /// </summary>
        private bool _bridgeMode = false;
        /// <summary>
        /// True after the first tap on the remote-access button. It turns the second tap into the
        /// configuration step, makes BTConnected read gateway info, and makes Dispose clear the
        /// in-memory password.
        /// </summary>
        private bool _setMqttAccess = false;
        private LoadingPopup _loadingDialog;

        /// <summary>
        /// The device serves both as binding context and as _selectedDevice; the parent page is
        /// only stored.
        /// </summary>
        public DeviceActionPopup(BrilerixDoorDevice device, ContentPage parent)
        {
            InitializeComponent();

            _parent = parent;

            IsAnimationEnabled = true;
            BindingContext = device;
            _selectedDevice = device;

            btnCancel.IsVisible = false;

            progressBar.IsRunning = false;
            progressBar.IsVisible = false;

            // A BLE device shown while the shared connection already reports Wifi connected gets
            // the admin-button caption on both connect buttons.
            if (device.CommunicationType == ReaderCommunicationType.BLE && DataController.ReaderConnection.WifiConnectionState == WifiState.WifiConnected)
            {
                btnConnectLabel.Text = XF_BrileRix.Resources.StringResources.DeviceAdminButton;
                btnConnectMqttLabel.Text = XF_BrileRix.Resources.StringResources.DeviceAdminButton;
            }

            // Turns off pinging on the shared reader connection; nothing in this class turns it
            // back on.
            DataController.ReaderConnection.PingEnabled = false;

            txtPassword.IsVisible = false;
            lblPasswordHelp.IsVisible = false;
            // The show-password button appears only when a non-blank password is stored for the
            // device.
            btnShowPassword.IsVisible = !string.IsNullOrWhiteSpace(device.Password);

            btnConnectMqtt.IsVisible = false;
            btnConnectMqttBridge.IsVisible = false;
            btnMqttAccess.IsVisible = false;
            btnGeoFence.IsVisible = false;

            // Clears gateway-info mode so that a later data load runs in normal mode; only
            // RetrieveGatewayInfo sets it to true.
            DataController.ReadGatewayInfoMode = false;
        }

        /// <summary>
        /// Clears the global init-loading flag, then subscribes to connection messages. After a
        /// pairing step the subscriptions still exist, because OnDisappearing kept them, so
        /// subscribing is skipped and _pairing is reset.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            DataController.IsInitDataLoading = false;

            if (!_pairing)
            {
                this.SubscribeToConnectionChanges(_selectedDevice.CommunicationType);
            }
            _pairing = false;
        }

        /// <summary>
        /// During pairing the subscriptions stay in place, so the pairing result still reaches this
        /// page while it is hidden.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (!_pairing)
            {
                UnsubcribeAll();
            }
        }

        /// <summary>
        /// Switches the popup to the connecting layout on the main thread. It shows the spinner and
        /// Cancel, hides every action button and the password entry, and turns off closing by
        /// background tap. When mqtt is true, a "via MQTT" line is added to the status text.
        /// </summary>
        private void StartConnectingUI(BrilerixDoorDevice device, bool mqtt=false)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                this.progressBar.IsRunning = true;
                this.progressBar.IsVisible = true;

                this.btnCancel.IsVisible = true;
                this.lblDeviceName.IsVisible = false;

                this.lblStatus.Text = XF_BrileRix.Resources.StringResources.ConnectingToDeviceText + Environment.NewLine + device.Name;
                this.btnConnect.IsVisible = false;
                this.btnConnectMqtt.IsVisible = false;
                this.btnConnectMqttBridge.IsVisible = false;
                this.btnRemove.IsVisible = false;
                this.btnShowPassword.IsVisible = false;
                this.btnCancel.IsVisible = true;

                this.btnClose.IsVisible = false;

                this.btnMqttAccess.IsVisible = false;

                this.CloseWhenBackgroundIsClicked = false;
                // Detaches the close handler from background taps, so only Cancel can end the
                // attempt; removing a handler that is not attached does nothing.
                this.BackgroundClicked -= this.OnCloseButtonTapped;

                this.txtPassword.IsVisible = false;
                this.lblPasswordHelp.IsVisible = false;

                if (mqtt)
                {
                    this.lblStatus.Text += Environment.NewLine + " via MQTT";
                }

            });
        }

        /// <summary>
        /// Shows the device-not-found title in dark red and help text, leaving Cancel as the only
        /// action. It acts only while _connecting is true unless ignoreCondition is true. The BLE
        /// and MQTT failure handlers pass true, so they show it even before any attempt was
        /// recorded.
        /// </summary>
        public void NoDeviceWifiFound(bool ignoreCondition = false)
        {
            if (_connecting | ignoreCondition)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DataController.IsInitDataLoading = false;

                    this.progressBar.IsVisible = false;

                    this.btnCancel.IsVisible = true;
                    this.lblDeviceName.IsVisible = false;

                    this.lblDeviceName.TextColor = Color.DarkRed;
                    this.lblDeviceName.IsVisible = true;
                    this.lblDeviceName.Text = String.Format(XF_BrileRix.Resources.StringResources.ReaderDeviceNotFoundTitle, _selectedDevice.Name);
                    this.lblStatus.Text = XF_BrileRix.Resources.StringResources.ReaderDeviceNotFoundHelp;

                    this.btnConnect.IsVisible = false;
                    this.btnRemove.IsVisible = false;
                    this.btnShowPassword.IsVisible = false;
                    this.btnCancel.IsVisible = true;
                });
            }
        }

        private void OnSave(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Tears down in a fixed order. First it unsubscribes, so no message handler reacts to the
        /// teardown itself. It then disconnects MQTT if that is the current transport and stops the
        /// connection managers unless pairing is running without a connection. Finally it restarts
        /// the Bluetooth scan and closes all popups. Example: with _pairing true and _connecting
        /// false, the managers keep running.
        /// </summary>
        private void OnCloseButtonTapped(object sender, EventArgs e)
        {
            UnsubcribeAll();

            if (DataController.ReaderConnection.CommunicationType == CurrentCommunicationType.MQTT)
            {
                // Disconnects the device the shared connection has recorded, or the selected
                // device if none is recorded.
                MessagingCenter.Send(DataController.ReaderConnection.ConnectedDoorDevice ?? _selectedDevice, MessageCenterMsgs.DisconnectMqttDevice.ToString());
            }

            if (!_pairing || _connecting)
            {
                StopConnectionManagers();

                _connecting = false;
            }

            MessagingCenter.Send(new BTEvent(), MessageCenterMsgs.ScanBTDevices.ToString());

            Common.Rutine.CloseAllPopups();
        }

        /// <summary>
        /// Returns false, so a background tap does not close the popup through this override;
        /// closing goes through the buttons.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return false;
        }

        private void OnCancel(object sender, EventArgs e)
        {
            this.OnCloseButtonTapped(sender, e);
        }

        /// <summary>
        /// Removes the shared ReaderConnection's own subscription to Wifi state messages, which is
        /// a different subscriber from this page. It then asks App to stop its connection managers
        /// and clears the connected device.
        /// </summary>
        private void StopConnectionManagers()
        {
            MessagingCenter.Unsubscribe<ConnectionViewModel>(DataController.ReaderConnection, MessageCenterMsgs.WifiConnectionState.ToString());

            ((App)Xamarin.Forms.Application.Current).StopConnectionManagers(true);

            DataController.ReaderConnection.ConnectedDoorDevice = null;
        }

        /// <summary>
        /// Asks the platform feature service whether Wifi is available. When it is not, the method
        /// closes all popups, shows the no-Wifi popup once on the main thread and restarts the
        /// Bluetooth scan. The result is returned so the caller can stop.
        /// </summary>
        private bool CheckWifiAvailable()
        {
            IFeatureService service = DependencyService.Get<IFeatureService>();

            bool ok = service.IsWifiAvailable();

            if (!ok)
            {
                Common.Rutine.CloseAllPopups();

                Device.BeginInvokeOnMainThread(() => {

                    if (_noWifiDialog == null) {

                        DataController.ReaderConnection.ConnectedDoorDevice = null;
                        _noWifiDialog = new NoWifiPopup();
                        PopupNavigation.Instance.PushAsync(_noWifiDialog);
                    }
                });

                MessagingCenter.Send(new BTEvent(), MessageCenterMsgs.ScanBTDevices.ToString());
            }

            return ok;

        }

        private bool CheckBleAvailable()
        {
            return true;
        }

        /// <summary>
        /// Connect flow. A password typed into the visible field must pass the length and existence
        /// checks; it is then stored on the device and the device list is saved. Next come the busy
        /// check, the connecting layout and a transport check: Wifi availability, or BLE
        /// permissions for BLE devices without MQTT info. A device with no password switches to
        /// password entry and waits for another tap. Otherwise the method connects over Wifi, BLE
        /// or MQTT, or goes straight to the admin menu.
        /// </summary>
        async void btnConnect_Clicked(object sender, EventArgs e)
        {
            BrilerixDoorDevice device = (BrilerixDoorDevice)BindingContext;

            if (txtPassword.IsVisible)
            {
                // The maximum length comes from the entry's MaxLength, so the allowed password
                // length is set by the layout.
                if (!Common.Rutine.ValidatePasswordLength(txtPassword.Text, txtPassword.MaxLength))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {

                        DisplayAlert(XF_BrileRix.Resources.StringResources.DialogWarningTitle,
                            XF_BrileRix.Resources.StringResources.WarningPasswordLengthText,
                            XF_BrileRix.Resources.StringResources.DialogButtonOKText);

                        this.btnConnect.IsEnabled = true;
                        this.txtPassword.Focus();
                    });
                    return;
                }

                if (!Common.Rutine.ValidatePasswordExist(txtPassword.Text)) {

                    Device.BeginInvokeOnMainThread(() =>
                    {

                        DisplayAlert(XF_BrileRix.Resources.StringResources.DevicePasswordChangedErrorToast,
                            XF_BrileRix.Resources.StringResources.DevicePasswordChangedErrorToast,
                            XF_BrileRix.Resources.StringResources.DialogButtonOKText);

                        this.btnConnect.IsEnabled = true;
                        this.txtPassword.Focus();
                    });

                    return;
                }

                _selectedDevice.Password = txtPassword.Text;
                DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();
            }

            if (device.Busy)
                return;

            this.StartConnectingUI(device);

            // Wifi
            if (device.CommunicationType == ReaderCommunicationType.Wifi)
            {
                if (!this.CheckWifiAvailable()) return;
            }

            // Ble
            else if (device.CommunicationType == ReaderCommunicationType.BLE && !device.MqttInfoAvailable)
            {
                // The permission check runs only for BLE devices without MQTT info, since those
                // can only be reached over BLE.
                Common.Rutine.PermissionCheckResult blePermissionsOK = Common.Rutine.PermissionsCheck(true, false, false);

                if (blePermissionsOK == Common.Rutine.PermissionCheckResult.BlePermissionIsMissing)
                {
                    // Waits for the alert to close before requesting permissions and leaving; the
                    // user taps Connect again afterwards.
                    await this.DisplayAlert(XF_BrileRix.Resources.StringResources.NoPermissionAlertTitleText,
                        XF_BrileRix.Resources.StringResources.NoBlePermissionAlertText, XF_BrileRix.Resources.StringResources.DialogButtonOKText);
                    Common.Rutine.RequestPermissions(false, false, false, true);
                    return;
                }
            }

            if (device.Busy)
                return;

            // Shows the password-entry layout instead of connecting; the next tap reaches the
            // validation block above because txtPassword is now visible.
            if (string.IsNullOrWhiteSpace(device.Password))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.txtPassword.IsVisible = true;
                    this.lblPasswordHelp.Text = string.Format(XF_BrileRix.Resources.StringResources.InputPasswordPlaceholder, _selectedDevice?.Name); ;
                    this.lblPasswordHelp.IsVisible = true;

                    this.lblStatus.Text = String.Format(XF_BrileRix.Resources.StringResources.ReaderDeviceEnterPassword, _selectedDevice.Name);
                    this.lblStatus.IsVisible = true;
                    this.lblStatus.FontSize = 21;
                    this.progressBar.IsVisible = false;
                    this.btnConnect.IsVisible = true;
                    this.btnConnectImage.IsVisible = false;
                    this.btnCancel.IsVisible = false;
                    this.btnClose.IsVisible = true;
                    this.btnMqttAccess.IsVisible = false;
                    this.btnGeoFence.IsVisible = false;
                    this.lblDeviceName.IsVisible = false;

                    this.txtPassword.Focus();
                });
                return;
            }

            // The button stays disabled from here on. Only the validation alerts in this handler
            // enable it again.
            this.btnConnect.IsEnabled = false;
            this._redirecting = false;

            if (device.CommunicationType == ReaderCommunicationType.Wifi)
            {
                MessagingCenter.Send(new BTEvent(), MessageCenterMsgs.StopScanBTDevices.ToString());
                this.ConnectToDevice(device);

                // Short pause after starting the Wifi connection before the handler ends.
                await Task.Delay(150);

            }
            else if (DataController.ReaderConnection.ReaderConnectionState != ReaderState.Connected ||
                  DataController.ReaderConnection.CommunicationType == CurrentCommunicationType.Wifi)
            {
                // Example: a device that is out of BLE range (Available false) but has stored MQTT
                // info is reached over MQTT instead.
                if(device.Available == false && device.MqttInfoAvailable)
                {
                    this.ConnectViaMqtt();
                }
                else
                {
                    DataController.ReaderConnection.ConnectedDoorDevice = _selectedDevice;
                    // Sends a disconnect request for any MQTT session of this device before asking
                    // for the BLE connection.
                    MessagingCenter.Send(DataController.ReaderConnection.ConnectedDoorDevice, MessageCenterMsgs.DisconnectMqttDevice.ToString());
                    MessagingCenter.Send(_selectedDevice, MessageCenterMsgs.ConnectToBleDevice.ToString());
                }
            }
            else if (DataController.ReaderConnection.ReaderConnectionState == ReaderState.Connected)
            {
                // Reached when a reader is already connected over a non-Wifi transport; the page
                // records the device and opens the admin menu without a new connection.
                DataController.ReaderConnection.ConnectedDoorDevice = _selectedDevice;
                this.GoToAdminPortal();
                this.NavigateToAdminMenuUI();
            }


        }

        /// <summary>
        /// Passwords of at least 8 characters are shown in an alert, together with a different
        /// password found for the same device name in old storage. After the alert the Bluetooth
        /// scan restarts and all popups close. A shorter password only shows an error alert, and
        /// the popup stays open.
        /// </summary>
        async void btnShowPassword_Clicked(object sender, EventArgs e)
        {

            BrilerixDoorDevice device = (BrilerixDoorDevice)BindingContext;

            if (device.Password.Length >= 8)
            {
                string pswText = device.Password;
                
                string pswOldValue = RetrieveOldPasswordFromOldStorage();

                if (!string.IsNullOrWhiteSpace(pswOldValue))
                {
                    pswOldValue = Environment.NewLine + Environment.NewLine + String.Format(XF_BrileRix.Resources.StringResources.DevicePasskeyOldDialogText, pswOldValue);
                }

                await DisplayAlert(XF_BrileRix.Resources.StringResources.DialogPasskeyTitle,
                    String.Format(XF_BrileRix.Resources.StringResources.DevicePasskeyDialogText, device.Name, Environment.NewLine, pswText, pswOldValue),
                    XF_BrileRix.Resources.StringResources.DialogCloseButtonText);

                MessagingCenter.Send(new BTEvent(), MessageCenterMsgs.ScanBTDevices.ToString());

                Common.Rutine.CloseAllPopups();
            }
            else
            {
                await DisplayAlert(XF_BrileRix.Resources.StringResources.DialogPasskeyTitle,
                    String.Format(XF_BrileRix.Resources.StringResources.DevicePasskeyDialogError, device.Name, Environment.NewLine),
                    XF_BrileRix.Resources.StringResources.DialogCloseButtonText);
            }
        }

        /// <summary>
        /// Returns the password of the first old-storage entry that has the same name as the
        /// selected device but a different password. It returns an empty string when old storage is
        /// null or no such entry exists. Example: the current password is "A" and old storage holds
        /// the same name with "B", so "B" is returned.
        /// </summary>
        private string RetrieveOldPasswordFromOldStorage()
        {
            var olderDataStorage = DataController.ReaderConnection.BrilerixDoorDevices.LoadDoorDeviceListFromOldStorage();

            if (olderDataStorage == null)
            {
                return string.Empty;
            }

            BrilerixDoorDevice brilerixDoorDevice = olderDataStorage.Where(d => d.Name == _selectedDevice.Name && d.Password != _selectedDevice.Password).FirstOrDefault();

            if(brilerixDoorDevice != null)
            {
                return brilerixDoorDevice.Password;
            }

            return string.Empty;
        }


        /// <summary>
        /// After confirmation, removes the device from the shared list and saves it. Cancelling
        /// keeps the device, but in both cases the scan restarts and all popups close.
        /// </summary>
        async void btnRemove_Clicked(object sender, EventArgs e)
        {
            BrilerixDoorDevice device = (BrilerixDoorDevice)BindingContext;

            if (await DisplayAlert(XF_BrileRix.Resources.StringResources.DialogWarningTitle, String.Format(XF_BrileRix.Resources.StringResources.DeviceRemoveConfirmText, device.Name ?? ""),
                XF_BrileRix.Resources.StringResources.DialogConfirmButtonText,
                XF_BrileRix.Resources.StringResources.DialogCancelButtonText))
            {


                DataController.ReaderConnection.BrilerixDoorDevices.BrilerixDoorDeviceList.Remove(device);
                DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();
            }

            MessagingCenter.Send(new BTEvent(), MessageCenterMsgs.ScanBTDevices.ToString());
            Common.Rutine.CloseAllPopups();

        }

        /// <summary>
        /// Starts a connection for the given device. Null shows an error toast. For Wifi the method
        /// branches on the permission check result. Ok subscribes to connector readiness and starts
        /// the Wifi connection in App. Missing location permission opens location settings. WifiOff
        /// requests permissions, restarts the scan, closes popups and shows the no-Wifi popup once.
        /// Any other result does nothing.
        /// </summary>
        private void ConnectToDevice(BrilerixDoorDevice device)
        {
            if (device == null)
            {
                Common.Rutine.ShortToast(XF_BrileRix.Resources.StringResources.ErrorTextLabel + XF_BrileRix.Resources.StringResources.NoDeviceSelectedErrorText);
                return;
            }

            switch (device.CommunicationType)
            {
                case ReaderCommunicationType.Wifi:

                    Common.Rutine.PermissionCheckResult permissionCheckResult = Common.Rutine.PermissionsCheck(false, true, false);
                    switch (permissionCheckResult)
                    {
                        case Common.Rutine.PermissionCheckResult.Ok:
                            // The readiness subscription is added first, so its handler is in
                            // place before the connection start can report readiness.
                            this.SubscribeToWifiConnectorReady();
                            ((App)Xamarin.Forms.Application.Current).StartWifiConnection();
                            break;

                        case Common.Rutine.PermissionCheckResult.LocationPermissionIsMissing:
                            Common.Rutine.OpenLocationSettingIfNecessary();
                            break;

                        case Common.Rutine.PermissionCheckResult.WifiOff:
                            Common.Rutine.RequestPermissions(false, true, false, false);
                            MessagingCenter.Send(new BTEvent(), MessageCenterMsgs.ScanBTDevices.ToString());
                            Common.Rutine.CloseAllPopups();

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                if (_noWifiDialog == null)
                                {
                                    DataController.ReaderConnection.ConnectedDoorDevice = null;
                                    _noWifiDialog = new NoWifiPopup();
                                    PopupNavigation.Instance.PushAsync(_noWifiDialog);
                                }
                            });

                            break;
                    }

                    break;

                // BLE
                case ReaderCommunicationType.BLE:

                    // A BLE connect request is sent only when no Wifi connection is connecting or
                    // connected.
                    if (DataController.ReaderConnection.WifiConnectionState != WifiState.WifiConnecting &&
                        DataController.ReaderConnection.WifiConnectionState != WifiState.WifiConnected)
                    {
                        MessagingCenter.Send(device, MessageCenterMsgs.ConnectToBleDevice.ToString());
                    }

                    break;
            }
        }


        /// <summary>
        /// Subscribes this page to the result messages that match the device's transport. Wifi gets
        /// Wifi-state and BTEvent handlers. BLE gets a BTEvent handler and, for devices with MQTT
        /// info at this moment, an MqttEvent handler. UnsubcribeAll removes all of these.
        /// </summary>
        private void SubscribeToConnectionChanges(ReaderCommunicationType communicationType)
        {
            switch (communicationType)
            {
                case ReaderCommunicationType.Wifi:

                    MessagingCenter.Subscribe<ConnectionViewModel>(this, MessageCenterMsgs.WifiConnectionState.ToString(), (message) =>
                    {
                        switch (message.WifiConnectionState)
                        {
                            case WifiState.WifiConnected:
                                this._wifiConnected = true;

                                // A connected Wifi device starts the data load when needed and
                                // opens the admin menu.
                                this.GoToAdminPortal();
                                this.NavigateToAdminMenuUI();

                                break;

                            case WifiState.WifiUnreachable:
                            case WifiState.WifiNoSelectedDevice:
                            case WifiState.WifiOff:
                                // Failure states close this popup unless the no-Wifi popup was
                                // already pushed, in which case that popup is left as the user's
                                // feedback.
                                if (this._noWifiDialog is null)
                                {
                                    this.OnCloseButtonTapped(this, null);
                                }
                                break;

                            case WifiState.WifiConnecting:
                                // Handles only the first Connecting message, recorded through
                                // _connecting. It records the device, stops scanning, requests the
                                // Wifi connection, starts the connector and shows the connecting
                                // layout.
                                if (!this._connecting)
                                {
                                    DataController.ReaderConnection.ConnectedDoorDevice = this._selectedDevice;
                                    this._connecting = true;
                                    if (this._selectedDevice != null)
                                    {
                                        MessagingCenter.Send(new BTEvent(), MessageCenterMsgs.StopScanBTDevices.ToString());
                                        MessagingCenter.Send(this._selectedDevice, MessageCenterMsgs.ConnectToWifiDevice.ToString());

                                        this.SubscribeToWifiConnectorReady();
                                        ((App)Xamarin.Forms.Application.Current).StartWifiConnection();
                                        this.StartConnectingUI(this._selectedDevice);
                                    }
                                }
                                break;
                        }

                        // Runs after every Wifi state message, including states with no case
                        // above.
                        this._selectedDevice?.StateChanged();
                    });

                    MessagingCenter.Subscribe<BTEvent>(this, MessageCenterMsgs.BTEvent.ToString(), async (result) =>
                    {
                        if (result.State == BTState.BTDisconnected)
                        {
                            // A Bluetooth disconnect in Wifi mode waits, polling every 250 ms,
                            // until _wifiConnected is true. It then waits 500 ms more before
                            // opening the admin menu.
                            while (!this._wifiConnected)
                            {
                                await Task.Delay(250);
                            }

                            await Task.Delay(500);
                            this.GoToAdminPortal();
                            this.NavigateToAdminMenuUI();
                        }
                    });
                    break;
                case ReaderCommunicationType.BLE:

                    MessagingCenter.Subscribe<BTEvent>(this, MessageCenterMsgs.BTEvent.ToString(), (result) =>
                    {
                        switch (result.State)
                        {
                            // These states need no reaction from this popup.
                            case BTState.Default:
                            case BTState.BTOn:
                            case BTState.BTApiCallFailed:
                            case BTState.BTConnecting:
                            case BTState.BTLocationIsOff:
                            case BTState.BTLocationIsOn:
                            case BTState.BTScanNewDeviceResults:
                            case BTState.BTConnectStarted:
                            case BTState.BTRequestWithoutResponse:
                                break;

                            case BTState.BTParingStarting:
                                this._pairing = true;
                                break;

                            case BTState.BTParingSuccess:
                                this._pairing = false;
                                this._connecting = true;
                                break;

                            // Every pairing failure state shows one PairingPopup at a time. Its
                            // Disappearing handler then retries or gives up.
                            case BTState.BTParingFailed:
                            case BTState.BTNotPaired:
                            case BTState.BTIORemovedPairingInfo:
                                this._pairing = false;
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    if (this._pairingFailedPopup == null)
                                    {
                                        this._pairingFailedPopup = new PairingPopup(true);
                                        this._pairingFailedPopup.Disappearing += this._pairingFailedPopup_Disappearing;

                                        PopupNavigation.Instance.PushAsync(this._pairingFailedPopup);
                                    }
                                });
                                break;

                            case BTState.BTConnected:
                                this._connecting = true;

                                // A plain connection opens the admin menu. In bridge mode or
                                // during remote-access setup the popup stays open.
                                if (!this._bridgeMode && !this._setMqttAccess)
                                {
                                    this.GoToAdminPortal();
                                    this.NavigateToAdminMenuUI();
                                } 

                                // During remote-access setup the connection is used to read
                                // gateway info in gateway mode, with a loading popup shown over
                                // this page.
                                if (this._setMqttAccess)
                                {
                                    this.RetrieveGatewayInfo();
                                    this._loadingDialog = new LoadingPopup();
                                    this._loadingDialog.Disappearing += this._loadingDialog_Disappearing;
                                    PopupNavigation.Instance.PushAsync(this._loadingDialog);
                                    
                                }
                                
                                break;

                            case BTState.BTUnreachable:
                            case BTState.BTDisconnected:
                            case BTState.BTOff:
                            case BTState.BTNoSelectedDevice:
                            case BTState.BTGeneralException:
                            case BTState.BTScanError:
                            case BTState.BTDeviceNotFound:
                                // Every unreachable or error state shows not-found, whether or not
                                // _connecting is set.
                                this.NoDeviceWifiFound(ignoreCondition: true);
                                break;

                            default:
                                // Any BTState not listed above throws, so a new enum member needs
                                // a case here.
                                throw new ArgumentOutOfRangeException();
                        }
                    });

                    // Checked once, at subscription time: MQTT info added later is not picked up
                    // until the page subscribes again.
                    if (this._selectedDevice.MqttInfoAvailable)
                    {
                        MessagingCenter.Subscribe<MqttEvent>(this, MessageCenterMsgs.MqttEvent.ToString(), (result) =>
                        {
                            switch (result.State)
                            {
                                case MqttState.Connected:
                                    if (!this._bridgeMode)
                                    {
                                        this.GoToAdminPortal();
                                        this.NavigateToAdminMenuUI();
                                    }
                                    else
                                    {
                                        // In bridge mode the popup shows a connected-via-bridge
                                        // status and hides the spinner instead of navigating.
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            this.lblStatus.Text = XF_BrileRix.Resources.StringResources.WifiStatusConnected + " to " + Environment.NewLine + 
                                                                  _selectedDevice.Name + " "+Environment.NewLine + "via MQTT (bridge)";
                                            this.progressBar.IsVisible = false;
                                        });
                                    }
                                    break;
                         
                                case MqttState.Connecting:
                                    this._connecting = true;
                                    break;

                                // Other MqttState values are ignored.
                                case MqttState.Unreachable:
                                case MqttState.Disconnected:
                                case MqttState.GeneralException:
                                    this.NoDeviceWifiFound(ignoreCondition: true);
                                    break;
                            }
                        });
                    }
                    break;
            }
        }

        private void _loadingDialog_Disappearing(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// After the pairing-failure popup closes, OK sends a new BLE connect request for the same
        /// device. Any other result stops the connection managers, restarts the scan and closes all
        /// popups. The field is cleared at the end, so a later failure can show the popup again.
        /// </summary>
        private void _pairingFailedPopup_Disappearing(object sender, EventArgs e)
        {
            if (this._pairingFailedPopup.Result == PairingPopup.ResultType.OK)
            {
                MessagingCenter.Send(this._selectedDevice, MessageCenterMsgs.ConnectToBleDevice.ToString());
            }
            else
            {
                this.StopConnectionManagers();
                MessagingCenter.Send(new BTEvent(), MessageCenterMsgs.ScanBTDevices.ToString());

                Common.Rutine.CloseAllPopups();
            }

            this._pairingFailedPopup = null;
        }

        /// <summary>
        /// On the connector-ready message, the first delivery records the device, marks the shared
        /// Wifi state as Connecting, requests the Wifi connection and sets _connecting. Both
        /// ConnectToDevice and the Connecting handler call this method, so the subscription can be
        /// added more than once. The _connecting check lets only the first delivery act.
        /// </summary>
        private void SubscribeToWifiConnectorReady()
        {
            MessagingCenter.Subscribe<ConnectionViewModel>(this, MessageCenterMsgs.EvbevioWifiConnectorReady.ToString(), (message) =>
            {
                if (!this._connecting)
                {
                    DataController.ReaderConnection.ConnectedDoorDevice = this._selectedDevice;
                    DataController.ReaderConnection.WifiConnectionState = WifiState.WifiConnecting;

                    MessagingCenter.Send(this._selectedDevice, MessageCenterMsgs.ConnectToWifiDevice.ToString());
                    this._connecting = true;
                }
            });
        }

        /// <summary>
        /// Removes all five subscriptions this page can hold, whichever of them were actually made.
        /// </summary>
        private void UnsubcribeAll()
        {
            MessagingCenter.Unsubscribe<ConnectionViewModel>(this, MessageCenterMsgs.EvbevioWifiConnectorReady.ToString());
            MessagingCenter.Unsubscribe<ConnectionViewModel>(this, MessageCenterMsgs.WifiConnectionState.ToString());
            MessagingCenter.Unsubscribe<BTEvent>(this, MessageCenterMsgs.BTEvent.ToString());
            MessagingCenter.Unsubscribe<MqttEvent>(this, MessageCenterMsgs.MqttEvent.ToString());
            MessagingCenter.Unsubscribe<Messages.InitDataLoad>(this, MessageCenterMsgs.InitDataLoad.ToString());
        }

        /// <summary>
        /// Leaves gateway mode and marks the attempt as connecting. InitData(true) starts only when
        /// the initial load has not succeeded, a device is recorded, it is not a factory-SSID
        /// device and no new device is being added. In that case DateTimeChecked is cleared first.
        /// </summary>
        private void GoToAdminPortal()
        {
            DataController.ReadGatewayInfoMode = false;
            this._connecting = true;
            if (!DataController.InitLoadOK && DataController.ReaderConnection.ConnectedDoorDevice != null &&
                !DataController.ReaderConnection.ConnectedDoorDevice.IsFactorySSID() && !DataController.AddingNewDeviceProcess)
            {
                DataController.ReaderConnection.ConnectedDoorDevice.DateTimeChecked = false;
                DataController.InitData(true);
            }
        }

        /// <summary>
        /// Same load conditions as GoToAdminPortal, but in gateway-info mode and with
        /// DateTimeChecked set to true, so the load runs for reading gateway info.
        /// </summary>
        private void RetrieveGatewayInfo()
        {
            this._connecting = true;
            DataController.ReadGatewayInfoMode = true;
            DataController.ReaderConnection.ConnectedDoorDevice.DateTimeChecked = true;
            if (!DataController.InitLoadOK && DataController.ReaderConnection.ConnectedDoorDevice != null &&
                !DataController.ReaderConnection.ConnectedDoorDevice.IsFactorySSID() && !DataController.AddingNewDeviceProcess )
            {
                DataController.ReaderConnection.ConnectedDoorDevice.DateTimeChecked = true;
                DataController.InitData(true);
            }
        }

        /// <summary>
        /// Pushes a new AdminMenu on the main thread. CloseAllPopups runs right away on the calling
        /// thread and does not wait for the push.
        /// </summary>
        private void NavigateToAdminMenuUI()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                _adminMenuPage = new AdminMenu();
                this.Navigation.PushAsync(_adminMenuPage);
            });
            Common.Rutine.CloseAllPopups();
        }

        /// <summary>
        /// Strips every character that is not an ASCII letter or digit. Example: "ab-1!" becomes
        /// "ab1". Setting Text raises this handler again, and that second pass finds nothing to
        /// strip.
        /// </summary>
        void txtPassword_TextChanged(object sender, TextChangedEventArgs e)
        {
            Regex regEx = new Regex("[^a-zA-Z0-9]");
            txtPassword.Text = regEx.Replace(e.NewTextValue, "");
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// MQTT connect. The button is disabled first and enabled again only when validation fails.
        /// A typed password goes through the same checks and saving as in btnConnect_Clicked. All
        /// four broker fields must be non-blank. The method then shows the MQTT connecting layout,
        /// leaves bridge mode and connects.
        /// </summary>
        void btnConnectMqtt_Tapped(object sender, EventArgs e)
        {

            this.btnConnectMqtt.IsEnabled = false;

            BrilerixDoorDevice device = (BrilerixDoorDevice)this.BindingContext;

            if (txtPassword.IsVisible)
            {
                if (!Common.Rutine.ValidatePasswordLength(txtPassword.Text, txtPassword.MaxLength))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {

                        DisplayAlert(XF_BrileRix.Resources.StringResources.DialogWarningTitle,
                            XF_BrileRix.Resources.StringResources.WarningPasswordLengthText,
                            XF_BrileRix.Resources.StringResources.DialogButtonOKText);

                        this.btnConnectMqtt.IsEnabled = true;
                        this.txtPassword.Focus();
                    });
                    return;
                }

                if (!Common.Rutine.ValidatePasswordExist(txtPassword.Text))
                {

                    Device.BeginInvokeOnMainThread(() =>
                    {

                        DisplayAlert(XF_BrileRix.Resources.StringResources.DevicePasswordChangedErrorToast,
                            XF_BrileRix.Resources.StringResources.DevicePasswordChangedErrorToast,
                            XF_BrileRix.Resources.StringResources.DialogButtonOKText);

                        this.btnConnectMqtt.IsEnabled = true;
                        this.txtPassword.Focus();

                    });

                    return;
                }

                _selectedDevice.Password = txtPassword.Text;
                DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();

            }


            // Example: a device with a broker URL but an empty client ID gets the
            // missing-cloud-info alert and no connection attempt.
            if(string.IsNullOrWhiteSpace(_selectedDevice.MqttBrokerUrl) || string.IsNullOrWhiteSpace(_selectedDevice.MqttBrokerUsername)
                || string.IsNullOrWhiteSpace(_selectedDevice.MqttBrokerPassword) || string.IsNullOrWhiteSpace(_selectedDevice.MqttClientID))
            {
                Device.BeginInvokeOnMainThread(() =>
                {

                    DisplayAlert(XF_BrileRix.Resources.StringResources.LogAuthenticationFailed,
                        "Cannot connect. Cloud info is missing.",
                        XF_BrileRix.Resources.StringResources.DialogButtonOKText);

                    this.btnConnectMqtt.IsEnabled = true;
                });
                return;
            }

            this.StartConnectingUI(device, true);
            // Cleared so that MqttState.Connected opens the admin menu instead of staying in
            // bridge status.
            this._bridgeMode = false;
            this.ConnectViaMqtt();

        }

        /// <summary>
        /// Bridge connect: the same password handling as the other connect buttons, then bridge
        /// mode, the busy check, the MQTT connecting layout and the bridge start.
        /// </summary>
        void btnConnectMqttBridge_Tapped(object sender, EventArgs e)
        {
            BrilerixDoorDevice device = (BrilerixDoorDevice)this.BindingContext;

            if (txtPassword.IsVisible)
            {
                if (!Common.Rutine.ValidatePasswordLength(txtPassword.Text, txtPassword.MaxLength))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {

                        DisplayAlert(XF_BrileRix.Resources.StringResources.DialogWarningTitle,
                            XF_BrileRix.Resources.StringResources.WarningPasswordLengthText,
                            XF_BrileRix.Resources.StringResources.DialogButtonOKText);

                        this.btnConnect.IsEnabled = true;
                        this.txtPassword.Focus();
                    });
                    return;
                }

                if (!Common.Rutine.ValidatePasswordExist(txtPassword.Text))
                {

                    Device.BeginInvokeOnMainThread(() =>
                    {

                        DisplayAlert(XF_BrileRix.Resources.StringResources.DevicePasswordChangedErrorToast,
                            XF_BrileRix.Resources.StringResources.DevicePasswordChangedErrorToast,
                            XF_BrileRix.Resources.StringResources.DialogButtonOKText);

                        this.btnConnect.IsEnabled = true;
                        this.txtPassword.Focus();

                    });

                    return;
                }

                _selectedDevice.Password = txtPassword.Text;
                DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();

            }

            // Set before the busy check, so it stays true even when this handler returns early.
            this._bridgeMode = true;

            if (device.Busy)
                return;

            this.StartConnectingUI(device,true);

            this.ConnectBridgeViaMqtt();
        }

        /// <summary>
        /// Stops scanning. When MQTT is not yet the current transport, the method records the
        /// device and requests an MQTT connection; the result arrives as an MqttEvent. When MQTT is
        /// already current, it opens the admin menu at once.
        /// </summary>
        private void ConnectViaMqtt()
        {
            MessagingCenter.Send(new BTEvent(), MessageCenterMsgs.StopScanBTDevices.ToString());
            if (DataController.ReaderConnection.CommunicationType != CurrentCommunicationType.MQTT)
            {
                DataController.ReaderConnection.ConnectedDoorDevice = _selectedDevice;
                MessagingCenter.Send(_selectedDevice, MessageCenterMsgs.ConnectMqttDevice.ToString());
            }
            else
            {
               
                this._connecting = true;

                this.GoToAdminPortal();
                this.NavigateToAdminMenuUI();
            }
        } 

        /// <summary>
        /// Stops scanning, records the device and ends the current DataController subscription
        /// before bridging. Off MQTT it requests the BLE-to-MQTT bridge and connects over BLE only
        /// if Bluetooth is not already connected. On MQTT it only marks the attempt as connecting.
        /// </summary>
        private void ConnectBridgeViaMqtt()
        {

            MessagingCenter.Send(new BTEvent(), MessageCenterMsgs.StopScanBTDevices.ToString());
            DataController.ReaderConnection.ConnectedDoorDevice = _selectedDevice;

            DataController.EndSubscription();

            if (DataController.ReaderConnection.CommunicationType != CurrentCommunicationType.MQTT)
            {

                MessagingCenter.Send(_selectedDevice, MessageCenterMsgs.StartBleMqttBridge.ToString());
                DataController.ReaderConnection.ConnectedDoorDevice = _selectedDevice;
                if (DataController.ReaderConnection.BTConnectionState != BTState.BTConnected)
                    MessagingCenter.Send(_selectedDevice, MessageCenterMsgs.ConnectToBleDevice.ToString());
            }
            else
            {
                this._connecting = true;
            }
        }

        void btnGeoFence_OnTapped(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Remote-access setup in two taps. The first tap sets _setMqttAccess and shows password
        /// entry, keeping only this button and Close; the button is hidden and shown again at the
        /// end. The second tap subscribes to the data-load message, then stores the typed password
        /// and connects over BLE or reads gateway info on an existing BLE connection.
        /// </summary>
        async void btnMqttAccess_OnTapped(object sender, EventArgs e)
        {
            if (!this._setMqttAccess)
            {
                this._setMqttAccess = true;
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.txtPassword.IsVisible = true;
                    this.lblPasswordHelp.Text = string.Format(XF_BrileRix.Resources.StringResources.InputPasswordPlaceholder, _selectedDevice?.Name);
                    this.lblPasswordHelp.IsVisible = true;

                    this.lblStatus.Text = String.Format(XF_BrileRix.Resources.StringResources.ReaderDeviceEnterPassword,
                        _selectedDevice.Name);
                    this.lblStatus.IsVisible = true;
                    this.lblStatus.FontSize = 21;
                    this.progressBar.IsVisible = false;
                    this.btnConnect.IsVisible = false;
                    this.btnConnectMqtt.IsVisible = false;
                    this.btnRemove.IsVisible = false;
                    this.btnConnectImage.IsVisible = false;
                    this.btnCancel.IsVisible = false;
                    this.btnClose.IsVisible = true;
                    this.btnMqttAccess.IsVisible = false;
                    this.btnGeoFence.IsVisible = false;

                    this.lblDeviceName.IsVisible = false;

                    this.txtPassword.Focus();

                    this.btnMqttAccess.IsVisible = true;
                });

            }
            else
            {
                // When the data load finishes, gateway mode ends and the popup shows a fixed
                // success text and the status image, with Cancel relabelled as Close.
                MessagingCenter.Subscribe<Messages.InitDataLoad>(this, MessageCenterMsgs.InitDataLoad.ToString(), (message) =>
                {
                    DataController.ReadGatewayInfoMode = false;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.txtPassword.IsVisible = true;
                        this.lblPasswordHelp.Text = string.Format(XF_BrileRix.Resources.StringResources.InputPasswordPlaceholder, _selectedDevice?.Name);
                        this.lblPasswordHelp.IsVisible = true;

                        this.lblStatus.Text = "Konfiguracija oddaljenega dostopa uspešna";
                        this.lblStatus.IsVisible = true;
                        this.lblStatus.FontSize = 21;

                        this.btnMqttAccess.IsVisible = false;

                        this.imgStatus.IsVisible = true;

                        this.btnCancel.IsVisible = true;
                        this.progressBar.IsVisible = false;
                        this.txtPassword.IsVisible = false;
                        this.lblPasswordHelp.IsVisible = false;

                        this.btnCancel.Text = XF_BrileRix.Resources.StringResources.DialogCloseButtonText;
                    });
                });

                BrilerixDoorDevice device = _selectedDevice;

                if (device.Busy)
                    return;

                this.StartConnectingUI(device);
                // The typed password is stored on the device before the connection starts, so the
                // BLE connection uses it.
                _selectedDevice.Password = txtPassword.Text;


                if (DataController.ReaderConnection.ReaderConnectionState != ReaderState.Connected)
                {
                    DataController.ReaderConnection.ConnectedDoorDevice = _selectedDevice;
                    MessagingCenter.Send(DataController.ReaderConnection.ConnectedDoorDevice, MessageCenterMsgs.DisconnectMqttDevice.ToString());
                    // Connected over BLE, the BTConnected handler sees _setMqttAccess and starts
                    // the gateway-info read with the loading popup.
                    MessagingCenter.Send(_selectedDevice, MessageCenterMsgs.ConnectToBleDevice.ToString());
                }
                else if (DataController.ReaderConnection.ReaderConnectionState == ReaderState.Connected && DataController.ReaderConnection.CommunicationType == CurrentCommunicationType.BLE)
                {
                    DataController.ReaderConnection.ConnectedDoorDevice = _selectedDevice;
                    this.RetrieveGatewayInfo();
                }

            }
        }

        /// <summary>
        /// When remote-access setup was started, clears the device password in memory; this method
        /// does not save the list. It also ends gateway mode and removes all of this page's
        /// subscriptions.
        /// </summary>
        public void Dispose()
        {
            if (this._setMqttAccess)
            {
                this._selectedDevice.Password = "";
            }

            DataController.ReadGatewayInfoMode = false;

            this.UnsubcribeAll();
        }
    }

}
