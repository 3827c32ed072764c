/*
 * Shows the device event log by clearing the shared DataController.DeviceLogEvents collection,
 * requesting log data of all types and binding the page to that collection, while a tap on the
 * title opens TcpDebugList.
 */
using Evbevio;
using MQTTnet.Protocol;
using System;
using System.Net.Sockets;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace XF_BrileRix.Views
{
    /// <summary>
    /// Page to show a list of event</summary>
    public partial class EventlogList : AdminContentPage
    {
        public EventlogList(string filename = "")
        {
            NavigationPage.SetHasNavigationBar(this, false);

            InitializeComponent();

            DataController.DeviceLogEvents.DataSync = true;

            // Emptied before the request so entries from an earlier visit are not mixed with the
            // new fetch.
            DataController.DeviceLogEvents.Clear();

            GC.Collect();

            DataController.CallGetLogData(LOG_EVENT_TYPE.ALL, 0);

            this.BindingContext = DataController.DeviceLogEvents;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            layoutTitle.IsEnabled = true;
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Disabled before pushing so repeated taps cannot open several debug pages, and
            // OnAppearing re-enables it on return.
            layoutTitle.IsEnabled = false;

            Navigation.PushAsync(new TcpDebugList(), false);
        }
    }
}
