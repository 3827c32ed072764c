/*
 * Models one access-control user as a bindable object that owns three lists of authentication
 * items: fingers with their fingerprints, phone/NFC devices and keypad codes. The user's counts,
 * admin flag, relay flags, timer and status icon are all derived from those lists. Most add and
 * remove methods hook or unhook each item's PropertyChanged, raise notifications for the derived
 * properties and call DataController.Users.Changed, and the collections' CollectionChanged events
 * re-raise the same notifications. The timer is stored on each item, not on the user: TimerId
 * reads the first one set and writes all of them, and Timer resolves it against
 * DataController.DeviceTimers. KeyCode and NfcDevice compute their display text and icon from
 * their code or IMEI, and TcpLogEvent formats one logged device message for display.
 */
using Evbevio.SharedEntities;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;

namespace XF_BrileRix
{
	public class BrilerixUser : BaseViewModel
	{
		/// <summary>
		/// Reads a flag shared by all users from DataController.Users; having no backing field, it
		/// is refreshed in bindings only when DataSyncChanged raises its notification.
		/// </summary>
		public bool KeycodeDataSync => DataController.Users.KeycodeDataSync;

		/// <summary>
		/// Builds a new collection on every call, fingers first, then NFC devices, then keycodes;
		/// it is a snapshot, so later changes to the three lists do not reach it and callers must
		/// read it again after a change.
		/// </summary>
		public ThreadSafeBindableCollection<AuthenticationItem> AllAuthItemsList()
		{
			ThreadSafeBindableCollection<AuthenticationItem> itemList = new ThreadSafeBindableCollection<AuthenticationItem>();

			if (FingerList.Count > 0) { FingerList.ForEach(f => { itemList.Add(f); }); }

			if (NfcDeviceList.Count > 0) { NfcDeviceList.ForEach(n => { itemList.Add(n); }); }

			if (KeyCodeList.Count > 0) { KeyCodeList.ForEach(k => { itemList.Add(k); }); }

			return itemList;
		}

		public int Id { get; set; }
		public int PhotoId { get; set; }
        private string _name;
        public string Name
		{
			get { return _name; }
			set
			{
				_name = value;
				OnPropertyChanged("Name");
			}
		}
		public ThreadSafeBindableCollection<Finger> FingerList { get; set; } = new ThreadSafeBindableCollection<Finger>();
		public ThreadSafeBindableCollection<NfcDevice> NfcDeviceList { get; set; } = new ThreadSafeBindableCollection<NfcDevice>();
		public ThreadSafeBindableCollection<KeyCode> KeyCodeList { get; set; } = new ThreadSafeBindableCollection<KeyCode>();

        public int FingerCount { get => FingerList.Count; }
		public int NfcDeviceCount { get => NfcDeviceList.Count; }
		public int KeyCodeCount { get => KeyCodeList.Count; }
		/// <summary>
		/// Sums fingerprints over all fingers, counting a null finger or a null FingerprintList as
		/// 0; e.g. fingers with 2 and 3 prints give 5.
		/// </summary>
		public int FingerprintCount { get => FingerList.Sum(f => f?.FingerprintList?.Count ?? 0); }
		
		public string ConnectionImage { get; set; } = "signal_ns";

		/// <summary>
		/// Reads the backing field, so it changes only through the Enabled setter, which is why
		/// that setter also raises NameTextColor.
		/// </summary>
		public string NameTextColor
		{
			get
			{
				if (_enabled) { return "#FFFFFF"; }
				else { return "#AAAAAA"; }
			}
		}

        private bool _enabled;
        public bool Selected { get; set; }
		public bool Enabled
		{
			get { return _enabled; }
			set
			{
				_enabled = value;
				OnPropertyChanged("Enabled");
				OnPropertyChanged("IsDisabled");
				OnPropertyChanged("IsDisabledOrHasTimer");
				OnPropertyChanged("StatusImageSource");
                OnPropertyChanged("NameTextColor");
                OnPropertyChanged("MainDoorRelay");
                OnPropertyChanged("UserRelay");
			}
		}
		public bool IsDisabled
		{
			get { return !Enabled; }
			// Setting IsDisabled goes through Enabled, so all of Enabled's notifications fire from
			// either property.
			set { Enabled = !value; }
		}
		/// <summary>
		/// True when the user is disabled or when any authentication item carries a timer ID.
		/// </summary>
		public bool IsDisabledOrHasTimer { get => IsDisabled || TimerId != null; }
		/// <summary>
		/// Looks only at fingers, so NFC devices and keycodes never make a user admin; the
		/// null-conditional makes a null FingerList read as false.
		/// </summary>
		public bool IsAdmin { get => FingerList?.ToList().Exists(f => f.IsAdmin) == true ? true : false; }

		// ALL authentication items must have the same timerId
		public int? TimerId
		{
			get 
			{
                // Collects non-null timer IDs in the order fingers, NFC devices, keycodes and
                // returns the first, so a finger's timer wins over a device's; e.g. no finger
                // timers and an NFC device with timer 3 gives 3, and no timers at all gives null.
                // Items are not compared with each other here.
                var allIds = new List<int?>();

				// convert active finger timer lists to ID lists
				var fingerTimerIds = FingerList.Where(f => f.TimerID != null).ToList().ConvertAll(f1 => f1.TimerID);
				var nfcDeviceTimerIds = NfcDeviceList.Where(f => f.TimerID != null).ToList().ConvertAll(n => n.TimerID);
				var KeycodeTimerIds = KeyCodeList.Where(f => f.TimerID != null).ToList().ConvertAll(n => n.TimerID);

                // add the ID lists into the list of ALL authentication items
                allIds.AddRange(fingerTimerIds);
				allIds.AddRange(nfcDeviceTimerIds);
				allIds.AddRange(KeycodeTimerIds);

				if (allIds.Count() > 0) return allIds.FirstOrDefault();
				else return null;
			}
			set
			{
				// Writes the same value to every item of all three lists, so assigning null clears
				// the timer from the whole user; a user with no items keeps nothing and the getter
				// still returns null.
				FingerList.ForEach(f =>
				{
					f.TimerID = value;
				});
                NfcDeviceList.ForEach(n =>
                {
                    n.TimerID = value;
                });
                KeyCodeList.ForEach(k =>
                {
                    k.TimerID = value;
                });

				OnPropertyChanged("TimerId");
				OnPropertyChanged("Timer");
				OnPropertyChanged("IsDisabledOrHasTimer");
				OnPropertyChanged("StatusImageSource");

                // Called after all items are updated, so anything it triggers reads the new timer
                // ID from every item.
                DataController.DeviceTimers.DataChanged();
            }
		}

		public BrilerixTimer Timer
		{
			get
			{
				// Resolves the ID against the shared timer list on each read; a TimerId with no
				// matching timer gives null.
				return DataController.DeviceTimers.TimerList.FirstOrDefault(t => t.TimerID == TimerId);
			}
		}

		public string StatusImageSource
		{
			get
			{
				// The checks are ordered: a disabled user shows the disabled icon even with a
				// timer, a user without a timer shows no icon, and an assigned timer shows
				// timers_small unless it is found and enabled, which gives timer_red.
				if (IsDisabled)
					return "disabled";
				if (TimerId == null)
					return "";

				if (Timer?.Enabled != true)
					return "timers_small";
				else
					return "timer_red";
			}
		}

		/// <summary>
		/// A snapshot of the user's own values (id, photo, name, enabled, selection, image); the
		/// finger, NFC and keycode lists stay with the original.
		/// </summary>
		public BrilerixUser Copy()
		{
			return new BrilerixUser { Id = Id, PhotoId = PhotoId, _name = _name, _enabled = _enabled, Selected = Selected, ConnectionImage = ConnectionImage };
		}

		public BrilerixUser()
        {
			// All three collections share one handler, so any change they report refreshes the
			// counts, lists and derived flags.
			FingerList.CollectionChanged += AuthenticationItemList_CollectionChanged;
			NfcDeviceList.CollectionChanged += AuthenticationItemList_CollectionChanged;
			KeyCodeList.CollectionChanged += AuthenticationItemList_CollectionChanged;
        }

		private void AuthenticationItemList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			OnPropertyChanged("FingerList");
			OnPropertyChanged("NfcDeviceList");
			OnPropertyChanged("KeyCodeList");
			OnPropertyChanged("FingerCount");
			OnPropertyChanged("NfcDeviceCount");
			OnPropertyChanged("KeyCodeCount");
			OnPropertyChanged("Enabled");
			OnPropertyChanged("IsDisabled");
			OnPropertyChanged("IsAdmin");
			OnPropertyChanged("AllAuthItemsList");
			OnPropertyChanged("MainDoorRelay");
			OnPropertyChanged("UserRelay");
		}

		public int getImage()
		{
			return 1;
		}

		/// <summary>
		/// Counts how many fingers carry the given FingerNo, not how many fingerprints they hold.
		/// </summary>
		public int getFingerCountByFingerId(int searchFingerNo)
		{
			return FingerList
				.Where(f => f.FingerNo == searchFingerNo)
				.Select(f => f)
				.Count();
		}

        public Finger AddNewFinger(int fingerNo)
        {
            int maxId = 0;

            // The new Id is one more than the largest existing finger Id, or 1 for an empty list;
            // e.g. Ids 1 and 4 give 5, and gaps left by removed fingers are not reused.
            if (FingerList.Count > 0)
            {
                maxId = FingerList.Max(f => f.Id);
            }

            Finger newFinger = new Finger(maxId + 1, fingerNo);

            // Subscribing lets changes to the finger's relay flags re-raise MainDoorRelay and
            // UserRelay on the user; RemoveFinger and ClearFingerList undo it.
            newFinger.PropertyChanged += AuthDevice_PropertyChanged;

            FingerList.Add(newFinger);

            OnPropertyChanged("FingerCount");
            OnPropertyChanged("Enabled");
            OnPropertyChanged("IsDisabled");
            OnPropertyChanged("IsAdmin");
            OnPropertyChanged("MainDoorRelay");
            OnPropertyChanged("UserRelay");
            DataController.Users.Changed();
            return newFinger;
        }

		/// <summary>
		/// Returns the fingerprint count of the first finger with that FingerNo, or 0 when none
		/// matches, since FirstOrDefault on an int sequence yields 0.
		/// </summary>
		public int getFingerCount(int fingerId)
		{
			return FingerList
				.Where(f => f.FingerNo == fingerId)
				.Select(f => f)
				.Select(f => f.GetFingerprintCount())
				.FirstOrDefault();
		}

		public Finger getFingerById(int curFingerId)
		{
			return FingerList
				.Where(f => f.Id == curFingerId)
				.FirstOrDefault();
		}

		public Finger getFingerByFingerNo(int fingerNo)
		{
			return FingerList
				.Where(f => f.FingerNo == fingerNo)
				.FirstOrDefault();
		}

		public void ClearFingerList()
		{
			// Handlers are detached before clearing so the removed fingers no longer raise relay
			// notifications on this user.
			FingerList.ForEach(f => {f.PropertyChanged -= AuthDevice_PropertyChanged;});
			FingerList.Clear();
		}

		/// <summary>
		/// Matches by IMEI with ordinal string equality; the int overload below matches by Id.
		/// </summary>
		public NfcDevice getNfcDeviceById(string IMEI)
		{
			return NfcDeviceList
				.Where(d => d.IMEI == IMEI)
				.FirstOrDefault();
		}

		public NfcDevice getNfcDeviceById(int id)
		{
			return NfcDeviceList
				.Where(d => d.Id == id)
				.FirstOrDefault();
		}

        public KeyCode getKeycodeById(int id)
        {
            return KeyCodeList
                .Where(d => d.Id == id)
                .FirstOrDefault();
        }

		public NfcDevice AddNewNfcDevice()
		{
			// Starts with an empty IMEI, which gives the nfc_gray icon, and Id -1; MainDoorRelay
			// is set before subscribing, so that assignment raises no relay notification on the
			// user.
			NfcDevice newNfc = new NfcDevice("", (-1));
			newNfc.MainDoorRelay = true;
			newNfc.PropertyChanged += AuthDevice_PropertyChanged;
			NfcDeviceList.Add(newNfc);
			DataController.Users.Changed();
			return newNfc;
		}

		public Finger addNewFinger()
		{
			int maxId = 0;
			// The filter reads maxId as it changes, so each finger it yields raises the bound;
			// e.g. Ids 3, 1, 5 yield 3 then 5, and the new finger gets Id 6.
			foreach (Finger finger in FingerList
				.Where(f => f.Id > maxId)
				.Select(f => f))
				maxId = finger.Id;

			// The new finger gets FingerNo 0 and, unlike AddNewFinger, no PropertyChanged
			// subscription and no DataController.Users.Changed call.
			Finger newFinger = new Finger(maxId+1, 0);
			FingerList.Add(newFinger);

			return newFinger;

		}

		public void addNewFinger(Finger newFinger)
		{
			// The finger is added as given, keeping its own Id and FingerNo.
			FingerList.Add(newFinger);

			OnPropertyChanged("FingerList");
			OnPropertyChanged("NfcDeviceList");
			OnPropertyChanged("KeyCodeList");
			OnPropertyChanged("FingerCount");
			OnPropertyChanged("NfcDeviceCount");
			OnPropertyChanged("KeyCodeCount");
			OnPropertyChanged("Enabled");
			OnPropertyChanged("IsDisabled");
			OnPropertyChanged("IsAdmin");
			OnPropertyChanged("AllAuthItemsList");
			OnPropertyChanged("MainDoorRelay");
			OnPropertyChanged("UserRelay");
			DataController.Users.Changed();
		}

		public void AddNewNfcDevice(NfcDevice nfcDevice)
		{
			nfcDevice.PropertyChanged += AuthDevice_PropertyChanged;
			NfcDeviceList.Add(nfcDevice);
			DataController.Users.Changed();
		}

        public void AddNewKeycode(KeyCode keycode)
        {
            keycode.PropertyChanged += AuthDevice_PropertyChanged;

            // Scenario:
            //  -   Access the "Add User" screen
            //  -   Tap on add keycode (Backend adds a temporary keycode with a temporary ID if it has not exist)
            //  -   Drag to the bottom and let the Data sync process continue
            //  -   After the process finishes, the keycode with a new ID is added to KeyCodeList
            //  -   Repeat the steps above, the keycode with a different ID is added to the KeyCodeList
            //  -   Solution: check if the keycode ID or the keycode code exists
            if (!KeyCodeList.Any(c => c.Id == keycode.Id || c.Code == keycode.Code))
            {
                // Users.Changed is reported only when the keycode is actually added; a duplicate
                // by Id or Code is dropped without any notification.
                KeyCodeList.Add(keycode);
                DataController.Users.Changed();
            }
        }


		public void RemoveNfcDevice(NfcDevice nfcDevice)
		{
			// Detaching first means the removed device can no longer notify this user.
			nfcDevice.PropertyChanged -= AuthDevice_PropertyChanged;
			NfcDeviceList.Remove(nfcDevice);
			OnPropertyChanged("MainDoorRelay");
			OnPropertyChanged("UserRelay");
			DataController.Users.Changed();
		}

        public void RemoveKeycode(KeyCode keycode)
        {
            keycode.PropertyChanged -= AuthDevice_PropertyChanged;
            KeyCodeList.Remove(keycode);
            OnPropertyChanged("MainDoorRelay");
            OnPropertyChanged("UserRelay");
            DataController.Users.Changed();
        }

        public void RemoveFinger(Finger finger)
		{
			finger.PropertyChanged -= AuthDevice_PropertyChanged;
			FingerList.Remove(finger);
			
			OnPropertyChanged("FingerList");
			OnPropertyChanged("NfcDeviceList");
			OnPropertyChanged("KeyCodeList");
			OnPropertyChanged("FingerCount");
			OnPropertyChanged("NfcDeviceCount");
			OnPropertyChanged("KeyCodeCount");
			OnPropertyChanged("Enabled");
			OnPropertyChanged("IsDisabled");
			OnPropertyChanged("IsAdmin");
			OnPropertyChanged("AllAuthItemsList");
			OnPropertyChanged("MainDoorRelay");
			OnPropertyChanged("UserRelay");
			DataController.Users.Changed();
		}

		public void RemoveFingerByFPID(int fpid)
		{
			// Finds the first finger that holds a fingerprint with that Id and removes the whole
			// finger with all its fingerprints; nothing happens when no fingerprint matches.
			Finger finger = FingerList.FirstOrDefault(f => f.FingerprintList.ToList().Exists(
				fp => fp.Id == fpid));
			if (finger != null)
				RemoveFinger(finger);
		}

		public List<Fingerprint> GetAllFingerprints()
		{
			// Flattens every finger's fingerprints into a new list, in finger order.
			return FingerList
				.SelectMany(f => f.FingerprintList
					.Select(fp => fp))
				.ToList();
		}

		public Fingerprint getFingerprintById(int id)
		{
			return GetAllFingerprints()
				.Where(fp => fp.Id == id)
				.Select(fp => fp)
				.FirstOrDefault();
		}

        public void removeFingerprintById(int id)
        {
            // Pairs each matching fingerprint with its owning finger so it is removed from the
            // right list; returning right after the first removal stops the enumeration before it
            // advances over the list just changed, so only one fingerprint is removed even if Ids
            // repeat.
            foreach (var (f, fp) in FingerList.SelectMany(f => f.FingerprintList
                .Where(fp => fp.Id == id)
                .Select(fp => (f, fp))))
            {
                f.FingerprintList.Remove(fp);
                return;
            }
        }

        public Finger getFingerByFingerprintId(int fingerprintId)
		{
			// Returns the finger that owns the fingerprint, or null when no fingerprint has that
			// Id.
			return FingerList
				.SelectMany(f => f.FingerprintList
					.Where(fp => fp.Id == fingerprintId)
					.Select(fp => f))
				.FirstOrDefault();
		}

		public void CallSetTimerID()
		{
			// Sends the current Timer, which is null when TimerId is null or not found in the
			// timer list.
			DataController.SendMessage_AssignTimer2User(this, Timer, 24);
		}

		/// <summary>
		/// Raises the timer and relay notifications without changing any data, for when timer or
		/// item state changed outside this object.
		/// </summary>
		public void DataChanged()
		{
			OnPropertyChanged("TimerId");
			OnPropertyChanged("Timer");
			OnPropertyChanged("StatusImageSource");
			OnPropertyChanged("MainDoorRelay");
			OnPropertyChanged("UserRelay");
		}

		public bool MainDoorRelay
		{
			get
			{
				// True when any item in any of the three lists has MainDoorRelay set; each list is
				// copied before Exists, and a user with no items gives false.
				return FingerList.ToList().Exists(f => f.MainDoorRelay) ||
						KeyCodeList.ToList().Exists(k => k.MainDoorRelay) ||
						NfcDeviceList.ToList().Exists(n => n.MainDoorRelay);
			}
		}

        public bool UserRelay
        {
            get
            {
				// Same rule as MainDoorRelay, applied to each item's UserRelay flag.
				return FingerList.ToList().Exists(f => f.UserRelay) ||
						KeyCodeList.ToList().Exists(k => k.UserRelay) ||
                        NfcDeviceList.ToList().Exists(n => n.UserRelay);
            }
        }

        /// <summary>
        /// Re-raises both relay flags on any property change of a subscribed item, since the flags
        /// are computed from the items rather than stored.
        /// </summary>
        private void AuthDevice_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged("MainDoorRelay");
            OnPropertyChanged("UserRelay");
        }

		public bool HasAuthId(int authId)
		{
			// Looks for the Id across all three kinds of item, so a match does not tell which kind
			// holds it.
			return FingerList.Any(f => f.Id == authId) ||
				NfcDeviceList.Any(n => n.Id == authId) ||
				KeyCodeList.Any(k => k.Id == authId);
		}

        public void DataSyncChanged()
        {
            OnPropertyChanged("KeycodeDataSync");
        }
    }

    public class KeyCode : AuthenticationItem
    {
        private long _code;
        public long Code
        {
            get => _code;
            set
            {
                _code = value;
                OnPropertyChanged(nameof(Code));
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        /// <summary>
        /// Pads to the configured length, read on every call; e.g. Code 42 with KeyCodeLength 6
        /// gives 000042.
        /// </summary>
        public string FullCode => Code.ToString("D" + DataController.SystemSettings.KeyCodeLength);
        /// <summary>
        /// A negative Code is shown as a single asterisk; otherwise the digits after the label
        /// match FullCode.
        /// </summary>
        public override string DisplayName => $"{ Resources.StringResources.NumpadCodeListShowLabel } { (Code < 0 ? (object)'*' : Code.ToString("D" + DataController.SystemSettings.KeyCodeLength)) }";

        public KeyCode(int id, long code)
        {
            Id = id;
            // Assigning through the property raises the Code and DisplayName notifications during
            // construction.
            Code = code;
            IconSource = "keycode_small";
        }
    }

    public class NfcDevice : AuthenticationItem
    {
        private string _imei;
        public string IMEI
        {
            get => _imei;
            set
            {
                _imei = value;
                // The icon is recomputed on every IMEI change because it is taken from the IMEI's
                // last character.
                SetUpIconSource();
                OnPropertyChanged(nameof(IMEI));
                OnPropertyChanged(nameof(PhoneType));
                OnPropertyChanged(nameof(DisplayName));
                OnPropertyChanged(nameof(PhoneTypeDisplayName));
            }
        }

        private int _phoneType;
        public int PhoneType
        {
            get => _phoneType;
            set
            {
                _phoneType = value;
                OnPropertyChanged(nameof(IMEI));
                OnPropertyChanged(nameof(PhoneType));
                OnPropertyChanged(nameof(DisplayName));
                OnPropertyChanged(nameof(PhoneTypeDisplayName));
            }
        }

        public string PhoneTypeDisplayName
        {
            get
            {
                try
                {
                    // The phone type comes from the last IMEI character when it is a digit equal
                    // to the Android, iOS or BTDongle value; any other character gives the generic
                    // NFC title. An empty or null IMEI makes Last throw, which is reported to App
                    // Center Crashes and makes the result null, e.g. for a device made by
                    // AddNewNfcDevice until its IMEI is set.
                    if (int.TryParse(IMEI.Last().ToString(), out int imeiPhoneType))
                    {
                        switch (imeiPhoneType)
                        {
                            case (int)Evbevio.LOG_EVENT_TYPE_NFC.Android:
                                return "Android Phone";

                            case (int)Evbevio.LOG_EVENT_TYPE_NFC.iOS:
                                return "Apple iPhone";

                            case (int)Evbevio.LOG_EVENT_TYPE_NFC.BTDongle:
                                return "Brilerix BT dongle";
                        }
                    }
                    return Resources.StringResources.NfcDevicesTitle;
                }
                catch (Exception ex)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                }

                return null;
            }
        }

        public override string DisplayName => IMEI;

        public NfcDevice(string imei, int NfcID)
        {
            // The IMEI setter already runs SetUpIconSource, so the explicit call below repeats it
            // with the same result.
            IMEI = imei;
            Id = NfcID;
            SetUpIconSource();
        }

        private void SetUpIconSource()
        {
            // A blank IMEI falls through to nfc_gray.
            if (!string.IsNullOrWhiteSpace(IMEI))
            {
                if (int.TryParse(IMEI.Last().ToString(), out int imeiPhoneType))
                {
                    switch (imeiPhoneType)
                    {
                        case (int)Evbevio.LOG_EVENT_TYPE_NFC.Android:
                            IconSource = "android_gray";
                            return;

                        case (int)Evbevio.LOG_EVENT_TYPE_NFC.iOS:
                            IconSource = "ios_gray";
                            return;

                        case (int)Evbevio.LOG_EVENT_TYPE_NFC.BTDongle:
                            IconSource = "btdongle_gray";
                            return;
                    }
                }
                // A non-blank IMEI whose last character is not a known type gets the generic
                // nfc_gray icon.
                IconSource = "nfc_gray";
                return;
            }

            IconSource = "nfc_gray";
        }
    }

    public class TcpLogEvent: BaseViewModel
    {
        public int Id { get; set; }
        public Evbevio.MSG_TYPE MsgType { get; set; }

        private string _description;
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                // Values of 32 characters or more become an H: line with the first 32 characters
                // and, from 33 characters, a B: line with the rest; e.g. 40 characters give 32
                // then 8, exactly 32 give only the H: line ending in a newline, and shorter values
                // are stored unchanged.
                if (value.Length >= 32)
                {
                    _description = "H: " + value.Substring(0, 32) + Environment.NewLine;
                    if (value.Length >= 33)
                    {
                        _description = _description + "B: " + value.Substring(32, value.Length - 32);
                    }
                }
                else
                {
                    _description = value;
                }
            }
        }

        public string Details
        {
            get
            {
                // A null SessionId leaves the brackets empty.
                return $"{MsgType.ToString()} ({SessionId})";
            }
        }

        public DateTime Created { get; set; }
        public int? SessionId { get; set; }
        public int UserId { get; set; }
        public int DeviceId { get; set; }

        public MessageType Direction { get; set; }
        public string DirectionImage
        {
            get
            {
                // Response and Broadcast share the same arrow image; any other Direction value
                // falls back to chat_error.
                switch (Direction)
                {
                    case MessageType.Request:
                        return "arrow_accept";
                    case MessageType.Response:
                        return "arrow_right_red";
                    case MessageType.Broadcast:
                        return "arrow_right_red";
                    default:
                        return "chat_error";
                }
            }
        }
    }
}
