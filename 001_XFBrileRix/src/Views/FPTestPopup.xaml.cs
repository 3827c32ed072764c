/*
 * Shows a fingerprint image fetched from the reader. Start disables itself and asks DataController
 * for a new image. While the page is visible, it listens for parsed GET_FP_IMAGE responses. It
 * keeps the image only when the hex command field equals 1 and image bytes are present. It then
 * updates the status, re-enables Start and redraws on the main thread.
 */
using System;
using System.IO;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XF_BrileRix.Common;
using XF_BrileRix.Resources;

namespace XF_BrileRix.Views.ModalDialog
{
    /// <summary>
    /// Fingerprint test: asks the reader for the image of the next finger on its sensor (GET_FP_IMAGE) and shows it.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FPTestPopup : PopupPage
    {
        private byte[] _image;

        public FPTestPopup()
        {
            InitializeComponent();

            IsAnimationEnabled = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            MessagingCenter.Subscribe<EvbevioProtokolMsgResponse>(this, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString(), response =>
            {
                if (response.msgType != Evbevio.MSG_TYPE.GET_FP_IMAGE || !(response.parsedResponse is C_MsgsManager.C_GetFPImage_Response msg))
                    return;

                // The command is read as hex: "01" keeps the bytes, while "00" clears the image so
                // the failure text shows.
                _image = Convert.ToInt32("0x" + msg.data_cmd, 16) == 1 && msg.data_image?.Length > 0 ? msg.data_image : null;
                Device.BeginInvokeOnMainThread(() =>
                {
                    lblStatus.Text = _image != null ? StringResources.FPYourFpLabel : StringResources.FPLoadingFailedLabel;
                    btnStart.IsEnabled = true;
                    Redraw();
                });
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<EvbevioProtokolMsgResponse>(this, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString());
        }

        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps a background tap from closing the popup.
            return false;
        }

        public void Redraw()
        {
            // The local copy fixes the bytes that the lazily called stream factory reads, even if
            // a later response replaces _image.
            var image = _image;
            imgFingerprint.Source = image == null ? null : ImageSource.FromStream(() => new MemoryStream(image));
        }

        private void OnStart(object sender, EventArgs e)
        {
            btnStart.IsEnabled = false;
            lblStatus.Text = StringResources.FPPlaceFpOnSensorLabel;
            DataController.callGetFpImage(Evbevio.FP_IMAGE.GET_NEW_IMAGE);
        }

        private void OnClose(object sender, EventArgs e)
        {
            // A disabled Start means a request is still pending, so the reader is told to cancel
            // it.
            if (!btnStart.IsEnabled)
                DataController.callGetFpImage(Evbevio.FP_IMAGE.CANCEL);
            Rutine.CloseAllPopups();
        }
    }
}
