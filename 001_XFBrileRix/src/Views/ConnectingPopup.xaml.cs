/*
 * Shows a popup telling the user the app is connecting to a given door device, with the device
 * name under the status text. Cancelling or tapping the close button both follow the same path:
 * stop listening for Wi-Fi connection-state messages, stop the app's Wi-Fi connection, then close
 * every open popup.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using XF_BrileRix.Common;
using XF_BrileRix.Resources;

using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;

namespace XF_BrileRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectingPopup : PopupPage
    {
        private BrilerixDoorDevice _device;
        /// <summary>
        /// Only its navigation stack is read, to check which page is on top.
        /// </summary>
        private readonly ContentPage _parent;

        #region Public Methods
        public ConnectingPopup(BrilerixDoorDevice device, ContentPage parent)
        {
            InitializeComponent();
            _parent = parent;
            // The device name goes on its own line below the localized connecting text.
            lblStatus.Text = StringResources.ConnectingToDeviceText + Environment.NewLine + device.Name;
            IsAnimationEnabled = true;
            this._device = device;
        }
        #endregion

        #region Overriden Functions
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private bool PageTypeIsAlreadyAtTopOfStack(Type typeofPageAppearing)
        {
            var stackValues = _parent.Navigation.NavigationStack;
            // The last stack entry is the top page, so the stack must not be empty.
            return ((stackValues[stackValues.Count - 1].GetType() == typeofPageAppearing));
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        #endregion

        #region Event Handlers

        private void OnCancel(object sender, EventArgs e)
        {
            // Connection work stops before the popups close.
            StopConnectionManagers();
            Rutine.CloseAllPopups();
        }

        #endregion


        #region Backgroung CLicked Events
        private void OnCloseButtonTapped(object sender, EventArgs e)
        {
            StopConnectionManagers();
            Rutine.CloseAllPopups();
        }
        private void StopConnectionManagers()
        {
            // Unsubscribing needs the same sender type and message name that were used to
            // subscribe.
            Xamarin.Forms.MessagingCenter.Unsubscribe<ConnectionViewModel>(this, Evbevio.MessageCenterMsgs.WifiConnectionState.ToString());
            ((App)App.Current).StopWifiConnection();
        }
        #endregion
    }
}
