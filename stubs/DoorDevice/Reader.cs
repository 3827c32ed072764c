// Stands in for the door reader device: reads each request frame, changes its in-memory state and
// answers with the reply layout of the Response region of 001_XFBrileRix/src/C_MsgsManager.cs. Also what a person does at the
// reader (a finger, a code, a phone, the admin finger), which drives GET_SYSTEM_STATE.
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace DoorDevice
{
    public sealed partial class Reader : IDisposable
    {
        // SYS_STATE values the reader reports
        public const int Standby = 0x00, AdminRequested = 0x01, AdminRefused = 0x02, AdminConfirmed = 0x03,
            AdminTimeout = 0x04, LearningTimeout = 0x05, LearnFinger = 0x06, LearnKeycode = 0x07, LearnNfc = 0x08,
            NextFinger = 0x09, FingerFailed = 0x0A, KeycodeFailed = 0x0B, NfcFailed = 0x0C,
            FingerSuccess = 0x0D, KeycodeSuccess = 0x0E, NfcSuccess = 0x0F, DeviceReset = 0x0100;

        // DATA_ERR values used here
        private const int ErrOk = 0x00, ErrUser = 0x01, ErrUid = 0x02, ErrImei = 0x03, ErrTimerx = 0x04,
            ErrBadParameter = 0x08, ErrMemFull = 0x09, ErrUserix = 0x0A, ErrBadPhone = 0x0D, ErrFileLen = 0x10,
            ErrFileType = 0x11, ErrKeyLen = 0x13, ErrAdminGrant = 0x14;

        private const int MaxBody = 1024 - Frame.HeaderLength;

        private readonly object _lock = new object();
        private readonly DeviceState _seed;
        private readonly DateTime _started = DateTime.UtcNow;
        private readonly Queue<(int state, int ext)> _stateQueue = new Queue<(int, int)>();
        private int _state = Standby;
        private DateTime _stateSince = DateTime.UtcNow;
        private Action _afterAdmin;
        private int _enrollKind, _enrollUser, _enrollFingerNo, _enrollTimer, _fingerTouches;
        private MemoryStream _fw;
        private int _fwType;
        private long _fwLength;
        /// <summary>Complete uploads waiting for the EOT (a main image, then an IO image) or a reset.</summary>
        private readonly List<(int Type, byte[] Data)> _fwUploads = new List<(int Type, byte[] Data)>();
        private byte[] _lastImage = Array.Empty<byte>();
        /// <summary>A GET_FP_IMAGE for the next finger, answered on its link when a finger comes.</summary>
        private Frame _imageRequest;
        private Action<byte[]> _imageLink, _link;
        private bool _phoneLearning;
        private bool _inRequest;
        private readonly List<byte[]> _pending = new List<byte[]>();
        private readonly Timer _timer;

        /// <summary>Frames the reader sends on its own (its state changes), to every open link.</summary>
        public event Action<byte[]> Notify;

        public DeviceState State { get; private set; }
        /// <summary>The open admin session's token (all zero: none) and the link it was opened on; it ends with that link.</summary>
        public byte[] AdminToken { get; private set; } = new byte[4];
        private bool AdminSessionOpen => AdminToken.Any(b => b != 0);
        private object _sessionLink, _requestLink;

        /// <summary>Told for everything the reader does, e.g. "door opened".</summary>
        public event Action<string> Said;

        /// <summary>Raised after the MQTT or gateway settings change.</summary>
        public event Action GatewaySettingsChanged;

        /// <summary>Set by the MQTT gateway client, read by GET_GATEWAY_INFO.</summary>
        public bool MqttConnected, MqttSubscribed;
        public DateTime MqttLastPacket = DateTime.MinValue;

        public Reader(DeviceState state)
        {
            State = state ?? new DeviceState();
            if (string.IsNullOrEmpty(State.Mqtt.SecretKey))
                State.Mqtt.SecretKey = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            if (string.IsNullOrEmpty(State.Mqtt.ClientId))
                State.Mqtt.ClientId = Convert.ToHexString(RandomNumberGenerator.GetBytes(6));
            // a state file that gives no finger a role: a finger its log says was added as the admin's (ADD_ADMIN) is the admin's
            if (State.Fingers.All(x => x.Role == 0))
                foreach (var fp in State.Fingers.Where(x => State.Log.Any(l => l.Type == 23 && l.AuthId == x.Id)))
                    fp.Role = 1;
            _seed = State.Copy();
            _timer = new Timer(_ => { lock (_lock) CheckTimeout(); }, null, 1000, 1000);
        }

        public void Dispose() => _timer.Dispose();

        /// <summary>A link closed: the admin session opened on it ends.</summary>
        public void LinkClosed(object link)
        {
            lock (_lock)
                if (link != null && link == _sessionLink)
                {
                    AdminToken = new byte[4];
                    _sessionLink = null;
                    Say("admin session ended");
                }
        }

        /// <summary>The reader clock: seconds, on the clock SET_SYS_CLOCK set.</summary>
        public long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds() + State.ClockOffset;

        private void Say(string text) => Said?.Invoke(text);

        /// <summary>Answers one request frame that came in on link; the reply is one frame of at most 1024 bytes, or null
        /// when it comes later through send.</summary>
        public byte[] Handle(Frame f, object link = null, Action<byte[]> send = null)
        {
            lock (_lock)
            {
                _requestLink = link;
                _link = send;
                var w = new BodyWriter();
                var r = new BodyReader(f.Body);
                int cmd = 1, err = ErrOk;
                w.U8(0).U8(0);
                _inRequest = true;
                try
                {
                    // while an admin session is open, a request other than a remote login needs its token in the header
                    if (AdminSessionOpen && f.MessageId != 35 && f.MessageId != 36 && !f.Flags.SequenceEqual(AdminToken))
                        (cmd, err) = (2, ErrAdminGrant);
                    else
                        (cmd, err) = Dispatch(f, r, w);
                }
                catch (IndexOutOfRangeException)
                {
                    cmd = 2;
                    err = ErrBadParameter;
                }
                catch (ArgumentOutOfRangeException)
                {
                    cmd = 2;
                    err = ErrBadParameter;
                }
                finally
                {
                    _inRequest = false;
                }
                if (cmd < 0)
                    return null;
                var body = w.ToArray();
                body[0] = (byte)cmd;
                body[1] = (byte)err;
                return f.Reply(body);
            }
        }

        private (int, int) Dispatch(Frame f, BodyReader r, BodyWriter w)
        {
            switch (f.MessageId)
            {
                case 0: // GET_FINGER_UID
                    {
                        int uid = r.U16();
                        var fp = State.Fingers.FirstOrDefault(x => x.Id == uid);
                        WriteFinger(w, fp ?? new FingerRecord { Id = uid });
                        return fp == null ? (2, ErrUid) : (1, ErrOk);
                    }
                case 1: // GET_FINGER_NAME
                    {
                        int ix = r.U8();
                        var u = User(ix);
                        w.U8(ix).Str0(u?.Name ?? "");
                        return u == null ? (2, ErrUserix) : (1, ErrOk);
                    }
                case 2: // GET_FINGER_ALL
                    {
                        var list = Select(State.Fingers, r.U8()).ToList();
                        WriteList(w, list, true, WriteFinger);
                        return (1, ErrOk);
                    }
                case 3: // SET_FINGER_INFO
                    {
                        int count = r.U16();
                        for (int i = 0; i < count; i++)
                        {
                            int uid = r.U16(), mask = r.U16();
                            var fp = State.Fingers.FirstOrDefault(x => x.Id == uid);
                            var res = ApplyAuth(State.Fingers, fp, mask, r, 20, 32, 42, 45, "finger");
                            int fingerNo = r.U8();
                            if (res.Item1 != 1)
                                return res;
                            if ((mask & 0x0020) != 0 && (mask & 0x8000) == 0)
                                fp.FingerNo = fingerNo;
                        }
                        return (1, ErrOk);
                    }
                case 4: // SET_SYS_CLOCK
                    State.ClockOffset = r.U64() - DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                    Say("clock set to " + DateTimeOffset.FromUnixTimeSeconds(Now).ToString("u"));
                    return (1, ErrOk);
                case 5: // GET_SYS_CLOCK
                    w.U64(Now);
                    return (1, ErrOk);
                case 6: // SET_TIMERX_INFO
                    return SetTimerInfo(r, w);
                case 7: // GET_TIMERX_INFO
                    {
                        int select = r.U8(), ix = r.U8();
                        var list = State.Timers.Where(t => select == 0 || (select == 1 && t.Enabled) ||
                            (select == 2 && !t.Enabled) || (select == 3 && t.Id == ix)).ToList();
                        WriteList(w, list, false, WriteTimer);
                        return (1, ErrOk);
                    }
                case 8: // SET_NFC_NEW
                    {
                        string imei = r.Str0();
                        var p = new PhoneRecord { Imei = imei };
                        ReadAuthFields(p, r, userLast: true);
                        if (p.UserIx != 0xFF && User(p.UserIx) == null)
                        {
                            w.U8(0xFF);
                            return (2, ErrUserix);
                        }
                        w.U8(AddPhone(p, 1));
                        return (1, ErrOk);
                    }
                case 9: // SET_NFC_INFO: data_cmd 0 = OK, else error bits
                    {
                        int ix = r.U8();
                        var p = State.Phones.FirstOrDefault(x => x.Id == ix);
                        int mask = r.U16();
                        var res = ApplyAuth(State.Phones, p, mask, r, 21, 33, 43, 46, "phone");
                        int phoneType = r.U8();
                        if (res.Item1 != 1)
                            return (p == null ? 0x80 : 0x01, res.Item2);
                        if ((mask & 0x8000) == 0)
                            p.PhoneType = phoneType;
                        return (0, ErrOk);
                    }
                case 10: // GET_NFC_INFO
                    {
                        int ix = r.U8();
                        var p = State.Phones.FirstOrDefault(x => x.Id == ix);
                        WritePhone(w, p ?? new PhoneRecord { Id = ix });
                        return p == null ? (2, ErrBadPhone) : (1, ErrOk);
                    }
                case 11: // GET_NFC_ALL
                    WriteList(w, Select(State.Phones, r.U8()).ToList(), false, WritePhone);
                    return (1, ErrOk);
                case 12: // SET_USER_NAME
                    return SetUserName(r.U8(), r.Str0(), r.U8(), w);
                case 13: // GET_USER_ALL
                    WriteList(w, State.Users.ToList(), false, (bw, u) => bw.U8(u.Id).U8(u.Enabled ? 1 : 0).Str0(u.Name));
                    return (1, ErrOk);
                case 14: // SET_NEW_ENROLL
                    return StartEnroll(r.U8(), r.U8(), r.U8(), r.U8());
                case 15: // GET_SYSTEM_INFO
                    WriteSystemInfo(w);
                    return (1, ErrOk);
                case 16: // SET_SYSTEM_INFO
                    return SetSystemInfo(r);
                case 17: // GET_DEVICE_INFO
                    WriteDeviceInfo(w);
                    return (1, ErrOk);
                case 18: // SET_TIMERX_NEW
                    {
                        var t = new TimerRecord { Id = FreeId(State.Timers.Select(x => x.Id), 1) };
                        t.Name = r.Str0();
                        t.TStart = r.U32();
                        t.TEnd = r.U32();
                        t.TType = r.U8();
                        t.MDay = r.U8();
                        t.Io = r.U8();
                        if (t.Id > 0xFE)
                        {
                            w.U8(0xFF);
                            return (2, ErrMemFull);
                        }
                        State.Timers.Add(t);
                        AddLog(50);
                        Say($"timer {t.Id} '{t.Name}' added");
                        w.U8(t.Id);
                        return (1, ErrOk);
                    }
                case 19: // GET_SYSTEM_STATE
                    {
                        var (state, ext) = ReadSystemState();
                        w.U16(state).U8(ext);
                        return (1, ErrOk);
                    }
                case 20: // SET_KEYCODE_NEW
                    {
                        var k = new KeycodeRecord { Code = r.Str0() };
                        ReadAuthFields(k, r, userLast: true);
                        var (cmd, err, id) = AddKeycode(k, 1);
                        w.U8(id);
                        // a code typed on the phone ends the keypad code enrolment as one typed on the keypad does
                        if (_state == LearnKeycode || (_state == LearnFinger && _enrollKind == 4))
                            Finish(cmd == 1 ? KeycodeSuccess : KeycodeFailed, id);
                        return (cmd, err);
                    }
                case 21: // SET_KEYCODE_INFO
                    {
                        int ix = r.U8();
                        var k = State.Keycodes.FirstOrDefault(x => x.Id == ix);
                        return ApplyAuth(State.Keycodes, k, r.U16(), r, 22, 34, 44, 47, "keycode");
                    }
                case 22: // GET_KEYCODE_INFO
                    {
                        int ix = r.U8();
                        var k = State.Keycodes.FirstOrDefault(x => x.Id == ix);
                        WriteKeycode(w, k ?? new KeycodeRecord { Id = ix });
                        return k == null ? (2, ErrBadParameter) : (1, ErrOk);
                    }
                case 23: // GET_KEYCODE_ALL
                    WriteList(w, Select(State.Keycodes, r.U8()).ToList(), false, WriteKeycode);
                    return (1, ErrOk);
                case 24: // GET_LOG_DATA
                    {
                        int type = r.U8(), count = r.U16();
                        var list = State.Log.Where(l => type == 0 || l.Type == type).Reverse().ToList();
                        if (count > 0)
                            list = list.Take(count).ToList();
                        WriteList(w, list, true, (bw, l) => bw.U16(l.Id).U8(l.Type).U32(l.Time).U8(l.UserIx).U8(l.AuthId).U8(l.Source));
                        return (1, ErrOk);
                    }
                case 25: // SET_UI_INFO
                    return SetUiInfo(r);
                case 26: // GET_UI_INFO
                    foreach (var v in State.Ui.Values)
                        w.U8(v);
                    return (1, ErrOk);
                case 27: // SET_UNLOCKED_ENTRANCE
                    return SetFreeEntrance(r.U16(), r.U8());
                case 28: // GET_UNLOCKED_ENTRANCE
                    {
                        var fe = State.FreeEntrance;
                        w.U16(fe.Until > Now ? fe.Minutes : 0).U8(fe.Io);
                        return (1, ErrOk);
                    }
                case 29: // SET_IO_RELAY
                    {
                        int relay = r.U16(), state = r.U16();
                        if (state != 0)
                            OpenDoor(relay, 0xFF, 0xFF, 1);
                        return (1, ErrOk);
                    }
                case 30: // SET_LOGIN_INFO
                    Say($"login info: id {r.U32():X8}{r.U32():X8}, reserved {r.U32():X8}, count {r.U32()}");
                    return (1, ErrOk);
                case 31: // SET_FP_INFO
                    {
                        int mask = r.U8(), far = r.U8(), coverage = r.U8();
                        if ((mask & 1) != 0) State.FpFar = far;
                        if ((mask & 2) != 0) State.FpCoverage = coverage;
                        AddLog(60);
                        return (1, ErrOk);
                    }
                case 32: // GET_FP_INFO
                    w.U8(State.FpFar).U8(State.FpCoverage);
                    return (1, ErrOk);
                case 34: // GET_FP_IMAGE
                    {
                        int what = r.U8();
                        _imageRequest = null;
                        if (what == 0xA5)
                            return (1, ErrOk);
                        if (what == 0x00) // GET_NEW_IMAGE: the next finger on the sensor
                        {
                            (_imageRequest, _imageLink) = (f, _link);
                            return (-1, ErrOk);
                        }
                        if (_lastImage.Length == 0)
                            return (0, ErrOk);
                        w.Bytes(_lastImage.Take(MaxBody - 2).ToArray());
                        return (1, ErrOk);
                    }
                case 35: // GET_RLOGIN_ACCESS
                    return RLoginAccess(r.U8(), r.U8(), Convert.ToHexString(r.Bytes(8)), w);
                case 36: // SET_RLOGIN_TASK
                    {
                        int task = r.U8();
                        r.Bytes(4);
                        return RLoginTask(task, r.Rest());
                    }
                case 37: // SET_USER_TIMER_LINK
                    {
                        int user = r.U8(), timer = r.U8(), task = r.U8();
                        var t = State.Timers.FirstOrDefault(x => x.Id == timer);
                        if (t == null) return (2, ErrTimerx);
                        if (User(user) == null) return (2, ErrUserix);
                        t.Users.Remove(user);
                        if (task == 1) t.Users.Add(user);
                        AddLog(54, user);
                        return (1, ErrOk);
                    }
                case 38: // SET_GEO_DATA
                    {
                        var g = State.Geo;
                        g.Latitude = r.S32();
                        g.Longitude = r.S32();
                        g.Height = r.U16();
                        g.TimeZone = r.S8();
                        g.Daylight = r.U8();
                        g.Enable = r.U8();
                        g.HorizonOff = r.U8();
                        AddLog(60);
                        return (1, ErrOk);
                    }
                case 39: // GET_GEO_DATA
                    WriteGeo(w);
                    return (1, ErrOk);
                case 40: // SET_MQTT_INFO
                    return SetMqttInfo(r);
                case 41: // GET_MQTT_INFO
                    {
                        var m = State.Mqtt;
                        w.Str0(m.User).Str0(m.Password).U16(m.Port).Str0(m.Server).Str0(m.ClientId)
                            .U8(m.UserStatus).U8(m.EncryptionF).U8(m.EncryptionU).Bytes(Convert.FromHexString(m.SecretKey), 16);
                        return (1, ErrOk);
                    }
                case 42: // SET_GATEWAY_INFO
                    return SetGatewayInfo(r);
                case 43: // GET_GATEWAY_INFO
                    WriteGatewayInfo(w);
                    return (1, ErrOk);
                case 44: // SET_MOTOR_HANDLE_INFO
                    {
                        int mask = r.U16();
                        var m = (mask & 0x8000) != 0 ? _seed.Copy().MotorHandle : State.MotorHandle;
                        int led1 = r.U8(), led2 = r.U8(), steps = r.U8(), offset = r.U8(), delay = r.U16();
                        if ((mask & 0x0001) != 0) { m.Led1 = led1; m.Led2 = led2; }
                        if ((mask & 0x0002) != 0) m.MSteps = steps;
                        if ((mask & 0x0008) != 0) m.CloseOffset = offset;
                        if ((mask & 0x0010) != 0) m.CloseDelayMs = delay;
                        State.MotorHandle = m;
                        AddLog(60);
                        return (1, ErrOk);
                    }
                case 45: // GET_MOTOR_HANDLE_INFO
                    {
                        var m = State.MotorHandle;
                        w.U8(m.Led1).U8(m.Led2).U8(m.MSteps).U8(m.CloseOffset).U16(m.CloseDelayMs);
                        return (1, ErrOk);
                    }
                case 0x88: // FILE_DOWNLOAD_INIT
                    return FileInit(r.U8(), r.U32());
                case 0x89: // FILE_DOWNLOAD_DATA
                    return FileData(f.Body);
                default:
                    return (0, ErrBadParameter);
            }
        }

        #region records

        private UserRecord User(int ix) => State.Users.FirstOrDefault(u => u.Id == ix);

        private IEnumerable<T> Select<T>(List<T> list, int select) where T : AuthRecord =>
            list.Where(a => select == 0 || (select == 1) == (User(a.UserIx) == null));

        private static int FreeId(IEnumerable<int> used, int first)
        {
            var set = used.ToHashSet();
            int id = first;
            while (set.Contains(id)) id++;
            return id;
        }

        /// <summary>Writes count (u16 or u8) and as many records as fit in one 1024-byte frame.</summary>
        private static void WriteList<T>(BodyWriter w, List<T> list, bool count16, Action<BodyWriter, T> write)
        {
            int at = w.Length;
            if (count16) w.U16(0); else w.U8(0);
            int n = 0;
            foreach (var item in list)
            {
                var one = new BodyWriter();
                write(one, item);
                if (w.Length + one.Length > MaxBody || (!count16 && n == 0xFF))
                    break;
                w.Bytes(one.ToArray());
                n++;
            }
            if (count16) w.Patch16(at, n);
            else w.Patch8(at, n);
        }

        private static void WriteFinger(BodyWriter w, FingerRecord f) =>
            w.U16(f.Id).U8(f.UserIx).U8(f.Io).U8(f.Active).U8(f.Timerx).U8(f.TimerxEn).U8(f.FingerNo).U8(f.Role);

        private static void WritePhone(BodyWriter w, PhoneRecord p) =>
            w.U8(p.Id).U8(p.UserIx).U8(p.Io).U8(p.Active).U8(p.Timerx).U8(p.TimerxEn).U8(p.PhoneType).Str0(p.Imei);

        private static void WriteKeycode(BodyWriter w, KeycodeRecord k) =>
            w.U8(k.Id).U8(k.UserIx).U8(k.Io).U8(k.Active).U8(k.Timerx).U8(k.TimerxEn).Str0(k.Code);

        private static void WriteTimer(BodyWriter w, TimerRecord t)
        {
            w.U8(t.Id).U8(t.Enabled ? 1 : 0).Str0(t.Name).U32(t.TStart).U32(t.TEnd).U8(t.TType).U8(t.MDay).U8(t.Io).U8(t.Users.Count);
            foreach (var u in t.Users)
                w.U8(u);
        }

        /// <summary>Reads userix, io, active, timerx, timerx_en (SET_*_NEW order: io first, userix last).</summary>
        private static void ReadAuthFields(AuthRecord a, BodyReader r, bool userLast)
        {
            if (!userLast) a.UserIx = r.U8();
            a.Io = r.U8();
            a.Active = r.U8();
            a.Timerx = r.U8();
            a.TimerxEn = r.U8();
            if (userLast) a.UserIx = r.U8();
        }

        /// <summary>
        /// Applies a DATA_INFO_MASK change (USERIX, IO, ACTIVE, TIMERX, TIMERX_EN, DELETE) read as
        /// userix, io, active, timerx, timerx_en; logs the given LOG_EVENT_TYPE numbers.
        /// </summary>
        private (int, int) ApplyAuth<T>(List<T> list, T item, int mask, BodyReader r, int logAdd, int logDelete,
            int logIo, int logAssign, string what) where T : AuthRecord
        {
            var v = new AuthRecord();
            ReadAuthFields(v, r, userLast: false);
            if (item == null)
                return (2, what == "finger" ? ErrUid : what == "phone" ? ErrBadPhone : ErrBadParameter);
            if ((mask & 0x8000) != 0)
            {
                list.Remove(item);
                AddLog(logDelete, item.UserIx, item.Id);
                Say($"{what} {item.Id} deleted");
                return (1, ErrOk);
            }
            if ((mask & 0x0001) != 0)
            {
                if (v.UserIx != 0xFF && User(v.UserIx) == null)
                    return (2, ErrUserix);
                item.UserIx = v.UserIx;
                AddLog(logAssign, v.UserIx, item.Id);
            }
            if ((mask & 0x0002) != 0)
            {
                item.Io = v.Io;
                AddLog(logIo, item.UserIx, item.Id);
            }
            if ((mask & 0x0004) != 0)
                item.Active = v.Active;
            if ((mask & 0x0008) != 0)
            {
                if (v.Timerx != 0xFF && State.Timers.All(t => t.Id != v.Timerx))
                    return (2, ErrTimerx);
                item.Timerx = v.Timerx;
            }
            if ((mask & 0x0010) != 0)
                item.TimerxEn = v.TimerxEn;
            Say($"{what} {item.Id} changed (mask {mask:X4})");
            return (1, ErrOk);
        }

        private int AddPhone(PhoneRecord p, int source)
        {
            var old = State.Phones.FirstOrDefault(x => x.Imei == p.Imei);
            if (old != null)
                State.Phones.Remove(old);
            p.Id = old?.Id ?? FreeId(State.Phones.Select(x => x.Id), 0);
            State.Phones.Add(p);
            AddLog(21, p.UserIx, p.Id, source);
            Say($"phone {p.Id} ({p.Imei}) added for user {p.UserIx}");
            return p.Id;
        }

        private (int, int, int) AddKeycode(KeycodeRecord k, int source)
        {
            if (k.Code.Length != State.System.KeyLength || !k.Code.All(char.IsDigit))
                return (2, ErrKeyLen, 0xFF);
            if (State.Keycodes.Any(x => x.Code == k.Code))
                return (2, ErrBadParameter, 0xFF);
            if (k.UserIx != 0xFF && User(k.UserIx) == null)
                return (2, ErrUserix, 0xFF);
            k.Id = FreeId(State.Keycodes.Select(x => x.Id), 0);
            State.Keycodes.Add(k);
            AddLog(22, k.UserIx, k.Id, source);
            Say($"keycode {k.Id} added for user {k.UserIx}");
            return (1, ErrOk, k.Id);
        }

        public void AddLog(int type, int userIx = 0xFF, int authId = 0xFF, int source = 1)
        {
            lock (_lock)
            {
                int id = State.Log.Count == 0 ? 1 : State.Log[^1].Id + 1;
                State.Log.Add(new LogRecord { Id = id & 0xFFFF, Type = type, Time = Now, UserIx = userIx, AuthId = authId, Source = source });
                if (State.Log.Count > 1000)
                    State.Log.RemoveAt(0);
            }
        }

        #endregion

        #region users, timers, settings

        private (int, int) SetUserName(int cmd, string name, int ix, BodyWriter w)
        {
            UserRecord u;
            switch (cmd)
            {
                case 0x01: // ADD
                    u = new UserRecord { Id = FreeId(State.Users.Select(x => x.Id), 1), Name = name };
                    if (u.Id > 0xFE)
                    {
                        w.U8(0xFF);
                        return (2, ErrMemFull);
                    }
                    State.Users.Add(u);
                    AddLog(24, u.Id);
                    Say($"user {u.Id} '{name}' added");
                    w.U8(u.Id);
                    return (1, ErrOk);
                case 0x02: case 0x03: case 0x04: case 0x00: case 0xA0:
                    u = User(ix);
                    w.U8(ix);
                    if (u == null)
                        return (2, ErrUserix);
                    if (cmd == 0x02) { u.Name = name; AddLog(30, ix); }
                    if (cmd == 0x03) { u.Enabled = false; AddLog(41, ix); }
                    if (cmd == 0x04) { u.Enabled = true; AddLog(40, ix); }
                    if (cmd == 0x00 || cmd == 0xA0)
                    {
                        State.Users.Remove(u);
                        foreach (var t in State.Timers) t.Users.Remove(ix);
                        if (cmd == 0xA0)
                        {
                            State.Fingers.RemoveAll(x => x.UserIx == ix);
                            State.Phones.RemoveAll(x => x.UserIx == ix);
                            State.Keycodes.RemoveAll(x => x.UserIx == ix);
                        }
                        else
                        {
                            foreach (var a in State.Fingers.Cast<AuthRecord>().Concat(State.Phones).Concat(State.Keycodes).Where(a => a.UserIx == ix))
                                a.UserIx = 0xFF;
                        }
                        AddLog(31, ix);
                    }
                    Say($"user {ix}: action {cmd:X2}");
                    return (1, ErrOk);
                default:
                    w.U8(ix);
                    return (2, ErrBadParameter);
            }
        }

        private (int, int) SetTimerInfo(BodyReader r, BodyWriter w)
        {
            int mask = r.U16(), ix = r.U8();
            string name = r.Str0();
            long start = r.U32(), end = r.U32();
            int ttype = r.U8(), mday = r.U8(), io = r.U8();
            w.U8(ix);
            var t = State.Timers.FirstOrDefault(x => x.Id == ix);
            if (t == null)
                return (2, ErrTimerx);
            if ((mask & 0x8000) != 0)
            {
                State.Timers.Remove(t);
                foreach (var a in State.Fingers.Cast<AuthRecord>().Concat(State.Phones).Concat(State.Keycodes).Where(a => a.Timerx == ix))
                {
                    a.Timerx = 0xFF;
                    a.TimerxEn = 0;
                }
                AddLog(51);
                Say($"timer {ix} deleted");
                return (1, ErrOk);
            }
            if ((mask & 0x0001) != 0) t.TStart = start;
            if ((mask & 0x0002) != 0) t.TEnd = end;
            if ((mask & 0x0004) != 0) t.TType = ttype;
            if ((mask & 0x0008) != 0) t.MDay = mday;
            if ((mask & 0x0010) != 0) t.Io = io;
            if ((mask & 0x0080) != 0) t.Name = name;
            if ((mask & 0x0020) != 0) { t.Enabled = false; AddLog(53); }
            if ((mask & 0x0040) != 0) { t.Enabled = true; AddLog(52); }
            if ((mask & 0x009F) != 0) AddLog(54);
            Say($"timer {ix} changed (mask {mask:X4})");
            return (1, ErrOk);
        }

        private void WriteSystemInfo(BodyWriter w)
        {
            var s = State.System;
            var ip = s.Ip.Split('.').Select(byte.Parse).ToArray();
            w.Bytes(ip, 4).U16(s.Port).U8(s.Encryption).Str0(State.Ssid).Str0(State.Password).U8(s.HLed).U8(s.SLed)
                .U16(s.IoLocker).U16(s.IoUser).U8(s.KeyLength).U8(s.BellIo).U8(s.SensorIo).Bytes(Convert.FromHexString(s.AdminImei), 8);
        }

        private (int, int) SetSystemInfo(BodyReader r)
        {
            int mask = r.U16();
            var ip = r.Bytes(4);
            int port = r.U16(), enc = r.U8();
            string ssid = r.Str0(), pwd = r.Str0();
            int hled = r.U8(), sled = r.U8(), locker = r.U16(), user = r.U16(), keyLen = r.U8(), bell = r.U8(), sensor = r.U8();
            var imei = r.Bytes(8);
            if ((mask & 0x8000) != 0)
            {
                FactoryReset();
                return (1, ErrOk);
            }
            var s = State.System;
            if ((mask & 0x0001) != 0) s.Ip = string.Join(".", ip);
            if ((mask & 0x0002) != 0) s.Port = port;
            if ((mask & 0x0004) != 0) s.Encryption = enc;
            if ((mask & 0x0008) != 0)
            {
                if (ssid.Length == 0) return (2, ErrBadParameter);
                State.Ssid = State.Name = ssid;
            }
            if ((mask & 0x0010) != 0) State.Password = pwd;
            if ((mask & 0x0020) != 0) s.HLed = hled;
            if ((mask & 0x0040) != 0) s.IoUser = user;
            if ((mask & 0x0080) != 0) s.AdminImei = Convert.ToHexString(imei);
            if ((mask & 0x0100) != 0) s.IoLocker = locker;
            if ((mask & 0x0200) != 0) s.SLed = sled;
            if ((mask & 0x0400) != 0 && s.KeyLength != keyLen)
            {
                // codes of the old length no longer fit the keypad
                s.KeyLength = keyLen;
                State.Keycodes.Clear();
            }
            if ((mask & 0x0800) != 0) s.BellIo = bell;
            if ((mask & 0x1000) != 0) s.SensorIo = sensor;
            if ((mask & 0x1FFF) != 0) AddLog(60);
            if ((mask & 0x6000) != 0)
            {
                // a complete upload that no EOT ended is installed at the reset
                KeepCompleteUpload();
                if (_fwUploads.Count > 0)
                    InstallUploads();
                AddLog(200);
                Final(DeviceReset, (mask & 0x2000) != 0 ? 1 : 2);
                Say("reset " + ((mask & 0x2000) != 0 ? "main module" : "io module"));
            }
            Say($"system settings changed (mask {mask:X4})");
            return (1, ErrOk);
        }

        private void FactoryReset()
        {
            var log = State.Log;
            State = _seed.Copy();
            State.Users.Clear();
            State.Fingers.Clear();
            State.Phones.Clear();
            State.Keycodes.Clear();
            State.Timers.Clear();
            State.Log = log;
            AddLog(201);
            Final(DeviceReset, 0);
            Say("factory reset");
            GatewaySettingsChanged?.Invoke();
        }

        private void WriteDeviceInfo(BodyWriter w)
        {
            var i = State.Info;
            void Version(string v)
            {
                var p = (v ?? "0.0.0").Split('.').Select(int.Parse).Concat(new[] { 0, 0, 0 }).ToArray();
                w.U8(p[0]).U8(p[1]).U16(p[2]);
            }
            w.U8(i.Model).U8(i.ModelHw).U8(i.ModelIo).U8(i.ModelIoHw).U8(i.ModelNo).U8(i.ExtraDataFsw ? 1 : 0)
                .U8(i.ProtocolVersion).U8(i.FirmwareChecksum ? 1 : 0);
            Version(i.MainFirmware);
            w.U16(i.MainFirmwareUpdateCounter).U32(i.MainFirmwareBuilt);
            foreach (var u in i.MainFirmwareUid) w.U32(u);
            Version(i.IoFirmware);
            w.U32(i.IoFirmwareBuilt);
            foreach (var u in i.IoFirmwareUid) w.U32(u);
            w.Str0(i.BluetoothStack).U16(i.DataStorage).U16(i.MaxFp).U16(State.Fingers.Count).Str0(i.FpSoftware)
                .U32(i.Peripheral).U32((long)(DateTime.UtcNow - _started).TotalSeconds).U32(i.CounterMainLock).U8((sbyte)i.Temperature);
        }

        private (int, int) SetUiInfo(BodyReader r)
        {
            int mask = r.U16();
            var v = new int[16];
            for (int i = 0; i < 16; i++)
                v[i] = r.U8();
            var ui = State.Ui.Values;
            if ((mask & 0x8000) != 0)
                Array.Copy(_seed.Ui.Values, ui, 16);
            else if ((mask & 0x1000) != 0) // the keyboard's factory default: its thresholds and key set-up
                Array.Copy(_seed.Ui.Values, 5, ui, 5, 11);
            for (int bit = 0; bit < 7; bit++)
                if ((mask & (1 << bit)) != 0)
                    ui[bit] = v[bit];
            if ((mask & 0x0100) != 0)
                Array.Copy(v, 7, ui, 7, 9);
            if ((mask & 0x0200) != 0) Say("keyboard recalibrated");
            AddLog(60);
            return (1, ErrOk);
        }

        private (int, int) SetMqttInfo(BodyReader r)
        {
            int mask = r.U16();
            string user = r.Str0(), pwd = r.Str0();
            int port = r.U16();
            string server = r.Str0(), clientId = r.Str0();
            int status = r.U8(), encF = r.U8(), encU = r.U8();
            var m = (mask & 0x8000) != 0 ? _seed.Copy().Mqtt : State.Mqtt;
            if ((mask & 0x0001) != 0) m.User = user;
            if ((mask & 0x0002) != 0) m.Password = pwd;
            if ((mask & 0x0004) != 0) m.Port = port;
            if ((mask & 0x0008) != 0) m.Server = server;
            if ((mask & 0x0010) != 0) m.ClientId = clientId;
            if ((mask & 0x0020) != 0) m.ClientId = Convert.ToHexString(RandomNumberGenerator.GetBytes(6));
            if ((mask & 0x0040) != 0) m.SecretKey = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            if ((mask & 0x0080) != 0) m.UserStatus = status;
            if ((mask & 0x0100) != 0) m.EncryptionF = encF;
            if ((mask & 0x0200) != 0) m.EncryptionU = encU;
            State.Mqtt = m;
            AddLog(60);
            Say($"mqtt settings changed (mask {mask:X4})");
            GatewaySettingsChanged?.Invoke();
            return (1, ErrOk);
        }

        private (int, int) SetGatewayInfo(BodyReader r)
        {
            int mask = r.U16();
            string ssid = r.Str0(), pwd = r.Str0();
            int connection = r.U8(), connect = r.U8(), ntp = r.U8(), relay1 = r.U16(), relay2 = r.U16();
            var g = (mask & 0x8000) != 0 ? _seed.Copy().Gateway : State.Gateway;
            if ((mask & 0x0001) != 0) g.Ssid = ssid;
            if ((mask & 0x0002) != 0) g.Password = pwd;
            if ((mask & 0x0004) != 0) g.Connection = connection;
            if ((mask & 0x0008) != 0) g.Connect = connect;
            if ((mask & 0x0010) != 0) g.Ntp = ntp;
            if ((mask & 0x0020) != 0) { g.Relay1Time = relay1; g.Relay2Time = relay2; }
            State.Gateway = g;
            AddLog(60);
            Say($"gateway settings changed (mask {mask:X4})");
            GatewaySettingsChanged?.Invoke();
            return (1, ErrOk);
        }

        private void WriteGatewayInfo(BodyWriter w)
        {
            var g = State.Gateway;
            // a gateway given no Wi-Fi and not on the broker cannot tell its connection (0xFF: unknown)
            int status = MqttConnected ? 2 : g.Ssid.Length > 0 ? 1 : 0xFF;
            long last = MqttLastPacket == DateTime.MinValue ? 0 : (long)(DateTime.UtcNow - MqttLastPacket).TotalSeconds;
            w.Str0(g.Ssid).Str0(g.Password).U8(g.Connection).U8(g.Connect).U8(g.Ntp).U16(g.Relay1Time).U16(g.Relay2Time)
                .Str0(g.Firmware).U8(g.Model).U8(status).U8((sbyte)g.Rssi).U8(g.Ntp == 1 ? 1 : 3)
                .U8(MqttConnected ? 1 : 0).U8(MqttSubscribed ? 1 : 0).U32(last);
        }

        private void WriteGeo(BodyWriter w)
        {
            var g = State.Geo;
            var (rise, set) = Sun.RiseSet(g, DateTimeOffset.FromUnixTimeSeconds(Now).UtcDateTime.Date);
            w.U32((uint)g.Latitude).U32((uint)g.Longitude).U16(g.Height).U8((sbyte)g.TimeZone).U8(g.Daylight)
                .U8(g.Enable).U8(g.HorizonOff).U8(g.Enable != 0 ? 0x01 : 0x00).U16(rise).U16(set);
        }

        #endregion

        #region firmware

        private (int, int) FileInit(int type, long length)
        {
            if (type != 170)
            {
                if (length <= 0 || length > 16 * 1024 * 1024)
                    return (2, ErrFileLen);
                KeepCompleteUpload();
                _fw = new MemoryStream();
                _fwType = type;
                _fwLength = length;
                Say($"firmware upload started: type {type}, {length} bytes");
                return (1, ErrOk);
            }
            if (_fw != null && _fw.Length != _fwLength)
            {
                Say($"firmware upload ended short: {_fw.Length} of {_fwLength} bytes");
                _fw = null;
                return (2, ErrFileLen);
            }
            KeepCompleteUpload();
            return InstallUploads();
        }

        /// <summary>The upload under way, if complete, waits with the others for the EOT or a reset.</summary>
        private void KeepCompleteUpload()
        {
            if (_fw != null && _fw.Length == _fwLength)
                _fwUploads.Add((_fwType, _fw.ToArray()));
            _fw = null;
        }

        /// <summary>Installs the complete uploads in the order they came, each image naming its version.</summary>
        private (int, int) InstallUploads()
        {
            var uploads = _fwUploads.ToList();
            _fwUploads.Clear();
            if (uploads.Count == 0)
                return (2, ErrFileType);
            foreach (var (type, data) in uploads)
            {
                var versions = Regex.Matches(Encoding.ASCII.GetString(data), @"(?<![\d.])\d{1,3}\.\d{1,3}\.\d{1,5}(?![\d.])")
                    .Select(m => m.Value).ToList();
                if (versions.Count == 0)
                    return (2, ErrFileType);
                switch (type)
                {
                    case 0: State.Info.MainFirmware = versions[0]; State.Info.MainFirmwareUpdateCounter++; break;
                    case 1: State.Info.IoFirmware = versions[0]; break;
                    case 2: State.Gateway.Firmware = versions[0]; break;
                    case 16:
                        State.Info.MainFirmware = versions[0];
                        State.Info.MainFirmwareUpdateCounter++;
                        State.Info.IoFirmware = versions.Count > 1 ? versions[1] : State.Info.IoFirmware;
                        break;
                    default: return (2, ErrFileType);
                }
                State.Info.MainFirmwareBuilt = Now;
                AddLog(200);
                Say($"firmware type {type} accepted: {string.Join(", ", versions.Take(2))}");
            }
            return (1, ErrOk);
        }

        private (int, int) FileData(byte[] packet)
        {
            if (_fw == null)
                return (2, ErrFileType);
            if (_fw.Length + packet.Length > _fwLength)
                return (2, ErrFileLen);
            _fw.Write(packet);
            return (1, ErrOk);
        }

        #endregion
    }
}
