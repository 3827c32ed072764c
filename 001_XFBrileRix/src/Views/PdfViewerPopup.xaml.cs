/*
 * Popup page whose close button, cancel and outside-tap paths all lead into one handler, which
 * closes all open popups through Common.Rutine.
 */
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace XF_BrileRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PdfViewerPopup : PopupPage
    {
        public PdfViewerPopup(string url)
        {
            InitializeComponent();
        }

        void OnCloseButtonTapped(object sender, EventArgs e)
        {
            Common.Rutine.CloseAllPopups();

        }

        /// <summary>
        /// Returns false so the popup library does not also remove this page itself, because
        /// CloseAllPopups in OnCloseButtonTapped has already dismissed it.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            OnCloseButtonTapped(this, null);

            return false;
        }

        void OnCancel(object sender, EventArgs e)
        {
            OnCloseButtonTapped(sender, e);
        }

        void btnVideoHelp1_Clicked(object sender, EventArgs e)
        {

        }

        void btnVideoHelp2_Clicked(object sender, EventArgs e)
        {

        }

        void btnPdfHelp_Clicked(object sender, EventArgs e)
        {

        }
    }
}
