/*
 * Shows a help popup that offers video guides and a PDF manual. Each video button closes every
 * open popup, then on the main thread clears the reader connection's connected door device and
 * opens a video player popup with a link hash from the string resources. The cancel button and
 * background taps share one close handler.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XF_BrileRix.Common;
using XF_BrileRix.Resources;

namespace XF_BrileRix.Views
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpPopup : PopupPage
    {
        private int _menuType { get; set; }

        public HelpPopup(int menuType)
        {
            InitializeComponent();

            _menuType = menuType;

            // Menu type 1 shows the first video button and hides the third. Type 2 hides the first
            // two and shows the third. Any other value keeps the visibility set in the XAML.
            switch (_menuType)
            {
                case 1:
                    btnVideoHelp1.IsVisible = true;
                    btnVideoHelp3.IsVisible = false;
                    break;
                case 2:
                    btnVideoHelp1.IsVisible = false;
                    btnVideoHelp2.IsVisible = false;
                    btnVideoHelp3.IsVisible = true;
                    break;

            }
        }

        void OnCloseButtonTapped(object sender, EventArgs e)
        {
            Rutine.CloseAllPopups();
        }

        protected override bool OnBackgroundClicked()
        {
            OnCloseButtonTapped(this, null);
            // The popups are already closed by the handler, so returning false stops the page's
            // own background close from running as well.
            return false;
        }

        void OnCancel(object sender, EventArgs e)
        {
            OnCloseButtonTapped(sender, e);
        }


        private void btnVideoHelp1_Clicked(object sender, EventArgs e)
        {
            Rutine.CloseAllPopups();

            // The new popup is queued on the main thread, so it is pushed after the close request
            // has been issued.
            Device.BeginInvokeOnMainThread(() =>
                            {
                                DataController.ReaderConnection.ConnectedDoorDevice = null;

                                var popup = new VideoPlayerPopup(StringResources.HelpVideoLinkHash_FirstUsage);
                                PopupNavigation.Instance.PushAsync(popup);
                            });
        }

        private void btnVideoHelp2_Clicked(object sender, EventArgs e)
        {
            Rutine.CloseAllPopups();

            Device.BeginInvokeOnMainThread(() =>
                            {
                                DataController.ReaderConnection.ConnectedDoorDevice = null;

                                string playerUrl = StringResources.HelpVideoLinkHash_AddNfcAndroid;

                                // iOS gets the iPhone video. Every other platform gets the Android
                                // one.
                                if(Xamarin.Essentials.DeviceInfo.Platform == DevicePlatform.iOS)
                                    playerUrl = StringResources.HelpVideoLinkHash_AddNfcIPhone;

                                var popup = new VideoPlayerPopup(playerUrl);

                                PopupNavigation.Instance.PushAsync(popup);
                            });
        }

        private void btnVideoHelp3_Clicked(object sender, EventArgs e)
        {
            Rutine.CloseAllPopups();

            Device.BeginInvokeOnMainThread(() =>
                            {
                                DataController.ReaderConnection.ConnectedDoorDevice = null;

                                var popup = new VideoPlayerPopup(StringResources.HelpVideoLinkHash_ConnectPhone);

                                PopupNavigation.Instance.PushAsync(popup);
                            });
        }

        private void btnPdfHelp_Clicked(object sender, EventArgs e)
        {
            Rutine.CloseAllPopups();
            // The manual opens outside the app. The file name from the resources is appended to a
            // fixed path.
            Device.OpenUri(new Uri($"https://www.manuals-portal.example/wp-content/uploads/{StringResources.HelpFullManualPdfUrl}"));
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            GC.Collect();
        }
    }
}
