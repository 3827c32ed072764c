using Rg.Plugins.Popup.Services;
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Essentials;
using XF_BrileRix.Common;
using XF_BrileRix.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;



namespace XF_BrileRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsMqttAdvanced : ContentPage, IDisposable
    {
        KeycodeLengthChangePopup _keycodeLengthPopup;

        public SettingsMqttAdvanced()
        {
            DataController.SystemSettings.Init = true;
            NavigationPage.SetHasNavigationBar(this, false);

            BindingContext = DataController.ReaderConnection.ConnectedDoorDevice;
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            SubscribeMessageCenter();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            UnSubscribeMessageCenter();
        }

        private void SubscribeMessageCenter()
        {
            MessagingCenter.Subscribe<EvbevioProtokolMsgResponse>(this, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString(), ((evbevioMsgResponse) =>
            {
                if (evbevioMsgResponse.parsedResponse == null) return;

                try
                {
                    var request = DataController.RequestList.FirstOrDefault(x => x.Header?.SessionID == evbevioMsgResponse.SessionID);

                    switch (evbevioMsgResponse.msgType)
                    {
                        case Evbevio.MSG_TYPE.SET_MQTT_INFO:
                            {
                                var setMqttInfoResponse = (C_MsgsManager.C_SetMQTTInfo_Response)evbevioMsgResponse.parsedResponse;
                                switch (Convert.ToInt16(setMqttInfoResponse.data_cmd))
                                {
                                    case 0: /// Rejected
                                        Rutine.LongToast($"Rejected: unknown error: 0x{setMqttInfoResponse.data_err}");
                                        break;

                                    case 1: /// Approved
                                        DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();
                                        Rutine.LongToast($"Mqtt nastavitve shranjene");
                                        break;

                                    case 2:
                                        Rutine.LongToast($"Saving rejected: 0x{setMqttInfoResponse.data_err}");
                                        break;
                                }
                            }
                            break;

                        case Evbevio.MSG_TYPE.SET_GATEWAY_INFO:
                            {
                                var setGatewayInfoResponse = (C_MsgsManager.C_SetGatewayInfo_Response)evbevioMsgResponse.parsedResponse;
                                switch (Convert.ToInt16(setGatewayInfoResponse.data_cmd))
                                {
                                    case 0: //    Rejected
                                        Rutine.LongToast($"Rejected: unknown error: 0x{setGatewayInfoResponse.data_err}");
                                        break;

                                    case 1: //    Approved
                                        DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();
                                        Rutine.LongToast($"Gateway nastavitve shranjene");
                                        break;

                                    case 2:
                                        Rutine.LongToast($"Saving rejected: 0x{setGatewayInfoResponse.data_err}");
                                        break;
                                }
                            }
                            break;

                    }
                }
                catch (Exception ex)
                {
                    Rutine.LongToast(StringResources.ErrorTextLabel + ex.Message);
                    Crashes.TrackError(ex);
                }
            }));
        }

        private void UnSubscribeMessageCenter()
        {
            MessagingCenter.Unsubscribe<EvbevioProtokolMsgResponse>(this, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString());
        }

        public void Dispose()
        {
            DataController.SystemSettings.Init = false;
        }

        private void BtnSaveGatewaySettings_OnClicked(object sender, EventArgs e)
		{
            var dd = DataController.ReaderConnection.ConnectedDoorDevice;
			if (dd == null)
			{
                DisplayAlert(StringResources.DialogWarningTitle, StringResources.FingerprintReaderDisconnected, StringResources.DialogButtonOKText);
				return;
			}

			DataController.sendMessage_SetGatewayInfo(dd.Gateway_AP_SSID, dd.Gateway_AP_Password, dd.Gateway_Connection, dd.Gateway_ConnectMode, dd.Gateway_NTP, dd.GatewayRelay1Time, dd.GatewayRelay2Time);
            DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();
			Rutine.LongToast("Gateway nastavitve poslane");
        }


        private void BtnSaveMqttSettings_OnClicked(object sender, EventArgs e)
        {
            var dd = DataController.ReaderConnection.ConnectedDoorDevice;
            if (dd == null)
            {
                DisplayAlert(StringResources.DialogWarningTitle, StringResources.FingerprintReaderDisconnected, StringResources.DialogButtonOKText);
                return;
            }

            DataController.sendMessage_SetMqttInfo(dd.MqttBrokerUsername, dd.MqttBrokerPassword, dd.MqttBrokerUrl, dd.MqttBrokerPort, dd.MqttClientID, dd.MqttUserStatus, dd.MqttEncryptionF, dd.MqttEncryptionU);
            DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();
            Rutine.LongToast("MQTT nastavitve poslane");
        }

        private async void BtnFactoryReset_OnClicked(object sender, EventArgs e)
        {
            var doorDevice = DataController.ReaderConnection.ConnectedDoorDevice;
            if (doorDevice == null)
            {
                DisplayAlert(StringResources.DialogWarningTitle, StringResources.FingerprintReaderDisconnected, StringResources.DialogButtonOKText);
                return;
            }
            DataController.sendMessage_SetMqttInfoFactoryReset();
            doorDevice.MqttBrokerPassword = "";
            doorDevice.MqttBrokerUrl = "";
            doorDevice.MqttBrokerPort = 0;
            doorDevice.MqttClientID = "";
            Rutine.ShortToast("MQTT reset zahtevan");
            DataController.sendMessage_SetGatewayInfoFactoryReset();
            await System.Threading.Tasks.Task.Delay(2000);
            doorDevice.Gateway_AP_SSID = "";
            doorDevice.Gateway_AP_Password = "";
            doorDevice.Gateway_Connection = Evbevio.GATEWAY_CONNECTION.PRIORITY_WIFI;
            doorDevice.Gateway_ConnectMode = Evbevio.GATEWAY_CONNECT.CONNECT;
            doorDevice.Gateway_NTP = Evbevio.GATEWAY_NTP.OFF;
            Rutine.ShortToast("Gateway reset zahtevan");
        }

        private void TxtGatewayRelayTime_OnTextChanged(Object sender, TextChangedEventArgs e)
        {
            var _label = (Entry)sender;
            _label.TextChanged -= TxtGatewayRelayTime_OnTextChanged;

            try
            {
                char[] allowedCharacters = new char[]{
                        '1', '2', '3', '4', '5', '6', '7', '8', '9', '0'     // digits
                ,       ','     // decimal symbol for Slovenia
                ,       '.'     // decimal symbol for USA
                };

                if (e.NewTextValue?.Length - e.NewTextValue?.Replace(".", string.Empty).Replace(",", string.Empty).Length == 1)
                {
                    _label.Text = e.NewTextValue.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator).Replace(",", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
                }
                else if (e.NewTextValue?.Length - e.NewTextValue?.Replace(".", string.Empty).Replace(",", string.Empty).Length > 1)
                {
                    _label.Text = e.OldTextValue;
                }

                // this will ignore all non-digit and non-decimal separator text input
                foreach (var character in _label.Text)
                {
                    if (!allowedCharacters.Contains(character))
                    {
                        _label.Text = e.OldTextValue;
                        return;
                    }
                }
            }
            finally
            {
                _label.TextChanged += TxtGatewayRelayTime_OnTextChanged;
            }
        }
    }
}
