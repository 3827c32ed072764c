/*
 * Holds an item's bindable state: an id, four relay flags and an enabled flag, each of which
 * raises a change notification when set. IsDisabled is worked out from those five flags, so every
 * one of their setters also raises IsDisabled. Timer looks up TimerID in the global timer list
 * each time it is read.
 */
using System;
using System.Linq;

namespace XF_BrileRix
{
    public abstract class AuthenticationItem : BaseViewModel
    {
        public int UserID { get; set; }
        /// <summary>
        /// Stays -1 until a value is assigned.
        /// </summary>
        private int id = -1;
        /// <summary>
        /// The setter raises a change on every assignment, even one that repeats the current value.
        /// </summary>
        public virtual int Id
        {
            get { return id; }
            set
            {
                id = value;
                OnPropertyChanged("Id");
            }
        }

		public DateTime Created { get; set; }

        private bool _mainDoorRelay = false;
        public bool MainDoorRelay
        {
            get { return _mainDoorRelay; }
            set
            {
                _mainDoorRelay = value;
				OnPropertyChanged("MainDoorRelay");
				// IsDisabled is computed from this flag, so anything bound to it must be told as
				// well.
				OnPropertyChanged("IsDisabled");
			}
        }

        private bool _userRelay = false;
		public bool UserRelay
		{
            get { return _userRelay;}
            set
			{
                _userRelay = value;
				OnPropertyChanged("UserRelay");
				OnPropertyChanged("IsDisabled");
			}
		}

        private bool _gatewayRelay1 = false;
		public bool GatewayRelay1
		{
			get { return _gatewayRelay1; }
			set
			{
				_gatewayRelay1 = value;
				OnPropertyChanged("GatewayRelay1");
				OnPropertyChanged("IsDisabled");
			}
		}

        private bool _gatewayRelay2 = false;
		public bool GatewayRelay2
		{
            get { return _gatewayRelay2; }
			set
			{
                _gatewayRelay2 = value;
				OnPropertyChanged("GatewayRelay2");
				OnPropertyChanged("IsDisabled");
			}
		}

        private bool _enabled = false;
		public bool Enabled
		{
			get { return _enabled;}
			set
			{
				_enabled = value;
				OnPropertyChanged("Enabled");
				OnPropertyChanged("IsDisabled");
			}
		}

        private string iconSource;
        public string IconSource
        {
            get { return iconSource; }
            set
            {
                iconSource = value;
                OnPropertyChanged("IconSource");
            }
        }

        public virtual bool IsAdmin { get; set; }

        public bool DeleteinProgress { get; set; }

        /// <summary>
        /// True when the item is disabled or all four relays are off. For example, Enabled true
        /// with only GatewayRelay2 on gives false; turning that relay off then gives true.
        /// </summary>
        public bool IsDisabled
        {
            get { return !Enabled || (!MainDoorRelay && !UserRelay && !GatewayRelay1 && !GatewayRelay2);}
            set
            {
                // Setting IsDisabled only flips Enabled and leaves the relays alone. Setting it to
                // false can therefore still leave it reading true when every relay is off.
                Enabled = !value;
				OnPropertyChanged("Enabled");
				OnPropertyChanged("IsDisabled");
			}
        }

        public int? TimerID { get; set; }

        /// <summary>
        /// Searched in DataController.DeviceTimers.TimerList on each read, with no caching; returns
        /// null when no timer has a matching TimerID.
        /// </summary>
        public BrilerixTimer Timer
        {
            get { return DataController.DeviceTimers.TimerList.FirstOrDefault(t => t.TimerID == TimerID); }
        }
         
       public virtual string DisplayName { get; set; }


    }
}
