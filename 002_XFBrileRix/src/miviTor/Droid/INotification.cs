/*
 * Declares a contract for Android code that supplies a platform notification object when asked.
 */
using System;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Java.Lang;
using Application = Android.App.Application;
using String = System.String;

namespace miviTor.Droid
{
    public interface INotification
    {
        /// <summary>
        /// Implementations build or return the notification instance.
        /// </summary>
        global::Android.App.Notification ReturnNotif();
    }    
}
