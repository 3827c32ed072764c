using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;

namespace XF_BrileRix.Droid
{
    /// <summary>
    /// Runs the Wi-Fi connector while the shared code wants it (StartWIFIManager / StopWIFIManager,
    /// see MainActivity). Stopping the service cancels the connector's loop.
    /// </summary>
    [Service]
    public class DroidWIFIManagerService : Service
    {
        private CancellationTokenSource cts;

        public override IBinder OnBind(Intent intent) => null;

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            DataController.ReaderConnection.WIFIManagerStarted = true;
            cts = new CancellationTokenSource();
            _ = new EvbevioWifiConnector().RunWIFIManagerAsync(cts.Token);
            return StartCommandResult.NotSticky;
        }

        public override void OnDestroy()
        {
            cts?.Cancel();
            DataController.ReaderConnection.WIFIManagerStarted = false;
            base.OnDestroy();
        }
    }
}
