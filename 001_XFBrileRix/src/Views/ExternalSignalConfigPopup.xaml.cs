/*
 * Popup for the external signal settings, bound to the shared DataController.SystemSettings
 * object. Confirming sends a save message with the IO sensor input mask and then closes every
 * popup, while cancel and the close button only close popups.
 */
using System;
using XF_BrileRix.Common;
using XF_BrileRix.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;

namespace XF_BrileRix.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExternalSignalConfigPopup : PopupPage
    {
		private bool _init;

		public ExternalSignalConfigPopup()
		{
			InitializeComponent();

			UpdateSwitches();

            // The XAML bindings work on this shared settings object, and it is the object
            // btnConfirm_Clicked later saves.
            BindingContext = DataController.SystemSettings;
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

		private void OnCancel(object sender, EventArgs e)
		{
			Rutine.CloseAllPopups();
		}

		private void OnCloseButtonTapped(object sender, EventArgs e)
		{
            Rutine.CloseAllPopups();
		}

		private void btnConfirm_Clicked(object sender, EventArgs e)
		{
			// The save is sent before the popups close.
			DataController.sendMessages_SaveSystemSettings((int)Evbevio.SYSINFO_MASK.IO_SENSOR_INPUT);
			Rutine.CloseAllPopups();
		}

		private void Sw_Toggled(object sender, ToggledEventArgs e)
		{
			// While _init is false, each toggle runs UpdateSwitches again.
			if(!_init)
			{
				UpdateSwitches();
				_init = false;
			}
		}

		private void UpdateSwitches()
        {
            // the four switches show the setting again: a switch turned off leaves the setting as it was
            DataController.SystemSettings.ExternalKeySetting = DataController.SystemSettings.ExternalKeySetting;
        }
	}
}
