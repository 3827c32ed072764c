/*
 * Holds the schedule timers in a cross-thread bindable collection, together with a free-entrance
 * setting and a sync flag for the view. Any change to the collection raises notices for the list
 * and its count. Free entrance is derived from its length, so any length above zero means it is
 * on. Dropping the length from a nonzero value to zero notifies the device controller and shows a
 * toast.
 */
using System.Linq;
using System.Collections.Specialized;
using Xamarin.Forms;
using XF_BrileRix.Common;
using XF_BrileRix.Resources;

namespace XF_BrileRix
{
    public class TimersListViewModel : BaseViewModel
    {
        public TimersListViewModel()
        {
            this.TimerList = new ThreadSafeBindableCollection<BrilerixTimer>();
            BindingBase.EnableCollectionSynchronization(this.TimerList, null, new CollectionSynchronizationCallback(ThreadSafeBindableCollectionCallback));
            TimerList.CollectionChanged += TimerList_CollectionChanged;
        }

        private ThreadSafeBindableCollection<BrilerixTimer> _timerList;
        private bool _dataSync;
        private int _freeEntranceLength;

        public ThreadSafeBindableCollection<BrilerixTimer> TimerList
        {
            get
            {
                return _timerList;
            }

            set
            {
                _timerList = value;
                OnPropertyChanged("TimerList");
                OnPropertyChanged("TimerCount");
            }
        }

        public bool DataSync
        {
            get
            {
                return _dataSync;
            }

            set
            {
                _dataSync = value;
                OnPropertyChanged("DataSync");
            }
        }

        public int TimerCount
        {
            get
            {
                return TimerList.Count;
            }
        }

        /// <summary>
        /// The getter reads only the length. Setting false goes through FreeEntranceLength, which
        /// turns free entrance off on the device. Setting true changes no state and only raises the
        /// two notices.
        /// </summary>
        public bool FreeEntrance
        {
            get
            {
                return _freeEntranceLength > 0;
            }
            set
            {
                if (!value)
                {
                    this.FreeEntranceLength = 0;
                }

                OnPropertyChanged("FreeEntrance");
                OnPropertyChanged("FreeEntranceLength");
            }
        }

        public int FreeEntranceLength
        {
            get
            {
                return _freeEntranceLength;
            }
            set
            {
                // Only a real change to zero, such as 30 to 0, calls the controller and shows the
                // toast. Setting 0 when the length is already 0, or setting any nonzero value,
                // just stores it.
                if (value == 0 && _freeEntranceLength != value)
                {
                    _freeEntranceLength = value;
                    DataController.CallSetFreeEntrance();
                    Rutine.LongToast(StringResources.ToastFreeEntranceDisabled);
                }
                else
                {
                    _freeEntranceLength = value;
                }

                OnPropertyChanged("FreeEntrance");
                OnPropertyChanged("FreeEntranceLength");
            }
        }

        public int FreeEntranceIO { get; set; }

        /// <summary>
        /// Works on a copy of the list, so each timer's DataChanged runs without enumerating the
        /// live collection.
        /// </summary>
        public void DataChanged()
        {
            TimerList.ToList().ForEach(t => t.DataChanged());
        }

        private void TimerList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("TimerList");
            OnPropertyChanged("TimerCount");
        }
    }
}
