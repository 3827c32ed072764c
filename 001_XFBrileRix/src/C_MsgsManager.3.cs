using System;
using XF_BrileRix.Common;

namespace XF_BrileRix
{
	public class C_MsgsManager
	{
        #region ***************************************** Request *****************************************
        #region class C_GetSystemInfo_Request
        public class C_GetSystemInfo_Request : BrilerixTcpMessage
        {
            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;
                Header.packet_id = 0;
                Header.message_id = 15;     // Bit 4 - 8
                Header.flags = "00000000";  // Bit 1 - 3
                Header.message_len = Header.HeaderLengthNetto();
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Header.GetHeader()));
            }
        }
        #endregion
        #region class C_GetDeviceInfo_Request : BrilerixTcpMessage
        public class C_GetDeviceInfo_Request : BrilerixTcpMessage
        {
            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;
                Header.packet_id = 0;
                Header.message_id = 17;     // Bit 4 - 8
                Header.flags = "00000000";  // Bit 1 - 3
                Header.message_len = Header.HeaderLengthNetto();
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Header.GetHeader()));
            }
        }
        #endregion
        #region class C_GetUiInfo_Request : BrilerixTcpMessage
        public class C_GetUiInfo_Request : BrilerixTcpMessage
        {
            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;
                Header.packet_id = 0;
                Header.message_id = 26;     // Bit 4 - 8
                Header.flags = "00000000";  // Bit 1 - 3
                Header.message_len = Header.HeaderLengthNetto();
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Header.GetHeader()));
            }
        }
        #endregion
        #region class C_SetUiInfo_Request : BrilerixTcpMessage
        public class C_SetUiInfo_Request : BrilerixTcpMessage
        {
            public string data_mask = "";
            public string data_buzzer = "";
            public string data_rgb = "";
            public string data_rgb_idle = "";
            public string data_keyboard = "";
            public string data_keyboard_act = "";
            public string data_keyboard_thre = "";
            public string data_bell_thre = "";
            public string data_key_config_LP_MODE = "";
            public string data_key_config_TTD = "";
            public string data_key_config_ATD = "";
            public string data_key_config_DI = "";
            public string data_key_config_TRD = "";
            public string data_key_config_DHT = "";
            public string data_key_config_CHARGE_TIME = "";
            public string data_key_config_PULSE_SCALE = "";
            public string data_key_config_KEY_PRESS_TIME = "";
            
            public int data_mask_len = 2; 
            public int data_buzzer_len = 1;
            public int data_rgb_len = 1;
            public int data_rgb_idle_len = 1;
            public int data_keyboard_len = 1;
            public int data_keyboard_act_len = 1;
            public int data_keyboard_thre_len = 1;
            public int data_bell_thre_len = 1;
            public int data_key_config_LP_MODE_len = 1;
            public int data_key_config_TTD_len = 1;
            public int data_key_config_ATD_len = 1;
            public int data_key_config_DI_len = 1;
            public int data_key_config_TRD_len = 1;
            public int data_key_config_DHT_len = 1;
            public int data_key_config_CHARGE_TIME_len = 1;
            public int data_key_config_PULSE_SCALE_len = 1;
            public int data_key_config_KEY_PRESS_TIME_len = 1;

            public override byte[] MsgRequest()
            {
                data_padding_length = 0;
                Header.packet_type = 0;
                Header.packet_id = 0;
                Header.message_id = 25;     // Bit 4 - 8
                Header.flags = "00000000";  // Bit 1 - 3
                Header.message_len = Header.HeaderLengthNetto() + data_mask_len + data_buzzer_len + data_rgb_len + data_rgb_idle_len + data_keyboard_len + data_keyboard_act_len +
                    data_keyboard_thre_len + data_bell_thre_len + data_key_config_LP_MODE_len + data_key_config_TTD_len + data_key_config_ATD_len + data_key_config_DI_len +
                    data_key_config_TRD_len + data_key_config_DHT_len + data_key_config_CHARGE_TIME_len + data_key_config_PULSE_SCALE_len + data_key_config_KEY_PRESS_TIME_len;
                byte[] data = Rutine.HexStr2ByteArray(Header.GetHeader());   // Add Header
                data = Rutine.Join2ByteArray(data, Rutine.HexStr2ByteArray(data_mask + data_buzzer + data_rgb + data_rgb_idle + data_keyboard + data_keyboard_act +
                    data_keyboard_thre + data_bell_thre + data_key_config_LP_MODE + data_key_config_TTD + data_key_config_ATD + data_key_config_DI + data_key_config_TRD +
                    data_key_config_DHT + data_key_config_CHARGE_TIME + data_key_config_PULSE_SCALE + data_key_config_KEY_PRESS_TIME));
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Rutine.Byte2HexStr(data, 0, data.Length)));
            }
        }
        #endregion
        #region class C_SetSystemInfo_Request : BrilerixTcpMessage
        public class C_SetSystemInfo_Request : BrilerixTcpMessage
        {
            public string data_mask = "";
            public string data_ip = "";
            public string data_port = "";
            public string data_encryption = "";
            public string data_ssid = "";
            public string data_pwd = "";
            public string data_hled = "";
            public string data_sled = "";
            public string data_io_locker = "";
            public string data_io_user = "";
            public string data_key_length = "";
            public string data_bell_io = "";
            public string data_sensor_io = "";
            public string data_admin_IMEI = "";

            public int data_mask_len = 2; 
            public int data_ip_len = 4;
            public int data_port_len = 2;
            public int data_encryption_len = 1;
            public int data_hled_len = 1;
            public int data_sled_len = 1;
            public int data_io_locker_len = 2;
            public int data_io_user_len = 2;
            public int data_key_len = 1;
            public int data_bell_io_len = 1;
            public int data_sensor_io_len = 1;
            public int data_admin__IMEI_len = 8;
            public override byte[] MsgRequest()
            {
                data_padding_length = 0;
                Header.packet_type = 0;
                Header.packet_id = 0;
                Header.message_id = maxUserNameLength;     // Bit 4 - 8
                Header.flags = "00000000";  // Bit 1 - 3
                string ssid = data_ssid.Trim() + '\0';
                string pwd = data_pwd.Trim() + '\0';
                Header.message_len = Header.HeaderLengthNetto() + data_mask_len + data_ip_len + data_port_len + data_encryption_len + System.Text.Encoding.UTF8.GetBytes(ssid).Length + System.Text.Encoding.UTF8.GetBytes(pwd).Length + data_hled_len + data_sled_len + data_io_locker_len + data_io_user_len + data_key_len + data_bell_io_len + data_sensor_io_len + data_admin__IMEI_len;
                // workaround for missing admin IMEI
                if (string.IsNullOrWhiteSpace(data_admin_IMEI))
                {
                    data_admin_IMEI = "0000000000000000";
                }
                byte[] data = Rutine.HexStr2ByteArray(Header.GetHeader());   // Add Header
                data = Rutine.Join2ByteArray(data, Rutine.HexStr2ByteArray(data_mask + data_ip + data_port + data_encryption));
                data = Rutine.Join2ByteArray(data, System.Text.Encoding.UTF8.GetBytes(ssid));
                data = Rutine.Join2ByteArray(data, System.Text.Encoding.UTF8.GetBytes(pwd));
                data = Rutine.Join2ByteArray(data, Rutine.HexStr2ByteArray(data_hled + data_sled + data_io_locker + data_io_user + data_key_length + data_bell_io + data_sensor_io + data_admin_IMEI));
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Rutine.Byte2HexStr(data, 0, data.Length)));
            }
        }
        #endregion
        #region class C_GetUserAll_Request : BrilerixTcpMessage
        public class C_GetUserAll_Request : BrilerixTcpMessage
        {
            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;
                Header.packet_id = 0;
                Header.message_id = 13;     // Bit 4 - 8
                Header.flags = "00000000";  // Bit 1 - 3
                Header.message_len = Header.HeaderLengthNetto();
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Header.GetHeader()));
            }
        }
        #endregion
        #region class C_GetFingerName_Request : BrilerixTcpMessage
        public class C_GetFingerName_Request : BrilerixTcpMessage
        {
            public string data_userix = "";
            public int data_userix_len = 1;

            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;
                Header.packet_id = 0;
                Header.message_id = 1;     // Bit 4 - 8
                Header.flags = "00000000";  // Bit 1 - 3
                Header.message_len = Header.HeaderLengthNetto() + data_userix_len;
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Header.GetHeader() + data_userix));
            }
        }
        #endregion
        #region class C_SetFingerInfo_Request : BrilerixTcpMessage
        public class C_SetFingerInfo_Request : BrilerixTcpMessage
        {
            private string data_count = "0001";
            public string data_uid = "0000";
            public string data_info_mask = "0000";
            public string data_userix = "00";
            public string data_io = "00";
            public string data_active = "00";
            public string data_timerx = "00";
            public string data_timerx_en = "00";
            public string data_fingerno = "00";

            public int data_count_len = 2;
            public int data_uid_len = 2;
            public int data_info_mask_len = 2;
            public int data_userix_len = 1;
            public int data_io_len = 1;
            public int data_active_len = 1;
            public int data_timerx_len = 1;
            public int data_timerx_en_len = 1;
            public int data_fingerno_len = 1;
            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;
                Header.packet_id = 0;
                Header.message_id = 3;     // Bit 4 - 8
                Header.flags = "00000000";  // Bit 1 - 3
                Header.message_len = Header.HeaderLengthNetto() + data_count_len + data_uid_len + data_info_mask_len + data_userix_len + data_io_len + data_active_len + data_timerx_len + data_timerx_en_len + data_fingerno_len;
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Header.GetHeader() + data_count + data_uid + data_info_mask + data_userix + data_io + data_active + data_timerx + data_timerx_en + data_fingerno));
            }
        }
        #endregion
        #region class C_SetTimerxInfo_Request : BrilerixTcpMessage
        public class C_SetTimerxInfo_Request : BrilerixTcpMessage
        {
            public string data_mask = "0001";
            public string data_timerx = "00";
            public string data_name = "";
            public string data_tstart = "0000D2EF"; 
            public string data_tend = "0000DF12";
            public string data_ttype = "00";
            public string data_mday = "7F";
            public string data_io = "00";
            private int data_name_len = 0;

            public int data_mask_len = 2;
            public int data_timerx_len = 1;
            public int data_tstart_len = 4;
            public int data_tend_len = 4;
            public int data_ttype_len = 1;
            public int data_mday_len = 1;
            public int data_io_len = 1;
            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;
                Header.packet_id = 0;
                Header.message_id = 6;     // Bit 4 - 8
                Header.flags = "00000000";  // Bit 1 - 3
                string name = data_name.Trim() + '\0';
                data_name_len = System.Text.Encoding.UTF8.GetBytes(name).Length;
                Header.message_len = Header.HeaderLengthNetto() + data_mask_len + data_timerx_len + data_name_len + data_tstart_len + data_tend_len + data_ttype_len + data_mday_len + data_io_len;
                byte[] data = Rutine.HexStr2ByteArray(Header.GetHeader() + data_mask + data_timerx);   // Add Header
                data = Rutine.Join2ByteArray(data, System.Text.Encoding.UTF8.GetBytes(name));
                data = Rutine.Join2ByteArray(data, Rutine.HexStr2ByteArray(data_tstart + data_tend + data_ttype + data_mday + data_io));
                data = Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Rutine.Byte2HexStr(data, 0, data.Length)));
                return data;
            }
        }
        #endregion
        #region class C_SetMQTTInfo_Request : BrilerixTcpMessage
        public class C_SetMQTTInfo_Request : BrilerixTcpMessage
        {
            public string data_mask = "";
            public string data_user_name = "";
            public string data_user_pwd = "";
            public string data_port = "";
            public string data_server = "";
            public string data_client_id = "";
            public string data_user_status = "";
            public string data_encryption_f = "";
            public string data_encryption_u = "";

            public int data_user_name_len;
            public int data_user_pwd_len;
            public int data_server_len;
            public int data_client_id_len;

            public int data_mask_len = 2;
            public int data_port_len = 2;
            public int data_user_status_len = 1;
            public int data_encryption_f_len = 1;
            public int data_encryption_u_len = 1;

            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;   // PC-Sender = 0
                Header.bus_no = 4;
                Header.packet_id = 0;
                Header.message_id = 40;     // Bit 4 - 8
                Header.flags = "00000000";  // Bit 1 - 3
                string user_name = data_user_name.Trim() + '\0';
                data_user_name_len =System.Text.Encoding.UTF8.GetBytes(user_name).Length;
                string user_pwd = data_user_pwd.Trim() + '\0';
                data_user_pwd_len = System.Text.Encoding.UTF8.GetBytes(user_pwd).Length;
                string server = data_server.Trim() + '\0';
                data_server_len = System.Text.Encoding.UTF8.GetBytes(server).Length;
                string client_id = data_client_id.Trim() + '\0';
                data_client_id_len = System.Text.Encoding.UTF8.GetBytes(client_id).Length;
                Header.message_len = Header.HeaderLengthNetto() + data_mask_len + data_user_name_len + data_user_pwd_len + data_port_len + data_server_len + data_client_id_len + data_user_status_len + data_encryption_f_len + data_encryption_u_len;

                byte[] data = Rutine.HexStr2ByteArray(Header.GetHeader() + data_mask);   // Add Header
                data = Rutine.Join2ByteArray(data, System.Text.Encoding.UTF8.GetBytes(user_name));
                data = Rutine.Join2ByteArray(data, System.Text.Encoding.UTF8.GetBytes(user_pwd));
                data = Rutine.Join2ByteArray(data, Rutine.HexStr2ByteArray(data_port));
                data = Rutine.Join2ByteArray(data, System.Text.Encoding.UTF8.GetBytes(server));
                data = Rutine.Join2ByteArray(data, System.Text.Encoding.UTF8.GetBytes(client_id));
                data = Rutine.Join2ByteArray(data, Rutine.HexStr2ByteArray(data_user_status));
                data = Rutine.Join2ByteArray(data, Rutine.HexStr2ByteArray(data_encryption_f));
                data = Rutine.Join2ByteArray(data, Rutine.HexStr2ByteArray(data_encryption_u));
                data = Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Rutine.Byte2HexStr(data, 0, data.Length)));
                return data;
            }
        }
        #endregion
        #region class C_SetGatewayInfo_Request : BrilerixTcpMessage
        public class C_SetGatewayInfo_Request : BrilerixTcpMessage
        {
            public string data_mask = "";
            public string data_w_ssid = "";
            public string data_w_pwd = "";
            public string data_connection = "";
            public string data_connect = "";
            public string data_ntp = "";
            public string data_time_relay1;
            public string data_time_relay2;

            public int data_mask_len = 2;
            public int data_w_ssid_len;
            public int data_w_pwd_len;
            public int data_connection_len = 1;
            public int data_connect_len = 1;
            public int data_ntp_len = 1;
            public int data_time_relay1_len = 2;
            public int data_time_relay2_len = 2;
            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;   // PC-Sender = 0
                Header.bus_no = 4;
                Header.packet_id = 0;
                Header.message_id = 42;     // Bit 4 - 8
                Header.flags = "00000000";  // Bit 1 - 3
                string w_ssid = data_w_ssid.Trim() + '\0';
                data_w_ssid_len = System.Text.Encoding.UTF8.GetBytes(w_ssid).Length;
                string w_pwd = data_w_pwd.Trim() + '\0';
                data_w_pwd_len = System.Text.Encoding.UTF8.GetBytes(w_pwd).Length;
                Header.message_len = Header.HeaderLengthNetto() + data_mask_len + data_w_ssid_len + data_w_pwd_len + data_connection_len + data_connect_len + data_ntp_len + data_time_relay1_len + data_time_relay2_len;

                byte[] data = Rutine.HexStr2ByteArray(Header.GetHeader() + data_mask);   // Add Header
                data = Rutine.Join2ByteArray(data, System.Text.Encoding.UTF8.GetBytes(w_ssid));
                data = Rutine.Join2ByteArray(data, System.Text.Encoding.UTF8.GetBytes(w_pwd));
                data = Rutine.Join2ByteArray(data, Rutine.HexStr2ByteArray(data_connection + data_connect + data_ntp + data_time_relay1 + data_time_relay2));
                data = Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Rutine.Byte2HexStr(data, 0, data.Length)));
                return data;
            }
        }
        #endregion
        #region class C_GetMotorHandleInfo_Request : BrilerixTcpMessage
        public class C_GetMotorHandleInfo_Request : BrilerixTcpMessage
        {
            public int data_padding_len = 1;

            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;
                Header.packet_id = 0;
                Header.message_id = 45;     // Bit 4 - 8
                Header.bus_no = 0;
                Header.flags = "00000000";  // Bit 1 - 3
                Header.message_len = Header.HeaderLengthNetto();
                byte[] data = Rutine.HexStr2ByteArray(Header.GetHeader());
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Rutine.Byte2HexStr(data, 0, data.Length)));
            }
        }
        #endregion
        #region class C_SetMotorHandleInfo_Request : BrilerixTcpMessage
        public class C_SetMotorHandleInfo_Request : BrilerixTcpMessage
        {
            public string data_mask = "";
            public string data_led1 = "";
            public string data_led2 = "";
            public string data_m_steps = "";
            public string data_close_offset = "";
            public string data_close_delay_ms = "";

            public int data_padding_len;

            public int data_mask_len = 2;
            public int data_led_len1 = 1;
            public int data_led_len2 = 1;
            public int data_m_steps_len = 1;
            public int data_close_offset_len = 1;
            public int data_close_delay_ms_len = 2;
            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;
                Header.packet_id = 0;
                Header.message_id = 44;     // Bit 4 - 8
                Header.flags = "00000000";  // Bit 1 - 3
                Header.bus_no = 0;
                Header.message_len = Header.HeaderLengthNetto() + data_mask_len + data_led_len1 + data_led_len2 + data_m_steps_len + data_close_offset_len + data_close_delay_ms_len + data_padding_len;
                byte[] data = Rutine.HexStr2ByteArray(Header.GetHeader() + data_mask);   // Add Header
                data = Rutine.Join2ByteArray(data, Rutine.HexStr2ByteArray(data_led1));
                data = Rutine.Join2ByteArray(data, Rutine.HexStr2ByteArray(data_led2));
                data = Rutine.Join2ByteArray(data, Rutine.HexStr2ByteArray(data_m_steps));
                data = Rutine.Join2ByteArray(data, Rutine.HexStr2ByteArray(data_close_offset));
                data = Rutine.Join2ByteArray(data, Rutine.HexStr2ByteArray(data_close_delay_ms));
                data = Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Rutine.Byte2HexStr(data, 0, data.Length)));
                return data;
            }
        }
        #endregion
        #region class C_SetTimerxNew_Request : BrilerixTcpMessage
        public class C_SetTimerxNew_Request : BrilerixTcpMessage
        {
            public string data_name = "";
            public string data_tstart = "0000D2EF";
            public string data_tend = "0000DF12";
            public string data_ttype = "00";
            public string data_mday = "7F";
            public string data_io = "00";
            private int data_name_len = 0;

            public int data_tstart_len = 4;
            public int data_tend_len = 4;
            public int data_ttype_len = 1;
            public int data_mday_len = 1;
            public int data_io_len = 1;
            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;
                Header.packet_id = 0;
                Header.message_id = 18;     // Bit 4 - 8
                Header.flags = "00000000";  // Bit 1 - 3
                string name = data_name.Trim() + '\0';
                data_name_len = System.Text.Encoding.UTF8.GetBytes(name).Length;
                Header.message_len = Header.HeaderLengthNetto() + data_name_len + data_tstart_len + data_tend_len + data_ttype_len + data_mday_len + data_io_len;
                byte[] data = Rutine.HexStr2ByteArray(Header.GetHeader());   // Add Header
                data = Rutine.Join2ByteArray(data, System.Text.Encoding.UTF8.GetBytes(name));
                data = Rutine.Join2ByteArray(data, Rutine.HexStr2ByteArray(data_tstart + data_tend + data_ttype + data_mday + data_io));
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Rutine.Byte2HexStr(data, 0, data.Length)));
            }
        }
        #endregion
        #region class C_GetTimerxInfo_Request : BrilerixTcpMessage
        public class C_GetTimerxInfo_Request : BrilerixTcpMessage
        {
            public string data_select = "01";
            public string data_timerx = "00";

            public int data_select_len = 1;
            public int data_timerx_len = 1;
            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;
                Header.packet_id = 0;
                Header.message_id = 7;     // Bit 4 - 8
                Header.flags = "00000000";  // Bit 1 - 3
                Header.message_len = Header.HeaderLengthNetto() + data_select_len + data_timerx_len;
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Header.GetHeader() + data_select + data_timerx));
            }
        }
        #endregion
        #region class C_GetLogData_Request : BrilerixTcpMessage
        public class C_GetLogData_Request : BrilerixTcpMessage
        {
            public string data_log = "00";
            public string data_count = "0000";

            public int data_log_len = 1;
            public int data_count_len = 2;
            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;
                Header.packet_id = 0;
                Header.message_id = 24;     // Bit 4 - 8
                Header.flags = "00000000";  // Bit 1 - 3
                Header.message_len = Header.HeaderLengthNetto() + data_log_len + data_count_len;
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Header.GetHeader() + data_log + data_count));
            }
        }
        #endregion
        #region class C_SetUserName_Request : BrilerixTcpMessage
        public class C_SetUserName_Request : BrilerixTcpMessage
        {
            public string data_cmd = "";
            public string data_user = "";
            public string data_userix = "";

            public int data_cmd_len = 1;
            public int data_userix_len = 1;

            private int data_user_len = 0;
            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;
                Header.packet_id = 0;
                Header.message_id = 12;
                Header.flags = "00000000";
                string user = data_user.Trim() + '\0';
                data_user_len = System.Text.Encoding.UTF8.GetBytes(user).Length;
                Header.message_len = Header.HeaderLengthNetto() + data_cmd_len + data_userix_len + data_user_len;
                byte[] data = Rutine.HexStr2ByteArray(Header.GetHeader() + data_cmd);   // Add Header
                data = Rutine.Join2ByteArray(data, System.Text.Encoding.UTF8.GetBytes(user));
                data = Rutine.Join2ByteArray(data, Rutine.HexStr2ByteArray(data_userix));
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Rutine.Byte2HexStr(data, 0, data.Length)));
            }
        }
        #endregion
        #region class C_FileDownloadInt_Request : BrilerixTcpMessage
        public class C_FileDownloadInt_Request : BrilerixTcpMessage
        {
            public string data_cmd = "00";
            public string data_len = "";

            public int data_cmd_len = 1;
            public int data_len_len = 4;
            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;
                Header.packet_id = 0;
                Header.message_id = 136;     // Bit 4 - 8
                Header.flags = "00000000";  // Bit 1 - 3
                Header.message_len = Header.HeaderLengthNetto() + data_cmd_len + data_len_len;
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Header.GetHeader() + data_cmd + data_len));
            }
        }
        #endregion
        #region class C_FileDownloadData_Request : BrilerixTcpMessage
        public class C_FileDownloadData_Request : BrilerixTcpMessage
        {
            public byte[] cPacket;
            public int packetNo;
            private string data_data = "";
            public int data_data_len = 1;
            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;
                Header.packet_id = 0;
                Header.message_id = 137;     // Bit 4 - 8
                Header.flags = "00000000";  // Bit 1 - 3
                data_data = Rutine.Byte2HexStr(cPacket, 0, cPacket.Length);
                Header.packet_id = packetNo;
                data_data_len = cPacket.Length;
                Header.message_len = Header.HeaderLengthNetto() + data_data_len;
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Header.GetHeader() + data_data));
            }
        }
        #endregion
        #region class C_GetSystemState_Request : BrilerixTcpMessage
        public class C_GetSystemState_Request : BrilerixTcpMessage
        {
            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;
                Header.packet_id = 0;
                Header.message_id = 19;      // Bit 4 - 8
                Header.flags = "00000000";   // Bit 1 - 3
                Header.message_len = Header.HeaderLengthNetto();
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Header.GetHeader()));
            }
        }
        #endregion
        #region class C_SetIORelay_Request : BrilerixTcpMessage
        public class C_SetIORelay_Request : BrilerixTcpMessage
        {
            public string data_relay = "";
            public string data_state = "";
            public string data_sync_cnt = "";
            public string data_id_0 = "";
            public string data_id_1 = "";

            public int data_relay_len = 2;
            public int data_state_len = 2;
            public int data_sync_cnt_len = 4;
            public int data_id_0_len = 4;
            public int data_id_1_len = 4;
            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;
                Header.packet_id = 0;
                Header.message_id = 29;      // Bit 4 - 8
                Header.flags = "00000000";   // Bit 1 - 3
                Header.message_len = Header.HeaderLengthNetto() + data_relay_len + data_state_len + data_sync_cnt_len + data_id_0_len + data_id_1_len;
                byte[] data = Rutine.HexStr2ByteArray(Header.GetHeader());   // Add Header
                data = Rutine.Join2ByteArray(data, Rutine.HexStr2ByteArray(data_relay + data_state + data_sync_cnt + data_id_0 + data_id_1));
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Rutine.Byte2HexStr(data, 0, data.Length)));
            }
        }
        #endregion
        #region class C_SetLoginInfo_Request : BrilerixTcpMessage
        public class C_SetLoginInfo_Request : BrilerixTcpMessage
        {
            public string data_id_0 = "";
            public string data_id_1 = "";
            public string data_id_reserved = "";
            public string data_login_cnt = "";

            public int data_id_reserved_len = 4;
            public int data_login_cnt_len = 4;
            public int data_id_0_len = 4;
            public int data_id_1_len = 4;
            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;
                Header.packet_id = 0;
                Header.message_id = 30;      // Bit 4 - 8
                Header.flags = "00000000";   // Bit 1 - 3
                Header.message_len = Header.HeaderLengthNetto() + data_id_0_len + data_id_1_len + data_id_reserved_len + data_login_cnt_len;
                byte[] data = Rutine.HexStr2ByteArray(Header.GetHeader());   // Add Header
                data = Rutine.Join2ByteArray(data, Rutine.HexStr2ByteArray(data_id_0 + data_id_1 + data_id_reserved + data_login_cnt));
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Rutine.Byte2HexStr(data, 0, data.Length)));
            }
        }
        #endregion
        #region class C_GetRLoginAccess_Request : BrilerixTcpMessage
        public class C_GetRLoginAccess_Request : BrilerixTcpMessage
        {
            public string data_ruser = "00";
            public string data_rtask = "00";
            public string data_reserved1 = "00000000";
            public string data_reserved2 = "00000000";

            public int data_ruser_len = 1;
            public int data_rtask_len = 1;
            public int data_reserved1_len = 4;
            public int data_reserved2_len = 4;
            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;
                Header.packet_id = 0;
                Header.message_id = 35;      // Bit 4 - 8
                Header.flags = "00000000";   // Bit 1 - 3
                Header.message_len = Header.HeaderLengthNetto() + data_ruser_len + data_rtask_len + data_reserved1_len + data_reserved2_len;
                byte[] data = Rutine.HexStr2ByteArray(Header.GetHeader());   // Add Header
                data = Rutine.Join2ByteArray(data, Rutine.HexStr2ByteArray(data_ruser + data_rtask + data_reserved1 + data_reserved2));
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Rutine.Byte2HexStr(data, 0, data.Length)));
            }
        }
        #endregion
        #region class C_SetRLoginTask_Request : BrilerixTcpMessage
        public class C_SetRLoginTask_Request : BrilerixTcpMessage
        {
            public string data_exec = "";
            public string data_rtask_code = "";
            public string data_reserved = "";
            public int data_reserved_len = 4;
            public int data_rtask_code_len = 1;
            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;
                Header.packet_id = 0;
                Header.message_id = 36;      // Bit 4 - 8
                Header.flags = "00000000";   // Bit 1 - 3
                Header.message_len = Header.HeaderLengthNetto() + data_rtask_code_len + data_reserved_len + (data_exec.Length / 2);
                byte[] data = Rutine.HexStr2ByteArray(Header.GetHeader());   // Add Header
                data = Rutine.Join2ByteArray(data, Rutine.HexStr2ByteArray(data_rtask_code + data_reserved + data_exec));
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Rutine.Byte2HexStr(data, 0, data.Length)));
            }
        }
        #endregion
        #endregion
    }
}
