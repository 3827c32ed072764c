using System;
using XF_BrileRix.Common;
using Evbevio;
using Newtonsoft.Json;

namespace XF_BrileRix
{
	public partial class C_MsgsManager
	{
		public C_GetSysClock_Request GetSysClockMsg(bool pingMsg)
		{
			C_GetSysClock_Request suReq = new C_GetSysClock_Request(pingMsg);
			return suReq;
		}

		public C_SetSysClock_Request SetSysClockMsg()
		{
			C_SetSysClock_Request ssReq = new C_SetSysClock_Request();
			return ssReq;
		}

		public C_GetDeviceInfo_Request GetDeviceInfoMsg()
		{
			C_GetDeviceInfo_Request suReq2 = new C_GetDeviceInfo_Request();
			return suReq2;
		}

		public C_GetFPImage_Request GetFpImageMsg(FP_IMAGE imageAction)
		{
			return new C_GetFPImage_Request()
			{
				data_image = Rutine.Long2HexStr((int)imageAction, 1),
			};
		}

		public C_FileDownloadInt_Request FileDownloadInitMsg(UPLOAD_TYPE uploadType, long fileLength, MSG_BUS bus)
		{
			return new C_FileDownloadInt_Request
			{
				data_cmd = Rutine.Long2HexStr((int)uploadType, 1),
				data_len = Rutine.Long2HexStr(fileLength, 4),
				Header = { bus_no = (int) bus }
			};
		}

		public C_FileDownloadData_Request FileDownloadData(byte[] packet, int packetNo, MSG_BUS bus)
		{
			var req = new C_FileDownloadData_Request
			{
				packetNo = packetNo,
				cPacket = packet,
				Header = { bus_no = (int)bus},
			};
			return req;
		}

		public C_GetFingerAll_Request	GetFingerAllDMsg(DATA_SELECT data_select)
		{
			C_GetFingerAll_Request getFingerListAllReq = new C_GetFingerAll_Request();
			getFingerListAllReq.data_select = Rutine.Int2HexStr((int)data_select, getFingerListAllReq.data_select_len);
			return getFingerListAllReq;
		}

		public C_GetFingerUID_Request	GetFingerUIDDMsg(int data_uid)
		{
			C_GetFingerUID_Request getFingerListUIDReq = new C_GetFingerUID_Request();
			getFingerListUIDReq.data_uid = Rutine.Int2HexStr(data_uid, getFingerListUIDReq.data_uid_len);
			return getFingerListUIDReq;
		}

		public C_SetNfcNew_Request	SetNfcNewDMsg(string data_imei, int data_io,
			 int data_active, int? data_timerx,
			bool data_timerx_en, int data_userix)
		{
			C_SetNfcNew_Request setNfcNewReq = new C_SetNfcNew_Request
			{
				data_imei = data_imei
			};
			setNfcNewReq.data_io = Rutine.Int2HexStr(data_io, setNfcNewReq.data_io_len);
			setNfcNewReq.data_active = Rutine.Int2HexStr(data_active, setNfcNewReq.data_active_len);
			setNfcNewReq.data_timerx = Rutine.Int2HexStr(data_timerx ?? 0xFF, setNfcNewReq.data_timerx_len);
			setNfcNewReq.data_timerx_en = Rutine.Int2HexStr((data_timerx_en == true && data_timerx != null) ? 1 : 0, setNfcNewReq.data_timerx_en_len);
			setNfcNewReq.data_userix = Rutine.Int2HexStr(data_userix, setNfcNewReq.data_userix_len);
			return setNfcNewReq;
		}

		public C_GetNfcInfo_Request	GetNfcInfoMsg(int phoneix)
		{
			C_GetNfcInfo_Request getNfcInfoReq = new C_GetNfcInfo_Request();
			getNfcInfoReq.data_phoneix = Rutine.Int2HexStr(phoneix, getNfcInfoReq.data_phoneix_len);
			return getNfcInfoReq;
		}

		private const int maxUserNameLength = 16;
		public C_SetUserName_Request SetUserName(USER_ACTION dataCmd, string dataUser, int dataUserix)
		{
			C_SetUserName_Request setRService = new C_SetUserName_Request();
			setRService.data_cmd = Rutine.Int2HexStr((int)dataCmd, setRService.data_cmd_len);
			if (dataUser.Length > maxUserNameLength)
				dataUser = dataUser.Substring(0, maxUserNameLength);
			setRService.data_user = dataUser.Trim();
			setRService.data_userix =Rutine.Int2HexStr(dataUserix, setRService.data_userix_len);
			return setRService;
		}

		public C_GetUserAll_Request GetUserAllMsg()
		{
			C_GetUserAll_Request getUserAllReq = new C_GetUserAll_Request
			{
			};
			return getUserAllReq;
		}

		public C_SetNfcInfo_Request SetNfcInfoMsg(int phoneix, int data_mask, int data_userix, int data_io,
			int data_active, int? data_timerx, bool data_timerx_en, int data_phone_type)
		{
			C_SetNfcInfo_Request setNfcInfoReq = new C_SetNfcInfo_Request();
			setNfcInfoReq.data_phoneix = Rutine.Int2HexStr(phoneix, setNfcInfoReq.data_phoneix_len);
			setNfcInfoReq.data_mask = Rutine.Int2HexStr(data_mask, setNfcInfoReq.data_mask_len);
			setNfcInfoReq.data_userix = Rutine.Int2HexStr(data_userix, setNfcInfoReq.data_userix_len);
			setNfcInfoReq.data_io = Rutine.Int2HexStr(data_io, setNfcInfoReq.data_io_len);
			setNfcInfoReq.data_active = Rutine.Int2HexStr(data_active, setNfcInfoReq.data_active_len);
			setNfcInfoReq.data_timerx = Rutine.Int2HexStr(data_timerx ?? 0xFF, setNfcInfoReq.data_timerx_len);
			setNfcInfoReq.data_timerx_en = Rutine.Int2HexStr((data_timerx_en == true && data_timerx != null) ? 1 : 0, setNfcInfoReq.data_timerx_en_len);
			setNfcInfoReq.data_phone_type = Rutine.Int2HexStr(data_phone_type, setNfcInfoReq.data_phone_type_len);
			return setNfcInfoReq;
		}

		public C_SetKeycodeInfo_Request SetKeyCodeInfoMsg(int kodeix, int data_mask, int data_userix, int data_io,
			int data_active, int? data_timerx, bool data_timerx_en)
		{
			C_SetKeycodeInfo_Request setKeycodeInfo = new C_SetKeycodeInfo_Request();
			setKeycodeInfo.data_kodeix = Rutine.Int2HexStr(kodeix, setKeycodeInfo.data_kodeix_len);
			setKeycodeInfo.data_mask = Rutine.Int2HexStr(data_mask, setKeycodeInfo.data_mask_len);
			setKeycodeInfo.data_userix = Rutine.Int2HexStr(data_userix, setKeycodeInfo.data_userix_len);
			setKeycodeInfo.data_io = Rutine.Int2HexStr(data_io, setKeycodeInfo.data_io_len);
			setKeycodeInfo.data_active = Rutine.Int2HexStr(data_active, setKeycodeInfo.data_active_len);
			setKeycodeInfo.data_timerx = Rutine.Int2HexStr(data_timerx ?? 0xFF, 
				setKeycodeInfo.data_timerx_len);
			setKeycodeInfo.data_timerx_en = Rutine.Int2HexStr((data_timerx_en == true && data_timerx != null) ? 1 : 0, setKeycodeInfo.data_timerx_en_len);
			return setKeycodeInfo;
		}

		public C_SetKeyCodeNew_Request SetKeyCodeNewMsg(string keycode , int data_io, int data_active, int? data_timerx, bool data_timerx_en, int userix)
		{
			C_SetKeyCodeNew_Request setKeyCodeNew = new C_SetKeyCodeNew_Request();
			setKeyCodeNew.data_keycode = keycode;
			setKeyCodeNew.data_io = Rutine.Int2HexStr(data_io, setKeyCodeNew.data_io_len);
			setKeyCodeNew.data_active = Rutine.Int2HexStr(data_active, setKeyCodeNew.data_active_len);
			setKeyCodeNew.data_timerx = Rutine.Int2HexStr(data_timerx ?? 0xFF, setKeyCodeNew.data_timerx_len);
			setKeyCodeNew.data_timerx_en = Rutine.Int2HexStr((data_timerx_en == true && data_timerx != null) ? 1 : 0, setKeyCodeNew.data_timerx_en_len);
			setKeyCodeNew.data_userix = Rutine.Int2HexStr(userix, setKeyCodeNew.data_userix_len);
			return setKeyCodeNew;
		}

		public C_GetKeycodeAll_Request GetKeyCodeAllDMsg(DATA_SELECT data_select)
		{
			C_GetKeycodeAll_Request getKeycodeList = new C_GetKeycodeAll_Request();
			getKeycodeList.data_select = Rutine.Int2HexStr((int)data_select, getKeycodeList.data_select_Length);
			return getKeycodeList;
		}

		public C_GetKeycodeInfo_Request GetKeyCodeInfoMsg(int Kodeix)
		{
			C_GetKeycodeInfo_Request getKeycodeInfo = new C_GetKeycodeInfo_Request();
			getKeycodeInfo.data_keyix = Rutine.Int2HexStr(Kodeix, getKeycodeInfo.data_keyix_len) ;
			return getKeycodeInfo;
		}

		public  C_GetFingerName_Request GetFingerNameMsg(int usersIdx)
		{
			C_GetFingerName_Request	getFingerNameMsg = new C_GetFingerName_Request();
			getFingerNameMsg.data_userix = Rutine.Int2HexStr(usersIdx, getFingerNameMsg.data_userix_len);
			return getFingerNameMsg;
		}

		public C_SetUnlockedEntrance_Request SetUnlockedEntranceMsg(int data_time,int data_io)
		{
			C_SetUnlockedEntrance_Request setUnlockedEntranceMsg = new C_SetUnlockedEntrance_Request();
			setUnlockedEntranceMsg.data_time = Rutine.Int2HexStr(data_time, setUnlockedEntranceMsg.data_time_Length);
			setUnlockedEntranceMsg.data_io = Rutine.Int2HexStr(data_io, setUnlockedEntranceMsg.data_io_Length);
			return setUnlockedEntranceMsg;
		}

		public C_GetUnlockedEntrance_Request GetUnlockedEntranceMsg()
		{
			C_GetUnlockedEntrance_Request getUnlockedEntranceMsg = new C_GetUnlockedEntrance_Request();
			return getUnlockedEntranceMsg;
		}

		// Get all NFC Cards
		public C_GetNfcAll_Request	GetNfcAllMsg(DATA_SELECT data_select)
		{
			C_GetNfcAll_Request getAllNfc = new C_GetNfcAll_Request();
			getAllNfc.data_select = Rutine.Int2HexStr((int)data_select, getAllNfc.data_select_len);
			return getAllNfc;
		}

		public C_SetNewEnroll_Request	SetNewEnrollMsg(ENROLL_REQUEST enroll_data , int userix, int fingerNo, int? timerix)
		{
			C_SetNewEnroll_Request	setEnroll = new C_SetNewEnroll_Request();
			setEnroll.enroll_data = Rutine.Int2HexStr((int)enroll_data, setEnroll.enroll_data_len);
			setEnroll.userix = Rutine.Int2HexStr(userix, setEnroll.userix_len);
			setEnroll.fingerno = Rutine.Int2HexStr(fingerNo, setEnroll.fingerno_len);
			setEnroll.timerix = Rutine.Int2HexStr(timerix ?? 0xFF, setEnroll.timerix_len);

			return setEnroll;
		}

		public C_GetSystemInfo_Request GetSystemInfoMsg()
		{
			C_GetSystemInfo_Request getSi = new C_GetSystemInfo_Request();
			return getSi;
		}

		public C_GetSystemState_Request GetSystemStateMsg()
		{
			C_GetSystemState_Request gsi = new C_GetSystemState_Request();
			return gsi;
		}

		public C_SetSystemInfo_Request SetSystemInfoMsg(int data_mask ,
			string data_ip ,
			int data_port ,
			int data_encryption , string data_ssid, string data_pwd, int data_hled, int data_sled,
			int data_io_locker, int data_io_user, int data_Key_length,
			Evbevio.SYSINFO_IO_BELL bell_io, Evbevio.SYSINFO_IO_SENSOR sensor_io,  string imei)
		{
			C_SetSystemInfo_Request setSi = new C_SetSystemInfo_Request();
			setSi.data_mask = Rutine.Int2HexStr(data_mask, setSi.data_mask_len);
			setSi.data_ip = data_ip;
			setSi.data_port = Rutine.Int2HexStr(data_port, setSi.data_port_len);
			setSi.data_encryption = Rutine.Int2HexStr(data_encryption, setSi.data_encryption_len);
			setSi.data_ssid = data_ssid;
			setSi.data_pwd = data_pwd;
			setSi.data_hled = Rutine.Int2HexStr(data_hled, setSi.data_hled_len);
			setSi.data_sled = Rutine.Int2HexStr(data_sled, setSi.data_sled_len);
			setSi.data_io_locker = Rutine.Int2HexStr(data_io_locker, setSi.data_io_locker_len);
			setSi.data_io_user = Rutine.Int2HexStr(data_io_user, setSi.data_io_user_len);
			setSi.data_key_length = Rutine.Int2HexStr(data_Key_length, setSi.data_key_len);
			setSi.data_bell_io = Rutine.Int2HexStr((int)bell_io, setSi.data_bell_io_len);
			setSi.data_sensor_io = Rutine.Int2HexStr((int)sensor_io, setSi.data_sensor_io_len);
			setSi.data_admin_IMEI = imei;
			return setSi;
		}

		public C_SetFingerInfo_Request SetFingerInfoMsg(int data_uid, int data_info_mask, int data_userix, int data_io,
			int data_active, int? data_timerx, bool data_timerx_en, int data_finger_no)
		{
			C_SetFingerInfo_Request setFinger = new C_SetFingerInfo_Request();
			setFinger.data_uid = Rutine.Int2HexStr(data_uid, setFinger.data_uid_len);
			setFinger.data_info_mask = Rutine.Int2HexStr(data_info_mask, setFinger.data_info_mask_len);
			setFinger.data_userix = Rutine.Int2HexStr(data_userix, setFinger.data_userix_len);
			setFinger.data_io = Rutine.Int2HexStr(data_io, setFinger.data_io_len);
			setFinger.data_active = Rutine.Int2HexStr(data_active, setFinger.data_active_len);
			setFinger.data_timerx = Rutine.Int2HexStr(data_timerx ?? 0xFF, setFinger.data_timerx_len);
			setFinger.data_timerx_en = Rutine.Int2HexStr((data_timerx_en == true && data_timerx != null) ? 1 : 0, setFinger.data_timerx_en_len);
			setFinger.data_fingerno = Rutine.Int2HexStr(data_finger_no, setFinger.data_fingerno_len);
			return setFinger;
		}

		public C_SetTimerxInfo_Request SetTimerxInfoMsg(int data_mask , BrilerixTimer timer)
		{
			C_SetTimerxInfo_Request setTimerxInfo = new C_SetTimerxInfo_Request();
			setTimerxInfo.data_mask = Rutine.Int2HexStr(data_mask, setTimerxInfo.data_mask_len);
			setTimerxInfo.data_timerx = Rutine.Int2HexStr(timer.TimerID, setTimerxInfo.data_timerx_len);
			setTimerxInfo.data_name = timer.Name;
            setTimerxInfo.data_tstart = timer.c_timer.DATA_TSTART;
			setTimerxInfo.data_tend = timer.c_timer.DATA_TEND;
			setTimerxInfo.data_mday = timer.c_timer.DATA_MDAY;
			setTimerxInfo.data_io = timer.Data_IO;
			setTimerxInfo.data_ttype = timer.c_timer.DATA_TYPE;
			return setTimerxInfo;
		}

		public C_SetGatewayInfo_Request SetGatewayInfoMsg(int data_mask , string ssid,
		string pwd, Evbevio.GATEWAY_CONNECTION connection, GATEWAY_CONNECT connect, Evbevio.GATEWAY_NTP ntp, int relay1Time, int relay2Time)
		{
			C_SetGatewayInfo_Request setGatewayInfo = new C_SetGatewayInfo_Request();
			setGatewayInfo.data_mask = Rutine.Int2HexStr(data_mask, setGatewayInfo.data_mask_len);
			setGatewayInfo.data_w_ssid = ssid;
			setGatewayInfo.data_w_pwd = pwd;
			setGatewayInfo.data_connection = Rutine.Int2HexStr((int)connection, setGatewayInfo.data_connection_len);
			setGatewayInfo.data_connect = Rutine.Int2HexStr((int) connect, setGatewayInfo.data_connect_len);
			setGatewayInfo.data_ntp = Rutine.Int2HexStr((int)ntp, setGatewayInfo.data_ntp_len);
			setGatewayInfo.data_time_relay1 = Rutine.Int2HexStr(relay1Time, setGatewayInfo.data_time_relay1_len);
			setGatewayInfo.data_time_relay2 = Rutine.Int2HexStr(relay2Time, setGatewayInfo.data_time_relay2_len);
			return setGatewayInfo;
		}

		public C_SetMQTTInfo_Request SetMQTTInfoMsg(int data_mask, string username, string pwd, string server, int port, 
			string clientId, bool user_status , int data_encryption_f, int data_encryption_u)
		{
			C_SetMQTTInfo_Request setMQTTInfo = new C_SetMQTTInfo_Request();
			setMQTTInfo.data_mask = Rutine.Int2HexStr(data_mask, setMQTTInfo.data_mask_len);
			setMQTTInfo.data_user_name = username;
			setMQTTInfo.data_user_pwd = pwd;
			setMQTTInfo.data_port = Rutine.Int2HexStr(port, setMQTTInfo.data_port_len);
			setMQTTInfo.data_server = server;
			setMQTTInfo.data_client_id = clientId;
			setMQTTInfo.data_user_status = Rutine.Int2HexStr(user_status ? 1:0, setMQTTInfo.data_user_status_len);
			setMQTTInfo.data_encryption_f = Rutine.Int2HexStr(data_encryption_f, setMQTTInfo.data_encryption_f_len);
			setMQTTInfo.data_encryption_u = Rutine.Int2HexStr(data_encryption_u, setMQTTInfo.data_encryption_u_len);
			return setMQTTInfo;
		}

		public C_SetMotorHandleInfo_Request SetMotorHandleInfoMsg(int data_mask, int led1, int led2,
			int m_steps,int close_offset, int close_delay_ms)
		{
			C_SetMotorHandleInfo_Request setMotorHandleInfo = new C_SetMotorHandleInfo_Request();
			setMotorHandleInfo.data_mask = Rutine.Int2HexStr(data_mask, setMotorHandleInfo.data_mask_len);
			setMotorHandleInfo.data_led1 = Rutine.Int2HexStr(led1, setMotorHandleInfo.data_led_len1);
			setMotorHandleInfo.data_led2 = Rutine.Int2HexStr(led2, setMotorHandleInfo.data_led_len2);
			setMotorHandleInfo.data_m_steps = Rutine.Int2HexStr(m_steps, setMotorHandleInfo.data_m_steps_len);
			setMotorHandleInfo.data_close_offset = Rutine.Int2HexStr(close_offset, setMotorHandleInfo.data_close_offset_len);
			setMotorHandleInfo.data_close_delay_ms = Rutine.Int2HexStr(close_delay_ms, setMotorHandleInfo.data_close_delay_ms_len);
			return setMotorHandleInfo;
		}

		public C_GetMotorHandleInfo_Request GetMotorHandleInfoMsg()
		{
			C_GetMotorHandleInfo_Request getMotorHandleInfo = new C_GetMotorHandleInfo_Request();
			return getMotorHandleInfo;
		}

		public C_GetTimerxInfo_Request GetTimerxInfoMsg(TIMERX_DATASELECT_MASK data_select, int data_timerx)
		{
			C_GetTimerxInfo_Request getTimerxInfo = new C_GetTimerxInfo_Request();
			getTimerxInfo.data_select = Rutine.Int2HexStr((int)data_select, getTimerxInfo.data_select_len);
			getTimerxInfo.data_timerx = Rutine.Int2HexStr(data_timerx, getTimerxInfo.data_timerx_len);
			return getTimerxInfo;
		}

		public C_GetLogData_Request GetLogDataMsg(LOG_EVENT_TYPE logEventType = LOG_EVENT_TYPE.ALL, int count=0)
		{
			C_GetLogData_Request getLogData = new C_GetLogData_Request();
			getLogData.data_count = Rutine.Int2HexStr(count, getLogData.data_count_len);
			getLogData.data_log = Rutine.Int2HexStr((int) logEventType, getLogData.data_log_len);
			return getLogData;
		}

		public C_SetTimerxNew_Request SetTimerxNewMsg(BrilerixTimer timer) {
			var setTimerxNew = new C_SetTimerxNew_Request {
				data_name = timer.Name,
				data_tstart = timer.c_timer.DATA_TSTART,
				data_tend = timer.c_timer.DATA_TEND,
				data_ttype = timer.c_timer.DATA_TYPE,
				data_mday = timer.c_timer.DATA_MDAY,
				data_io = timer.Data_IO,
			};
			return setTimerxNew;
		}

		public C_GetUiInfo_Request GetUiInfoMsg()
		{
			C_GetUiInfo_Request getUiInfo = new C_GetUiInfo_Request();
			return getUiInfo;
		}

		public C_GetFpInfo_Request GetFpInfoMsg()
		{
        	C_GetFpInfo_Request getFpInfo = new C_GetFpInfo_Request();
            return getFpInfo;
		}

        public C_SetFpInfo_Request SetFpInfoMsg(FAR_MASK mask, FAR_LEVEL far , int coverage=40)
        {
	        C_SetFpInfo_Request setFpInfo = new C_SetFpInfo_Request();
	        setFpInfo.data_mask = Rutine.Int2HexStr((int) mask, setFpInfo.data_mask_len);
	        setFpInfo.data_far = Rutine.Int2HexStr((int) far, setFpInfo.data_far_len);
	        setFpInfo.data_coverage = Rutine.Int2HexStr(coverage, setFpInfo.data_coverage_len);
	        return setFpInfo;
        }

		public C_SetUiInfo_Request SetUiInfoMsg(int data_mask, int buzzer, int rgb_active , int rgb , 
			int keyboard, int keyboard_active , int keyboard_thre, int bell_thre, int LP_MODE,
			int TTD, int ATD, int DI, int TRD, int DHT, int CHARGE_TIME, int PULSE_SCALE, int KEY_PRESS_TIME)
		{
			C_SetUiInfo_Request setUiInfo = new C_SetUiInfo_Request();
			setUiInfo.data_mask = Rutine.Int2HexStr(data_mask, setUiInfo.data_mask_len);
			setUiInfo.data_buzzer = Rutine.Int2HexStr(buzzer, setUiInfo.data_buzzer_len);
			setUiInfo.data_rgb = Rutine.Int2HexStr(rgb_active, setUiInfo.data_rgb_len);
			setUiInfo.data_rgb_idle = Rutine.Int2HexStr(rgb, setUiInfo.data_rgb_idle_len);
			setUiInfo.data_keyboard = Rutine.Int2HexStr(keyboard, setUiInfo.data_keyboard_len);
			setUiInfo.data_keyboard_act = Rutine.Int2HexStr(keyboard_active, setUiInfo.data_keyboard_act_len);
			setUiInfo.data_keyboard_thre = Rutine.Int2HexStr(keyboard_thre, setUiInfo.data_keyboard_thre_len);
			setUiInfo.data_bell_thre = Rutine.Int2HexStr(bell_thre, setUiInfo.data_bell_thre_len);
			setUiInfo.data_key_config_LP_MODE = Rutine.Int2HexStr(LP_MODE, setUiInfo.data_key_config_LP_MODE_len);
			setUiInfo.data_key_config_TTD = Rutine.Int2HexStr(TTD, setUiInfo.data_key_config_TTD_len);
			setUiInfo.data_key_config_ATD = Rutine.Int2HexStr(ATD, setUiInfo.data_key_config_ATD_len);
			setUiInfo.data_key_config_DI = Rutine.Int2HexStr(DI, setUiInfo.data_key_config_DI_len);
			setUiInfo.data_key_config_TRD = Rutine.Int2HexStr(TRD, setUiInfo.data_key_config_TRD_len);
			setUiInfo.data_key_config_DHT = Rutine.Int2HexStr(DHT, setUiInfo.data_key_config_DHT_len);
			setUiInfo.data_key_config_CHARGE_TIME = Rutine.Int2HexStr(CHARGE_TIME, setUiInfo.data_key_config_CHARGE_TIME_len);
			setUiInfo.data_key_config_PULSE_SCALE = Rutine.Int2HexStr(PULSE_SCALE, setUiInfo.data_key_config_PULSE_SCALE_len);
			setUiInfo.data_key_config_KEY_PRESS_TIME = Rutine.Int2HexStr(KEY_PRESS_TIME, setUiInfo.data_key_config_KEY_PRESS_TIME_len);
			return setUiInfo;
		}

		public C_SetIORelay_Request SetIORelayMsg(int relay, int state, int sync_cnt, int io_0, int io_1)
		{
			C_SetIORelay_Request setIORelay = new C_SetIORelay_Request();
			setIORelay.data_relay = Rutine.Int2HexStr(relay , setIORelay.data_relay_len);
			setIORelay.data_state = Rutine.Int2HexStr(state , setIORelay.data_state_len);
			setIORelay.data_sync_cnt = Rutine.Int2HexStr(sync_cnt , setIORelay.data_sync_cnt_len);
			setIORelay.data_id_0 = Rutine.Int2HexStr(io_0 , setIORelay.data_id_0_len);
			setIORelay.data_id_1 = Rutine.Int2HexStr(io_1, setIORelay.data_id_1_len);
			return setIORelay;
		}

		public C_SetLoginInfo_Request SetLoginInfoMsg(int io_0, int io_1, int id_reserved, int login_cnt)
		{
			C_SetLoginInfo_Request setLoginInfo = new C_SetLoginInfo_Request();
			setLoginInfo.data_id_0 = Rutine.Int2HexStr(io_0, setLoginInfo.data_id_0_len);
			setLoginInfo.data_id_1 = Rutine.Int2HexStr(io_1, setLoginInfo.data_id_0_len);
			setLoginInfo.data_id_reserved = Rutine.Int2HexStr(id_reserved , setLoginInfo.data_id_reserved_len);
			setLoginInfo.data_login_cnt = Rutine.Int2HexStr(login_cnt , setLoginInfo.data_login_cnt_len);
			return setLoginInfo;
		}

		public C_GetRLoginAccess_Request GetRLoginAccessMsg(BLE_RUSER ruser , BLE_RTASK rtask , int id_reserved1, int id_reserved2)
		{
			C_GetRLoginAccess_Request getRLoginAccess = new C_GetRLoginAccess_Request();
			getRLoginAccess.data_ruser = Rutine.Int2HexStr((int)ruser , getRLoginAccess.data_ruser_len);
			getRLoginAccess.data_rtask = Rutine.Int2HexStr((int)rtask , getRLoginAccess.data_rtask_len);
			getRLoginAccess.data_reserved1 = Rutine.Int2HexStr(id_reserved1, getRLoginAccess.data_reserved1_len) ;
			getRLoginAccess.data_reserved2 = Rutine.Int2HexStr(id_reserved2, getRLoginAccess.data_reserved2_len);
			return getRLoginAccess;
		}

		public C_SetRLoginTask_Request	SetRLoginTask(string cKey , BLE_RTASK rtaskCode , string reserved)
		{
			C_SetRLoginTask_Request setRLoginTask = new C_SetRLoginTask_Request();
			setRLoginTask.data_exec = cKey;
			setRLoginTask.data_rtask_code = Rutine.Int2HexStr((int)rtaskCode, setRLoginTask.data_rtask_code_len);
			setRLoginTask.data_reserved = reserved;
			return setRLoginTask;
		}

		public C_SetUserTimerLink_Request SetUserTimerLink(int User_Idx, int timer_idx, TIMER_TASK timerTask)
		{
			C_SetUserTimerLink_Request setUserTimerLink = new C_SetUserTimerLink_Request();
			setUserTimerLink.data_user_idx = Rutine.Int2HexStr(User_Idx, setUserTimerLink.data_user_idx_len);
			setUserTimerLink.data_timer_idx = Rutine.Int2HexStr(timer_idx, setUserTimerLink.data_timer_idx_len);
			setUserTimerLink.data_task = Rutine.Int2HexStr((int)timerTask , setUserTimerLink.data_task_len);
			return setUserTimerLink;
		}

		public C_SetGeoData_Request SetGeoData(decimal latitude, decimal longitude, int height, int time_zone,
			DAYLIGHT day_light, DATA_ACTIVE enabled, int horizon = 0)
		{
			C_SetGeoData_Request setGeoData = new C_SetGeoData_Request();
			setGeoData.data_latitude = Rutine.Int2HexStr(Convert.ToInt32(Convert.ToDecimal(latitude.ToString("N6"))* (decimal)Math.Pow(10,6) ), setGeoData.data_latitude_len);
			setGeoData.data_longitude = Rutine.Int2HexStr(Convert.ToInt32(Convert.ToDecimal(longitude.ToString("N6")) * (decimal)Math.Pow(10, 6)), setGeoData.data_longitude_len);
			setGeoData.data_height = Rutine.Int2HexStr(height, setGeoData.data_height_len);
			setGeoData.data_time_zone = Rutine.Int2HexStr(time_zone, setGeoData.data_time_zone_len);
			setGeoData.data_daylight = Rutine.Int2HexStr((int)day_light, setGeoData.data_daylight_len);
			setGeoData.data_enable = Rutine.Int2HexStr((int)enabled, setGeoData.data_enable_len);
			setGeoData.data_horizont_off = Rutine.Int2HexStr((int)enabled, setGeoData.data_enable_len);
			return setGeoData;
		}

		public C_GetGeoData_Request GetGeoData()
		{
			C_GetGeoData_Request getGeoData = new C_GetGeoData_Request();
			return getGeoData;
		}

		public C_GetMQTTInfo_Request GetMQTTInfo()
		{
			C_GetMQTTInfo_Request mqtt_info = new C_GetMQTTInfo_Request();
			return mqtt_info;
		}

		public C_GetGatewayInfo_Request GetGatewayInfo()
		{
			C_GetGatewayInfo_Request g_info = new C_GetGatewayInfo_Request();
			return g_info;
		}
	}

}
