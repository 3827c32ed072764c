/*
 * Shows a popup with a question built from the Wi-Fi device's name and records the user's choice
 * in Result. Cancel, confirm and the public Close method each set Result first and then queue a
 * pop of the top popup on the main thread. Because of that order, Result already holds the choice
 * by the time the popup is gone. Tapping the background does not dismiss it.
 */
using System;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace XF_BrileRix.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NewControlUnitPopup : PopupPage
	{
		/// <summary>
		/// Stays None (0) until a button or Close sets it.
		/// </summary>
		public ResultType Result;
		public enum ResultType
		{
            None = 0,
            Canceled = 1,
            OK = 2,
		};

		public BrilerixDoorDevice WifiDevice { get; set; }
		public BrilerixDoorDevice BTDevice { get; set; }

        public NewControlUnitPopup(BrilerixDoorDevice wifiDevice, BrilerixDoorDevice btDevice)
        {
            InitializeComponent();
			// Remove anim to allow quick close with a button. Otherwise the popup is still
			// rendered for the duration of the animation & we risk a page push while it closes.
			IsAnimationEnabled = false;
			WifiDevice = wifiDevice;
			BTDevice = btDevice;
            // wifiDevice must not be null, because its Name fills the placeholder in the resource
            // string.
            lblDetails.Text = string.Format(XF_BrileRix.Resources.StringResources.NewBTControlUnitQuestion, WifiDevice.Name);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

		protected override bool OnBackgroundClicked()
		{
			// Returning false keeps the popup open on background taps, so only the buttons or
			// Close end it.
			return false;
		}

		private void OnCancel(object sender, EventArgs e)
		{
            Result = ResultType.Canceled;
            Device.BeginInvokeOnMainThread(() =>
            {
                // Skips popping when the popup stack is already empty.
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    PopupNavigation.Instance.PopAsync();
                    GC.Collect();
                }
            });
		}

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

        public void Close(ResultType result)
        {
            // Same steps as the button handlers, but the caller chooses the result.
            Result = result;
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
