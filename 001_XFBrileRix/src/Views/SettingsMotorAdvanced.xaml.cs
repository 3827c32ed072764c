/*
 * Lets the user edit the motorized handle settings of the connected door device and send them to
 * it. The page binds to the connected device object, so edits in the view change that object in
 * place. The constructor requests the current handle info, and while the page is visible a
 * MessagingCenter subscription shows a toast when a get or set handle response is parsed. Saving
 * reads the bound values, sends them and stores the device list locally. SystemSettings.Init is
 * set in the constructor and cleared in Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Data.Common;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using XF_BrileRix.Common;
using XF_BrileRix.Resources;
using Device = Xamarin.Forms.Device;

using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace XF_BrileRix.Views
{
    public partial class SettingsMotorAdvanced : ContentPage, IDisposable
    {




        KeycodeLengthChangePopup _keycodeLengthPopup;


        public SettingsMotorAdvanced()
        {

            DataController.SystemSettings.Init = true;
            NavigationPage.SetHasNavigationBar(this, false);
            // The bound device is the same object the save handler reads, so values edited in the
            // view are the ones that get sent.
            BindingContext = DataController.ReaderConnection.ConnectedDoorDevice;

            InitializeComponent();

            // Get device info

            DataController.sendMessage_GetMotorHandleInfo();
        }

        protected override void OnAppearing()
        {

            base.OnAppearing();
            // Subscribed here and removed in OnDisappearing, so responses are handled only while
            // the page is on screen.
            MessagingCenter.Subscribe<EvbevioProtokolMsgResponse>(this, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString() ,
                (evbevioMsgResponse) =>
                {
                    // Responses without parsed content are ignored.
                    if (evbevioMsgResponse.parsedResponse != null)
                    {

                        try
                        {

                            var requestPacket = DataController.RequestList.FirstOrDefault(x => x.Header?.SessionID == evbevioMsgResponse.SessionID);


                            // Only the two motor-handle message types give feedback; any other
                            // response type is passed over.
                            switch (evbevioMsgResponse.msgType)
                            {
                                case Evbevio.MSG_TYPE.SET_MOTOR_HANDLE_INFO:
                                {
                                    Rutine.LongToast("Nastavitve shranjene"); break;
                                }


                                case Evbevio.MSG_TYPE.GET_MOTOR_HANDLE_INFO:
                                {
                                    Rutine.LongToast("Nastavitve prebrane"); break;
                                }


                                default: break;

                            }



                        }
                        catch (Exception ex) { Rutine.LongToast(StringResources.ErrorTextLabel+ex.Message); Crashes.TrackError(ex); }


                    }


                },null);

        }

        protected override void OnDisappearing()
        {
            
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<EvbevioProtokolMsgResponse>(this, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString());

        }

        public void Dispose()
        {
            DataController.SystemSettings.Init = false;
            
        }

        private void btnSaveMotorSettings_OnClicked(object sender, EventArgs e)
        {



            var connectedDoorDevice = DataController.ReaderConnection.ConnectedDoorDevice;

            // Without a connected device there is nothing to send or save, so the user is warned
            // and the handler stops.
            if (connectedDoorDevice == null)
            {
                DisplayAlert(StringResources.DialogWarningTitle, StringResources.FingerprintReaderDisconnected, StringResources.DialogButtonOKText);
                return;
            }

            int motorCloseOffset = connectedDoorDevice.MotorHandleCloseOffset;
            // Negative offsets become their one-byte two's-complement value, e.g. -5 gives 255 +
            // (-5) + 1 = 251; zero and positive values are sent unchanged.
            if (motorCloseOffset < 0)
                motorCloseOffset = 255 + motorCloseOffset + 1;
            
            DataController.sendMessage_SetMotorHandleInfo(connectedDoorDevice.MotorHandleLed1,connectedDoorDevice.MotorHandleLed2,connectedDoorDevice.MotorHandleMSteps, motorCloseOffset, connectedDoorDevice.MotorHandleCloseDelayMs);

            // save to file
            DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();

            // This toast confirms only that the message was sent; the device's reply triggers the
            // separate toast in the response handler.
            Rutine.LongToast("Nastavitve motoriziranega ročaja poslane");
            

        }

    }
}
