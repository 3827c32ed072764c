/*
 * A Xamarin.Forms settings page whose bindings read the shared DataController.SystemSettings
 * object. It opens a device-info page, shows a popup for changing the keycode length, and fires a
 * free-entrance call. After that call the button stays locked for three seconds. The popup field
 * ensures only one popup is opened at a time: a tap opens it, and its Disappearing event clears
 * the field again. Toggling the switch while the settings are not initialised pops the page off
 * the navigation stack.
 */
using Newtonsoft.Json;
using System;
using System.Threading;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XF_BrileRix.Common;

namespace XF_BrileRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsUI : ContentPage
    {
        /// <summary>
        /// Non-null while the popup is showing, so further taps on the button do nothing until
        /// Disappearing resets it.
        /// </summary>
        private KeycodeLengthChangePopup _keycodeLengthPopup;

        public SettingsUI()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            BindingContext = DataController.SystemSettings;

            InitializeComponent();
            this.SectionCurDateTime.IsVisible = true;
            this.debugTools.IsVisible = false;
        }
                
        private void ShowResposne(EvbevioProtokolMsgResponse evbevioMsgReponse)
        {
        }

        private void AutoTest_OnClicked(object sender, EventArgs e)
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private void btnAboutDevice_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new DeviceInfo(), false);
        }
                
        private void btnSetKeycodeLength_OnClicked(object sender, EventArgs e)
        {
            if (_keycodeLengthPopup is null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Subscribing before the push ensures the field is cleared however the popup
                    // is dismissed.
                    _keycodeLengthPopup = new KeycodeLengthChangePopup();
                    _keycodeLengthPopup.Disappearing += _keycodeLengthPopup_Disappearing;
                    PopupNavigation.Instance.PushAsync(_keycodeLengthPopup);
                });
            }
        }

        private void _keycodeLengthPopup_Disappearing(object sender, EventArgs e)
        {
            _keycodeLengthPopup = null;
        }

        private void BFreeEntranceTest_OnClicked(object sender, EventArgs e)
        {
            // The colour is saved so the button can be restored after the red lockout.
            var originalColor = bFreeEntranceTest.BackgroundColor;
            bFreeEntranceTest.IsEnabled = false;
            bFreeEntranceTest.BackgroundColor = Color.Red;
            DataController.CallSetFreeEntrance();
            Rutine.ShortToast("Success: CallSetFreeEntrance");
            // Waits 3000 ms off the UI thread, then restores the button on the main thread.
            Task.Run(() =>
            {
                Thread.Sleep(3000);
                Device.BeginInvokeOnMainThread(() =>
                {
                    bFreeEntranceTest.IsEnabled = true;
                    bFreeEntranceTest.BackgroundColor = originalColor;
                });
            });
        }

        private void Switch_OnToggled(object sender, ToggledEventArgs e)
        {
            // When Init is false, any toggle leaves this page.
            if (!DataController.SystemSettings.Init)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PopAsync();
                });
            }
        }
    }
}
