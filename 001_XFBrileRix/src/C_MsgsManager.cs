/*
 * Builds the byte frames sent to a lock device and turns its reply frames back into typed objects.
 * The C_MsgsManager builder methods fill a request object's fields with fixed-width hex text or
 * raw strings. The caller then calls that object's MsgRequest, which sets the header's message_id
 * and message_len, puts the 16-byte header from C_MsgsHeader.GetHeader in front of the body and
 * pads the frame. Replies go through ParseResponse, or through GetMsgType when only the id is
 * needed: the header is parsed first, its message_id picks a C_Response subclass, and
 * C_Response.MsgParse reads data_cmd, data_err and the body with a bounded C_ReplyReader. Each
 * C_MsgsHeader constructed advances the shared Evbevio.SessionId counter, and GetHeader reads
 * DataController.AdminSessionToken at the moment the bytes are built.
 */
using System;
using XF_BrileRix.Common;
using Evbevio;
using Newtonsoft.Json;

namespace XF_BrileRix
{
	public partial class C_MsgsManager
	{
		/// <summary>
		/// Only carries pingMsg into the request. The frame has no body, so a ping and a real clock
		/// query differ only in the PingMsg flag kept on the request object; the bytes MsgRequest
		/// produces are the same.
		/// </summary>
		public C_GetSysClock_Request GetSysClockMsg(bool pingMsg)
		{
			C_GetSysClock_Request suReq = new C_GetSysClock_Request(pingMsg);
			return suReq;
		}

		/// <summary>
		/// The timestamp is not taken here. C_SetSysClock_Request reads the clock inside
		/// MsgRequest, so the time sent is the time the bytes are built, even if the object is
		/// created well before it is sent.
		/// </summary>
		public C_SetSysClock_Request SetSysClockMsg()
		{
			C_SetSysClock_Request ssReq = new C_SetSysClock_Request();
			return ssReq;
		}

		/// <summary>
		/// Takes no parameters because the GET_DEVICE_INFO request has an empty body; every device
		/// field arrives in the reply and is read by C_GetDeviceInfo_Response.
		/// </summary>
		public C_GetDeviceInfo_Request GetDeviceInfoMsg()
		{
			C_GetDeviceInfo_Request suReq2 = new C_GetDeviceInfo_Request();
			return suReq2;
		}

		/// <summary>
		/// The FP_IMAGE value is cast to int and written as one byte of hex. Long2HexStr is used
		/// here where the neighbouring builders use Int2HexStr, but the width is the same one byte
		/// that C_GetFPImage_Request counts in message_len.
		/// </summary>
		public C_GetFPImage_Request GetFpImageMsg(FP_IMAGE imageAction)
		{
			return new C_GetFPImage_Request()
			{
				data_image = Rutine.Long2HexStr((int)imageAction, 1),
			};
		}

		/// <summary>
		/// Starts a file transfer: the upload kind goes in one byte and the total length in four,
		/// so fileLength must fit in 32 bits to fill the field as counted. The nested initializer
		/// Header = { bus_no = ... } assigns into the Header object the request already owns rather
		/// than replacing it, and GetHeader later adds bus_no to packet_type to form the first
		/// header word.
		/// </summary>
		public C_FileDownloadInt_Request FileDownloadInitMsg(UPLOAD_TYPE uploadType, long fileLength, MSG_BUS bus)
		{
			return new C_FileDownloadInt_Request
			{
				data_cmd = Rutine.Long2HexStr((int)uploadType, 1),
				data_len = Rutine.Long2HexStr(fileLength, 4),
				Header = { bus_no = (int) bus }
			};
		}

		/// <summary>
		/// Wraps one chunk of the file. The payload stays raw bytes here and is turned into hex
		/// only in MsgRequest, where packetNo becomes the header's packet_id. packet_id is printed
		/// as four hex digits, so packetNo must lie in 0 to 65535; a larger value would print more
		/// digits and shift every later header field.
		/// </summary>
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

		/// <summary>
		/// The selection enum is cast to int and written at the width the fresh request itself
		/// declares (data_select_len, one byte). Most builders below follow this pattern of reading
		/// the width from the request object, so changing a width in a request class changes the
		/// encoding and the message_len count together.
		/// </summary>
		public C_GetFingerAll_Request	GetFingerAllDMsg(DATA_SELECT data_select)
		{
			C_GetFingerAll_Request getFingerListAllReq = new C_GetFingerAll_Request();
			getFingerListAllReq.data_select = Rutine.Int2HexStr((int)data_select, getFingerListAllReq.data_select_len);
			return getFingerListAllReq;
		}

		/// <summary>
		/// data_uid is written at two bytes (data_uid_len), the same width as the uid in the FINGER
		/// record the reply returns, so uids from 0 to 65535 fit.
		/// </summary>
		public C_GetFingerUID_Request	GetFingerUIDDMsg(int data_uid)
		{
			C_GetFingerUID_Request getFingerListUIDReq = new C_GetFingerUID_Request();
			getFingerListUIDReq.data_uid = Rutine.Int2HexStr(data_uid, getFingerListUIDReq.data_uid_len);
			return getFingerListUIDReq;
		}

		/// <summary>
		/// Registers a new NFC phone by its IMEI text. A null data_timerx is sent as 0xFF, and
		/// timerx_en is 1 only when the caller asked for it and also gave a timer. For example,
		/// (data_timerx: null, data_timerx_en: true) sends 0xFF with enable 0, while (5, true)
		/// sends 5 with enable 1. The IMEI stays a plain string here; MsgRequest encodes it as
		/// UTF-8 with a terminator.
		/// </summary>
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

		/// <summary>
		/// phoneix selects one NFC entry and is written in one byte, so it must lie in 0 to 255 to
		/// fit the field that message_len counts.
		/// </summary>
		public C_GetNfcInfo_Request	GetNfcInfoMsg(int phoneix)
		{
			C_GetNfcInfo_Request getNfcInfoReq = new C_GetNfcInfo_Request();
			getNfcInfoReq.data_phoneix = Rutine.Int2HexStr(phoneix, getNfcInfoReq.data_phoneix_len);
			return getNfcInfoReq;
		}

		/// <summary>
		/// Cap, in characters, applied to user names before sending. It counts UTF-16 characters,
		/// not the UTF-8 bytes MsgRequest writes, so a name with non-ASCII letters can take more
		/// than 16 bytes on the wire.
		/// </summary>
		private const int maxUserNameLength = 16;
		/// <summary>
		/// Cuts the name to 16 characters first and trims afterwards. A 20-character name keeps its
		/// first 16 characters, and if the 16th of those is a space the result is 15 characters or
		/// fewer. A null dataUser throws NullReferenceException at the Length check. MsgRequest
		/// trims once more and appends the terminator.
		/// </summary>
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

		/// <summary>
		/// The empty object initializer sets nothing. The request has no body fields, and the
		/// reply's user list is read by C_GetUserAll_Response with a one-byte count.
		/// </summary>
		public C_GetUserAll_Request GetUserAllMsg()
		{
			C_GetUserAll_Request getUserAllReq = new C_GetUserAll_Request
			{
			};
			return getUserAllReq;
		}

		/// <summary>
		/// Edits an existing NFC entry. data_mask is two bytes and every other value is one byte,
		/// all hex-encoded; MsgRequest concatenates them in the field order of
		/// C_SetNfcInfo_Request, not in parameter order. The timer rule is the same as in
		/// SetNfcNewDMsg: a null timer becomes 0xFF and forces timerx_en to 0.
		/// </summary>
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

		/// <summary>
		/// Same field set as SetNfcInfoMsg, but keyed by kodeix and without a phone type. The same
		/// null-timer rule applies: for example, (data_timerx: 3, data_timerx_en: false) sends
		/// timer 3 with enable 0, and a null timer sends 0xFF with enable 0 whatever the flag says.
		/// </summary>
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

		/// <summary>
		/// The keycode stays text. MsgRequest trims it, sends it as UTF-8 plus a zero byte and
		/// counts those bytes in message_len, so only the five numeric fields are hex-encoded here.
		/// </summary>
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

		/// <summary>
		/// Uses the request's data_select_Length field, named differently from the _len fields of
		/// the other requests; the width is still one byte.
		/// </summary>
		public C_GetKeycodeAll_Request GetKeyCodeAllDMsg(DATA_SELECT data_select)
		{
			C_GetKeycodeAll_Request getKeycodeList = new C_GetKeycodeAll_Request();
			getKeycodeList.data_select = Rutine.Int2HexStr((int)data_select, getKeycodeList.data_select_Length);
			return getKeycodeList;
		}

		/// <summary>
		/// The index is written into data_keyix at one byte, so it must lie in 0 to 255.
		/// </summary>
		public C_GetKeycodeInfo_Request GetKeyCodeInfoMsg(int Kodeix)
		{
			C_GetKeycodeInfo_Request getKeycodeInfo = new C_GetKeycodeInfo_Request();
			getKeycodeInfo.data_keyix = Rutine.Int2HexStr(Kodeix, getKeycodeInfo.data_keyix_len) ;
			return getKeycodeInfo;
		}

		/// <summary>
		/// Asks for the name stored for one user index. The reply gives back the index and a
		/// zero-terminated name, which C_GetFingerName_Response reads.
		/// </summary>
		public  C_GetFingerName_Request GetFingerNameMsg(int usersIdx)
		{
			C_GetFingerName_Request	getFingerNameMsg = new C_GetFingerName_Request();
			getFingerNameMsg.data_userix = Rutine.Int2HexStr(usersIdx, getFingerNameMsg.data_userix_len);
			return getFingerNameMsg;
		}

		/// <summary>
		/// data_time is written in two bytes and data_io in one. The parameter order, time then io,
		/// is also the order in which MsgRequest puts them on the wire.
		/// </summary>
		public C_SetUnlockedEntrance_Request SetUnlockedEntranceMsg(int data_time,int data_io)
		{
			C_SetUnlockedEntrance_Request setUnlockedEntranceMsg = new C_SetUnlockedEntrance_Request();
			setUnlockedEntranceMsg.data_time = Rutine.Int2HexStr(data_time, setUnlockedEntranceMsg.data_time_Length);
			setUnlockedEntranceMsg.data_io = Rutine.Int2HexStr(data_io, setUnlockedEntranceMsg.data_io_Length);
			return setUnlockedEntranceMsg;
		}

		/// <summary>
		/// Nothing to fill: the request has no body fields, so message_len is the bare 12-byte
		/// count.
		/// </summary>
		public C_GetUnlockedEntrance_Request GetUnlockedEntranceMsg()
		{
			C_GetUnlockedEntrance_Request getUnlockedEntranceMsg = new C_GetUnlockedEntrance_Request();
			return getUnlockedEntranceMsg;
		}

		// Get all NFC Cards
		public C_GetNfcAll_Request	GetNfcAllMsg(DATA_SELECT data_select)
		{
			// data_select, one byte, is the only body field. The reply's NFC list is read by
			// C_GetNfcAll_Response with a one-byte count.
			C_GetNfcAll_Request getAllNfc = new C_GetNfcAll_Request();
			getAllNfc.data_select = Rutine.Int2HexStr((int)data_select, getAllNfc.data_select_len);
			return getAllNfc;
		}

		/// <summary>
		/// Sends the enrol kind, user index, finger number and timer index, one byte each. A null
		/// timerix becomes 0xFF, the same substitute the other timer-bearing builders use. This
		/// request has no separate enable byte.
		/// </summary>
		public C_SetNewEnroll_Request	SetNewEnrollMsg(ENROLL_REQUEST enroll_data , int userix, int fingerNo, int? timerix)
		{
			C_SetNewEnroll_Request	setEnroll = new C_SetNewEnroll_Request();
			setEnroll.enroll_data = Rutine.Int2HexStr((int)enroll_data, setEnroll.enroll_data_len);
			setEnroll.userix = Rutine.Int2HexStr(userix, setEnroll.userix_len);
			setEnroll.fingerno = Rutine.Int2HexStr(fingerNo, setEnroll.fingerno_len);
			setEnroll.timerix = Rutine.Int2HexStr(timerix ?? 0xFF, setEnroll.timerix_len);

			return setEnroll;
		}

		/// <summary>
		/// Empty-body request; the fields come back in C_GetSystemInfo_Response in the same order
		/// SetSystemInfoMsg sends them, minus the mask.
		/// </summary>
		public C_GetSystemInfo_Request GetSystemInfoMsg()
		{
			C_GetSystemInfo_Request getSi = new C_GetSystemInfo_Request();
			return getSi;
		}

		/// <summary>
		/// Empty-body request whose reply carries a two-byte state and a one-byte extension, both
		/// kept as hex text.
		/// </summary>
		public C_GetSystemState_Request GetSystemStateMsg()
		{
			C_GetSystemState_Request gsi = new C_GetSystemState_Request();
			return gsi;
		}

		/// <summary>
		/// Numbers are hex-encoded at the request's widths: port, io_locker and io_user take two
		/// bytes and the others one. data_ip, data_ssid, data_pwd and imei are stored as given.
		/// data_ip and imei must already be hex text of eight and sixteen digits, because
		/// MsgRequest converts them with HexStr2ByteArray. ssid and pwd are plain text that
		/// MsgRequest sends as UTF-8. The two enums are cast to int and written as one byte each.
		/// </summary>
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

		/// <summary>
		/// Edits a stored fingerprint identified by its two-byte uid. data_info_mask is two bytes
		/// and the other values one byte each. MsgRequest puts its private two-byte data_count in
		/// front of the uid, and this builder never changes it. Null timers follow the same 0xFF
		/// and enable-0 rule as the NFC builders.
		/// </summary>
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

		/// <summary>
		/// Copies a BrilerixTimer into the request. Only the id is hex-encoded here, at one byte.
		/// Name, tstart, tend, mday, io and type are taken as the strings the timer already holds,
		/// so all but the name must already be hex text of the widths the request declares: 4, 4,
		/// 1, 1 and 1 bytes. The name is sent as UTF-8 text by MsgRequest. A null timer or
		/// timer.c_timer throws NullReferenceException.
		/// </summary>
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

		/// <summary>
		/// ssid and pwd stay text for MsgRequest to send zero-terminated. The three enums become
		/// one byte each and the two relay times two bytes each; the mask is two bytes.
		/// </summary>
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

		/// <summary>
		/// user_status is turned into 1 or 0 before encoding, so true is sent as a single byte of
		/// value 1. username, pwd, server and clientId are sent zero-terminated as UTF-8 by
		/// MsgRequest. port and the mask are two bytes, and the two encryption values one byte
		/// each.
		/// </summary>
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

		/// <summary>
		/// Apart from the two-byte mask, close_delay_ms is the only two-byte value; the LED, step
		/// and offset values are one byte each and must lie in 0 to 255.
		/// </summary>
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

		/// <summary>
		/// Empty-body request. Its MsgRequest pins bus_no to 0, so the first header word is
		/// packet_type alone.
		/// </summary>
		public C_GetMotorHandleInfo_Request GetMotorHandleInfoMsg()
		{
			C_GetMotorHandleInfo_Request getMotorHandleInfo = new C_GetMotorHandleInfo_Request();
			return getMotorHandleInfo;
		}

		/// <summary>
		/// Both body fields are one byte: the selection mask cast to int, then the timer index.
		/// </summary>
		public C_GetTimerxInfo_Request GetTimerxInfoMsg(TIMERX_DATASELECT_MASK data_select, int data_timerx)
		{
			C_GetTimerxInfo_Request getTimerxInfo = new C_GetTimerxInfo_Request();
			getTimerxInfo.data_select = Rutine.Int2HexStr((int)data_select, getTimerxInfo.data_select_len);
			getTimerxInfo.data_timerx = Rutine.Int2HexStr(data_timerx, getTimerxInfo.data_timerx_len);
			return getTimerxInfo;
		}

		/// <summary>
		/// The defaults ask for LOG_EVENT_TYPE.ALL with count 0, and count is written in two bytes.
		/// The builder fills data_count first, but MsgRequest sends data_log before data_count, so
		/// the order of these assignments does not matter.
		/// </summary>
		public C_GetLogData_Request GetLogDataMsg(LOG_EVENT_TYPE logEventType = LOG_EVENT_TYPE.ALL, int count=0)
		{
			C_GetLogData_Request getLogData = new C_GetLogData_Request();
			getLogData.data_count = Rutine.Int2HexStr(count, getLogData.data_count_len);
			getLogData.data_log = Rutine.Int2HexStr((int) logEventType, getLogData.data_log_len);
			return getLogData;
		}

		/// <summary>
		/// Carries the same timer fields as SetTimerxInfoMsg but no mask and no timer index. The
		/// reply's one-byte timerxid is read by C_SetTimerxNew_Response. The same preconditions
		/// hold: the timer and its c_timer must not be null, and the time fields must already be
		/// hex text.
		/// </summary>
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

		/// <summary>
		/// Empty-body request; the reply's sixteen one-byte settings are read by
		/// C_GetUiInfo_Response.
		/// </summary>
		public C_GetUiInfo_Request GetUiInfoMsg()
		{
			C_GetUiInfo_Request getUiInfo = new C_GetUiInfo_Request();
			return getUiInfo;
		}

		/// <summary>
		/// Empty-body request; the reply's far and coverage bytes are read by C_GetFpInfo_Response.
		/// </summary>
		public C_GetFpInfo_Request GetFpInfoMsg()
		{
        	C_GetFpInfo_Request getFpInfo = new C_GetFpInfo_Request();
            return getFpInfo;
		}

        /// <summary>
        /// mask and far are enums written as one byte each. coverage defaults to 40 and is also one
        /// byte, so it must lie in 0 to 255.
        /// </summary>
        public C_SetFpInfo_Request SetFpInfoMsg(FAR_MASK mask, FAR_LEVEL far , int coverage=40)
        {
	        C_SetFpInfo_Request setFpInfo = new C_SetFpInfo_Request();
	        setFpInfo.data_mask = Rutine.Int2HexStr((int) mask, setFpInfo.data_mask_len);
	        setFpInfo.data_far = Rutine.Int2HexStr((int) far, setFpInfo.data_far_len);
	        setFpInfo.data_coverage = Rutine.Int2HexStr(coverage, setFpInfo.data_coverage_len);
	        return setFpInfo;
        }

		/// <summary>
		/// Seventeen values, all one byte except the two-byte data_mask. The parameter rgb_active
		/// goes to data_rgb and rgb goes to data_rgb_idle, so parameter and field names do not line
		/// up one to one; check the target field when adding a parameter.
		/// </summary>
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

		/// <summary>
		/// relay and state take two bytes each, while sync_cnt and the two ids take four bytes
		/// each. The parameters io_0 and io_1 fill the fields data_id_0 and data_id_1.
		/// </summary>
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

		/// <summary>
		/// All four values are written in four bytes each. io_0 and io_1 go into data_id_0 and
		/// data_id_1, which are sent before the reserved value and the login count.
		/// </summary>
		public C_SetLoginInfo_Request SetLoginInfoMsg(int io_0, int io_1, int id_reserved, int login_cnt)
		{
			C_SetLoginInfo_Request setLoginInfo = new C_SetLoginInfo_Request();
			setLoginInfo.data_id_0 = Rutine.Int2HexStr(io_0, setLoginInfo.data_id_0_len);
			setLoginInfo.data_id_1 = Rutine.Int2HexStr(io_1, setLoginInfo.data_id_0_len);
			setLoginInfo.data_id_reserved = Rutine.Int2HexStr(id_reserved , setLoginInfo.data_id_reserved_len);
			setLoginInfo.data_login_cnt = Rutine.Int2HexStr(login_cnt , setLoginInfo.data_login_cnt_len);
			return setLoginInfo;
		}

		/// <summary>
		/// The two enums are written in one byte each; the two reserved values are written in four
		/// bytes each exactly as given.
		/// </summary>
		public C_GetRLoginAccess_Request GetRLoginAccessMsg(BLE_RUSER ruser , BLE_RTASK rtask , int id_reserved1, int id_reserved2)
		{
			C_GetRLoginAccess_Request getRLoginAccess = new C_GetRLoginAccess_Request();
			getRLoginAccess.data_ruser = Rutine.Int2HexStr((int)ruser , getRLoginAccess.data_ruser_len);
			getRLoginAccess.data_rtask = Rutine.Int2HexStr((int)rtask , getRLoginAccess.data_rtask_len);
			getRLoginAccess.data_reserved1 = Rutine.Int2HexStr(id_reserved1, getRLoginAccess.data_reserved1_len) ;
			getRLoginAccess.data_reserved2 = Rutine.Int2HexStr(id_reserved2, getRLoginAccess.data_reserved2_len);
			return getRLoginAccess;
		}

		/// <summary>
		/// cKey and reserved are stored as hex text and not encoded here. MsgRequest converts them
		/// with HexStr2ByteArray, so cKey needs an even number of hex digits because its byte count
		/// is taken as Length / 2. reserved should have eight digits to fill its four-byte field.
		/// </summary>
		public C_SetRLoginTask_Request	SetRLoginTask(string cKey , BLE_RTASK rtaskCode , string reserved)
		{
			C_SetRLoginTask_Request setRLoginTask = new C_SetRLoginTask_Request();
			setRLoginTask.data_exec = cKey;
			setRLoginTask.data_rtask_code = Rutine.Int2HexStr((int)rtaskCode, setRLoginTask.data_rtask_code_len);
			setRLoginTask.data_reserved = reserved;
			return setRLoginTask;
		}

		/// <summary>
		/// User index, timer index and the TIMER_TASK value, one byte each, in that order on the
		/// wire.
		/// </summary>
		public C_SetUserTimerLink_Request SetUserTimerLink(int User_Idx, int timer_idx, TIMER_TASK timerTask)
		{
			C_SetUserTimerLink_Request setUserTimerLink = new C_SetUserTimerLink_Request();
			setUserTimerLink.data_user_idx = Rutine.Int2HexStr(User_Idx, setUserTimerLink.data_user_idx_len);
			setUserTimerLink.data_timer_idx = Rutine.Int2HexStr(timer_idx, setUserTimerLink.data_timer_idx_len);
			setUserTimerLink.data_task = Rutine.Int2HexStr((int)timerTask , setUserTimerLink.data_task_len);
			return setUserTimerLink;
		}

		/// <summary>
		/// Coordinates become signed millionths of a degree. ToString("N6") rounds to six decimals,
		/// the text is parsed back, and the result is multiplied by 10^6: for example 46.0569123
		/// becomes "46.056912" and then 46056912. Formatting and parsing both use the current
		/// culture, so the round trip works with either decimal mark. height is two bytes, and time
		/// zone, daylight and enable one byte each.
		/// </summary>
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
			setGeoData.data_horizont_off = Rutine.Int2HexStr(horizon, setGeoData.data_enable_len);
			return setGeoData;
		}

		/// <summary>
		/// Empty-body request; the reply's geo fields are kept as hex text by
		/// C_GetGeoData_Response.
		/// </summary>
		public C_GetGeoData_Request GetGeoData()
		{
			C_GetGeoData_Request getGeoData = new C_GetGeoData_Request();
			return getGeoData;
		}

		/// <summary>
		/// Empty-body request sent with bus_no 4 by C_GetMQTTInfo_Request.MsgRequest.
		/// </summary>
		public C_GetMQTTInfo_Request GetMQTTInfo()
		{
			C_GetMQTTInfo_Request mqtt_info = new C_GetMQTTInfo_Request();
			return mqtt_info;
		}

		/// <summary>
		/// Empty-body request sent with bus_no 4 by C_GetGatewayInfo_Request.MsgRequest.
		/// </summary>
		public C_GetGatewayInfo_Request GetGatewayInfo()
		{
			C_GetGatewayInfo_Request g_info = new C_GetGatewayInfo_Request();
			return g_info;
		}

        #region "RESPONSE PARSING"

        /// <summary>
        /// Accepts reply frames only. After the header parses, bit 0 of packet_type must be set: a
        /// first word of 0001 or 0005 passes, while 0000 or 0004, the values requests send, are
        /// rejected. The message_id then picks the response class. Bad header, missing reply bit
        /// and short body all surface as one wrapped exception, while an id that no case matches
        /// returns null without throwing.
        /// </summary>
        public BrilerixResponseMessage ParseResponse(byte[] cResponse)
        {
            // Constructing the header advances the shared Evbevio.SessionId counter, even though
            // ParseHeader then overwrites SessionID with the value read from the frame.
            C_MsgsHeader msg_header = new C_MsgsHeader();

            try
            {
                if (!msg_header.ParseHeader(cResponse)) throw new Exception("Error parsing message");

                if ((msg_header.packet_type & 1) != 1) throw new Exception("Error parsing message");

                // Cases are keyed by the int values of MSG_TYPE, so a new message needs a case
                // here, a case in GetMsgType and a response class.
                switch (msg_header.message_id)
                {
                    case (int)MSG_TYPE.GET_FINGER_UID:
                        {
                            // Every case does the same three steps: create the response, give it
                            // the already parsed header, then let MsgParse read the body. The
                            // header must be assigned first because MsgParse takes message_len and
                            // HeaderLength from it to find where the body ends.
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
                            // The image reply has no fixed size. C_GetFPImage_Response takes every
                            // byte after data_err up to the end set by message_len.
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

                    case (int)MSG_TYPE.SET_USER_TIMER_LINK:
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
                            // The download acknowledgements carry only data_cmd and data_err; for
                            // data chunks the echoed packet_id stays in the header and is exposed
                            // as PacketID.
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
                // The catch also wraps the exceptions thrown inside the switch, so callers always
                // see one exception type and must look at InnerException for the cause.
                throw new Exception("Message parsing general EXCEPTION: ", ex);
            }

            // Reached only when message_id matches none of the cases.
            return null;

        }

        /// <summary>
        /// Maps a frame's message_id onto MSG_TYPE without checking the reply bit or parsing the
        /// body, so it classifies requests as well as replies. Ids with no case fall through to
        /// UNDEFINED. Only a header that fails to parse throws, wrapped the same way as in
        /// ParseResponse. Like ParseResponse, it advances the session counter by constructing a
        /// header.
        /// </summary>
        public MSG_TYPE GetMsgType(byte[] cMsg)
        {
            C_MsgsHeader msg_header = new C_MsgsHeader();

            try
            {
                if (!msg_header.ParseHeader(cMsg)) throw new Exception("Error parsing message");

                switch (msg_header.message_id)
                {
                    // UNDEFINED has its own case, and the return after the switch yields the same
                    // value for every id without a case.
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

                    case (int)MSG_TYPE.GET_FP_IMAGE:
                        {
                            return MSG_TYPE.GET_FP_IMAGE;
                        }

                    case (int)MSG_TYPE.GET_RLOGIN_ACCESS:
                        {
                            return MSG_TYPE.GET_RLOGIN_ACCESS;
                        }

                    case (int)MSG_TYPE.SET_RLOGIN_TASK:
                        {
                            return MSG_TYPE.SET_RLOGIN_TASK;
                        }

                    case (int)MSG_TYPE.SET_USER_TIMER_LINK:
                        {
                            return MSG_TYPE.SET_USER_TIMER_LINK;
                        }

                    case (int)MSG_TYPE.SET_GEO_DATA:
                        {
                            return MSG_TYPE.SET_GEO_DATA;
                        }

                    case (int)MSG_TYPE.GET_GEO_DATA:
                        {
                            return MSG_TYPE.GET_GEO_DATA;
                        }

                    case (int)MSG_TYPE.SET_MQTT_INFO:
                        {
                            return MSG_TYPE.SET_MQTT_INFO;
                        }

                    case (int)MSG_TYPE.GET_MQTT_INFO:
                        {
                            return MSG_TYPE.GET_MQTT_INFO;
                        }

                    case (int)MSG_TYPE.SET_GATEWAY_INFO:
                        {
                            return MSG_TYPE.SET_GATEWAY_INFO;
                        }

                    case (int)MSG_TYPE.GET_GATEWAY_INFO:
                        {
                            return MSG_TYPE.GET_GATEWAY_INFO;
                        }

                    case (int)MSG_TYPE.SET_MOTOR_HANDLE_INFO:
                        {
                            return MSG_TYPE.SET_MOTOR_HANDLE_INFO;
                        }

                    case (int)MSG_TYPE.GET_MOTOR_HANDLE_INFO:
                        {
                            return MSG_TYPE.GET_MOTOR_HANDLE_INFO;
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

            // Ids outside the listed MSG_TYPE values end here and are reported as UNDEFINED rather
            // than as an error.
            return MSG_TYPE.UNDEFINED;

        }

        #endregion

        #region "HEADER"

        /// <summary>
        /// The header shared by requests and replies: packet_type and packet_id take two bytes
        /// each, message_id and message_len two bytes each, then four bytes of flags and four of
        /// reserved. The numeric fields are ints while a frame is built and are refilled from bytes
        /// by ParseHeader. flags and reserved are kept as hex text.
        /// </summary>
        public class C_MsgsHeader
        {
            /// <summary>
            /// Bit 0 marks a reply, which ParseResponse tests. When sending, bus_no is added to
            /// this value to form the first header word.
            /// </summary>
            public int packet_type = 0;
            /// <summary>
            /// Used only when building, because GetHeader adds it to packet_type. ParseHeader never
            /// sets it, so after parsing the bus stays inside packet_type: a first word of 0005
            /// gives packet_type 5 and bus_no 0.
            /// </summary>
            public int bus_no = 0;
            /// <summary>
            /// Zero for most requests. FILE_DOWNLOAD_DATA puts its chunk number here, and the reply
            /// echoes it.
            /// </summary>
            public int packet_id = 0;
            public int message_id = 0;
            /// <summary>
            /// Counts the bytes from message_id to the end of the body, which is the whole frame
            /// minus the four bytes of packet_type and packet_id and minus any padding. A request
            /// with an empty body has 12, the value of HeaderLengthNetto.
            /// </summary>
            public int message_len = 0;
            /// <summary>
            /// The -1 initializer only holds until the constructor body runs, which replaces it
            /// with the next counter value; ParseHeader later replaces it with bytes 14 and 15 of a
            /// received frame.
            /// </summary>
            public int SessionID { get; set; } = -1;
            /// <summary>
            /// Filled only by ParseHeader, from byte 12, the first reserved byte. Requests leave it
            /// at 0.
            /// </summary>
            public int PacketIndex { get; set; }
            /// <summary>
            /// Eight hex digits, that is four bytes. GetHeader replaces it with the admin session
            /// token whenever a non-empty token is set, so the token must also be eight hex digits
            /// to keep the header at 16 bytes and match message_len.
            /// </summary>
            public string flags = "00000000";
            /// <summary>
            /// Eight hex digits. GetHeader overwrites it on every build, so a value set by hand
            /// before building is lost.
            /// </summary>
            public string reserved = "00000000";

            /// <summary>
            /// Byte widths of the header fields. The hex text of a field is twice as long, which is
            /// why GetHeader formats each int with "X" and len * 2 digits.
            /// </summary>
            public int packet_type_len = 2;
            public int packet_id_len = 2;
            public int message_id_len = 2;
            public int message_len_len = 2;
            public int flags_len = 4;
            public int reserved_len = 4;

            /// <summary>
            /// Every header takes a fresh value from the shared counter, so two requests built one
            /// after another get consecutive ids, for example 41 and then 42. Headers created for
            /// parsing replies also advance the counter.
            /// </summary>
            public C_MsgsHeader()
            {
                Evbevio.SessionId++;
                this.SessionID = Evbevio.SessionId;
            }

            /// <summary>
            /// 2 + 2 + 2 + 2 + 4 + 4 = 16 bytes: the offset at which a frame's body starts.
            /// </summary>
            public int HeaderLength()
            {
                return packet_type_len +
                       packet_id_len +
                       message_id_len +
                       message_len_len +
                       flags_len +
                       reserved_len;
            }

            /// <summary>
            /// 2 + 2 + 4 + 4 = 12: the part of the header that message_len counts, which leaves out
            /// packet_type and packet_id.
            /// </summary>
            public int HeaderLengthNetto()
            {
                return message_id_len +
                       message_len_len +
                       flags_len +
                       reserved_len;
            }
            /// <summary>
            /// Only formats the current values, so message_len and the other fields must be set
            /// before it is called; each call also rewrites flags and reserved. When every value
            /// fits its width the result is 32 hex digits. For example, packet_type 0, bus_no 4,
            /// packet_id 0, message_id 40 and message_len 12 give 0004 0000 0028 000C, followed by
            /// flags and reserved.
            /// </summary>
            public string GetHeader()
            {
                if (DataController.AdminSessionToken != "")
                {
                    this.flags = DataController.AdminSessionToken;
                }

                // The message's own session, not the global counter (which moves on with every message built),
                // so the reply can be matched to its request.
                this.reserved = this.SessionID.ToString("x8");

                // The first word is a sum, not a bit-or: packet_type 1 with bus_no 4 gives 0005,
                // and the two parts cannot be told apart again on parse. Each int is padded to len
                // * 2 upper-case digits, and a value too large for its width prints extra digits
                // and shifts every later field.
                return (packet_type + bus_no).ToString("X" + (packet_type_len * 2).ToString()) +
                       packet_id.ToString("X" + (packet_id_len * 2).ToString()) +
                       message_id.ToString("X" + (message_id_len * 2).ToString()) +
                       message_len.ToString("X" + (message_len_len * 2).ToString()) +
                       flags +
                       reserved;
            }

            /// <summary>
            /// Reads the 16 header bytes at fixed offsets, turning each field into hex text and
            /// then into an int. If any step throws, the exception is reported to App Center
            /// Crashes and false is returned instead. bus_no is not touched.
            /// </summary>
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
                    // reserved holds eight hex digits. Digits 0 and 1 are byte 12, the packet
                    // index; digits 4 to 7 are bytes 14 and 15, the session id; byte 13 is
                    // skipped. For example, reserved 03000042 gives PacketIndex 3 and SessionID
                    // 0x42, which is 66. Of the eight digits GetHeader writes from SessionID, only
                    // the low 16 bits come back this way.
                    PacketIndex = Convert.ToInt16(this.reserved.Substring(0, 2), 16);
                    SessionID = Convert.ToInt32(this.reserved.Substring(4, 4), 16);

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
            /// <summary>
            /// PingMsg lives on the base message and has no effect on the bytes MsgRequest
            /// produces.
            /// </summary>
            public C_GetSysClock_Request(bool pingMsg)
            {
                this.PingMsg = pingMsg;
            }
            /// <summary>
            /// Empty-body request: message_len is just HeaderLengthNetto, 12. The header text goes
            /// through DataPaddingString before HexStr2ByteArray, so the padding is not counted in
            /// message_len.
            /// </summary>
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
            /// <summary>
            /// Filled on each MsgRequest call, never at construction, so every rebuild sends the
            /// clock value current at that moment.
            /// </summary>
            private string Data_time = "";
            /// <summary>
            /// Eight bytes, matching the 16 hex digits that SetCurrentClock produces.
            /// </summary>
            int data_time_len = 8;

            /// <summary>
            /// message_len = 12 + 8 = 20. The clock is read after the header defaults are set, and
            /// its text is appended to the header before padding.
            /// </summary>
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

            /// <summary>
            /// Formats the value from Rutine.CurrentDateTimeToUnixTimestamp as 16 upper-case hex
            /// digits, zero-filled on the left, which is exactly eight bytes.
            /// </summary>
            private string SetCurrentClock()
            {
                return Rutine.CurrentDateTimeToUnixTimestamp().ToString("X16");
            }
        }

        //GET_FINGER_UID
        public class C_GetFingerUID_Request : BrilerixTcpMessage
        {
            /// <summary>
            /// Two-byte uid as hex text, set by GetFingerUIDDMsg. If it were left empty, the frame
            /// would carry no uid bytes while message_len still counted two.
            /// </summary>
            public string data_uid = "";
            public int data_uid_len = 2;

            /// <summary>
            /// message_len = 12 + 2 = 14 whatever data_uid holds, so data_uid must be exactly four
            /// hex digits.
            /// </summary>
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
            /// <summary>
            /// Null until GetFingerAllDMsg sets it. C# string concatenation treats null as empty,
            /// so an unset value silently drops the byte that message_len counts.
            /// </summary>
            public string data_select;
            public int data_select_len = 1;

            public override byte[] MsgRequest()
            {
                this.Header.packet_type = 0;
                this.Header.packet_id = 0;
                // message_len = 12 + 1 = 13.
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
            /// <summary>
            /// A fixed 16 used by message_len whatever the IMEI's real length; the terminator is
            /// counted separately as the + 1 in MsgRequest.
            /// </summary>
            public int data_imei_len = 16;
            public int data_active_len = 1;
            public int data_timerx_len = 1;
            public int data_timerx_en_len = 1;
            public int data_userix_len = 1;

            /// <summary>
            /// Header and body are joined as bytes rather than as one hex string because the IMEI
            /// is UTF-8 text; the numeric fields follow it as hex. For a 16-character ASCII IMEI,
            /// message_len = 12 + 16 + 1 + 5 = 34. Unlike most requests, the result is not passed
            /// through DataPaddingString; GetDataPadding's hex is appended after
            /// data_padding_length is set to 2.
            /// </summary>
            public override byte[] MsgRequest()
            {
                this.data_padding_length = 2;

                this.Header.packet_type = 0;
                this.Header.packet_id = 0;
                this.Header.message_id = 8;
                this.Header.flags = "00000000";
                this.Header.message_len = this.Header.HeaderLengthNetto() + data_imei_len + 1 + data_io_len + data_active_len + data_timerx_len + data_timerx_en_len + data_userix_len;

                // Trimmed, then one terminator added. A longer or shorter IMEI changes the bytes
                // sent but not message_len, which always counts 16 + 1.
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

            /// <summary>
            /// All eight body fields are hex, so no UTF-8 step is needed. message_len = 12 + 1 + 2
            /// + 6 = 21. The trailing data_padding is the base class's field, appended as hex after
            /// data_padding_length is set to 2.
            /// </summary>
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

            /// <summary>
            /// message_len = 12 + 1 = 13. The padding from GetDataPadding is converted on its own
            /// and joined as a separate byte array after the header and index.
            /// </summary>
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

            /// <summary>
            /// message_len = 13. The one-byte selection is appended to the header text, and the
            /// whole text is padded together.
            /// </summary>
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

            /// <summary>
            /// message_len = 12 + 4 = 16. The four one-byte fields follow the header in the order
            /// enroll kind, user index, finger number and timer index.
            /// </summary>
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

        #region ***************************************** Request *****************************************
        #region class C_GetSystemInfo_Request
        public class C_GetSystemInfo_Request : BrilerixTcpMessage
        {
            /// <summary>
            /// Empty-body request: message_len 12, with the header text padded and converted in one
            /// step.
            /// </summary>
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
            /// <summary>
            /// Empty-body request with the same layout as the other query requests. Only message_id
            /// differs, and the reply's shape is defined by C_GetDeviceInfo_Response.
            /// </summary>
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
            /// <summary>
            /// Empty-body request; the reply's settings come back in the same order SetUiInfoMsg
            /// sends them, without the mask.
            /// </summary>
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

            /// <summary>
            /// Header and body are converted to bytes, joined, and turned back into hex so that
            /// DataPaddingString can pad the whole frame. message_len = 12 + 2 + 16 = 30.
            /// data_padding_length is reset to 0 before building.
            /// </summary>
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
            /// <summary>
            /// Eight bytes, so data_admin_IMEI must hold sixteen hex digits for the body to match
            /// message_len.
            /// </summary>
            public int data_admin__IMEI_len = 8;
            /// <summary>
            /// The text fields are measured as UTF-8 after trimming and adding the terminator, so
            /// message_len follows the real byte count. The fixed fields add 26 bytes; for example,
            /// ssid "Home" and pwd "pass123" add 5 and 8 bytes, giving message_len 12 + 26 + 13 =
            /// 51.
            /// </summary>
            public override byte[] MsgRequest()
            {
                data_padding_length = 0;
                Header.packet_type = 0;
                Header.packet_id = 0;
                Header.message_id = (int)Evbevio.MSG_TYPE.SET_SYSTEM_INFO;     // Bit 4 - 8
                Header.flags = "00000000";  // Bit 1 - 3
                string ssid = data_ssid.Trim() + '\0';
                string pwd = data_pwd.Trim() + '\0';
                Header.message_len = Header.HeaderLengthNetto() + data_mask_len + data_ip_len + data_port_len + data_encryption_len + System.Text.Encoding.UTF8.GetBytes(ssid).Length + System.Text.Encoding.UTF8.GetBytes(pwd).Length + data_hled_len + data_sled_len + data_io_locker_len + data_io_user_len + data_key_len + data_bell_io_len + data_sensor_io_len + data_admin__IMEI_len;
                // workaround for missing admin IMEI
                if (string.IsNullOrWhiteSpace(data_admin_IMEI))
                {
                    // Sixteen zero digits fill the eight-byte field, so the body stays as long as
                    // message_len says even when no IMEI was given.
                    data_admin_IMEI = "0000000000000000";
                }
                byte[] data = Rutine.HexStr2ByteArray(Header.GetHeader());   // Add Header
                // Order on the wire: mask, ip, port, encryption, ssid, pwd, then the remaining
                // numeric fields and the IMEI. C_GetSystemInfo_Response reads its reply in the
                // same order, without the mask.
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
            /// <summary>
            /// Empty-body request: message_len 12.
            /// </summary>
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

            /// <summary>
            /// message_len = 12 + 1 = 13, and the user index is appended to the header text.
            /// </summary>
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
            /// <summary>
            /// Private and fixed, so it always comes before the uid in the body and callers cannot
            /// change it.
            /// </summary>
            private string data_count = "0001";
            /// <summary>
            /// The defaults are zero-filled hex of the declared widths, so the frame keeps its
            /// counted length even for a field the builder does not set.
            /// </summary>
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
            /// <summary>
            /// message_len = 12 + 2 + 2 + 2 + 6 = 24: count, uid and info mask of two bytes each,
            /// then six one-byte fields.
            /// </summary>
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
            /// <summary>
            /// Defaults are hex text of the declared widths, four bytes each for the two times;
            /// SetTimerxInfoMsg overwrites them from the timer.
            /// </summary>
            public string data_tstart = "0000D2EF"; 
            public string data_tend = "0000DF12";
            public string data_ttype = "00";
            public string data_mday = "7F";
            public string data_io = "00";
            /// <summary>
            /// Recomputed on each MsgRequest from the UTF-8 name plus its terminator.
            /// </summary>
            private int data_name_len = 0;

            public int data_mask_len = 2;
            public int data_timerx_len = 1;
            public int data_tstart_len = 4;
            public int data_tend_len = 4;
            public int data_ttype_len = 1;
            public int data_mday_len = 1;
            public int data_io_len = 1;
            /// <summary>
            /// message_len = 12 + 14 + the name's byte count, where 14 is mask 2, index 1 and the
            /// 11 bytes of times, type, days and io. For example, the name "Night" gives 6 bytes
            /// and message_len 32.
            /// </summary>
            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;
                Header.packet_id = 0;
                Header.message_id = 6;     // Bit 4 - 8
                Header.flags = "00000000";  // Bit 1 - 3
                string name = data_name.Trim() + '\0';
                data_name_len = System.Text.Encoding.UTF8.GetBytes(name).Length;
                Header.message_len = Header.HeaderLengthNetto() + data_mask_len + data_timerx_len + data_name_len + data_tstart_len + data_tend_len + data_ttype_len + data_mday_len + data_io_len;
                // Order on the wire: mask and timer index as hex, then the UTF-8 name, then
                // tstart, tend, ttype, mday and io. The reply's TIMER record keeps the same order
                // for the shared fields.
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

            /// <summary>
            /// These four lengths are set on every MsgRequest from the trimmed, terminated UTF-8
            /// texts, not by the builder.
            /// </summary>
            public int data_user_name_len;
            public int data_user_pwd_len;
            public int data_server_len;
            public int data_client_id_len;

            public int data_mask_len = 2;
            public int data_port_len = 2;
            public int data_user_status_len = 1;
            public int data_encryption_f_len = 1;
            public int data_encryption_u_len = 1;

            /// <summary>
            /// Each of the four text fields is trimmed, terminated and measured in UTF-8. For
            /// example, user "u", pwd "p", server "broker.local" and client "c1" add 2 + 2 + 13 + 3
            /// bytes to 12 + 7 fixed bytes, giving message_len 39. On the wire the port sits
            /// between pwd and server.
            /// </summary>
            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;   // PC-Sender = 0
                // GetHeader adds this to packet_type, so the first header word of this request is
                // 0004.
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
            /// <summary>
            /// No initializer, so it is null until SetGatewayInfoMsg sets it; concatenation then
            /// treats null as empty.
            /// </summary>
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
            /// <summary>
            /// Wire order: mask, ssid, pwd, then connection, connect, ntp and the two relay times.
            /// message_len = 12 + 9 fixed bytes + the UTF-8 lengths of both texts with their
            /// terminators; for example, ssid "Home" and pwd "pass123" give 12 + 9 + 5 + 8 = 34.
            /// </summary>
            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;   // PC-Sender = 0
                // Added to packet_type by GetHeader, so the first header word is 0004, the same as
                // for the MQTT requests.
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
                // Set to 0 explicitly, unlike the MQTT and gateway requests, so the first header
                // word is packet_type alone.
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

            /// <summary>
            /// Default 0, and MsgRequest adds it to message_len; the count changes only if
            /// something assigns it before building.
            /// </summary>
            public int data_padding_len;

            public int data_mask_len = 2;
            public int data_led_len1 = 1;
            public int data_led_len2 = 1;
            public int data_m_steps_len = 1;
            public int data_close_offset_len = 1;
            public int data_close_delay_ms_len = 2;
            /// <summary>
            /// Body: mask 2, led1 1, led2 1, m_steps 1, close_offset 1 and close_delay_ms 2 bytes.
            /// With data_padding_len at its default 0, message_len = 12 + 8 = 20.
            /// </summary>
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
            /// <summary>
            /// Same as C_SetTimerxInfo_Request without the mask and index: message_len = 12 + the
            /// name's byte count + 11. For example, the name "Night" gives 29. The reply returns
            /// the new timer's index as one byte.
            /// </summary>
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
            /// <summary>
            /// Defaults of one byte each; GetTimerxInfoMsg overwrites both.
            /// </summary>
            public string data_select = "01";
            public string data_timerx = "00";

            public int data_select_len = 1;
            public int data_timerx_len = 1;
            /// <summary>
            /// message_len = 12 + 1 + 1 = 14, with the selection sent before the timer index.
            /// </summary>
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
            /// <summary>
            /// message_len = 12 + 1 + 2 = 15. data_log goes before data_count on the wire.
            /// </summary>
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

            /// <summary>
            /// Set on each MsgRequest from the trimmed, terminated UTF-8 name.
            /// </summary>
            private int data_user_len = 0;
            /// <summary>
            /// Wire order: cmd, name, userix. The name is trimmed again here and measured in UTF-8:
            /// for example, "Anna" gives 5 bytes and message_len 12 + 1 + 1 + 5 = 19.
            /// </summary>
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
            /// <summary>
            /// message_len = 12 + 1 + 4 = 17. bus_no is not touched here, so the value set by
            /// FileDownloadInitMsg is what GetHeader adds to packet_type.
            /// </summary>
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
            /// <summary>
            /// Replaced by cPacket.Length on every build; the initial 1 is never sent.
            /// </summary>
            public int data_data_len = 1;
            /// <summary>
            /// packet_id is first reset to 0 with the other defaults and then set to packetNo. For
            /// example, chunk 3 of 128 bytes gives packet_id 3 and message_len 140. An empty
            /// cPacket gives message_len 12, and a null one throws NullReferenceException.
            /// </summary>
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
                // Empty-body request: message_len 12.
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
            /// <summary>
            /// message_len = 12 + 2 + 2 + 4 + 4 + 4 = 28, with the five fields sent in declaration
            /// order.
            /// </summary>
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
            /// <summary>
            /// message_len = 12 + 16 = 28. Wire order: id_0, id_1, reserved, login count.
            /// </summary>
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
            /// <summary>
            /// Defaults are zero hex of the declared widths: one byte each for ruser and rtask,
            /// four bytes each for the reserved values.
            /// </summary>
            public string data_ruser = "00";
            public string data_rtask = "00";
            public string data_reserved1 = "00000000";
            public string data_reserved2 = "00000000";

            public int data_ruser_len = 1;
            public int data_rtask_len = 1;
            public int data_reserved1_len = 4;
            public int data_reserved2_len = 4;
            /// <summary>
            /// message_len = 12 + 1 + 1 + 4 + 4 = 22.
            /// </summary>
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
            /// <summary>
            /// data_exec has no fixed width; its byte count comes from its hex length. For example,
            /// 32 hex digits count as 16 bytes and give message_len 12 + 1 + 4 + 16 = 33. On the
            /// wire the task code and the reserved bytes come before data_exec.
            /// </summary>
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
        #region ************************************* Request (built by the builders above) *************************************
        #region class C_SetKeyCodeNew_Request : BrilerixTcpMessage
        public class C_SetKeyCodeNew_Request : BrilerixTcpMessage
        {
            public string data_keycode = "";
            public string data_io = "";
            public string data_active = "";
            public string data_timerx = "";
            public string data_timerx_en = "";
            public string data_userix = "";

            public int data_io_len = 1;
            public int data_active_len = 1;
            public int data_timerx_len = 1;
            public int data_timerx_en_len = 1;
            public int data_userix_len = 1;
            /// <summary>
            /// The keycode text is trimmed, terminated and measured in UTF-8; for example, "1234"
            /// adds 5 bytes, so message_len = 12 + 5 + 5 = 22. The text goes first, followed by the
            /// five one-byte fields.
            /// </summary>
            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;
                Header.packet_id = 0;
                Header.message_id = (int)Evbevio.MSG_TYPE.SET_KEYCODE_NEW;
                Header.flags = "00000000";
                string keycode = data_keycode.Trim() + '\0';
                Header.message_len = Header.HeaderLengthNetto() + System.Text.Encoding.UTF8.GetBytes(keycode).Length + data_io_len + data_active_len + data_timerx_len + data_timerx_en_len + data_userix_len;
                byte[] data = Rutine.HexStr2ByteArray(Header.GetHeader());   // Add Header
                data = Rutine.Join2ByteArray(data, System.Text.Encoding.UTF8.GetBytes(keycode));
                data = Rutine.Join2ByteArray(data, Rutine.HexStr2ByteArray(data_io + data_active + data_timerx + data_timerx_en + data_userix));
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Rutine.Byte2HexStr(data, 0, data.Length)));
            }
        }
        #endregion
        #region class C_SetKeycodeInfo_Request : BrilerixTcpMessage
        public class C_SetKeycodeInfo_Request : BrilerixTcpMessage
        {
            public string data_kodeix = "";
            public string data_mask = "";
            public string data_userix = "";
            public string data_io = "";
            public string data_active = "";
            public string data_timerx = "";
            public string data_timerx_en = "";

            public int data_kodeix_len = 1;
            public int data_mask_len = 2;
            public int data_userix_len = 1;
            public int data_io_len = 1;
            public int data_active_len = 1;
            public int data_timerx_len = 1;
            public int data_timerx_en_len = 1;
            /// <summary>
            /// All fields are hex, so the header and body are padded as one string. message_len =
            /// 12 + 1 + 2 + 5 = 20.
            /// </summary>
            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;
                Header.packet_id = 0;
                Header.message_id = (int)Evbevio.MSG_TYPE.SET_KEYCODE_INFO;
                Header.flags = "00000000";
                Header.message_len = Header.HeaderLengthNetto() + data_kodeix_len + data_mask_len + data_userix_len + data_io_len + data_active_len + data_timerx_len + data_timerx_en_len;
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Header.GetHeader() + data_kodeix + data_mask + data_userix + data_io + data_active + data_timerx + data_timerx_en));
            }
        }
        #endregion
        #region class C_GetKeycodeInfo_Request : BrilerixTcpMessage
        public class C_GetKeycodeInfo_Request : BrilerixTcpMessage
        {
            public string data_keyix = "";
            public int data_keyix_len = 1;
            /// <summary>
            /// message_len = 12 + 1 = 13.
            /// </summary>
            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;
                Header.packet_id = 0;
                Header.message_id = (int)Evbevio.MSG_TYPE.GET_KEYCODE_INFO;
                Header.flags = "00000000";
                Header.message_len = Header.HeaderLengthNetto() + data_keyix_len;
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Header.GetHeader() + data_keyix));
            }
        }
        #endregion
        #region class C_GetKeycodeAll_Request : BrilerixTcpMessage
        public class C_GetKeycodeAll_Request : BrilerixTcpMessage
        {
            public string data_select = "";
            /// <summary>
            /// Named data_select_Length rather than _len; GetKeyCodeAllDMsg reads this exact name.
            /// </summary>
            public int data_select_Length = 1;
            /// <summary>
            /// message_len = 12 + 1 = 13.
            /// </summary>
            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;
                Header.packet_id = 0;
                Header.message_id = (int)Evbevio.MSG_TYPE.GET_KEYCODE_ALL;
                Header.flags = "00000000";
                Header.message_len = Header.HeaderLengthNetto() + data_select_Length;
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Header.GetHeader() + data_select));
            }
        }
        #endregion
        #region class C_SetUnlockedEntrance_Request : BrilerixTcpMessage
        public class C_SetUnlockedEntrance_Request : BrilerixTcpMessage
        {
            public string data_time = "";
            public string data_io = "";
            public int data_time_Length = 2;
            public int data_io_Length = 1;
            /// <summary>
            /// message_len = 12 + 2 + 1 = 15, time before io.
            /// </summary>
            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;
                Header.packet_id = 0;
                Header.message_id = (int)Evbevio.MSG_TYPE.SET_UNLOCKED_ENTRANCE;
                Header.flags = "00000000";
                Header.message_len = Header.HeaderLengthNetto() + data_time_Length + data_io_Length;
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Header.GetHeader() + data_time + data_io));
            }
        }
        #endregion
        #region class C_GetUnlockedEntrance_Request : BrilerixTcpMessage
        public class C_GetUnlockedEntrance_Request : BrilerixTcpMessage
        {
            /// <summary>
            /// Empty-body request: message_len 12.
            /// </summary>
            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;
                Header.packet_id = 0;
                Header.message_id = (int)Evbevio.MSG_TYPE.GET_UNLOCKED_ENTRANCE;
                Header.flags = "00000000";
                Header.message_len = Header.HeaderLengthNetto();
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Header.GetHeader()));
            }
        }
        #endregion
        #region class C_SetFpInfo_Request : BrilerixTcpMessage
        public class C_SetFpInfo_Request : BrilerixTcpMessage
        {
            public string data_mask = "";
            public string data_far = "";
            public string data_coverage = "";
            /// <summary>
            /// The mask here is one byte, unlike the two-byte masks of the other set requests.
            /// </summary>
            public int data_mask_len = 1;
            public int data_far_len = 1;
            public int data_coverage_len = 1;
            /// <summary>
            /// message_len = 12 + 1 + 1 + 1 = 15.
            /// </summary>
            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;
                Header.packet_id = 0;
                Header.message_id = (int)Evbevio.MSG_TYPE.SET_FP_INFO;
                Header.flags = "00000000";
                Header.message_len = Header.HeaderLengthNetto() + data_mask_len + data_far_len + data_coverage_len;
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Header.GetHeader() + data_mask + data_far + data_coverage));
            }
        }
        #endregion
        #region class C_GetFpInfo_Request : BrilerixTcpMessage
        public class C_GetFpInfo_Request : BrilerixTcpMessage
        {
            /// <summary>
            /// Empty-body request: message_len 12.
            /// </summary>
            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;
                Header.packet_id = 0;
                Header.message_id = (int)Evbevio.MSG_TYPE.GET_FP_INFO;
                Header.flags = "00000000";
                Header.message_len = Header.HeaderLengthNetto();
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Header.GetHeader()));
            }
        }
        #endregion
        #region class C_GetFPImage_Request : BrilerixTcpMessage
        public class C_GetFPImage_Request : BrilerixTcpMessage
        {
            public string data_image = "";
            public int data_image_len = 1;
            /// <summary>
            /// message_len = 12 + 1 = 13.
            /// </summary>
            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;
                Header.packet_id = 0;
                Header.message_id = (int)Evbevio.MSG_TYPE.GET_FP_IMAGE;
                Header.flags = "00000000";
                Header.message_len = Header.HeaderLengthNetto() + data_image_len;
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Header.GetHeader() + data_image));
            }
        }
        #endregion
        #region class C_SetUserTimerLink_Request : BrilerixTcpMessage
        public class C_SetUserTimerLink_Request : BrilerixTcpMessage
        {
            public string data_user_idx = "";
            public string data_timer_idx = "";
            public string data_task = "";
            public int data_user_idx_len = 1;
            public int data_timer_idx_len = 1;
            public int data_task_len = 1;
            /// <summary>
            /// message_len = 12 + 3 = 15: user index, timer index, task.
            /// </summary>
            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;
                Header.packet_id = 0;
                Header.message_id = (int)Evbevio.MSG_TYPE.SET_USER_TIMER_LINK;
                Header.flags = "00000000";
                Header.message_len = Header.HeaderLengthNetto() + data_user_idx_len + data_timer_idx_len + data_task_len;
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Header.GetHeader() + data_user_idx + data_timer_idx + data_task));
            }
        }
        #endregion
        #region class C_SetGeoData_Request : BrilerixTcpMessage
        public class C_SetGeoData_Request : BrilerixTcpMessage
        {
            public string data_latitude = "";
            public string data_longitude = "";
            public string data_height = "";
            public string data_time_zone = "";
            public string data_daylight = "";
            public string data_enable = "";
            public string data_horizont_off = "";
            public int data_latitude_len = 4;
            public int data_longitude_len = 4;
            public int data_height_len = 2;
            public int data_time_zone_len = 1;
            public int data_daylight_len = 1;
            public int data_enable_len = 1;
            /// <summary>
            /// data_horizont_off has no width field; its byte count comes from its hex length. With
            /// the one-byte text the builder supplies, message_len = 12 + 4 + 4 + 2 + 1 + 1 + 1 + 1
            /// = 26.
            /// </summary>
            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;
                Header.packet_id = 0;
                Header.message_id = (int)Evbevio.MSG_TYPE.SET_GEO_DATA;
                Header.flags = "00000000";
                Header.message_len = Header.HeaderLengthNetto() + data_latitude_len + data_longitude_len + data_height_len + data_time_zone_len + data_daylight_len + data_enable_len + data_horizont_off.Length / 2;
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Header.GetHeader() + data_latitude + data_longitude + data_height + data_time_zone + data_daylight + data_enable + data_horizont_off));
            }
        }
        #endregion
        #region class C_GetGeoData_Request : BrilerixTcpMessage
        public class C_GetGeoData_Request : BrilerixTcpMessage
        {
            /// <summary>
            /// Empty-body request: message_len 12.
            /// </summary>
            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;
                Header.packet_id = 0;
                Header.message_id = (int)Evbevio.MSG_TYPE.GET_GEO_DATA;
                Header.flags = "00000000";
                Header.message_len = Header.HeaderLengthNetto();
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Header.GetHeader()));
            }
        }
        #endregion
        #region class C_GetMQTTInfo_Request : BrilerixTcpMessage
        public class C_GetMQTTInfo_Request : BrilerixTcpMessage
        {
            /// <summary>
            /// Empty-body request with bus_no 4, so the first header word is 0004.
            /// </summary>
            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;   // PC-Sender = 0
                Header.bus_no = 4;
                Header.packet_id = 0;
                Header.message_id = (int)Evbevio.MSG_TYPE.GET_MQTT_INFO;
                Header.flags = "00000000";
                Header.message_len = Header.HeaderLengthNetto();
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Header.GetHeader()));
            }
        }
        #endregion
        #region class C_GetGatewayInfo_Request : BrilerixTcpMessage
        public class C_GetGatewayInfo_Request : BrilerixTcpMessage
        {
            /// <summary>
            /// Empty-body request with bus_no 4, so the first header word is 0004.
            /// </summary>
            public override byte[] MsgRequest()
            {
                Header.packet_type = 0;   // PC-Sender = 0
                Header.bus_no = 4;
                Header.packet_id = 0;
                Header.message_id = (int)Evbevio.MSG_TYPE.GET_GATEWAY_INFO;
                Header.flags = "00000000";
                Header.message_len = Header.HeaderLengthNetto();
                return Rutine.HexStr2ByteArray(Rutine.DataPaddingString(Header.GetHeader()));
            }
        }
        #endregion
        #endregion
        #region ************************************* Response *************************************
        /*
         * Reply = the request's 16-byte header with bit 0 of bytes 0-1 set (the reply bit), packet_id,
         * message_id and flags echoed, message_len = 12 + body, byte 12 = packet index, bytes 14-15 =
         * the request's SessionID; then the body below; then zero padding to 16 bytes (not counted,
         * ignored). Numbers are big-endian and kept as upper-case hex text like the requests' fields;
         * str0 = UTF-8 text + 0x00. Every body starts with data_cmd u8 (0 unknown/failed, 1 ok,
         * 2 rejected; SET_NFC_INFO: 0 = OK) and data_err u8 (DATA_ERR). A shorter body fails the
         * parse, extra bytes are ignored.
         *
         * Records: FINGER = uid u16, userix, io, active, timerx (FF none), timerx_en, fingerno, role (DATA_ROLE) (u8)
         *          NFC    = phoneix, userix, io, active, timerx, timerx_en, phone_type (u8), imei str0
         *          KEYCODE= keyix, userix, io, active, timerx, timerx_en (u8), keycode str0 (digits)
         *          USER   = userix u8, active u8, name str0
         *          TIMER  = timerx u8, active u8, name str0, tstart u32, tend u32, ttype u8, mday u8, io u8,
         *                   user_count u8, userix u8 x user_count
         *          LOG    = id u16, type u8, time u32, userix u8, auth_id u8, source u8
         *
         *  id  message                after data_cmd, data_err
         *   0  GET_FINGER_UID         FINGER
         *   1  GET_FINGER_NAME        userix u8, name str0
         *   2  GET_FINGER_ALL         count u16, FINGER x count
         *   3  SET_FINGER_INFO        -
         *   4  SET_SYS_CLOCK          -
         *   5  GET_SYS_CLOCK          time u64 (s since 1970 of local wall-clock time)
         *   6  SET_TIMERX_INFO        timerx u8
         *   7  GET_TIMERX_INFO        count u8, TIMER x count
         *   8  SET_NFC_NEW            nfcid u8
         *   9  SET_NFC_INFO           -
         *  10  GET_NFC_INFO           NFC
         *  11  GET_NFC_ALL            count u8, NFC x count
         *  12  SET_USER_NAME          userid u8
         *  13  GET_USER_ALL           count u8, USER x count
         *  14  SET_NEW_ENROLL         -
         *  15  GET_SYSTEM_INFO        ip [4], port u16, encryption u8, ssid str0, pwd str0, hled u8, sled u8,
         *                             io_locker u16, io_user u16, key_length u8, bell_io u8, sensor_io u8, admin_imei [8]
         *  16  SET_SYSTEM_INFO        -
         *  17  GET_DEVICE_INFO        model, model_hw, model_io, model_io_hw, model_no, extra_data_fsw, protocol_version,
         *                             fw_checksum (u8 each), main_fw major u8 minor u8 build u16, main_fw_update_counter u16,
         *                             main_fw_built u32, main_fw_uid1..3 u32, io_fw major u8 minor u8 build u16,
         *                             io_fw_built u32, io_fw_uid1..3 u32, bt_stack_version str0, data_storage u16,
         *                             max_fp u16, fp u16, fp_sw str0, peripheral u32, uptime u32, counter_main_lock u32,
         *                             temperature s8 (80 = unknown)
         *  18  SET_TIMERX_NEW         timerxid u8
         *  19  GET_SYSTEM_STATE       state u16, state_ext u8
         *  20  SET_KEYCODE_NEW        keycodeid u8
         *  21  SET_KEYCODE_INFO       -
         *  22  GET_KEYCODE_INFO       KEYCODE
         *  23  GET_KEYCODE_ALL        count u8, KEYCODE x count
         *  24  GET_LOG_DATA           count u16, LOG x count
         *  25  SET_UI_INFO            -
         *  26  GET_UI_INFO            buzzer, rgb, rgb_idle, keyboard, keyboard_act, keyboard_thre, bell_thre, LP_MODE,
         *                             TTD, ATD, DI, TRD, DHT, CHARGE_TIME, PULSE_SCALE, KEY_PRESS_TIME (u8 each)
         *  27  SET_UNLOCKED_ENTRANCE  -
         *  28  GET_UNLOCKED_ENTRANCE  time u16, io u8
         *  29  SET_IO_RELAY           -
         *  30  SET_LOGIN_INFO         -
         *  31  SET_FP_INFO            -
         *  32  GET_FP_INFO            far u8, coverage u8
         *  34  GET_FP_IMAGE           image [rest of body]
         *  35  GET_RLOGIN_ACCESS      sys_info u32, token [4], challenge [16]
         *  36  SET_RLOGIN_TASK        -   (data_err 0 or 17 = paired, FF = not enrolling)
         *  37  SET_USER_TIMER_LINK    -
         *  38  SET_GEO_DATA           -
         *  39  GET_GEO_DATA           latitude s32, longitude s32, height u16, time_zone s8, daylight u8, enable u8,
         *                             horizont_off u8, status u8, sunrise u16, sunset u16 (minutes of day)
         *  40  SET_MQTT_INFO          -
         *  41  GET_MQTT_INFO          user str0, pwd str0, port u16, server str0, client_id str0, user_status u8,
         *                             encryption_f u8, encryption_u u8, secret_key [16]
         *  42  SET_GATEWAY_INFO       -
         *  43  GET_GATEWAY_INFO       w_ssid str0, w_pwd str0, connection u8, connect u8, ntp u8, time_relay1 u16,
         *                             time_relay2 u16, fw_version str0, model u8, connection_status u8, rssi s8,
         *                             ntp_status u8, mqtt_status u8, mqtt_subscribed u8, mqtt_last_packet u32
         *  44  SET_MOTOR_HANDLE_INFO  -
         *  45  GET_MOTOR_HANDLE_INFO  led1 u8, led2 u8, m_steps u8, close_offset u8, close_delay_ms u16
         * 136  FILE_DOWNLOAD_INIT     -
         * 137  FILE_DOWNLOAD_DATA     -   (PacketID = the echoed packet_id)
         */

        /// <summary>Reads a reply body field by field; past the end of the message it throws.</summary>
        public class C_ReplyReader
        {
            /// <summary>
            /// The whole received frame, not just the body; Position and _end are absolute offsets
            /// into it.
            /// </summary>
            private readonly byte[] _data;
            /// <summary>
            /// Exclusive limit taken from message_len, so the trailing padding is never read.
            /// </summary>
            private readonly int _end;
            /// <summary>
            /// The next byte to read. Each read moves it past the bytes it consumed, so fields must
            /// be read in wire order.
            /// </summary>
            public int Position { get; private set; }

            /// <summary>
            /// Does not check start or end against the array; MsgParse checks end before it creates
            /// the reader.
            /// </summary>
            public C_ReplyReader(byte[] data, int start, int end)
            {
                _data = data;
                Position = start;
                _end = end;
            }

            /// <summary>
            /// Copies len bytes and advances. Asking for more than is left, or for a negative len,
            /// throws IndexOutOfRangeException, which MsgParse turns into false. For example, at
            /// Position 24 with _end 26, Bytes(2) succeeds and Bytes(3) throws.
            /// </summary>
            public byte[] Bytes(int len)
            {
                if (len < 0 || Position + len > _end) throw new IndexOutOfRangeException("Reply body too short");
                byte[] ret = new byte[len];
                Array.Copy(_data, Position, ret, 0, len);
                Position += len;
                return ret;
            }

            /// <summary>
            /// Two hex digits per byte, in frame order; for example, bytes 01 23 give "0123".
            /// </summary>
            public string Hex(int len)
            {
                byte[] bytes = Bytes(len);
                return Rutine.Byte2HexStr(bytes, 0, bytes.Length);
            }

            /// <summary>
            /// Parses the hex as a big-endian number. Convert.ToInt32 with base 16 treats eight
            /// digits with the top bit set as negative, so FFFFFFFE gives -2, and more than eight
            /// digits throws; use it only for fields of up to four bytes. For example, the byte 0A
            /// gives 10.
            /// </summary>
            public int Int(int len)
            {
                return Convert.ToInt32(Hex(len), 16);
            }

            /// <summary>
            /// Searches for the zero only inside the body. The bytes between Position and the zero
            /// are decoded as UTF-8, and Position moves past the zero. A zero right at Position
            /// gives an empty string; no zero before _end throws.
            /// </summary>
            public string Str0()
            {
                int zero = Array.IndexOf(_data, (byte)0, Position, _end - Position);
                if (zero < 0) throw new IndexOutOfRangeException("Reply string not terminated");
                string ret = System.Text.Encoding.UTF8.GetString(_data, Position, zero - Position);
                Position = zero + 1;
                return ret;
            }

            /// <summary>
            /// Everything left up to _end, or an empty array when the body has already been read to
            /// the end.
            /// </summary>
            public byte[] Rest()
            {
                return Bytes(_end - Position);
            }
        }

        /// <summary>
        /// Common part of every reply: data_cmd and data_err, then the fields of the message read by
        /// ParseBody. MsgParse is false when the frame is shorter than its message_len or the body is
        /// shorter than its fields.
        /// </summary>
        public abstract class C_Response : BrilerixResponseMessage
        {
            /// <summary>
            /// Kept as two-digit hex text of the first body byte, not parsed to an int.
            /// </summary>
            public string data_cmd = "";
            /// <summary>
            /// The second body byte as two-digit hex text; it is always read, even for replies
            /// whose data_cmd reports success.
            /// </summary>
            public string data_err = "";

            /// <summary>
            /// Writes sessionId and packetIndex back onto Header before reading. The body ends at
            /// message_len + 4, the 4 being packet_type and packet_id, which message_len leaves
            /// out. For example, a GET_SYS_CLOCK reply with an 8-byte time has message_len 22, so
            /// the reader runs from 16 to 26. It returns false if the frame is shorter than that,
            /// if the end leaves no room for data_cmd and data_err, or if any read throws,
            /// including inside ParseBody.
            /// </summary>
            public bool MsgParse(byte[] cResponse, int sessionId, int packetIndex)
            {
                try
                {
                    Header.SessionID = sessionId;
                    Header.PacketIndex = packetIndex;
                    int end = Header.message_len + 4;
                    if (end > cResponse.Length || end < Header.HeaderLength() + 2) return false;
                    C_ReplyReader reader = new C_ReplyReader(cResponse, Header.HeaderLength(), end);
                    data_cmd = reader.Hex(1);
                    data_err = reader.Hex(1);
                    ParseBody(reader);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            /// <summary>
            /// The default reads nothing, so replies that carry only data_cmd and data_err need no
            /// override, and extra body bytes are left unread.
            /// </summary>
            protected virtual void ParseBody(C_ReplyReader reader) { }
        }

        /// <summary>
        /// One FINGER record read in wire order. Read takes each field's byte width from the _len
        /// fields, so changing one changes how every following field lines up.
        /// </summary>
        public class C_FingerItem
        {
            public string data_uid = "";
            public string data_userix = "";
            public string data_io = "";
            public string data_active = "";
            public string data_timerx = "";
            public string data_timerx_en = "";
            public string data_fingerno = "";
            public string data_role = "";

            public int data_uid_len = 2;
            public int data_userix_len = 1;
            public int data_io_len = 1;
            public int data_active_len = 1;
            public int data_timerx_len = 1;
            public int data_timerx_en_len = 1;
            public int data_fingerno_len = 1;
            public int data_role_len = 1;

            /// <summary>
            /// Consumes exactly 9 bytes (2 + 7 × 1), so a GET_FINGER_ALL reply with count n needs
            /// 9n bytes after its count.
            /// </summary>
            public static C_FingerItem Read(C_ReplyReader reader)
            {
                C_FingerItem item = new C_FingerItem();
                item.data_uid = reader.Hex(item.data_uid_len);
                item.data_userix = reader.Hex(item.data_userix_len);
                item.data_io = reader.Hex(item.data_io_len);
                item.data_active = reader.Hex(item.data_active_len);
                item.data_timerx = reader.Hex(item.data_timerx_len);
                item.data_timerx_en = reader.Hex(item.data_timerx_en_len);
                item.data_fingerno = reader.Hex(item.data_fingerno_len);
                item.data_role = reader.Hex(item.data_role_len);
                return item;
            }
        }

        public class C_NfcItem
        {
            public string data_phoneix = "";
            public string data_userix = "";
            public string data_io = "";
            public string data_active = "";
            public string data_timerx = "";
            public string data_timerx_en = "";
            public string data_phone_type = "";
            public string data_imei = "";

            public int data_phoneix_len = 1;
            public int data_userix_len = 1;
            public int data_io_len = 1;
            public int data_active_len = 1;
            public int data_timerx_len = 1;
            public int data_timerx_en_len = 1;
            public int data_phone_type_len = 1;

            /// <summary>
            /// Seven one-byte fields and then a zero-terminated IMEI, so records have no fixed size
            /// and a list must be read strictly in sequence.
            /// </summary>
            public static C_NfcItem Read(C_ReplyReader reader)
            {
                C_NfcItem item = new C_NfcItem();
                item.data_phoneix = reader.Hex(item.data_phoneix_len);
                item.data_userix = reader.Hex(item.data_userix_len);
                item.data_io = reader.Hex(item.data_io_len);
                item.data_active = reader.Hex(item.data_active_len);
                item.data_timerx = reader.Hex(item.data_timerx_len);
                item.data_timerx_en = reader.Hex(item.data_timerx_en_len);
                item.data_phone_type = reader.Hex(item.data_phone_type_len);
                item.data_imei = reader.Str0();
                return item;
            }
        }

        public class C_KeyCodeItem
        {
            public string data_keyix = "";
            public string data_UserIx = "";
            public string data_io = "";
            public string data_active = "";
            public string data_timerx = "";
            public string data_timerxen = "";
            public string data_KeyCode = "";

            public int data_keyix_len = 1;
            public int data_UserIx_len = 1;
            public int data_io_len = 1;
            public int data_active_len = 1;
            public int data_timerx_len = 1;
            public int data_timerxen_len = 1;

            /// <summary>
            /// Six one-byte fields and then the keycode text; for example, keycode "1234" makes the
            /// record 6 + 5 = 11 bytes.
            /// </summary>
            public static C_KeyCodeItem Read(C_ReplyReader reader)
            {
                C_KeyCodeItem item = new C_KeyCodeItem();
                item.data_keyix = reader.Hex(item.data_keyix_len);
                item.data_UserIx = reader.Hex(item.data_UserIx_len);
                item.data_io = reader.Hex(item.data_io_len);
                item.data_active = reader.Hex(item.data_active_len);
                item.data_timerx = reader.Hex(item.data_timerx_len);
                item.data_timerxen = reader.Hex(item.data_timerxen_len);
                item.data_KeyCode = reader.Str0();
                return item;
            }
        }

        public class C_UserItem
        {
            public string data_userix = "";
            public string data_active = "";
            public string data_name = "";

            public int data_userix_len = 1;
            public int data_active_len = 1;

            /// <summary>
            /// The user index and active byte, then the name. A user with an empty name still takes
            /// 3 bytes: two fields and the terminator.
            /// </summary>
            public static C_UserItem Read(C_ReplyReader reader)
            {
                C_UserItem item = new C_UserItem();
                item.data_userix = reader.Hex(item.data_userix_len);
                item.data_active = reader.Hex(item.data_active_len);
                item.data_name = reader.Str0();
                return item;
            }
        }

        public class C_TimerItem
        {
            public string data_timerx = "";
            public string data_active = "";
            public string data_name = "";
            public string data_tstart = "";
            public string data_tend = "";
            public string data_ttype = "";
            public string data_mday = "";
            public string data_io = "";
            /// <summary>
            /// Starts empty and is filled by Read; a timer with a user count of 0 keeps an empty
            /// list rather than null.
            /// </summary>
            public System.Collections.Generic.List<string> data_users = new System.Collections.Generic.List<string>();

            public int data_timerx_len = 1;
            public int data_active_len = 1;
            public int data_tstart_len = 4;
            public int data_tend_len = 4;
            public int data_ttype_len = 1;
            public int data_mday_len = 1;
            public int data_io_len = 1;
            public int data_user_count_len = 1;
            public int data_userix_len = 1;

            /// <summary>
            /// After the fixed part, the record carries its own user count and that many one-byte
            /// user indices, each kept as hex text. For example, a count of 2 followed by 03 07
            /// adds "03" and "07" to data_users. The name sits in the middle, so tstart and the
            /// fields after it start wherever the terminator ends.
            /// </summary>
            public static C_TimerItem Read(C_ReplyReader reader)
            {
                C_TimerItem item = new C_TimerItem();
                item.data_timerx = reader.Hex(item.data_timerx_len);
                item.data_active = reader.Hex(item.data_active_len);
                item.data_name = reader.Str0();
                item.data_tstart = reader.Hex(item.data_tstart_len);
                item.data_tend = reader.Hex(item.data_tend_len);
                item.data_ttype = reader.Hex(item.data_ttype_len);
                item.data_mday = reader.Hex(item.data_mday_len);
                item.data_io = reader.Hex(item.data_io_len);
                int users = reader.Int(item.data_user_count_len);
                for (int i = 0; i < users; i++) item.data_users.Add(reader.Hex(item.data_userix_len));
                return item;
            }
        }

        public class C_LogItem
        {
            public string data_id = "";
            public string data_type = "";
            public string data_time = "";
            public string data_userix = "";
            public string data_auth_id = "";
            public string data_source = "";

            public int data_id_len = 2;
            public int data_type_len = 1;
            public int data_time_len = 4;
            public int data_userix_len = 1;
            public int data_auth_id_len = 1;
            public int data_source_len = 1;

            /// <summary>
            /// Fixed 10-byte record: 2 + 1 + 4 + 1 + 1 + 1, every field kept as hex text.
            /// </summary>
            public static C_LogItem Read(C_ReplyReader reader)
            {
                C_LogItem item = new C_LogItem();
                item.data_id = reader.Hex(item.data_id_len);
                item.data_type = reader.Hex(item.data_type_len);
                item.data_time = reader.Hex(item.data_time_len);
                item.data_userix = reader.Hex(item.data_userix_len);
                item.data_auth_id = reader.Hex(item.data_auth_id_len);
                item.data_source = reader.Hex(item.data_source_len);
                return item;
            }
        }

        /// <summary>
        /// Reads the count in countLen bytes, then exactly that many records with the given reader
        /// function. A count of 0 gives an empty list. A count larger than the records present
        /// makes a read throw, which fails the whole parse: for example, a count of 3 with two NFC
        /// records present throws on the third.
        /// </summary>
        private static System.Collections.Generic.List<T> ReadList<T>(C_ReplyReader reader, int countLen, Func<C_ReplyReader, T> read)
        {
            var list = new System.Collections.Generic.List<T>();
            int count = reader.Int(countLen);
            for (int i = 0; i < count; i++) list.Add(read(reader));
            return list;
        }

        public class C_GetFingerUID_Response : C_Response
        {
            /// <summary>
            /// Stays null until ParseBody runs, so it is null on a response whose MsgParse returned
            /// false before the body.
            /// </summary>
            public C_FingerItem data_finger;

            protected override void ParseBody(C_ReplyReader reader)
            {
                data_finger = C_FingerItem.Read(reader);
            }
        }

        public class C_GetFingerName_Response : C_Response
        {
            public string data_userix = "";
            public string data_name = "";

            public int data_userix_len = 1;

            /// <summary>
            /// Reads the one-byte index, then the zero-terminated name up to its zero.
            /// </summary>
            protected override void ParseBody(C_ReplyReader reader)
            {
                data_userix = reader.Hex(data_userix_len);
                data_name = reader.Str0();
            }
        }

        public class C_GetFingerAll_Response : C_Response
        {
            public System.Collections.Generic.List<C_FingerItem> data_fingers;

            /// <summary>
            /// The count here is two bytes, while the NFC, keycode, user and timer lists use
            /// one-byte counts.
            /// </summary>
            public int data_count_len = 2;

            protected override void ParseBody(C_ReplyReader reader)
            {
                data_fingers = ReadList(reader, data_count_len, C_FingerItem.Read);
            }
        }

        /// <summary>
        /// The body is only data_cmd and data_err, which C_Response already reads.
        /// </summary>
        public class C_SetFingerInfo_Response : C_Response { }

        public class C_SetSysClock_Response : C_Response { }

        public class C_GetSysClock_Response : C_Response
        {
            public string data_time = "";

            /// <summary>
            /// Eight bytes, read into 16 hex digits and not converted to a date here.
            /// </summary>
            public int data_time_len = 8;

            protected override void ParseBody(C_ReplyReader reader)
            {
                data_time = reader.Hex(data_time_len);
            }
        }

        public class C_SetTimerxInfo_Response : C_Response
        {
            public string data_timerx = "";

            /// <summary>
            /// The one-byte timer index the reply returns, kept as hex text.
            /// </summary>
            public int data_timerx_len = 1;

            protected override void ParseBody(C_ReplyReader reader)
            {
                data_timerx = reader.Hex(data_timerx_len);
            }
        }

        public class C_GetTimerxInfo_Response : C_Response
        {
            public System.Collections.Generic.List<C_TimerItem> data_timers;

            /// <summary>
            /// A one-byte count, so a single reply lists at most 255 timers.
            /// </summary>
            public int data_count_len = 1;

            protected override void ParseBody(C_ReplyReader reader)
            {
                data_timers = ReadList(reader, data_count_len, C_TimerItem.Read);
            }
        }

        public class C_SetNfcNew_Response : C_Response
        {
            /// <summary>
            /// Parsed to an int, unlike most reply fields, which stay hex text.
            /// </summary>
            public int nfcid;

            public int nfcid_len = 1;

            protected override void ParseBody(C_ReplyReader reader)
            {
                nfcid = reader.Int(nfcid_len);
            }
        }

        public class C_SetNfcInfo_Response : C_Response { }

        public class C_GetNfcInfo_Response : C_Response
        {
            public string data_phoneix = "";
            public string data_userix = "";
            public string data_io = "";
            public string data_active = "";
            public string data_timerx = "";
            public string data_timerx_en = "";
            public string data_phone_type = "";
            public string data_imei = "";

            /// <summary>
            /// Reads one NFC record through C_NfcItem.Read and copies its fields out, so the single
            /// and list replies decode the record the same way.
            /// </summary>
            protected override void ParseBody(C_ReplyReader reader)
            {
                C_NfcItem nfc = C_NfcItem.Read(reader);
                data_phoneix = nfc.data_phoneix;
                data_userix = nfc.data_userix;
                data_io = nfc.data_io;
                data_active = nfc.data_active;
                data_timerx = nfc.data_timerx;
                data_timerx_en = nfc.data_timerx_en;
                data_phone_type = nfc.data_phone_type;
                data_imei = nfc.data_imei;
            }
        }

        public class C_GetNfcAll_Response : C_Response
        {
            public System.Collections.Generic.List<C_NfcItem> data_nfcs;

            /// <summary>
            /// A one-byte count, followed by variable-length NFC records.
            /// </summary>
            public int data_count_len = 1;

            protected override void ParseBody(C_ReplyReader reader)
            {
                data_nfcs = ReadList(reader, data_count_len, C_NfcItem.Read);
            }
        }

        public class C_SetUserName_Response : C_Response
        {
            public int userid;

            public int userid_len = 1;

            protected override void ParseBody(C_ReplyReader reader)
            {
                // The one-byte id parsed to an int, in 0 to 255.
                userid = reader.Int(userid_len);
            }
        }

        public class C_GetUserAll_Response : C_Response
        {
            public System.Collections.Generic.List<C_UserItem> data_users;

            /// <summary>
            /// A one-byte count, followed by the user records.
            /// </summary>
            public int data_count_len = 1;

            protected override void ParseBody(C_ReplyReader reader)
            {
                data_users = ReadList(reader, data_count_len, C_UserItem.Read);
            }
        }

        public class C_SetNewEnroll_Response : C_Response { }

        public class C_GetSystemInfo_Response : C_Response
        {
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

            public int data_ip_len = 4;
            public int data_port_len = 2;
            public int data_encryption_len = 1;
            public int data_hled_len = 1;
            public int data_sled_len = 1;
            public int data_io_locker_len = 2;
            public int data_io_user_len = 2;
            public int data_key_length_len = 1;
            public int data_bell_io_len = 1;
            public int data_sensor_io_len = 1;
            public int data_admin_IMEI_len = 8;

            /// <summary>
            /// data_ip stays as 8 hex digits, one pair per address byte, and data_admin_IMEI as 16.
            /// The ssid and pwd texts sit in the middle, so the fields after them start wherever
            /// pwd's terminator ends.
            /// </summary>
            protected override void ParseBody(C_ReplyReader reader)
            {
                data_ip = reader.Hex(data_ip_len);
                data_port = reader.Hex(data_port_len);
                data_encryption = reader.Hex(data_encryption_len);
                data_ssid = reader.Str0();
                data_pwd = reader.Str0();
                data_hled = reader.Hex(data_hled_len);
                data_sled = reader.Hex(data_sled_len);
                data_io_locker = reader.Hex(data_io_locker_len);
                data_io_user = reader.Hex(data_io_user_len);
                data_key_length = reader.Hex(data_key_length_len);
                data_bell_io = reader.Hex(data_bell_io_len);
                data_sensor_io = reader.Hex(data_sensor_io_len);
                data_admin_IMEI = reader.Hex(data_admin_IMEI_len);
            }
        }

        public class C_SetSystemInfo_Response : C_Response { }

        public class C_GetDeviceInfo_Response : C_Response
        {
            public string data_model = "";
            public string data_model_hw = "";
            public string data_model_io = "";
            public string data_model_io_hw = "";
            public string data_model_no = "";
            public string data_extra_data_fsw = "";
            public string data_protocol_version = "";
            public string data_fw_checksum = "";
            public string data_main_fw_version = "";
            public string data_main_fw_update_counter = "";
            public string data_main_fw_built = "";
            public string data_main_fw_uid1 = "";
            public string data_main_fw_uid2 = "";
            public string data_main_fw_uid3 = "";
            public string data_io_fw_version = "";
            public string data_io_fw_built = "";
            public string data_io_fw_uid1 = "";
            public string data_io_fw_uid2 = "";
            public string data_io_fw_uid3 = "";
            public string data_bt_stack_version = "";
            public string data_data_storage = "";
            public string data_max_fp = "";
            public string data_fp = "";
            public string data_fp_sw = "";
            public string data_peripheral = "";
            public string data_uptime = "";
            public string data_counter_main_lock = "";
            public string data_temperature = "";

            public int data_model_len = 1;
            public int data_model_hw_len = 1;
            public int data_model_io_len = 1;
            public int data_model_io_hw_len = 1;
            public int data_model_no_len = 1;
            public int data_extra_data_fsw_len = 1;
            public int data_protocol_version_len = 1;
            public int data_fw_checksum_len = 1;
            public int data_main_fw_update_counter_len = 2;
            public int data_main_fw_built_len = 4;
            public int data_main_fw_uid1_len = 4;
            public int data_main_fw_uid2_len = 4;
            public int data_main_fw_uid3_len = 4;
            public int data_io_fw_built_len = 4;
            public int data_io_fw_uid1_len = 4;
            public int data_io_fw_uid2_len = 4;
            public int data_io_fw_uid3_len = 4;
            public int data_data_storage_len = 2;
            public int data_max_fp_len = 2;
            public int data_fp_len = 2;
            public int data_peripheral_len = 4;
            public int data_uptime_len = 4;
            public int data_counter_main_lock_len = 4;
            public int data_temperature_len = 1;

            /// <summary>
            /// The fields are read in a fixed order. Two zero-terminated texts, bt_stack_version
            /// and fp_sw, sit between fixed fields, so a missing terminator fails the whole parse.
            /// </summary>
            protected override void ParseBody(C_ReplyReader reader)
            {
                data_model = reader.Hex(data_model_len);
                data_model_hw = reader.Hex(data_model_hw_len);
                data_model_io = reader.Hex(data_model_io_len);
                data_model_io_hw = reader.Hex(data_model_io_hw_len);
                data_model_no = reader.Hex(data_model_no_len);
                data_extra_data_fsw = reader.Hex(data_extra_data_fsw_len);
                data_protocol_version = reader.Hex(data_protocol_version_len);
                data_fw_checksum = reader.Hex(data_fw_checksum_len);
                // Reads major, minor and a two-byte build and joins them with dots; for example,
                // the bytes 02 05 00 0C give "2.5.12". C# evaluates the three Int calls left to
                // right, which keeps the reads in wire order.
                data_main_fw_version = reader.Int(1) + "." + reader.Int(1) + "." + reader.Int(2);
                data_main_fw_update_counter = reader.Hex(data_main_fw_update_counter_len);
                data_main_fw_built = reader.Hex(data_main_fw_built_len);
                data_main_fw_uid1 = reader.Hex(data_main_fw_uid1_len);
                data_main_fw_uid2 = reader.Hex(data_main_fw_uid2_len);
                data_main_fw_uid3 = reader.Hex(data_main_fw_uid3_len);
                data_io_fw_version = reader.Int(1) + "." + reader.Int(1) + "." + reader.Int(2);
                data_io_fw_built = reader.Hex(data_io_fw_built_len);
                data_io_fw_uid1 = reader.Hex(data_io_fw_uid1_len);
                data_io_fw_uid2 = reader.Hex(data_io_fw_uid2_len);
                data_io_fw_uid3 = reader.Hex(data_io_fw_uid3_len);
                data_bt_stack_version = reader.Str0();
                data_data_storage = reader.Hex(data_data_storage_len);
                data_max_fp = reader.Hex(data_max_fp_len);
                data_fp = reader.Hex(data_fp_len);
                data_fp_sw = reader.Str0();
                data_peripheral = reader.Hex(data_peripheral_len);
                data_uptime = reader.Hex(data_uptime_len);
                data_counter_main_lock = reader.Hex(data_counter_main_lock_len);
                data_temperature = reader.Hex(data_temperature_len);
            }
        }

        public class C_SetTimerxNew_Response : C_Response
        {
            public int timerxid;

            public int timerxid_len = 1;

            protected override void ParseBody(C_ReplyReader reader)
            {
                // The one-byte index from the reply, parsed to an int.
                timerxid = reader.Int(timerxid_len);
            }
        }

        public class C_GetSystemState_Response : C_Response
        {
            public string data_state = "";
            public string data_state_ext = "";

            public int data_state_len = 2;
            public int data_state_ext_len = 1;

            /// <summary>
            /// Two-byte state, then a one-byte extension, both kept as hex text.
            /// </summary>
            protected override void ParseBody(C_ReplyReader reader)
            {
                data_state = reader.Hex(data_state_len);
                data_state_ext = reader.Hex(data_state_ext_len);
            }
        }

        public class C_SetKeyCodeNew_Response : C_Response
        {
            public int keycodeId;

            public int keycodeId_len = 1;

            protected override void ParseBody(C_ReplyReader reader)
            {
                // The one-byte id parsed to an int.
                keycodeId = reader.Int(keycodeId_len);
            }
        }

        public class C_SetKeyCodeInfo_Response : C_Response { }

        public class C_GetKeyCodeInfo_Response : C_Response
        {
            public string data_keyix = "";
            public string data_UserIx = "";
            public string data_io = "";
            public string data_active = "";
            public string data_timerx = "";
            public string data_timerxen = "";
            public string data_KeyCode = "";

            /// <summary>
            /// Reads one KEYCODE record through C_KeyCodeItem.Read and copies its fields, the same
            /// decoding the list reply uses.
            /// </summary>
            protected override void ParseBody(C_ReplyReader reader)
            {
                C_KeyCodeItem keycode = C_KeyCodeItem.Read(reader);
                data_keyix = keycode.data_keyix;
                data_UserIx = keycode.data_UserIx;
                data_io = keycode.data_io;
                data_active = keycode.data_active;
                data_timerx = keycode.data_timerx;
                data_timerxen = keycode.data_timerxen;
                data_KeyCode = keycode.data_KeyCode;
            }
        }

        public class C_GetKeyCodeAll_Response : C_Response
        {
            public System.Collections.Generic.List<C_KeyCodeItem> data_keycodes;

            /// <summary>
            /// A one-byte count, followed by variable-length keycode records.
            /// </summary>
            public int data_count_len = 1;

            protected override void ParseBody(C_ReplyReader reader)
            {
                data_keycodes = ReadList(reader, data_count_len, C_KeyCodeItem.Read);
            }
        }

        public class C_GetLogData_Response : C_Response
        {
            public System.Collections.Generic.List<C_LogItem> data_logs;

            /// <summary>
            /// A two-byte count, followed by fixed 10-byte log records, so n entries need 2 + 10n
            /// body bytes after data_err.
            /// </summary>
            public int data_count_len = 2;

            protected override void ParseBody(C_ReplyReader reader)
            {
                data_logs = ReadList(reader, data_count_len, C_LogItem.Read);
            }
        }

        public class C_SetUiInfo_Response : C_Response { }

        public class C_GetUiInfo_Response : C_Response
        {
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

            /// <summary>
            /// Sixteen one-byte values in the same order SetUiInfoMsg sends them, but with no mask
            /// in front.
            /// </summary>
            protected override void ParseBody(C_ReplyReader reader)
            {
                data_buzzer = reader.Hex(data_buzzer_len);
                data_rgb = reader.Hex(data_rgb_len);
                data_rgb_idle = reader.Hex(data_rgb_idle_len);
                data_keyboard = reader.Hex(data_keyboard_len);
                data_keyboard_act = reader.Hex(data_keyboard_act_len);
                data_keyboard_thre = reader.Hex(data_keyboard_thre_len);
                data_bell_thre = reader.Hex(data_bell_thre_len);
                data_key_config_LP_MODE = reader.Hex(data_key_config_LP_MODE_len);
                data_key_config_TTD = reader.Hex(data_key_config_TTD_len);
                data_key_config_ATD = reader.Hex(data_key_config_ATD_len);
                data_key_config_DI = reader.Hex(data_key_config_DI_len);
                data_key_config_TRD = reader.Hex(data_key_config_TRD_len);
                data_key_config_DHT = reader.Hex(data_key_config_DHT_len);
                data_key_config_CHARGE_TIME = reader.Hex(data_key_config_CHARGE_TIME_len);
                data_key_config_PULSE_SCALE = reader.Hex(data_key_config_PULSE_SCALE_len);
                data_key_config_KEY_PRESS_TIME = reader.Hex(data_key_config_KEY_PRESS_TIME_len);
            }
        }

        public class C_SetUnlockedEntrance_Response : C_Response { }

        public class C_GetUnlockedEntrance_Response : C_Response
        {
            public string data_time = "";
            public string data_io = "";

            public int data_time_len = 2;
            public int data_io_len = 1;

            /// <summary>
            /// A two-byte time and a one-byte io, both kept as hex text.
            /// </summary>
            protected override void ParseBody(C_ReplyReader reader)
            {
                data_time = reader.Hex(data_time_len);
                data_io = reader.Hex(data_io_len);
            }
        }

        public class C_SetIORelay_Response : C_Response { }

        public class C_SetLoginInfo_Response : C_Response { }

        public class C_SetFpInfo_Response : C_Response { }

        public class C_GetFpInfo_Response : C_Response
        {
            public string data_far = "";
            public string data_coverage = "";

            public int data_far_len = 1;
            public int data_coverage_len = 1;

            /// <summary>
            /// Two one-byte values kept as hex text.
            /// </summary>
            protected override void ParseBody(C_ReplyReader reader)
            {
                data_far = reader.Hex(data_far_len);
                data_coverage = reader.Hex(data_coverage_len);
            }
        }

        public class C_GetFPImage_Response : C_Response
        {
            public byte[] data_image;

            /// <summary>
            /// Takes every body byte after data_err, so the image is message_len - 14 bytes long
            /// and the padding is excluded.
            /// </summary>
            protected override void ParseBody(C_ReplyReader reader)
            {
                data_image = reader.Rest();
            }
        }

        public class C_GetRLoginAccess_Response : C_Response
        {
            public string data_sys_info = "";
            public string data_token = "";
            public string data_challenge = "";

            public int data_sys_info_len = 4;
            public int data_token_len = 4;
            public int data_challenge_len = 16;

            /// <summary>
            /// A fixed 24 bytes after data_cmd and data_err, all kept as hex text: 8, 8 and 32
            /// digits.
            /// </summary>
            protected override void ParseBody(C_ReplyReader reader)
            {
                data_sys_info = reader.Hex(data_sys_info_len);
                data_token = reader.Hex(data_token_len);
                data_challenge = reader.Hex(data_challenge_len);
            }
        }

        public class C_SetRLoginTask_Response : C_Response { }

        public class C_SetUserTimerLink_Response : C_Response { }

        public class C_SetGeoData_Response : C_Response { }

        public class C_GetGeoData_Response : C_Response
        {
            public string data_latitude = "";
            public string data_longitude = "";
            public string data_height = "";
            public string data_time_zone = "";
            public string data_daylight = "";
            public string data_enable = "";
            public string data_horizont_off = "";
            public string data_status = "";
            public string data_sunrise = "";
            public string data_sunset = "";

            public int data_latitude_len = 4;
            public int data_longitude_len = 4;
            public int data_height_len = 2;
            public int data_time_zone_len = 1;
            public int data_daylight_len = 1;
            public int data_enable_len = 1;
            public int data_horizont_off_len = 1;
            public int data_status_len = 1;
            public int data_sunrise_len = 2;
            public int data_sunset_len = 2;

            /// <summary>
            /// Signed fields such as latitude are kept as raw hex, so a value of -1000000 reads as
            /// FFF0BDC0. C_ReplyReader.Int would turn the same four bytes back into -1000000,
            /// because Convert.ToInt32 with base 16 reads them as two's complement.
            /// </summary>
            protected override void ParseBody(C_ReplyReader reader)
            {
                data_latitude = reader.Hex(data_latitude_len);
                data_longitude = reader.Hex(data_longitude_len);
                data_height = reader.Hex(data_height_len);
                data_time_zone = reader.Hex(data_time_zone_len);
                data_daylight = reader.Hex(data_daylight_len);
                data_enable = reader.Hex(data_enable_len);
                data_horizont_off = reader.Hex(data_horizont_off_len);
                data_status = reader.Hex(data_status_len);
                data_sunrise = reader.Hex(data_sunrise_len);
                data_sunset = reader.Hex(data_sunset_len);
            }
        }

        public class C_SetMQTTInfo_Response : C_Response { }

        public class C_GetMQTTInfo_Response : C_Response
        {
            public string data_user_name = "";
            public string data_user_pwd = "";
            public string data_port = "";
            public string data_server = "";
            public string data_client_id = "";
            public string data_user_status = "";
            public string data_encryption_f = "";
            public string data_encryption_u = "";
            public string data_secret_key = "";

            public int data_port_len = 2;
            public int data_user_status_len = 1;
            public int data_encryption_f_len = 1;
            public int data_encryption_u_len = 1;
            public int data_secret_key_len = 16;

            /// <summary>
            /// Four zero-terminated texts are interleaved with fixed fields, so one missing
            /// terminator fails the whole parse. The secret key is kept as 32 hex digits.
            /// </summary>
            protected override void ParseBody(C_ReplyReader reader)
            {
                data_user_name = reader.Str0();
                data_user_pwd = reader.Str0();
                data_port = reader.Hex(data_port_len);
                data_server = reader.Str0();
                data_client_id = reader.Str0();
                data_user_status = reader.Hex(data_user_status_len);
                data_encryption_f = reader.Hex(data_encryption_f_len);
                data_encryption_u = reader.Hex(data_encryption_u_len);
                data_secret_key = reader.Hex(data_secret_key_len);
            }
        }

        public class C_SetGatewayInfo_Response : C_Response { }

        public class C_GetGatewayInfo_Response : C_Response
        {
            public string data_w_ssid = "";
            public string data_w_pwd = "";
            public string data_connection = "";
            public string data_connect = "";
            public string data_ntp = "";
            public string data_time_relay1 = "";
            public string data_time_relay2 = "";
            public string data_fw_version = "";
            public string data_model = "";
            public string data_connection_status = "";
            public string data_rssi = "";
            public string data_ntp_status = "";
            public string data_mqtt_status = "";
            public string data_mqtt_subscribed = "";
            public string data_mqtt_last_packet = "";

            public int data_connection_len = 1;
            public int data_connect_len = 1;
            public int data_ntp_len = 1;
            public int data_time_relay1_len = 2;
            public int data_time_relay2_len = 2;
            public int data_model_len = 1;
            public int data_connection_status_len = 1;
            public int data_rssi_len = 1;
            public int data_ntp_status_len = 1;
            public int data_mqtt_status_len = 1;
            public int data_mqtt_subscribed_len = 1;
            public int data_mqtt_last_packet_len = 4;

            /// <summary>
            /// fw_version is a zero-terminated text between fixed fields, so every field after it
            /// shifts with its length. rssi is signed but kept as raw hex.
            /// </summary>
            protected override void ParseBody(C_ReplyReader reader)
            {
                data_w_ssid = reader.Str0();
                data_w_pwd = reader.Str0();
                data_connection = reader.Hex(data_connection_len);
                data_connect = reader.Hex(data_connect_len);
                data_ntp = reader.Hex(data_ntp_len);
                data_time_relay1 = reader.Hex(data_time_relay1_len);
                data_time_relay2 = reader.Hex(data_time_relay2_len);
                data_fw_version = reader.Str0();
                data_model = reader.Hex(data_model_len);
                data_connection_status = reader.Hex(data_connection_status_len);
                data_rssi = reader.Hex(data_rssi_len);
                data_ntp_status = reader.Hex(data_ntp_status_len);
                data_mqtt_status = reader.Hex(data_mqtt_status_len);
                data_mqtt_subscribed = reader.Hex(data_mqtt_subscribed_len);
                data_mqtt_last_packet = reader.Hex(data_mqtt_last_packet_len);
            }
        }

        public class C_SetMotorHandleInfo_Response : C_Response { }

        public class C_GetMotorHandleInfo_Response : C_Response
        {
            public string data_led1 = "";
            public string data_led2 = "";
            public string data_m_steps = "";
            public string data_close_offset = "";
            public string data_close_delay_ms = "";

            public int data_led1_len = 1;
            public int data_led2_len = 1;
            public int data_m_steps_len = 1;
            public int data_close_offset_len = 1;
            public int data_close_delay_ms_len = 2;

            /// <summary>
            /// Five values: four of one byte and the two-byte close_delay_ms, all kept as hex text.
            /// </summary>
            protected override void ParseBody(C_ReplyReader reader)
            {
                data_led1 = reader.Hex(data_led1_len);
                data_led2 = reader.Hex(data_led2_len);
                data_m_steps = reader.Hex(data_m_steps_len);
                data_close_offset = reader.Hex(data_close_offset_len);
                data_close_delay_ms = reader.Hex(data_close_delay_ms_len);
            }
        }

        /// <summary>
        /// The body is only data_cmd and data_err.
        /// </summary>
        public class C_FileDownloadInit_Response : C_Response { }

        public class C_FileDownloadData_Response : C_Response
        {
            /// <summary>
            /// Reads packet_id from the parsed header; nothing else is taken from the body of this
            /// reply.
            /// </summary>
            public int PacketID => Header.packet_id;
        }
        #endregion
	}

}
