/*
 * Shows a device event log, filled either from a semicolon-separated file in the device download
 * directory or, when no file name is given, by asking the controller to fetch the log data. The
 * shared DeviceLogEvents collection is both the page's binding context and the target of parsing,
 * so it is cleared before being refilled. DataSync is set before loading and cleared only after a
 * file parses completely.
 */
using Evbevio;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XF_BrileRix.Common;
using XF_BrileRix.Messages;
using XF_BrileRix.Resources;
using System;
using System.IO;
using System.Linq;
using XF_BrileRix.Controls;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace XF_BrileRix.Views
{
    public partial class EventlogListFull : AdminContentPage
	{
        public EventlogListFull(string filename = "")
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent ();

            DataController.DeviceLogEvents.DataSync = true;
            BindingContext = DataController.DeviceLogEvents;

            DataController.DeviceLogEvents.Clear();
            GC.Collect();

            if(!string.IsNullOrWhiteSpace(filename))
            {
                string path = Path.Combine(DataController.SystemSettings.DeviceDownloadDir, filename);
                if (File.Exists(path))
                {
                    try
                    {
                        List<string> lines = File.ReadAllLines(path).ToList();
                        // If no line contains the marker, FirstOrDefault yields null, IndexOf
                        // returns -1 and only the first line is skipped; otherwise the marker line
                        // and the one after it are skipped, e.g. marker at index 4 gives a start
                        // of 6.
                        var startIndex = lines.IndexOf(lines.FirstOrDefault(l => l.Contains("Log data:"))) + 2;
                        lines.Skip(startIndex).ToList().ForEach(line =>
                        {
                            var lns = line.Split(';');
                            // Fields used: 0 type, 1 creation time, 2 user name, 3 user id, 4 auth
                            // item id, 5 source, 6 admin flag; shorter lines are ignored.
                            if (lns.Length < 7)
                                return;
                            var lge = new DeviceLogEvent
                            {
                                Created = !string.IsNullOrWhiteSpace(lns[1]) ? Convert.ToDateTime(lns[1]) : default(DateTime),
                                UserName = lns[2],
                                MsgType = string.IsNullOrWhiteSpace(lns[0]) ? LOG_EVENT_TYPE.ALL : (LOG_EVENT_TYPE)Enum.Parse(typeof(LOG_EVENT_TYPE), lns[0]),
                                EventSource = string.IsNullOrWhiteSpace(lns[5]) ? LOG_EVENT_SOURCE.IO_MODUL : (LOG_EVENT_SOURCE)Enum.Parse(typeof(LOG_EVENT_SOURCE), lns[5]),
                                AuthItemId = string.IsNullOrWhiteSpace(lns[4]) ? 0 : Convert.ToInt32(lns[4]),
                                IsAdmin = !string.IsNullOrWhiteSpace(lns[6]) && Convert.ToBoolean(lns[6])
                            };
                            lge.UserId = string.IsNullOrWhiteSpace(lns[3]) ? 0 : Convert.ToInt32(lns[3]);

                            // An id of 65535 is stored as null rather than as a number.
                            if (lge.UserId == 65535)
                                lge.UserId = null;

                            // Values of 65535 or above 100 become null, so 100 is kept and 101 is
                            // dropped.
                            if (lge.AuthItemId == 65535 || lge.AuthItemId > 100)
                                lge.AuthItemId = null;

                            DataController.DeviceLogEvents.Add(lge);
                        });
                        DataController.DeviceLogEvents.DataSync = false;
                    }
                    catch (Exception ex)
                    {
                        // Events added before the failing line stay in the collection and DataSync
                        // remains set; the page is then popped on the main thread.
                        Rutine.LongToast(ex.Message);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Navigation.PopAsync();
                            GC.Collect();
                        });

                        Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                    }
                }
                GC.Collect();
            }
            else
            {
                /* download logfile from device && open it */
                DataController.CallGetLogData(LOG_EVENT_TYPE.ALL, 0);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Removes the subscription made in OnAppearing so the page receives no log-change
            // messages while hidden.
            MessagingCenter.Unsubscribe<DataChanged>(this, Evbevio.MessageCenterMsgs.LogDataChanged.ToString());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            MessagingCenter.Subscribe<DataChanged>(this, Evbevio.MessageCenterMsgs.LogDataChanged.ToString(), (data) => { return; });
        }
    }
}
