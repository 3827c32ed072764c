/*
 * Shows a popup that waits for the user to cancel or confirm and stores that choice in Result.
 * Each button handler sets Result, then closes the topmost popup on the main thread.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace XF_BrileRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoWifiPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        private AuthenticationItem _authItem;

        public enum ResultType
        {
            None,
            Canceled,
            OK,
        }

        public event EventHandler UserSelected;
        /// <summary>
        /// Stays None until OnCancel or OnConfirm runs, so None means the popup closed without a
        /// button choice.
        /// </summary>
        public ResultType Result;

        public NoWifiPopup()
        {
            InitializeComponent();
            this.IsAnimationEnabled = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the popup open when the backdrop is tapped, so only the
            // buttons dismiss it.
            return false;
        }

        void OnCancel(object sender, EventArgs e)
        {
            Result = ResultType.Canceled;

            Device.BeginInvokeOnMainThread(() =>
            {
                // Skips the pop when the popup stack is empty; otherwise it removes whichever
                // popup is on top.
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    PopupNavigation.Instance.PopAsync(true);
                    GC.Collect();
                }
            });
        }

        void OnConfirm(object sender, EventArgs e)
        {
            Result = ResultType.OK;

            Device.BeginInvokeOnMainThread(() =>
            {
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    PopupNavigation.Instance.PopAsync(true);
                    GC.Collect();
                }
            });
        }

    } 
}
