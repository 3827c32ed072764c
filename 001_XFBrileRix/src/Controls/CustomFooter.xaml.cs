/*
 * Footer bar showing the logo, whose bottom padding is computed from a shared UI setting.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace XF_BrileRix.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomFooter : StackLayout
    {
        public CustomFooter()
        {
            InitializeComponent();
            // Set after InitializeComponent so it overrides the XAML padding of 12; a bar height
            // of 56 gives 56 / 4 + 10 = 24.
            this.Padding = new Thickness(0, 0, 0, DataController.SystemSettings.UIActionBarHeight / 4 + 10);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
        }
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {

        }
    }
}
