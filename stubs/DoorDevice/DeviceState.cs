// Stands in for the door reader device: what the reader keeps in its memory, optionally seeded
// from a small JSON file (the same names as below, any subset).
using System.Text.Json;

namespace DoorDevice
{
    /// <summary>
    /// Holds the reader's whole state as plain classes whose public fields carry the defaults, so
    /// that System.Text.Json with IncludeFields set can read a seed file and write it back. Load
    /// returns a default state for a null or empty path. Otherwise it deserializes the file with
    /// case-insensitive names, skipped comments and trailing commas, and fields the file leaves out
    /// keep their initial values. Copy makes an independent deep copy by serializing the state and
    /// reading it back.
    /// </summary>
    public class UserRecord
    {
        public int Id;
        public string Name = "";
        public bool Enabled = true;
    }

    /// <summary>Fields every authentication item (finger, phone, keycode) carries.</summary>
    public class AuthRecord
    {
        public int Id;
        public int UserIx = 0xFF;
        public int Io = 0x01;
        public int Active = 1;
        public int Timerx = 0xFF;
        public int TimerxEn;
    }

    public class FingerRecord : AuthRecord
    {
        public int FingerNo;
        /// <summary>DATA_ROLE: 0 a user's finger, 1 the admin's.</summary>
        public int Role;
    }

    public class PhoneRecord : AuthRecord
    {
        public string Imei = "";
        public int PhoneType;
    }

    public class KeycodeRecord : AuthRecord
    {
        public string Code = "";
    }

    public class TimerRecord
    {
        public int Id;
        public string Name = "";
        public bool Enabled = true;
        public long TStart;
        public long TEnd;
        public int TType;
        public int MDay = 0x7F;
        public int Io;
        public List<int> Users = new List<int>();
    }

    public class LogRecord
    {
        public int Id;
        public int Type;
        public long Time;
        public int UserIx = 0xFF;
        public int AuthId = 0xFF;
        public int Source = 1;
    }

    public class DeviceInfo
    {
        public int Model = 0x31;
        public int ModelHw = 1;
        public int ModelIo = 0x12;
        public int ModelIoHw = 1;
        public int ModelNo = 1;
        public bool ExtraDataFsw = true;
        public int ProtocolVersion = 1;
        public bool FirmwareChecksum = true;
        public string MainFirmware = "1.6.180";
        public int MainFirmwareUpdateCounter = 1;
        public long MainFirmwareBuilt = 1700000000;
        public uint[] MainFirmwareUid = { 0x11111111, 0x22222222, 0x33333333 };
        public string IoFirmware = "1.2.50";
        public long IoFirmwareBuilt = 1700000000;
        public uint[] IoFirmwareUid = { 0x44444444, 0x55555555, 0x66666666 };
        public string BluetoothStack = "5.0";
        public int DataStorage = 1000;
        public int MaxFp = 100;
        public int Fp = 1;
        public string FpSoftware = "9.1";
        public uint Peripheral = 0x01 | 0x08 | 0x10;
        public long CounterMainLock;
        public int Temperature = 24;
    }

    public class SystemSettings
    {
        public string Ip = "192.168.5.1";
        public int Port = 55555;
        public int Encryption = 0x03;
        public int HLed = 50;
        public int SLed = 50;
        public int IoLocker = 3;
        public int IoUser = 3;
        public int KeyLength = 4;
        public int BellIo;
        public int SensorIo;
        public string AdminImei = "0000000000000000";
    }

    public class UiSettings
    {
        /// <summary>buzzer, rgb, rgb_idle, keyboard, keyboard_act, keyboard_thre, bell_thre, LP_MODE,
        /// TTD, ATD, DI, TRD, DHT, CHARGE_TIME, PULSE_SCALE, KEY_PRESS_TIME, in wire order.</summary>
        public int[] Values = { 50, 80, 20, 50, 80, 30, 30, 0, 5, 5, 5, 5, 5, 10, 1, 2 };
    }

    public class GeoSettings
    {
        public int Latitude = 46056946;
        public int Longitude = 14505751;
        public int Height = 295;
        public int TimeZone = 1;
        public int Daylight = 1;
        public int Enable;
        public int HorizonOff;
    }

    public class MotorHandleSettings
    {
        public int Led1 = 50;
        public int Led2 = 50;
        public int MSteps = 10;
        public int CloseOffset = 5;
        public int CloseDelayMs = 1500;
    }

    public class GatewaySettings
    {
        public string Ssid = "";
        public string Password = "";
        public int Connection;
        public int Connect = 2;
        public int Ntp = 1;
        public int Relay1Time = 3;
        public int Relay2Time = 3;
        public string Firmware = "1.0.12";
        public int Model;
        public int Rssi = -55;
    }

    public class MqttSettings
    {
        public string User = "";
        public string Password = "";
        public int Port = 8883;
        public string Server = "mqtt.broker-host.example";
        public string ClientId = "";
        public int UserStatus;
        public int EncryptionF = 0x80;
        public int EncryptionU;
        public string SecretKey = "";
    }

    public class FreeEntrance
    {
        public int Minutes;
        public int Io = 0x01;
        public long Until;
    }

    public class DeviceState
    {
        public string Name = "BRILERIX_0001";
        /// <summary>The Bluetooth address the phone knows the reader by (Android derives the device's id from it).</summary>
        public string Address = "C0:FF:EE:00:00:01";
        /// <summary>How strongly the phone receives the reader's Bluetooth advertisement, in dBm.</summary>
        public int Rssi = -60;
        public string Ssid = "BRILERIX_0001";
        public string Password = "12345678";
        public DeviceInfo Info = new DeviceInfo();
        public SystemSettings System = new SystemSettings();
        public UiSettings Ui = new UiSettings();
        public int FpFar = 2;
        public int FpCoverage = 40;
        public GeoSettings Geo = new GeoSettings();
        public MotorHandleSettings MotorHandle = new MotorHandleSettings();
        public GatewaySettings Gateway = new GatewaySettings();
        public MqttSettings Mqtt = new MqttSettings();
        /// <summary>Reader clock minus this machine's clock, in seconds.</summary>
        public long ClockOffset;
        public List<UserRecord> Users = new List<UserRecord>();
        public List<FingerRecord> Fingers = new List<FingerRecord>();
        public List<PhoneRecord> Phones = new List<PhoneRecord>();
        public List<KeycodeRecord> Keycodes = new List<KeycodeRecord>();
        public List<TimerRecord> Timers = new List<TimerRecord>();
        public FreeEntrance FreeEntrance = new FreeEntrance();
        public List<LogRecord> Log = new List<LogRecord>();
        /// <summary>Free entrance waits for an admin finger at the reader.</summary>
        public bool AdminConfirmFreeEntrance = true;
        /// <summary>Enrolment waits for an admin finger at the reader before it starts.</summary>
        public bool AdminConfirmEnroll;
        public int EnrollTimeoutSeconds = 60;

        private static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            IncludeFields = true,
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
            WriteIndented = true,
        };

        public static DeviceState Load(string path) =>
            string.IsNullOrEmpty(path) ? new DeviceState() : JsonSerializer.Deserialize<DeviceState>(File.ReadAllText(path), Json);

        public string ToJson() => JsonSerializer.Serialize(this, Json);

        public DeviceState Copy() => JsonSerializer.Deserialize<DeviceState>(ToJson(), Json);
    }
}
