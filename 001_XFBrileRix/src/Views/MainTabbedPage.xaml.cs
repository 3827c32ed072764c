/*
 * Builds the app's two tabs in code, a map and a settings page, each wrapped in a navigation page
 * with a title and icon. Each page gets its own view model as binding context. Its Appearing and
 * Disappearing events call that view model's Activate and Deactivate, so tracking starts each time
 * the map tab is shown. Tabs appear in the order they are added, with the map first.
 */
using Lorvinor.EvbevioLocationTester.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace XF_BrileRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainTabbedPage : TabbedPage
    {
        public MainTabbedPage()
        {
            InitializeComponent();
            InitializePages();
        }

        void InitializePages()
        {
            var mapViewModel = new XF_BrileRix.ViewModels.MapViewModel(App.GeolocationService);
            MapPage mapPage = new MapPage() { BindingContext = mapViewModel };

            mapPage.Appearing += (a, b) => { mapViewModel.Activate(); };
            mapPage.Disappearing += (a, b) => { mapViewModel.Deactivate(); };
            NavigationPage mapNavPage = new NavigationPage(mapPage)
            {
                Title = "Map",
                IconImageSource = "map.png"
            };

            var settingsViewModel = new SettingsViewModel();
            SettingsPage settingsPage = new SettingsPage() { BindingContext = settingsViewModel };
            settingsPage.Appearing += (a, b) => { settingsViewModel.Activate(); };
            settingsPage.Disappearing += (a, b) => { settingsViewModel.Deactivate(); };
            NavigationPage settingsNavPage = new NavigationPage(settingsPage)
            {
                Title = "Settings",
                IconImageSource = "settings.png"
            };


            Children.Add(mapNavPage);
            Children.Add(settingsNavPage);
        }
    }
}
