/*
 * A settings page that sends the connected door device's gateway and MQTT values to the device as
 * protocol messages and reacts to the parsed replies. While the page is shown it listens for
 * ResponsePacketParsed messages. When a SET_GATEWAY_INFO reply is accepted, the handler sends the
 * MQTT values next, so one gateway save leads into an MQTT save.
 * DataController.SystemSettings.Init is set while the page exists and cleared by Dispose, which
 * OnDisappearing calls after unsubscribing. The values sent are read from ConnectedDoorDevice,
 * which is also the page's binding context, at the moment of each click.
 */
using System;

namespace XF_BrileRix.Views
{
    using Common;
    using Newtonsoft.Json;
    using Resources;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class SettingsMqtt : ContentPage, IDisposable
    {
        /// <summary>
        /// Sets the Init flag and binding context before InitializeComponent, so bindings resolve
        /// against the connected door device as the page loads.
        /// </summary>
        public SettingsMqtt()
        {
            DataController.SystemSettings.Init = true;
            NavigationPage.SetHasNavigationBar(this, false);
            BindingContext = DataController.ReaderConnection.ConnectedDoorDevice;
            InitializeComponent();
            btnAdvancedSettings.IsVisible = false;
            btnAdvancedSettings.IsVisible = true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A null source means messages from any sender are handled. This subscription is
            // paired with the Unsubscribe in OnDisappearing, so the handler runs only while the
            // page is on screen.
            MessagingCenter.Subscribe<EvbevioProtokolMsgResponse>(this, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString(), (evbevioMsgResponse) =>
            {
                // Replies that have no parsed payload are ignored.
                if (evbevioMsgResponse.parsedResponse == null) return;
                try
                {
                    var request = DataController.RequestList.FirstOrDefault(x => x.Header?.SessionID == evbevioMsgResponse.SessionID);
                    switch (evbevioMsgResponse.msgType)
                    {
                        case Evbevio.MSG_TYPE.SET_GATEWAY_INFO:
                            {
                                var responseMsg = (C_MsgsManager.C_SetGatewayInfo_Response)evbevioMsgResponse.parsedResponse;

                                // data_cmd codes are 0 for unknown error, 1 for accepted and 2 for
                                // rejected. Any other value matches no case and produces no
                                // feedback.
                                switch (Convert.ToInt16(responseMsg.data_cmd))
                                {
                                    case 0: Rutine.LongToast($"Rejected: unknown error: 0x{responseMsg.data_err}"); break;
                                    case 1:
                                        // Sends the MQTT values with null event args once the
                                        // gateway save is accepted. Their reply comes back as
                                        // SET_MQTT_INFO and is handled by the case below.
                                        BtnSaveMqttSettings_OnClicked(this, null);
                                        DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();
                                        Rutine.ShortToast(StringResources.GatewaySettingsSavedToast);
                                        break;
                                    case 2: Rutine.LongToast($"Saving rejected: 0x{responseMsg.data_err}"); break;
                                }
                            }
                            break;
                        case Evbevio.MSG_TYPE.SET_MQTT_INFO:
                            {
                                var responseMsg = (C_MsgsManager.C_SetMQTTInfo_Response)evbevioMsgResponse.parsedResponse;

                                switch (Convert.ToInt16(responseMsg.data_cmd))
                                {
                                    case 0: Rutine.LongToast($"Rejected: unknown error: 0x{responseMsg.data_err}"); break;
                                    case 1: 
                                        DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();
                                        Rutine.ShortToast(StringResources.GatewayMqttSettingsSavedToast);
                                        break;
                                    case 2: Rutine.LongToast($"Saving rejected: 0x{responseMsg.data_err}"); break;
                                }
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Catches any failure, such as a cast error when parsedResponse does not match
                    // msgType. It shows the message as a toast and reports it to App Center.
                    Rutine.LongToast($"{StringResources.ErrorTextLabel}{ex.Message}");
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                }
                return;
            }, null);
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<EvbevioProtokolMsgResponse>(this, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString());
            // Dispose is called here only to clear the Init flag set by the constructor.
            Dispose();
        }
        #region IDisposable Support
        public void Dispose()
        {
            DataController.SystemSettings.Init = false;
        }
        #endregion
        /// <summary>
        /// async void handler that needs a connected device, or it shows an alert instead. It sends
        /// the seven gateway fields and saves the device list locally without waiting for the
        /// reply; an accepted reply saves the list again.
        /// </summary>
        private async void BtnSaveGatewaySettings_OnClicked(object sender, EventArgs e)
        {
            var connectedDoorDevice = DataController.ReaderConnection.ConnectedDoorDevice;
            if (connectedDoorDevice == null)
            {
                await DisplayAlert(StringResources.DialogWarningTitle, StringResources.FingerprintReaderDisconnected, StringResources.DialogButtonOKText);
                return;
            }
            DataController.sendMessage_SetGatewayInfo(connectedDoorDevice.Gateway_AP_SSID, connectedDoorDevice.Gateway_AP_Password,
                connectedDoorDevice.Gateway_Connection, connectedDoorDevice.Gateway_ConnectMode, connectedDoorDevice.Gateway_NTP, connectedDoorDevice.GatewayRelay1Time, connectedDoorDevice.GatewayRelay2Time);
            DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();
        }
        /// <summary>
        /// Mirrors the gateway save for the eight MQTT fields. It is also called directly by the
        /// reply handler after a gateway save is accepted.
        /// </summary>
        private async void BtnSaveMqttSettings_OnClicked(object sender, EventArgs e)
        {
            var connectedDoorDevice = DataController.ReaderConnection.ConnectedDoorDevice;
            if (connectedDoorDevice == null)
            {
                await DisplayAlert(StringResources.DialogWarningTitle, StringResources.FingerprintReaderDisconnected, StringResources.DialogButtonOKText);
                return;
            }
            DataController.sendMessage_SetMqttInfo(connectedDoorDevice.MqttBrokerUsername, connectedDoorDevice.MqttBrokerPassword,
                connectedDoorDevice.MqttBrokerUrl, connectedDoorDevice.MqttBrokerPort, connectedDoorDevice.MqttClientID,
                connectedDoorDevice.MqttUserStatus, connectedDoorDevice.MqttEncryptionF, connectedDoorDevice.MqttEncryptionU);
            DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();
       
        }
        /// <summary>
        /// Sends the MQTT reset and clears the local broker fields right away. It then sends the
        /// gateway reset and waits two seconds before clearing the gateway fields and restoring the
        /// connection, connect mode and NTP enums.
        /// </summary>
        private async void BtnFactoryReset_OnClicked(object sender, EventArgs e)
        {
            var doorDevice = DataController.ReaderConnection.ConnectedDoorDevice;
            if (doorDevice == null)
            {
                await DisplayAlert(StringResources.DialogWarningTitle, StringResources.FingerprintReaderDisconnected, StringResources.DialogButtonOKText);
                return;
            }

            DataController.sendMessage_SetMqttInfoFactoryReset();
            doorDevice.MqttBrokerPassword = "";
            doorDevice.MqttBrokerUrl = "";
            doorDevice.MqttBrokerPort = 0;
            doorDevice.MqttClientID = "";
            Rutine.ShortToast("MQTT reset zahtevan");
            DataController.sendMessage_SetGatewayInfoFactoryReset();
            await Task.Delay(2000);
           
            doorDevice.Gateway_AP_SSID = "";
            doorDevice.Gateway_AP_Password = "";
            doorDevice.Gateway_Connection = Evbevio.GATEWAY_CONNECTION.PRIORITY_WIFI;
            doorDevice.Gateway_ConnectMode = Evbevio.GATEWAY_CONNECT.CONNECT;
            doorDevice.Gateway_NTP = Evbevio.GATEWAY_NTP.OFF;
            Rutine.ShortToast("Gateway reset zahtevan");
        }
        /// <summary>
        /// Filters relay-time input to digits and one decimal separator, normalized to the current
        /// culture. Example: with a comma as separator, "1.5" becomes "1,5", while "1.5.2" reverts
        /// to the previous text.
        /// </summary>
        private void TxtGatewayRelayTime_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            Entry entry = (Entry)sender;
            // Detaches itself first so that assigning entry.Text inside this method does not call
            // the handler again.
            entry.TextChanged -= TxtGatewayRelayTime_OnTextChanged;
            try
            {
                char[] allowedChars = new char[] { '1', '2', '3', '4', '5', '6', '7', '8', '9', '0', ',', '.' };
                // Subtracting the length without '.' and ',' counts the separators. When
                // NewTextValue is null, the nullable comparison is false and neither branch runs.
                if (e.NewTextValue?.Length - e.NewTextValue?.Replace(".", string.Empty).Replace(",", string.Empty).Length == 1)
                {
                    entry.Text = e.NewTextValue.Replace(".", System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator).Replace(",", System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
                }
                else if (e.NewTextValue?.Length - e.NewTextValue?.Replace(".", string.Empty).Replace(",", string.Empty).Length > 1)
                {
                    entry.Text = e.OldTextValue;
                }
                foreach (char chr in entry.Text)
                {
                    // Any character outside the allowed set restores the old text and stops
                    // checking.
                    if (!allowedChars.Contains(chr))
                    {
                        entry.Text = e.OldTextValue;
                        return;
                    }
                }
            }
            finally
            {
                // Reattaches the handler on every path, including the early return above.
                entry.TextChanged += TxtGatewayRelayTime_OnTextChanged;
            }
        }
        /// <summary>
        /// Opens the relay settings page with animation.
        /// </summary>
        private void btnRelaySettings_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SettingsGwRelay(), true);
        }


      

        /// <summary>
        /// Opens the advanced MQTT settings page with animation.
        /// </summary>
        private void btnAdvancedSettings_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SettingsMqttAdvanced(), true);
        }

        private void BtnSaveSettings_OnClicked(object sender, EventArgs e)
        {
            // The single save button runs only the gateway save; the MQTT save follows when the
            // device accepts the gateway reply.
            BtnSaveGatewaySettings_OnClicked(sender, e);
        }
    }
}
