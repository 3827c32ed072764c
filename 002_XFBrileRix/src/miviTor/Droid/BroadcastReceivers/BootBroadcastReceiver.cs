/*
 * Starts EvbevioBackgroundService again after the device finishes booting. On the boot-completed
 * broadcast it first initializes Xamarin.Forms if needed and calls LoadDoorDeviceListLocal. It
 * then starts the service, with a foreground start on Android O and later. Any exception is logged
 * and sent to App Center Crashes rather than left to escape the receiver.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using miviTor.Droid.Services;
using XF_BrileRix;
using Xamarin.Forms;

namespace miviTor.Droid.BroadcastReceivers
{
    [BroadcastReceiver(Enabled = true, Exported = false)]
    [IntentFilter(new[] { Intent.ActionBootCompleted }, Priority = (int)IntentFilterPriority.HighPriority)]
    public class BootBroadcastReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            try
            {

                // After a boot no activity has run yet, so Forms may not be initialized; the door
                // device list is loaded only in this branch and is skipped when Forms is already
                // initialized.
                if (!Forms.IsInitialized)
                {
                    Forms.Init(context, null);
                    DataController.ReaderConnection.BrilerixDoorDevices.LoadDoorDeviceListLocal();
                }


                // Unlike the UI path, this start does not check whether the service is already
                // running and does not change BootAutoStart.
                Intent newIntent = new Intent(context, typeof(EvbevioBackgroundService));
                newIntent.AddFlags(ActivityFlags.NewTask);
                if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    context.StartForegroundService(newIntent);
                }
                else
                {
                    context.StartService(newIntent);
                }

                Console.WriteLine("BrileRix - BootBroadcastReceiv 添加開機自動啟動 Background Service! ");
            }
            catch (Exception ex)
            {
                Console.WriteLine("BrileRix - BootBroadcastReceiv BackgroundService Error - = " + ex.Message);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
    }
}
