/*
 * Holds a device's log events and builds from them a newest-first list for display, in which an
 * action event next to an authentication event is merged into one row. Add and Clear lock the raw
 * collection. Its change events notify DeviceLogEventList and the sorted view LogEventListOrdered.
 * The display list LogEventListUIOrdered is rebuilt only by PrepareResultsUI, called directly or
 * through Changed, and only while DataSync is false. RefreshCommand sets DataSync to true and asks
 * DataController for the full log again. The class also holds a fingerprint-loading progress value
 * and a flag derived from it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace XF_BrileRix
{
    public class LogEventListView : BaseViewModel
    {
        /// <summary>
        /// Starts false here, so the UI list can be built right away. While it is true,
        /// PrepareResultsUI skips the rebuild.
        /// </summary>
        private bool _datasync = false;

        public bool DataSync
        {
            get { return _datasync; }
            set
            {
                _datasync = value;
                OnPropertyChanged("DataSync");
            }
        }
        private ThreadSafeBindableCollection<DeviceLogEvent> _deviceLogEventList;
        public ThreadSafeBindableCollection<DeviceLogEvent> DeviceLogEventList
        {
            get
            {
                return _deviceLogEventList;
            }
            // Replacing the collection also notifies both derived views, because each one is
            // computed from this field.
            set
            {
                _deviceLogEventList = value;
                OnPropertyChanged("DeviceLogEventList");
                OnPropertyChanged("LogEventListOrdered");
                OnPropertyChanged("LogEventListUIOrdered");
            }
        }
        private ThreadSafeBindableCollection<DeviceLogEvent> _deviceLogEventListUI = null;
        /// <summary>
        /// Null until PrepareResultsUI first runs with a non-null event list. Its only setter is
        /// that method.
        /// </summary>
        public ThreadSafeBindableCollection<DeviceLogEvent> LogEventListUIOrdered
        {
            get
            {
                return _deviceLogEventListUI;
            }
        }
        /// <summary>
        /// Builds a new collection on every read, sorted newest first. Null entries get
        /// DateTime.MinValue and so sort last. Returns null when there is no event list.
        /// </summary>
        public ThreadSafeBindableCollection<DeviceLogEvent> LogEventListOrdered
        {
            get
            {
                if (_deviceLogEventList != null)
                {
                    return new ThreadSafeBindableCollection<DeviceLogEvent>(_deviceLogEventList.ToList().OrderByDescending(l => l != null ? l.Created : DateTime.MinValue).ToList());
                }
                return null;
            }
        }

        private bool _fpIsLoading;
        public bool FPIsLoading
        {
            get
            {
                return _fpIsLoading;
            }
            set
            {
                _fpIsLoading = value;
                OnPropertyChanged("FPIsLoading");
            }
        }
        /// <summary>
        /// Static, so every instance shares the same progress value.
        /// </summary>
        private static double _fpLoadingProgress = 0;
        public double FPLoadingProgress
        {
            get
            {
                return _fpLoadingProgress;
            }
            set
            {
                _fpLoadingProgress = value;
                // The flag is true only for progress strictly between 0.1 and 1. For example, 0.05
                // gives false, 0.5 gives true, and 1.0 gives false.
                FPIsLoading = _fpLoadingProgress > 0.1 && _fpLoadingProgress < 1;
                OnPropertyChanged("FPLoadingProgress");
            }
        }

        public LogEventListView()
        {
            // Assigned through the property, so the setter's notifications fire. The handler and
            // cross-thread binding below are attached to this collection instance.
            DeviceLogEventList = new ThreadSafeBindableCollection<DeviceLogEvent>();
            BindingBase.EnableCollectionSynchronization(DeviceLogEventList, null, ThreadSafeBindableCollectionCallback);
            DeviceLogEventList.CollectionChanged += LogEventList_CollectionChanged;
        }
        private void LogEventList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("DeviceLogEventList");
            OnPropertyChanged("LogEventListOrdered");
        }

        public void Add(DeviceLogEvent newEvent)
        {
            // Locks on the collection object itself, which Clear also uses, so adds and clears
            // from different threads never interleave.
            lock (_deviceLogEventList)
            {
                DeviceLogEventList.Add(newEvent);
            }
        }
        public void Clear()
        {
            lock (_deviceLogEventList)
            {
                DeviceLogEventList.Clear();
            }
        }
        /// <summary>
        /// Rebuilds the display list, then notifies the raw and sorted views. PrepareResultsUI
        /// raises the notification for the display list itself.
        /// </summary>
        public void Changed()
        {
            PrepareResultsUI();
            OnPropertyChanged("DeviceLogEventList");
            OnPropertyChanged("LogEventListOrdered");
        }

        /// <summary>
        /// Sorts events newest first and walks them. An event of an action or authentication type
        /// is merged with the next, older event when one of the two is an authentication event
        /// (AUTH_FP, AUTH_NFC, AUTH_KEYCODE or AUTH_ADMIN). The UI type is parsed from
        /// "&lt;action&gt;_&lt;auth&gt;", case-insensitive. Both merged events go into
        /// authIgnoreEvents, so the older partner is skipped when the loop reaches it. Other events
        /// are copied as they are, with MsgTypeUI set when their type name is also a UI type.
        /// </summary>
        public void PrepareResultsUI()
        {
            if (!_datasync) //Update ui list only when datasync is false (means: all events are loaded)
            {
                if (_deviceLogEventList != null)
                {
                    List<DeviceLogEvent> orderedList;
                    orderedList = _deviceLogEventList.ToList().OrderByDescending(l => l != null ? l.Created : DateTime.MinValue).ToList();
                    // Builds a fresh collection each time instead of clearing the old one, so
                    // readers holding the previous instance never see it half filled.
                    _deviceLogEventListUI = new ThreadSafeBindableCollection<DeviceLogEvent>();
                    List<DeviceLogEvent> authIgnoreEvents = new List<DeviceLogEvent>();
                    orderedList.ForEach(o =>
                    {
                        if (!authIgnoreEvents.Contains(o))
                        {
                            bool notAuthEvent = false;
                            if (o.MsgType == Evbevio.LOG_EVENT_TYPE.OPEN_MAIN_DOOR || o.MsgType == Evbevio.LOG_EVENT_TYPE.OPEN_SECOND_RELAY || o.MsgType == Evbevio.LOG_EVENT_TYPE.OPEN_MAINDOOR_SECOND_RELAY || o.MsgType == Evbevio.LOG_EVENT_TYPE.GATEWAY_RELAY || o.MsgType == Evbevio.LOG_EVENT_TYPE.WIFI_ENABLED || o.MsgType == Evbevio.LOG_EVENT_TYPE.FREE_ENTRANCE_ON || o.MsgType == Evbevio.LOG_EVENT_TYPE.AUTH_FP || o.MsgType == Evbevio.LOG_EVENT_TYPE.AUTH_NFC || o.MsgType == Evbevio.LOG_EVENT_TYPE.AUTH_KEYCODE || o.MsgType == Evbevio.LOG_EVENT_TYPE.AUTH_ADMIN)
                            {
                                // The next element in the newest-first list is the older
                                // neighbour. The last element has none, so it can only be added as
                                // a plain event.
                                int index = orderedList.IndexOf(o);
                                //Check if next Item contains the description of the first item (FP opened door, or NFC card opened door...)
                                if (index < orderedList.Count - 1)
                                {
                                    DeviceLogEvent newEvent;
                                    newEvent = orderedList[index + 1];
                                    if (newEvent.MsgType == Evbevio.LOG_EVENT_TYPE.AUTH_FP ||
                                        newEvent.MsgType == Evbevio.LOG_EVENT_TYPE.AUTH_NFC ||
                                        newEvent.MsgType == Evbevio.LOG_EVENT_TYPE.AUTH_KEYCODE ||
                                        newEvent.MsgType == Evbevio.LOG_EVENT_TYPE.AUTH_ADMIN)
                                    {
                                        // The action event o supplies the id, time, type, source
                                        // and description. The authentication event supplies the
                                        // user and auth item.
                                        DeviceLogEvent joinedEvent = new DeviceLogEvent()
                                        {
                                            Id = o.Id,
                                            UserId = newEvent.UserId,
                                            Created = o.Created,
                                            UserName = newEvent.UserName,
                                            MsgType = o.MsgType,
                                            EventSource = o.EventSource,
                                            AuthItemId = newEvent.AuthItemId,
                                            Description = o.Description
                                        };
                                        if (newEvent.MsgType == Evbevio.LOG_EVENT_TYPE.AUTH_NFC)
                                        {
                                            if (!string.IsNullOrEmpty(newEvent.Details))
                                            {
                                                // Only the last character of Details is used, read
                                                // as a digit for the NFC open type. For example,
                                                // Details ending in "2" gives value 2.
                                                joinedEvent.NfcOpenType = (Evbevio.LOG_EVENT_TYPE_NFC)Convert.ToInt16(newEvent.Details.Last().ToString());
                                            }
                                        }
                                        if (newEvent.MsgType == Evbevio.LOG_EVENT_TYPE.AUTH_ADMIN)
                                        {
                                            // Changes the event in the source list, so an admin
                                            // authentication is looked up and named as a
                                            // fingerprint, for example OPEN_MAIN_DOOR_AUTH_FP.
                                            newEvent.MsgType = Evbevio.LOG_EVENT_TYPE.AUTH_FP;
                                        }
                                        if (Enum.TryParse(o.MsgType + "_" + newEvent.MsgType, true, out Evbevio.LOG_EVENT_TYPE_UI msgTypeUI))
                                        {

                                            switch (newEvent.MsgType)
                                            {
                                                case Evbevio.LOG_EVENT_TYPE.AUTH_FP:
                                                    // Looks up a fingerprint owner only when the event
                                                    // has no user name. The name is set to the first
                                                    // user whose fingerprint matches the auth item id,
                                                    // or to null if none matches.
                                                    if (string.IsNullOrEmpty(joinedEvent.UserName))
                                                    {
                                                        if (joinedEvent.AuthItemId != null)
                                                        {
                                                            BrilerixUser user = DataController.Users.UserList.ToList().FirstOrDefault(u => u.getFingerprintById((int)joinedEvent.AuthItemId) != null);
                                                            joinedEvent.UserName = user?.Name;
                                                        }
                                                    }
                                                    break;
                                                case Evbevio.LOG_EVENT_TYPE.AUTH_NFC:
                                                    BrilerixUser nfcUser = joinedEvent.AuthItemId == null ? null : DataController.Users.UserList.ToList().FirstOrDefault(u => u.getNfcDeviceById((int)joinedEvent.AuthItemId) != null);
                                                    if (nfcUser != null)
                                                    {
                                                        // Puts the owner's name in front of the event's own
                                                        // name. For example, owner "X" and event name "Y"
                                                        // give "X - Y".
                                                        joinedEvent.UserName = nfcUser.Name + " - " + joinedEvent.UserName;
                                                    }
                                                    break;
                                                case Evbevio.LOG_EVENT_TYPE.AUTH_KEYCODE:
                                                    BrilerixUser keyUser = joinedEvent.AuthItemId == null ? null : DataController.Users.UserList.ToList().FirstOrDefault(u => u.getKeycodeById((int)joinedEvent.AuthItemId) != null);
                                                    if (keyUser != null)
                                                    {
                                                        joinedEvent.UserName = keyUser.Name + " - " + joinedEvent.UserName;
                                                    }
                                                    break;
                                            }

                                            joinedEvent.MsgTypeUI = msgTypeUI;
                                            _deviceLogEventListUI.Add(joinedEvent);
                                            authIgnoreEvents.Add(o);
                                            authIgnoreEvents.Add(newEvent);
                                        }
                                        // Set even when no UI type matched, so o is never also
                                        // added as a plain row.
                                        notAuthEvent = true;
                                    }
                                    else if (o.MsgType == Evbevio.LOG_EVENT_TYPE.AUTH_FP ||
                                             o.MsgType == Evbevio.LOG_EVENT_TYPE.AUTH_NFC ||
                                             o.MsgType == Evbevio.LOG_EVENT_TYPE.AUTH_KEYCODE ||
                                             o.MsgType == Evbevio.LOG_EVENT_TYPE.AUTH_ADMIN)
                                    {
                                        DeviceLogEvent joinedEvent = new DeviceLogEvent()
                                        {
                                            Id = newEvent.Id,
                                            UserId = o.UserId,
                                            Created = newEvent.Created,
                                            UserName = o.UserName,
                                            MsgType = newEvent.MsgType,
                                            EventSource = newEvent.EventSource,
                                            AuthItemId = o.AuthItemId,
                                            Description = newEvent.Description
                                        };
                                        if (o.MsgType == Evbevio.LOG_EVENT_TYPE.AUTH_ADMIN)
                                        {
                                            o.MsgType = Evbevio.LOG_EVENT_TYPE.AUTH_FP;
                                        }
                                        // The UI name still starts with the action type, such as
                                        // OPEN_MAIN_DOOR_AUTH_NFC. No user lookup is done in this
                                        // branch.
                                        if (Enum.TryParse(newEvent.MsgType + "_" + o.MsgType, true, out Evbevio.LOG_EVENT_TYPE_UI msgTypeUI))
                                        {
                                            joinedEvent.MsgTypeUI = msgTypeUI;
                                            _deviceLogEventListUI.Add(joinedEvent);
                                            authIgnoreEvents.Add(o);
                                            authIgnoreEvents.Add(newEvent);
                                            notAuthEvent = true;
                                        }
                                    }
                                }
                            }

                            if (!notAuthEvent)
                            {
                                if (!authIgnoreEvents.Contains(o))
                                {
                                    // The event is added even when its type has no UI match, and
                                    // then MsgTypeUI keeps its previous value.
                                    if (Enum.TryParse(o.MsgType.ToString(), true, out Evbevio.LOG_EVENT_TYPE_UI msgTypeUI))
                                    {
                                        o.MsgTypeUI = msgTypeUI;
                                    }
                                    _deviceLogEventListUI.Add(o);
                                }
                            }
                        }
                    });
                    GC.Collect();
                }
                // Raised even when the list is null, but not while DataSync is true.
                OnPropertyChanged("LogEventListUIOrdered");
            }
        }
        /// <summary>
        /// Returns a new Command on each read. Running it sets DataSync to true, which blocks UI
        /// rebuilds, empties DataController's event list and requests every log type starting at 0.
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                return new Command
                (
                    execute: () =>
                    {
                        DataSync = true;
                        DataController.DeviceLogEvents.Clear();
                        DataController.CallGetLogData(Evbevio.LOG_EVENT_TYPE.ALL, 0);
                        GC.Collect();
                    }
                );
            }
        }
    }
}
