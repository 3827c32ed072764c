/*
 * Holds the settings, identity and capability flags of a connected reader for UI binding, and
 * pushes user edits back to the reader through DataController. LED, relay, buzzer and
 * key-threshold setters store the value and clear a per-setting synced flag. They send at once
 * only if the last send (_lastIOSave) is more than a second old; otherwise the 500 ms timer from
 * InitRefreshTimer later calls SyncReaderSettings, whose per-setting methods send whatever is
 * still unsynced. Init suppresses sends, and the two data-sync flags also hold back the
 * flag-driven ones. Availability getters combine model enums with firmware comparisons, several
 * reading DataController.SystemSettings rather than this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Evbevio;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using XF_BrileRix.Common;

namespace XF_BrileRix
{
    /// <summary>
    /// Derives from BaseViewModel for OnPropertyChanged. Bindings and dependent notifications use
    /// literal property-name strings, so renaming a property means updating every string that names
    /// it, including those raised from other setters.
    /// </summary>
    public class SystemSettingsViewModel : BaseViewModel
    {
        public int maxTimersNo = 10;
        public string SsidBrilerixPrefix = "iN00";
        public string SsidBrilerix = "BRILERIX";
        public int MaxDeviceNameLength = 28;
        public readonly int MaxUserNameLength = 16;
        public readonly int MaxTimerNameLength = 16;
        public int UploadTimeout = 300;
        public int UploadPackageTimeout = 30;
        public int PacketSize { get; set; } = 1024;
        public int PacketPause = 50;

        private double _stepValueLED = 3; //LED LED intenziteto lahko s stepom 3% nastavljamo
        private double _stepValueRelay = 2; //relay cas prizigan in ugasen, lahko povecujemo za 2 sec
        public float LedRelayTime = 5; //ko nastavljamo LED intenziteto in cas odpiranja vrat bo ostalo nazadnje nastavljeno

        private int _externalLEDPower = 25;
        private int _integratedLEDPower = 25;
        private decimal userRelayTime = 6; //user/automatic timer control relay timer in sekundah

        private int _keyboardLEDPower = 25;
        private int _keyboardLEDActPower = 25;
        private int _rgbLEDPower = 25;
        private int _rgbLEDActPower = 25;
        private int _buzzerSoundVolume = 50;
        private int _keyboardThresholdlevel = 18;
        private int _keyPressTime = 100;

        /// <summary>
        /// Raw threshold values written to the reader. Both defaults are positive, which
        /// KeyboardThresholdSync requires before it sends.
        /// </summary>
        private int _numpadThresholdlevel = 18;
        private int _bellThresholdlevel  = 50;

        /// <summary>
        /// Numpad thresholds per DeviceModelMark, indexed by sensitivity level minus one. The
        /// KeyboardThresholdlevel setter maps level to value, and CalculateKeySensitivityLevel maps
        /// value back to level with IndexOf. The K list holds 20 twice, so IndexOf(20) returns 2
        /// and a K reader at 20 reads back as level 3 even after level 4 was chosen. Rs has no
        /// entry, so its level never changes these values.
        /// </summary>
        private static Dictionary<string, List<int>> numpadThresholdList = new Dictionary<string, List<int>>()
        {
            { "K", new List<int> { 40, 30, 20, 20} },
            { "K2", new List<int> { 250, 200, 150, 100 } },
            { "R", new List<int> { 30, 25, 20, 18} },
            { "R2", new List<int> { 250, 200, 150, 100 } }
        };

        /// <summary>
        /// Bell thresholds per mark, with the same layout. Only K and K2 have entries, so R and R2
        /// update the numpad value alone. K repeats 55 at indexes 1 and 2, so 55 maps back to index
        /// 1.
        /// </summary>
        private static Dictionary<string, List<int>> bellThresholdList = new Dictionary<string, List<int>>()
        {
            {"K", new List<int> {56, 55, 55, 52 } },
            {"K2", new List<int> {170, 165, 160, 155 } },
        };

        /// <summary>
        /// Allowed GeofenceSensibility values stored on the door device. GeofenceSensibility
        /// exposes their 1-based position, and the DoorOpenMode setter falls back to the entries at
        /// index 1 and 2.
        /// </summary>
        private static List<int> GeoSensitivityList = new List<int> { -74, -77, -80, -83 };

        /// <summary>
        /// Each flag is true when no local change is waiting to be sent. Setters clear it, the
        /// matching Sync method sets it back just before sending, and setting Init to false resets
        /// all of them to true.
        /// </summary>
        private bool _integratedLEDSynced = true;
        private bool _externalLEDSynced = true;
        private bool _userRelayTimeSynced = true;

        private bool _keyboardThresholdSynced = true;
        private bool _keyboardLEDSynced = true;
        private bool _keyboardLEDActSynced = true;
        private bool _rgbLEDSynced = true;
        private bool _rgbLEDActSynced = true;
        private bool _buzzerSoundVolumeSynced = true;

        public string DeviceDownloadDir { get; set; } = "";

        private int _keyCodeLength = 4;

        private bool _nfcEnabled;
        private bool _nfcAvailable;

        public bool IsLocationOn;

        private const int MaxProtocolRefreshTime = 1000;
        /// <summary>
        /// Bit 0x40 of this value carries demo mode; IOModulConnectionDemoMode reads and writes it
        /// on DataController.SystemSettings.
        /// </summary>
        public int CurrentEncryption;

        /// <summary>
        /// _stopTimer asks the running refresh timer to end on its next tick.
        /// _isRefreshTimerStarted keeps a second timer from starting while one still runs.
        /// </summary>
        private bool _stopTimer;
        private bool _isRefreshTimerStarted;
        private DateTime sysDateTime;
        private TimeSpan sysTime;

        public string Device_MainModulFirmWareUID1 { get; set; } = "";
        public string Device_MainModulFirmWareUID2 { get; set; } = "";
        public string Device_MainModulFirmWareUID3 { get; set; } = "";
        public string Device_IOModulFirmWareVersion { get; set; } = "";
        public string Device_IOFirmWareUID1 { get; set; } = "";
        public string Device_IOFirmWareUID2 { get; set; } = "";
        public string Device_IOFirmWareUID3 { get; set; } = "";

        public GeoData TimerGeoData { get; set; } = new GeoData();

        public string Device_Model_IO_HW { get; set; } = "";
        public string Device_Model_HW { get; set; } = "";

        public int MaxIntegratedLEDPower { get; set; } = 60;
        public int MaxExternalLEDPower { get; set; } = 75;
        public int FactoryDefaultIntegratedLEDPower { get; set; } = 20;
        public int FactoryDefaultExternalLEDPower { get; set; } = 12;

        /// <summary>
        /// While either is true, DataSync is true and every Sync method holds its send back,
        /// leaving the unsynced flag set for a later tick.
        /// </summary>
        private bool _systemSettingsDataSync;
        private bool _deviceInfoDataSync;

        private MODELS _deviceModel;
        private SYSINFO_IO_BELL bellTriggerRelay;
        private SYSINFO_IO_BELL bellKeySetting;

        private string _appVersion;
        private SYSINFO_IO_SENSOR _externalKeySetting;
        private int? _readerDeviceTemperature;
        private int _deviceMainModulFirmWareUpdateCounter;

        /// <summary>
        /// Time of day of the last send to the reader. The setters and the timer compare it with
        /// DateTime.Now.TimeOfDay to space sends at least a second apart (two for thresholds). It
        /// starts at zero.
        /// </summary>
        private System.TimeSpan _lastIOSave { get; set; }

        /// <summary>
        /// Seeds the displayed date and time from the phone clock. DateTime.Now is read twice, so
        /// the two values can differ by the time between the reads.
        /// </summary>
        public SystemSettingsViewModel()
        {
            sysDateTime = DateTime.Now;
            sysTime = DateTime.Now.TimeOfDay;
        }

        public int LP_MODE
        {
            get => _lpMode;
            set
            {
                _lpMode = value;
                OnPropertyChanged("LP_MODE");
            }
        }

        private int apPort = 55555;
        private string _deviceMainModulFirmWareVersion = "";
        private string _deviceFpSw = "";
        private int _lpMode = 1;
        private int _ttd = 20;

        public DoorOpenType ServiceTouchMode { get; set; } = DoorOpenType.Geofence;

        public int DoorOpenRequiredRssiLevel { get; set; } = -80;
        public int DoorOpenRequiredDiferenceRssiLevel { get; set; } = 5;
        public int DoorOpenInFrontPositionRequiredValidTicks { get; set; } = 3;
        public double RssiAlphaFrontPosition { get; set; } = 0.25;
        public double RssiAlphaCtrlUnit { get; set; } = 0.4;

        /// <summary>
        /// TTD and the properties after it, up to PULSE_SCALE, only store and notify. Unlike the
        /// LED and threshold setters, they send nothing to the reader themselves.
        /// </summary>
        public int TTD
        {
            get => _ttd;
            set
            {
                _ttd = value;
                OnPropertyChanged("TTD");
            }
        }

        private int _atd = 4;
        public int ATD
        {
            get => _atd;
            set
            {
                _atd = value;
                OnPropertyChanged("ATD");
            }
        }

        private int _di = 3;
        public int DI
        {
            get => _di;
            set
            {
                _di = value;
                OnPropertyChanged("DI");
            }
        }

        private int _trd = 255;
        public int TRD
        {
            get => _trd;
            set
            {
                _trd = value;
                OnPropertyChanged("TRD");
            }
        }

        private int _dht = 20;
        public int DHT
        {
            get => _dht;
            set
            {
                _dht = value;
                OnPropertyChanged("DHT");
            }
        }

        private int _chargeTime;
        public int CHARGE_TIME
        {
            get => _chargeTime;
            set
            {
                _chargeTime = value;
                OnPropertyChanged("CHARGE_TIME");
            }
        }

        private int _pulseScale = 99;
        public int PULSE_SCALE
        {
            get => _pulseScale;
            set
            {
                _pulseScale = value;
                OnPropertyChanged("PULSE_SCALE");
            }
        }

        private Evbevio.FAR_LEVEL _fpfarLevel;
        private bool _init;

        public bool NfcAvailable
        {
            get => _nfcAvailable;
            set
            {
                _nfcAvailable = value;
                OnPropertyChanged("NfcAvailable");
            }
        }

        public bool NfcEnabled
        {
            get => _nfcEnabled;
            set
            {
                _nfcEnabled = value;
                OnPropertyChanged("NfcEnabled");
            }
        }

        /// <summary>
        /// Setters check Init so they store values without sending. Setting Init to false marks
        /// every synced flag true, so values assigned while it was true count as already on the
        /// reader and the timer will not send them. _lastIOSave is left unchanged.
        /// </summary>
        public bool Init
        {
            get => _init;
            set
            {
                _init = value;

                if (!_init)
                {
                    _integratedLEDSynced = true;
                    _externalLEDSynced = true;
                    _userRelayTimeSynced = true;
                    _keyboardThresholdSynced = true;
                    _keyboardLEDSynced = true;
                    _keyboardLEDActSynced = true;
                    _rgbLEDSynced = true;
                    _rgbLEDActSynced = true;
                    _buzzerSoundVolumeSynced = true;
                }

                OnPropertyChanged("Init");
            }
        }

        public int KEY_PRESS_TIME
        {
            get => _keyPressTime;
            set
            {
                _keyPressTime = value;
                OnPropertyChanged("KEY_PRESS_TIME");
            }
        }

        /// <summary>
        /// Outside Init, every assignment sends SaveSystemSettings with mask 0x400 at once, even
        /// when the value is unchanged, with no throttle and no synced flag.
        /// </summary>
        public int KeyCodeLength
        {
            get => _keyCodeLength;
            set 
            {
                _keyCodeLength = value;
                OnPropertyChanged("KeyCodeLength");
                
                if (!Init)
                {
                    DataController.sendMessages_SaveSystemSettings(0x400);
                }
            }
        }

        public MODELS Device_ModelNo { get; set; }
        public long Device_UpTime { get; set; }
        public bool Device_FirmwareChecksum { get; set; }
        public bool Device_ExtraDataFSW { get; set; }
        public int Device_ProtocolVersion { get; set; }
        public bool GeoDataUpdated { get; set; }

        /// <summary>
        /// The notified properties derive from the firmware version, so bindings re-read them. The
        /// firmware-dependent getters read the version through DataController.SystemSettings.
        /// </summary>
        public string Device_MainModulFirmWareVersion
        {
            get => _deviceMainModulFirmWareVersion;
            set
            {
                _deviceMainModulFirmWareVersion = value;
                OnPropertyChanged("Device_MainModulFirmWareVersion");
                OnPropertyChanged("FreeEntranceAvailable");
                OnPropertyChanged("FreeEntranceTimerAvailable");
                OnPropertyChanged("AutoTimerAvailable");
                OnPropertyChanged("HasFPSensor");
                OnPropertyChanged("HasFPTestMethod");
            }
        }

        public int Device_MainModulFirmWareUpdateCounter
        {
            get => _deviceMainModulFirmWareUpdateCounter;
            set
            {
                _deviceMainModulFirmWareUpdateCounter = value;
                OnPropertyChanged("Device_MainModulFirmWareUpdateCounter");
            }
        }

        public DateTime Device_MainModulFirmWareBuilded { get; set; }

        public DateTime Device_IOModulFirmWareBuilded { get; set; }

        public int Device_DataStorage { get; set; }
        public int Device_MaxFP { get; set; }
        public int Device_FP { get; set; }
        public string Device_BluetoothStackVersion { get; set; }
        public DATA_PERIPHERAL Device_Peripheral { get; set; }

        /// <summary>
        /// Notifies the capability getters that re-evaluate when the fingerprint software version
        /// arrives.
        /// </summary>
        public string Device_FP_SW
        {
            get => _deviceFpSw;
            set
            {
                _deviceFpSw = value;
                OnPropertyChanged("Device_FP_SW");
                OnPropertyChanged("HasBep9");
                OnPropertyChanged("HasFPTestMethod");
                OnPropertyChanged("HasFPSensor");
            }
        }

        public MODELS_IO Device_Model_IO { get; set; }

        /// <summary>
        /// HasKeyboard, HasBellKey and HasFPSensor are re-notified. HasKeyboard and HasBellKey read
        /// the model from DataController.SystemSettings, so they reflect this change only when this
        /// instance is that one.
        /// </summary>
        public MODELS Device_Model
        {
            get => _deviceModel;
            set
            {
                _deviceModel = value;
                OnPropertyChanged("Device_Model");
                OnPropertyChanged("HasKeyboard");
                OnPropertyChanged("HasBellKey");
                OnPropertyChanged("HasFPSensor");
            }
        }

        /// <summary>
        /// Joins the three upper-cased parts with dashes: parts "a1", "b2" and "c3" give
        /// "A1-B2-C3". The parts start as empty strings, so before they are set this yields "--"; a
        /// null part would make ToUpper throw.
        /// </summary>
        public string Device_MainModulFirmWareUID
        {
            get => Device_MainModulFirmWareUID1.ToUpper() + "-" + Device_MainModulFirmWareUID2.ToUpper() + "-" + Device_MainModulFirmWareUID3.ToUpper();
        }

        public string Device_IOFirmWareUID
        {
            get => Device_IOFirmWareUID1.ToUpper() + "-" + Device_IOFirmWareUID2.ToUpper() + "-" + Device_IOFirmWareUID3.ToUpper();
        }


        /// <summary>
        /// False for the RS models and for a SOLO IO module; every other model counts as having a
        /// keypad.
        /// </summary>
        public bool HasKeyboard
        {
            get => DataController.SystemSettings.Device_Model != MODELS.MODEL_RS 
                && DataController.SystemSettings.Device_Model != MODELS.MODEL_RS_LED 
                && DataController.SystemSettings.Device_Model_IO != MODELS_IO.MODEL_IO_BT_SOLO;
        }

        public bool HasInternalLED
        {
            get => DataController.SystemSettings.Device_Model_IO != MODELS_IO.MODEL_IO_BT_SOLO;
        }

        public bool HasExternalLED
        {
            get => true;
        }

        public bool HasBuzzer
        {
            get => DataController.SystemSettings.Device_Model_IO != MODELS_IO.MODEL_IO_BT_SOLO;
        }

        public bool HasNFC
        {
            get => DataController.SystemSettings.Device_Model_IO != MODELS_IO.MODEL_IO_BT_SOLO;
        }

        /// <summary>
        /// Reads this instance's Device_Model_IO, so it is true for every main model unless the IO
        /// module is SOLO.
        /// </summary>
        public bool HasFPSensor
        {
            get => Device_Model_IO != MODELS_IO.MODEL_IO_BT_SOLO;
        }

        /// <summary>
        /// Maps the LED and non-LED variants of a model to one key of the threshold tables: K, K2,
        /// R, R2 or Rs. Other models give null, which CalculateKeySensitivityLevel filters out
        /// before any dictionary lookup because Dictionary does not accept a null key.
        /// </summary>
        public string DeviceModelMark
        {
            get
            {
                switch (Device_Model)
                {
                    case MODELS.MODEL_K_LED:
                    case MODELS.MODEL_K:
                        return "K";
                    case MODELS.MODEL_K_FLEX_LED:
                    case MODELS.MODEL_K_FLEX:
                        return "K2";
                    case MODELS.MODEL_R_LED:
                    case MODELS.MODEL_R:
                        return "R";
                    case MODELS.MODEL_R_FLEX_LED:
                    case MODELS.MODEL_R_FLEX:
                        return "R2";
                    case MODELS.MODEL_RS_LED:
                    case MODELS.MODEL_RS:
                        return "Rs";
                    default:
                        return null;
                }
            }
        }


        /// <summary>
        /// Here and in the availability getters further down, Rutine.CompareFirmwareVersion takes
        /// the reference version first and the device version second. HasBep9 and HasFPTestMethod
        /// pass them the other way round, so keep each argument order together with the sign it
        /// tests when editing.
        /// </summary>
        public bool HasKeyboardAndSensitive
        {
            get => HasKeyboard 
                && Rutine.CompareFirmwareVersion("1.6.132", DataController.SystemSettings.Device_MainModulFirmWareVersion) > 0
                && Device_Model_IO != MODELS_IO.MODEL_IO_BT_SOLO;
        }

        /// <summary>
        /// The bell key is offered on all four K variants, while HasBell below is limited to K and
        /// K_LED.
        /// </summary>
        public bool HasBellKey
        {
            get => DataController.SystemSettings.Device_Model == MODELS.MODEL_K
                || DataController.SystemSettings.Device_Model == MODELS.MODEL_K_LED
                || DataController.SystemSettings.Device_Model == MODELS.MODEL_K_FLEX
                || DataController.SystemSettings.Device_Model == MODELS.MODEL_K_FLEX_LED;
        }
        
        public bool HasBell
        {
            get => DataController.SystemSettings.Device_Model == MODELS.MODEL_K
                || DataController.SystemSettings.Device_Model == MODELS.MODEL_K_LED;
        }

        public string CurrentSSID { get; set; }
        public string CurrentPassword { get; set; }
        public string CurrentIP { get; set; }

        /// <summary>
        /// True for USER_RELAY and USER_RELAY_AND_BELL. Setting true writes USER_RELAY and false
        /// writes DO_NOT_USER, so setting true from USER_RELAY_AND_BELL still changes the value and
        /// sends SetBellKey. The send happens only when the enum actually changed and Init is
        /// false, and nothing is notified.
        /// </summary>
        public bool BellKeySettingBool
        {
            get => bellKeySetting == SYSINFO_IO_BELL.USER_RELAY || bellKeySetting == SYSINFO_IO_BELL.USER_RELAY_AND_BELL;
            set
            {
                SYSINFO_IO_BELL value2 = bellKeySetting;
                bellKeySetting = value ? SYSINFO_IO_BELL.USER_RELAY : SYSINFO_IO_BELL.DO_NOT_USER;

                if (bellKeySetting != value2 && !Init)
                {
                    DataController.sendMessages_SetBellKey();
                }
            }
        }

        /// <summary>
        /// Raw access for loading the reader's value: no send and no notification.
        /// </summary>
        public SYSINFO_IO_BELL BellKeySetting
        {
            get => bellKeySetting;
            set
            {
                bellKeySetting = value;
            }
        }

        /// <summary>
        /// The four bool properties act as a radio group over ExternalKeySetting. Assigning true
        /// selects that option, assigning false is ignored, and the enum setter notifies all four
        /// so the others clear. No message is sent from here.
        /// </summary>
        public bool ExternalKeyLock
        {
            get => ExternalKeySetting == SYSINFO_IO_SENSOR.LOCK;
            set
            {
                if (value) ExternalKeySetting = SYSINFO_IO_SENSOR.LOCK;
            }
        }

        public bool ExternalKeyRelay
        {
            get => ExternalKeySetting == SYSINFO_IO_SENSOR.RELAY;
            set
            {
                if (value) ExternalKeySetting = SYSINFO_IO_SENSOR.RELAY;
            }
        }

        public bool ExternalKeyLockRelay
        {
            get => ExternalKeySetting == SYSINFO_IO_SENSOR.LOCK_AND_RELAY;
            set
            {
                if (value) ExternalKeySetting = SYSINFO_IO_SENSOR.LOCK_AND_RELAY;
            }
        }

        public bool ExternalWifiBell
        {
            get => ExternalKeySetting == SYSINFO_IO_SENSOR.WIFI_BELL;
            set
            {
                if (value) ExternalKeySetting = SYSINFO_IO_SENSOR.WIFI_BELL;
            }
        }

        public SYSINFO_IO_SENSOR ExternalKeySetting
        {
            get => _externalKeySetting;
            set
            {
                _externalKeySetting = value;
                OnPropertyChanged("ExternalKeyLock");
                OnPropertyChanged("ExternalKeyRelay");
                OnPropertyChanged("ExternalWifiBell");
                OnPropertyChanged("ExternalKeySetting");
                OnPropertyChanged("ExternalKeyLockRelay");
            }
        }


        /// <summary>
        /// Throttled push: a changed value clears the synced flag and sends at once if more than
        /// 1000 ms have passed since _lastIOSave; otherwise the refresh timer sends it. For
        /// example, a change 500 ms after the last send waits until the first tick past the
        /// one-second mark. The flag is cleared even during Init, but sending is still blocked
        /// there, and setting Init to false marks it synced.
        /// </summary>
        public int ExternalLEDPower
        {
            get => _externalLEDPower;
            set
            {
                if (value != _externalLEDPower)
                {
                    _externalLEDPower = value;
                    _externalLEDSynced = false;

                    if ((DateTime.Now.TimeOfDay - _lastIOSave).TotalMilliseconds > 1000)
                    {
                        ExternalLEDPowerSync();
                    }

                    OnPropertyChanged("ExternalLEDPower");
                }
            }
        }

        /// <summary>
        /// Same throttled pattern as ExternalLEDPower, sending the HLED mask instead of SLED.
        /// </summary>
        public int IntegratedLEDPower
        {
            get => _integratedLEDPower;
            set
            {
                if (value != _integratedLEDPower)
                {
                    _integratedLEDPower = value;
                    _integratedLEDSynced = false;

                    if ((DateTime.Now.TimeOfDay - _lastIOSave).TotalMilliseconds > 1000)
                    {
                        IntegratedLEDPowerSync();
                    }

                    OnPropertyChanged("IntegratedLEDPower");
                }
            }
        }

        /// <summary>
        /// From 5 up, the value is rounded to a multiple of 2 with decimal Math.Round, which rounds
        /// halves to even: 7 becomes 8, 9 becomes 8 and 5 becomes 4. Below 5, fractions are kept,
        /// and anything under 0.2 becomes 0.2.
        /// </summary>
        public decimal UserRelayTime
        {
            get => userRelayTime;
            set
            {
                if (value >= 5) //step is al 2sek za relay - povišujemo ali pa spuschamo le po 2 sec
                {
                    value = Convert.ToInt32(Math.Round(value / (decimal)_stepValueRelay) * (decimal)_stepValueRelay);
                }

                if (value < 0.2M)
                {
                    value = 0.2M;
                }

                // During Init, the value is stored without clearing the synced flag or notifying.
                if (value != userRelayTime)
                {
                    userRelayTime = value;
                    if (!Init)
                    {
                        _userRelayTimeSynced = false;

                        if ((DateTime.Now.TimeOfDay - _lastIOSave).TotalMilliseconds > 1000)
                        {
                            UserRelayTimeSync();
                        }

                        OnPropertyChanged("UserRelayTime");
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the LED power setters above, this one clears the synced flag and notifies only
        /// outside Init; during Init the value is stored silently.
        /// </summary>
        public int KeyboardLEDPower
        {
            get => _keyboardLEDPower;
            set
            {
                if (value != _keyboardLEDPower)
                {
                    _keyboardLEDPower = value;
                    if (!Init)
                    {
                        _keyboardLEDSynced = false;

                        if ((DateTime.Now.TimeOfDay - _lastIOSave).TotalMilliseconds > 1000)
                        {
                            KeyboardLEDPowerSync();
                        }

                        OnPropertyChanged("KeyboardLEDPower");
                        OnPropertyChanged("KeyboardLEDPowerUI");
                    }
                }
            }
        }

        public int KeyboardLEDActPower
        {
            get => _keyboardLEDActPower;
            set
            {
                if (value != _keyboardLEDActPower)
                {
                    _keyboardLEDActPower = value;
                    if (!Init)
                    {
                        _keyboardLEDActSynced = false;

                        if ((DateTime.Now.TimeOfDay - _lastIOSave).TotalMilliseconds > 1000)
                        {
                            KeyboardLEDActPowerSync();
                        }

                        OnPropertyChanged("KeyboardLEDActPower");
                        OnPropertyChanged("KeyboardLEDPowerUI");
                    }
                }
            }
        }

        /// <summary>
        /// Quadratic UI scale: the setter stores round(v² × 0.6) capped at 60, and the getter
        /// inverts it with a square root, also capped at 60. For v = 7 the power is round(29.4) =
        /// 29, which reads back as round(√(29 / 0.6)) = 7. The divisor is 0.6 as a float widened to
        /// double.
        /// </summary>
        public int KeyboardLEDPowerUI
        {

            get => Math.Min((int)Math.Round(Math.Sqrt(KeyboardLEDPower / 0.6000000238418579)), 60);
            set
            {
                int power = (int)Math.Round((Decimal)value * (Decimal)value * 0.6M);
                power = Math.Min(power, 60);
                // This is computed from KeyboardLEDPower before _keyboardLEDPower is overwritten,
                // so it uses the previous power plus 40. From a new power of 30 upwards it is
                // replaced by 0; for example, v = 8 gives a power of 38 and an active power of 0.
                int newRgbLEDActPower = Math.Min(KeyboardLEDPower + 40, 100);

                if (power >= 30)
                {
                    newRgbLEDActPower = 0;
                }

                // Backing fields are written directly, bypassing their setters and synced flags.
                // Only RgbLEDPower goes through its setter, and RgbLEDPowerSync sends all four
                // values in one call. If the new RgbLEDPower equals the current one, that setter
                // does nothing and no send is queued.
                _keyboardLEDActPower = newRgbLEDActPower;
                _keyboardLEDPower = power;

                _rgbLEDActPower = Math.Min(KeyboardLEDPower + 50, 100);
                RgbLEDPower = Math.Min(KeyboardLEDPower + 10, 100);
            }
        }

        public int RgbLEDPower
        {
            get => _rgbLEDPower;
            set
            {
                if (value != _rgbLEDPower)
                {
                    _rgbLEDPower = value;
                    _rgbLEDSynced = false;

                    if ((DateTime.Now.TimeOfDay - _lastIOSave).TotalMilliseconds > 1000)
                    {
                        RgbLEDPowerSync();
                    }

                    OnPropertyChanged("RgbLEDPower");
                    OnPropertyChanged("KeyboardLEDPowerUI");
                }
            }
        }

        public int RgbLEDActPower
        {
            get => _rgbLEDActPower;
            set
            {
                if (value != _rgbLEDActPower)
                {
                    _rgbLEDActPower = value;
                    _rgbLEDActSynced = false;

                    if ((DateTime.Now.TimeOfDay - _lastIOSave).TotalMilliseconds > 1000)
                    {
                        RgbLEDActPowerSync();
                    }
                    OnPropertyChanged("RgbLEDActPower");
                    OnPropertyChanged("KeyboardLEDPowerUI");

                }
            }
        }

        /// <summary>
        /// Same throttled pattern. It also notifies BuzzerSoundVolumeUI, whose three-step value
        /// derives from this one.
        /// </summary>
        public int BuzzerSoundVolume
        {
            get => _buzzerSoundVolume;
            set
            {
                if (value != _buzzerSoundVolume)
                {
                    _buzzerSoundVolume = value;
                    _buzzerSoundVolumeSynced = false;

                    if ((DateTime.Now.TimeOfDay - _lastIOSave).TotalMilliseconds > 1000)
                    {
                        BuzzerSoundVolumeSync();
                    }

                    OnPropertyChanged("BuzzerSoundVolume");
                    OnPropertyChanged("BuzzerSoundVolumeUI");
                }
            }
        }

        /// <summary>
        /// The level is a 1-based index into the per-model lists. Outside Init, a change copies the
        /// matching numpad and bell thresholds; for example, level 2 on K2 gives 200 and 165. The
        /// level must therefore be 1 to 4, and DeviceModelMark must be non-null because ContainsKey
        /// is given it directly. An immediate send needs two seconds since the last one rather than
        /// one; otherwise the timer sends it.
        /// </summary>
        public int KeyboardThresholdlevel
        {
            get => _keyboardThresholdlevel;
            set
            {
                if (value != _keyboardThresholdlevel)
                {
                    _keyboardThresholdlevel = value;
                    if (!Init)
                    {
                        if (numpadThresholdList.ContainsKey(DeviceModelMark))
                        {
                            _numpadThresholdlevel = numpadThresholdList[DeviceModelMark][_keyboardThresholdlevel - 1];
                        }

                        if (bellThresholdList.ContainsKey(DeviceModelMark))
                        {
                            _bellThresholdlevel = bellThresholdList[DeviceModelMark][_keyboardThresholdlevel - 1];
                        }

                        _keyboardThresholdSynced = false;

                        if ((DateTime.Now.TimeOfDay - _lastIOSave).TotalMilliseconds > 2000)
                        {
                            KeyboardThresholdSync();
                        }

                        OnPropertyChanged("KeyboardThresholdlevel");
                        OnPropertyChanged("NumpadThresholdlevel");
                        OnPropertyChanged("BellThresholdlevel");
                    }
                }
            }
        }

        /// <summary>
        /// Outside Init, a positive value goes straight to the reader, bypassing the synced flag
        /// and throttle, and no change notification is raised.
        /// </summary>
        public int NumpadThresholdlevel
        {
            get => _numpadThresholdlevel;
            set
            {
                _numpadThresholdlevel = value;

                //reader direct only
                if (_numpadThresholdlevel > 0 && !Init)
                {
                    DataController.callSetNumKeyboardThresholdLevel(_numpadThresholdlevel);
                }
            }
        }

        /// <summary>
        /// Same direct-send rule as NumpadThresholdlevel, for the bell threshold.
        /// </summary>
        public int BellThresholdlevel
        {
            get => _bellThresholdlevel;
            set
            {
                _bellThresholdlevel = value;

                //reader direct only
                if (_bellThresholdlevel > 0 && !Init)
                {
                    DataController.callSetBellTreshholdLevel(_bellThresholdlevel);
                }
            }
        }

        /// <summary>
        /// Three-step view of the volume. The getter gives 0 for zero or less, 1 for exactly 1 and
        /// 2 for anything above 1, so a reader value of 30 shows as 2. The setter writes 0, 1 or
        /// 50, so saving step 2 turns that 30 into 50.
        /// </summary>
        public int BuzzerSoundVolumeUI
        {
            get
            {
                switch (BuzzerSoundVolume)
                {
                    case 1:
                        return 1;
                    case 50:
                        return 2;
                    default:
                        if (BuzzerSoundVolume > 1)
                        {
                            return 2;
                        }
                        return 0;
                }
            }
            set
            {
                switch (value)
                {
                    case 0:
                        BuzzerSoundVolume = 0;
                        break;
                    case 1:
                        BuzzerSoundVolume = 1;
                        break;
                    default:
                        BuzzerSoundVolume = 50;
                        break;
                }
            }
        }

        public int CurrentPort
        {
            get => apPort;
            set
            {
                apPort = value;
                OnPropertyChanged("CurrentPort");
            }
        }

        public DateTime SysDateTime
        {
            get => sysDateTime;
            set
            {
                sysDateTime = value;
                OnPropertyChanged("SysDateTime");
            }
        }

        public TimeSpan SysTime
        {
            get => sysTime;
            set
            {
                sysTime = value;
                OnPropertyChanged("SysTime");
            }
        }

        public double UIActionBarHeight { get; set; }

        /// <summary>
        /// True while either sync flag is set; every Sync method checks it.
        /// </summary>
        public bool DataSync => _systemSettingsDataSync || _deviceInfoDataSync;
        public bool DeviceInfoDataSync
        {
            get => _deviceInfoDataSync;
            set
            {
                _deviceInfoDataSync = value;
                OnPropertyChanged("DataSync");
                OnPropertyChanged("DeviceInfoDataSync");
            }
        }

        public bool SystemSettingsDataSync
        {
            get => _systemSettingsDataSync;
            set
            {
                _systemSettingsDataSync = value;
                OnPropertyChanged("DataSync");
                OnPropertyChanged("SystemSettingsDataSync");
            }
        }

        /// <summary>
        /// Builds major.minor.build from the assembly that contains App on first read and caches
        /// it; a blank cache is rebuilt.
        /// </summary>
        public string AppVersion
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_appVersion))
                {
                    return _appVersion;
                }

                Version v = typeof(App).GetTypeInfo().Assembly.GetName().Version;
                _appVersion = string.Format("{0}.{1}.{2}", v.Major, v.Minor, v.Build);
                return _appVersion;
            }
        }

        /// <summary>
        /// Combines Xamarin.Forms' platform name with Xamarin.Essentials' OS version; other
        /// platforms show "...".
        /// </summary>
        public string OSVersion
        {
            get
            {
                switch(Device.RuntimePlatform)
                {
                    case Device.Android: return string.Format("Android {0}", DeviceInfo.Version);
                    case Device.iOS: return string.Format("iOS {0}", DeviceInfo.Version);
                    default: return "...";
                }
            }
        }

        //in iPhone SE epoxy morajo bit skrajsani prikazi
        public bool SmallPhoneScreen
        {
            get
            {
                // MainDisplayInfo.Height is in physical pixels, so this test depends on pixel
                // count, not on logical size.
                return DeviceDisplay.MainDisplayInfo.Height < 1280;
            }
        }

        public Command SaveSettingsCommand { get; set; }

        public bool FirmwareVersionChecked { get; set; }

        public int Device_CounterMainLock { get; set; }

        /// <summary>
        /// Starts one 500 ms UI timer. _stopTimer is cleared first, so a call made after
        /// StopRefreshTimer but before the next tick cancels the stop and keeps the existing timer
        /// instead of starting a second one.
        /// </summary>
        public void InitRefreshTimer()
        {
            _stopTimer = false;
            if (_isRefreshTimerStarted)
            {
                return;
            }

            _isRefreshTimerStarted = true;

            Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
            {
                // Returning false ends Device.StartTimer's repetition. Clearing the started flag
                // lets a later call start a new timer.
                if (_stopTimer)
                {
                    _isRefreshTimerStarted = false;
                    return false;
                }

                // While the UI is not up, ticks are skipped but the timer keeps running.
                if (!DataController.IsUIUp)
                {
                    return true;
                }

                // Only pending changes are sent, and only once a second has passed since the last
                // send; a setter that sent in between pushes this back.
                if ((DateTime.Now.TimeOfDay - _lastIOSave).TotalMilliseconds > 1000)
                {
                    SyncReaderSettings();
                }

                return true;
            });
        }

        /// <summary>
        /// Each call sends only the settings whose flag is still false. The throttle is not
        /// rechecked between them, so several changed settings go out in one call, and the
        /// threshold is sent here without its two-second wait.
        /// </summary>
        public void SyncReaderSettings()
        {
            IntegratedLEDPowerSync();
            ExternalLEDPowerSync();
            UserRelayTimeSync();
            KeyboardLEDPowerSync();
            KeyboardLEDActPowerSync();
            RgbLEDPowerSync();
            RgbLEDActPowerSync();
            BuzzerSoundVolumeSync();
            KeyboardThresholdSync();
        }

        public void StopRefreshTimer()
        {
            _stopTimer = true;
        }

        /// <summary>
        /// Every Sync method follows this pattern: send only when the value is unsynced, no data
        /// sync is running and Init is false. The flag is set before sending and _lastIOSave after,
        /// so if the send throws, the value stays marked synced and is not retried.
        /// </summary>
        private void IntegratedLEDPowerSync()
        {
            if (!_integratedLEDSynced && !DataSync && !Init)
            {
                _integratedLEDSynced = true;
                DataController.sendMessages_SaveLED(SYSINFO_MASK.HLED);
                _lastIOSave = DateTime.Now.TimeOfDay;
            }
        }

        private void ExternalLEDPowerSync()
        {
            if (!_externalLEDSynced && !DataSync && !Init)
            {
                _externalLEDSynced = true;
                DataController.sendMessages_SaveLED(SYSINFO_MASK.SLED);
                _lastIOSave = DateTime.Now.TimeOfDay;
            }
        }

        /// <summary>
        /// Relay time goes out as part of the system settings, with mask 0x40.
        /// </summary>
        private void UserRelayTimeSync()
        {
            if (!_userRelayTimeSynced && !DataSync && !Init)
            {
                _userRelayTimeSynced = true;
                DataController.sendMessages_SaveSystemSettings(0x40);
                _lastIOSave = DateTime.Now.TimeOfDay;
            }
        }

        private void KeyboardLEDPowerSync()
        {
            if (!_keyboardLEDSynced && !DataSync && !Init)
            {
                _keyboardLEDSynced = true;
                DataController.callSetKeyboardLEDLevel(_keyboardLEDPower);
                _lastIOSave = DateTime.Now.TimeOfDay;
            }
        }

        private void KeyboardLEDActPowerSync()
        {
            if (!_keyboardLEDActSynced && !DataSync && !Init)
            {
                _keyboardLEDActSynced = true;
                DataController.callSetKeyboardActLEDLevel(_keyboardLEDActPower);
                _lastIOSave = DateTime.Now.TimeOfDay;
            }
        }

        /// <summary>
        /// Sends all four keyboard and RGB levels in one call, which is how KeyboardLEDPowerUI's
        /// directly written fields reach the reader.
        /// </summary>
        private void RgbLEDPowerSync()
        {
            if (!_rgbLEDSynced && !DataSync && !Init)
            {
                _rgbLEDSynced = true;
                DataController.callSetKeyboardLevel(_keyboardLEDPower, _keyboardLEDActPower, _rgbLEDPower, _rgbLEDActPower);
                _lastIOSave = DateTime.Now.TimeOfDay;
            }
        }

        private void RgbLEDActPowerSync()
        {
            if (!_rgbLEDActSynced && !DataSync && !Init)
            {
                _rgbLEDActSynced = true;
                DataController.callSetRGBActLEDLevel(_rgbLEDActPower);
                _lastIOSave = DateTime.Now.TimeOfDay;
            }
        }

        private void BuzzerSoundVolumeSync()
        {
            if (!_buzzerSoundVolumeSynced && !DataSync && !Init)
            {
                _buzzerSoundVolumeSynced = true;
                DataController.callSetBuzzer(_buzzerSoundVolume);
                _lastIOSave = DateTime.Now.TimeOfDay;
            }
        }

        /// <summary>
        /// Both thresholds must also be positive; the two values go out together.
        /// </summary>
        private void KeyboardThresholdSync()
        {
            if (!_keyboardThresholdSynced && !DataSync && !Init && _numpadThresholdlevel > 0 && _bellThresholdlevel > 0)
            {
                _keyboardThresholdSynced = true;
                DataController.callSetNumBellKeyboardThresholdLevel(_numpadThresholdlevel, _bellThresholdlevel);
                _lastIOSave = DateTime.Now.TimeOfDay;
            }
        }

        public string ConvertIPToHex(string ip)
        {
            string[] parts = ip.Split('.');
            string hex = "";

            foreach (string part in parts)
            {
                hex += Convert.ToInt32(part).ToString("X2");
            }

            return hex.ToUpper();
        }

        public string ConvertIPFromHex(string ipHex)
        {
            return Convert.ToInt32("0x" + ipHex.Substring(0, 2), 16) + "."
                + Convert.ToInt32("0x" + ipHex.Substring(2, 2), 16) + "."
                + Convert.ToInt32("0x" + ipHex.Substring(4, 2), 16) + "."
                + Convert.ToInt32("0x" + ipHex.Substring(6, 2), 16);
        }

        /// <summary>
        /// Is false whenever FreeEntranceTimerAvailable is true, so at most one of the two is
        /// offered; SOLO modules get neither.
        /// </summary>
        public bool FreeEntranceAvailable
        {
            get => !FreeEntranceTimerAvailable
                && Rutine.CompareFirmwareVersion("1.6.50", DataController.SystemSettings.Device_MainModulFirmWareVersion) > 0
                && Device_Model_IO != MODELS_IO.MODEL_IO_BT_SOLO;
        }

        public bool FreeEntranceTimerAvailable
        {
            get => Rutine.CompareFirmwareVersion("1.6.184", DataController.SystemSettings.Device_MainModulFirmWareVersion) >= 0
                && Device_Model_IO != MODELS_IO.MODEL_IO_BT_SOLO;
        }

        /// <summary>
        /// A SOLO IO module gets automatic timers regardless of firmware.
        /// </summary>
        public bool AutoTimerAvailable
        {
            get => Rutine.CompareFirmwareVersion("1.6.160", DataController.SystemSettings.Device_MainModulFirmWareVersion) >= 0
                || Device_Model_IO == MODELS_IO.MODEL_IO_BT_SOLO;

        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so a SOLO IO module alone makes this true. Other
        /// modules need the firmware check and a connected BLE door device.
        /// </summary>
        public bool DoorOpenAvailable
        {
            get => Rutine.CompareFirmwareVersion("1.6.177", DataController.SystemSettings.Device_MainModulFirmWareVersion) >= 0
                   && DataController.ReaderConnection.ConnectedDoorDevice != null
                   && DataController.ReaderConnection.ConnectedDoorDevice.CommunicationType == ReaderCommunicationType.BLE
                || 
                   Device_Model_IO == MODELS_IO.MODEL_IO_BT_SOLO;
        }

        /// <summary>
        /// Same firmware and BLE requirement as DoorOpenAvailable, but SOLO modules are excluded
        /// instead of always allowed.
        /// </summary>
        public bool DoorOpenEnableAvailable
        {
            get => Rutine.CompareFirmwareVersion("1.6.177", DataController.SystemSettings.Device_MainModulFirmWareVersion) >= 0
                   && DataController.ReaderConnection.ConnectedDoorDevice != null
                   && DataController.ReaderConnection.ConnectedDoorDevice.CommunicationType == ReaderCommunicationType.BLE
                && Device_Model_IO != MODELS_IO.MODEL_IO_BT_SOLO;
        }

        /// <summary>
        /// Grouped like DoorOpenAvailable, so SOLO alone suffices.
        /// </summary>
        public bool DemoModeAvailable
        {
            get => Rutine.CompareFirmwareVersion("1.6.179", DataController.SystemSettings.Device_MainModulFirmWareVersion) >= 0
                   && DataController.ReaderConnection.ConnectedDoorDevice != null
                   && DataController.ReaderConnection.ConnectedDoorDevice.CommunicationType == ReaderCommunicationType.BLE
                || Device_Model_IO == MODELS_IO.MODEL_IO_BT_SOLO;
        }

        public bool FarSettingAvailable
        {
            get => Rutine.CompareFirmwareVersion("1.6.177", DataController.SystemSettings.Device_MainModulFirmWareVersion) >= 0 
                && Device_Model_IO != MODELS_IO.MODEL_IO_BT_SOLO;
        }

        /// <summary>
        /// Only the BT_v2 IO module lacks the second relay.
        /// </summary>
        public bool HasSecondRelay
        {
            get => Device_Model_IO != MODELS_IO.MODEL_IO_BT_v2;
        }

        /// <summary>
        /// True when the first dot-separated part of the fingerprint software version is 9 (for
        /// example "9.2.1"), unless the main or door-sensor firmware comparison clears it. SOLO
        /// modules return false early. A non-numeric first part throws inside the try, is reported
        /// with Crashes.TrackError and leaves false.
        /// </summary>
        public bool HasBep9
        {
            get
            {
                bool result = false;

                try
                {
                    if (Device_Model_IO == MODELS_IO.MODEL_IO_BT_SOLO)
                    {
                        return false;
                    }

                    if (!string.IsNullOrWhiteSpace(Device_FP_SW))
                    {
                        result = Convert.ToInt32(Device_FP_SW.Split('.').ToList().FirstOrDefault()) == 9;

                        string firmwareVersionMain = DataController.SystemSettings.Device_MainModulFirmWareVersion;
                        string firmwaerVersionDoorSensor = DataController.SystemSettings.Device_IOModulFirmWareVersion;

                        if (Rutine.CompareFirmwareVersion(firmwareVersionMain, "1.6.20") > 0 || 
                            ((Device_Model_IO == MODELS_IO.MODEL_IO_WIFI || Device_Model_IO == MODELS_IO.MODEL_IO_WIFI_BELL) && Rutine.CompareFirmwareVersion(firmwaerVersionDoorSensor, "1.3.26") > 0))
                        {
                            result = false;
                        }
                    }
                }
                catch(Exception ex)
                {
                    Crashes.TrackError(ex);
                }

                return result;
            }
        }

        /// <summary>
        /// Needs a connected door device and a non-empty fingerprint version. BLE connections and
        /// SOLO modules then return true at once. Others need a major version of at least 0x11
        /// (17), so "17.0" passes and "16.5" does not, and the firmware comparisons may still clear
        /// it. Parse failures are reported and give false.
        /// </summary>
        public bool HasFPTestMethod
        {
            get
            {
                if (DataController.ReaderConnection.ConnectedDoorDevice == null)
                {
                    return false;
                }

                bool result = false;

                try
                {
                    if (!string.IsNullOrWhiteSpace(Device_FP_SW))
                    {
                        if (DataController.ReaderConnection.ConnectedDoorDevice.CommunicationType == ReaderCommunicationType.BLE
                            || Device_Model_IO == MODELS_IO.MODEL_IO_BT_SOLO)
                        {
                            return true;
                        }

                        result = Convert.ToInt32(Device_FP_SW.Split('.').ToList().FirstOrDefault()) >= 0x11;

                        string firmwareVersionMain = DataController.SystemSettings.Device_MainModulFirmWareVersion;
                        string firmwaerVersionDoorSensor = DataController.SystemSettings.Device_IOModulFirmWareVersion;

                        if (Rutine.CompareFirmwareVersion(firmwareVersionMain, "1.6.107") > 0 || Rutine.CompareFirmwareVersion(firmwaerVersionDoorSensor, "1.3.30") > 0)
                        {
                            result = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }

                return result;
            }
        }

        public int? ReaderDeviceTemperature
        {
            get => _readerDeviceTemperature;
            set
            {
                _readerDeviceTemperature = value;
                OnPropertyChanged("ReaderDeviceTemperature");
            }
        }

        /// <summary>
        /// Reverse of the KeyboardThresholdlevel setter: finds the stored thresholds' positions in
        /// the model's lists and assigns level = index + 1. With both lists the larger index wins:
        /// K with bell 55 and numpad 20 gives indexes 1 and 2, so level 3. Bell models need the
        /// bell value found; numpad-only models need the numpad value. If the level changed, its
        /// setter rewrites both thresholds and, outside Init, queues a send.
        /// </summary>
        public void CalculateKeySensitivityLevel()
        {
            if (!string.IsNullOrWhiteSpace(DeviceModelMark))
            {
                if(bellThresholdList.ContainsKey(DeviceModelMark))
                {
                    int indexBell = bellThresholdList[DeviceModelMark].IndexOf(_bellThresholdlevel);
                    int indexNumpad = numpadThresholdList[DeviceModelMark].IndexOf(_numpadThresholdlevel);

                    if (indexBell >= 0)
                    {
                        //mora bit tisti vecji indeks za calcuation
                        KeyboardThresholdlevel = Math.Max(indexBell, indexNumpad) + 1;
                    }
                }
                else if(numpadThresholdList.ContainsKey(DeviceModelMark))
                {
                    int indexNumpad = numpadThresholdList[DeviceModelMark].IndexOf(_numpadThresholdlevel);

                    if (indexNumpad >= 0)
                    {
                        KeyboardThresholdlevel = indexNumpad + 1;
                    }
                }
            }
        }

        /// <summary>
        /// The getter is null-safe and reads false without a device. The setter acts only on a
        /// connected BLE door device whose setting differs: it updates the device object and
        /// notifies. Outside Init it also sends SaveSystemSettings with mask 4 and saves the local
        /// device list.
        /// </summary>
        public bool IOModulConnectionAlwaysOn
        {
            get => DataController.ReaderConnection?.ConnectedDoorDevice?.BluetoothAlwaysOn ?? false;

            set
            {
                if (DataController.ReaderConnection.ConnectedDoorDevice != null &&
                    DataController.ReaderConnection.ConnectedDoorDevice.BluetoothAlwaysOn != value &&
                    DataController.ReaderConnection.ConnectedDoorDevice != null &&
                    DataController.ReaderConnection.ConnectedDoorDevice.CommunicationType == ReaderCommunicationType.BLE && 
                    DataController.ReaderConnection.ConnectedDoorDevice.BluetoothAlwaysOn != value)
                {

                    DataController.ReaderConnection.ConnectedDoorDevice.BluetoothAlwaysOn = value;

                    OnPropertyChanged("IOModulConnectionAlwaysOn");

                    //direct only
                    if (!Init)
                    {
                        DataController.sendMessages_SaveSystemSettings(4);
                        DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();
                    }
                }
            }
        }

        /// <summary>
        /// Reads bit 0x40 of CurrentEncryption on DataController.SystemSettings. The setter changes
        /// the device's DemoMode whenever a device is connected and the value differs. It updates
        /// the bit, notifies and sends only for a BLE device.
        /// </summary>
        public bool IOModulConnectionDemoMode
        {
            get => (DataController.SystemSettings.CurrentEncryption & 0x40) == 0x40;

            set
            {
                if (DataController.ReaderConnection.ConnectedDoorDevice != null && DataController.ReaderConnection.ConnectedDoorDevice.DemoMode != value)
                {
                    DataController.ReaderConnection.ConnectedDoorDevice.DemoMode = value;

                    if (DataController.ReaderConnection.ConnectedDoorDevice != null &&
                        DataController.ReaderConnection.ConnectedDoorDevice.CommunicationType == ReaderCommunicationType.BLE)
                    {
                        if (value)
                        {
                            DataController.SystemSettings.CurrentEncryption = DataController.SystemSettings.CurrentEncryption | 0x40;
                        }
                        else
                        {
                            // Masking with 0xBF clears bit 0x40 and keeps only the low byte, so
                            // 0x41 becomes 0x01.
                            DataController.SystemSettings.CurrentEncryption = DataController.SystemSettings.CurrentEncryption & 0xBF;
                        }

                        DataController.ReaderConnection.ConnectedDoorDevice.DemoMode = value;

                        OnPropertyChanged("IOModulConnectionDemoMode");

                        //direct only
                        if (!Init)
                        {
                            DataController.sendMessages_SaveSystemSettings(4);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The new FAR level is sent only when it changes outside Init. Notifications, including
        /// FPFAR_Low, which derives from it, are raised on every assignment.
        /// </summary>
        public Evbevio.FAR_LEVEL FPFAR
        {
            get => _fpfarLevel;
            set
            {
                if (_fpfarLevel != value)
                {
                    _fpfarLevel = value;
                    //direct only
                    if (!Init)
                    {
                        DataController.callSetFpInfo(_fpfarLevel);
                    }
                }

                _fpfarLevel = value;
                OnPropertyChanged("FPFAR");
                OnPropertyChanged("FPFAR_Low");
            }
        }

        /// <summary>
        /// True for any level other than FAR_1_500000. The setter ignores the value and only
        /// re-notifies, so a two-way binding cannot change FPFAR through it.
        /// </summary>
        public bool FPFAR_Low
        {
            get => FPFAR != FAR_LEVEL.FAR_1_500000;
            set
            {
                OnPropertyChanged("FPFAR");
                OnPropertyChanged("FPFAR_Low");
            }
        }

        public bool FirmwareUploadSuccess { get; set; }

        public bool AdminSessionIsNotActive { get; set; }
        public bool AdminSession { get; set; }

        public string BleDebugOutput
        {
            get => bleDebugOutput;
            set
            {
                bleDebugOutput = value;
                OnPropertyChanged("BleDebugOutput");
            }
        }

        /// <summary>
        /// Also notifies DoorOpenMode so its binding re-reads.
        /// </summary>
        public bool RetrievingLocation
        {
            get => retrievingLocation;
            set
            {
                retrievingLocation = value;
                OnPropertyChanged("RetrievingLocation");
                OnPropertyChanged("DoorOpenMode");
            }
        }

        /// <summary>
        /// With no connected device, the null-conditional yields null, which differs from Manual,
        /// so this reads true.
        /// </summary>
        public bool DoorOpenModeAuto
        {
            get => DataController.ReaderConnection?.ConnectedDoorDevice?.DoorOpenMode != DoorOpenType.Manual;
        }

        private bool retrievingLocation;
        private string bleDebugOutput = "";

        /// <summary>
        /// Looks up the entry whose key equals the connected device's mode. With no device or no
        /// match, FirstOrDefault gives a pair of 0 and null.
        /// </summary>
        public KeyValuePair<int, string> DoorOpenMode
        {
            get
            {
                return DoorOpenModes.FirstOrDefault(d => d.Key == (int?)DataController.ReaderConnection?.ConnectedDoorDevice?.DoorOpenMode);
            }
            // Acts only once the phone's location is known: the door device takes the phone's
            // coordinates, its mode is set from the key, and the device list is saved locally. A
            // connected door device is required here, since it is dereferenced without a check.
            // Notifications are raised either way.
            set
            {
                if(DataController.CurrentLocation != null)
                {
                    RetrievingLocation = false;
                    DataController.ReaderConnection.ConnectedDoorDevice.Latitude = DataController.CurrentLocation.Latitude;
                    DataController.ReaderConnection.ConnectedDoorDevice.Longitude = DataController.CurrentLocation.Longitude;

                    if(GeofenceSensibility > GeoSensitivityList.Max() && GeofenceSensibility < GeoSensitivityList.Min())
                    {
                        GeofenceSensibility = GeoSensitivityList[2];
                    }

                    // Compared before the assignment, so the connection manager restart is
                    // requested only when the mode really changes and Init is false.
                    bool restartManager = (int)DataController.ReaderConnection.ConnectedDoorDevice.DoorOpenMode != value.Key;

                    DataController.ReaderConnection.ConnectedDoorDevice.DoorOpenMode = (DoorOpenType)value.Key;

                    if(DoorOpenModeAuto)
                    {
                        // Automatic mode with no stored sensitivity gets the second list entry, so
                        // GeofenceSensibility reads 2.
                        if(DataController.ReaderConnection.ConnectedDoorDevice.GeofenceSensibility == 0)
                        {
                            DataController.ReaderConnection.ConnectedDoorDevice.GeofenceSensibility = GeoSensitivityList[1];
                        }
                    }

                    DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();

                    //reader direct only
                    if (!Init && restartManager)
                    {
                        DataController.ReaderConnection.ConnectedDoorDevice.ConnectionManagerRestartRequired = true;
                    }
                }

                OnPropertyChanged("DoorOpenMode");
                OnPropertyChanged("DoorOpenModeAuto");
            }
        }

        /// <summary>
        /// The DoorOpenMode setter casts these keys to DoorOpenType, so they must match that enum's
        /// numeric values.
        /// </summary>
        public List<KeyValuePair<int, string>> DoorOpenModes = new List<KeyValuePair<int, string>>()
        {
            new KeyValuePair<int, string>(0, "Ročno"),
            new KeyValuePair<int, string>(1, "Geo ograjevanje"),
        };

        public List<KeyValuePair<int, string>> DoorOpenModeList
        {
            get
            {
                return DoorOpenModes;
            }
        }

        /// <summary>
        /// Exposes the device value as its 1-based position in GeoSensitivityList. A value not in
        /// the list gives IndexOf −1, so 0, the same as having no device. The setter needs 1 to 4,
        /// otherwise indexing throws, and it is ignored during Init.
        /// </summary>
        public int GeofenceSensibility
        {
            get => DataController.ReaderConnection.ConnectedDoorDevice != null 
                ? GeoSensitivityList.IndexOf(DataController.ReaderConnection.ConnectedDoorDevice.GeofenceSensibility) + 1
                : 0;
            set
            {
                if(DataController.ReaderConnection.ConnectedDoorDevice != null && !Init)
                {
                    DataController.ReaderConnection.ConnectedDoorDevice.GeofenceSensibility = GeoSensitivityList[value - 1];
                    DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();

                    OnPropertyChanged("GeofenceSensibility");
                }
            }
        }

        /// <summary>
        /// DATA_PERIPHERAL is a flags value; an MQTT connection also counts as having a gateway.
        /// </summary>
        public bool GatewayAvailable {
            get => Device_Peripheral.HasFlag(DATA_PERIPHERAL.GATEWAY) || DataController.ReaderConnection.CommunicationType == CurrentCommunicationType.MQTT;
        }

        public bool MotorHandleAvailable
        {
            get => Device_Peripheral.HasFlag(DATA_PERIPHERAL.MOTOR_HANDLE);
        }

        /// <summary>
        /// False only when a door device and the phone location are both known and their
        /// coordinates are exactly equal; otherwise true.
        /// </summary>
        public bool PhoneLocationChanged
        {
            get
            {
                if (DataController.ReaderConnection.ConnectedDoorDevice != null)
                {
                    if (DataController.CurrentLocation != null)
                    {
                        if (DataController.ReaderConnection?.ConnectedDoorDevice?.Latitude == DataController.CurrentLocation?.Latitude 
                            && DataController.ReaderConnection?.ConnectedDoorDevice?.Longitude == DataController.CurrentLocation?.Longitude)
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Raises the notification on the main thread, so this can be called from any thread.
        /// </summary>
        public void PhoneLocationHasChanged()
        {
            Device.BeginInvokeOnMainThread(
                () =>
                {
                    OnPropertyChanged("PhoneLocationChanged");
                }
            );
        }
    }
}
