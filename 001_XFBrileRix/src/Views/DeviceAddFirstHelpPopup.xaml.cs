/*
 * A popup help page shown before a device is added for the first time. Its buttons open a further
 * help popup, close every popup, or confirm, which also raises DoConnect for whoever subscribed.
 * ShowResponse reacts to a SET_USER_NAME reply by clearing _saving, closing popups and showing a
 * toast on the main thread; other message types are ignored.
 */
using System;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using XF_BrileRix.Common;
using Rg.Plugins.Popup.Pages;
namespace XF_BrileRix.Views
{
    /* Help page of first add
    */
    public partial class DeviceAddFirstHelpPopup : PopupPage
    {
        bool _saving = false;
        public event EventHandler DoConnect;
        public DeviceAddFirstHelpPopup()
        {
            InitializeComponent();
            IsAnimationEnabled = true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private void ShowResponse(EvbevioProtokolMsgResponse evbevioMsgReponse)
        {
            try
            {
                if (evbevioMsgReponse.msgType == Evbevio.MSG_TYPE.SET_USER_NAME)
                {
                    _saving = false;
                    string cmsg = "";
                    Rutine.CloseAllPopups();
                    // The toast is marshalled to the main thread because this may run off the UI
                    // thread.
                    Device.BeginInvokeOnMainThread(() => { Rutine.LongToast(cmsg); });
                }
            }
            catch (Exception exception)
            {
                Rutine.ShortToast(XF_BrileRix.Resources.StringResources.ErrorTextLabel + exception.Message);
                // Errors are shown briefly to the user and also reported to App Center.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
            }
        }

        void OnHelp(object sender, EventArgs e)
        {
            HelpPopup hp = new HelpPopup(2);
            PopupNavigation.Instance.PushAsync(hp);
        }

        void OnConfirm(object sender, EventArgs e)
        {
            // Disabling the button stops a second tap from raising DoConnect twice.
            btnConfirm.IsEnabled = false;
            Rutine.CloseAllPopups();
            DoConnect?.Invoke(sender, e);
        }

        void OnCloseButtonTapped(object sender, EventArgs e)
        {
            Rutine.CloseAllPopups();
        }

        // Invoked when a popup is closed by clicking on the button outside of a popup.
        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the popup open when the background is tapped.
            return false;
        }

    }
}
