/*
 * Shows a popup warning about adding an LED timer; when automatic is true, the second detail line
 * is swapped for the automatic-mode text, and both handlers close every open popup.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XF_BrileRix.Common;
using XF_BrileRix.Resources;

namespace XF_BrileRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WarningAddLedTimerPopup : PopupPage
    {
        public WarningAddLedTimerPopup(bool automatic)
        {
            InitializeComponent();

            // When automatic is false, lblDetails2 keeps the text set by InitializeComponent from
            // the XAML.
            if (automatic == true)
            {
                lblDetails2.Text = StringResources.DefaultLedTimerWarningAuto2;
            }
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
            // Any popup beneath this one is dismissed too, not just this page.
            Rutine.CloseAllPopups();
        }

        private void OnClose(object sender, EventArgs e)
        {
            Rutine.CloseAllPopups();
        }
    }
}
