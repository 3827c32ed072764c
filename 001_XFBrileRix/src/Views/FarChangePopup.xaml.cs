/*
 * Popup page that, on confirm, writes the FAR_1_100000 level into the shared DataController system
 * settings and sets Init, then closes every open popup. The close button also closes all popups,
 * and taps on the background never close it. ShowResponse reacts only to SET_USER_NAME replies by
 * clearing the saving flag, closing popups and showing a toast.
 */
using Newtonsoft.Json;
using Plugin.BLE.Abstractions;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static XF_BrileRix.Evbevio;
using XF_BrileRix.Common;
using XF_BrileRix.Resources;
using XF_BrileRix.Controls;
using Rg.Plugins.Popup.Pages;

namespace XF_BrileRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FarChangePopup : PopupPage
    {
        bool _saving = false;
        int _originalSelectedIndex;
        public FarChangePopup()
        {
            InitializeComponent();

            // Lets the popup library animate the page as it opens and closes.
            IsAnimationEnabled = true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        // Called when Page goes to background
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }


        private void ShowResponse(EvbevioProtokolMsgResponse evbevioMsgReponse)
        {
            try
            {
                // 수신된값...
                if (evbevioMsgReponse.msgType == MSG_TYPE.SET_USER_NAME)
                {
                    this._saving = false;
                    var msgText = "";

                    // Close popup
                    Rutine.CloseAllPopups();

                    // 설정 실패시 메시지
                    Rutine.LongToast(msgText);
                }
            }
            catch (Exception e)
            {
                // Any failure while handling a reply is shown as a short toast and also reported
                // to App Center Crashes.
                Rutine.ShortToast(XF_BrileRix.Resources.StringResources.ErrorTextLabel + e.Message);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            finally
            {
            }
        }

        void OnConfirm(object sender, EventArgs e)
        {
            // The button stays disabled while the settings are written and the popups are closed,
            // and is re-enabled afterwards.
            btnConfirm.IsEnabled = false;


            // The value is always the same level, because the page offers no choice.
            DataController.SystemSettings.FPFAR = FAR_LEVEL.FAR_1_100000;
            DataController.SystemSettings.Init = true;

            Rutine.CloseAllPopups();
            btnConfirm.IsEnabled = true;
        }

        void OnCloseButtonTapped(object sender, EventArgs e)
        {
            Rutine.CloseAllPopups();
        }

        protected override bool OnBackgroundClicked()
        {
            // Return false if you don't want to close this popup page when a background of the popup page is clicked
            return false;
        }
    }
}
