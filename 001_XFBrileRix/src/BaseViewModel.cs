/*
 * Base for view models. SetProperty stores a value only when it differs and then raises
 * PropertyChanged. The event is always posted to the UI thread, and handler exceptions are sent to
 * AppCenter instead of thrown. It also offers a lock-based callback for collections updated from
 * several threads.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;


namespace XF_BrileRix
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Equal values return false and raise nothing. Otherwise the method stores the value, runs
        /// onChanged and then queues the notification, so handlers always see the new value.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName]string propertyName = "",
            Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The delegate is copied first, so a subscriber leaving between the null check and the
            // call cannot cause a null invoke.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            // The notification is posted rather than run: handlers fire later on the main thread,
            // after the caller returns.
            Device.BeginInvokeOnMainThread(() => {
                try {
                    changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
                } catch(Exception e)
                {
                    Crashes.TrackError(e);
                }
               
            });
        }

        /// <summary>
        /// Locks on the collection itself and ignores context and writeAccess, so any other code
        /// touching the collection must lock the same object. A null collection makes the lock
        /// throw.
        /// </summary>
        protected void ThreadSafeBindableCollectionCallback(System.Collections.IEnumerable collection, object context, Action accessMethod, bool writeAccess)
        {
            // A thread-safe way to handle list updates should be used to support multi-threaded updates.

            lock (collection)
            {
                // Execute the task within a lock.
                try
                {
                    accessMethod?.Invoke();
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }
            }
        }

        #endregion

    }
}
