/*
 * Shows a loading popup while the app's initial data loads, bound to
 * DataController.ReaderConnection. OnAppearing subscribes to four MessagingCenter messages sent
 * with an InitDataLoad sender, and OnDisappearing removes the same four. When loading finishes,
 * the popup stops a stopwatch and pops itself. An admin-mode-disabled message or a cancel tap
 * closes every popup. Two error messages only show alerts and leave the popup open.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XF_BrileRix.Common;
using XF_BrileRix.Messages;
using XF_BrileRix.Resources;

namespace XF_BrileRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingPopup : PopupPage
    {
        /// <summary>
        /// Set to true only by OnCancel in this code and never cleared here.
        /// </summary>
        public bool Canceled { get; set; }
        public LoadingPopup()
        {
            InitializeComponent();
            //Animation popup
            IsAnimationEnabled = false;

            //Bind data
            BindingContext = DataController.ReaderConnection;
            // The debug label is always hidden by the constructor.
            lblDebugOutput.IsVisible = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            //Subscribe to Message center => init data loaded
            MessagingCenter.Subscribe<InitDataLoad>(this, Evbevio.MessageCenterMsgs.InitDataLoad.ToString(), (InitDataLoad data) =>
            {
                // Stops DataController.InitloadSW when loading completes, before the popup closes.
                DataController.InitloadSW.Stop();
                // MessagingCenter runs handlers on the sender's thread, so popup and alert calls
                // are moved to the main thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Pops the top popup without animation, matching IsAnimationEnabled = false.
                    await PopupNavigation.Instance.PopAsync(false);
                });
            });

            //Subscribe to Message center => admin mode disabled
            MessagingCenter.Subscribe<InitDataLoad>(this, Evbevio.MessageCenterMsgs.AdminModeDisabled.ToString(), (InitDataLoad data) =>
            {
                // Closes all popups, not just this one, and unlike the other handlers it is not
                // marshalled to the main thread.
                Rutine.CloseAllPopups();
            });

            //Subscribe to Message center => bt gateway could not connected
            MessagingCenter.Subscribe<InitDataLoad>(this, Evbevio.MessageCenterMsgs.StopScanBTDevices.ToString(), (evbevioMsgReponse) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Reached from the StopScanBTDevices message; the popup stays open after the
                    // alert.
                    DisplayAlert(StringResources.DialogWarningTitle, StringResources.AddAdminImeiErrorText, StringResources.DialogButtonOKText);
                });
            });

            //Subscribe to Message center => gateway communication error
            MessagingCenter.Subscribe<InitDataLoad>(this, Evbevio.MessageCenterMsgs.GatewayComError.ToString(), (evbevioMsgReponse) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert(StringResources.DialogWarningTitle, StringResources.GatewayComErrorDialog, StringResources.DialogButtonOKText);
                });
            });
        }

        /// <summary>
        /// Unsubscribing needs the same sender type and message key as the subscription, otherwise
        /// handlers stay registered and repeated appearances add duplicates.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            //Unsubscribe message center
            //Unsubscribe => init data loaded
            MessagingCenter.Unsubscribe<InitDataLoad>(this, Evbevio.MessageCenterMsgs.InitDataLoad.ToString());

            //Unsubscribe => admin mode disabled
            MessagingCenter.Unsubscribe<InitDataLoad>(this, Evbevio.MessageCenterMsgs.AdminModeDisabled.ToString());

            //Unsubscribe => bt target device scanned
            MessagingCenter.Unsubscribe<InitDataLoad>(this, Evbevio.MessageCenterMsgs.StopScanBTDevices.ToString());

            //Unsubscribe => gateway communication error
            MessagingCenter.Unsubscribe<InitDataLoad>(this, Evbevio.MessageCenterMsgs.GatewayComError.ToString());
        }

        void OnCancel(object sender, System.EventArgs e)
        {
            // The flag is set before closing so it is already true while the popup is dismissed.
            Canceled = true;
            Rutine.CloseAllPopups();
        }

        /// <summary>
        /// Removes subscriptions keyed on a ConnectionViewModel sender, which are separate from the
        /// InitDataLoad ones handled in OnDisappearing.
        /// </summary>
        void StopConnectionManagers()
        {
            //Remove the message center subscription
            MessagingCenter.Unsubscribe<ConnectionViewModel>(this, Evbevio.MessageCenterMsgs.StopWIFIManager.ToString());
            MessagingCenter.Unsubscribe<ConnectionViewModel>(this, Evbevio.MessageCenterMsgs.StopBTManager.ToString());
        }
    }
}
