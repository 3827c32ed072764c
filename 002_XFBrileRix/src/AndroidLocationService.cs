/*
 * Starts and stops EvbevioBackgroundService for the shared Xamarin.Forms code, which gets this
 * class as its ILocationService through the Dependency attribute. Both public methods first
 * refresh the static EvbevioBackgroundService.isRunning flag by scanning the system's running
 * services. That way the flag reflects the real state rather than the result of an earlier call.
 * StartService launches the service only when no instance is found, and StopService stops it only
 * when one is.
 */
using Xamarin.Forms;
using Android.Content;
using Android.OS;
using System;
using miviTor.Interfaces;
using miviTor.Droid.Services;
using Android.App;

[assembly: Xamarin.Forms.Dependency(typeof(AndroidLocationService))]

internal class AndroidLocationService : ILocationService
{
    /// <summary>
    /// The application context, captured once when the class is initialized and used for every
    /// intent and system-service lookup here.
    /// </summary>
    static Context context = Android.App.Application.Context;


    // 開啟前台服務
    public void StartService()
    {
        EvbevioBackgroundService.isRunning = IsMyServiceRunning(context, typeof(EvbevioBackgroundService));
        if (!EvbevioBackgroundService.isRunning)
        {
            Console.WriteLine("BrileRix - Start background service by UI... ");

            Intent newIntent = new Intent(context, typeof(EvbevioBackgroundService));
            // Cleared before each UI-triggered launch; the boot receiver's start path does not
            // touch this flag.
            EvbevioBackgroundService.BootAutoStart = false;
            // From Android O (API 26) on, a service started from the background must go through
            // StartForegroundService; older versions use plain StartService.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                Console.WriteLine("BrileRix - Start foreground service... ");
                context.StartForegroundService(newIntent);
                Console.WriteLine("BrileRix - 如同可以自行管理藍芽讀寫，就從這裡繼續寫完...");
            }
            else
            {
                context.StartService(newIntent);
            }

            return;
        }

        Console.WriteLine("BrileRix - 前台服務已在執行,請不要重複呼叫這個方法,若要強制重啟,請先呼叫Stop在呼叫Start ");
    }


    // 關閉背景服務
    public void StopService()
    {
        Console.WriteLine("BrileRix - 嘗試關閉背景服務... ");
        EvbevioBackgroundService.isRunning = IsMyServiceRunning(context, typeof(EvbevioBackgroundService));
        if (EvbevioBackgroundService.isRunning)
        {
            Intent stopIntent = new Intent(context, typeof(EvbevioBackgroundService));
            context.StopService(stopIntent);
        }

        Console.WriteLine("BrileRix - 背景服務關閉! ");
    }

    // 檢查該 Service 是否已經啟動過了
    bool IsMyServiceRunning(Android.Content.Context context, Type serviceClass)
    {
        // The service is matched by its Java canonical class name against every running service
        // entry. Int32.MaxValue puts no limit on the number of entries, and entries whose Service
        // is null are skipped.
        var manager = (ActivityManager)context.GetSystemService(Context.ActivityService);
        var serviceClassName = Java.Lang.Class.FromType(serviceClass).CanonicalName;

        foreach (var service in manager.GetRunningServices(Int32.MaxValue))
        {
            if (service.Service != null && serviceClassName.Equals(service.Service.ClassName)) 
            {
                return true;
            }
        }
        return false;
    }
}
