using Android.App;
using Android.Content;
using Android.OS;

namespace miviTor.Droid.Services
{
    /// <summary>
    /// The background service the location service (AndroidLocationService) and the boot receiver
    /// start; it keeps whether it runs and whether the boot started it.
    /// </summary>
    [Service]
    public class EvbevioBackgroundService : Service
    {
        public static bool isRunning;

        public static bool BootAutoStart = true;

        public override IBinder OnBind(Intent intent) => null;

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            isRunning = true;
            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            isRunning = false;
            base.OnDestroy();
        }
    }
}
