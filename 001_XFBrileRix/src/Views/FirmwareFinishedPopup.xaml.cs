/*
 * Shows a popup that records whether the user canceled or confirmed, then closes it by popping the
 * top page of the shared popup stack on the main thread. Callers read Result once the popup is
 * gone.
 */
using System;
using XF_BrileRix.Controls;
using XF_BrileRix.Resources;
using XF_BrileRix.Services;
using Rg.Plugins.Popup.Animations.Base;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.BLE.Abstractions.Contracts;

namespace XF_BrileRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FirmwareFinishedPopup : PopupPage
    {
        /// <summary>
        /// None stays in Result until one of the two button handlers runs.
        /// </summary>
        public enum ResultType
        {
            None,
            Canceled,
            OK
        }

        private AuthenticationItem _authItem;
        public ResultType Result = ResultType.None;

        public FirmwareFinishedPopup()
        {
            InitializeComponent();

            IsAnimationEnabled = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Returning false makes a background tap leave the popup open, so it closes only through
        /// the cancel or confirm handlers.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return false;
        }

        private void OnCancel(object sender, EventArgs e)
        {
            // Result is set before the close is queued, so it already holds the choice when the
            // popup leaves the stack.
            Result = ResultType.Canceled;
            Device.BeginInvokeOnMainThread(() =>
            {

                // The count check skips the pop when no popup is on the stack. PopAsync is not
                // awaited.
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    PopupNavigation.Instance.PopAsync();

                    GC.Collect();
                }
            });
        }

        public event System.EventHandler UserSelected;
        private void OnConfirm(object sender, EventArgs e)
        {
            Result = ResultType.OK;
            Device.BeginInvokeOnMainThread(() =>
            {

                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    PopupNavigation.Instance.PopAsync();

                    GC.Collect();
                }
            });
        }
    }
}
