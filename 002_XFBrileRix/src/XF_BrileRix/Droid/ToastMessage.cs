/*
 * Implements IToastMessage with bottom-aligned Android toasts, long or short, restyled dark with
 * light text where possible. Both methods run the same steps and report failures to App Center
 * Crashes instead of throwing.
 */
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Microsoft.AppCenter.Crashes;
using XF_BrileRix.Common;
using Exception = Java.Lang.Exception;

[assembly: Xamarin.Forms.Dependency(typeof(XF_BrileRix.Droid.ToastMessage))]

namespace XF_BrileRix.Droid
{
    public class ToastMessage : IToastMessage
    {
        public void LongAlert(string message)
        {
            try
            {
                var toast = Toast.MakeText(Android.App.Application.Context, message, ToastLength.Long);
                // View may be null, in which case styling is skipped and the toast keeps its
                // default look.
                if (toast.View != null)
                {
                    // An alpha of 250 out of 255 gives a nearly opaque dark grey, and the text
                    // alpha of 210 is about 82% opaque white.
                    toast.View.SetBackgroundColor(Color.Argb(250, 55, 55, 55));
                    toast.View.FindViewById<TextView>(Android.Resource.Id.Message).SetTextColor(Color.Argb(210, 255, 255, 255));
                }

                toast.SetGravity(GravityFlags.Bottom, 0, 0);
                toast.Show();
            }
            catch (Exception ex)
            {
                // The using alias means only Java.Lang.Exception is caught here, so .NET
                // exceptions still reach the caller.
                Crashes.TrackError(ex);
            }
        }

        public void ShortAlert(string message)
        {
            try
            {
                var toast = Toast.MakeText(Android.App.Application.Context, message, ToastLength.Short);
                if (toast.View != null)
                {
                    toast.View.SetBackgroundColor(Color.Argb(250, 55, 55, 55));
                    toast.View.FindViewById<TextView>(Android.Resource.Id.Message).SetTextColor(Color.Argb(210, 255, 255, 255));
                }

                toast.SetGravity(GravityFlags.Bottom, 0, 0);
                toast.Show();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
