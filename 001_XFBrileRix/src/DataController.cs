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
    /// <summary>
    /// Every member is static, so all pages and transports share one set of view models, one
    /// RequestList and one admin session. ResetData clears them between readers.
    /// </summary>
    public static class DataController
    {
        #region State

        /// <summary>
        /// The view models are created with the class. FillViewModels writes into these instances
        /// rather than making new ones, so bindings made against them keep working.
        /// </summary>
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
        /// <summary>
        /// Model and OS version are separated by a space; Trim drops the stray space when one of
        /// them is empty.
        /// </summary>
        public static string PhoneInfo => string.Format("{0} {1}", DeviceHardwareModel, SystemSettings.OSVersion).Trim();
        public static string logFilePath_Geo { get; set; }

        /// <summary>
        /// Requests sent to the reader, kept so that replies can be matched by SessionID.
        /// </summary>
        public static List<BrilerixTcpMessage> RequestList = new List<BrilerixTcpMessage>();
        /// <summary>
        /// Guards RequestList. Send adds to it on the caller's thread, HandleResponse searches it
        /// on the thread that delivers the reply, and ResetData clears it.
        /// </summary>
        public static readonly object RequestListLock = new object();

        /// <summary>
        /// 8 hex chars put into the request header flags; "" while no admin session is open.
        /// </summary>
        public static string AdminSessionToken { get; set; } = "";

        public static bool IsUIUp { get; set; }
        /// <summary>
        /// This flag is up for the whole of an InitData load; an InitData call while it is true
        /// returns at once.
        /// </summary>
        public static bool IsInitDataLoading { get; set; }
        /// <summary>
        /// Holds the outcome of the last load. It is false while a load runs and after ResetData.
        /// </summary>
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

        /// <summary>
        /// The same object is the MessagingCenter subscriber key and the lock around
        /// _pendingResponse, so chunks from several senders are joined one at a time.
        /// </summary>
        private static readonly object Subscriber = new object();
        /// <summary>
        /// Keeps StartSubscription from subscribing twice, which would process every reply chunk
        /// twice.
        /// </summary>
        private static bool _subscribed;
        /// <summary>
        /// Holds the start of a reply whose last bytes have not arrived yet; it is null between
        /// replies.
        /// </summary>
        private static byte[] _pendingResponse;
        /// <summary>
        /// Holds the open SendAndWait calls, keyed by SessionID; HandleResponse completes the one
        /// whose id the reply carries. The dictionary itself is the lock.
        /// </summary>
        private static readonly Dictionary<int, TaskCompletionSource<BrilerixResponseMessage>> _waiting = new Dictionary<int, TaskCompletionSource<BrilerixResponseMessage>>();

        #endregion

        #region Plumbing

        public static void StartSubscription()
        {
            // While subscribed, a second call does nothing. EndSubscription clears the flag, so a
            // later call subscribes again.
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
            // The frame goes out through PacketRequest with no RequestList entry and no protocol
            // log line. Its reply reaches the pages but fills no view model, unless its SessionID
            // matches one of our own requests.
            MessagingCenter.Send(new EvbevioProtokolMsg { Request = data, Mqtt = mqtt, active = true }, Evbevio.MessageCenterMsgs.PacketRequest.ToString());
        }

        private static void Send(BrilerixTcpMessage request)
        {
            // RequestTime is stamped before the frame is built. The request joins RequestList
            // before the bytes go out, so a reply that comes back at once still finds its request.
            request.RequestTime = DateTime.Now;
            byte[] bytes = request.MsgRequest();
            lock (RequestListLock)
            {
                RequestList.Add(request);
            }
            LogPacket(MessageType.Request, (Evbevio.MSG_TYPE)request.Header.message_id, request.Header.SessionID, bytes);
            // active marks the frame for the Wi-Fi connector. Mqtt stays false, so the MQTT
            // adapter may send it on.
            MessagingCenter.Send(new EvbevioProtokolMsg { Request = bytes, active = true }, Evbevio.MessageCenterMsgs.PacketRequest.ToString());
        }

        /// <summary>
        /// Sends a request and waits for the reply with its SessionID; null on timeout.
        /// </summary>
        private static async Task<BrilerixResponseMessage> SendAndWait(BrilerixTcpMessage request)
        {
            // RunContinuationsAsynchronously keeps the awaiting load step from running inline
            // inside TrySetResult, on the thread that is handling the reply.
            var tcs = new TaskCompletionSource<BrilerixResponseMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (_waiting)
            {
                // The waiter is registered before Send, so a reply that arrives before the await
                // still completes it. A second request with the same SessionID would replace the
                // entry.
                _waiting[request.Header.SessionID] = tcs;
            }
            Send(request);
            // Whichever ends first wins: the reply, or InitStepTimeoutMs (5000 ms unless changed).
            var done = await Task.WhenAny(tcs.Task, Task.Delay(InitStepTimeoutMs));
            lock (_waiting)
            {
                // The entry is removed in both cases, so a late reply finds no waiter and is only
                // broadcast.
                _waiting.Remove(request.Header.SessionID);
            }
            // Reading Result does not block here, because that task has already finished.
            return done == tcs.Task ? tcs.Task.Result : null;
        }

        private static void LogPacket(MessageType direction, Evbevio.MSG_TYPE msgType, int sessionId, byte[] bytes)
        {
            // A failure while adding to the log list is only reported to App Center, so logging
            // never stops a request or a reply from being handled.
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
            // Empty chunks are ignored and leave any reply that is being joined untouched.
            if (chunk == null || chunk.Length == 0) return;

            byte[] data;
            lock (Subscriber)
            {
                // A chunk starts a reply when it holds the 8-byte header, bit 0 of byte 1 is set,
                // and bytes 4-5 are a known MSG_TYPE. Such a chunk replaces any pending partial
                // reply instead of being appended to it.
                bool starts = chunk.Length >= 8 && (chunk[1] & 0x01) == 0x01 && Enum.IsDefined(typeof(Evbevio.MSG_TYPE), (chunk[4] << 8) | chunk[5]);
                data = starts || _pendingResponse == null ? chunk : Rutine.Join2ByteArray(_pendingResponse, chunk);
                // Bytes 6-7 are message_len, big-endian, and it does not count the first 4 bytes,
                // so 0x0010 expects 20 bytes. A 12-byte start chunk is kept; an 8-byte rest chunk
                // is then appended, giving 20, and the reply is handled. With fewer than 8 bytes
                // the length is unknown and the data waits.
                int expected = data.Length >= 8 ? ((data[6] << 8) | data[7]) + 4 : int.MaxValue;
                if (data.Length < expected)
                {
                    _pendingResponse = data;
                    // a part only: pages see it as a reply not parsed yet
                    MessagingCenter.Send(new EvbevioProtokolMsgResponse { msgType = Evbevio.MSG_TYPE.UNDEFINED, SessionID = -1 }, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString());
                    return;
                }
                // Bytes beyond the expected length stay in data and go to the parser together with
                // the reply.
                _pendingResponse = null;
            }
            // HandleResponse runs outside the lock, so its wait for the UI thread holds nothing
            // the next chunk needs.
            HandleResponse(data);
        }

        private static void HandleResponse(byte[] data)
        {
            BrilerixResponseMessage parsed;
            try
            {
                // A frame the parser rejects is reported and treated as null. It is still logged
                // and broadcast, with SessionID -1 and UNDEFINED, but it matches no request and
                // completes no waiter.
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
                    // the newest request of that session: a new Wi-Fi connector starts the session ids again
                    request = RequestList.LastOrDefault(r => r.Header?.SessionID == response.SessionID);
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
                            // The matched request is passed along, so a fill can read what was
                            // asked, as the GET_RLOGIN_ACCESS fill does with its task.
                            FillViewModels(response.msgType, parsed, request);
                        }
                        catch (Exception ex)
                        {
                            Crashes.TrackError(ex);
                        }
                    };
                    // Off the UI thread, this waits up to 10 seconds for the fill. After that the
                    // reply is sent on even if the fill has not finished.
                    if (Device.IsInvokeRequired)
                        Device.InvokeOnMainThreadAsync(fill).Wait(TimeSpan.FromSeconds(10));
                    else
                        fill();
                }
            }

            // Pages get the reply after the view models are filled, and the SendAndWait waiter is
            // completed after that. So the next load step starts with the data in place; for
            // example, AdminSessionToken is already set when RunInitSequence checks it.
            MessagingCenter.Send(response, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString());

            if (parsed != null)
            {
                TaskCompletionSource<BrilerixResponseMessage> tcs;
                lock (_waiting)
                {
                    _waiting.TryGetValue(response.SessionID, out tcs);
                }
                // tcs is null when no SendAndWait is waiting for this SessionID.
                tcs?.TrySetResult(parsed);
            }
        }

        /// <summary>
        /// Hex of the request's data mask: the field after the item index in the Set*Info
        /// requests, the first body field in the others; "" for requests without a mask.
        /// </summary>
        public static string GetDataMaskFromMsg(Evbevio.MSG_TYPE msgType, byte[] msg)
        {
            // Offsets count bytes after the header. For SET_FINGER_INFO the mask is read from
            // bytes header+4 and header+5 and returned as 4 hex digits; for the NFC and keycode
            // requests it starts 1 byte in.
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
            // A frame too short to hold the 2 mask bytes gives "", just like a type without a
            // mask.
            if (msg == null || msg.Length < header + offset + 2) return "";
            return Rutine.Byte2HexStr(msg, header + offset, 2);
        }

        #endregion

        #region Load sequence and local data

        /// <summary>
        /// Loads the connected reader's data step by step, each step waiting for its reply, and
        /// reports progress in ReaderConnection.InitSequenceDebug/InitSequenceLoadingPercent. The
        /// admin login comes first; with newConnection the reader's clock is set next unless it was
        /// checked already. In ReadGatewayInfoMode only the gateway and MQTT settings are read. Ends
        /// with InitDataLoad.
        /// </summary>
        public static void InitData(bool newConnection)
        {
            // Only one load runs at a time; a call during a load is dropped, not queued.
            if (IsInitDataLoading) return;
            IsInitDataLoading = true;
            InitLoadOK = false;
            InitloadSW.Restart();
            // Init is read before the load raises it, so the finally block can put back the
            // caller's value.
            bool wasInit = SystemSettings.Init;
            // The sequence runs on the thread pool and InitData returns at once; callers learn
            // that it has ended from the InitDataLoad message.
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
                    // This runs whether the sequence finished, stopped early or threw. Progress is
                    // shown as full, InitLoadOK gives the outcome, and the loading flag is cleared
                    // before InitDataLoad goes out, so a handler of that message can start another
                    // load.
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
            var msgsManager = new C_MsgsManager();
            // The device is read once at the start, so DateTimeChecked is set on the reader that
            // was connected when the load began.
            var device = ReaderConnection.ConnectedDoorDevice;
            bool ok = true;

            // A step that times out marks the load as failed but does not stop it, and the later
            // steps still run. Only a missing admin token ends the sequence early.
            async Task Step(string name, BrilerixTcpMessage request)
            {
                ReaderConnection.InitSequenceDebug = name;
                if (await SendAndWait(request) == null) ok = false;
            }

            // Progress goes to 0 here and to 1 in InitData's finally block. Between those, only
            // the step name in InitSequenceDebug changes.
            ReaderConnection.InitSequenceLoadingPercent = 0;
            // Init stays up for the whole load; FillViewModels also raises it around each settings
            // fill and puts back this value afterwards.
            SystemSettings.Init = true;

            // Gateway mode returns right after the two gateway reads, without the admin login and
            // without the clock.
            if (ReadGatewayInfoMode)
            {
                await Step("GatewayInfo", msgsManager.GetGatewayInfo());
                await Step("MqttInfo", msgsManager.GetMQTTInfo());
                return ok;
            }

            // admin mode: the reader's remote login for administration opens the session whose token the
            // requests carry; a reader that denies it is left (AdminSessionIsNotActive, AdminModeDisabled)
            AdminSessionToken = "";
            await Step("AdminLogin", RLoginAccess(Evbevio.BLE_RTASK.ADMINISTRATION));
            // The token is filled in by the GET_RLOGIN_ACCESS reply in FillViewModels, which runs
            // before the step's wait ends. If it is still "", the reader denied the login or did
            // not answer in time.
            if (AdminSessionToken == "") return false;

            // The clock is set at most once per saved reader: DateTimeChecked is set even when the
            // SetSysClock reply timed out.
            if (newConnection && device != null && !device.DateTimeChecked)
            {
                await Step("SetSysClock", msgsManager.SetSysClockMsg());
                device.DateTimeChecked = true;
            }
            await Step("SysClock", msgsManager.GetSysClockMsg(false));
            // Each sync flag goes up before its request, and the fill of the matching reply lowers
            // it again.
            SystemSettings.DeviceInfoDataSync = true;
            await Step("DeviceInfo", msgsManager.GetDeviceInfoMsg());
            SystemSettings.SystemSettingsDataSync = true;
            await Step("SystemInfo", msgsManager.GetSystemInfoMsg());
            await Step("UiInfo", msgsManager.GetUiInfoMsg());
            // HasFPSensor, like GatewayAvailable and MotorHandleAvailable further down, is read
            // only after the DeviceInfo and SystemInfo replies were filled. Any value those
            // replies set is therefore already in place.
            if (SystemSettings.HasFPSensor)
                await Step("FpInfo", msgsManager.GetFpInfoMsg());

            Users.UserDataSync = true;
            // Users come before fingers, NFC devices and keycodes. The credential fills attach
            // each item to its user and put the items of an unknown user under the generic user.
            await Step("Users", msgsManager.GetUserAllMsg());
            Users.FingerDataSync = true;
            await Step("Fingers", msgsManager.GetFingerAllDMsg(Evbevio.DATA_SELECT.ALL));
            Users.NfcDataSync = true;
            await Step("NfcDevices", msgsManager.GetNfcAllMsg(Evbevio.DATA_SELECT.ALL));
            Users.KeycodeDataSync = true;
            await Step("Keycodes", msgsManager.GetKeyCodeAllDMsg(Evbevio.DATA_SELECT.ALL));

            DeviceTimers.DataSync = true;
            // Timers come before GeoData, because the GeoData fill sets Automatic on the door LED
            // timers already in the list.
            await Step("Timers", msgsManager.GetTimerxInfoMsg(Evbevio.TIMERX_DATASELECT_MASK.ALL, 0));
            await Step("FreeEntrance", msgsManager.GetUnlockedEntranceMsg());
            await Step("GeoData", msgsManager.GetGeoData());
            await Step("SystemState", msgsManager.GetSystemStateMsg());

            // The gateway and MQTT reads run only when the reader reports a gateway, in the same
            // order as in gateway mode.
            if (SystemSettings.GatewayAvailable)
            {
                await Step("GatewayInfo", msgsManager.GetGatewayInfo());
                await Step("MqttInfo", msgsManager.GetMQTTInfo());
            }
            if (SystemSettings.MotorHandleAvailable)
                await Step("MotorHandleInfo", msgsManager.GetMotorHandleInfoMsg());

            // All sync flags are lowered here whatever the replies did, so a timed-out step leaves
            // no list marked as syncing.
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
            // The lists are cleared in place, so pages bound to them see them empty.
            Users.UserList.Clear();
            DeviceTimers.TimerList.Clear();
            DeviceLogEvents.Clear();
            InitLoadOK = false;
            IsInitDataLoading = false;
            if (all)
            {
                // Once RequestList is cleared, replies still on the way for old requests match
                // nothing and fill nothing.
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
            // Example with a factory name N: " n " and "N_0001" match; "N0001" and "XN" do not.
            if (ssid == null) return false;
            string name = ssid.Trim();
            return string.Equals(name, SystemSettings.SsidBrilerix, StringComparison.OrdinalIgnoreCase)
                || name.StartsWith(SystemSettings.SsidBrilerix + "_", StringComparison.OrdinalIgnoreCase);
        }

        public static IEnumerable<BrilerixUser> getAllUsers()
        {
            // Returns a copy, so callers can enumerate it while a reply fill changes UserList.
            return Users.UserList.ToList();
        }

        /// <summary>
        /// 0 when no user has that name, else the Id of the user who has it.
        /// </summary>
        public static int CallUserByNameExists(string name)
        {
            // Names are compared trimmed and case-blind in the current culture. The Id is raised
            // to at least 1, so a user with Id 0 still reads as found rather than as 0.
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
            // Both reads raise their sync flags first; the fills of the replies lower them.
            SystemSettings.DeviceInfoDataSync = true;
            Send(new C_MsgsManager().GetDeviceInfoMsg());
            SystemSettings.SystemSettingsDataSync = true;
            Send(new C_MsgsManager().GetSystemInfoMsg());
        }

        private static void SendSystemInfo(int mask, string ssid = null, string pwd = null, string imei = "", int? encryption = null)
        {
            var settings = SystemSettings;
            // Every SET_SYSTEM_INFO carries all fields, and the mask tells which ones are meant.
            // Values not given come from SystemSettings, an empty IP goes as 00000000, and null
            // SSID or password fall back to the current ones, then "".
            Send(new C_MsgsManager().SetSystemInfoMsg(mask,
                string.IsNullOrWhiteSpace(settings.CurrentIP) ? "00000000" : settings.ConvertIPToHex(settings.CurrentIP),
                settings.CurrentPort,
                encryption ?? settings.CurrentEncryption,
                ssid ?? settings.CurrentSSID ?? "",
                pwd ?? settings.CurrentPassword ?? "",
                settings.IntegratedLEDPower,
                settings.ExternalLEDPower,
                0,
                RelayTime(settings.UserRelayTime),
                settings.KeyCodeLength,
                settings.BellKeySetting,
                settings.ExternalKeySetting,
                imei));
        }

        /// <summary>
        /// Relay times are kept in seconds (0.2 s steps below 5 s) and sent in tenths of a second.
        /// </summary>
        private static int RelayTime(decimal seconds)
        {
            // Decimal Math.Round rounds half to even: 1.5 s gives 15, and 0.25 s gives 2.5, which
            // becomes 2.
            return (int)Math.Round(seconds * 10);
        }

        public static void sendMessages_SaveSystemSettings(int mask)
        {
            // the SSID bit saves the connected reader's name
            string ssid = (mask & (int)Evbevio.SYSINFO_MASK.SSID) != 0 ? ReaderConnection.ConnectedDoorDevice?.SSID : null;
            // Without the SSID bit, ssid stays null and SendSystemInfo falls back to CurrentSSID.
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

        /// <summary>
        /// A rename (the phone's id given) sends IP, port, encryption, SSID and password, the mask 0x1F
        /// that AdminMenu takes as the rename's answer; a new password alone sends SSID and password.
        /// </summary>
        public static void sendMessages_SaveSystemSettingsRename(string ssid, string pwd, string imei, bool ble)
        {
            // A rename with the phone id gives SSID|PWD|IP|PORT|ENCRYPTION; a password change
            // alone gives SSID|PWD.
            int mask = (int)(Evbevio.SYSINFO_MASK.SSID | Evbevio.SYSINFO_MASK.PWD);
            int? encryption = null;
            if (!string.IsNullOrEmpty(imei))
                mask |= (int)(Evbevio.SYSINFO_MASK.IP | Evbevio.SYSINFO_MASK.PORT | Evbevio.SYSINFO_MASK.ENCRYPTION);
            // Over BLE, the encryption comes from the device's access point setting, or from the
            // current one when that is unknown. Otherwise null lets SendSystemInfo use
            // CurrentEncryption.
            if (ble)
                encryption = ReaderConnection.ConnectedDoorDevice?.ApEncryption ?? SystemSettings.CurrentEncryption;
            SendSystemInfo(mask, ssid, pwd ?? "", imei ?? "", encryption);
        }

        public static void sendMessages_Reset(bool resetIOModul)
        {
            int mask = (int)Evbevio.SYSINFO_MASK.RESET_MAIN_MODUL;
            // The IO module reset is sent only together with the main module reset.
            if (resetIOModul) mask |= (int)Evbevio.SYSINFO_MASK.RESET_IO_MODUL;
            SendSystemInfo(mask);
        }

        public static void sendMessages_FileDownloadInit(Evbevio.UPLOAD_TYPE uploadType, long fileLength, Evbevio.MSG_BUS bus = Evbevio.MSG_BUS.IO)
        {
            Send(new C_MsgsManager().FileDownloadInitMsg(uploadType, fileLength, bus));
        }

        public static void sendMessages_FileDownloadData(byte[] packet, int packetNo, Evbevio.MSG_BUS bus)
        {
            // packetNo is passed to the frame builder; the order and size of the packets are left
            // to the caller.
            Send(new C_MsgsManager().FileDownloadData(packet, packetNo, bus));
        }

        public static void sendMessages_GetRLogin(Evbevio.BLE_RTASK task)
        {
            Send(RLoginAccess(task));
        }

        /// <summary>
        /// GET_RLOGIN_ACCESS; its two id words carry the phone's id as the admin IMEI field has it
        /// (EncyptIMEI4BT), by which the reader knows its admin phone.
        /// </summary>
        private static C_MsgsManager.C_GetRLoginAccess_Request RLoginAccess(Evbevio.BLE_RTASK task)
        {
            // 'L' markers (see ReplaceLeadingZeros) become '0' again before parsing, and a phone
            // id that does not parse gives 0. The 64-bit id is split high word first:
            // 0x0000000100000002 gives 1 and 2.
            long.TryParse(cIMEI.Replace("L", "0"), out long id);
            return new C_MsgsManager().GetRLoginAccessMsg(Evbevio.BLE_RUSER.USER_PHONE, task, (int)(id >> 32), (int)id);
        }

        public static void sendMessages_SetGeoData(double latitude, double longitude, double altitude, int timeZoneHours, bool daylight, bool automatic)
        {
            // Coordinates go to the frame builder as decimal. The altitude is cut to whole metres,
            // so 12.9 gives 12.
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
            // The GetLogData fill adds events to DeviceLogEvents rather than replacing them, and
            // lowers this flag.
            DeviceLogEvents.DataSync = true;
            Send(new C_MsgsManager().GetLogDataMsg(logEventType, count));
        }

        public static void CallSetFreeEntrance()
        {
            // The length and IO are taken from DeviceTimers, so they must be set there before this
            // call.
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
            var settings = SystemSettings;
            // Mask bits pick the fields that are meant; every other field repeats the value held
            // in SystemSettings. callSetBuzzer(5) therefore sends 5 for the buzzer and the stored
            // values for all the rest.
            Send(new C_MsgsManager().SetUiInfoMsg((int)mask,
                buzzer ?? settings.BuzzerSoundVolume, rgbAct ?? settings.RgbLEDActPower, rgb ?? settings.RgbLEDPower,
                keyboard ?? settings.KeyboardLEDPower, keyboardAct ?? settings.KeyboardLEDActPower,
                keyboardThre ?? settings.NumpadThresholdlevel, bellThre ?? settings.BellThresholdlevel,
                lpMode ?? settings.LP_MODE, ttd ?? settings.TTD, atd ?? settings.ATD, di ?? settings.DI, trd ?? settings.TRD, dht ?? settings.DHT,
                chargeTime ?? settings.CHARGE_TIME, pulseScale ?? settings.PULSE_SCALE, keyPressTime ?? settings.KEY_PRESS_TIME));
        }

        public static void callSetKeyboardLEDLevel(int level)
        {
            SendUiInfo(Evbevio.UI_INFO.DATA_KEYBOARD, keyboard: level);
        }

        public static void callSetKeyboardActLEDLevel(int level)
        {
            SendUiInfo(Evbevio.UI_INFO.DATA_KEYBOARD_ACT, keyboardAct: level);
        }

        public static void callSetRGBActLEDLevel(int level)
        {
            SendUiInfo(Evbevio.UI_INFO.DATA_RGB_ACT, rgbAct: level);
        }

        public static void callSetBuzzer(int volume)
        {
            SendUiInfo(Evbevio.UI_INFO.DATA_BUZZER, buzzer: volume);
        }

        public static void callSetNumKeyboardThresholdLevel(int level)
        {
            SendUiInfo(Evbevio.UI_INFO.DATA_KEYBOARD_THRE, keyboardThre: level);
        }

        public static void callSetBellTreshholdLevel(int level)
        {
            SendUiInfo(Evbevio.UI_INFO.DATA_BELL_THRE, bellThre: level);
        }

        public static void callSetKeyboardLevel(int keyboard, int keyboardAct, int rgb, int rgbAct)
        {
            // One request carries four values; their four mask bits are ORed.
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

        public static void callKeyboardRecalibration()
        {
            // Recalibration and factory default carry no new values: all fields come from
            // SystemSettings, and only the mask bit differs.
            SendUiInfo(Evbevio.UI_INFO.RECALIBRATION);
        }

        public static void callKeyboardFactoryDefault()
        {
            SendUiInfo(Evbevio.UI_INFO.KEYBOARD_FACTORY_DEFAULT_RESET);
        }

        // users

        public static void CallAddUser(string name)
        {
            // A new user goes with Id 0. No entry is added to UserList here; one appears when a
            // later GetUserAll reply lists the user.
            Send(new C_MsgsManager().SetUserName(Evbevio.USER_ACTION.ADD, name, 0));
        }

        public static void callUpdateUser(BrilerixUser user)
        {
            // Update, delete, enable and disable all send the user's current name and Id, each
            // with a different action.
            Send(new C_MsgsManager().SetUserName(Evbevio.USER_ACTION.UPDATE, user.Name, user.Id));
        }

        public static void callDeleteUser(BrilerixUser user)
        {
            // Nothing is removed locally; the user leaves UserList when a later user list read no
            // longer holds its Id.
            Send(new C_MsgsManager().SetUserName(Evbevio.USER_ACTION.DELETE_CASCADE, user.Name, user.Id));
        }

        public static void callEnableUser(BrilerixUser user)
        {
            Send(new C_MsgsManager().SetUserName(Evbevio.USER_ACTION.ENABLE, user.Name, user.Id));
        }

        public static void callDisableUser(BrilerixUser user)
        {
            Send(new C_MsgsManager().SetUserName(Evbevio.USER_ACTION.DISABLE, user.Name, user.Id));
        }

        public static void callFingerEnroll(int userId, int fingerNo, int? timerId)
        {
            // The enroll calls do not change the local lists. A new item appears when its list is
            // read again, through LoadFingersAll, LoadKeycodesAll or InitData.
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

        public static void callAddKeyCode(string code, int userId, int? timerId)
        {
            // A typed code is added for the main door relay only (LOCKER) and enabled, with the
            // timer flag set exactly when a timer id is given.
            Send(new C_MsgsManager().SetKeyCodeNewMsg(code, (int)Evbevio.DATA_IO.LOCKER, (int)Evbevio.DATA_ACTIVE.ENABLED, timerId, timerId != null, userId));
        }

        /// <summary>
        /// The relay flags of an item as the DATA_IO bits.
        /// </summary>
        private static int IoBits(AuthenticationItem item)
        {
            // MainDoorRelay and GatewayRelay2 set give LOCKER | GATEWAY_RELAY2. SetIo reads the
            // same bits back from a reply.
            return (item.MainDoorRelay ? (int)Evbevio.DATA_IO.LOCKER : 0)
                | (item.UserRelay ? (int)Evbevio.DATA_IO.RELAY : 0)
                | (item.GatewayRelay1 ? (int)Evbevio.DATA_IO.GATEWAY_RELAY1 : 0)
                | (item.GatewayRelay2 ? (int)Evbevio.DATA_IO.GATEWAY_RELAY2 : 0);
        }

        private static void SetFinger(Finger finger, Evbevio.DATA_INFO_MASK mask, int userId, int? timerId, int fingerNo)
        {
            // Every Set*Info request carries the item's whole state; the mask chooses the part
            // that changes, and the timer flag is timerId != null.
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

        public static void CallFingerConfigureIO(Finger finger)
        {
            // The Configure, Enable and Delete calls each send one DATA_INFO_MASK bit, with the
            // item's own user and timer.
            SetFinger(finger, Evbevio.DATA_INFO_MASK.IO, finger.UserID, finger.TimerID, finger.FingerNo);
        }

        public static void CallFingerEnable(Finger finger)
        {
            SetFinger(finger, Evbevio.DATA_INFO_MASK.ACTIVE, finger.UserID, finger.TimerID, finger.FingerNo);
        }

        public static void callDeleteFinger(Finger finger)
        {
            SetFinger(finger, Evbevio.DATA_INFO_MASK.DELETE, finger.UserID, finger.TimerID, finger.FingerNo);
        }

        public static void CallAssignFingeprintToUserAndFinger(Finger finger, BrilerixUser user, int fingerNo)
        {
            // The timer bits are added only when the new user has a timer; otherwise the mask
            // leaves them out.
            var mask = Evbevio.DATA_INFO_MASK.USERIX | Evbevio.DATA_INFO_MASK.FINGER_IDX;
            if (user.TimerId != null) mask |= Evbevio.DATA_INFO_MASK.TIMERX | Evbevio.DATA_INFO_MASK.TIMERX_EN;
            SetFinger(finger, mask, user.Id, user.TimerId, fingerNo);
        }

        public static void CallNfcDeviceConfigureIO(NfcDevice nfc)
        {
            SetNfc(nfc, Evbevio.DATA_INFO_MASK.IO, nfc.UserID, nfc.TimerID);
        }

        public static void CallNfcDeviceEnable(NfcDevice nfc)
        {
            SetNfc(nfc, Evbevio.DATA_INFO_MASK.ACTIVE, nfc.UserID, nfc.TimerID);
        }

        public static void callDeleteNfcDevice(NfcDevice nfc)
        {
            SetNfc(nfc, Evbevio.DATA_INFO_MASK.DELETE, nfc.UserID, nfc.TimerID);
        }

        public static void CallAssignNfcToUser(NfcDevice nfc, BrilerixUser user)
        {
            // Unlike the finger assign, the NFC and keycode assigns send only USERIX, together
            // with the item's own timer.
            SetNfc(nfc, Evbevio.DATA_INFO_MASK.USERIX, user.Id, nfc.TimerID);
        }

        public static void CallKeycodeConfigureIO(KeyCode keycode)
        {
            SetKeycode(keycode, Evbevio.DATA_INFO_MASK.IO, keycode.UserID, keycode.TimerID);
        }

        public static void CallKeycodeEnable(KeyCode keycode)
        {
            SetKeycode(keycode, Evbevio.DATA_INFO_MASK.ACTIVE, keycode.UserID, keycode.TimerID);
        }

        public static void callDeleteKeycode(KeyCode keycode)
        {
            SetKeycode(keycode, Evbevio.DATA_INFO_MASK.DELETE, keycode.UserID, keycode.TimerID);
        }

        public static void CallAssignKeycodeToUser(KeyCode keycode, BrilerixUser user)
        {
            SetKeycode(keycode, Evbevio.DATA_INFO_MASK.USERIX, user.Id, keycode.TimerID);
        }

        public static void CallGetKeyCode(int id)
        {
            Send(new C_MsgsManager().GetKeyCodeInfoMsg(id));
        }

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
            // A null timer sends no timer id, so each item goes with the timer flag off.
            int? timerId = timer?.TimerID;
            var infoMask = (Evbevio.DATA_INFO_MASK)mask;
            // ToList makes a snapshot, so each loop is unaffected if a reply fill clears the
            // user's lists meanwhile.
            user.FingerList.ToList().ForEach(finger => SetFinger(finger, infoMask, user.Id, timerId, finger.FingerNo));
            user.NfcDeviceList.ToList().ForEach(nfc => SetNfc(nfc, infoMask, user.Id, timerId));
            user.KeyCodeList.ToList().ForEach(keycode => SetKeycode(keycode, infoMask, user.Id, timerId));
        }

        // timers

        private const Evbevio.TIMERX_MASK TimerData = Evbevio.TIMERX_MASK.DATA_TSTART | Evbevio.TIMERX_MASK.DATA_TEND
            | Evbevio.TIMERX_MASK.DATA_TTYPE | Evbevio.TIMERX_MASK.DATA_MDAY | Evbevio.TIMERX_MASK.DATA_IO;

        public static void callAddTimer(BrilerixTimer timer)
        {
            Send(new C_MsgsManager().SetTimerxNewMsg(timer));
        }

        public static void callUpdateTimer(BrilerixTimer timer)
        {
            // An update with the name sends TimerData plus NAME; callUpdateTimerWithoutName leaves
            // the name bit out.
            Send(new C_MsgsManager().SetTimerxInfoMsg((int)(TimerData | Evbevio.TIMERX_MASK.NAME), timer));
        }

        public static void callUpdateTimerWithoutName(BrilerixTimer timer)
        {
            Send(new C_MsgsManager().SetTimerxInfoMsg((int)TimerData, timer));
        }

        public static void callEnableTimer(BrilerixTimer timer)
        {
            // Enable, disable and delete each send one TIMERX_MASK bit with the whole timer.
            Send(new C_MsgsManager().SetTimerxInfoMsg((int)Evbevio.TIMERX_MASK.ENABLED, timer));
        }

        public static void callDisableTimer(BrilerixTimer timer)
        {
            Send(new C_MsgsManager().SetTimerxInfoMsg((int)Evbevio.TIMERX_MASK.DISABLED, timer));
        }

        public static void callDeleteTimer(BrilerixTimer timer)
        {
            Send(new C_MsgsManager().SetTimerxInfoMsg((int)Evbevio.TIMERX_MASK.DELETE, timer));
        }

        public static void LoadTimersAll()
        {
            DeviceTimers.DataSync = true;
            // ALL with index 0 reads every timer; the reply's fill replaces TimerList as a whole.
            Send(new C_MsgsManager().GetTimerxInfoMsg(Evbevio.TIMERX_DATASELECT_MASK.ALL, 0));
        }

        // gateway, MQTT, motor handle

        private static void SendGatewayInfo(Evbevio.GATEWAY_MASK mask, string ssid, string pwd, Evbevio.GATEWAY_CONNECTION connection,
            Evbevio.GATEWAY_CONNECT connect, Evbevio.GATEWAY_NTP ntp, decimal relay1Time, decimal relay2Time)
        {
            // Relay times go in tenths of a second, like the system relay. A null SSID or password
            // goes as "".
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
            var device = ReaderConnection.ConnectedDoorDevice;
            // Only the relay times are meant. The other fields repeat the connected device's last
            // read gateway values, or 0 and "" when no device is connected.
            SendGatewayInfo(Evbevio.GATEWAY_MASK.DATA_TIME_RELAY12, device?.Gateway_AP_SSID, device?.Gateway_AP_Password,
                device?.Gateway_Connection ?? 0, device?.Gateway_ConnectMode ?? 0, device?.Gateway_NTP ?? 0, relay1Time, relay2Time);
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
            var device = ReaderConnection.ConnectedDoorDevice;
            // The client id, user status and second encryption value are not in the mask; they are
            // filled from the device's last MQTT read only to complete the frame.
            Send(new C_MsgsManager().SetMQTTInfoMsg((int)(Evbevio.MQTT_MASK.USERNAME | Evbevio.MQTT_MASK.PWD | Evbevio.MQTT_MASK.PORT | Evbevio.MQTT_MASK.SERVER | Evbevio.MQTT_MASK.DATA_ENCRYPT_F),
                user ?? "", pwd ?? "", url ?? "", port, device?.MqttClientID ?? "", device?.MqttUserStatus ?? false, device?.MqttEncryptionF ?? 0, device?.MqttEncryptionU ?? 0));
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
            var device = ReaderConnection.ConnectedDoorDevice;
            int offset = device?.MotorHandleCloseOffset ?? 0;
            // A negative close offset is sent as its unsigned byte: -5 gives 255 - 5 + 1 = 251.
            // The MotorHandleInfo fill turns it back with Convert.ToSByte.
            if (offset < 0) offset = 255 + offset + 1;
            Send(new C_MsgsManager().SetMotorHandleInfoMsg((int)Evbevio.MOTOR_HANDLE_MASK.DATA_LED, led1, led2,
                device?.MotorHandleMSteps ?? 0, offset, device?.MotorHandleCloseDelayMs ?? 0));
        }

        public static void sendMessage_GetMotorHandleInfo()
        {
            Send(new C_MsgsManager().GetMotorHandleInfoMsg());
        }

        #endregion

        #region Replies into the view models

        private static int HexToInt(string hex)
        {
            // Parses hex text as an int. Eight digits at 80000000 or above come out negative, so
            // FFFFFFFF gives -1.
            return Convert.ToInt32(hex, 16);
        }

        private static int? TimerIdOf(string timerxEn, string timerx)
        {
            // A timer applies only when its enable field is non-zero and its index is not 0xFF. En
            // 01 with timerx 03 gives 3; en 00 or timerx FF gives null.
            return HexToInt(timerxEn) != 0 && HexToInt(timerx) != 0xFF ? HexToInt(timerx) : (int?)null;
        }

        private static DateTime FromUnix(long seconds)
        {
            // There is no time-zone change here: the reader's seconds are its local time, which
            // matches CurrentDateTimeToUnixTimestamp.
            return new DateTime(1970, 1, 1).AddSeconds(seconds);
        }

        private static void SetIo(AuthenticationItem item, string io)
        {
            int bits = HexToInt(io);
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
            // The lookup is by Id first; the generic user is taken only for an Id that has no
            // user.
            var user = Users.GetById(userId) ?? Users.GenericUser;
            if (user == null)
            {
                user = new BrilerixUser { Id = (int)Evbevio.GENERIC_USER_MASK.ID, Name = "", Enabled = true };
                Users.UserList.Add(user);
            }
            return user;
        }

        /// <summary>
        /// Puts a confirmed Get reply into the view models. Setting the settings' values runs with
        /// SystemSettings.Init up, so that the settings setters do not send them back to the reader.
        /// </summary>
        private static void FillViewModels(Evbevio.MSG_TYPE msgType, BrilerixResponseMessage parsed, BrilerixTcpMessage request)
        {
            var response = parsed as C_MsgsManager.C_Response;
            // Only confirmed replies fill anything. A reply of a type not handled below passes
            // through the switch and changes nothing.
            if (response == null || HexToInt(response.data_cmd) != (int)Evbevio.DATA_CMD.CONFIRMED) return;

            var settings = SystemSettings;
            var device = ReaderConnection.ConnectedDoorDevice;
            // only the replies filled into the settings raise Init: lowering it marks every setting synced
            bool fillsSettings = parsed is C_MsgsManager.C_GetSysClock_Response || parsed is C_MsgsManager.C_GetDeviceInfo_Response
                || parsed is C_MsgsManager.C_GetSystemInfo_Response || parsed is C_MsgsManager.C_GetUiInfo_Response
                || parsed is C_MsgsManager.C_GetFpInfo_Response || parsed is C_MsgsManager.C_GetGeoData_Response;
            bool wasInit = settings.Init;
            // wasInit keeps the caller's value, which is already true during InitData, so the
            // finally block restores it rather than lowering it.
            if (fillsSettings) settings.Init = true;
            try
            {
                switch (parsed)
                {
                    case C_MsgsManager.C_GetSysClock_Response reply:
                        settings.SysDateTime = FromUnix(Convert.ToInt64(reply.data_time, 16));
                        break;

                    case C_MsgsManager.C_GetDeviceInfo_Response reply:
                        settings.Device_Model = (Evbevio.MODELS)HexToInt(reply.data_model);
                        settings.Device_Model_HW = reply.data_model_hw;
                        settings.Device_Model_IO = (Evbevio.MODELS_IO)HexToInt(reply.data_model_io);
                        settings.Device_Model_IO_HW = reply.data_model_io_hw;
                        settings.Device_ModelNo = (Evbevio.MODELS)HexToInt(reply.data_model_no);
                        settings.Device_ExtraDataFSW = HexToInt(reply.data_extra_data_fsw) != 0;
                        settings.Device_ProtocolVersion = HexToInt(reply.data_protocol_version);
                        settings.Device_FirmwareChecksum = HexToInt(reply.data_fw_checksum) != 0;
                        settings.Device_MainModulFirmWareVersion = reply.data_main_fw_version;
                        settings.Device_MainModulFirmWareUpdateCounter = HexToInt(reply.data_main_fw_update_counter);
                        settings.Device_MainModulFirmWareBuilded = FromUnix(Convert.ToInt64(reply.data_main_fw_built, 16));
                        settings.Device_MainModulFirmWareUID1 = reply.data_main_fw_uid1;
                        settings.Device_MainModulFirmWareUID2 = reply.data_main_fw_uid2;
                        settings.Device_MainModulFirmWareUID3 = reply.data_main_fw_uid3;
                        settings.Device_IOModulFirmWareVersion = reply.data_io_fw_version;
                        settings.Device_IOModulFirmWareBuilded = FromUnix(Convert.ToInt64(reply.data_io_fw_built, 16));
                        settings.Device_IOFirmWareUID1 = reply.data_io_fw_uid1;
                        settings.Device_IOFirmWareUID2 = reply.data_io_fw_uid2;
                        settings.Device_IOFirmWareUID3 = reply.data_io_fw_uid3;
                        settings.Device_BluetoothStackVersion = reply.data_bt_stack_version;
                        settings.Device_DataStorage = HexToInt(reply.data_data_storage);
                        settings.Device_MaxFP = HexToInt(reply.data_max_fp);
                        settings.Device_FP = HexToInt(reply.data_fp);
                        settings.Device_FP_SW = reply.data_fp_sw;
                        // Peripherals, uptime and the lock counter are parsed unsigned or as
                        // 64-bit, so a set top bit does not turn them negative the way HexToInt
                        // would.
                        settings.Device_Peripheral = (Evbevio.DATA_PERIPHERAL)Convert.ToUInt32(reply.data_peripheral, 16);
                        settings.Device_UpTime = Convert.ToInt64(reply.data_uptime, 16);
                        settings.Device_CounterMainLock = (int)Convert.ToUInt32(reply.data_counter_main_lock, 16);
                        // The temperature is a signed byte: FE gives -2. The value 80
                        // (sbyte.MinValue) gives null, meaning no reading.
                        sbyte temperature = Convert.ToSByte(reply.data_temperature, 16);
                        settings.ReaderDeviceTemperature = temperature == sbyte.MinValue ? (int?)null : temperature;
                        settings.DeviceInfoDataSync = false;
                        break;

                    case C_MsgsManager.C_GetSystemInfo_Response reply:
                        settings.CurrentIP = settings.ConvertIPFromHex(reply.data_ip);
                        settings.CurrentPort = HexToInt(reply.data_port);
                        settings.CurrentEncryption = HexToInt(reply.data_encryption);
                        settings.CurrentSSID = reply.data_ssid;
                        settings.CurrentPassword = reply.data_pwd;
                        settings.IntegratedLEDPower = HexToInt(reply.data_hled);
                        settings.ExternalLEDPower = HexToInt(reply.data_sled);
                        // Tenths of a second go back to seconds, the reverse of RelayTime: 15
                        // gives 1.5.
                        settings.UserRelayTime = HexToInt(reply.data_io_user) / 10M;
                        settings.KeyCodeLength = HexToInt(reply.data_key_length);
                        settings.BellKeySetting = (Evbevio.SYSINFO_IO_BELL)HexToInt(reply.data_bell_io);
                        settings.ExternalKeySetting = (Evbevio.SYSINFO_IO_SENSOR)HexToInt(reply.data_sensor_io);
                        settings.SystemSettingsDataSync = false;
                        break;

                    case C_MsgsManager.C_GetUiInfo_Response reply:
                        // data_rgb goes to the active RGB power and data_rgb_idle to the idle one.
                        settings.BuzzerSoundVolume = HexToInt(reply.data_buzzer);
                        settings.RgbLEDActPower = HexToInt(reply.data_rgb);
                        settings.RgbLEDPower = HexToInt(reply.data_rgb_idle);
                        settings.KeyboardLEDPower = HexToInt(reply.data_keyboard);
                        settings.KeyboardLEDActPower = HexToInt(reply.data_keyboard_act);
                        settings.NumpadThresholdlevel = HexToInt(reply.data_keyboard_thre);
                        settings.BellThresholdlevel = HexToInt(reply.data_bell_thre);
                        settings.LP_MODE = HexToInt(reply.data_key_config_LP_MODE);
                        settings.TTD = HexToInt(reply.data_key_config_TTD);
                        settings.ATD = HexToInt(reply.data_key_config_ATD);
                        settings.DI = HexToInt(reply.data_key_config_DI);
                        settings.TRD = HexToInt(reply.data_key_config_TRD);
                        settings.DHT = HexToInt(reply.data_key_config_DHT);
                        settings.CHARGE_TIME = HexToInt(reply.data_key_config_CHARGE_TIME);
                        settings.PULSE_SCALE = HexToInt(reply.data_key_config_PULSE_SCALE);
                        settings.KEY_PRESS_TIME = HexToInt(reply.data_key_config_KEY_PRESS_TIME);
                        settings.CalculateKeySensitivityLevel();
                        break;

                    case C_MsgsManager.C_GetFpInfo_Response reply:
                        settings.FPFAR = (Evbevio.FAR_LEVEL)HexToInt(reply.data_far);
                        break;

                    case C_MsgsManager.C_GetUserAll_Response reply:
                        // Users missing from the reply are removed, except the generic user, which
                        // credential fills may have made. Listed users are updated in place, so
                        // bound items stay the same objects.
                        var ids = reply.data_users.Select(u => HexToInt(u.data_userix)).ToList();
                        Users.UserList.Where(u => !ids.Contains(u.Id) && u.Id != (int)Evbevio.GENERIC_USER_MASK.ID).ToList()
                            .ForEach(u => Users.UserList.Remove(u));
                        foreach (var item in reply.data_users)
                        {
                            var user = Users.GetById(HexToInt(item.data_userix));
                            if (user == null)
                            {
                                user = new BrilerixUser { Id = HexToInt(item.data_userix) };
                                Users.UserList.Add(user);
                            }
                            user.Name = item.data_name;
                            // Only an active value of exactly 1 counts as enabled.
                            user.Enabled = HexToInt(item.data_active) == 1;
                        }
                        Users.UserDataSync = false;
                        break;

                    case C_MsgsManager.C_GetFingerAll_Response reply:
                        // All finger lists are emptied and rebuilt. Entries with the same user and
                        // finger number become one Finger that holds several fingerprints, each
                        // with its own uid and admin role.
                        Users.UserList.ToList().ForEach(u => u.FingerList.Clear());
                        foreach (var item in reply.data_fingers)
                        {
                            var user = Owner(HexToInt(item.data_userix));
                            int fingerNo = HexToInt(item.data_fingerno);
                            var finger = user.FingerList.FirstOrDefault(f => f.FingerNo == fingerNo);
                            if (finger == null)
                            {
                                // A new Finger takes the first entry's uid. Its enabled state,
                                // timer and IO are overwritten by each later entry for the same
                                // finger.
                                finger = new Finger(HexToInt(item.data_uid), fingerNo) { UserID = user.Id };
                                user.FingerList.Add(finger);
                            }
                            finger.Enabled = HexToInt(item.data_active) == 1;
                            finger.TimerID = TimerIdOf(item.data_timerx_en, item.data_timerx);
                            SetIo(finger, item.data_io);
                            finger.FingerprintList.Add(new Fingerprint { Id = HexToInt(item.data_uid), Admin = HexToInt(item.data_role) == (int)Evbevio.DATA_ROLE.ADMIN });
                        }
                        Users.FingerDataSync = false;
                        Users.Changed();
                        break;

                    case C_MsgsManager.C_GetNfcAll_Response reply:
                        // Every NFC entry makes a new device, so duplicates in the reply stay
                        // duplicates.
                        Users.UserList.ToList().ForEach(u => u.NfcDeviceList.Clear());
                        foreach (var item in reply.data_nfcs)
                        {
                            var user = Owner(HexToInt(item.data_userix));
                            var nfc = new NfcDevice(item.data_imei, HexToInt(item.data_phoneix))
                            {
                                UserID = user.Id,
                                PhoneType = HexToInt(item.data_phone_type),
                                Enabled = HexToInt(item.data_active) == 1,
                                TimerID = TimerIdOf(item.data_timerx_en, item.data_timerx),
                            };
                            SetIo(nfc, item.data_io);
                            user.NfcDeviceList.Add(nfc);
                        }
                        Users.NfcDataSync = false;
                        Users.Changed();
                        break;

                    case C_MsgsManager.C_GetKeyCodeAll_Response reply:
                        Users.UserList.ToList().ForEach(u => u.KeyCodeList.Clear());
                        foreach (var item in reply.data_keycodes)
                        {
                            var user = Owner(HexToInt(item.data_UserIx));
                            // The code is parsed as decimal text with long.Parse, unlike the hex
                            // fields around it.
                            var keycode = new KeyCode(HexToInt(item.data_keyix), long.Parse(item.data_KeyCode))
                            {
                                UserID = user.Id,
                                Enabled = HexToInt(item.data_active) == 1,
                                TimerID = TimerIdOf(item.data_timerxen, item.data_timerx),
                            };
                            SetIo(keycode, item.data_io);
                            user.KeyCodeList.Add(keycode);
                        }
                        Users.KeycodeDataSync = false;
                        Users.Changed();
                        break;

                    case C_MsgsManager.C_GetTimerxInfo_Response reply:
                        // TimerList is replaced as a whole by the timers in the reply.
                        DeviceTimers.TimerList.Clear();
                        foreach (var item in reply.data_timers)
                        {
                            // Periodic timers count seconds from midnight, placed on today's date,
                            // so 3600 gives 01:00 today. Other timers go through
                            // GetDateTimeFromNumber.
                            int start = HexToInt(item.data_tstart), end = HexToInt(item.data_tend);
                            bool periodic = HexToInt(item.data_ttype) == (int)Evbevio.TIMERX_PERIOD.PERIODIC;
                            // The IO value is compared whole, so each flag is set only when io
                            // equals its single DATA_IO_TIMER value. USER_FINGER_PHONE and AUTH
                            // both mean user authentication.
                            int io = HexToInt(item.data_io);
                            var timer = new BrilerixTimer
                            {
                                TimerID = HexToInt(item.data_timerx),
                                Name = item.data_name,
                                Enabled = HexToInt(item.data_active) == 1,
                                Repeatable = periodic,
                                StartInterval = periodic ? DateTime.Today.AddSeconds(start) : BrilerixTimer.GetDateTimeFromNumber(start),
                                EndInterval = periodic ? DateTime.Today.AddSeconds(end) : BrilerixTimer.GetDateTimeFromNumber(end),
                                DoorLED = io == (int)Evbevio.DATA_IO_TIMER.DOOR_LED,
                                CustomRelay = io == (int)Evbevio.DATA_IO_TIMER.CUSTOM_RELAY,
                                FreePass = io == (int)Evbevio.DATA_IO_TIMER.FREE_PASS,
                                UserAuthenticaton = io == (int)Evbevio.DATA_IO_TIMER.USER_FINGER_PHONE || io == (int)Evbevio.DATA_IO_TIMER.AUTH,
                            };
                            int mday = HexToInt(item.data_mday);
                            // Bit i of the day field sets WeekDaysList[i]: 0x05 turns on entries 0
                            // and 2. Bits from 7 up are not read.
                            for (int i = 0; i < 7; i++)
                                timer.WeekDaysList[i] = (mday & (1 << i)) != 0;
                            DeviceTimers.TimerList.Add(timer);
                        }
                        DeviceTimers.DataSync = false;
                        DeviceTimers.DataChanged();
                        break;

                    case C_MsgsManager.C_GetUnlockedEntrance_Response reply:
                        DeviceTimers.FreeEntranceIO = HexToInt(reply.data_io);
                        DeviceTimers.FreeEntranceLength = HexToInt(reply.data_time);
                        break;

                    case C_MsgsManager.C_GetGeoData_Response reply:
                        var geo = settings.TimerGeoData;
                        // Coordinates come in millionths of a degree, so 47123456 gives 47.123456.
                        // Sunrise and sunset are minutes after today's midnight: 390 gives 06:30.
                        geo.Latitude = HexToInt(reply.data_latitude) / 1000000M;
                        geo.Longitude = HexToInt(reply.data_longitude) / 1000000M;
                        geo.Altitude = HexToInt(reply.data_height);
                        geo.Status = (Evbevio.GEOTIMER_STATUS)HexToInt(reply.data_status);
                        geo.TimerValid = (geo.Status & Evbevio.GEOTIMER_STATUS.ENABLED) != 0;
                        geo.Sunrise = DateTime.Today.AddMinutes(HexToInt(reply.data_sunrise));
                        geo.Sunset = DateTime.Today.AddMinutes(HexToInt(reply.data_sunset));
                        // the reader's automatic (sunset to sunrise) switch belongs to the LED timer
                        DeviceTimers.TimerList.Where(t => t.DoorLED).ToList().ForEach(t => t.Automatic = HexToInt(reply.data_enable) == (int)Evbevio.DATA_ACTIVE.ENABLED);
                        geo.Status = (Evbevio.GEOTIMER_STATUS)HexToInt(reply.data_status);
                        break;

                    case C_MsgsManager.C_GetLogData_Response reply:
                        foreach (var item in reply.data_logs)
                        {
                            // 0xFF in the user or auth id field is kept as null.
                            int userix = HexToInt(item.data_userix), authId = HexToInt(item.data_auth_id);
                            var type = (Evbevio.LOG_EVENT_TYPE)HexToInt(item.data_type);
                            var logEvent = new DeviceLogEvent
                            {
                                Id = HexToInt(item.data_id),
                                MsgType = type,
                                Created = FromUnix(Convert.ToInt64(item.data_time, 16)),
                                UserId = userix == 0xFF ? (int?)null : userix,
                                AuthItemId = authId == 0xFF ? (int?)null : authId,
                                EventSource = (Evbevio.LOG_EVENT_SOURCE)HexToInt(item.data_source),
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
                                    // Failed logins and lock events show a fixed text instead of a
                                    // name.
                                    logEvent.UserName = Resources.StringResources.EventUnsuccesfullText;
                                    break;
                                case Evbevio.LOG_EVENT_TYPE.AUTH_FP:
                                    // the user's name is joined in by PrepareResultsUI
                                    break;
                                case Evbevio.LOG_EVENT_TYPE.AUTH_KEYCODE:
                                    // the code, after the user's name PrepareResultsUI joins in
                                    logEvent.UserName = logEvent.AuthItemId == null ? null : getAllUsers().Select(u => u.getKeycodeById(logEvent.AuthItemId.Value)).FirstOrDefault(k => k != null)?.FullCode;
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
                        // The change is announced both through DeviceLogEvents.Changed and as a
                        // LogDataChanged message.
                        MessagingCenter.Send(new DataChanged(), Evbevio.MessageCenterMsgs.LogDataChanged.ToString());
                        break;

                    // The MQTT, gateway and motor handle fills need a connected device to write
                    // to; without one, the reply matches no case and changes nothing.
                    case C_MsgsManager.C_GetMQTTInfo_Response reply when device != null:
                        device.MqttBrokerUsername = reply.data_user_name;
                        device.MqttBrokerPassword = reply.data_user_pwd;
                        device.MqttBrokerPort = HexToInt(reply.data_port);
                        device.MqttBrokerUrl = reply.data_server;
                        device.MqttClientID = reply.data_client_id;
                        device.MqttUserStatus = HexToInt(reply.data_user_status) != 0;
                        device.MqttEncryptionF = HexToInt(reply.data_encryption_f);
                        device.MqttEncryptionU = HexToInt(reply.data_encryption_u);
                        device.MqttSecretKey = reply.data_secret_key;
                        break;

                    case C_MsgsManager.C_GetGatewayInfo_Response reply when device != null:
                        device.Gateway_AP_SSID = reply.data_w_ssid;
                        device.Gateway_AP_Password = reply.data_w_pwd;
                        device.Gateway_Connection = (Evbevio.GATEWAY_CONNECTION)HexToInt(reply.data_connection);
                        device.Gateway_ConnectMode = (Evbevio.GATEWAY_CONNECT)HexToInt(reply.data_connect);
                        device.Gateway_NTP = (Evbevio.GATEWAY_NTP)HexToInt(reply.data_ntp);
                        device.GatewayRelay1Time = HexToInt(reply.data_time_relay1) / 10M;
                        device.GatewayRelay2Time = HexToInt(reply.data_time_relay2) / 10M;
                        device.Gateway_FirmwareVersion = reply.data_fw_version;
                        device.Gateway_Model = HexToInt(reply.data_model);
                        device.GatewayModel = HexToInt(reply.data_model);
                        device.Gateway_ConnectionStatus = (Evbevio.GATEWAY_CONNECTION_STATUS)HexToInt(reply.data_connection_status);
                        // RSSI is a signed byte: C4 gives -60.
                        device.Gateway_RSSI = Convert.ToSByte(reply.data_rssi, 16);
                        device.Gateway_NTP_Status = (Evbevio.GATEWAY_NTP_STATUS)HexToInt(reply.data_ntp_status);
                        device.MqttConnectionStatus = (Evbevio.GATEWAY_MQTT_STATUS)HexToInt(reply.data_mqtt_status);
                        device.MqttSubscriptionSuccessful = HexToInt(reply.data_mqtt_subscribed) != 0;
                        device.MqttLastPacketTimeElapsed = (int)Convert.ToUInt32(reply.data_mqtt_last_packet, 16);
                        break;

                    case C_MsgsManager.C_GetMotorHandleInfo_Response reply when device != null:
                        device.MotorHandleLed1 = HexToInt(reply.data_led1);
                        device.MotorHandleLed2 = HexToInt(reply.data_led2);
                        device.MotorHandleMSteps = HexToInt(reply.data_m_steps);
                        // This is the signed byte, read back the opposite way from the send path:
                        // FB gives -5.
                        device.MotorHandleCloseOffset = Convert.ToSByte(reply.data_close_offset, 16);
                        device.MotorHandleCloseDelayMs = HexToInt(reply.data_close_delay_ms);
                        break;

                    case C_MsgsManager.C_GetRLoginAccess_Response reply:
                        // The task comes from the matched request. If the reply was matched to a
                        // request of another kind, nothing is filled.
                        var access = request as C_MsgsManager.C_GetRLoginAccess_Request;
                        if (access == null) break;
                        var task = (Evbevio.BLE_RTASK)HexToInt(access.data_rtask);
                        // DENIED is tested as a bit of the 64-bit sys-info field.
                        bool denied = (Convert.ToInt64(reply.data_sys_info, 16) & (long)Evbevio.BLE_SYS_INFO.DENIED) != 0;
                        if (task == Evbevio.BLE_RTASK.ADMINISTRATION)
                            settings.AdminSessionIsNotActive = denied;
                        if (denied)
                        {
                            // A denial sends AdminModeDisabled and stops here. No token is stored,
                            // so RunInitSequence ends the load after its admin step.
                            MessagingCenter.Send(new InitDataLoad(), Evbevio.MessageCenterMsgs.AdminModeDisabled.ToString());
                            break;
                        }
                        // Only an administration login replaces AdminSessionToken; other tasks
                        // leave the current session as it is.
                        if (task == Evbevio.BLE_RTASK.ADMINISTRATION)
                            AdminSessionToken = reply.data_token;
                        // the phone id, RC6-encrypted with the reader's challenge
                        Send(new C_MsgsManager().SetRLoginTask(Rutine.EncryptRC6_S1(cIMEI, reply.data_challenge), task, "00000000"));
                        break;
                }
            }
            finally
            {
                // Init is restored even when a fill throws, so a bad reply does not leave Init up
                // and keep later settings edits from being sent.
                if (fillsSettings) settings.Init = wasInit;
            }
        }

        #endregion
    }
}
