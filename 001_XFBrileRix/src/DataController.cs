/*
 * The app's hub between the pages and the reader. It owns the view models the pages bind to
 * (reader connection, system settings, users, timers, event log, protocol log, BLE status), the
 * phone facts and the load flags. Each device command builds its request with C_MsgsManager from
 * the view models' values, keeps it in RequestList and hands its bytes to the transport in use
 * through PacketRequest (BLE service, Wi-Fi connector and MqttAdapter each listen there). Replies
 * come back raw as PacketResponse or ReaderRx; StartSubscription parses them, finds the request by
 * SessionID, fills the view models from the Get replies and sends every reply on as
 * ResponsePacketParsed. InitData runs the load sequence after a connect or a refresh.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using XF_BrileRix.Common;
using XF_BrileRix.Messages;
using Microsoft.AppCenter.Crashes;
using Evbevio.SharedEntities;

namespace XF_BrileRix
{
    public static class DataController
    {
        #region State

        public static ConnectionViewModel ReaderConnection = new ConnectionViewModel();
        public static SystemSettingsViewModel SystemSettings = new SystemSettingsViewModel();
        public static UsersListViewModel Users = new UsersListViewModel();
        public static TimersListViewModel DeviceTimers = new TimersListViewModel();
        public static LogEventListView DeviceLogEvents = new LogEventListView();
        public static TcpEventListView TcpLogEvents = new TcpEventListView();
        public static StatusViewModel BLEStatus = new StatusViewModel();

        public static Xamarin.Essentials.Location CurrentLocation { get; set; }

        /// <summary>
        /// Phone identifier sent to readers; starts empty so its Length can be read before the
        /// platform fills it.
        /// </summary>
        public static string cIMEI { get; set; } = "";
        public static string DeviceHardwareModel { get; set; } = "";
        public static string PhoneInfo => string.Format("{0} {1}", DeviceHardwareModel, SystemSettings.OSVersion).Trim();
        public static string logFilePath_Geo { get; set; }

        /// <summary>
        /// Requests sent to the reader, kept so that replies can be matched by SessionID.
        /// </summary>
        public static List<BrilerixTcpMessage> RequestList = new List<BrilerixTcpMessage>();
        public static readonly object RequestListLock = new object();

        /// <summary>
        /// 8 hex chars put into the request header flags; "" while no admin session is open.
        /// </summary>
        public static string AdminSessionToken { get; set; } = "";

        public static bool IsUIUp { get; set; }
        public static bool IsInitDataLoading { get; set; }
        public static bool InitLoadOK { get; set; }
        public static Stopwatch InitloadSW = new Stopwatch();
        public static bool AddingNewDeviceProcess { get; set; }
        public static bool ReadGatewayInfoMode { get; set; }
        public static bool NfcPairNewDevice { get; set; }
        public static bool iOSNFCDialogCancelled { get; set; }
        public static bool IsGeofenceActive { get; set; }

        /// <summary>
        /// How long InitData waits for each reply before it counts the step as failed.
        /// </summary>
        public static int InitStepTimeoutMs { get; set; } = 5000;

        private static readonly object Subscriber = new object();
        private static bool _subscribed;
        private static byte[] _pendingResponse;
        private static readonly Dictionary<int, TaskCompletionSource<BrilerixResponseMessage>> _waiting = new Dictionary<int, TaskCompletionSource<BrilerixResponseMessage>>();

        #endregion

        #region Plumbing

        public static void StartSubscription()
        {
            if (_subscribed) return;
            _subscribed = true;
            // ReaderRx (the Wi-Fi connector's name) is the same key as PacketResponse
            MessagingCenter.Subscribe<EvbevioProtokolMsg>(Subscriber, Evbevio.MessageCenterMsgs.PacketResponse.ToString(), msg => ProcessResponse(msg.Response));
        }

        public static void EndSubscription()
        {
            _subscribed = false;
            MessagingCenter.Unsubscribe<EvbevioProtokolMsg>(Subscriber, Evbevio.MessageCenterMsgs.PacketResponse.ToString());
        }

        /// <summary>
        /// Bridge mode: a request that came in over MQTT goes to the reader as it is, marked so
        /// that the MQTT adapter does not send it back out.
        /// </summary>
        public static void SendRequestMessageDirect(byte[] data, bool mqtt)
        {
            MessagingCenter.Send(new EvbevioProtokolMsg { Request = data, Mqtt = mqtt, active = true }, Evbevio.MessageCenterMsgs.PacketRequest.ToString());
        }

        private static void Send(BrilerixTcpMessage request)
        {
            request.RequestTime = DateTime.Now;
            byte[] bytes = request.MsgRequest();
            lock (RequestListLock)
            {
                RequestList.Add(request);
            }
            LogPacket(MessageType.Request, (Evbevio.MSG_TYPE)request.Header.message_id, request.Header.SessionID, bytes);
            MessagingCenter.Send(new EvbevioProtokolMsg { Request = bytes, active = true }, Evbevio.MessageCenterMsgs.PacketRequest.ToString());
        }

        /// <summary>
        /// Sends a request and waits for the reply with its SessionID; null on timeout.
        /// </summary>
        private static async Task<BrilerixResponseMessage> SendAndWait(BrilerixTcpMessage request)
        {
            var tcs = new TaskCompletionSource<BrilerixResponseMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (_waiting)
            {
                _waiting[request.Header.SessionID] = tcs;
            }
            Send(request);
            var done = await Task.WhenAny(tcs.Task, Task.Delay(InitStepTimeoutMs));
            lock (_waiting)
            {
                _waiting.Remove(request.Header.SessionID);
            }
            return done == tcs.Task ? tcs.Task.Result : null;
        }

        private static void LogPacket(MessageType direction, Evbevio.MSG_TYPE msgType, int sessionId, byte[] bytes)
        {
            try
            {
                TcpLogEvents.Add(new TcpLogEvent
                {
                    Created = DateTime.Now,
                    Direction = direction,
                    MsgType = msgType,
                    SessionId = sessionId,
                    Description = bytes == null ? "" : Rutine.Byte2HexStr(bytes, 0, bytes.Length),
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Joins chunks into whole replies: a chunk that starts a reply (response bit, known
        /// message id) sets the expected length message_len + 4; shorter data waits for the rest.
        /// </summary>
        private static void ProcessResponse(byte[] chunk)
        {
            if (chunk == null || chunk.Length == 0) return;

            byte[] data;
            lock (Subscriber)
            {
                bool starts = chunk.Length >= 8 && (chunk[1] & 0x01) == 0x01 && Enum.IsDefined(typeof(Evbevio.MSG_TYPE), (chunk[4] << 8) | chunk[5]);
                data = starts || _pendingResponse == null ? chunk : Rutine.Join2ByteArray(_pendingResponse, chunk);
                int expected = data.Length >= 8 ? ((data[6] << 8) | data[7]) + 4 : int.MaxValue;
                if (data.Length < expected)
                {
                    _pendingResponse = data;
                    // a part only: pages see it as a reply not parsed yet
                    MessagingCenter.Send(new EvbevioProtokolMsgResponse { msgType = Evbevio.MSG_TYPE.UNDEFINED, SessionID = -1 }, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString());
                    return;
                }
                _pendingResponse = null;
            }
            HandleResponse(data);
        }

        private static void HandleResponse(byte[] data)
        {
            BrilerixResponseMessage parsed;
            try
            {
                parsed = new C_MsgsManager().ParseResponse(data);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                parsed = null;
            }

            var response = new EvbevioProtokolMsgResponse
            {
                parsedResponse = parsed,
                SessionID = parsed?.Header.SessionID ?? -1,
                msgType = parsed == null ? Evbevio.MSG_TYPE.UNDEFINED : (Evbevio.MSG_TYPE)parsed.Header.message_id,
            };
            LogPacket(MessageType.Response, response.msgType, response.SessionID, data);

            if (parsed != null)
            {
                BrilerixTcpMessage request;
                lock (RequestListLock)
                {
                    request = RequestList.FirstOrDefault(r => r.Header?.SessionID == response.SessionID);
                }

                // A reply no request of ours asked for (e.g. one left over from before ResetData)
                // goes out to the pages but changes no data.
                if (request != null)
                {
                    // on the UI thread, so that the lists are complete before the next reply
                    // or a page reads them
                    Action fill = () =>
                    {
                        try
                        {
                            FillViewModels(response.msgType, parsed, request);
                        }
                        catch (Exception ex)
                        {
                            Crashes.TrackError(ex);
                        }
                    };
                    if (Device.IsInvokeRequired)
                        Device.InvokeOnMainThreadAsync(fill).Wait(TimeSpan.FromSeconds(10));
                    else
                        fill();
                }
            }

            MessagingCenter.Send(response, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString());

            if (parsed != null)
            {
                TaskCompletionSource<BrilerixResponseMessage> tcs;
                lock (_waiting)
                {
                    _waiting.TryGetValue(response.SessionID, out tcs);
                }
                tcs?.TrySetResult(parsed);
            }
        }

        /// <summary>
        /// Hex of the request's data mask: the field after the item index in the Set*Info
        /// requests, the first body field in the others; "" for requests without a mask.
        /// </summary>
        public static string GetDataMaskFromMsg(Evbevio.MSG_TYPE msgType, byte[] msg)
        {
            int header = new C_MsgsManager.C_MsgsHeader().HeaderLength();
            int offset;
            switch (msgType)
            {
                case Evbevio.MSG_TYPE.SET_FINGER_INFO: offset = 4; break;
                case Evbevio.MSG_TYPE.SET_NFC_INFO:
                case Evbevio.MSG_TYPE.SET_KEYCODE_INFO: offset = 1; break;
                case Evbevio.MSG_TYPE.SET_SYSTEM_INFO:
                case Evbevio.MSG_TYPE.SET_TIMERX_INFO:
                case Evbevio.MSG_TYPE.SET_UI_INFO:
                case Evbevio.MSG_TYPE.SET_FP_INFO:
                case Evbevio.MSG_TYPE.SET_MQTT_INFO:
                case Evbevio.MSG_TYPE.SET_GATEWAY_INFO:
                case Evbevio.MSG_TYPE.SET_MOTOR_HANDLE_INFO: offset = 0; break;
                default: return "";
            }
            if (msg == null || msg.Length < header + offset + 2) return "";
            return Rutine.Byte2HexStr(msg, header + offset, 2);
        }

        #endregion

        #region Load sequence and local data

        /// <summary>
        /// Loads the connected reader's data step by step, each step waiting for its reply, and
        /// reports progress in ReaderConnection.InitSequenceDebug/InitSequenceLoadingPercent. With
        /// newConnection the reader's clock is set first unless it was checked already. In
        /// ReadGatewayInfoMode only the gateway and MQTT settings are read. Ends with InitDataLoad.
        /// </summary>
        public static void InitData(bool newConnection)
        {
            if (IsInitDataLoading) return;
            IsInitDataLoading = true;
            InitLoadOK = false;
            InitloadSW.Restart();
            bool wasInit = SystemSettings.Init;
            Task.Run(async () =>
            {
                bool ok = true;
                try
                {
                    ok = await RunInitSequence(newConnection);
                }
                catch (Exception ex)
                {
                    ok = false;
                    Crashes.TrackError(ex);
                }
                finally
                {
                    SystemSettings.Init = wasInit;
                    ReaderConnection.InitSequenceLoadingPercent = 1;
                    InitLoadOK = ok;
                    IsInitDataLoading = false;
                    MessagingCenter.Send(new InitDataLoad(), Evbevio.MessageCenterMsgs.InitDataLoad.ToString());
                }
            });
        }

        private static async Task<bool> RunInitSequence(bool newConnection)
        {
            var mm = new C_MsgsManager();
            var device = ReaderConnection.ConnectedDoorDevice;
            bool ok = true;

            async Task Step(string name, BrilerixTcpMessage request)
            {
                ReaderConnection.InitSequenceDebug = name;
                if (await SendAndWait(request) == null) ok = false;
            }

            ReaderConnection.InitSequenceLoadingPercent = 0;
            SystemSettings.Init = true;

            if (ReadGatewayInfoMode)
            {
                await Step("GatewayInfo", mm.GetGatewayInfo());
                await Step("MqttInfo", mm.GetMQTTInfo());
                return ok;
            }

            if (newConnection && device != null && !device.DateTimeChecked)
            {
                await Step("SetSysClock", mm.SetSysClockMsg());
                device.DateTimeChecked = true;
            }
            await Step("SysClock", mm.GetSysClockMsg(false));
            SystemSettings.DeviceInfoDataSync = true;
            await Step("DeviceInfo", mm.GetDeviceInfoMsg());
            SystemSettings.SystemSettingsDataSync = true;
            await Step("SystemInfo", mm.GetSystemInfoMsg());
            await Step("UiInfo", mm.GetUiInfoMsg());
            if (SystemSettings.HasFPSensor)
                await Step("FpInfo", mm.GetFpInfoMsg());

            Users.UserDataSync = true;
            await Step("Users", mm.GetUserAllMsg());
            Users.FingerDataSync = true;
            await Step("Fingers", mm.GetFingerAllDMsg(Evbevio.DATA_SELECT.ALL));
            Users.NfcDataSync = true;
            await Step("NfcDevices", mm.GetNfcAllMsg(Evbevio.DATA_SELECT.ALL));
            Users.KeycodeDataSync = true;
            await Step("Keycodes", mm.GetKeyCodeAllDMsg(Evbevio.DATA_SELECT.ALL));

            DeviceTimers.DataSync = true;
            await Step("Timers", mm.GetTimerxInfoMsg(Evbevio.TIMERX_DATASELECT_MASK.ALL, 0));
            await Step("FreeEntrance", mm.GetUnlockedEntranceMsg());
            await Step("GeoData", mm.GetGeoData());
            await Step("SystemState", mm.GetSystemStateMsg());

            if (SystemSettings.GatewayAvailable)
            {
                await Step("GatewayInfo", mm.GetGatewayInfo());
                await Step("MqttInfo", mm.GetMQTTInfo());
            }
            if (SystemSettings.MotorHandleAvailable)
                await Step("MotorHandleInfo", mm.GetMotorHandleInfoMsg());

            Users.UserDataSync = Users.FingerDataSync = Users.NfcDataSync = Users.KeycodeDataSync = false;
            DeviceTimers.DataSync = false;
            SystemSettings.DeviceInfoDataSync = false;
            SystemSettings.SystemSettingsDataSync = false;
            return ok;
        }

        /// <summary>
        /// Forgets the loaded reader data (users, timers, log) and the load flags. With all, the
        /// pending requests, the admin session and the firmware check go too, as after leaving the
        /// reader.
        /// </summary>
        public static void ResetData(bool all)
        {
            Users.UserList.Clear();
            DeviceTimers.TimerList.Clear();
            DeviceLogEvents.Clear();
            InitLoadOK = false;
            IsInitDataLoading = false;
            if (all)
            {
                lock (RequestListLock)
                {
                    RequestList.Clear();
                }
                AdminSessionToken = "";
                SystemSettings.FirmwareVersionChecked = false;
            }
        }

        /// <summary>
        /// An unconfigured reader announces the factory name, alone or with "_" and its serial
        /// (BRILERIX_0001); compared without case and surrounding spaces, since callers pass names,
        /// SSIDs and lower-cased SSIDs.
        /// </summary>
        public static bool IsFactorySSID(string ssid)
        {
            if (ssid == null) return false;
            string name = ssid.Trim();
            return string.Equals(name, SystemSettings.SsidBrilerix, StringComparison.OrdinalIgnoreCase)
                || name.StartsWith(SystemSettings.SsidBrilerix + "_", StringComparison.OrdinalIgnoreCase);
        }

        public static IEnumerable<BrilerixUser> getAllUsers()
        {
            return Users.UserList.ToList();
        }

        /// <summary>
        /// 0 when no user has that name, else the Id of the user who has it.
        /// </summary>
        public static int CallUserByNameExists(string name)
        {
            var user = Users.UserList.ToList().FirstOrDefault(u => u.Name != null && string.Equals(u.Name.Trim(), name.Trim(), StringComparison.CurrentCultureIgnoreCase));
            return user == null ? 0 : Math.Max(user.Id, 1);
        }

        public static void ClearAllFingersFromAllUsers()
        {
            Users.DeleteUsersFingerPrints();
        }

        #endregion

        #region Device commands

        public static void callGetDeviceDatetime(bool ping = false)
        {
            Send(new C_MsgsManager().GetSysClockMsg(ping));
        }

        public static void LoadDeviceInfo()
        {
            SystemSettings.DeviceInfoDataSync = true;
            Send(new C_MsgsManager().GetDeviceInfoMsg());
            SystemSettings.SystemSettingsDataSync = true;
            Send(new C_MsgsManager().GetSystemInfoMsg());
        }

        private static void SendSystemInfo(int mask, string ssid = null, string pwd = null, string imei = "", int? encryption = null)
        {
            var s = SystemSettings;
            Send(new C_MsgsManager().SetSystemInfoMsg(mask,
                string.IsNullOrWhiteSpace(s.CurrentIP) ? "00000000" : s.ConvertIPToHex(s.CurrentIP),
                s.CurrentPort,
                encryption ?? s.CurrentEncryption,
                ssid ?? s.CurrentSSID ?? "",
                pwd ?? s.CurrentPassword ?? "",
                s.IntegratedLEDPower,
                s.ExternalLEDPower,
                0,
                RelayTime(s.UserRelayTime),
                s.KeyCodeLength,
                s.BellKeySetting,
                s.ExternalKeySetting,
                imei));
        }

        /// <summary>
        /// Relay times are kept in seconds (0.2 s steps below 5 s) and sent in tenths of a second.
        /// </summary>
        private static int RelayTime(decimal seconds)
        {
            return (int)Math.Round(seconds * 10);
        }

        public static void sendMessages_SaveSystemSettings(int mask)
        {
            // the SSID bit saves the connected reader's name
            string ssid = (mask & (int)Evbevio.SYSINFO_MASK.SSID) != 0 ? ReaderConnection.ConnectedDoorDevice?.SSID : null;
            SendSystemInfo(mask, ssid);
        }

        public static void sendMessages_SaveLED(Evbevio.SYSINFO_MASK mask)
        {
            SendSystemInfo((int)mask);
        }

        public static void sendMessages_SetBellKey()
        {
            SendSystemInfo((int)Evbevio.SYSINFO_MASK.IO_BELL_SETTINGS);
        }

        public static void sendMessages_SaveSystemSettingsRename(string ssid, string pwd, string imei, bool ble)
        {
            int mask = (int)(Evbevio.SYSINFO_MASK.SSID | Evbevio.SYSINFO_MASK.PWD);
            if (!string.IsNullOrEmpty(imei)) mask |= (int)Evbevio.SYSINFO_MASK.ADMIN_IMEI;
            int? encryption = null;
            if (ble)
            {
                mask |= (int)Evbevio.SYSINFO_MASK.ENCRYPTION;
                encryption = ReaderConnection.ConnectedDoorDevice?.ApEncryption ?? SystemSettings.CurrentEncryption;
            }
            SendSystemInfo(mask, ssid, pwd ?? "", imei ?? "", encryption);
        }

        public static void sendMessages_Reset(bool resetIOModul)
        {
            int mask = (int)Evbevio.SYSINFO_MASK.RESET_MAIN_MODUL;
            if (resetIOModul) mask |= (int)Evbevio.SYSINFO_MASK.RESET_IO_MODUL;
            SendSystemInfo(mask);
        }

        public static void sendMessages_FileDownloadInit(Evbevio.UPLOAD_TYPE uploadType, long fileLength, Evbevio.MSG_BUS bus = Evbevio.MSG_BUS.IO)
        {
            Send(new C_MsgsManager().FileDownloadInitMsg(uploadType, fileLength, bus));
        }

        public static void sendMessages_FileDownloadData(byte[] packet, int packetNo, Evbevio.MSG_BUS bus)
        {
            Send(new C_MsgsManager().FileDownloadData(packet, packetNo, bus));
        }

        public static void sendMessages_GetRLogin(Evbevio.BLE_RTASK task)
        {
            Send(new C_MsgsManager().GetRLoginAccessMsg(Evbevio.BLE_RUSER.USER_PHONE, task, 0, 0));
        }

        public static void sendMessages_SetGeoData(double latitude, double longitude, double altitude, int timeZoneHours, bool daylight, bool automatic)
        {
            Send(new C_MsgsManager().SetGeoData((decimal)latitude, (decimal)longitude, (int)altitude, timeZoneHours,
                daylight ? Evbevio.DAYLIGHT.ENABLED : Evbevio.DAYLIGHT.DISABLED,
                automatic ? Evbevio.DATA_ACTIVE.ENABLED : Evbevio.DATA_ACTIVE.DISABLED));
        }

        public static void sendMessages_GetGeoData()
        {
            Send(new C_MsgsManager().GetGeoData());
        }

        public static void CallGetLogData(Evbevio.LOG_EVENT_TYPE logEventType, int count)
        {
            DeviceLogEvents.DataSync = true;
            Send(new C_MsgsManager().GetLogDataMsg(logEventType, count));
        }

        public static void CallSetFreeEntrance()
        {
            Send(new C_MsgsManager().SetUnlockedEntranceMsg(DeviceTimers.FreeEntranceLength, DeviceTimers.FreeEntranceIO));
        }

        public static void LoadFreeEntranceInfo()
        {
            Send(new C_MsgsManager().GetUnlockedEntranceMsg());
        }

        public static void callGetFpInfo()
        {
            Send(new C_MsgsManager().GetFpInfoMsg());
        }

        public static void callGetFpImage(Evbevio.FP_IMAGE action)
        {
            Send(new C_MsgsManager().GetFpImageMsg(action));
        }

        public static void callSetFpInfo(Evbevio.FAR_LEVEL far)
        {
            Send(new C_MsgsManager().SetFpInfoMsg(Evbevio.FAR_MASK.SECURITY_LEVEL_CHANGING, far));
        }

        /// <summary>
        /// SET_UI_INFO carries every UI value; the mask says which ones the reader takes. Values not
        /// given come from SystemSettings.
        /// </summary>
        private static void SendUiInfo(Evbevio.UI_INFO mask, int? buzzer = null, int? rgbAct = null, int? rgb = null,
            int? keyboard = null, int? keyboardAct = null, int? keyboardThre = null, int? bellThre = null,
            int? lpMode = null, int? ttd = null, int? atd = null, int? di = null, int? trd = null, int? dht = null,
            int? chargeTime = null, int? pulseScale = null, int? keyPressTime = null)
        {
            var s = SystemSettings;
            Send(new C_MsgsManager().SetUiInfoMsg((int)mask,
                buzzer ?? s.BuzzerSoundVolume, rgbAct ?? s.RgbLEDActPower, rgb ?? s.RgbLEDPower,
                keyboard ?? s.KeyboardLEDPower, keyboardAct ?? s.KeyboardLEDActPower,
                keyboardThre ?? s.NumpadThresholdlevel, bellThre ?? s.BellThresholdlevel,
                lpMode ?? s.LP_MODE, ttd ?? s.TTD, atd ?? s.ATD, di ?? s.DI, trd ?? s.TRD, dht ?? s.DHT,
                chargeTime ?? s.CHARGE_TIME, pulseScale ?? s.PULSE_SCALE, keyPressTime ?? s.KEY_PRESS_TIME));
        }

        public static void callSetKeyboardLEDLevel(int level) => SendUiInfo(Evbevio.UI_INFO.DATA_KEYBOARD, keyboard: level);
        public static void callSetKeyboardActLEDLevel(int level) => SendUiInfo(Evbevio.UI_INFO.DATA_KEYBOARD_ACT, keyboardAct: level);
        public static void callSetRGBActLEDLevel(int level) => SendUiInfo(Evbevio.UI_INFO.DATA_RGB_ACT, rgbAct: level);
        public static void callSetBuzzer(int volume) => SendUiInfo(Evbevio.UI_INFO.DATA_BUZZER, buzzer: volume);
        public static void callSetNumKeyboardThresholdLevel(int level) => SendUiInfo(Evbevio.UI_INFO.DATA_KEYBOARD_THRE, keyboardThre: level);
        public static void callSetBellTreshholdLevel(int level) => SendUiInfo(Evbevio.UI_INFO.DATA_BELL_THRE, bellThre: level);

        public static void callSetKeyboardLevel(int keyboard, int keyboardAct, int rgb, int rgbAct)
        {
            SendUiInfo(Evbevio.UI_INFO.DATA_KEYBOARD | Evbevio.UI_INFO.DATA_KEYBOARD_ACT | Evbevio.UI_INFO.DATA_RGB | Evbevio.UI_INFO.DATA_RGB_ACT,
                keyboard: keyboard, keyboardAct: keyboardAct, rgb: rgb, rgbAct: rgbAct);
        }

        public static void callSetNumBellKeyboardThresholdLevel(int numpad, int bell)
        {
            SendUiInfo(Evbevio.UI_INFO.DATA_KEYBOARD_THRE | Evbevio.UI_INFO.DATA_BELL_THRE, keyboardThre: numpad, bellThre: bell);
        }

        public static void callSetKeyConfig(int lpMode, int ttd, int atd, int di, int trd, int dht, int chargeTime, int pulseScale, int keyPressTime, int numpadThre, int bellThre)
        {
            SendUiInfo(Evbevio.UI_INFO.DATA_KEY_CONFIG | Evbevio.UI_INFO.DATA_KEYBOARD_THRE | Evbevio.UI_INFO.DATA_BELL_THRE,
                keyboardThre: numpadThre, bellThre: bellThre, lpMode: lpMode, ttd: ttd, atd: atd, di: di, trd: trd, dht: dht,
                chargeTime: chargeTime, pulseScale: pulseScale, keyPressTime: keyPressTime);
        }

        public static void callKeyboardRecalibration() => SendUiInfo(Evbevio.UI_INFO.RECALIBRATION);
        public static void callKeyboardFactoryDefault() => SendUiInfo(Evbevio.UI_INFO.KEYBOARD_FACTORY_DEFAULT_RESET);

        // users

        public static void CallAddUser(string name) => Send(new C_MsgsManager().SetUserName(Evbevio.USER_ACTION.ADD, name, 0));
        public static void callUpdateUser(BrilerixUser user) => Send(new C_MsgsManager().SetUserName(Evbevio.USER_ACTION.UPDATE, user.Name, user.Id));
        public static void callDeleteUser(BrilerixUser user) => Send(new C_MsgsManager().SetUserName(Evbevio.USER_ACTION.DELETE_CASCADE, user.Name, user.Id));
        public static void callEnableUser(BrilerixUser user) => Send(new C_MsgsManager().SetUserName(Evbevio.USER_ACTION.ENABLE, user.Name, user.Id));
        public static void callDisableUser(BrilerixUser user) => Send(new C_MsgsManager().SetUserName(Evbevio.USER_ACTION.DISABLE, user.Name, user.Id));

        public static void callFingerEnroll(int userId, int fingerNo, int? timerId)
        {
            Send(new C_MsgsManager().SetNewEnrollMsg(Evbevio.ENROLL_REQUEST.FPC_ENROLL, userId, fingerNo, timerId));
        }

        public static void callNFCEnroll(int userId, int? timerId)
        {
            Send(new C_MsgsManager().SetNewEnrollMsg(Evbevio.ENROLL_REQUEST.NFC_ENROLL, userId, 0, timerId));
        }

        public static void callKeyCodeEnroll(int userId, int? timerId)
        {
            Send(new C_MsgsManager().SetNewEnrollMsg(Evbevio.ENROLL_REQUEST.KEYCODE_ENROLL, userId, 0, timerId));
        }

        /// <summary>
        /// The relay flags of an item as the DATA_IO bits.
        /// </summary>
        private static int IoBits(AuthenticationItem item)
        {
            return (item.MainDoorRelay ? (int)Evbevio.DATA_IO.LOCKER : 0)
                | (item.UserRelay ? (int)Evbevio.DATA_IO.RELAY : 0)
                | (item.GatewayRelay1 ? (int)Evbevio.DATA_IO.GATEWAY_RELAY1 : 0)
                | (item.GatewayRelay2 ? (int)Evbevio.DATA_IO.GATEWAY_RELAY2 : 0);
        }

        private static void SetFinger(Finger finger, Evbevio.DATA_INFO_MASK mask, int userId, int? timerId, int fingerNo)
        {
            Send(new C_MsgsManager().SetFingerInfoMsg(finger.Id, (int)mask, userId, IoBits(finger), finger.Enabled ? 1 : 0, timerId, timerId != null, fingerNo));
        }

        private static void SetNfc(NfcDevice nfc, Evbevio.DATA_INFO_MASK mask, int userId, int? timerId)
        {
            Send(new C_MsgsManager().SetNfcInfoMsg(nfc.Id, (int)mask, userId, IoBits(nfc), nfc.Enabled ? 1 : 0, timerId, timerId != null, nfc.PhoneType));
        }

        private static void SetKeycode(KeyCode keycode, Evbevio.DATA_INFO_MASK mask, int userId, int? timerId)
        {
            Send(new C_MsgsManager().SetKeyCodeInfoMsg(keycode.Id, (int)mask, userId, IoBits(keycode), keycode.Enabled ? 1 : 0, timerId, timerId != null));
        }

        public static void CallFingerConfigureIO(Finger f) => SetFinger(f, Evbevio.DATA_INFO_MASK.IO, f.UserID, f.TimerID, f.FingerNo);
        public static void CallFingerEnable(Finger f) => SetFinger(f, Evbevio.DATA_INFO_MASK.ACTIVE, f.UserID, f.TimerID, f.FingerNo);
        public static void callDeleteFinger(Finger f) => SetFinger(f, Evbevio.DATA_INFO_MASK.DELETE, f.UserID, f.TimerID, f.FingerNo);

        public static void CallAssignFingeprintToUserAndFinger(Finger finger, BrilerixUser user, int fingerNo)
        {
            var mask = Evbevio.DATA_INFO_MASK.USERIX | Evbevio.DATA_INFO_MASK.FINGER_IDX;
            if (user.TimerId != null) mask |= Evbevio.DATA_INFO_MASK.TIMERX | Evbevio.DATA_INFO_MASK.TIMERX_EN;
            SetFinger(finger, mask, user.Id, user.TimerId, fingerNo);
        }

        public static void CallNfcDeviceConfigureIO(NfcDevice n) => SetNfc(n, Evbevio.DATA_INFO_MASK.IO, n.UserID, n.TimerID);
        public static void CallNfcDeviceEnable(NfcDevice n) => SetNfc(n, Evbevio.DATA_INFO_MASK.ACTIVE, n.UserID, n.TimerID);
        public static void callDeleteNfcDevice(NfcDevice n) => SetNfc(n, Evbevio.DATA_INFO_MASK.DELETE, n.UserID, n.TimerID);
        public static void CallAssignNfcToUser(NfcDevice n, BrilerixUser user) => SetNfc(n, Evbevio.DATA_INFO_MASK.USERIX, user.Id, n.TimerID);

        public static void CallKeycodeConfigureIO(KeyCode k) => SetKeycode(k, Evbevio.DATA_INFO_MASK.IO, k.UserID, k.TimerID);
        public static void CallKeycodeEnable(KeyCode k) => SetKeycode(k, Evbevio.DATA_INFO_MASK.ACTIVE, k.UserID, k.TimerID);
        public static void callDeleteKeycode(KeyCode k) => SetKeycode(k, Evbevio.DATA_INFO_MASK.DELETE, k.UserID, k.TimerID);
        public static void CallAssignKeycodeToUser(KeyCode k, BrilerixUser user) => SetKeycode(k, Evbevio.DATA_INFO_MASK.USERIX, user.Id, k.TimerID);

        public static void CallGetKeyCode(int id) => Send(new C_MsgsManager().GetKeyCodeInfoMsg(id));

        public static void LoadKeycodesAll()
        {
            Users.KeycodeDataSync = true;
            Send(new C_MsgsManager().GetKeyCodeAllDMsg(Evbevio.DATA_SELECT.ALL));
        }

        public static void LoadFingersAll()
        {
            Users.FingerDataSync = true;
            Send(new C_MsgsManager().GetFingerAllDMsg(Evbevio.DATA_SELECT.ALL));
        }

        /// <summary>
        /// Gives every credential of the user the timer (or none when timer is null), one Set*Info
        /// request per item with the given DATA_INFO_MASK.
        /// </summary>
        public static void SendMessage_AssignTimer2User(BrilerixUser user, BrilerixTimer timer, int mask)
        {
            int? timerId = timer?.TimerID;
            var m = (Evbevio.DATA_INFO_MASK)mask;
            user.FingerList.ToList().ForEach(f => SetFinger(f, m, user.Id, timerId, f.FingerNo));
            user.NfcDeviceList.ToList().ForEach(n => SetNfc(n, m, user.Id, timerId));
            user.KeyCodeList.ToList().ForEach(k => SetKeycode(k, m, user.Id, timerId));
        }

        // timers

        private const Evbevio.TIMERX_MASK TimerData = Evbevio.TIMERX_MASK.DATA_TSTART | Evbevio.TIMERX_MASK.DATA_TEND
            | Evbevio.TIMERX_MASK.DATA_TTYPE | Evbevio.TIMERX_MASK.DATA_MDAY | Evbevio.TIMERX_MASK.DATA_IO;

        public static void callAddTimer(BrilerixTimer timer) => Send(new C_MsgsManager().SetTimerxNewMsg(timer));
        public static void callUpdateTimer(BrilerixTimer timer) => Send(new C_MsgsManager().SetTimerxInfoMsg((int)(TimerData | Evbevio.TIMERX_MASK.NAME), timer));
        public static void callUpdateTimerWithoutName(BrilerixTimer timer) => Send(new C_MsgsManager().SetTimerxInfoMsg((int)TimerData, timer));
        public static void callEnableTimer(BrilerixTimer timer) => Send(new C_MsgsManager().SetTimerxInfoMsg((int)Evbevio.TIMERX_MASK.ENABLED, timer));
        public static void callDisableTimer(BrilerixTimer timer) => Send(new C_MsgsManager().SetTimerxInfoMsg((int)Evbevio.TIMERX_MASK.DISABLED, timer));
        public static void callDeleteTimer(BrilerixTimer timer) => Send(new C_MsgsManager().SetTimerxInfoMsg((int)Evbevio.TIMERX_MASK.DELETE, timer));

        public static void LoadTimersAll()
        {
            DeviceTimers.DataSync = true;
            Send(new C_MsgsManager().GetTimerxInfoMsg(Evbevio.TIMERX_DATASELECT_MASK.ALL, 0));
        }

        // gateway, MQTT, motor handle

        private static void SendGatewayInfo(Evbevio.GATEWAY_MASK mask, string ssid, string pwd, Evbevio.GATEWAY_CONNECTION connection,
            Evbevio.GATEWAY_CONNECT connect, Evbevio.GATEWAY_NTP ntp, decimal relay1Time, decimal relay2Time)
        {
            Send(new C_MsgsManager().SetGatewayInfoMsg((int)mask, ssid ?? "", pwd ?? "", connection, connect, ntp, RelayTime(relay1Time), RelayTime(relay2Time)));
        }

        public static void sendMessage_SetGatewayInfo(string ssid, string pwd, Evbevio.GATEWAY_CONNECTION connection,
            Evbevio.GATEWAY_CONNECT connect, Evbevio.GATEWAY_NTP ntp, decimal relay1Time, decimal relay2Time)
        {
            SendGatewayInfo(Evbevio.GATEWAY_MASK.DATA_W_SSID | Evbevio.GATEWAY_MASK.DATA_W_PWD | Evbevio.GATEWAY_MASK.DATA_CONNECTION
                | Evbevio.GATEWAY_MASK.DATA_CONNECT | Evbevio.GATEWAY_MASK.DATA_NTP | Evbevio.GATEWAY_MASK.DATA_TIME_RELAY12,
                ssid, pwd, connection, connect, ntp, relay1Time, relay2Time);
        }

        public static void sendMessage_SetGatewayInfo(decimal relay1Time, decimal relay2Time)
        {
            var d = ReaderConnection.ConnectedDoorDevice;
            SendGatewayInfo(Evbevio.GATEWAY_MASK.DATA_TIME_RELAY12, d?.Gateway_AP_SSID, d?.Gateway_AP_Password,
                d?.Gateway_Connection ?? 0, d?.Gateway_ConnectMode ?? 0, d?.Gateway_NTP ?? 0, relay1Time, relay2Time);
        }

        public static void sendMessage_SetGatewayInfoFactoryReset()
        {
            SendGatewayInfo(Evbevio.GATEWAY_MASK.DATA_FACTORY_RESET, "", "", 0, 0, 0, 0, 0);
        }

        public static void sendMessage_GetGatewayInfo()
        {
            Send(new C_MsgsManager().GetGatewayInfo());
        }

        public static void sendMessage_SetMqttInfo(string user, string pwd, string url, int port)
        {
            var d = ReaderConnection.ConnectedDoorDevice;
            Send(new C_MsgsManager().SetMQTTInfoMsg((int)(Evbevio.MQTT_MASK.USERNAME | Evbevio.MQTT_MASK.PWD | Evbevio.MQTT_MASK.PORT | Evbevio.MQTT_MASK.SERVER),
                user ?? "", pwd ?? "", url ?? "", port, d?.MqttClientID ?? "", d?.MqttUserStatus ?? false, d?.MqttEncryptionF ?? 0, d?.MqttEncryptionU ?? 0));
        }

        public static void sendMessage_SetMqttInfo(string user, string pwd, string url, int port, string clientId, bool userStatus, int encryptionF, int encryptionU)
        {
            Send(new C_MsgsManager().SetMQTTInfoMsg((int)(Evbevio.MQTT_MASK.USERNAME | Evbevio.MQTT_MASK.PWD | Evbevio.MQTT_MASK.PORT | Evbevio.MQTT_MASK.SERVER
                | Evbevio.MQTT_MASK.CLIENT_ID | Evbevio.MQTT_MASK.USER_STATUS | Evbevio.MQTT_MASK.DATA_ENCRYPT_F | Evbevio.MQTT_MASK.DATA_ENCRYPT_U),
                user ?? "", pwd ?? "", url ?? "", port, clientId ?? "", userStatus, encryptionF, encryptionU));
        }

        public static void sendMessage_SetMqttInfoFactoryReset()
        {
            Send(new C_MsgsManager().SetMQTTInfoMsg((int)Evbevio.MQTT_MASK.FACTORY_DEFAULT, "", "", "", 0, "", false, 0, 0));
        }

        public static void sendMessage_SetMotorHandleInfo(int led1, int led2, int mSteps, int closeOffset, int closeDelayMs)
        {
            Send(new C_MsgsManager().SetMotorHandleInfoMsg((int)(Evbevio.MOTOR_HANDLE_MASK.DATA_LED | Evbevio.MOTOR_HANDLE_MASK.DATA_M_STEPS
                | Evbevio.MOTOR_HANDLE_MASK.DATA_CLOSE_OFFSET | Evbevio.MOTOR_HANDLE_MASK.DATA_CLOSE_DELAY_MS), led1, led2, mSteps, closeOffset, closeDelayMs));
        }

        public static void sendMessage_SetMotorHandleLedPower(int led1, int led2)
        {
            var d = ReaderConnection.ConnectedDoorDevice;
            int offset = d?.MotorHandleCloseOffset ?? 0;
            if (offset < 0) offset = 255 + offset + 1;
            Send(new C_MsgsManager().SetMotorHandleInfoMsg((int)Evbevio.MOTOR_HANDLE_MASK.DATA_LED, led1, led2,
                d?.MotorHandleMSteps ?? 0, offset, d?.MotorHandleCloseDelayMs ?? 0));
        }

        public static void sendMessage_GetMotorHandleInfo()
        {
            Send(new C_MsgsManager().GetMotorHandleInfoMsg());
        }

        #endregion

        #region Replies into the view models

        private static int H(string hex) => Convert.ToInt32(hex, 16);
        private static int? Id(string timerxEn, string timerx) => H(timerxEn) != 0 && H(timerx) != 0xFF ? H(timerx) : (int?)null;
        private static DateTime FromUnix(long seconds) => new DateTime(1970, 1, 1).AddSeconds(seconds);

        private static void SetIo(AuthenticationItem item, string io)
        {
            int bits = H(io);
            item.MainDoorRelay = (bits & (int)Evbevio.DATA_IO.LOCKER) != 0;
            item.UserRelay = (bits & (int)Evbevio.DATA_IO.RELAY) != 0;
            item.GatewayRelay1 = (bits & (int)Evbevio.DATA_IO.GATEWAY_RELAY1) != 0;
            item.GatewayRelay2 = (bits & (int)Evbevio.DATA_IO.GATEWAY_RELAY2) != 0;
        }

        /// <summary>
        /// The user a credential belongs to; credentials of no known user go to the generic user
        /// (Id 255), which is made when first needed.
        /// </summary>
        private static BrilerixUser Owner(int userId)
        {
            var user = Users.GetById(userId) ?? Users.GenericUser;
            if (user == null)
            {
                user = new BrilerixUser { Id = (int)Evbevio.GENERIC_USER_MASK.ID, Name = "", Enabled = true };
                Users.UserList.Add(user);
            }
            return user;
        }

        /// <summary>
        /// Puts a confirmed Get reply into the view models. Setting values runs with
        /// SystemSettings.Init up, so that the settings setters do not send them back to the reader.
        /// </summary>
        private static void FillViewModels(Evbevio.MSG_TYPE msgType, BrilerixResponseMessage parsed, BrilerixTcpMessage request)
        {
            var reply = parsed as C_MsgsManager.C_Response;
            if (reply == null || H(reply.data_cmd) != (int)Evbevio.DATA_CMD.CONFIRMED) return;

            var s = SystemSettings;
            var device = ReaderConnection.ConnectedDoorDevice;
            bool wasInit = s.Init;
            s.Init = true;
            try
            {
                switch (parsed)
                {
                    case C_MsgsManager.C_GetSysClock_Response r:
                        s.SysDateTime = FromUnix(Convert.ToInt64(r.data_time, 16));
                        break;

                    case C_MsgsManager.C_GetDeviceInfo_Response r:
                        s.Device_Model = (Evbevio.MODELS)H(r.data_model);
                        s.Device_Model_HW = r.data_model_hw;
                        s.Device_Model_IO = (Evbevio.MODELS_IO)H(r.data_model_io);
                        s.Device_Model_IO_HW = r.data_model_io_hw;
                        s.Device_ModelNo = (Evbevio.MODELS)H(r.data_model_no);
                        s.Device_ExtraDataFSW = H(r.data_extra_data_fsw) != 0;
                        s.Device_ProtocolVersion = H(r.data_protocol_version);
                        s.Device_FirmwareChecksum = H(r.data_fw_checksum) != 0;
                        s.Device_MainModulFirmWareVersion = r.data_main_fw_version;
                        s.Device_MainModulFirmWareUpdateCounter = H(r.data_main_fw_update_counter);
                        s.Device_MainModulFirmWareBuilded = FromUnix(Convert.ToInt64(r.data_main_fw_built, 16));
                        s.Device_MainModulFirmWareUID1 = r.data_main_fw_uid1;
                        s.Device_MainModulFirmWareUID2 = r.data_main_fw_uid2;
                        s.Device_MainModulFirmWareUID3 = r.data_main_fw_uid3;
                        s.Device_IOModulFirmWareVersion = r.data_io_fw_version;
                        s.Device_IOModulFirmWareBuilded = FromUnix(Convert.ToInt64(r.data_io_fw_built, 16));
                        s.Device_IOFirmWareUID1 = r.data_io_fw_uid1;
                        s.Device_IOFirmWareUID2 = r.data_io_fw_uid2;
                        s.Device_IOFirmWareUID3 = r.data_io_fw_uid3;
                        s.Device_BluetoothStackVersion = r.data_bt_stack_version;
                        s.Device_DataStorage = H(r.data_data_storage);
                        s.Device_MaxFP = H(r.data_max_fp);
                        s.Device_FP = H(r.data_fp);
                        s.Device_FP_SW = r.data_fp_sw;
                        s.Device_Peripheral = (Evbevio.DATA_PERIPHERAL)Convert.ToUInt32(r.data_peripheral, 16);
                        s.Device_UpTime = Convert.ToInt64(r.data_uptime, 16);
                        s.Device_CounterMainLock = (int)Convert.ToUInt32(r.data_counter_main_lock, 16);
                        sbyte temperature = Convert.ToSByte(r.data_temperature, 16);
                        s.ReaderDeviceTemperature = temperature == sbyte.MinValue ? (int?)null : temperature;
                        s.DeviceInfoDataSync = false;
                        break;

                    case C_MsgsManager.C_GetSystemInfo_Response r:
                        s.CurrentIP = s.ConvertIPFromHex(r.data_ip);
                        s.CurrentPort = H(r.data_port);
                        s.CurrentEncryption = H(r.data_encryption);
                        s.CurrentSSID = r.data_ssid;
                        s.CurrentPassword = r.data_pwd;
                        s.IntegratedLEDPower = H(r.data_hled);
                        s.ExternalLEDPower = H(r.data_sled);
                        s.UserRelayTime = H(r.data_io_user) / 10M;
                        s.KeyCodeLength = H(r.data_key_length);
                        s.BellKeySetting = (Evbevio.SYSINFO_IO_BELL)H(r.data_bell_io);
                        s.ExternalKeySetting = (Evbevio.SYSINFO_IO_SENSOR)H(r.data_sensor_io);
                        s.SystemSettingsDataSync = false;
                        break;

                    case C_MsgsManager.C_GetUiInfo_Response r:
                        s.BuzzerSoundVolume = H(r.data_buzzer);
                        s.RgbLEDActPower = H(r.data_rgb);
                        s.RgbLEDPower = H(r.data_rgb_idle);
                        s.KeyboardLEDPower = H(r.data_keyboard);
                        s.KeyboardLEDActPower = H(r.data_keyboard_act);
                        s.NumpadThresholdlevel = H(r.data_keyboard_thre);
                        s.BellThresholdlevel = H(r.data_bell_thre);
                        s.LP_MODE = H(r.data_key_config_LP_MODE);
                        s.TTD = H(r.data_key_config_TTD);
                        s.ATD = H(r.data_key_config_ATD);
                        s.DI = H(r.data_key_config_DI);
                        s.TRD = H(r.data_key_config_TRD);
                        s.DHT = H(r.data_key_config_DHT);
                        s.CHARGE_TIME = H(r.data_key_config_CHARGE_TIME);
                        s.PULSE_SCALE = H(r.data_key_config_PULSE_SCALE);
                        s.KEY_PRESS_TIME = H(r.data_key_config_KEY_PRESS_TIME);
                        s.CalculateKeySensitivityLevel();
                        break;

                    case C_MsgsManager.C_GetFpInfo_Response r:
                        s.FPFAR = (Evbevio.FAR_LEVEL)H(r.data_far);
                        break;

                    case C_MsgsManager.C_GetUserAll_Response r:
                        var ids = r.data_users.Select(u => H(u.data_userix)).ToList();
                        Users.UserList.Where(u => !ids.Contains(u.Id) && u.Id != (int)Evbevio.GENERIC_USER_MASK.ID).ToList()
                            .ForEach(u => Users.UserList.Remove(u));
                        foreach (var item in r.data_users)
                        {
                            var user = Users.GetById(H(item.data_userix));
                            if (user == null)
                            {
                                user = new BrilerixUser { Id = H(item.data_userix) };
                                Users.UserList.Add(user);
                            }
                            user.Name = item.data_name;
                            user.Enabled = H(item.data_active) == 1;
                        }
                        Users.UserDataSync = false;
                        break;

                    case C_MsgsManager.C_GetFingerAll_Response r:
                        Users.UserList.ToList().ForEach(u => u.FingerList.Clear());
                        foreach (var item in r.data_fingers)
                        {
                            var user = Owner(H(item.data_userix));
                            int fingerNo = H(item.data_fingerno);
                            var finger = user.FingerList.FirstOrDefault(f => f.FingerNo == fingerNo);
                            if (finger == null)
                            {
                                finger = new Finger(H(item.data_uid), fingerNo) { UserID = user.Id };
                                user.FingerList.Add(finger);
                            }
                            finger.Enabled = H(item.data_active) == 1;
                            finger.TimerID = Id(item.data_timerx_en, item.data_timerx);
                            SetIo(finger, item.data_io);
                            finger.FingerprintList.Add(new Fingerprint { Id = H(item.data_uid) });
                        }
                        Users.FingerDataSync = false;
                        Users.Changed();
                        break;

                    case C_MsgsManager.C_GetNfcAll_Response r:
                        Users.UserList.ToList().ForEach(u => u.NfcDeviceList.Clear());
                        foreach (var item in r.data_nfcs)
                        {
                            var user = Owner(H(item.data_userix));
                            var nfc = new NfcDevice(item.data_imei, H(item.data_phoneix))
                            {
                                UserID = user.Id,
                                PhoneType = H(item.data_phone_type),
                                Enabled = H(item.data_active) == 1,
                                TimerID = Id(item.data_timerx_en, item.data_timerx),
                            };
                            SetIo(nfc, item.data_io);
                            user.NfcDeviceList.Add(nfc);
                        }
                        Users.NfcDataSync = false;
                        Users.Changed();
                        break;

                    case C_MsgsManager.C_GetKeyCodeAll_Response r:
                        Users.UserList.ToList().ForEach(u => u.KeyCodeList.Clear());
                        foreach (var item in r.data_keycodes)
                        {
                            var user = Owner(H(item.data_UserIx));
                            var keycode = new KeyCode(H(item.data_keyix), long.Parse(item.data_KeyCode))
                            {
                                UserID = user.Id,
                                Enabled = H(item.data_active) == 1,
                                TimerID = Id(item.data_timerxen, item.data_timerx),
                            };
                            SetIo(keycode, item.data_io);
                            user.KeyCodeList.Add(keycode);
                        }
                        Users.KeycodeDataSync = false;
                        Users.Changed();
                        break;

                    case C_MsgsManager.C_GetTimerxInfo_Response r:
                        DeviceTimers.TimerList.Clear();
                        foreach (var item in r.data_timers)
                        {
                            int start = H(item.data_tstart), end = H(item.data_tend);
                            bool periodic = H(item.data_ttype) == (int)Evbevio.TIMERX_PERIOD.PERIODIC;
                            int io = H(item.data_io);
                            var timer = new BrilerixTimer
                            {
                                TimerID = H(item.data_timerx),
                                Name = item.data_name,
                                Enabled = H(item.data_active) == 1,
                                Repeatable = periodic,
                                StartInterval = periodic ? DateTime.Today.AddSeconds(start) : BrilerixTimer.GetDateTimeFromNumber(start),
                                EndInterval = periodic ? DateTime.Today.AddSeconds(end) : BrilerixTimer.GetDateTimeFromNumber(end),
                                DoorLED = io == (int)Evbevio.DATA_IO_TIMER.DOOR_LED,
                                CustomRelay = io == (int)Evbevio.DATA_IO_TIMER.CUSTOM_RELAY,
                                FreePass = io == (int)Evbevio.DATA_IO_TIMER.FREE_PASS,
                                UserAuthenticaton = io == (int)Evbevio.DATA_IO_TIMER.USER_FINGER_PHONE || io == (int)Evbevio.DATA_IO_TIMER.AUTH,
                            };
                            int mday = H(item.data_mday);
                            for (int i = 0; i < 7; i++)
                                timer.WeekDaysList[i] = (mday & (1 << i)) != 0;
                            DeviceTimers.TimerList.Add(timer);
                        }
                        DeviceTimers.DataSync = false;
                        DeviceTimers.DataChanged();
                        break;

                    case C_MsgsManager.C_GetUnlockedEntrance_Response r:
                        DeviceTimers.FreeEntranceIO = H(r.data_io);
                        DeviceTimers.FreeEntranceLength = H(r.data_time);
                        break;

                    case C_MsgsManager.C_GetGeoData_Response r:
                        var geo = s.TimerGeoData;
                        geo.Latitude = H(r.data_latitude) / 1000000M;
                        geo.Longitude = H(r.data_longitude) / 1000000M;
                        geo.Altitude = H(r.data_height);
                        geo.Status = (Evbevio.GEOTIMER_STATUS)H(r.data_status);
                        geo.TimerValid = (geo.Status & Evbevio.GEOTIMER_STATUS.ENABLED) != 0;
                        geo.Sunrise = DateTime.Today.AddMinutes(H(r.data_sunrise));
                        geo.Sunset = DateTime.Today.AddMinutes(H(r.data_sunset));
                        // the reader's automatic (sunset to sunrise) switch belongs to the LED timer
                        DeviceTimers.TimerList.Where(t => t.DoorLED).ToList().ForEach(t => t.Automatic = H(r.data_enable) == (int)Evbevio.DATA_ACTIVE.ENABLED);
                        geo.Status = (Evbevio.GEOTIMER_STATUS)H(r.data_status);
                        break;

                    case C_MsgsManager.C_GetLogData_Response r:
                        foreach (var item in r.data_logs)
                        {
                            int userix = H(item.data_userix), authId = H(item.data_auth_id);
                            var type = (Evbevio.LOG_EVENT_TYPE)H(item.data_type);
                            var logEvent = new DeviceLogEvent
                            {
                                Id = H(item.data_id),
                                MsgType = type,
                                Created = FromUnix(Convert.ToInt64(item.data_time, 16)),
                                UserId = userix == 0xFF ? (int?)null : userix,
                                AuthItemId = authId == 0xFF ? (int?)null : authId,
                                EventSource = (Evbevio.LOG_EVENT_SOURCE)H(item.data_source),
                                DeviceBlocked = type == Evbevio.LOG_EVENT_TYPE.DEVICE_LOCKED,
                            };
                            var user = logEvent.UserId == null ? null : Users.GetById(logEvent.UserId.Value);
                            switch (type)
                            {
                                case Evbevio.LOG_EVENT_TYPE.AUTH_ADMIN_FAILED:
                                case Evbevio.LOG_EVENT_TYPE.AUTH_USER_FP_FAILED:
                                case Evbevio.LOG_EVENT_TYPE.AUTH_USER_NFC_FAILED:
                                case Evbevio.LOG_EVENT_TYPE.AUTH_USER_KEYCODE_FAILED:
                                case Evbevio.LOG_EVENT_TYPE.DEVICE_LOCKED:
                                    logEvent.UserName = Resources.StringResources.EventUnsuccesfullText;
                                    break;
                                case Evbevio.LOG_EVENT_TYPE.AUTH_FP:
                                case Evbevio.LOG_EVENT_TYPE.AUTH_KEYCODE:
                                    // the user's name is joined in by PrepareResultsUI
                                    break;
                                case Evbevio.LOG_EVENT_TYPE.AUTH_NFC:
                                    // the phone id: its last character tells the phone type
                                    logEvent.UserName = logEvent.AuthItemId == null ? null : getAllUsers().Select(u => u.getNfcDeviceById(logEvent.AuthItemId.Value)).FirstOrDefault(n => n != null)?.IMEI;
                                    break;
                                default:
                                    logEvent.UserName = user?.Name;
                                    break;
                            }
                            DeviceLogEvents.Add(logEvent);
                        }
                        DeviceLogEvents.DataSync = false;
                        DeviceLogEvents.Changed();
                        MessagingCenter.Send(new DataChanged(), Evbevio.MessageCenterMsgs.LogDataChanged.ToString());
                        break;

                    case C_MsgsManager.C_GetMQTTInfo_Response r when device != null:
                        device.MqttBrokerUsername = r.data_user_name;
                        device.MqttBrokerPassword = r.data_user_pwd;
                        device.MqttBrokerPort = H(r.data_port);
                        device.MqttBrokerUrl = r.data_server;
                        device.MqttClientID = r.data_client_id;
                        device.MqttUserStatus = H(r.data_user_status) != 0;
                        device.MqttEncryptionF = H(r.data_encryption_f);
                        device.MqttEncryptionU = H(r.data_encryption_u);
                        device.MqttSecretKey = r.data_secret_key;
                        break;

                    case C_MsgsManager.C_GetGatewayInfo_Response r when device != null:
                        device.Gateway_AP_SSID = r.data_w_ssid;
                        device.Gateway_AP_Password = r.data_w_pwd;
                        device.Gateway_Connection = (Evbevio.GATEWAY_CONNECTION)H(r.data_connection);
                        device.Gateway_ConnectMode = (Evbevio.GATEWAY_CONNECT)H(r.data_connect);
                        device.Gateway_NTP = (Evbevio.GATEWAY_NTP)H(r.data_ntp);
                        device.GatewayRelay1Time = H(r.data_time_relay1) / 10M;
                        device.GatewayRelay2Time = H(r.data_time_relay2) / 10M;
                        device.Gateway_FirmwareVersion = r.data_fw_version;
                        device.Gateway_Model = H(r.data_model);
                        device.GatewayModel = H(r.data_model);
                        device.Gateway_ConnectionStatus = (Evbevio.GATEWAY_CONNECTION_STATUS)H(r.data_connection_status);
                        device.Gateway_RSSI = Convert.ToSByte(r.data_rssi, 16);
                        device.Gateway_NTP_Status = (Evbevio.GATEWAY_NTP_STATUS)H(r.data_ntp_status);
                        device.MqttConnectionStatus = (Evbevio.GATEWAY_MQTT_STATUS)H(r.data_mqtt_status);
                        device.MqttSubscriptionSuccessful = H(r.data_mqtt_subscribed) != 0;
                        device.MqttLastPacketTimeElapsed = (int)Convert.ToUInt32(r.data_mqtt_last_packet, 16);
                        break;

                    case C_MsgsManager.C_GetMotorHandleInfo_Response r when device != null:
                        device.MotorHandleLed1 = H(r.data_led1);
                        device.MotorHandleLed2 = H(r.data_led2);
                        device.MotorHandleMSteps = H(r.data_m_steps);
                        device.MotorHandleCloseOffset = Convert.ToSByte(r.data_close_offset, 16);
                        device.MotorHandleCloseDelayMs = H(r.data_close_delay_ms);
                        break;

                    case C_MsgsManager.C_GetRLoginAccess_Response r:
                        var access = request as C_MsgsManager.C_GetRLoginAccess_Request;
                        if (access == null) break;
                        var task = (Evbevio.BLE_RTASK)H(access.data_rtask);
                        if ((Convert.ToInt64(r.data_sys_info, 16) & (long)Evbevio.BLE_SYS_INFO.DENIED) != 0)
                        {
                            MessagingCenter.Send(new InitDataLoad(), Evbevio.MessageCenterMsgs.AdminModeDisabled.ToString());
                            break;
                        }
                        if (task == Evbevio.BLE_RTASK.ADMINISTRATION)
                            AdminSessionToken = r.data_token;
                        // the phone id, RC6-encrypted with the reader's challenge
                        Send(new C_MsgsManager().SetRLoginTask(Rutine.EncryptRC6_S1(cIMEI, r.data_challenge), task, "00000000"));
                        break;
                }
            }
            finally
            {
                s.Init = wasInit;
            }
        }

        #endregion
    }
}
