/*
 * Holds one timer's settings as a bindable view model and turns them into the hex text fields of a
 * C_Timer. Setters raise change notifications for themselves and for the properties computed from
 * them, and the seven flags in WeekDaysList drive the per-day colour strings and WeekdaysSummary.
 * c_timer picks a time-of-day encoding when Repeatable and a seconds-since-start-of-year encoding
 * otherwise, packing the days into a bit mask either way. While Automatic is on, StartInterval and
 * EndInterval read sunset and sunrise from the shared DataController.SystemSettings.TimerGeoData,
 * and the Automatic setter writes that shared object's status. Name checks and attached-user
 * counts query the shared DataController lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AppCenter.Crashes;
using XF_BrileRix.Common;
using XF_BrileRix.Resources;
using Xamarin.Essentials;

namespace XF_BrileRix
{
    public class BrilerixTimer : BaseViewModel
    {

        

        /// <summary>
        /// Starts at -1 until a TimerID is assigned; AttachedUserList, AttachedUsers and
        /// TimerNameExists all match on this value.
        /// </summary>
        private int timer_id = -1;
        private bool _enabled = true;
        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                // IsDisabled is computed from this field, so both names are raised.
                _enabled = value;
                OnPropertyChanged("Enabled");
                OnPropertyChanged("IsDisabled");
            }
        }
        private bool freePass = false;
        public bool FreePass
        {
            get { return freePass; }
            set
            {
                freePass = value;
                OnPropertyChanged("FreePass");
                OnPropertyChanged("UserAuthenticaton");
            }
        }
        private bool _userAuthenticaton = false;
        public bool UserAuthenticaton
        {
            get { return _userAuthenticaton; }
            set
            {
                _userAuthenticaton = value;
                OnPropertyChanged("UserAuthenticaton");
                OnPropertyChanged("TimerTypeImage");
                OnPropertyChanged("FreePass");
            }
        }

        private bool _doorLED = false;
        public bool DoorLED
        {
            get { return _doorLED; }
            set
            {
                _doorLED = value;
                OnPropertyChanged("DoorLED");
                OnPropertyChanged("TimerTypeImage");
                OnPropertyChanged("AutomaticAvailable");
            }
        }

        private bool _customRelay = false;
        public bool CustomRelay
        {
            get { return _customRelay; }
            set
            {
                _customRelay = value;
                OnPropertyChanged("CustomRelay");
                OnPropertyChanged("TimerTypeImage");

            }
        }

        private bool _repeatable = true;
        public bool Repeatable
        {
            get { return _repeatable; }
            set
            {
                _repeatable = value;
                OnPropertyChanged("Repeatable");
            }
        }

        

        private bool automatic;
        public bool Automatic
        {
            get { return automatic; }
            set
            {
                automatic = value;
                // This writes the status on shared settings, not on this timer, so switching
                // Automatic on any timer changes the geo timer status for all of them.
                DataController.SystemSettings.TimerGeoData.Status = automatic ? Evbevio.GEOTIMER_STATUS.GEOTIMER_APP_ACTIVE : Evbevio.GEOTIMER_STATUS.GEOTIMER_OFF;
                OnPropertyChanged("Automatic");
                OnPropertyChanged("AutomaticAvailable");
                // StartInterval and EndInterval switch between the stored values and the
                // sunset/sunrise values when this flag changes, so their bindings must refresh.
                OnPropertyChanged("StartInterval");
                OnPropertyChanged("EndInterval");
            }
        }

        bool geolocationPermisson = true;
        public bool GeolocationPermisson
        {
            get { return geolocationPermisson; }
            set
            {
                geolocationPermisson = value;
                // AutomaticAvailable is computed from this flag and has no setter of its own, so
                // its binding only refreshes through notifications raised here or in the DoorLED
                // and Automatic setters.
                OnPropertyChanged("AutomaticAvailable");
                OnPropertyChanged("Automatic");
                OnPropertyChanged("Enabled");
                OnPropertyChanged("StartInterval");
                OnPropertyChanged("EndInterval");
                OnPropertyChanged("DoorLED");
                OnPropertyChanged("TimerTypeImage");
                OnPropertyChanged("AutomaticAvailable");
            }
        }

        /// <summary>
        /// True only when DoorLED is on, automatic timers are available in the system settings and
        /// location permission is granted.
        /// </summary>
        public bool AutomaticAvailable => DoorLED && DataController.SystemSettings.AutoTimerAvailable && DoorLED && GeolocationPermisson;

        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        private string name;

        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public int TimerID
        {
            get { return timer_id; }
            set
            {
                if (timer_id != value)
                {
                    timer_id = value;
                    OnPropertyChanged("TimerID");
                }
            }
        }

        public DateTime StartDate
        {
            // Reads the stored interval even while Automatic is on, so the date and time pickers
            // show the manual value rather than sunset.
            get { return _startInterval.Date; }
            set
            {
                if (_startInterval.Date != value)
                {
                    // Keeps the current time of day and swaps in the new date; going through
                    // StartInterval applies its midnight adjustment.
                    StartInterval = value.Date.AddTicks(_startInterval.TimeOfDay.Ticks);
                    OnPropertyChanged("StartInterval");
                    OnPropertyChanged("StartTime");
                }
            }
        }
        private DateTime _startInterval;
        public DateTime StartInterval
        {
            get
            {
                // In automatic mode the shared sunset value replaces the stored start, and c_timer
                // encodes that value.
                if (!Automatic)
                    return _startInterval;
                else
                    return DataController.SystemSettings.TimerGeoData.Sunset;
            }
            set
            {
                if (_startInterval != value)
                {
                    // A value falling in the first minute of the day (hour 0, minute 0) is moved
                    // one minute later, so 00:00:30 is stored as 00:01:30.
                    if (value.Hour == 0 && value.Minute == 0)
                        value = value.AddMinutes(1);
                    _startInterval = value;
                    OnPropertyChanged("StartInterval");
                    OnPropertyChanged("StartTime");
                }
            }
        }

        public TimeSpan StartTime
        {
            get { return _startInterval.TimeOfDay; }
            // Combines the stored date with the new time of day; a TimeSpan of a day or more would
            // move into a later date.
            set { StartInterval = _startInterval.Date.AddTicks(value.Ticks); }
        }

        public DateTime EndDate
        {
            get { return _endInterval.Date; }
            set
            {
                if (_endInterval.Date != value)
                {
                    EndInterval = value.Date.AddTicks(_endInterval.TimeOfDay.Ticks);

                    OnPropertyChanged("EndInterval");
                    OnPropertyChanged("EndTime");
                }
            }
        }
        private DateTime _endInterval;
        public DateTime EndInterval
        {
            get
            {
                // In automatic mode the shared sunrise value replaces the stored end.
                if(!Automatic)
                    return _endInterval;
                else
                    return DataController.SystemSettings.TimerGeoData.Sunrise;
            }
            set
            {
                if (_endInterval != value)
                {
                    // Same first-minute rule as StartInterval: 00:00:45 becomes 00:01:45.
                    if (value.Hour == 0 && value.Minute == 0)
                        value = value.AddMinutes(1);
                    _endInterval = value;
                    OnPropertyChanged("EndInterval");
                    OnPropertyChanged("EndTime");
                }
            }
        }

        public TimeSpan EndTime
        {
            get { return _endInterval.TimeOfDay; }
            set { EndInterval = _endInterval.Date.AddTicks(value.Ticks); }
        }

        public bool IsDisabled
        {
            get { return !Enabled; }
            // Writes the inverse through Enabled, whose setter already raises both names.
            set
            {
                Enabled = !value;
                OnPropertyChanged("IsDisabled");
                OnPropertyChanged("Enabled");
            }
        }

        public bool Finished { get; set; }

        /// <summary>
        /// Built fresh on every read from the current intervals and day flags, so the result
        /// reflects any change made since the last read.
        /// </summary>
        public C_Timer c_timer
        {
            get
            {
                if (Repeatable)
                    return CalculateTimerRepeatable(StartInterval, EndInterval, WeekDaysList);
                else
                    return CalculateTimer(StartInterval, EndInterval, WeekDaysList);
            }
        }

        /// <summary>
        /// Seven flags indexed 0 to 6, Monday first, as the WeekdaysSummary labels show; the
        /// ColorDay and BackgroundColorDay getters index all seven, so the list must keep at least
        /// that many.
        /// </summary>
        public ThreadSafeBindableCollection<bool> WeekDaysList;

        public BrilerixTimer()
        {
            _startInterval = DateTime.Now;
            _endInterval = DateTime.Now;
            // Every day starts unselected, which encodes as a day mask of 0.
            WeekDaysList = new ThreadSafeBindableCollection<bool>() { false, false, false, false, false, false, false };
            // Item changes in the list are turned into property notifications for the per-day
            // colours.
            WeekDaysList.CollectionChanged += WeekDaysList_CollectionChanged;
        }

        /// <summary>
        /// A separate timer with the same settings and its own WeekDaysList, so a detail page can
        /// put it back into the timer list when editing is cancelled.
        /// </summary>
        public BrilerixTimer Copy()
        {
            // Fields are assigned directly so no change notifications fire and the Automatic
            // setter does not touch the shared geo status.
            var copy = new BrilerixTimer
            {
                timer_id = timer_id,
                _enabled = _enabled,
                freePass = freePass,
                _userAuthenticaton = _userAuthenticaton,
                _doorLED = _doorLED,
                _customRelay = _customRelay,
                _repeatable = _repeatable,
                automatic = automatic,
                geolocationPermisson = geolocationPermisson,
                isSelected = isSelected,
                name = name,
                _startInterval = _startInterval,
                _endInterval = _endInterval,
                Finished = Finished,
                Dummy = Dummy,
                WeekDaysList = new ThreadSafeBindableCollection<bool>(WeekDaysList.ToList())
            };
            // The list created by the constructor, which carried the subscription, was replaced by
            // the initializer, so the copy's new list has to be hooked up here.
            copy.WeekDaysList.CollectionChanged += copy.WeekDaysList_CollectionChanged;
            return copy;
        }

        public string GetNewTimerName()
        {
            string sName = "";
            // Tries numbers from the current timer count plus one up to 50 and returns the first
            // unused one; with 3 timers the first candidate is number 4. An empty list returns
            // number 1 right away, and if every candidate is taken the last one tried is returned.
            for (int i = DataController.DeviceTimers.TimerList.Count; i < 50; i++)
            {
                sName = string.Format("{0} {1}", StringResources.TimerDefaultName, (i + 1).ToString());
                if (DataController.DeviceTimers.TimerList.Count != 0)
                {
                    if (DataController.DeviceTimers.TimerList.Any(x => x.Name == sName))
                        continue;
                    else
                        return sName;
                }
                return sName;
            }
            // Reached with an empty string when the list already holds 50 or more timers, since
            // the loop body never runs.
            return sName;
        }

        public bool TimerNameExists(string sName, int iTimerID)
        {
            // The timer with iTimerID is excluded, so a timer keeping its own name does not count
            // as a clash.
            return DataController.DeviceTimers.TimerList.Any(x => x.Name == sName && x.TimerID != iTimerID);
        }

        void WeekDaysList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("WeekDaysList");
            // Raises all fourteen colour properties, since the event arguments are not used to
            // find which day changed.
            for (int i = 0; i < 7; i++)
            {
                OnPropertyChanged("ColorDay" + i.ToString());
                OnPropertyChanged("BackgroundColorDay" + i.ToString());
            }
        }

        const string EnabledBackgroundColor = "#AA4CD964";
        const string DisabledBackgroundColor = "Transparent";
        const string EnabledColor = "White";
        const string DisabledColor = "#808080";

        public string ColorDay0 { get { if (!WeekDaysList[0]) return DisabledColor; else return EnabledColor; } }
        public string ColorDay1 { get { if (!WeekDaysList[1]) return DisabledColor; else return EnabledColor; } }
        public string ColorDay2 { get { if (!WeekDaysList[2]) return DisabledColor; else return EnabledColor; } }
        public string ColorDay3 { get { if (!WeekDaysList[3]) return DisabledColor; else return EnabledColor; } }
        public string ColorDay4 { get { if (!WeekDaysList[4]) return DisabledColor; else return EnabledColor; } }
        public string ColorDay5 { get { if (!WeekDaysList[5]) return DisabledColor; else return EnabledColor; } }
        public string ColorDay6 { get { if (!WeekDaysList[6]) return DisabledColor; else return EnabledColor; } }

        public string BackgroundColorDay0 { get { if (!WeekDaysList[0]) return DisabledBackgroundColor; else return EnabledBackgroundColor; } }
        public string BackgroundColorDay1 { get { if (!WeekDaysList[1]) return DisabledBackgroundColor; else return EnabledBackgroundColor; } }
        public string BackgroundColorDay2 { get { if (!WeekDaysList[2]) return DisabledBackgroundColor; else return EnabledBackgroundColor; } }
        public string BackgroundColorDay3 { get { if (!WeekDaysList[3]) return DisabledBackgroundColor; else return EnabledBackgroundColor; } }
        public string BackgroundColorDay4 { get { if (!WeekDaysList[4]) return DisabledBackgroundColor; else return EnabledBackgroundColor; } }
        public string BackgroundColorDay5 { get { if (!WeekDaysList[5]) return DisabledBackgroundColor; else return EnabledBackgroundColor; } }
        public string BackgroundColorDay6 { get { if (!WeekDaysList[6]) return DisabledBackgroundColor; else return EnabledBackgroundColor; } }

        public bool Dummy { get; set; }

        /// <summary>
        /// Precedence is FreePass first (returned at once), then CustomRelay, then
        /// UserAuthenticaton, then DoorLED, with the user type as the default; later assignments
        /// override earlier ones.
        /// </summary>
        public string Data_IO
        {
            get
            {
                string sDataIO = Rutine.Int2HexStr(Convert.ToInt32(Evbevio.DATA_IO_TIMER.USER_FINGER_PHONE), 1);
                if (DoorLED) sDataIO = Rutine.Int2HexStr(Convert.ToInt32(Evbevio.DATA_IO_TIMER.DOOR_LED), 1);

                if (FreePass) return Rutine.Int2HexStr(Convert.ToInt32(Evbevio.DATA_IO_TIMER.FREE_PASS), 1);

                if (UserAuthenticaton) sDataIO = Rutine.Int2HexStr(Convert.ToInt32(Evbevio.DATA_IO_TIMER.USER_FINGER_PHONE), 1);
                if (CustomRelay) sDataIO = Rutine.Int2HexStr(Convert.ToInt32(Evbevio.DATA_IO_TIMER.CUSTOM_RELAY), 1);
           
                return sDataIO;
            }
        }

        public string TimerTypeImage
        {
            get
            {
                // Checks UserAuthenticaton, then DoorLED, then CustomRelay; with none of them set
                // there is no image.
                if (UserAuthenticaton) return "people_small";
                if (DoorLED) return "light";
                if (CustomRelay) return "relay_gray_small";
                return null;
            }
        }

        public List<BrilerixUser> AttachedUserList
        {
            get
            {
                // Filters the shared user list on every read; nothing raises this name, so
                // bindings refresh only when rebound.
                return DataController.Users.UserList.Where(u => u.TimerId == TimerID).ToList();
            }
        }

        public int AttachedUsers
        {
            get
            {
                // DataChanged raises this name so a list row can update its count after users
                // change.
                return DataController.Users.UserList.Count(u => u.TimerId == TimerID);
            }
        }

        #region C_TIMER
        // CREA TIMER 
        public C_Timer CalculateTimerRepeatable(DateTime from, DateTime to, ThreadSafeBindableCollection<bool> days)
        {
            C_Timer c_timer = new C_Timer
            {
                DATA_TSTART = Rutine.Int2HexStr(from.Hour * Evbevio.cHour + from.Minute * Evbevio.cMinute + from.Second, 4),
                DATA_TEND = Rutine.Int2HexStr(to.Hour * Evbevio.cHour + to.Minute * Evbevio.cMinute + to.Second, 4)
            };

            // The same mask goes into DATA_MDAY for both encodings.
            int fDay = CalculateWeekDays(days);

            c_timer.DATA_MDAY = Rutine.Int2HexStr(fDay, 1);
            var iType = Convert.ToInt32(Evbevio.TIMERX_PERIOD.PERIODIC);
            c_timer.DATA_TYPE = Rutine.Int2HexStr(iType, 1);

            return c_timer;
        }

        public C_Timer CalculateTimer(DateTime from, DateTime to, ThreadSafeBindableCollection<bool> days)
        {
            C_Timer c_timer = new C_Timer
            {
                DATA_TSTART = Rutine.Int2HexStr(CalculateDateTimeNumber(from), 4),
                DATA_TEND = Rutine.Int2HexStr((int)to.Subtract(new DateTime(from.Year, 1, 1, 0, 0, 0)).TotalSeconds, 4)
            };

            int fDay = CalculateWeekDays(days);

            c_timer.DATA_MDAY = Rutine.Int2HexStr(fDay, 1);
            var iType = Convert.ToInt32(Evbevio.TIMERX_PERIOD.ONCE);
            c_timer.DATA_TYPE = Rutine.Int2HexStr(iType, 1);

            return c_timer;
        }

        private static int CalculateWeekDays(ThreadSafeBindableCollection<bool> days)
        {
            int fDay = 0;
            // Day i adds 2 to the power i: Monday and Wednesday give 1 + 4 = 5, all seven days
            // give 127; indexes past 6 add nothing.
            for (int i = 0; i < days.Count; i++)
            {
                if (days[i])
                {
                    switch (i)
                    {
                        case 0: fDay += 1; break;
                        case 1: fDay += 2; break;
                        case 2: fDay += 4; break;
                        case 3: fDay += 8; break;
                        case 4: fDay += 16; break;
                        case 5: fDay += 32; break;
                        case 6: fDay += 64; break;
                    }
                }
            }
            return fDay;
        }

        private static int CalculateDateTimeNumber(DateTime tstart)
        {
            // One day and one minute after the start of the year gives 86400 + 60 = 86460.
            var t = tstart.Subtract(new DateTime(tstart.Year, 1, 1, 0, 0, 0));
            return (int)t.TotalSeconds;
        }

        public static DateTime GetDateTimeFromNumber(int number)
        {
            // Decodes against the current year, not the year used when encoding, so the result is
            // only correct for values encoded in the same year.
            DateTime dt = DateTime.Now;
            dt = new DateTime(dt.Year, 1, 1, 0, 0, 0);
            return dt.AddSeconds((double)number);
        }

        #endregion

        public void WeekDaysListChanged()
        {
            // Passing null event arguments is fine because the handler does not read them.
            WeekDaysList_CollectionChanged(this, null);

            OnPropertyChanged("ColorDay0");
            OnPropertyChanged("ColorDay1");
            OnPropertyChanged("ColorDay2");
            OnPropertyChanged("ColorDay3");
            OnPropertyChanged("ColorDay4");
            OnPropertyChanged("ColorDay5");
            OnPropertyChanged("ColorDay6");

            OnPropertyChanged("BackgroundColorDay0");
            OnPropertyChanged("BackgroundColorDay1");
            OnPropertyChanged("BackgroundColorDay2");
            OnPropertyChanged("BackgroundColorDay3");
            OnPropertyChanged("BackgroundColorDay4");
            OnPropertyChanged("BackgroundColorDay5");
            OnPropertyChanged("BackgroundColorDay6");
            // Only this method raises WeekdaysSummary; the collection-changed handler does not.
            OnPropertyChanged("WeekdaysSummary");
        }

        /// <summary>
        /// Raises the values a list row shows after the timer is reloaded or edited elsewhere.
        /// </summary>
        public void DataChanged()
        {
            OnPropertyChanged("Name");
            OnPropertyChanged("AttachedUsers");
            OnPropertyChanged("Enabled");
            OnPropertyChanged("Repeatable");
            OnPropertyChanged("StartInterval");
            OnPropertyChanged("EndInterval");
        }

        public string WeekdaysSummary
        {
            get
            {
                var weekDaysStrings = new List<string>();

                // Each day is shortened to its first three letters, or two on displays at most 500
                // pixels wide; a label shorter than that makes Substring throw.
                int byteCount = 3;

                if(DeviceDisplay.MainDisplayInfo.Width <= 500)
                    byteCount = 2;

                if (WeekDaysList[0])
                    weekDaysStrings.Add(StringResources.WeekdayMondayLabel.Substring(0, byteCount).ToUpper());

                if (WeekDaysList[1])
                    weekDaysStrings.Add(StringResources.WeekdayTuesdayLabel.Substring(0, byteCount).ToUpper());

                if (WeekDaysList[2])
                    weekDaysStrings.Add(StringResources.WeekdayWednesdayLabel.Substring(0, byteCount).ToUpper());

                if (WeekDaysList[3])
                    weekDaysStrings.Add(StringResources.WeekdayThursdayLabel.Substring(0, byteCount).ToUpper());

                if (WeekDaysList[4])
                    weekDaysStrings.Add(StringResources.WeekdayFridayLabel.Substring(0, byteCount).ToUpper());

                if (WeekDaysList[5])
                    weekDaysStrings.Add(StringResources.WeekdaySaturdayLabel.Substring(0, byteCount).ToUpper());

                if (WeekDaysList[6])
                    weekDaysStrings.Add(StringResources.WeekdaySundayLabel.Substring(0, byteCount).ToUpper());


                // Days are listed Monday to Sunday, comma separated; with no day selected the
                // result is an empty string.
                return string.Join(", ", weekDaysStrings);

            }
        }
    }
}
