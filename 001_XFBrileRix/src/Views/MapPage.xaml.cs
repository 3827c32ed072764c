/*
 * Code-behind that only loads the map page's markup; all values come from its binding context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace XF_BrileRix.Views
{

    public partial class MapPage : ContentPage
    {
        public MapPage()
        {
            InitializeComponent();
        }
    }

}
