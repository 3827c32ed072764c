/*
 * Shared protocol vocabulary for the app: enums that name numeric codes for message types, errors,
 * states, field bit masks and internal message ids, plus a few static time constants and a session
 * value. Nothing here encodes or decodes these numbers; it only names them. Many enums reuse the
 * same numbering or bit layout, so a changed number must be checked against its sibling enums.
 * Bit-mask enums keep single low bits for fields and the top 16-bit position, 0x8000, for reset or
 * delete.
 */
// Files import Evbevio's nested enums with `using Evbevio;`: this brings them in everywhere.
global using static XF_BrileRix.Evbevio;
using System;

namespace XF_BrileRix
{
    public class Evbevio
    {
        /// <summary>
        /// Static and writable, so every caller in the process shares one value; it starts at 0 and
        /// nothing in this class changes it.
        /// </summary>
        public static int SessionId = 0;

        /// <summary>
        /// Durations in seconds, held as static fields rather than constants: cWeek = 604800, cDay
        /// = 86400, cHour = 3600 and cMinute = 60, so 2 days 3 hours is 2*cDay + 3*cHour = 180000.
        /// </summary>
        public static int cWeek = 7 * 24 * 60 * 60;
        public static int cDay = 24 * 60 * 60;
        public static int cHour = 60 * 60;
        public static int cMinute = 60;

        public enum APP_STATE : int
        {
            STANDBY = 0,
            REQUEST = 1
        }
        public enum AUTHENTICATION_DEVICE : int
        {
            NONE = 0x00,
            FINGEPRINT = 0x01,
            NFC = 0x02,
            KEYBOARD = 0x03,
        }
        /// <summary>
        /// The low values 0–5 sit apart from 160, 161, 162 and 176, which are 0xA0, 0xA1, 0xA2 and
        /// 0xB0 in hex.
        /// </summary>
        public enum BLE_RTASK
        {
            MAIN_KEYLOCK_OPEN = 0,
            MAIN_KEYLOCK_READY2OPEN = 1,
            RELAY2_OPEN = 2,
            
            GW_RELAY1_OPEN = 3,
            GW_RELAY2_OPEN = 4,
            GW_RELAY1_RELAY2_OPEN = 5,

            LEARN_NEW_DEVICE = 160,
            ADMINISTRATION = 161,
            DELETE = 162,
            DONGLE = 176

        }
        public enum BLE_RUSER
        {
            USER_PHONE = 0x00,
            USER_DONGLE = 0x01,
        }
        /// <summary>
        /// The long base type is needed for DENIED, because 0x80000000 is above int.MaxValue and an
        /// int enum would need an unchecked cast. The values are single bits, so they can be OR'd
        /// and tested with &amp;.
        /// </summary>
        public enum BLE_SYS_INFO : long
        {
            PHONE_ADD_PROGRESS = 0x00000001,
            PHONE_DELETE_PROGRESS = 0x00000002,
            ADMIN_ALREADY_ACTIVE = 0x00001000,
            DENIED = 0x80000000,

        }

        /// <summary>
        /// Numbers are grouped: 1–13 for adapter and pairing, 100–107 for link state, 108–130 for
        /// errors and location, then 200, 800, 850 and 999. Connected 100, Unreachable 101,
        /// Disconnected 102, Connecting 107 and general exception 109 match MqttState and
        /// WifiState, so these numbers mean the same condition in all three.
        /// </summary>
        public enum BTState
        {
            Default = -1,
            BTOn = 1,
            BTParingStarting = 9,
            BTParingSuccess = 10,
            BTParingFailed = 11,
            BTNotPaired = 12,
            BTApiCallFailed = 13,

            BTConnected = 100,
            BTUnreachable = 101,
            BTDisconnected = 102,
            BTConnecting = 107,
            BTConnectStarted = 200,
            BTUnknown = 2,
            BTUnavailable = 3,
            BTUnauthorized = 4,

            BTNoSelectedDevice = 108,
            BTGeneralException = 109,
            BTScanError = 110,
            BTDeviceNotFound = 111,
            BTIORemovedPairingInfo = 112,
            BTLocationIsOff = 120,
            BTLocationIsOn = 130,
            BTScanNewDeviceResults = 800,
            BTRequestWithoutResponse = 850,
            BTOff = 999,
        }

        public enum DATA_ACTIVE
        {
            DISABLED = 0x00,
            ENABLED = 0x01,
        }
        public enum DATA_ASSIGNED
        {
            UNASSIGNED = 0x00,
            ASSIGNED = 0x01,
        }
        
        public enum DATA_CMD
        {
            UNKNOWN = 0x00,
            CONFIRMED = 0x01,
            REJECT = 0x02,

            // FILE_DOWNLOAD_INIT / SET_SYSTEM_INFO replies name the same codes so.
            FAILED = UNKNOWN,
            SUCCESS = CONFIRMED,
            ERROR = REJECT,
            REJECTED = REJECT,
        }

        /// <summary>
        /// The success codes 16 and 17 are 0x10 and 0x11, and the failures 129 and 130 are 0x81 and
        /// 0x82, so every failure here has bit 0x80 set and no other value does.
        /// </summary>
        public enum DATA_ENROLL
        {
            STANDBY = 0,
            WAITING1 = 1,
            WAITING2 = 2,
            WAITING_NEXT = 3,
            NFC_OK = 16,
            FINGER_OK = 17,
            NFC_FAILED = 129,
            FINGER_FAILED = 130,
        }
        /// <summary>
        /// Codes run without gaps from 0x00 to 0x14, with OK as 0, so a value above 0x14 has no
        /// name here.
        /// </summary>
        public enum DATA_ERR
        {
            OK = 0x00,
            USER = 0x01,
            UID = 0x02,
            IMEI = 0x03,
            TIMERX = 0x04,
            IO = 0x05,
            TIMEOUT = 0x06,
            FINGER_ENROLL = 0x07,
            BAD_PARAMETER = 0x08,
            MEM_FULL = 0x09,

            USERIX = 0x0A,
            FINGER_INDEX = 0x0B,
            MEM_WRITE = 0x0C,
            BAD_PHONE = 0x0D,
            MEM_READ = 0x0E,

            PAR_LEN = 0x0F, // parameter leght
            FILE_LEN = 0x10, // file lendth err
            FILE_TYPE = 0x11, // file type err
            FILE_STORAGE = 0x12,

            KEYBOARD_CODE_LEN = 0x13, // keyboard code

            ADMIN_GRANT_ERROR = 0x14,
        }

        public enum DATA_FPC
        {
            STANDBY = 0x00,
            WAITING = 0x01,
            LEARNING = 0x02,
            DELETING = 0x03,
        }
        /// <summary>
        /// Each value is a single bit, so values combine by OR, e.g. USERIX | ACTIVE = 0x0005.
        /// DELETE takes the top bit, 0x8000, far from the low field bits.
        /// </summary>
        public enum DATA_INFO_MASK
        {
            USERIX = 0x0001,
            IO = 0x0002,
            ACTIVE = 0x0004,
            TIMERX = 0x0008,
            TIMERX_EN = 0x0010,
            FINGER_IDX = 0x0020,
            DELETE = 0x8000,
        }
        /// <summary>
        /// LOCKER, RELAY and the two gateway relays are separate bits, so a set of outputs is their
        /// OR, e.g. LOCKER | GATEWAY_RELAY1 = 0x11; NONE, 0, is the empty set.
        /// </summary>
        public enum DATA_IO
        {
            NONE = 0x00,
            LOCKER = 0x01,
            RELAY = 0x04,
            GATEWAY_RELAY1 = 0x10,
            GATEWAY_RELAY2 = 0x20,
        }
        /// <summary>
        /// Apart from USER_FINGER_PHONE at 0, the values 1, 2, 4 and 8 are single bits.
        /// </summary>
        public enum DATA_IO_TIMER
        {
            USER_FINGER_PHONE = 0,
            AUTH = 1,
            DOOR_LED = 2,
            CUSTOM_RELAY = 4,
            FREE_PASS = 8
        }


        /// <summary>
        /// OK is 0 (no bits), GENERAL is 0xffff (all sixteen bits) and EXISTS is the top bit,
        /// 0x8000. The other bits sit in the same positions as in DATA_INFO_MASK: USER matches
        /// USERIX at 0x0001, up to TIMERX_EN at 0x0010.
        /// </summary>
        public enum DATA_KEYINFO_MASK : int
        {
            OK = 0x0000,
            USER = 0x0001,
            IO = 0x0002,
            ACTIVE = 0x0004,
            TIMERX = 0x0008,
            TIMERX_EN = 0x0010,

            EXISTS = 0x8000,
            GENERAL = 0xffff,
        }

        /// <summary>
        /// PARAM_ERR is 0x10000, one bit above the 16-bit range of the other values here. The
        /// unchecked cast leaves it unchanged because it fits in an int.
        /// </summary>
        public enum DATA_MASK_RESPONSE
        {
            OK = 0x0000,
            USER_NOT_EXIST = 0x0001,
            WRONG_IO = 0x0002,
            WRONG_ACTIVE = 0x0004,
            WRONG_TIMERX = 0x0008,
            WRONG_TIMERXEN = 0x0010,

            PHONE_NOT_EXIST = 0x8000,
            PARAM_ERR = unchecked((int)0x10000),
        }

        /// <summary>
        /// Seven single bits from 0x01 to 0x40, so a mask with every day is 0x7F. There is no
        /// [Flags], so ToString on a combined value gives the number rather than names.
        /// </summary>
        public enum DATA_MDAY
        {
            PONEDELJEK = 0x01,
            TOREK = 0x02,
            SREDA = 0x04,
            CETRTEK = 0x08,
            PETEK = 0x10,
            SOBOTA = 0x20,
            NEDELJA = 0x40,
        }

        /// <summary>
        /// [Flags] makes ToString list the set bits by name, so NFC | GATEWAY = 9 prints as "NFC,
        /// GATEWAY". The uint base keeps all 32 bits non-negative.
        /// </summary>
        [Flags]
        public enum DATA_PERIPHERAL : uint
        {
            NONE = 0x00000000,
            NFC = 0x00000001,
            TOUCH = 0x00000002,
            SI_BUS = 0x00000004,
            GATEWAY = 0x00000008,
            MOTOR_HANDLE = 0x00000010
        };

        public enum DATA_ROLE
        {
            USER = 0x00,
            ADMIN = 1,
        }
        public enum DATA_SELECT
        {
            ALL = 0x00,
            UNASSIGNED = 0x01,
            ASSIGNED = 0x02,
        }

        /// <summary>
        /// Shares its numbers with USER_ACTION and DATA_TIMER_CMD: 0 is the delete case, 1 add, 2
        /// rename or update, 3 disable and 4 enable. 0xA0, the bulk delete, sits well clear of the
        /// 0–4 range.
        /// </summary>
        public enum DATA_SET_USER_NAME
        {
            USER_ONLY_DELETE = 0x00,
            ADD = 0x01,
            RENAME = 0x02,
            DISABLE = 0x03,
            ENABLE = 0x04,

            DELETE_ALL = 0xA0, 
        }

        public enum DATA_TIMERX_EN
        {
            UNASSIGNED = 0x00,
            ASSIGNED = 0x01,
        }


        public enum DATA_TIMER_CMD : int
        {
            DELETE = 0x00,
            ADD = 0x01,
            UPDATE = 0x02,
            DISABLE = 0x03,
            ENABLED = 0x04,
        }
        public enum DAYLIGHT : int
        {
            DISABLED = 0x00,
            ENABLED = 0x01,
        }

        public enum DOOR_OPEN_MODE : Int32
        {
            MANUAL = 0x00,
            GEOFENCE = 0x01,
            TOUCH = 0x02,
            FULL_AUTO = 0x03,
        }

        /// <summary>
        /// Values 0 and 2–4 form one sequence, while ADMIN (0x40) and ALWAYS_ON (0x80) stand apart
        /// as high bits. A value with one of them OR'd onto a low value, such as 0x83, has no
        /// single name here.
        /// </summary>
        public enum ENCRYPTION : Int32
        {
            NONE = 0x00,
            WPA_PSK = 0x02,
            WPA2_PSK = 0x03,
            WPA_WPA2_PSK = 0x04,
            ADMIN = 0x40,
            ALWAYS_ON = 0x80,
        }

        /// <summary>
        /// ALL_ENROLL is its own value, 4, not an OR of the kinds 1–3.
        /// </summary>
        public enum ENROLL_REQUEST
        {
            CANCEL_ENROLL = 0,
            FPC_ENROLL = 1,
            NFC_ENROLL = 2,
            KEYCODE_ENROLL = 3,
            ALL_ENROLL = 4
        }


        public enum FAR_LEVEL
        {
            FAR_1_20000 = 0x01,
            FAR_1_50000 = 0x02,
            FAR_1_100000 = 0x03,
            FAR_1_500000 = 0x04
        }
        /// <summary>
        /// Two separate bits, so both together are 0x3.
        /// </summary>
        public enum FAR_MASK
        {
            SECURITY_LEVEL_CHANGING = 0x1,
            SENSOR_COVERAGE_CHANGING = 0x2
        }
        public enum FINGERPRINTS_READ_MODE
        {
            NORMAL = 0,
            COUNT_ONLY = 1,
            LAST_ADDED = 2
        }

        public enum FP_IMAGE
        {
            GET_NEW_IMAGE = 0x00,
            GET_READ_IMAGE = 0x01,
            CANCEL = 0xA5
        }

        public enum GATEWAY_CONNECT
        {
            CANCEL = 0x00,
            CONNECT = 0x01,
            AUTO_MODE = 0x02
        }
        public enum GATEWAY_CONNECTION
        {
            PRIORITY_LAN = 0x00, // LAN ima prednost
            PRIORITY_WIFI = 0x01  // WIFI ima prednost
        }
        public enum GATEWAY_CONNECTION_STATUS
        {
            DISCONNECTED = 0,
            WIFI_CONNECTED = 1,
            CONNECTED = 2,
            UNKNOWN = 0xff,
        }

        public enum GATEWAY_HW_VERSION
        {
            BASIC = 0,
        }

        /// <summary>
        /// The field bits 0x0001–0x0020 are distinct and combine by OR, e.g. DATA_W_SSID |
        /// DATA_W_PWD = 0x0003. DATA_FACTORY_RESET takes the top bit, 0x8000, as in the other
        /// masks.
        /// </summary>
        public enum GATEWAY_MASK
        {
            DATA_W_SSID = 0x0001,
            DATA_W_PWD = 0x0002,
            DATA_CONNECTION = 0x0004,

            DATA_CONNECT = 0x0008,
            DATA_NTP = 0x0010,
            DATA_TIME_RELAY12 = 0x0020,

            DATA_FACTORY_RESET = 0x8000,
        }

        /// <summary>
        /// TOPIC_SUBSCRIPTION is bit 0x80, separate from the 0/1 connection value below it.
        /// </summary>
        public enum GATEWAY_MQTT_STATUS
        {
            DISCONNECTED = 0x00,
            CONNECTED = 0x01,
            TOPIC_SUBSCRIPTION = 0x80
        }
        public enum GATEWAY_NTP
        {
            OFF = 0x00,
            ON = 0x01,
        }

        /// <summary>
        /// In this status, 0 means ERROR and OFF is 3. This differs from GATEWAY_NTP, where 0 is
        /// OFF.
        /// </summary>
        public enum GATEWAY_NTP_STATUS
        {
            ERROR = 0,
            OK = 1,
            SYNC = 2,
            OFF = 3
        }


        /// <summary>
        /// A one-member mask: value &amp; 0xff keeps only the low byte.
        /// </summary>
        public enum GENERIC_USER_MASK
        {
            ID = 0xff,
        }

        /// <summary>
        /// ENABLED_DEFAULT is ENABLED | DEFAULT = 0x01 | 0x80 = 0x81, so DEFAULT is its own bit and
        /// is tested with &amp; 0x80. UNKNOWN (0xff) has that bit and ENABLED set too, so it passes
        /// both tests.
        /// </summary>
        public enum GEOTIMER_STATUS
        {
            DISABLED = 0x00,
            ENABLED = 0x01,
            DEFAULT = 0x80,
            ENABLED_DEFAULT = ENABLED | DEFAULT,
            UNKNOWN = 0xff,
            GEOTIMER_OFF = DISABLED,
            GEOTIMER_APP_ACTIVE = ENABLED,
        }
        /// <summary>
        /// NONE is 0xff, outside the 0–2 run of named sources.
        /// </summary>
        public enum LOG_EVENT_SOURCE
        {
            IO_MODUL = 0,
            APP = 1,
            TIMER = 2,
            NONE = 0xff

        }
        /// <summary>
        /// Numbers are grouped: 1–9 authentication, 10–14 openings, the 20s additions, the 30s
        /// edits and deletions, the 40s enable, I/O and assignment changes, the 50s timers, 60
        /// settings, the 80s failures, the 100s errors and the 200s system events.
        /// </summary>
        public enum LOG_EVENT_TYPE
        {
            ALL = 0,
            AUTH_ADMIN = 1,
            AUTH_FP = 2,
            AUTH_NFC = 3,
            AUTH_KEYCODE = 4,

            AUTH_ADMIN_FAILED = 5,
            AUTH_USER_FP_FAILED = 6,
            AUTH_USER_NFC_FAILED = 7,
            AUTH_USER_KEYCODE_FAILED = 8,

            DEVICE_LOCKED = 9,

            OPEN_MAIN_DOOR = 10,
            OPEN_SECOND_RELAY = 11,
            OPEN_MAINDOOR_SECOND_RELAY = 12,
            OPEN_SENSOR_SIGNAL = 13,
            GATEWAY_RELAY = 14,


            ADD_FP = 20,
            ADD_NFC = 21,
            ADD_KEYCODE = 22,

            ADD_ADMIN = 23,
            ADD_USER = 24,

            EDIT_USERNAME = 30,

            DELETE_USER = 31,
            DELETE_FP = 32,
            DELETE_NFC = 33,
            DELETE_KEYCODE = 34,

            USER_ENABLED = 40,
            USER_DISABLED = 41,

            FP_IO_CHANGED = 42,
            NFC_IO_CHANGED = 43,
            KEYCODE_IO_CHANGED = 44,

            FP_ASSIGN_USER = 45,
            NFC_ASSIGN_USER = 46,
            KEYCODE_ASSIGN_USER = 47,

            TIMER_ADDED = 50,
            TIMER_DELETED = 51,
            TIMER_ENABLED = 52,
            TIMER_DISABLED = 53,
            TIMER_UPDATED = 54,

            SYSTEM_SETTINGS_UPDATE = 60,

            AUTH_FP_FAILED = 80,
            AUTH_NFC_FAILED = 81,
            AUTH_KEYCODE_FAILED = 82,


            ERROR_GENERAL = 101,
            ERROR_IO_MODUL = 102,
            ERROR_MAIN_MODUL = 103,
            ERROR_FP_SENSOR = 104,
            ERROR_PAIRING = 105,
            ADD_ADMIN_ERROR = 106,
            ERROR_FPC_ERROR = 107,
            ERROR_NDEF_ERROR = 108,


            DEVICE_REBOOT = 200,
            FACTORY_RESET = 201,
            PAIRING_SUCCESS = 202,
            WIFI_ENABLED = 203,
            WIFI_DISABLED = 204,
            FREE_ENTRANCE_ON = 205,
            FREE_ENTRANCE_OFF = 206,
            DB_CORRUPTED_FACTORY_RESET = 207,
            BT_ENABLED = 208,
            BT_DISABLED = 209,

        }

        /// <summary>
        /// Android is 1 and iOS is 0, the reverse of PHONE_TYPE, so casting between these two enums
        /// by number swaps the platforms. None is -1.
        /// </summary>
        public enum LOG_EVENT_TYPE_NFC
        {
            None = -1,
            Android = 1,
            iOS = 0,
            BTDongle = 2
        }

        /// <summary>
        /// Every name shared with LOG_EVENT_TYPE has the same number, so an int from that enum
        /// casts to the same name here; the exception is 14 (GATEWAY_RELAY), which has no name
        /// here. The negative values -1 to -13 exist only in this enum, and their names pair an
        /// opening with an authentication kind; casting a non-negative log code can never produce
        /// them.
        /// </summary>
        public enum LOG_EVENT_TYPE_UI : int
        {
            ALL = 0,
            AUTH_ADMIN = 1,
            AUTH_FP = 2,
            AUTH_NFC = 3,
            AUTH_KEYCODE = 4,

            AUTH_ADMIN_FAILED = 5,
            AUTH_USER_FP_FAILED = 6,
            AUTH_USER_NFC_FAILED = 7,
            AUTH_USER_KEYCODE_FAILED = 8,

            DEVICE_LOCKED = 9,

            OPEN_MAIN_DOOR = 10,
            OPEN_SECOND_RELAY = 11,
            OPEN_MAINDOOR_SECOND_RELAY = 12,
            OPEN_SENSOR_SIGNAL = 13,

            OPEN_MAIN_DOOR_AUTH_FP = -1,
            OPEN_MAIN_DOOR_AUTH_NFC = -2,
            OPEN_MAIN_DOOR_AUTH_KEYCODE = -3,

            OPEN_SECOND_RELAY_AUTH_FP = -4,
            OPEN_SECOND_RELAY_AUTH_NFC = -5,
            OPEN_SECOND_RELAY_AUTH_KEYCODE = -6,

            OPEN_MAINDOOR_SECOND_RELAY_AUTH_FP = -7,
            OPEN_MAINDOOR_SECOND_RELAY_AUTH_NFC = -8,
            OPEN_MAINDOOR_SECOND_RELAY_AUTH_KEYCODE = -9,

            GATEWAY_RELAY_AUTH_FP = -10,
            GATEWAY_RELAY_AUTH_NFC = -11,
            GATEWAY_RELAY_AUTH_KEYCODE = -12,

            WIFI_ENABLED_AUTH_FP = -13,

            ADD_FP = 20,
            ADD_NFC = 21,
            ADD_KEYCODE = 22,

            ADD_ADMIN = 23,
            ADD_USER = 24,

            EDIT_USERNAME = 30,

            DELETE_USER = 31,
            DELETE_FP = 32,
            DELETE_NFC = 33,
            DELETE_KEYCODE = 34,

            USER_ENABLED = 40,
            USER_DISABLED = 41,

            FP_IO_CHANGED = 42,
            NFC_IO_CHANGED = 43,
            KEYCODE_IO_CHANGED = 44,

            FP_ASSIGN_USER = 45,
            NFC_ASSIGN_USER = 46,
            KEYCODE_ASSIGN_USER = 47,

            TIMER_ADDED = 50,
            TIMER_DELETED = 51,
            TIMER_ENABLED = 52,
            TIMER_DISABLED = 53,
            TIMER_UPDATED = 54,

            SYSTEM_SETTINGS_UPDATE = 60,

            AUTH_FP_FAILED = 80,
            AUTH_NFC_FAILED = 81,
            AUTH_KEYCODE_FAILED = 82,


            ERROR_GENERAL = 101,
            ERROR_IO_MODUL = 102,
            ERROR_MAIN_MODUL = 103,
            ERROR_FP_SENSOR = 104,
            ERROR_PAIRING = 105,
            ADD_ADMIN_ERROR = 106,
            ERROR_FPC_ERROR = 107,
            ERROR_NDEF_ERROR = 108,


            DEVICE_REBOOT = 200,
            FACTORY_RESET = 201,
            PAIRING_SUCCESS = 202,
            WIFI_ENABLED = 203,
            WIFI_DISABLED = 204,
            FREE_ENTRANCE_ON = 205,
            FREE_ENTRANCE_OFF = 206,
            DB_CORRUPTED_FACTORY_RESET = 207,
            BT_ENABLED = 208,
            BT_DISABLED = 209

        }

        /// <summary>
        /// Each product line has its own high nibble: 0x1, 0x3 or 0x5. Within a line, the _LED
        /// names are even (0x10, 0x12) and each plain name is the next odd number. The FLEX names
        /// add 0x02.
        /// </summary>
        public enum MODELS : int
        {
            UNDEFINED = 0x00,
            MODEL_K_LED = 0x10,
            MODEL_K = 0x11,
            MODEL_K_FLEX_LED = 0x12,
            MODEL_K_FLEX = 0x13,

            MODEL_R_LED = 0x30,
            MODEL_R = 0x31,
            MODEL_R_FLEX_LED = 0x32,
            MODEL_R_FLEX = 0x33,

            MODEL_RS_LED = 0x50,
            MODEL_RS = 0x51,
        }
        public enum MODELS_IO : int
        {
            UNDEFINED = 0x00,
            MODEL_IO_WIFI = 0x10,
            MODEL_IO_WIFI_BELL = 0x11,
            MODEL_IO_BT = 0x12,
            MODEL_IO_BT_v2 = 0x13,

            MODEL_IO_BT_SOLO = 0x20,
        }

        /// <summary>
        /// The same layout as the other field masks: single low bits, with the top bit 0x8000 for
        /// the reset.
        /// </summary>
        public enum MOTOR_HANDLE_MASK
        {
            DATA_LED = 0x0001,
            DATA_M_STEPS = 0x0002,
            RESETVED = 0x0004,
            DATA_CLOSE_OFFSET = 0x0008,
            DATA_CLOSE_DELAY_MS = 0x0010,

            FACTORY_RESET = 0x8000,
        }
        /// <summary>
        /// Bits 0x0001–0x0200 are distinct and combine by OR, e.g. USERNAME | PWD | PORT = 0x0007;
        /// FACTORY_DEFAULT is 0x8000.
        /// </summary>
        public enum MQTT_MASK
        {
            USERNAME = 0x0001,
            PWD = 0x0002,
            PORT = 0x0004,
            SERVER = 0x0008,
            CLIENT_ID = 0x0010,
            GENERATE_CLIENTID = 0x0020,
            GENERATE_KEY = 0x0040,
            USER_STATUS = 0x0080,

            DATA_ENCRYPT_F = 0x0100,
            DATA_ENCRYPT_U = 0x0200,

            FACTORY_DEFAULT = 0x8000,
        }
        public enum MSG_BUS : int
        {
            IO = 0,
            GATEWAY = 4,

        }
        public enum MSG_DIRECTION : int
        {
            REQUEST = 0x00,
            RESPONSE = 0x01
        }
        /// <summary>
        /// The non-negative values run from 0x0000 to 45, plus 0x88 and 0x89. NFC, RAW and
        /// UNDEFINED are negative, so they can never equal any of those codes. SET_UI_INFO is 25
        /// and GET_UI_INFO is 26, the reverse of the order listed.
        /// </summary>
        public enum MSG_TYPE : int
        {
            NFC = -3,
            RAW = -2,
            UNDEFINED = -1,
            GET_FINGER_UID = 0x0000,
            GET_FINGER_NAME = 0x0001,
            GET_FINGER_ALL = 0x0002,
            SET_FINGER_INFO = 0x0003,

            SET_SYS_CLOCK = 0x0004,
            GET_SYS_CLOCK = 0x0005,

            SET_TIMERX_INFO = 0x0006,
            GET_TIMERX_INFO = 0x0007,

            SET_NFC_NEW = 0x0008,
            SET_NFC_INFO = 0x0009,
            GET_NFC_INFO = 10,
            GET_NFC_ALL = 11,

            SET_USER_NAME = 12,
            GET_USER_ALL = 13,

            SET_NEW_ENROLL = 14,
            GET_SYSTEM_INFO = 15,
            SET_SYSTEM_INFO = 16,

            GET_DEVICE_INFO = 17,
            SET_TIMERX_NEW = 18,
            GET_SYSTEM_STATE = 19,

            SET_KEYCODE_NEW = 20,
            SET_KEYCODE_INFO = 21,
            GET_KEYCODE_INFO = 22,
            GET_KEYCODE_ALL = 23,
            GET_LOG_DATA = 24,
            GET_UI_INFO = 26,
            SET_UI_INFO = 25,
            SET_UNLOCKED_ENTRANCE = 27,
            GET_UNLOCKED_ENTRANCE = 28,
            SET_IO_RELAY = 29,
            SET_LOGIN_INFO = 30,
            SET_FP_INFO = 31,
            GET_FP_INFO = 32,
            Get_BT_NOTIFY_USER = 33,
            GET_FP_IMAGE = 34,
            GET_RLOGIN_ACCESS = 35,
            SET_RLOGIN_TASK = 36,
            SET_USER_TIMER_LINK = 37,
            SET_GEO_DATA = 38,
            GET_GEO_DATA = 39,

            SET_MQTT_INFO = 40,
            GET_MQTT_INFO = 41,

            SET_GATEWAY_INFO = 42,
            GET_GATEWAY_INFO = 43,

            SET_MOTOR_HANDLE_INFO = 44,
            GET_MOTOR_HANDLE_INFO = 45,

            FILE_DOWNLOAD_INIT = 0x88,
            FILE_DOWNLOAD_DATA = 0x89,

            Local = -4,
        }

        /// <summary>
        /// Numbers are set by hand and do not follow the listing order; for example,
        /// StopScanBTDevices (30) sits between 21 and 22. A new entry's number must therefore be
        /// checked against the whole list. PacketErrorResponse is -1.
        /// </summary>
        public enum MessageCenterMsgs
        {
            PacketRequest = 0,
            PacketResponse = 1,
            WifiConnectionState = 2,
            TryToConnectWifi = 4,
            ResponsePacketParsed = 5,
            PacketErrorResponse = -1,
            ScanWifiDevices = 6,
            WifiDevicesList = 7,
            ConnectToWifiDevice = 8,
            DisconnectWifi = 9,
            EvbevioWifiConnectorReady = 10,
            NfcState = 11,
            SystemSettingsChanged = 12,
            DeviceInfoChanged = 13,
            StartWIFIManager = 14,
            StopWIFIManager = 15,
            LogDataChanged = 16,
            InitDataLoad = 17,
            FPImageReceived = 18,
            StartBTManager = 19,
            StopBTManager = 20,
            ScanBTDevices = 21,
            StopScanBTDevices = 30,
            BTDevicesList = 22,
            ConnectToBleDevice = 23,
            DisconnectBleDevice = 24,
            BTEvent = 25,
            FPImageCancel = 26,
            MismatchPassOrUsername = 27,
            AdminModeDisabled = 28,
            AdminModeLoggedIn = 29,
            AdminAddingImeiError = 30,
            ServiceOpenMode = 31,
            GeofenceStatus = 32,
            AccelerometerStatus = 33,
            UIStatus = 34,
            GeoDynamicInterval = 35,
            ConnectMqttDevice = 36,
            StartBleMqttBridge = 37,
            DisconnectMqttDevice = 38,
            MuteMqttCommunication = 39,
            UnmuteMqttCommunication = 40,
            StartGeoLocationTracking = 41,
            StopGeoLocationTracking = 42,
            GatewayComError = 43,
            MqttEvent = 44,

            // Names the Android head uses for the same messages: the same value joins sender and receiver.
            ToReader = PacketRequest,
            ReaderRx = PacketResponse,
            ReaderStateChange = WifiConnectionState,
            DescryptBrilerix_OnConnecting = TryToConnectWifi,
            ReaderConnect = ConnectToWifiDevice,
            ReaderDisconnect = DisconnectWifi,
            ReaderScanWiFiClients = ScanWifiDevices,
            ReaderScanWiFiResults = WifiDevicesList,
            ReaderWifiManagerStarted = EvbevioWifiConnectorReady,
            NfcStateChanged = NfcState,
        }
        public enum MqttState
        {
            Default = -1,
            Connected = 100,
            Unreachable = 101,
            Disconnected = 102,
            Connecting = 107,
            GeneralException = 109
        }
        public enum NfcResult
        {
            NfcPaired = 1,
            NfcVerified = 2,
            NfcError = 3,
            NfcVerificationFailed = 4,
            PairWriteSuccess = 5,
            PairWriteError = 6,
            UnlockWriteSuccess = 7,
            UnlockWriteError = 8,
        }
        public enum PHONE_TYPE
        {
            Android = 0,
            iOS = 1,

        }
        /// <summary>
        /// Only Disconnected has an explicit number; the rest count up from it, so Connecting is 2,
        /// Connected 3 and Error 4, and 0 has no name.
        /// </summary>
        public enum ReaderState
        {
            Disconnected = 1,
            Connecting,
            Connected,
            Error

        }

        /// <summary>
        /// This enum and SYSINFO_IO_SENSOR are plain choices, not bits. A combined case has its own
        /// number: USER_RELAY_AND_BELL is 2, while WIFI_BELL | USER_RELAY is only 1.
        /// </summary>
        public enum SYSINFO_IO_BELL : int
        {
            WIFI_BELL = 0x00,
            USER_RELAY = 0x01,
            USER_RELAY_AND_BELL = 0x02,
            DO_NOT_USER = WIFI_BELL,
        }

        public enum SYSINFO_IO_SENSOR : int
        {
            LOCK = 0x00,
            RELAY = 0x01,
            LOCK_AND_RELAY = 0x02,
            WIFI_BELL = 0x03
        }
        /// <summary>
        /// Sixteen single bits. 0x0001–0x1000 are named after settings, 0x2000 and 0x4000 after the
        /// two module resets, and 0x8000 is the factory default. For example, IP | PORT | SSID =
        /// 0x000B, and all bits set is 0xFFFF.
        /// </summary>
        public enum SYSINFO_MASK
        {
            IP = 0x0001,
            PORT = 0x0002,
            ENCRYPTION = 0x0004,
            SSID = 0x0008,
            PWD = 0x0010,
            HLED = 0x0020,
            USER_RELAY_TIME = 0x0040,
            ADMIN_IMEI = 0x0080,
            LOCKER_SIGNAL_TIME = 0x0100,
            SLED = 0x0200,
            KEYCODE_LENGTH = 0x0400,

            IO_BELL_SETTINGS = 0x0800,
            IO_SENSOR_INPUT = 0x1000,

            RESET_MAIN_MODUL = 0x2000,
            RESET_IO_MODUL = 0x4000,
            FACTORY_DEFAULT = 0x8000,
        }


        /// <summary>
        /// Values 0x00–0x0F run in order, then come 0x17 and 0x18. DEVICE_RESET is 0x0100, above
        /// the one-byte range of the rest.
        /// </summary>
        public enum SYS_STATE
        {
            STANDBY = 0x00,
            ADMIN_REQUESTED = 0x01,
            ADMIN_REFUSED = 0x02,
            ADMIN_CONFIRMED = 0x03,
            ADMIN_TIMEOUT = 0x04,
            LEARNING_TIMEOUT = 0x05,
            LEARNING_ACTIVATED_BY_FPC = 0x06,
            LEARNING_ACTIVATED_BY_KEYBOARD = 0x07,
            LEARNING_ACTIVATED_BY_NFC = 0x08,
            FPC_NEXT_FINGER = 0x09,
            FPC_LEARNING_FAILED = 0x0A,
            KEYCODE_LEARNING_FAILED = 0x0B,
            NFC_LEARNING_FAILED = 0x0C,
            FPC_LEARNING_SUCCESS = 0x0D,
            KEYCODE_LEARNING_SUCCESS = 0x0E,
            NFC_LEARNING_SUCCESS = 0x0F,

            DEVICE_RESET = 0x0100,
            LEARNING_CANCELED = 0x17,
            ERROR_AT_LAST_FPC = 0x18,
        }
        /// <summary>
        /// Values 0–3 are choices. BY_ID (3) equals ENABLED | DISABLED numerically, so these values
        /// cannot be combined as flags.
        /// </summary>
        public enum TIMERX_DATASELECT_MASK
        {
            ALL = 0x00,
            ENABLED = 0x01,
            DISABLED = 0x02,
            BY_ID = 0x03,
        }
        /// <summary>
        /// Field bits 0x0001–0x0080 combine by OR, e.g. DATA_TSTART | DATA_TEND = 0x0003; DELETE is
        /// the top bit, 0x8000.
        /// </summary>
        public enum TIMERX_MASK
        {
            DATA_TSTART = 0x0001,
            DATA_TEND = 0x0002,
            DATA_TTYPE = 0x0004,
            DATA_MDAY = 0x0008,
            DATA_IO = 0x0010,
            DISABLED = 0x0020,
            ENABLED = 0x0040,
            NAME = 0x0080,

            DELETE = 0x8000,
        }
        public enum TIMERX_PERIOD
        {
            PERIODIC = 0x00,
            ONCE = 0x01,
        }

        /// <summary>
        /// Unlike DATA_TIMER_CMD, where 1 is ADD and 2 is UPDATE, here UPDATE is 1.
        /// </summary>
        public enum TIMER_TASK
        {
            DELETE = 0x00,
            UPDATE = 0x01
        }


        /// <summary>
        /// Field bits are 0x0001–0x0040 and 0x0100, and action bits are 0x0200, 0x0400 and 0x1000.
        /// The bits 0x0080, 0x0800, 0x2000 and 0x4000 have no name, and the top bit 0x8000 is the
        /// factory default.
        /// </summary>
        public enum UI_INFO
        {
            DATA_BUZZER = 0x0001,
            DATA_RGB_ACT = 0x0002,
            DATA_RGB = 0x0004,
            DATA_KEYBOARD = 0x0008,
            DATA_KEYBOARD_ACT = 0x0010,
            DATA_KEYBOARD_THRE = 0x0020,
            DATA_BELL_THRE = 0x0040,
            DATA_KEY_CONFIG = 0x0100,

            RECALIBRATION = 0x0200,
            KEYBOARD_SOFT_RESET = 0x0400,
            KEYBOARD_FACTORY_DEFAULT_RESET = 0x1000,

            FACTORY_DEAFULT = 0x8000,
        }
        /// <summary>
        /// MAIN_AND_IO_MODULE_FW is 16 (0x10), not the OR of MAIN (0) and IO (1), and EOT is 170
        /// (0xAA).
        /// </summary>
        public enum UPLOAD_TYPE
        {
            MAIN_MODULE_FW = 0,
            IO_MODULE_FW = 1,
            GATEWAY = 2,

            MAIN_AND_IO_MODULE_FW = 16,

            EOT = 170,
        }

        public enum USER_ACTION
        {

            DELETE = 0x00,
            ADD = 0x01,
            UPDATE = 0x02,
            DISABLE = 0x03,
            ENABLE = 0x04,

            DELETE_CASCADE = 0xA0,
        }
        public enum WifiConnectorState
        {
            NotReady = 0,
            Ready = 1,
            Started = 2,
            NoTxData = 3,
        }
        /// <summary>
        /// Adds 103–106 and 108 between the numbers shared with BTState. WifiOff is 999 like BTOff,
        /// but WifiOn is 1000 where BTOn is 1.
        /// </summary>
        public enum WifiState
        {
            Default = -1,
            WifiConnected = 100,
            WifiUnreachable = 101,
            WifiNotConnected = 102,
            WifiNoRouteToHost = 103,
            WifiNetworkSubsystemIsDown = 105,
            WifiNonConnectedSocket = 106,
            WifiConnecting = 107,
            WifiNoSelectedDevice = 108,
            WifiGeneralSocketException = 109,
            WifiOff = 999,
            WifiOn = 1000,

            // Names the Android connector uses, joined to the states ConnectionViewModel reacts to.
            SocketConnected = WifiConnected,
            PingSuccess = WifiConnected,
            OutOfReach = WifiUnreachable,
            ReaderDisconnected = WifiNotConnected,
            Failed2Connect2Reader = WifiNoRouteToHost,
            NoNetwork = WifiNetworkSubsystemIsDown,
            SocketGotNoData = WifiNonConnectedSocket,
            SocketWaitingForConnection = WifiConnecting,
            SocketInProcess = WifiConnecting,
            ReaderNotFound = WifiNoSelectedDevice,
            Undefined = Default,
        }
    }
}

namespace Evbevio.SharedEntities
{
    // Direction of a logged message (FingerprintLog.Direction).
    public enum MessageType
    {
        Request,
        Response,
        Broadcast,
        Progress,
        Raw,
    }
}
