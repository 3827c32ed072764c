using System;
using XF_BrileRix.Common;
using static Evbevio;

namespace XF_BrileRix
{
    public partial class C_MsgsManager
    {

        #region "RESPONSE PARSING"

        public BrilerixResponseMessage ParseResponse(byte[] cResponse)
        {
            C_MsgsHeader msg_header = new C_MsgsHeader();

            try
            {
                if (!msg_header.ParseHeader(cResponse)) throw new Exception("Error parsing message");

                if ((msg_header.packet_type & 1) != 1) throw new Exception("Error parsing message");

                switch (msg_header.message_id)
                {
                    case (int)MSG_TYPE.GET_FINGER_UID:
                        {
                            C_GetFingerUID_Response msgResponse = new C_GetFingerUID_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing GET_FINGER_UID message body");
                            return msgResponse;

                        }
                    case (int)MSG_TYPE.GET_FINGER_NAME:
                        {
                            C_GetFingerName_Response msgResponse = new C_GetFingerName_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing GET_FINGER_NAME message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.GET_FINGER_ALL:
                        {
                            C_GetFingerAll_Response msgResponse = new C_GetFingerAll_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing GET_FINGER_ALL message body");
                            return msgResponse;
                        }
                    case (int)MSG_TYPE.SET_FINGER_INFO:
                        {
                            C_SetFingerInfo_Response msgResponse = new C_SetFingerInfo_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing SET_FINGER_INFO message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.SET_SYS_CLOCK:
                        {
                            C_SetSysClock_Response msgResponse = new C_SetSysClock_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing SET_SYS_CLOCK message body");
                            return msgResponse;
                        }


                    case (int)MSG_TYPE.GET_SYS_CLOCK:
                        {
                            C_GetSysClock_Response msgResponse = new C_GetSysClock_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing GET_SYS_CLOCK message body");
                            return msgResponse;
                        }


                    case (int)MSG_TYPE.SET_TIMERX_INFO:
                        {
                            C_SetTimerxInfo_Response msgResponse = new C_SetTimerxInfo_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing SET_TIMERX_INFO message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.GET_TIMERX_INFO:
                        {
                            C_GetTimerxInfo_Response msgResponse = new C_GetTimerxInfo_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing GET_TIMERX_INFO message body");
                            return msgResponse;
                        }


                    case (int)MSG_TYPE.SET_NFC_NEW:
                        {
                            C_SetNfcNew_Response msgResponse = new C_SetNfcNew_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing SET_NFC_NEW message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.SET_NFC_INFO:
                        {
                            C_SetNfcInfo_Response msgResponse = new C_SetNfcInfo_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing SET_NFC_INFO message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.GET_NFC_INFO:
                        {
                            C_GetNfcInfo_Response msgResponse = new C_GetNfcInfo_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing GET_NFC_INFO message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.GET_NFC_ALL:
                        {
                            C_GetNfcAll_Response msgResponse = new C_GetNfcAll_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing GET_NFC_ALL message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.SET_USER_NAME:
                        {
                            C_SetUserName_Response msgResponse = new C_SetUserName_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing SET_USER_NAME message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.GET_USER_ALL:
                        {
                            C_GetUserAll_Response msgResponse = new C_GetUserAll_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing GET_USER_ALL message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.SET_NEW_ENROLL:
                        {
                            C_SetNewEnroll_Response msgResponse = new C_SetNewEnroll_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing SET_NEW_ENROLL message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.GET_SYSTEM_INFO:
                        {
                            C_GetSystemInfo_Response msgResponse = new C_GetSystemInfo_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing GET_SYSTEM_INFO message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.SET_SYSTEM_INFO:
                        {
                            C_SetSystemInfo_Response msgResponse = new C_SetSystemInfo_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing SET_SYSTEM_INFO message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.GET_DEVICE_INFO:
                        {
                            C_GetDeviceInfo_Response msgResponse = new C_GetDeviceInfo_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing GET_DEVICE_INFO message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.SET_TIMERX_NEW:
                        {
                            C_SetTimerxNew_Response msgResponse = new C_SetTimerxNew_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing SET_TIMERX_NEW message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.GET_SYSTEM_STATE:
                        {
                            C_GetSystemState_Response msgResponse = new C_GetSystemState_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing GET_SYSTEM_STATE message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.SET_KEYCODE_NEW:
                        {
                            C_SetKeyCodeNew_Response msgResponse = new C_SetKeyCodeNew_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing SET_KEYCODE_NEW message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.SET_KEYCODE_INFO:
                        {
                            C_SetKeyCodeInfo_Response msgResponse = new C_SetKeyCodeInfo_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing SET_KEYCODE_INFO message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.GET_KEYCODE_INFO:
                        {
                            C_GetKeyCodeInfo_Response msgResponse = new C_GetKeyCodeInfo_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing GET_KEYCODE_INFO message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.GET_KEYCODE_ALL:
                        {
                            C_GetKeyCodeAll_Response msgResponse = new C_GetKeyCodeAll_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing GET_KEYCODE_ALL message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.GET_LOG_DATA:
                        {
                            C_GetLogData_Response msgResponse = new C_GetLogData_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing GET_LOG_DATA message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.GET_UI_INFO:
                        {
                            C_GetUiInfo_Response msgResponse = new C_GetUiInfo_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing GET_UI_INFO message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.SET_UI_INFO:
                        {
                            C_SetUiInfo_Response msgResponse = new C_SetUiInfo_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing SET_UI_INFO message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.SET_UNLOCKED_ENTRANCE:
                        {
                            C_SetUnlockedEntrance_Response msgResponse = new C_SetUnlockedEntrance_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing SET_UNLOCKED_ENTRANCE message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.GET_UNLOCKED_ENTRANCE:
                        {
                            C_GetUnlockedEntrance_Response msgResponse = new C_GetUnlockedEntrance_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing GET_UNLOCKED_ENTRANCE message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.SET_IO_RELAY:
                        {
                            C_SetIORelay_Response msgResponse = new C_SetIORelay_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing SET_IO_RELAY message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.SET_LOGIN_INFO:
                        {
                            C_SetLoginInfo_Response msgResponse = new C_SetLoginInfo_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing SET LOGIN INFO message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.SET_FP_INFO:
                        {
                            C_SetFpInfo_Response msgResponse = new C_SetFpInfo_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing SET_FP_INFO message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.GET_FP_INFO:
                        {
                            C_GetFpInfo_Response msgResponse = new C_GetFpInfo_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing GET_FP_INFO message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.GET_FP_IMAGE:
                        {
                            C_GetFPImage_Response msgResponse = new C_GetFPImage_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing GET_FP_IMAGE message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.GET_RLOGIN_ACCESS:
                        {
                            C_GetRLoginAccess_Response msgResponse = new C_GetRLoginAccess_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing GET_RLOGIN_ACCESS message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.SET_RLOGIN_TASK:
                        {
                            C_SetRLoginTask_Response msgResponse = new C_SetRLoginTask_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing SET_RLOGIN_TASK message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.SET_USER_TIMERLINK:
                        {
                            C_SetUserTimerLink_Response msgResponse = new C_SetUserTimerLink_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing SET_USER_TIMERLINK message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.SET_GEO_DATA:
                        {
                            C_SetGeoData_Response msgResponse = new C_SetGeoData_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing SET_GEO_DATA message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.GET_GEO_DATA:
                        {
                            C_GetGeoData_Response msgResponse = new C_GetGeoData_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing GET_GEO_DATA message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.SET_MQTT_INFO:
                        {
                            C_SetMQTTInfo_Response msgResponse = new C_SetMQTTInfo_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing SET_MQTT_INFO message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.GET_MQTT_INFO:
                        {
                            C_GetMQTTInfo_Response msgResponse = new C_GetMQTTInfo_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing GET_MQTT_INFO message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.SET_GATEWAY_INFO:
                        {
                            C_SetGatewayInfo_Response msgResponse = new C_SetGatewayInfo_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing SET_GATEWAY_INFO message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.GET_GATEWAY_INFO:
                        {
                            C_GetGatewayInfo_Response msgResponse = new C_GetGatewayInfo_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing GET_GATEWAY_INFO message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.SET_MOTOR_HANDLE_INFO:
                        {
                            C_SetMotorHandleInfo_Response msgResponse = new C_SetMotorHandleInfo_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing SET_MOTOR_HANDLE_INFO message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.GET_MOTOR_HANDLE_INFO:
                        {
                            C_GetMotorHandleInfo_Response msgResponse = new C_GetMotorHandleInfo_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing GET_MOTOR_HANDLE_INFO message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.FILE_DOWNLOAD_INIT:
                        {
                            C_FileDownloadInit_Response msgResponse = new C_FileDownloadInit_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing FILE_DOWNLOAD_INIT  message body");
                            return msgResponse;
                        }

                    case (int)MSG_TYPE.FILE_DOWNLOAD_DATA:
                        {
                            C_FileDownloadData_Response msgResponse = new C_FileDownloadData_Response();
                            msgResponse.Header = msg_header;
                            if (!msgResponse.MsgParse(cResponse, msg_header.SessionID, msg_header.PacketIndex)) throw new Exception("Error parsing FILE_DOWNLOAD_DATA message body");
                            return msgResponse;
                        }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Message parsing general EXCEPTION: ", ex);
            }

            return null;

        }

        public MSG_TYPE GetMsgType(byte[] cMsg)
        {
            C_MsgsHeader msg_header = new C_MsgsHeader();

            try
            {
                if (!msg_header.ParseHeader(cMsg)) throw new Exception("Error parsing message");

                switch (msg_header.message_id)
                {
                    case (int)MSG_TYPE.UNDEFINED:
                        {
                            return MSG_TYPE.UNDEFINED;
                        }
                    case (int)MSG_TYPE.GET_FINGER_UID:
                        {
                            return MSG_TYPE.GET_FINGER_UID;
                        }
                    case (int)MSG_TYPE.GET_FINGER_NAME:
                        {
                            return MSG_TYPE.GET_FINGER_NAME;
                        }
                    case (int)MSG_TYPE.GET_FINGER_ALL:
                        {
                            return MSG_TYPE.GET_FINGER_ALL;
                        }
                    case (int)MSG_TYPE.SET_FINGER_INFO:
                        {
                            return MSG_TYPE.SET_FINGER_INFO;
                        }
                    case (int)MSG_TYPE.SET_SYS_CLOCK:
                        {
                            return MSG_TYPE.SET_SYS_CLOCK;

                        }


                    case (int)MSG_TYPE.GET_SYS_CLOCK:
                        {
                            return MSG_TYPE.GET_SYS_CLOCK;

                        }


                    case (int)MSG_TYPE.SET_TIMERX_INFO:
                        {
                            return MSG_TYPE.SET_TIMERX_INFO;
                        }

                    case (int)MSG_TYPE.GET_TIMERX_INFO:
                        {
                            return MSG_TYPE.GET_TIMERX_INFO;
                        }


                    case (int)MSG_TYPE.SET_NFC_NEW:
                        {
                            return MSG_TYPE.SET_NFC_NEW;
                        }

                    case (int)MSG_TYPE.SET_NFC_INFO:
                        {
                            return MSG_TYPE.SET_NFC_INFO;
                        }

                    case (int)MSG_TYPE.GET_NFC_INFO:
                        {
                            return MSG_TYPE.GET_NFC_INFO;
                        }

                    case (int)MSG_TYPE.GET_NFC_ALL:
                        {
                            return MSG_TYPE.GET_NFC_ALL;
                        }

                    case (int)MSG_TYPE.SET_USER_NAME:
                        {
                            return MSG_TYPE.SET_USER_NAME;
                        }

                    case (int)MSG_TYPE.GET_USER_ALL:
                        {
                            return MSG_TYPE.GET_USER_ALL;
                        }

                    case (int)MSG_TYPE.SET_NEW_ENROLL:
                        {
                            return MSG_TYPE.SET_NEW_ENROLL;
                        }

                    case (int)MSG_TYPE.GET_SYSTEM_INFO:
                        {
                            return MSG_TYPE.GET_SYSTEM_INFO;
                        }

                    case (int)MSG_TYPE.SET_SYSTEM_INFO:
                        {
                            return MSG_TYPE.SET_SYSTEM_INFO;
                        }

                    case (int)MSG_TYPE.GET_DEVICE_INFO:
                        {
                            return MSG_TYPE.GET_DEVICE_INFO;
                        }

                    case (int)MSG_TYPE.SET_TIMERX_NEW:
                        {
                            return MSG_TYPE.SET_TIMERX_NEW;
                        }

                    case (int)MSG_TYPE.GET_SYSTEM_STATE:
                        {
                            return MSG_TYPE.GET_SYSTEM_STATE;
                        }

                    case (int)MSG_TYPE.SET_KEYCODE_NEW:
                        {
                            return MSG_TYPE.SET_KEYCODE_NEW;
                        }

                    case (int)MSG_TYPE.SET_KEYCODE_INFO:
                        {
                            return MSG_TYPE.SET_KEYCODE_INFO;
                        }

                    case (int)MSG_TYPE.GET_KEYCODE_INFO:
                        {
                            return MSG_TYPE.GET_KEYCODE_INFO;
                        }

                    case (int)MSG_TYPE.GET_KEYCODE_ALL:
                        {
                            return MSG_TYPE.GET_KEYCODE_ALL;
                        }

                    case (int)MSG_TYPE.GET_LOG_DATA:
                        {
                            return MSG_TYPE.GET_LOG_DATA;
                        }

                    case (int)MSG_TYPE.GET_UI_INFO:
                        {
                            return MSG_TYPE.GET_UI_INFO;
                        }

                    case (int)MSG_TYPE.SET_UI_INFO:
                        {
                            return MSG_TYPE.SET_UI_INFO;
                        }

                    case (int)MSG_TYPE.SET_UNLOCKED_ENTRANCE:
                        {
                            return MSG_TYPE.SET_UNLOCKED_ENTRANCE;
                        }

                    case (int)MSG_TYPE.GET_UNLOCKED_ENTRANCE:
                        {
                            return MSG_TYPE.GET_UNLOCKED_ENTRANCE;
                        }

                    case (int)MSG_TYPE.SET_IO_RELAY:
                        {
                            return MSG_TYPE.SET_IO_RELAY;
                        }

                    case (int)MSG_TYPE.SET_LOGIN_INFO:
                        {
                            return MSG_TYPE.SET_LOGIN_INFO;
                        }

                    case (int)MSG_TYPE.SET_FP_INFO:
                        {
                            return MSG_TYPE.SET_FP_INFO;
                        }

                    case (int)MSG_TYPE.GET_FP_INFO:
                        {
                            return MSG_TYPE.GET_FP_INFO;
                        }

                    case (int)MSG_TYPE.FILE_DOWNLOAD_INIT:
                        {
                            return MSG_TYPE.FILE_DOWNLOAD_INIT;
                        }

                    case (int)MSG_TYPE.FILE_DOWNLOAD_DATA:
                        {
                            return MSG_TYPE.FILE_DOWNLOAD_DATA;
                        }

                }
            }
            catch (Exception ex)
            {
                throw new Exception("Message parsing general EXCEPTION: ", ex);
            }

            return MSG_TYPE.UNDEFINED;

        }

        #endregion

        #region "HEADER"

        public class C_MsgsHeader
        {
            public int packet_type = 0;
            public int bus_no = 0;
            public int packet_id = 0;
            public int message_id = 0;
            public int message_len = 0;
            public int SessionID { get; set; } = -1;
            public int PacketIndex { get; set; }
            public string flags = "00000000";
            public string reserved = "00000000";

            public int packet_type_len = 2;
            public int packet_id_len = 2;
            public int message_id_len = 2;
            public int message_len_len = 2;
            public int flags_len = 4;
            public int reserved_len = 4;

            public C_MsgsHeader()
            {
                Evbevio.SessionId++;
                this.SessionID = Evbevio.SessionId;
            }

            public int HeaderLength()
            {
                return packet_type_len +
                       packet_id_len +
                       message_id_len +
                       message_len_len +
                       flags_len +
                       reserved_len;
            }

            public int HeaderLengthNetto()
            {
                return message_id_len +
                       message_len_len +
                       flags_len +
                       reserved_len;
            }
            public string GetHeader()
            {
                if (DataController.AdminSessionToken != "")
                {
                    this.flags = DataController.AdminSessionToken;
                }

                this.reserved = Evbevio.SessionId.ToString("x8");

                return (packet_type + bus_no).ToString("X" + (packet_type_len * 2).ToString()) +
                       packet_id.ToString("X" + (packet_id_len * 2).ToString()) +
                       message_id.ToString("X" + (message_id_len * 2).ToString()) +
                       message_len.ToString("X" + (message_len_len * 2).ToString()) +
                       flags +
                       reserved;
            }

            public bool ParseHeader(byte[] cHeader)
            {

                try
                {

                    this.packet_type = int.Parse(Rutine.Byte2HexStr(cHeader, 0, packet_type_len), System.Globalization.NumberStyles.HexNumber);
                    this.packet_id = int.Parse(Rutine.Byte2HexStr(cHeader, packet_type_len, packet_id_len), System.Globalization.NumberStyles.HexNumber);
                    this.message_id = int.Parse(Rutine.Byte2HexStr(cHeader, packet_type_len + packet_id_len, message_id_len), System.Globalization.NumberStyles.HexNumber);
                    this.message_len = int.Parse(Rutine.Byte2HexStr(cHeader, packet_type_len + packet_id_len + message_id_len, message_len_len), System.Globalization.NumberStyles.HexNumber);
                    this.flags = Rutine.Byte2HexStr(cHeader, packet_type_len + packet_id_len + message_id_len + message_len_len, flags_len);
                    this.reserved = Rutine.Byte2HexStr(cHeader, packet_type_len + packet_id_len + message_id_len + message_len_len + flags_len, reserved_len);
                    PacketIndex = Convert.ToInt16(this.reserved.Substring(0, 2), 16);
                    SessionID = Convert.ToInt16(this.reserved.Substring(4, 4), 16);

                    return true;

                }
                catch (Exception ex)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                    return false;
                }
            }
        }

        #endregion

        #region "MESSAGES TYPE"

        //GET_SYS_CLOCK
        public class C_GetSysClock_Request : BrilerixTcpMessage
        {
            public C_GetSysClock_Request(bool pingMsg)
            {
                this.PingMsg = pingMsg;
            }
            public override byte[] MsgRequest()
            {
                this.Header.packet_type = 0;
                this.Header.packet_id = 0;
                this.Header.message_id = 5;
                this.Header.flags = "00000000";
                this.Header.message_len = this.Header.HeaderLengthNetto();
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(this.Header.GetHeader()));
            }
        }

        //SET_SYS_CLOCK
        public class C_SetSysClock_Request : BrilerixTcpMessage
        {
            private string Data_time = "";
            int data_time_len = 8;

            public override byte[] MsgRequest()
            {
                this.Header.packet_type = 0;
                this.Header.packet_id = 0;
                this.Header.message_id = 4;
                this.Header.flags = "00000000";

                this.Data_time = SetCurrentClock();

                this.Header.message_len = this.Header.HeaderLengthNetto() + this.data_time_len;
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(this.Header.GetHeader() +
                                                Data_time));
            }

            private string SetCurrentClock()
            {
                return Rutine.CurrentDateTimeToUnixTimestamp().ToString("X16");
            }
        }

        //GET_FINGER_UID
        public class C_GetFingerUID_Request : BrilerixTcpMessage
        {
            public string data_uid = "";
            public int data_uid_len = 2;

            public override byte[] MsgRequest()
            {
                this.Header.packet_type = 0;
                this.Header.packet_id = 0;
                this.Header.message_id = 0;
                this.Header.flags = "00000000";
                this.Header.message_len = this.Header.HeaderLengthNetto() + data_uid_len;
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(this.Header.GetHeader() + data_uid));
            }
        }

        //GET_FINGER_ALL
        public class C_GetFingerAll_Request : BrilerixTcpMessage
        {
            public string data_select;
            public int data_select_len = 1;

            public override byte[] MsgRequest()
            {
                this.Header.packet_type = 0;
                this.Header.packet_id = 0;
                this.Header.message_id = 2;
                this.Header.flags = "00000000";
                this.Header.message_len = this.Header.HeaderLengthNetto() + data_select_len;
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(this.Header.GetHeader() + data_select));
            }
        }


        //SET_NFC_NEW
        public class C_SetNfcNew_Request : BrilerixTcpMessage
        {
            public string data_imei = "";
            public string data_io = "";
            public string data_active = "";
            public string data_timerx = "";
            public string data_timerx_en = "";
            public string data_userix = "";
            public int data_io_len = 1;
            public int data_imei_len = 16;
            public int data_active_len = 1;
            public int data_timerx_len = 1;
            public int data_timerx_en_len = 1;
            public int data_userix_len = 1;

            public override byte[] MsgRequest()
            {
                this.data_padding_length = 2;

                this.Header.packet_type = 0;
                this.Header.packet_id = 0;
                this.Header.message_id = 8;
                this.Header.flags = "00000000";
                this.Header.message_len = this.Header.HeaderLengthNetto() + data_imei_len + 1 + data_io_len + data_active_len + data_timerx_len + data_timerx_en_len + data_userix_len;

                string _idStationDecimalConcat = data_imei.Trim() + "\0";

                byte[] bytesTemp = Rutine.Join2ByteArray(Rutine.HexStr2ByteArray(this.Header.GetHeader()),
                   System.Text.Encoding.UTF8.GetBytes(_idStationDecimalConcat));

                return Rutine.Join2ByteArray(bytesTemp,
                     Rutine.HexStr2ByteArray(data_io +
                                            data_active +
                                            data_timerx +
                                            data_timerx_en +
                                            data_userix +
                                            GetDataPadding()));
            }

        }

        //SET_NFC_INFO
        public class C_SetNfcInfo_Request : BrilerixTcpMessage
        {
            public string data_phoneix = "";
            public string data_mask = "";
            public string data_userix = "";
            public string data_io = "";
            public string data_active = "";
            public string data_timerx = "";
            public string data_timerx_en = "";
            public string data_phone_type = "";
            public int data_phoneix_len = 1;
            public int data_mask_len = 2;
            public int data_userix_len = 1;
            public int data_io_len = 1;
            public int data_active_len = 1;
            public int data_timerx_len = 1;
            public int data_timerx_en_len = 1;
            public int data_phone_type_len = 1;

            public override byte[] MsgRequest()
            {
                this.data_padding_length = 2;

                this.Header.packet_type = 0;
                this.Header.packet_id = 0;
                this.Header.message_id = 9;
                this.Header.flags = "00000000";
                this.Header.message_len = this.Header.HeaderLengthNetto() + data_phoneix_len + data_mask_len + data_userix_len + data_io_len + data_active_len + data_timerx_len + data_timerx_en_len + data_phone_type_len;

                return Rutine.Join2ByteArray(Rutine.HexStr2ByteArray(this.Header.GetHeader()),
                    Rutine.HexStr2ByteArray(data_phoneix +
                                            data_mask +
                                            data_userix +
                                            data_io +
                                            data_active +
                                            data_timerx +
                                            data_timerx_en +
                                            data_phone_type +
                                            this.data_padding));
            }

        }

        //GET_NFC_INFO
        public class C_GetNfcInfo_Request : BrilerixTcpMessage
        {
            public string data_phoneix = "";
            public int data_phoneix_len = 1;

            public override byte[] MsgRequest()
            {
                this.data_padding_length = 2;

                this.Header.packet_type = 0;
                this.Header.packet_id = 0;
                this.Header.message_id = 10;
                this.Header.flags = "00000000";
                this.Header.message_len = this.Header.HeaderLengthNetto() + data_phoneix_len;
                return Rutine.Join2ByteArray(Rutine.HexStr2ByteArray(this.Header.GetHeader() + data_phoneix),
                                             Rutine.HexStr2ByteArray(GetDataPadding()));
            }
        }

        //GET_NFC_ALL
        public class C_GetNfcAll_Request : BrilerixTcpMessage
        {
            public string data_select = "";
            public int data_select_len = 1;

            public override byte[] MsgRequest()
            {
                this.Header.packet_type = 0;
                this.Header.packet_id = 0;
                this.Header.message_id = 11;
                this.Header.flags = "00000000";
                this.Header.message_len = this.Header.HeaderLengthNetto() + data_select_len;
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(this.Header.GetHeader() + data_select));
            }
        }

        //SET_NEW_ENROLL
        public class C_SetNewEnroll_Request : BrilerixTcpMessage
        {
            public string enroll_data = "";
            public string userix = "";
            public string fingerno = "";
            public string timerix = "";
            public int enroll_data_len = 1;
            public int userix_len = 1;
            public int fingerno_len = 1;
            public int timerix_len = 1;

            public override byte[] MsgRequest()
            {

                this.Header.packet_type = 0;
                this.Header.packet_id = 0;
                this.Header.message_id = 14;
                this.Header.flags = "00000000";
                this.Header.message_len = this.Header.HeaderLengthNetto() + enroll_data_len + userix_len + fingerno_len + timerix_len;

                string _header = this.Header.GetHeader();
                _header = Rutine.DataPaddingString(_header);

                return Rutine.HexStr2ByteArray(_header +
                                             enroll_data +
                                             userix +
                                             fingerno +
                                             timerix);
            }
        }

        #endregion


    }
}
