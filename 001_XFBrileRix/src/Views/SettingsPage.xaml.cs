/*
 * Code-behind for a Xamarin.Forms page whose constructor only loads its XAML layout.
 */
using Xamarin.Forms;

namespace XF_BrileRix.Views
{
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            InitializeComponent();
        }
    }
}
