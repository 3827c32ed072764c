/*
 * Keeps a log of network events in a collection that can be filled from background threads and
 * shown in bound views. The constructor registers the collection for cross-thread binding and
 * subscribes to its changes. Every add or clear then raises change notices for both the raw list
 * and a newest-first copy. Add and Clear lock the collection around each change.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using Xamarin.Forms;
using XF_BrileRix.Common;

namespace XF_BrileRix
{
    public class TcpEventListView : BaseViewModel

    {
        ThreadSafeBindableCollection<TcpLogEvent> _logEventList;
        public ThreadSafeBindableCollection<TcpLogEvent> LogEventList
        {
            get
            {
                return _logEventList;
            }

            set
            {
                _logEventList = value;
                OnPropertyChanged("LogEventList");
                OnPropertyChanged("LogEventListOrdered");
            }
        }

        /// <summary>
        /// Builds a new list on every read, sorted by Created with the newest first. Null entries
        /// sort last because they count as DateTime.MinValue. Returns null only when the collection
        /// itself has been set to null.
        /// </summary>
        public List<TcpLogEvent> LogEventListOrdered
        {
            get
            {
                if (_logEventList != null)
                {
                    return new List<TcpLogEvent>(_logEventList.ToList().OrderByDescending(l => l != null ? l.Created : DateTime.MinValue).ToList());
                }

                return null;
            }
        }

        public TcpEventListView()
        {
            this.LogEventList = new ThreadSafeBindableCollection<TcpLogEvent>();

            BindingBase.EnableCollectionSynchronization(this.LogEventList, null, new CollectionSynchronizationCallback(ThreadSafeBindableCollectionCallback));
            LogEventList.CollectionChanged += LogEventList_CollectionChanged;
        }

        private void LogEventList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("LogEventList");
            OnPropertyChanged("LogEventListOrdered");
        }

        public void Add(TcpLogEvent newEvent)
        {
            lock (_logEventList)
            {
                LogEventList.Add(newEvent);
            }
        }

        public void Clear()
        {
            lock (_logEventList)
            {
                LogEventList.Clear();
            }
            GC.Collect();
        }
    }
}
