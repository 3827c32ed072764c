/*
 * Lets the user save gateway relay timing for the currently connected door device. The constructor
 * raises the shared Init flag and binds the page to that device. While the page is visible it
 * listens for parsed protocol responses. Save buttons send the device's relay times. Replies to
 * MQTT or gateway set requests become toasts, and on acceptance the local device list is saved.
 * Leaving the page unsubscribes and calls Dispose, which lowers Init again.
 */
using System;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XF_BrileRix.Common;
using XF_BrileRix.Resources;

using Evbevio;
using System.Linq;

namespace XF_BrileRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsGwRelay : ContentPage, IDisposable
    {
        public SettingsGwRelay()
        {
            // Init stays true while this page exists and is reset to false by Dispose when the
            // page disappears.
            DataController.SystemSettings.Init = true;
            NavigationPage.SetHasNavigationBar(this, false);
            // Set before InitializeComponent so the XAML bindings see the connected device; this
            // is null if no device is connected.
            BindingContext = DataController.ReaderConnection.ConnectedDoorDevice;
            InitializeComponent();

        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The subscription is keyed by this page and the message name, and OnDisappearing
            // removes it with the same key, so repeated appearances do not stack handlers.
            MessagingCenter.Subscribe<EvbevioProtokolMsgResponse>(this, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString(), (evbevioMsgResponse) =>
            {
                // Responses whose payload could not be parsed are ignored.
                if (evbevioMsgResponse.parsedResponse == null)
                {
                    return;
                }
                try
                {
                    var mes = DataController.RequestList.FirstOrDefault(x => x.Header?.SessionID == evbevioMsgResponse.SessionID);
                    switch (evbevioMsgResponse.msgType)
                    {
                        case MSG_TYPE.SET_MQTT_INFO:

                            C_MsgsManager.C_SetMQTTInfo_Response dd3 = (C_MsgsManager.C_SetMQTTInfo_Response)evbevioMsgResponse.parsedResponse;
                            // The data_cmd status is 0 for an unknown error, 1 for accepted and 2
                            // for rejected; any other value shows nothing. The data_err value is
                            // appended after "0x" as is, without converting it.
                            switch (Convert.ToInt16(dd3.data_cmd))
                            {
                                case 0:
                                    Rutine.LongToast("Rejected: unknown error: 0x" + dd3.data_err);
                                    break;
                                case 1:
                                    // The device list is stored locally only after the device
                                    // confirms the change.
                                    DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();
                                    Rutine.LongToast("Mqtt nastavitve shranjene");
                                    break;
                                case 2:
                                    Rutine.LongToast("Saving rejected: 0x" + dd3.data_err);
                                    break;
                            }
                            break;

                        case MSG_TYPE.SET_GATEWAY_INFO:
                            C_MsgsManager.C_SetGatewayInfo_Response gwInfo = (C_MsgsManager.C_SetGatewayInfo_Response)evbevioMsgResponse.parsedResponse;
                            switch (Convert.ToInt16(gwInfo.data_cmd))
                            {
                                case 0:
                                    Rutine.LongToast("Rejected: unknown error: 0x" + gwInfo.data_err);
                                    break;
                                case 1:
                                    DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();
                                    Rutine.LongToast("Gateway nastavitve shranjene");
                                    break;
                                case 2:
                                    Rutine.LongToast("Saving rejected: 0x" + gwInfo.data_err);
                                    break;
                            }
                            break;

                    }
                }
                catch (Exception ex)
                {
                    // Failed casts or handling errors are shown to the user and reported to App
                    // Center Crashes instead of escaping the message callback.
                    Rutine.LongToast(StringResources.ErrorTextLabel + ex.Message);
                    Crashes.TrackError(ex);
                }
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<EvbevioProtokolMsgResponse>(this, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString());
            // Clears the Init flag each time the page disappears.
            Dispose();
        }

        public void Dispose()
        {
            DataController.SystemSettings.Init = false;
        }



        void BtnSaveGatewaySettings_OnClicked(object sender, EventArgs e)
        {
            BrilerixDoorDevice device = DataController.ReaderConnection.ConnectedDoorDevice;
            // With no connected device nothing is sent, and a warning dialog is shown instead.
            if (device == null)
            {
                DisplayAlert(StringResources.DialogWarningTitle, StringResources.FingerprintReaderDisconnected, StringResources.DialogButtonOKText);
                return;
            }
            // Sends the relay times held on the bound device object, which the page may have
            // edited. The outcome arrives later as a SET_GATEWAY_INFO response handled in
            // OnAppearing.
            DataController.sendMessage_SetGatewayInfo(device.GatewayRelay1Time, device.GatewayRelay2Time);
        }

        void BtnSaveSettings_OnClicked(object sender, EventArgs e)
        {
            // The general save button takes the same path as the gateway save button.
            BtnSaveGatewaySettings_OnClicked(sender, e);
        }
    }
}
