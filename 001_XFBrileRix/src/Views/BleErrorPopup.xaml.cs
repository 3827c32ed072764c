/*
 * Shows an error message, passed to the constructor, in a popup that tapping the background cannot
 * close. The two handlers record the user's choice in the public Result field and then pop the top
 * popup from the popup stack on the main thread.
 */
using System;

using XF_BrileRix.Resources;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Services;

namespace XF_BrileRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BleErrorPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        #region >>>>>>>>>>>>>>>>>>>>>>>> Fields <<<<<<<<<<<<<<<<<<<<<<<<<<<

        /// <summary>
        /// Outcome of the popup; it stays None until one of the handlers runs.
        /// </summary>
        public enum ResultType
        {
            None,
            Canceled,
            OK
        }

        private AuthenticationItem _authItem;

        /// <summary>
        /// OnCancel sets this to Canceled and OnConfirm sets it to OK, each before the popup is
        /// popped.
        /// </summary>
        public ResultType Result = ResultType.None;

        public event EventHandler UserSelected;

        #endregion End Fields  

        #region >>>>>>>>>>>>>>>>>>>>>>>> Constructor <<<<<<<<<<<<<<<<<<<<<<<<<<<

        public BleErrorPopup(string errorMessage)
        {
            InitializeComponent();

            // Turns off the popup's own appearing and disappearing animation.
            IsAnimationEnabled = false;

            lblErrorMessage.Text = errorMessage;
        }
        #endregion End Constructor


        #region >>>>>>>>>>>>>>>>>>>>>>>> Popup Handling Stuff <<<<<<<<<<<<<<<<<<<<<<<<<<<

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        // Invoked when background is clicked
        protected override bool OnBackgroundClicked()
        {
            // Return false if you don't want to close this popup on background clicked
            return false;
        }
        #endregion End PopUp Handling Stuff

        #region >>>>>>>>>>>>>>>>>>>>>>>> On Events <<<<<<<<<<<<<<<<<<<<<<<<<<<

        private void OnCancel(object sender, EventArgs e)
        {
            Result = ResultType.Canceled;

            // Popping is queued on the main thread; the count check skips PopAsync when the popup
            // stack is empty. PopAsync is not awaited, so GC.Collect runs as soon as the pop
            // starts.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    PopupNavigation.Instance.PopAsync(true);
                    GC.Collect();
                }
            });
        }

        /// <summary>
        /// Same steps as OnCancel, but it records OK.
        /// </summary>
        private void OnConfirm(object sender, EventArgs e)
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

        #endregion End On Events
    }
}
