/*
 * Popup that records how it was dismissed in Result and then removes itself from the
 * Rg.Plugins.Popup stack. The cancel and confirm handlers and the public Close method all set
 * Result before popping on the main thread, so a caller reading Result after the popup closes sees
 * that choice. Tapping the background does not close it.
 */
using System;
using System.Drawing;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XF_BrileRix.ViewModels;
using Size = Xamarin.Forms.Size;

namespace XF_BrileRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewBtDevicePopup
    {
        private AuthenticationItem _authItem;

        /// <summary>
        /// Holds None, the enum default, until a handler or Close assigns it.
        /// </summary>
        public ResultType Result;

        public NewBtDevicePopup()
        {
            InitializeComponent();
            IsAnimationEnabled = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps a background tap from dismissing the popup.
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

        /// <summary>
        /// Lets other code dismiss the popup with any ResultType, including None.
        /// </summary>
        public void Close(ResultType result)
        {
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

        #region Nested Types

        public enum ResultType
        {
            None,
            Canceled,
            OK
        }

        #endregion
    }
}
