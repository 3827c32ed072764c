/*
 * Models one door reader as a bindable view model: it keeps the reader's name and SSID, signal
 * strength, communication type, MQTT and gateway settings, and the short-lived busy, unlocking,
 * unlocked and error states of an open request. Most getters are computed from several fields, so
 * each setter raises change notifications for every derived property that reads it, and the image
 * properties turn these states into resource names for the UI. SetBusy, SetUnlocked and
 * SetUnlockError set a state on the main thread and start a one-shot Xamarin.Forms timer that
 * clears it later. Setting CommunicationType to BLE starts a repeating timer that advances an
 * image counter so the door image alternates; Dispose or a closed UI stops it. Public members
 * without XmlIgnore/JsonIgnore are the ones XML and JSON serialization persist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Plugin.BLE.Abstractions.Contracts;
using Xamarin.Forms;
using XF_BrileRix.Common;
using XF_BrileRix.Messages;

namespace XF_BrileRix
{
	/// <summary>
	/// OnPropertyChanged comes from BaseViewModel; each string passed to it must match a property
	/// name exactly, or bindings to that property will not refresh.
	/// </summary>
	public class BrilerixDoorDevice : BaseViewModel, IDisposable
	{
		string _name;
		string _ssid;
		bool _busy;

        /// <summary>
        /// The Plugin.BLE handle is excluded from both serializers, so a deserialized device has no
        /// BLE handle until one is assigned.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public IDevice BleDevice { get; set; }

		/// <summary>
		/// Period in milliseconds of the BLE door-image timer started from the CommunicationType
		/// setter.
		/// </summary>
		int _changeBLEImgInterval = 1500;
		bool _unlocking = false;
		bool _unlocked = false;
		bool _unlockError = false;
		/// <summary>
		/// Holds the duration last passed to SetBusy, which BussyTimerLeft returns; nothing in this
		/// class counts it down.
		/// </summary>
		int _bussyTimerMillis = 0;
		/// <summary>
		/// Shared by SetUnlocked and SetUnlockError, so whichever runs later overwrites the value
		/// set by the other.
		/// </summary>
		int _unlockedTimerMillis = 0;

        double _rssi = -100;
        double _rssiTouch = -100;
        private ReaderCommunicationType communicationType;
        string _connectionImage = "signal_ns";
        bool disposedValue = false;
        /// <summary>
        /// Raw availability flag written by the Available setter; for non-Wifi types the Available
        /// getter also requires RSSI at or above the threshold.
        /// </summary>
        bool _available = false;

        /// <summary>
        /// These three plain auto-properties are stored apart from RSSITouch, which is backed by
        /// _rssiTouch and raises notifications; a write to one is not seen through the other.
        /// </summary>
        public double RssiTouch { get; set; } = -100;
        public double RssiRazlika { get; set; } = -100;
        public double RssiTouchoriginal { get; set; } = -100;

        [XmlIgnore]
        [JsonIgnore]
        public string Gateway_FirmwareVersion { get; set; } = "0.0.0";

        double _stepValueRelay = 2;
        decimal _gatewayRelay1Time = 2;
        decimal _gatewayRelay2Time = 2;

        bool _gatewayRelay1Enabled;
        bool _gatewayRelay2Enabled;

        string _gatewayRelay1Name;
        string _gatewayRelay2Name;

        /// <summary>
        /// Takes the moving-average smoothing factor from the system settings and seeds both relay
        /// names from localized resources, so the names are not null from construction on.
        /// </summary>
        public BrilerixDoorDevice ()
		{
            emaReader = new ExponentialMovingAverage();
            emaReader.Alpha = DataController.SystemSettings.RssiAlphaCtrlUnit;

            GatewayRelay1Name = Resources.StringResources.GatewayRelay1LabelText;
            GatewayRelay2Name = Resources.StringResources.GatewayRelay2LabelText;
        }

		public string Name 
		{
			get { return _name; }
			// Setting Name also rewrites SSID through FormatName; SSID's own setter leaves Name
			// unchanged, so the two can differ until Name is set again.
			set { 
				_name = value; 
				_ssid = FormatName(_name);
				OnPropertyChanged("SSID");
				OnPropertyChanged("Name");
			}
		}

		public string SSID 
		{
			get { return _ssid; }
			set { 
				_ssid = value;
				OnPropertyChanged("SSID");
				OnPropertyChanged("Name");
			}
		}
		public string Password { get; set; }

		[XmlIgnore]
		[JsonIgnore]
		public DateTime Updated { get; set; }

		/// <summary>
		/// Computed on every read: a factory SSID gives 0; otherwise BluetoothAlwaysOn gives 128,
		/// else BLE gives 0 and any other type 3, and DemoMode adds 64. For example
		/// BluetoothAlwaysOn with DemoMode yields 192, and a Wifi reader in demo mode yields 67.
		/// </summary>
		public int ApEncryption
        {
			get
            {
				if (DataController.IsFactorySSID(Name))
					return 0;

                var ap = BluetoothAlwaysOn ? 128 : CommunicationType == ReaderCommunicationType.BLE ? 0 : 3;
                if (DemoMode)
                    ap += 64;
                return ap;
            }
        }

        bool _changeTypeImg = false;
        int _imgTypeCounter = 0;
        bool _bluetoothAlwaysOn;
        bool _demoMode;
        bool nearDoor = false;
        bool doorOpenPermission = false;
        DoorOpenType doorOpenMode;

        /// <summary>
        /// Factory SSIDs are returned as given; any other name gets the configured prefix with
        /// spaces turned into underscores, so "Front Door" becomes the prefix followed by
        /// "Front_Door".
        /// </summary>
        public static string FormatName(string deviceName)
        {
			if (!DataController.IsFactorySSID(deviceName))

				return DataController.SystemSettings.SsidBrilerixPrefix + deviceName.Replace(" ", "_");
			return deviceName;
        }
        [XmlIgnore]
        [JsonIgnore]
        public ExponentialMovingAverage EmaReader { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public ExponentialMovingAverage emaReader;

		// Filter only WiFi devices that has RSSI above -90
		const int _availableThreshold = -90;


		/// <summary>
		/// Setting Busy only changes the flag; the setter raises every dependent property, because
		/// BusyNotAvailable, the MQTT flags and the images all read _busy through their getters.
		/// </summary>
		[XmlIgnore]
		[JsonIgnore]
		public bool Busy
        {
            get
            {
                return _busy;
            }
            set
            {
                _busy = value;

                OnPropertyChanged("Busy");
                OnPropertyChanged("BusyNotAvailable");
                OnPropertyChanged("Available");
                OnPropertyChanged("CommunicationTypeImg");
                OnPropertyChanged("DoorImg");
                OnPropertyChanged("DoorOpenBtnImg");
                OnPropertyChanged("Unlocking");
                OnPropertyChanged("Unlocked");

				OnPropertyChanged("BleNotAvailableButMqttInfo");
				OnPropertyChanged("NoMqttInfoNotBussy");
			}
        }

		[XmlIgnore]
		[JsonIgnore]
		public bool Unlocking
        {
            get
            {
                return _unlocking;
            }
            // Any new Unlocking value also clears a pending UnlockError and restarts the image
            // counter at 0, so the door image begins its cycle from the first frame.
            set
            {
                _unlocking = value;
                _unlockError = false;
				_imgTypeCounter = 0;

				OnPropertyChanged("Unlocking");
                OnPropertyChanged("Busy");
                OnPropertyChanged("BusyNotAvailable");
                OnPropertyChanged("Available");
                OnPropertyChanged("CommunicationTypeImg");
                OnPropertyChanged("DoorImg");
                OnPropertyChanged("DoorOpenBtnImg");
                OnPropertyChanged("Unlocked");
				OnPropertyChanged("UnlockError");

				OnPropertyChanged("BleNotAvailableButMqttInfo");
				OnPropertyChanged("NoMqttInfoNotBussy");
			}
        }

		[XmlIgnore]
		[JsonIgnore]
		public bool Unlocked
        {
            get
            {
                return _unlocked;
            }
            // Resets the image counter as Unlocking does, but leaves UnlockError as it is.
            set
            {
                _unlocked = value;
                _imgTypeCounter = 0;

				OnPropertyChanged("Unlocking");
                OnPropertyChanged("Busy");
                OnPropertyChanged("BusyNotAvailable");
                OnPropertyChanged("Available");
                OnPropertyChanged("CommunicationTypeImg");
                OnPropertyChanged("DoorImg");
                OnPropertyChanged("DoorOpenBtnImg");
                OnPropertyChanged("Unlocked");
                OnPropertyChanged("UnlockError");
				OnPropertyChanged("BleNotAvailableButMqttInfo");
			}

        }

		[XmlIgnore]
		[JsonIgnore]
		public bool UnlockError
        {
			get
            {
				return _unlockError;
            }
            set
            {
				_unlockError = value;

				OnPropertyChanged("UnlockError");
			}
		}

		[XmlIgnore]
		[JsonIgnore]
		public bool BusyNotAvailable
        {
            get
            {
                return _busy || !Available;
            }
        }

		[XmlIgnore]
		[JsonIgnore]
		public bool BleNotAvailableButMqttInfo
        {
            get
            {
				return (!Available && MqttInfoAvailable && UseMqttConnection && !Busy);
			}	
		}

		[XmlIgnore]
		[JsonIgnore]
		public bool NoMqttInfoNotBussy
        {
            get
            {
				return ((!MqttInfoAvailable || (MqttInfoAvailable && UseMqttConnection && Available)) && !Busy);
			}
		}

		/// <summary>
		/// Only raises notifications without changing any value, so bindings re-read the computed
		/// getters after state they depend on has changed elsewhere.
		/// </summary>
		public void StateChanged()
        {
            OnPropertyChanged("Busy");
            OnPropertyChanged("BusyNotAvailable");
            OnPropertyChanged("Available");
			OnPropertyChanged("BleNotAvailableButMqttInfo");
			OnPropertyChanged("NoMqttInfoNotBussy");
			OnPropertyChanged("CommunicationTypeImg");

            OnPropertyChanged("DoorImg");
            OnPropertyChanged("Unlocking");
            OnPropertyChanged("Busy");
            OnPropertyChanged("DoorImg");
            OnPropertyChanged("Unlocking");
            OnPropertyChanged("Unlocked");
            OnPropertyChanged("UnlockError");
            OnPropertyChanged("AvailableNotUnlocking");
        }
        [XmlIgnore]
		[JsonIgnore]
		public bool DateTimeChecked { get; set; } = false;
		/// <summary>
		/// Returns the duration of the last SetBusy call in milliseconds, or 0 before any call.
		/// </summary>
		public int BussyTimerLeft 
		{ 
			get 
			{ 
				return _bussyTimerMillis; 
			} 
		}

		/// <summary>
		/// Busy is set on the main thread, and a one-shot timer (its callback returns false) clears
		/// it after the given time. Each call starts its own timer, so after overlapping calls the
		/// earliest timer clears Busy even if a later call asked for longer.
		/// </summary>
		public void SetBusy(int timeMilliSeconds = 13000)
		{
			Device.BeginInvokeOnMainThread(() => { Busy = true; });

			_bussyTimerMillis = timeMilliSeconds;
			Device.StartTimer(
				TimeSpan.FromMilliseconds(_bussyTimerMillis),
				() =>
				{
					// The reset and its notifications are posted to the main thread, like the set
					// at the start of SetBusy.
					Device.BeginInvokeOnMainThread(() => { 
						Busy = false;
						OnPropertyChanged("AvailableNotUnlocking");
						OnPropertyChanged("BleNotAvailableButMqttInfo");
						OnPropertyChanged("NoMqttInfoNotBussy");
						});
					return false;
				});
		}

		/// <summary>
		/// Marks the door as opened and ends Unlocking in one main-thread step; after the delay
		/// Unlocked is cleared and a DoorUnlocked message with ErrCode "99" and Start false is sent
		/// under the InitDataLoad message name.
		/// </summary>
		public void SetUnlocked(int timeMilliSeconds = 3000)
		{
			Device.BeginInvokeOnMainThread(() => { Unlocked = true; Unlocking = false; });
			_unlockedTimerMillis = timeMilliSeconds;
			Device.StartTimer(
				TimeSpan.FromMilliseconds(_unlockedTimerMillis),
				() =>
				{
					Device.BeginInvokeOnMainThread(() => { Unlocked = false; });
						// Sent from the timer callback itself rather than from the main-thread
						// block above, so receivers can get it before Unlocked has been cleared.
						MessagingCenter.Send(new DoorUnlocked(false) { ErrCode = "99", ErrMsg = "SetUnlocked", Start = false }, Evbevio.MessageCenterMsgs.InitDataLoad.ToString());
					return false;
				});
		}

		/// <summary>
		/// Shows the error for the given time, then clears UnlockError, Unlocked and Unlocking
		/// together, which returns the door images to their idle choice.
		/// </summary>
		public void SetUnlockError(int timeMilliSeconds = 3000)
		{
			Device.BeginInvokeOnMainThread(() => { UnlockError = true; });
			_unlockedTimerMillis = timeMilliSeconds;
			Device.StartTimer(
				TimeSpan.FromMilliseconds(_unlockedTimerMillis),
				() =>
				{
					Device.BeginInvokeOnMainThread(() => { UnlockError = false; Unlocked = false; Unlocking = false; OnPropertyChanged("AvailableNotUnlocking"); });
					return false;
				});
		}

		public bool IsFactorySSID()
		{
			return DataController.IsFactorySSID(SSID);
		}


		[XmlIgnore]
		[JsonIgnore]
		bool timerStarted = false;

		/// <summary>
		/// Switching to BLE starts the image timer at most once: timerStarted blocks a second timer
		/// while one runs, and _changeTypeImg keeps it ticking. Any other type clears
		/// _changeTypeImg, and the running timer stops on its next tick.
		/// </summary>
		public ReaderCommunicationType CommunicationType
		{
			get { return communicationType; }
			set {
				communicationType = value;
				OnPropertyChanged("CommunicationType");
				if (communicationType == ReaderCommunicationType.BLE)
				{
					if (!_changeTypeImg && !(timerStarted))
					{
						_changeTypeImg = true;
						timerStarted = true;
						Device.StartTimer(TimeSpan.FromMilliseconds(_changeBLEImgInterval),
							() =>
							{
								// The timer stops itself when the UI is down, after Dispose, or
								// after a switch away from BLE, and clears timerStarted so a later
								// switch to BLE can start a new one.
								if (!DataController.IsUIUp)
									_changeTypeImg = false;
								if (!_changeTypeImg)
								{
									timerStarted = false;
									return false;
								}

								// The counter cycles 0, 1, 2, 0 on each 1500 ms tick; GetDoorImg
								// reads it to alternate the connected-door image.
								_imgTypeCounter++;
								if (_imgTypeCounter > 2)
									_imgTypeCounter = 0;

								Device.BeginInvokeOnMainThread(
									() =>
									{
										OnPropertyChanged("DoorImg");
										OnPropertyChanged("DoorOpenBtnImg");
									});

								return true;
							});
					}
				}
				else
                {
					_changeTypeImg = false;
                }
			}

		}

        public Guid DeviceUuid { get; set; }
        public bool AdminAccess { get; set; }

		/// <summary>
		/// BluetoothAlwaysOn and DemoMode both feed ApEncryption, so each setter raises
		/// ApEncryption along with the sibling flags.
		/// </summary>
		public bool BluetoothAlwaysOn
        {
            get { return _bluetoothAlwaysOn; }
            set {
                _bluetoothAlwaysOn = value;
				OnPropertyChanged("ApEncryption");
				OnPropertyChanged("BluetoothAlwaysOn");
                OnPropertyChanged("DoorOpenPermission");
                OnPropertyChanged("DemoMode");
            }
        }

        public bool DemoMode
        {
            get { return _demoMode; }
            set
            {
                _demoMode = value;
				OnPropertyChanged("ApEncryption");
				OnPropertyChanged("BluetoothAlwaysOn");
                OnPropertyChanged("DoorOpenPermission");
                OnPropertyChanged("DemoMode");
            }
        }

        public bool DoorOpenPermission
        {
            get { return doorOpenPermission; }
            set
            {
                doorOpenPermission = value;
                OnPropertyChanged("DoorOpenPermission");
            }
        }

		/// <summary>
		/// Complete only when username, password, URL and client ID are all non-blank and the port
		/// is positive; MqttSecretKey is not checked.
		/// </summary>
		[XmlIgnore]
		[JsonIgnore]
		public bool MqttInfoAvailable => (
			!string.IsNullOrWhiteSpace(MqttBrokerUsername)
			&& !string.IsNullOrWhiteSpace(MqttBrokerPassword)
			&& !string.IsNullOrWhiteSpace(MqttBrokerUrl)
			&& !string.IsNullOrWhiteSpace(MqttClientID)
			&& MqttBrokerPort > 0
		);

		[XmlIgnore]
		[JsonIgnore]
		public bool GatewayWifiInfoAvailable => (
			!string.IsNullOrWhiteSpace(Gateway_AP_SSID)
			&& !string.IsNullOrWhiteSpace(Gateway_AP_Password)
			&& Gateway_AP_Password?.Length >= 8
		);

		#region IDisposable Support

		/// <summary>
		/// Only stops the BLE image timer, which sees _changeTypeImg false on its next tick;
		/// nothing else is released, and a repeated call does the same.
		/// </summary>
		protected virtual void Dispose(bool disposing)
        {
            _changeTypeImg = false;
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        [XmlIgnore]
        [JsonIgnore]
        public bool Available
        {
            get
            {
                switch (CommunicationType)
				{
                    case ReaderCommunicationType.Wifi:
						return true;
					default:
                        return (RSSI >= _availableThreshold && _available == true);
                }
            }
			set
			{
				// While an unlock is running or shown as done, new availability values are
				// dropped, so the reader keeps its availability until both flags are cleared.
				if (!Unlocking && !Unlocked)
				{
					_available = value;
					Device.BeginInvokeOnMainThread(() => {
						OnPropertyChanged("Available");
						OnPropertyChanged("BusyNotAvailable");
						OnPropertyChanged("CommunicationTypeImg");
						OnPropertyChanged("DoorImg");
						OnPropertyChanged("DoorOpenBtnImg");
						OnPropertyChanged("AvailableNotUnlocking");
						OnPropertyChanged("BleNotAvailableButMqttInfo");
						OnPropertyChanged("NoMqttInfoNotBussy");
						OnPropertyChanged("MqttInfoAvailable");
					});
						
				}
			}
        }

		/// <summary>
		/// True while the reader is reachable, an unlock is running or shown, or MQTT settings are
		/// complete and MQTT is enabled.
		/// </summary>
		public bool AvailableNotUnlocking { get => Available || Unlocking || Unlocked || (MqttInfoAvailable && UseMqttConnection); }

		[XmlIgnore]
		[JsonIgnore]
		public string CommunicationTypeImg { 
            get {
                switch (CommunicationType)
                {
                    case ReaderCommunicationType.Wifi:
                        return "wifi";

                    case ReaderCommunicationType.BLE:
                        // A BLE reader that is the current Wifi-connected door is shown blue even
                        // when Available is false.
                        if (DataController.ReaderConnection.WifiConnectionState == Evbevio.WifiState.WifiConnected && DataController.ReaderConnection.ConnectedDoorDevice == this)
                            return "bt_blue_small";
						else if (Available)
                            return "bt_blue_small";
						else
                            return "bt_gray_small";

                    default:
                        return "";
                }
            } 
        }

        public DoorOpenType DoorOpenMode 
        {
            get { return doorOpenMode; }
            set
            {
                doorOpenMode = value;
                OnPropertyChanged("DoorOpenMode");
                OnPropertyChanged("Geofence");
            }
        }

        public bool Geofence { get { return DoorOpenMode == DoorOpenType.Geofence; } }

        [XmlIgnore]
        [JsonIgnore]
        public bool ConnectionManagerRestartRequired { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }

		[XmlIgnore]
		[JsonIgnore]
		public string DoorImg
		{
			get
			{
				switch (CommunicationType)
				{
					case ReaderCommunicationType.Wifi:
						return "door_white";

					case ReaderCommunicationType.BLE:
                        return GetDoorImg(_imgTypeCounter);

					default:
						return "";
				}
			}
		}

		[XmlIgnore]
		[JsonIgnore]
		public string DoorOpenBtnImg
		{
			get
			{
				switch (CommunicationType)
				{
					case ReaderCommunicationType.Wifi:
						return "door_white";

					case ReaderCommunicationType.BLE:

						// Same precedence as GetDoorImg without the connected-door case: running
						// unlock or error first, then unlocked, then availability.
						if (Unlocking || UnlockError)
							return "locked_white";
						else if (Unlocked)
							return "unlocked_white";

						else if (Available)
							return "locked_white";
						else
							return "locked_gray";

					default:
						return "";
				}
			}
		}

		/// <summary>
		/// States are checked in a fixed order, so an error or running unlock outranks Unlocked.
		/// For the connected door, counter values 0 and 1 give door_open_white and 2 gives
		/// locked_white, so the open image shows for two of every three timer ticks.
		/// </summary>
		string GetDoorImg(int imgTypeCounter)
		{
			if (Unlocking || UnlockError)
				return "locked_white";
			else if (Unlocked)
				return "unlocked_white";
			else if (DataController.ReaderConnection.WifiConnectionState == Evbevio.WifiState.WifiConnected && DataController.ReaderConnection.ConnectedDoorDevice == this)
            {
				if (imgTypeCounter > 1)
					return "locked_white";
				else
					return "door_open_white";
            }
			else if (Available)
                return "door_white";
			else
				return "door_gray";
		}

        [XmlIgnore]
        [JsonIgnore]
        public string ConnectionImage { 
            get
            {
                // RSSI is mapped to bands: -72 is below -70 but at or above -80, so it gives
                // signal_2; anything below -90 gives null.
                if (CommunicationType == ReaderCommunicationType.BLE)
                {
                    if (RSSI >= -60)
                        return "signal_4";
                    else if (RSSI >= -70)
                        return "signal_3";
                    else if (RSSI >= -80)
                        return "signal_2";
                    else if (RSSI >= -85)
                        return "signal_1";
                    else if (RSSI >= -90)
                        return "signal_0";

                    return null;
                }

                // Non-BLE readers show the stored image only while they are the connected door
                // device; the setter stores the value whatever the type.
                return (DataController.ReaderConnection.ConnectedDoorDevice == this) ? _connectionImage : null;
            }
            set
            {
                _connectionImage = value;
                
				OnPropertyChanged("ConnectionImage");
            }
        }


        [XmlIgnore]
        [JsonIgnore]
        public DateTime LastAuthOpenSent { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public double RSSI
        {
            get { return _rssi; }
            // Notifications are raised on the caller's thread; only the ReaderConnection callback
            // is posted to the main thread.
            set
            {
                _rssi = value;

                OnPropertyChanged("RSSI");
                OnPropertyChanged("NearDoor");
                OnPropertyChanged("Unlocking");
                OnPropertyChanged("Unlocked");
                OnPropertyChanged("Available");
                OnPropertyChanged("AvailableNotUnlocking");
                OnPropertyChanged("DoorImg");
                OnPropertyChanged("DoorOpenBtnImg");
                OnPropertyChanged("CommunicationTypeImg");
                OnPropertyChanged("ConnectionImage");

				Device.BeginInvokeOnMainThread(() => { DataController.ReaderConnection.RSSIChanged(); });

			}
        }

        [XmlIgnore]
        [JsonIgnore]
        public bool NearDoor
        {
            get
            {
                return nearDoor;
            }
            set
            {
                nearDoor = value;
                OnPropertyChanged("NearDoor");
            }
        }
        [XmlIgnore]
        [JsonIgnore]
        public double RSSITouch
        {
            get { return _rssiTouch; }
            set
            {
                _rssiTouch = value;
                OnPropertyChanged("RSSITouch");
                OnPropertyChanged("NearDoor");
            }
        }

        int _geofenceSensibility;
        public int GeofenceSensibility {
            get { return _geofenceSensibility; }
            set
            {
                _geofenceSensibility = value;
                OnPropertyChanged("GeofenceSensibility");
            }
        }

        public string MqttBrokerUrl { get; set; }
        public int MqttBrokerPort { get; set; }

        string _mqttBrokerPassword;
        public string MqttBrokerPassword { get => _mqttBrokerPassword; set { if (value == _mqttBrokerPassword) return; _mqttBrokerPassword = value; OnPropertyChanged("MqttBrokerPassword"); OnPropertyChanged("MqttInfoAvailable"); } }
        public string MqttClientID { get; set; }
        public string MqttSecretKey { get; set; }

        string _mqttBrokerUsername;
        public string MqttBrokerUsername { get => _mqttBrokerUsername; set { if (value == _mqttBrokerUsername) return; _mqttBrokerUsername = value; OnPropertyChanged("MqttBrokerUsername"); OnPropertyChanged("MqttInfoAvailable"); } }
        public bool MqttUserStatus { get; set; }


        public int MqttEncryptionF { get; set; }
        public int MqttEncryptionU { get; set; }

        /// <summary>
        /// Setting true casts 1 and false casts 0 into the enum; the getter is true only when
        /// Gateway_Connection equals PRIORITY_WIFI.
        /// </summary>
        public bool Gateway_Connection_WifiPriority { get => Gateway_Connection == Evbevio.GATEWAY_CONNECTION.PRIORITY_WIFI; set => Gateway_Connection = (Evbevio.GATEWAY_CONNECTION)(value ? 1 : 0); }

		public string Gateway_AP_SSID { get; set; }
		public string Gateway_AP_Password { get; set; }

		[XmlIgnore]
		[JsonIgnore]
		public Evbevio.GATEWAY_CONNECTION Gateway_Connection { get; set; }

		[XmlIgnore]
		[JsonIgnore]
		public Evbevio.GATEWAY_CONNECT Gateway_ConnectMode { get; set; }

		[XmlIgnore]
		[JsonIgnore]
		public Evbevio.GATEWAY_NTP Gateway_NTP { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public int Gateway_Model { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public Evbevio.GATEWAY_CONNECTION_STATUS Gateway_ConnectionStatus { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public int Gateway_RSSI { get; set; }

		[XmlIgnore]
		[JsonIgnore]
		public Evbevio.GATEWAY_NTP_STATUS Gateway_NTP_Status { get; set; }


		[XmlIgnore]
		[JsonIgnore]
		public Evbevio.GATEWAY_MQTT_STATUS MqttConnectionStatus { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public bool MqttSubscriptionSuccessful { get; set; }

		[XmlIgnore]
		[JsonIgnore]
		public int MqttLastPacketTimeElapsed { get; set; }

		public decimal GatewayModel { get; set; }

		/// <summary>
		/// Times of 5 or more are rounded to a multiple of _stepValueRelay (2) and made whole;
		/// smaller times keep their fraction but are raised to at least 0.2. Decimal Math.Round
		/// sends halves to even, so 9 gives 4.5, rounds to 4 and is stored as 8, while 6.9 gives
		/// 3.45, rounds to 3 and stores 6.
		/// </summary>
		public decimal GatewayRelay1Time
        {
            get => _gatewayRelay1Time;
            set
            {
				if (value >= 5)
					value = Convert.ToInt32(Math.Round(value / (decimal)_stepValueRelay) * (decimal)_stepValueRelay);

				if (value < (decimal)0.2)
					value = (decimal)0.2;

				if (value != _gatewayRelay1Time)
                {
					_gatewayRelay1Time = value;
					OnPropertyChanged("GatewayRelay1Time");
				}
			}
        }

		/// <summary>
		/// Same rounding and 0.2 floor as GatewayRelay1Time, applied to the second relay.
		/// </summary>
		public decimal GatewayRelay2Time
		{
			get => _gatewayRelay2Time;
			set
			{
				if (value >= 5)
					value = Convert.ToInt32(Math.Round(value / (decimal)_stepValueRelay) * (decimal)_stepValueRelay);

				if (value < (decimal)0.2)
					value = (decimal)0.2;

				if (value != _gatewayRelay2Time)
				{
					_gatewayRelay2Time = value;
					OnPropertyChanged("GatewayRelay2Time");
				}
			}
		}

		/// <summary>
		/// Defaults to true; the setter raises only its own change, so the MQTT-dependent flags
		/// refresh when Busy, Available or StateChanged next notify.
		/// </summary>
		bool _useMqttConnection = true;
		public bool UseMqttConnection
		{
			get => _useMqttConnection;
			set
			{
				_useMqttConnection = value;
				OnPropertyChanged("UseMqttConnection");
			}
		}

		/// <summary>
		/// The motor-handle and relay setters below skip equal values, so no change event is raised
		/// when a value is written back unchanged.
		/// </summary>
		int _motorHandleLed1, _motorHandleLed2, _motorHandleMSteps, _motorHandleCloseOffset, _motorHandleCloseDelayMs;

		[XmlIgnore]
		[JsonIgnore]
		public int MotorHandleLed1 
		{ 
			get => _motorHandleLed1; 
			set
			{
				if (value == _motorHandleLed1)
					return;

				_motorHandleLed1 = value;
				OnPropertyChanged("MotorHandleLed1");
			}
		}
		[XmlIgnore]
		[JsonIgnore]
		public int MotorHandleLed2 
		{ 
			get => _motorHandleLed2;
			set
			{
				if (value == _motorHandleLed2)
					return;

				_motorHandleLed2 = value;
				OnPropertyChanged("MotorHandleLed2");
			}
		}
		public int MotorHandleMSteps 
		{ 
			get => _motorHandleMSteps;
			set
			{
				if (value == _motorHandleMSteps)
					return;

				_motorHandleMSteps = value;
				OnPropertyChanged("MotorHandleMSteps");
			}
		}
		public int MotorHandleCloseOffset 
		{ 
			get => _motorHandleCloseOffset;
			set
			{
				if (value == _motorHandleCloseOffset)
					return;

				_motorHandleCloseOffset = value;
				OnPropertyChanged("MotorHandleCloseOffset");
			}
		}
		public int MotorHandleCloseDelayMs 
		{ 
			get => _motorHandleCloseDelayMs;
			set
			{
				if (value == _motorHandleCloseDelayMs)
					return;

				_motorHandleCloseDelayMs = value;
				OnPropertyChanged("MotorHandleCloseDelayMs");
			}
		}

		public bool GatewayRelay1Enabled
        {
			get => _gatewayRelay1Enabled;
			set
            {
				if (value == _gatewayRelay1Enabled)
					return;

				_gatewayRelay1Enabled = value;
				OnPropertyChanged("GatewayRelay1Enabled");
			}
        }

		public bool GatewayRelay2Enabled
		{
			get => _gatewayRelay2Enabled;
			set
			{
				if (value == _gatewayRelay2Enabled)
					return;

				_gatewayRelay2Enabled = value;
				OnPropertyChanged("GatewayRelay2Enabled");
			}
		}

		public string GatewayRelay1Name
        {
			get => _gatewayRelay1Name;
			set
            {
				if (value == _gatewayRelay1Name)
					return;

				_gatewayRelay1Name = value;
				OnPropertyChanged("GatewayRelay1Name");
			}
        }

		public string GatewayRelay2Name
		{
			get => _gatewayRelay2Name;
			set
			{
				if (value == _gatewayRelay2Name)
					return;

				_gatewayRelay2Name = value;
				OnPropertyChanged("GatewayRelay2Name");
			}
		}

		/// <summary>
		/// Enum names in order of their underlying values, each split at case changes by
		/// SplitCamelCase for display; a new list is built on every read.
		/// </summary>
		[XmlIgnore]
		[JsonIgnore]
		public List<string> GATEWAY_CONNECTION_LIST => Enum.GetNames(typeof(Evbevio.GATEWAY_CONNECTION)).Select(b => b.SplitCamelCase()).ToList();

		[XmlIgnore]
		[JsonIgnore]
		public List<string> GATEWAY_CONNECT_LIST => Enum.GetNames(typeof(Evbevio.GATEWAY_CONNECT)).Select(b => b.SplitCamelCase()).ToList();

		[XmlIgnore]
		[JsonIgnore]
		public List<string> GATEWAY_NTP_LIST => Enum.GetNames(typeof(Evbevio.GATEWAY_NTP)).Select(b => b.SplitCamelCase()).ToList();

	}
}
