/*
 * Shows a pairing popup through the Rg.Plugins.Popup navigation stack and records how it was
 * dismissed in the public Result field, which callers can read afterwards. The constructor picks
 * between the layout as loaded and a plain pairing prompt, and the cancel, confirm and Close paths
 * each set Result before queuing a pop on the main thread.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace XF_BrileRix.Views
{
	[XamlCompilation ( XamlCompilationOptions.Compile )]
	public partial class PairingPopup : Rg.Plugins.Popup.Pages.PopupPage
	{
		public enum ResultType { None = 0, Canceled = 1, OK = 2 }

		// Private members

		private AuthenticationItem _authItem;
		/// <summary>
		/// Stays None until a button handler or Close sets it, which happens synchronously before
		/// the queued pop runs.
		/// </summary>
		public ResultType Result = ResultType.None;

		// #### Methods ####

		public PairingPopup ( bool failed = false )
		{
			this.InitializeComponent ();

			this.IsAnimationEnabled = false;

			// When failed is false, the title is replaced, the details label is hidden and the
			// retry button is relabelled as OK.
			if ( failed == false )
			{
				this.lblTitle.Text = XF_BrileRix.Resources.StringResources.BtPairingTitle;
				this.lblDetails.IsVisible = false;
				this.btnRetry.Text = XF_BrileRix.Resources.StringResources.DialogButtonOKText;
			}
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
		}

		/// <summary>
		/// Returning false keeps the popup open on an outside tap, so only the buttons or Close
		/// change Result.
		/// </summary>
		protected override bool OnBackgroundClicked ()
		{
			return false;
		}

		private void OnCancel ( object sender, EventArgs e )
		{
			this.Result = ResultType.Canceled;

			Device.BeginInvokeOnMainThread ( () =>
			{
				if ( Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0 )
				{
					Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync ( true );

					// Force memory garbage collection after disposing popups
					System.GC.Collect();
				}
			});
		}

		private void OnConfirm ( object sender, EventArgs e )
		{
			this.Result = ResultType.OK;

			Device.BeginInvokeOnMainThread ( () =>
			{
				if ( Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0 )
				{
					Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync ( true );

					// Force memory garbage collection after disposing popups
					System.GC.Collect();
				}
			});
		}

		public void Close ( ResultType result )
		{
			this.Result = result;

			Device.BeginInvokeOnMainThread ( () =>
			{
				// The count check skips the pop when the popup stack is empty; otherwise the top
				// popup is popped with animation.
				if ( Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0 )
				{
					Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync ( true );

					// Force memory garbage collection after disposing popups
					System.GC.Collect();
				}
			} );
		}
	}
}
