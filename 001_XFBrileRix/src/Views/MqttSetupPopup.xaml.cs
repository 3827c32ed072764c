/*
 * Provisions MQTT broker credentials for the selected door device. When the page appears, it fills
 * in broker defaults, builds a username from the device name plus a generated suffix and a
 * generated password, and asks the broker API until the name is free. ConfigureMqttUser then
 * creates that user and its ACL permissions on the broker, sends the credentials to the device
 * through DataController, and polls flags that the MessagingCenter handler sets when the device
 * answers. The subscription is added in OnAppearing and removed in OnDisappearing. Cancelling
 * clears the device's credentials.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XF_BrileRix.Resources;
using XF_BrileRix.Common;
using XF_BrileRix.Model.MqttBrokerApi;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

using Microsoft.AppCenter.Crashes;
using Evbevio;


namespace XF_BrileRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MqttSetupPopup : PopupPage
    {
        /// <summary>
        /// Device being provisioned; generated credentials and broker defaults are written straight
        /// onto it.
        /// </summary>
        BrilerixDoorDevice _selectedDevice;
        BrokerApiService _brokerApi;

        /// <summary>
        /// Holds the latest broker existence check, written both by the retry loop in OnAppearing
        /// and by ConfigureMqttUser.
        /// </summary>
        bool _mqttUsernameExist;
        string _mqttUsername;

        /// <summary>
        /// Set by the message handler when the device accepts the MQTT info; the wait loop in
        /// ConfigureMqttUser stops once this or _ioUnitSaveError turns true.
        /// </summary>
        bool _gatewaySaveSuccess = false;
        bool _wifiSaveSuccess = false;
        /// <summary>
        /// Set by a rejection of either MQTT info or gateway info, so either rejection ends the
        /// wait loop early.
        /// </summary>
        bool _ioUnitSaveError;
        
        /// <summary>
        /// True once the user confirms Wi-Fi setup after a successful save; it also skips the final
        /// status update in ConfigureMqttUser.
        /// </summary>
        public bool WifiConfiguration { get; set; }

        public MqttSetupPopup(BrilerixDoorDevice device)
        {
            InitializeComponent();
            IsAnimationEnabled = true;
            BindingContext = device;
            _selectedDevice = device;

            progressBar.IsRunning = true;
            progressBar.IsVisible = true;
            btnCancel.IsVisible = true;
            // The binding context ends up as the reader's connected door device, while
            // _selectedDevice keeps the device passed in.
            this.BindingContext = DataController.ReaderConnection.ConnectedDoorDevice;
            lblDetails.IsVisible = true;
            lblDetails.Text = StringResources.GatewayBrokerConnectionInProgress;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // A new broker client is created on every appearance.
            _brokerApi = new BrokerApiService();
            _mqttUsername = _selectedDevice.MqttBrokerUsername;
            // Only a device with no stored username gets defaults: its name as username, and the
            // host and port from environment variables with fixed fallbacks; the port variable
            // must hold an integer for int.Parse.
            if (string.IsNullOrWhiteSpace(_mqttUsername))
            {   //use defaults
                _mqttUsername = _selectedDevice.Name;
                _selectedDevice.MqttBrokerUsername = _mqttUsername;
                _selectedDevice.MqttBrokerUrl = Environment.GetEnvironmentVariable("BRILERIX_BROKER_HOST") ?? "mqtt.broker-host.example";
                _selectedDevice.MqttBrokerPort = int.Parse(Environment.GetEnvironmentVariable("BRILERIX_BROKER_PORT") ?? "8883");
                _selectedDevice.MqttEncryptionF = 130;
            }

            // Handles device replies parsed elsewhere; the handler's only effects on the flow are
            // the flags it sets, which ConfigureMqttUser polls.
            MessagingCenter.Subscribe<EvbevioProtokolMsgResponse>(this, MessageCenterMsgs.ResponsePacketParsed.ToString(),
                (evbevioMsgResponse) => {
                    if (evbevioMsgResponse.parsedResponse == null)
                        return;
                    try
                    {
                        switch (evbevioMsgResponse.msgType)
                        {
                            case MSG_TYPE.SET_MQTT_INFO:
                                C_MsgsManager.C_SetMQTTInfo_Response mqttResponse = (C_MsgsManager.C_SetMQTTInfo_Response)evbevioMsgResponse.parsedResponse;
                                // 0 and 2 are rejections showing data_err, and 1 is acceptance,
                                // which also persists the device list; any other value sets no
                                // flag, so the wait runs to its 10 second limit.
                                switch (Convert.ToInt16(mqttResponse.data_cmd))
                                {
                                    case 0:
                                        Rutine.LongToast("Rejected: unknown error: 0x" + mqttResponse.data_err);
                                        _ioUnitSaveError = true;
                                        break;
                                    case 1:
                                        _gatewaySaveSuccess = true;
                                        DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();
                                        Rutine.ShortToast(StringResources.GatewayMqttSettingsSavedToast);
                                        break;
                                    case 2:
                                        Rutine.LongToast("Saving rejected: 0x" + mqttResponse.data_err);
                                        _ioUnitSaveError = true;
                                        break;
                                }
                                break;
                            case MSG_TYPE.SET_GATEWAY_INFO:
                                C_MsgsManager.C_SetGatewayInfo_Response gatewayResponse = (C_MsgsManager.C_SetGatewayInfo_Response)evbevioMsgResponse.parsedResponse;
                                // Gateway info replies use the same codes; success sets
                                // _wifiSaveSuccess, and any rejection sets the shared error flag.
                                switch (Convert.ToInt16(gatewayResponse.data_cmd))
                                {
                                    case 0:
                                        _ioUnitSaveError = true;
                                        break;
                                    case 1:
                                        _wifiSaveSuccess = true;
                                        DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();
                                        break;
                                    case 2:
                                        _ioUnitSaveError = true;
                                        break;
                                }
                                break;

                            default:
                                break;
                        }
                       

                    }
                    catch (Exception ex)
                    {
                        // A failed cast or conversion is shown as a toast and sent to App Center;
                        // no flag is set.
                        Rutine.LongToast(StringResources.ErrorTextLabel + ex.Message);
                        Crashes.TrackError(ex);
                    }
                });

            try
            {
                PasswordGenerator usernameGenerator = new PasswordGenerator(minLength: 4, maxLength: 4, upperCase: 0, lowerCase: 0, numbers: 4, special: 0);
                PasswordGenerator passwordGenerator = new PasswordGenerator(minLength: 12, maxLength: 12, upperCase: 1, lowerCase: 1, numbers: 2, special: 1);

                // For example, a device named Door1 gets a candidate username of Door1 plus four
                // generated characters.
                string newUsername = _selectedDevice.Name + usernameGenerator.Generate();
                string newPassword = passwordGenerator.Generate();
                // Draws new suffixes until the broker reports the name as unused; the password is
                // generated once and kept.
                while (_mqttUsernameExist = await _brokerApi.CheckIfUserExistAsync(newUsername))
                {   //generate new if this one exists on broker
                    newUsername = _selectedDevice.Name + usernameGenerator.Generate();
                }
                if (_mqttUsernameExist)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        lblDetails.Text = StringResources.GatewayMqttUsernameExistLabel;
                    });
                }
                else
                {
                    // Overwrites any default or stored username with the generated one, so
                    // ConfigureMqttUser registers these values.
                    _selectedDevice.MqttBrokerUsername = newUsername;
                    _selectedDevice.MqttBrokerPassword = newPassword;
                }
                // UI changes are marshalled onto the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    progressBar.IsVisible = false;
                    lblDetails.IsVisible = true;
                });

                // Runs the broker registration and device update with the credentials just stored
                // on _selectedDevice.
                await ConfigureMqttUser();

            }
            catch (Exception ex)
            {
                // Any failure in the broker calls or in ConfigureMqttUser lands here, leaving the
                // popup open with an error and a close button.
                Device.BeginInvokeOnMainThread(() =>
                {
                    progressBar.IsVisible = false;
                    lblDetails.IsVisible = true;
                    btnCancel.Text = StringResources.DialogCloseButtonText;
                    lblDetails.Text = StringResources.GatewayConnectionErrorLabel;
                });
                Crashes.TrackError(ex);
            }
     
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Pairs with the Subscribe in OnAppearing, so closed popups stop receiving replies and
            // a reappearing popup does not hold two subscriptions.
            MessagingCenter.Unsubscribe<EvbevioProtokolMsgResponse>(this, MessageCenterMsgs.ResponsePacketParsed.ToString());
        }

        void OnSave(object sender, EventArgs e)
        {
        }

        void OnCloseButtonTapped(object sender, EventArgs e)
        {
            CloseAll();
        }
        protected override bool OnBackgroundClicked()
        {
            return false; // return true if you want to close the page when user clicks outside of it
        }
        void CloseAll()
        {
            Rutine.CloseAllPopups();
        }

        void OnCancel(object sender, EventArgs e)
        {
            // Cancelling clears the credentials on the device, so the next appearance treats it as
            // unconfigured and applies defaults again.
            _selectedDevice.MqttBrokerUsername = "";
            _selectedDevice.MqttBrokerPassword = "";
            CloseAll();
        }

        async Task ConfigureMqttUser()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                progressBar.IsVisible = true;
                lblStatus.Text = StringResources.FirmwareUpgradeInProgressTitle;
                lblStatus.IsVisible = true;
            });


            // The user is built from the credentials already stored on the device, not from fresh
            // values.
            MqttBrokerUser newUser = new MqttBrokerUser()
            {
                user_id = _selectedDevice.MqttBrokerUsername,
                password = _selectedDevice.MqttBrokerPassword
            };
            MQTT_BROKER_RESPONSE_CODE result = MQTT_BROKER_RESPONSE_CODE.UNKNOWN_ERROR;

            // Checks again, so a name registered since the check in OnAppearing is reported as
            // ALREADY_EXISTS instead of being created.
            _mqttUsernameExist = await _brokerApi.CheckIfUserExistAsync(_selectedDevice.MqttBrokerUsername);
            if (_mqttUsernameExist)
            {   //username already exists
                result = MQTT_BROKER_RESPONSE_CODE.ALREADY_EXISTS;
            }
            else
            {
                // ACL permissions are set only after creation succeeds, and their result replaces
                // the creation result, so SAVE_SUCCESS below means both steps succeeded.
                result = await _brokerApi.CreateNewUserAsync(newUser);
                if (result == MQTT_BROKER_RESPONSE_CODE.SAVE_SUCCESS)
                    result = await _brokerApi.SetupUserAclPermissionsAsync(newUser, _selectedDevice.MqttClientID);
            }

            if (result == MQTT_BROKER_RESPONSE_CODE.SAVE_SUCCESS)
            {
                // Only a fully registered broker user is sent to the device; the device's reply
                // comes back through the MessagingCenter handler.
                DataController.sendMessage_SetMqttInfo(_selectedDevice.MqttBrokerUsername, _selectedDevice.MqttBrokerPassword, _selectedDevice.MqttBrokerUrl, _selectedDevice.MqttBrokerPort);

                DateTime timeout = DateTime.Now;
                // Polls every 100 ms. Example: with no reply, about 100 iterations pass, the 10
                // seconds run out, _gatewaySaveSuccess stays false, and result becomes
                // UNKNOWN_ERROR.
                while (!_gatewaySaveSuccess && !_ioUnitSaveError && (DateTime.Now - timeout).TotalSeconds < 10)
                    await Task.Delay(100);

                if (_gatewaySaveSuccess)
                {
                    // Wi-Fi setup is offered only when the gateway connection status is still
                    // UNKNOWN.
                    if (_selectedDevice.Gateway_ConnectionStatus == GATEWAY_CONNECTION_STATUS.UNKNOWN)
                    {
                        WifiConfiguration = await DisplayAlert(StringResources.DialogWarningTitle, 
                            StringResources.DialogConfigureWifiGW, 
                            StringResources.DialogConfirmButtonText, 
                            StringResources.DialogCloseButtonText);
                        if (WifiConfiguration)
                        {
                            // Confirming closes every popup without awaiting it; WifiConfiguration
                            // stays true so the status update below is skipped.
                            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(true);
                        }

                    }
                }
                else
                    result = MQTT_BROKER_RESPONSE_CODE.UNKNOWN_ERROR;
                // The device list is saved whether or not the device accepted the settings.
                DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();
            }

            // Maps the final result to the UI: a taken name is shown in red in the details label,
            // success persists the list again, and any other code shows the error status.
            if (!WifiConfiguration)
            {
                Device.BeginInvokeOnMainThread(() => {
                    switch (result)
                    {
                        case MQTT_BROKER_RESPONSE_CODE.ALREADY_EXISTS:
                            lblDetails.Text = StringResources.GatewayMqttUsernameExistLabel;
                            lblDetails.TextColor = Color.Red;
                            progressBar.IsVisible = false;
                            break;
                        case MQTT_BROKER_RESPONSE_CODE.SAVE_SUCCESS:
                            DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();
                            lblStatus.Text = StringResources.GatewayConfiguredSuccessLabel;
                            progressBar.IsVisible = false;
                            lblStatus.IsVisible = true;
                            lblDetails.IsVisible = false;
                            btnCancel.Text = StringResources.DialogCloseButtonText;
                            break;
                        default:
                            lblStatus.Text = StringResources.GatewayConfiguredErrorLabel;
                            lblStatus.TextColor = Color.Red;
                            progressBar.IsVisible = false;
                            lblStatus.IsVisible = true;
                            lblDetails.IsVisible = false;
                            btnCancel.Text = StringResources.DialogCloseButtonText;
                            break;
                    }
                });
            }
        }

    }
}
