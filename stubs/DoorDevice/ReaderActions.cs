// Stands in for the door reader device: what happens at the reader itself (a finger on the
// sensor, a code on the keypad, a phone held to it, the admin finger, cancel) and the system
// state that GET_SYSTEM_STATE reports (enrolment, admin confirmation, reset).
using System.Security.Cryptography;
using System.Text;

namespace DoorDevice
{
    public sealed partial class Reader
    {
        /// <summary>
        /// The current state; states that end something (success, failure, refused, reset) are
        /// reported once, then the reader is back to what it was doing (usually standby).
        /// </summary>
        private (int, int) ReadSystemState()
        {
            CheckTimeout();
            if (_stateQueue.Count > 0)
                return _stateQueue.Dequeue();
            return (_state, 0);
        }

        /// <summary>
        /// Sends a state change on every open link as a GET_SYSTEM_STATE frame of the reader's own
        /// (session 0); inside a request it goes after the reply. False when no link is open.
        /// </summary>
        private bool Report(int state, int ext)
        {
            if (Notify == null)
                return false;
            var frame = Frame.Unsolicited(19, new BodyWriter().U8(1).U8(0).U16(state).U8(ext).ToArray());
            if (_inRequest)
                _pending.Add(frame);
            else
                Notify?.Invoke(frame);
            return true;
        }

        /// <summary>A state that ends something: sent now, or kept for the next GET_SYSTEM_STATE when no link is open.</summary>
        private void Final(int state, int ext)
        {
            if (!Report(state, ext))
                _stateQueue.Enqueue((state, ext));
        }

        /// <summary>Sends what the last request changed (call after its reply is written).</summary>
        public void Flush()
        {
            byte[][] frames;
            lock (_lock)
            {
                frames = _pending.ToArray();
                _pending.Clear();
            }
            foreach (var f in frames)
                Notify?.Invoke(f);
        }

        private void SetState(int state, bool quiet = false)
        {
            _state = state;
            _stateSince = DateTime.UtcNow;
            Say("state " + state);
            if (!quiet)
                Report(state, 0);
        }

        private void Finish(int state, int ext = 0)
        {
            Final(state, ext);
            _afterAdmin = null;
            _fingerTouches = 0;
            SetState(Standby, quiet: true);
        }

        private void CheckTimeout()
        {
            if (_state == Standby || (DateTime.UtcNow - _stateSince).TotalSeconds < State.EnrollTimeoutSeconds)
                return;
            if (_state == AdminRequested)
            {
                AddLog(5);
                Finish(AdminTimeout);
            }
            else
                Finish(LearningTimeout);
        }

        private (int, int) StartEnroll(int kind, int userIx, int fingerNo, int timerIx)
        {
            _stateQueue.Clear();
            if (kind == 0)
            {
                _afterAdmin = null;
                _fingerTouches = 0;
                SetState(Standby);
                Say("enrolment cancelled by the app");
                return (1, ErrOk);
            }
            if (kind > 4)
                return (2, ErrBadParameter);
            if (userIx != 0xFF && User(userIx) == null)
                return (2, ErrUserix);
            if (kind == 1 && State.Fingers.Count >= State.Info.MaxFp)
                return (2, ErrMemFull);
            _enrollKind = kind;
            _enrollUser = userIx;
            _enrollFingerNo = fingerNo;
            _enrollTimer = timerIx;
            _fingerTouches = 0;
            int learn = kind == 2 ? LearnNfc : kind == 3 ? LearnKeycode : LearnFinger;
            if (State.AdminConfirmEnroll)
            {
                _afterAdmin = () => SetState(learn);
                SetState(AdminRequested);
            }
            else
                SetState(learn);
            return (1, ErrOk);
        }

        private (int, int) SetFreeEntrance(int minutes, int io)
        {
            var fe = State.FreeEntrance;
            void Apply()
            {
                bool wasOn = fe.Until > Now;
                fe.Minutes = minutes;
                fe.Io = io;
                fe.Until = minutes > 0 ? Now + minutes * 60L : 0;
                if (minutes > 0 != wasOn)
                    AddLog(minutes > 0 ? 205 : 206);
                Say(minutes > 0 ? $"free entrance on for {minutes} min (io {io:X2})" : "free entrance off");
            }
            if (minutes > 0 && fe.Until <= Now && State.AdminConfirmFreeEntrance)
            {
                _afterAdmin = Apply;
                SetState(AdminRequested);
                Say("free entrance waits for the admin finger");
            }
            else
                Apply();
            return (1, ErrOk);
        }

        /// <summary>Opens the relays in io (DATA_IO bits) and logs it.</summary>
        private void OpenDoor(int io, int userIx, int authId, int source)
        {
            int type = (io & 0x05) == 0x05 ? 12 : (io & 0x01) != 0 ? 10 : (io & 0x04) != 0 ? 11 : (io & 0x30) != 0 ? 14 : 0;
            if (type == 0)
                return;
            if ((io & 0x01) != 0)
                State.Info.CounterMainLock++;
            AddLog(type, userIx, authId, source);
            Say($"door opened (io {io:X2})");
        }

        /// <summary>
        /// GET_RLOGIN_ACCESS: pairing (LEARN_NEW_DEVICE) is DENIED unless the reader is in pairing
        /// mode (`learn`, the admin finger with nothing pending, or NFC enrolment). ADMINISTRATION is
        /// granted to the reader's admin phone (any phone while it has none, which becomes it), the phone id in the
        /// request's two id words as the admin IMEI field holds it; the reply carries the session's
        /// token (a new session is bound to this link). Another phone is DENIED, and the reader asks
        /// for the admin finger, which makes that phone its admin phone. Every reply carries a fresh
        /// challenge for SET_RLOGIN_TASK.
        /// </summary>
        private (int, int) RLoginAccess(int ruser, int task, string phone, BodyWriter w)
        {
            long sysInfo = 0;
            var token = new byte[4];
            Say($"remote login asked: user {ruser}, task {task}");
            if (task == 160)
                sysInfo = Learning ? 0x00000001 : 0x80000000;
            else if (task == 162)
                sysInfo = 0x00000002;
            else if (task == 161 && State.System.AdminImei.Any(c => c != '0') && !State.System.AdminImei.Equals(phone, StringComparison.OrdinalIgnoreCase))
            {
                sysInfo = 0x80000000;
                if (_state != AdminRequested)
                {
                    AddLog(5);
                    _afterAdmin = () => { State.System.AdminImei = phone; Say("admin phone " + phone); };
                    SetState(AdminRequested);
                    Say("administration refused: not the admin phone; the reader waits for the admin finger");
                }
            }
            else if (task == 161 && AdminSessionOpen)
                (sysInfo, token) = (0x00001000, AdminToken);
            else if (task == 161)
            {
                token = AdminToken = RandomNumberGenerator.GetBytes(4);
                _sessionLink = _requestLink;
                if (State.System.AdminImei.All(c => c == '0')) State.System.AdminImei = phone;
            }
            _challenge = RandomNumberGenerator.GetBytes(16);
            w.U32(sysInfo).Bytes(token, 4).Bytes(_challenge);
            return (1, ErrOk);
        }

        private byte[] _challenge;

        private bool Learning => _phoneLearning || _state == LearnNfc;

        /// <summary>
        /// The phone id in SET_RLOGIN_TASK: RC6 with the first 16 bytes of SHA1 of the challenge
        /// (as upper-case hex text), padding 0x80 0x00.. removed.
        /// </summary>
        private string PhoneId(byte[] exec)
        {
            if (_challenge == null || exec.Length == 0 || exec.Length % 16 != 0)
                return Convert.ToHexString(exec);
            var key = SHA1.HashData(Encoding.UTF8.GetBytes(Convert.ToHexString(_challenge))).Take(16).ToArray();
            var plain = Crypto.Rc6Decrypt(exec, key);
            int end = plain.Length;
            while (end > 0 && plain[end - 1] == 0) end--;
            if (end > 0 && plain[end - 1] == 0x80) end--;
            return Encoding.UTF8.GetString(plain, 0, end);
        }

        private (int, int) RLoginTask(int task, byte[] exec)
        {
            string imei = PhoneId(exec);
            var known = State.Phones.FirstOrDefault(x => x.Imei == imei);
            switch (task)
            {
                case 160: // LEARN_NEW_DEVICE: 0 paired, 0x17 paired before, 0xFF not in pairing mode
                    if (!Learning)
                        return (1, 0xFF);
                    _phoneLearning = false;
                    if (known != null)
                        return (1, 0x17);
                    int id = AddPhone(new PhoneRecord { Imei = imei, UserIx = _state == LearnNfc ? _enrollUser : 0xFF,
                        Timerx = _state == LearnNfc ? _enrollTimer : 0xFF }, 1);
                    AddLog(202, 0xFF, id);
                    if (_state == LearnNfc)
                        Finish(NfcSuccess, id);
                    return (1, ErrOk);
                case 161: // ADMINISTRATION: in the session its login opened
                    if (!AdminSessionOpen)
                        return (2, ErrAdminGrant);
                    Say("admin session granted to " + imei);
                    return (1, ErrOk);
                case 162: // DELETE
                    if (known == null)
                        return (2, ErrBadPhone);
                    State.Phones.Remove(known);
                    AddLog(33, known.UserIx, known.Id);
                    return (1, ErrOk);
                default: // a door: for a phone the reader holds and allows; a reader that holds no phone yet opens for any
                    // phone id (logged as no user, no item); an empty id never opens
                    if (imei.Length == 0 || (State.Phones.Count > 0 && !Allowed(known)))
                        return (2, ErrBadPhone);
                    int io = task switch { 0 or 1 => 0x01, 2 => 0x04, 3 => 0x10, 4 => 0x20, 5 => 0x30, _ => 0 };
                    OpenDoor(io, known?.UserIx ?? 0xFF, known?.Id ?? 0xFF, 1);
                    return (1, ErrOk);
            }
        }

        private bool Allowed(AuthRecord a)
        {
            if (a == null || a.Active == 0)
                return false;
            var u = User(a.UserIx);
            return u == null || u.Enabled;
        }

        #region at the reader

        /// <summary>A finger on the sensor: enrols during finger enrolment (admin: as the admin's finger, logging ADD_ADMIN),
        /// else opens for a known finger.</summary>
        public string Finger(int? uid = null, bool admin = false)
        {
            lock (_lock)
            {
                _lastImage = RandomNumberGenerator.GetBytes(256);
                if (_imageRequest != null)
                {
                    _imageLink?.Invoke(_imageRequest.Reply(new BodyWriter().U8(1).U8(0).Bytes(_lastImage).ToArray()));
                    _imageRequest = null;
                }
                if (_state == LearnFinger || _state == NextFinger)
                {
                    if (++_fingerTouches < 2)
                    {
                        SetState(NextFinger);
                        return "finger read once; place it again";
                    }
                    var fp = new FingerRecord
                    {
                        Id = uid ?? FreeId(State.Fingers.Select(x => x.Id), 0),
                        UserIx = _enrollUser, FingerNo = _enrollFingerNo, Timerx = _enrollTimer,
                        TimerxEn = _enrollTimer != 0xFF ? 1 : 0, Role = admin ? 1 : 0,
                    };
                    State.Fingers.RemoveAll(x => x.Id == fp.Id);
                    State.Fingers.Add(fp);
                    AddLog(admin ? 23 : 20, fp.UserIx, fp.Id, 0);
                    Finish(FingerSuccess, fp.Id);
                    return (admin ? "admin finger " : "finger ") + fp.Id + " enrolled";
                }
                if (admin)
                    return "no finger enrolment";
                var known = State.Fingers.FirstOrDefault(x => x.Id == uid);
                if (!Allowed(known))
                {
                    AddLog(known == null ? 80 : 6, known?.UserIx ?? 0xFF, known?.Id ?? 0xFF, 0);
                    return "finger refused";
                }
                AddLog(2, known.UserIx, known.Id, 0);
                OpenDoor(known.Io, known.UserIx, known.Id, 0);
                return "door opened by finger " + known.Id;
            }
        }

        /// <summary>A code typed on the keypad: enrols during keycode enrolment, else opens for a known code.</summary>
        public string Code(string code)
        {
            lock (_lock)
            {
                if (_state == LearnKeycode || (_state == LearnFinger && _enrollKind == 4))
                {
                    var (cmd, _, id) = AddKeycode(new KeycodeRecord { Code = code, UserIx = _enrollUser, Timerx = _enrollTimer,
                        TimerxEn = _enrollTimer != 0xFF ? 1 : 0 }, 0);
                    if (cmd != 1)
                    {
                        Finish(KeycodeFailed);
                        return "keycode refused";
                    }
                    Finish(KeycodeSuccess, id);
                    return "keycode " + id + " enrolled";
                }
                var known = State.Keycodes.FirstOrDefault(x => x.Code == code);
                if (!Allowed(known))
                {
                    AddLog(known == null ? 82 : 8, known?.UserIx ?? 0xFF, known?.Id ?? 0xFF, 0);
                    return "code refused";
                }
                AddLog(4, known.UserIx, known.Id, 0);
                OpenDoor(known.Io, known.UserIx, known.Id, 0);
                return "door opened by keycode " + known.Id;
            }
        }

        /// <summary>A phone held to the reader (NFC): enrols during NFC enrolment, else opens for a known phone.</summary>
        public string Phone(string imei)
        {
            lock (_lock)
            {
                if (_state == LearnNfc || (_state == LearnFinger && _enrollKind == 4))
                {
                    int id = AddPhone(new PhoneRecord { Imei = imei, UserIx = _enrollUser, Timerx = _enrollTimer,
                        TimerxEn = _enrollTimer != 0xFF ? 1 : 0 }, 0);
                    Finish(NfcSuccess, id);
                    return "phone " + id + " enrolled";
                }
                var known = State.Phones.FirstOrDefault(x => x.Imei == imei);
                if (!Allowed(known))
                {
                    AddLog(known == null ? 81 : 7, known?.UserIx ?? 0xFF, known?.Id ?? 0xFF, 0);
                    return "phone refused";
                }
                AddLog(3, known.UserIx, known.Id, 0);
                OpenDoor(known.Io, known.UserIx, known.Id, 0);
                return "door opened by phone " + known.Id;
            }
        }

        /// <summary>The admin finger on the sensor while the reader asks for it.</summary>
        public string AdminConfirm(bool confirm = true)
        {
            lock (_lock)
            {
                if (_state != AdminRequested)
                {
                    _phoneLearning = confirm;
                    return confirm ? "admin mode: the reader waits for a phone to pair" : "nothing waits for the admin";
                }
                var next = _afterAdmin;
                _afterAdmin = null;
                Final(confirm ? AdminConfirmed : AdminRefused, 0);
                AddLog(confirm ? 1 : 5, 0xFF, 0xFF, 0);
                SetState(Standby, quiet: true);
                if (confirm)
                    next?.Invoke();
                return confirm ? "admin confirmed" : "admin refused";
            }
        }

        /// <summary>The enrolment fails at the reader (a bad finger, a code or a phone not read).</summary>
        public string Fail()
        {
            lock (_lock)
            {
                int state = _state == LearnKeycode ? KeycodeFailed : _state == LearnNfc ? NfcFailed
                    : _state == LearnFinger || _state == NextFinger ? FingerFailed : -1;
                if (state < 0)
                    return "no enrolment";
                AddLog(107, _enrollUser, 0xFF, 0);
                Finish(state);
                return "enrolment failed";
            }
        }

        /// <summary>Cancel pressed at the reader; the app shows it as "enrol cancelled" (4).</summary>
        public string Cancel()
        {
            lock (_lock)
            {
                _phoneLearning = false;
                if (_state == Standby)
                    return "nothing to cancel";
                Finish(AdminTimeout);
                return "cancelled";
            }
        }

        /// <summary>The admin puts the reader into phone pairing (GET/SET_RLOGIN LEARN_NEW_DEVICE).</summary>
        public string Learn()
        {
            lock (_lock)
            {
                _phoneLearning = true;
                return "reader waits for a phone to pair";
            }
        }

        /// <summary>The reader's NFC field as a phone reads it: a URI asking to pair (inoa, while the reader waits for
        /// a phone) or to unlock (inoo), with a fresh challenge.</summary>
        public string NfcUri()
        {
            lock (_lock)
            {
                _challenge = RandomNumberGenerator.GetBytes(16);
                return "urn:" + (Learning ? "inoa:" : "inoo:") + Convert.ToHexString(_challenge);
            }
        }

        /// <summary>What the phone wrote into the field (the URI record's payload): c1= its id RC6-encrypted with the
        /// challenge (pairing, as SET_RLOGIN_TASK LEARN_NEW_DEVICE), p1= SHA1 of the challenge and its id (unlock).</summary>
        public string NfcWritten(byte[] payload)
        {
            lock (_lock)
            {
                string body = Encoding.ASCII.GetString(payload, 1, payload.Length - 1);
                if (body.StartsWith("c1="))
                    return RLoginTask(160, Convert.FromHexString(body.Substring(3))).Item2 == ErrOk ? "phone paired over NFC" : "NFC pairing refused";
                if (!body.StartsWith("p1=") || _challenge == null)
                    return "nothing written";
                string challenge = Convert.ToHexString(_challenge);
                var known = State.Phones.FirstOrDefault(x => Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(challenge + x.Imei))) == body.Substring(3));
                return Phone(known?.Imei ?? "");
            }
        }

        public string Dump()
        {
            lock (_lock)
                return State.ToJson();
        }

        #endregion
    }

    /// <summary>Sunrise and sunset (minutes of the local day) for GET_GEO_DATA.</summary>
    internal static class Sun
    {
        public static (int, int) RiseSet(GeoSettings g, DateTime day)
        {
            double lat = g.Latitude / 1e6, lon = g.Longitude / 1e6;
            int n = day.DayOfYear;
            double decl = -23.44 * Math.Cos(2 * Math.PI / 365 * (n + 10)) * Math.PI / 180;
            double b = 2 * Math.PI * (n - 81) / 364;
            double eot = 9.87 * Math.Sin(2 * b) - 7.53 * Math.Cos(b) - 1.5 * Math.Sin(b);
            double cosH = (Math.Sin(-0.833 * Math.PI / 180) - Math.Sin(lat * Math.PI / 180) * Math.Sin(decl))
                / (Math.Cos(lat * Math.PI / 180) * Math.Cos(decl));
            double h = Math.Acos(Math.Clamp(cosH, -1, 1)) * 180 / Math.PI;
            int daylight = g.Daylight != 0 && day >= LastSunday(day.Year, 3) && day < LastSunday(day.Year, 10) ? 1 : 0;
            double noon = 720 - 4 * lon - eot + (g.TimeZone + daylight) * 60;
            return ((int)Math.Round(noon - 4 * h + 1440) % 1440, (int)Math.Round(noon + 4 * h + 1440) % 1440);
        }

        /// <summary>The summer-time season the reader's daylight switch follows: the last Sunday of March to that of October.</summary>
        private static DateTime LastSunday(int year, int month)
        {
            var last = new DateTime(year, month, DateTime.DaysInMonth(year, month));
            return last.AddDays(-(int)last.DayOfWeek);
        }
    }
}
