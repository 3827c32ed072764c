// Stand-in for Xamarin.Essentials.MainThread (the served netstandard build throws): the main thread
// is Xamarin.Forms' main thread, so work is posted through Device.BeginInvokeOnMainThread.
using System;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static bool IsMainThread => !Device.IsInvokeRequired;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread)
                action();
            else
                Device.BeginInvokeOnMainThread(action);
        }
    }
}
