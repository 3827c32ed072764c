/*
 * Wraps one device log record and turns its two event-type codes into what a log list shows:
 * localized text, a main icon name and a small badge icon name. MsgType picks whether user details
 * are shown, while MsgTypeUI drives DescriptionUI, TypeImage and TypeImageSmall through parallel
 * switch statements. For NFC-opened events the badge is handed on to TypeImageNfc, which depends
 * on NfcOpenType. IsAdmin can look the user up through DataController when no value was set.
 * ToString writes a semicolon-separated row whose columns line up with HeaderToString, so the two
 * must change together.
 */
using System;
using Evbevio;
using XF_BrileRix.Resources;

namespace XF_BrileRix
{
	/// <summary>
	/// Derives from BaseViewModel so the NfcOpenType setter can raise OnPropertyChanged; apart from
	/// that setter, changing a property raises no notification.
	/// </summary>
	public class DeviceLogEvent : BaseViewModel
	{
		public DeviceLogEvent()
		{
		}

		public int Id { get; set; }

		/// <summary>
		/// Raw event type; it decides DetailsUI and is the first column of ToString. The display
		/// text and icons are chosen from MsgTypeUI instead, so the two values can lead to
		/// different results for one record.
		/// </summary>
		public LOG_EVENT_TYPE MsgType { get; set; }

		/// <summary>
		/// Key for DescriptionUI, TypeImage and TypeImageSmall; the value ALL yields null from all
		/// three.
		/// </summary>
		public LOG_EVENT_TYPE_UI MsgTypeUI { get; set; }

		public DateTime Created { get; set; }

		/// <summary>
		/// Raw description text; DescriptionUI returns it only when MsgTypeUI has no case of its
		/// own.
		/// </summary>
		string _description;
		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		/// <summary>
		/// Nullable, so a record with no user gives a null Details, a null UserImage and a false
		/// IsAdmin, and an empty IDX column in ToString.
		/// </summary>
		public int? UserId { get; set; }
		/// <summary>
		/// Read only by ToString, where it fills the ActiveID column.
		/// </summary>
		public int? AuthItemId { get; set; }

		public string UserName { get; set; }

		/// <summary>
		/// Shows UserName only when UserId has a value; a name set on a record without an id is
		/// hidden here.
		/// </summary>
		public string Details => UserId != null ? UserName : null;

		/// <summary>
		/// Switches on MsgType, not MsgTypeUI: pairing success and device reboot never show user
		/// details, and every other type falls through to Details.
		/// </summary>
		public string DetailsUI
		{
			get
			{
				switch (MsgType)
				{
					case LOG_EVENT_TYPE.PAIRING_SUCCESS:
					case LOG_EVENT_TYPE.DEVICE_REBOOT:
						return null;

					default:
						return Details;
				}
			}
		}

		/// <summary>
		/// Maps MsgTypeUI to a localized message from StringResources. Types that share a message
		/// are grouped; for example all four AUTH_* success types give LogAuthenticationSuccess.
		/// Any type without a case, including the GATEWAY_RELAY_* types, falls to the default and
		/// shows the raw Description.
		/// </summary>
		public string DescriptionUI
		{
			get
			{
				switch (MsgTypeUI)
				{
					case LOG_EVENT_TYPE_UI.ALL:
						return null;

					case LOG_EVENT_TYPE_UI.AUTH_ADMIN:
					case LOG_EVENT_TYPE_UI.AUTH_FP:
					case LOG_EVENT_TYPE_UI.AUTH_NFC:
					case LOG_EVENT_TYPE_UI.AUTH_KEYCODE:
						return StringResources.LogAuthenticationSuccess;

					case LOG_EVENT_TYPE_UI.OPEN_MAIN_DOOR_AUTH_KEYCODE:
					case LOG_EVENT_TYPE_UI.OPEN_MAIN_DOOR_AUTH_NFC:
					case LOG_EVENT_TYPE_UI.OPEN_MAIN_DOOR_AUTH_FP:
					case LOG_EVENT_TYPE_UI.OPEN_MAIN_DOOR:
						return StringResources.LogDoorlockOpen;

					case LOG_EVENT_TYPE_UI.OPEN_SECOND_RELAY_AUTH_KEYCODE:
					case LOG_EVENT_TYPE_UI.OPEN_SECOND_RELAY_AUTH_NFC:
					case LOG_EVENT_TYPE_UI.OPEN_SECOND_RELAY_AUTH_FP:
					case LOG_EVENT_TYPE_UI.OPEN_SECOND_RELAY:
						return StringResources.LogRelayOpen;

					case LOG_EVENT_TYPE_UI.OPEN_MAINDOOR_SECOND_RELAY_AUTH_KEYCODE:
					case LOG_EVENT_TYPE_UI.OPEN_MAINDOOR_SECOND_RELAY_AUTH_NFC:
					case LOG_EVENT_TYPE_UI.OPEN_MAINDOOR_SECOND_RELAY_AUTH_FP:
					case LOG_EVENT_TYPE_UI.OPEN_MAINDOOR_SECOND_RELAY:
						return StringResources.LogDoorlockRelayOpen;

					case LOG_EVENT_TYPE_UI.WIFI_ENABLED_AUTH_FP:
					case LOG_EVENT_TYPE_UI.WIFI_ENABLED:
						return StringResources.LogWifiON;

					case LOG_EVENT_TYPE_UI.WIFI_DISABLED:
						return StringResources.LogWifiOFF;

					case LOG_EVENT_TYPE_UI.FP_IO_CHANGED:
						return StringResources.LogSettingFPChanged;

					case LOG_EVENT_TYPE_UI.NFC_IO_CHANGED:
						return StringResources.LogSettingNfcChanged;

					case LOG_EVENT_TYPE_UI.KEYCODE_IO_CHANGED:
						return StringResources.LogSettingNumcodeChanged;

					case LOG_EVENT_TYPE_UI.ADD_USER:
						return StringResources.LogUserAdded;

					case LOG_EVENT_TYPE_UI.DELETE_USER:
						return StringResources.LogUserDeleted;

					case LOG_EVENT_TYPE_UI.ADD_FP:
						return StringResources.LogFPAdded;

					case LOG_EVENT_TYPE_UI.ADD_NFC:
						return StringResources.LogNfcAdded;

					case LOG_EVENT_TYPE_UI.ADD_KEYCODE:
						return StringResources.LogNumcodeAdded;

					case LOG_EVENT_TYPE_UI.ERROR_IO_MODUL:
						return StringResources.LogErrorIoModul;

					case LOG_EVENT_TYPE_UI.AUTH_ADMIN_FAILED:
					case LOG_EVENT_TYPE_UI.AUTH_USER_FP_FAILED:
					case LOG_EVENT_TYPE_UI.AUTH_USER_NFC_FAILED:
					case LOG_EVENT_TYPE_UI.AUTH_USER_KEYCODE_FAILED:
						return StringResources.LogAuthenticationFailed;

					case LOG_EVENT_TYPE_UI.DEVICE_LOCKED:
						return StringResources.LogDeviceLocked;

					case LOG_EVENT_TYPE_UI.OPEN_SENSOR_SIGNAL:
						return StringResources.LogExternalSignal;

					case LOG_EVENT_TYPE_UI.ADD_ADMIN:
						return StringResources.LogAdminAdd;

					case LOG_EVENT_TYPE_UI.EDIT_USERNAME:
						return StringResources.LogUserModified;

					case LOG_EVENT_TYPE_UI.DELETE_FP:
					case LOG_EVENT_TYPE_UI.DELETE_NFC:
					case LOG_EVENT_TYPE_UI.DELETE_KEYCODE:
						// Deleting a fingerprint, NFC item or keycode reuses the remove-button
						// caption as its log text.
						return StringResources.RemoveButton;

					case LOG_EVENT_TYPE_UI.USER_ENABLED:
						// The user and timer enable, disable and delete events reuse toast message
						// strings instead of log-specific ones.
						return StringResources.ToastUserEnabledSuccess;

					case LOG_EVENT_TYPE_UI.USER_DISABLED:
						return StringResources.ToastUserDisabledSuccess;

					case LOG_EVENT_TYPE_UI.FP_ASSIGN_USER:
						return StringResources.LogFPAssigned;

					case LOG_EVENT_TYPE_UI.NFC_ASSIGN_USER:
						return StringResources.LogNfcAssigned;

					case LOG_EVENT_TYPE_UI.KEYCODE_ASSIGN_USER:
						return StringResources.LogNumcodeAssigned;

					case LOG_EVENT_TYPE_UI.TIMER_ADDED:
						return StringResources.LogTimerAdded;

					case LOG_EVENT_TYPE_UI.TIMER_DELETED:
						return StringResources.ToastTimerDeleteSuccess;

					case LOG_EVENT_TYPE_UI.TIMER_ENABLED:
						return StringResources.ToastTimerEnabledSuccess;

					case LOG_EVENT_TYPE_UI.TIMER_DISABLED:
						return StringResources.ToastTimerDisabledSuccess;

					case LOG_EVENT_TYPE_UI.TIMER_UPDATED:
						return StringResources.LogTimerChanged;

					case LOG_EVENT_TYPE_UI.SYSTEM_SETTINGS_UPDATE:
						return StringResources.LogSysSettingsUpdate;

					// These failure types share the message used for the AUTH_USER_*_FAILED group
					// above, so users and admins see the same text for both groups.
					case LOG_EVENT_TYPE_UI.AUTH_FP_FAILED:
					case LOG_EVENT_TYPE_UI.AUTH_NFC_FAILED:
					case LOG_EVENT_TYPE_UI.AUTH_KEYCODE_FAILED:
						return StringResources.LogAuthenticationFailed;

					case LOG_EVENT_TYPE_UI.ERROR_GENERAL:
						return StringResources.LogErrorGeneral;

					case LOG_EVENT_TYPE_UI.ERROR_MAIN_MODUL:
						return StringResources.LogErrorMainModul;

					case LOG_EVENT_TYPE_UI.ERROR_FP_SENSOR:
						return StringResources.LogErrorFPSensor;

					case LOG_EVENT_TYPE_UI.ERROR_PAIRING:
						return StringResources.LogErrorPairing;

					case LOG_EVENT_TYPE_UI.ADD_ADMIN_ERROR:
						return StringResources.LogErrorAdminAdd;

					case LOG_EVENT_TYPE_UI.ERROR_FPC_ERROR:
						return StringResources.LogErrorFPC;

					case LOG_EVENT_TYPE_UI.ERROR_NDEF_ERROR:
						return StringResources.LogErrorNDEF;

					case LOG_EVENT_TYPE_UI.DEVICE_REBOOT:
						return StringResources.LogDeviceReboot;

					case LOG_EVENT_TYPE_UI.FACTORY_RESET:
						return StringResources.LogFactoryReset;

					case LOG_EVENT_TYPE_UI.PAIRING_SUCCESS:
						return StringResources.LogPairingSuccess;

					case LOG_EVENT_TYPE_UI.FREE_ENTRANCE_ON:
						// Built from two resources, giving the form "<free entrance label>:
						// <enabled label>"; the OFF case below uses the disabled label.
						return StringResources.FreeEntranceButton + ": " + StringResources.EnabledLabel;

					case LOG_EVENT_TYPE_UI.FREE_ENTRANCE_OFF:
						return StringResources.FreeEntranceButton + ": " + StringResources.DisabledLabel;

					case LOG_EVENT_TYPE_UI.DB_CORRUPTED_FACTORY_RESET:
						return StringResources.LogFactoryResetCorrupt;

					case LOG_EVENT_TYPE_UI.BT_ENABLED:
						return StringResources.LogBtON;

					case LOG_EVENT_TYPE_UI.BT_DISABLED:
						return StringResources.LogBtOFF;

					// Fallback for unlisted types, so a new MsgTypeUI value shows the device's own
					// Description until it gets a case here.
					default:
						return Description;
				}
			}
		}

		/// <summary>
		/// Returns the image resource name of the main icon for MsgTypeUI, or null for ALL and for
		/// any type without a case. Failed authentications get a red icon for their method:
		/// fingerprint, NFC or keycode.
		/// </summary>
		public string TypeImage
		{
			get
			{
				switch (MsgTypeUI)
				{
					case LOG_EVENT_TYPE_UI.ALL:
						return null;

					// Admin acknowledged + relay opened

					case LOG_EVENT_TYPE_UI.AUTH_ADMIN:
						// An admin authentication gets the green fingerprint, while the user
						// AUTH_* types below all get the gray door icon.
						return "fingerprint_big_green";

					case LOG_EVENT_TYPE_UI.AUTH_FP:
						return "door_gray_small";

					case LOG_EVENT_TYPE_UI.AUTH_NFC:
						return "door_gray_small";

					case LOG_EVENT_TYPE_UI.AUTH_KEYCODE:
						return "door_gray_small";

					// Admin authentication failed

					case LOG_EVENT_TYPE_UI.AUTH_ADMIN_FAILED:
						return "fingerprint_big_red";

					// User authentication failed

					case LOG_EVENT_TYPE_UI.AUTH_USER_FP_FAILED:
					case LOG_EVENT_TYPE_UI.AUTH_FP_FAILED:
						return "fingerprint_big_red";

					case LOG_EVENT_TYPE_UI.AUTH_USER_NFC_FAILED:
					case LOG_EVENT_TYPE_UI.AUTH_NFC_FAILED:
						return "nfc_red_big";

					case LOG_EVENT_TYPE_UI.AUTH_USER_KEYCODE_FAILED:
					case LOG_EVENT_TYPE_UI.AUTH_KEYCODE_FAILED:
						return "numkey_red_big";

					case LOG_EVENT_TYPE_UI.DEVICE_LOCKED:
						return "exclamation";

					// Main door opened


					case LOG_EVENT_TYPE_UI.OPEN_MAINDOOR_SECOND_RELAY_AUTH_KEYCODE:
					case LOG_EVENT_TYPE_UI.OPEN_MAINDOOR_SECOND_RELAY_AUTH_NFC:
					case LOG_EVENT_TYPE_UI.OPEN_MAINDOOR_SECOND_RELAY_AUTH_FP:
					case LOG_EVENT_TYPE_UI.OPEN_MAIN_DOOR_AUTH_KEYCODE:
					case LOG_EVENT_TYPE_UI.OPEN_MAIN_DOOR_AUTH_NFC:
					case LOG_EVENT_TYPE_UI.OPEN_MAIN_DOOR_AUTH_FP:
					case LOG_EVENT_TYPE_UI.OPEN_MAIN_DOOR:
						return "door_gray_small";

					// Relay opened... small msgs

					case LOG_EVENT_TYPE_UI.GATEWAY_RELAY_AUTH_KEYCODE:
					case LOG_EVENT_TYPE_UI.GATEWAY_RELAY_AUTH_NFC:
					case LOG_EVENT_TYPE_UI.GATEWAY_RELAY_AUTH_FP:
					case LOG_EVENT_TYPE_UI.OPEN_SECOND_RELAY_AUTH_KEYCODE:
					case LOG_EVENT_TYPE_UI.OPEN_SECOND_RELAY_AUTH_NFC:
					case LOG_EVENT_TYPE_UI.OPEN_SECOND_RELAY_AUTH_FP:
					case LOG_EVENT_TYPE_UI.OPEN_SECOND_RELAY:
						return "relay_gray_small";

					// The combined main door and relay opening without an auth method uses the
					// relay icon, but the same opening with an auth method uses the door icon
					// above.
					case LOG_EVENT_TYPE_UI.OPEN_MAINDOOR_SECOND_RELAY:
						return "relay_gray_small";

					case LOG_EVENT_TYPE_UI.OPEN_SENSOR_SIGNAL:
						return "arrow_right";

					// Admin acknowledged, edit users

					case LOG_EVENT_TYPE_UI.ADD_FP:
						return "fingerprint_small";

					case LOG_EVENT_TYPE_UI.ADD_NFC:
						return "nfc_gray_big";

					case LOG_EVENT_TYPE_UI.ADD_KEYCODE:
						return "numkey_gray_big";

					case LOG_EVENT_TYPE_UI.ADD_ADMIN:
						return "fingerprint_big_green";

					case LOG_EVENT_TYPE_UI.ADD_USER:
					case LOG_EVENT_TYPE_UI.EDIT_USERNAME:
						return "title_user_small";

					case LOG_EVENT_TYPE_UI.DELETE_USER:
						return "title_user_small";

					case LOG_EVENT_TYPE_UI.DELETE_FP:
						return "fingerprint_big_red";

					case LOG_EVENT_TYPE_UI.DELETE_NFC:
						return "nfc_gray_big";

					case LOG_EVENT_TYPE_UI.DELETE_KEYCODE:
						return "numkey_gray_big";

					case LOG_EVENT_TYPE_UI.USER_ENABLED:
						return "title_user_small";

					case LOG_EVENT_TYPE_UI.USER_DISABLED:
						return "title_user_small";

					case LOG_EVENT_TYPE_UI.FP_IO_CHANGED:
						return "fingerprint_small";

					case LOG_EVENT_TYPE_UI.NFC_IO_CHANGED:
						return "nfc_gray_big";

					case LOG_EVENT_TYPE_UI.KEYCODE_IO_CHANGED:
						return "numkey_gray_big";

					case LOG_EVENT_TYPE_UI.FP_ASSIGN_USER:
						return "fingerprint_big";

					case LOG_EVENT_TYPE_UI.NFC_ASSIGN_USER:
						return "nfc_gray_big";

					case LOG_EVENT_TYPE_UI.KEYCODE_ASSIGN_USER:
						return "numkey_gray_big";

					// Admin acknowledged, edit timers

					case LOG_EVENT_TYPE_UI.TIMER_ADDED:
						return "timers_small";

					case LOG_EVENT_TYPE_UI.TIMER_DELETED:
						return "timer_red";

					case LOG_EVENT_TYPE_UI.TIMER_ENABLED:
						return "timers_small";

					case LOG_EVENT_TYPE_UI.TIMER_DISABLED:
						return "timers_small";

					case LOG_EVENT_TYPE_UI.TIMER_UPDATED:
						return "timers_small";

					// System settings update

					case LOG_EVENT_TYPE_UI.SYSTEM_SETTINGS_UPDATE:
						return "menu_settings";

					// Errors

					case LOG_EVENT_TYPE_UI.ERROR_GENERAL:
					case LOG_EVENT_TYPE_UI.ERROR_IO_MODUL:
					case LOG_EVENT_TYPE_UI.ERROR_MAIN_MODUL:
					case LOG_EVENT_TYPE_UI.ERROR_FP_SENSOR:
					case LOG_EVENT_TYPE_UI.ERROR_PAIRING:
					case LOG_EVENT_TYPE_UI.ERROR_FPC_ERROR:
					case LOG_EVENT_TYPE_UI.ERROR_NDEF_ERROR:
						// All module, sensor, pairing and read errors share the settings icon; the
						// error is told apart only by DescriptionUI.
						return "menu_settings";

					case LOG_EVENT_TYPE_UI.ADD_ADMIN_ERROR:
						return "fingerprint_big_red";

					// System level

					case LOG_EVENT_TYPE_UI.DEVICE_REBOOT:
						return "menu_settings";

					case LOG_EVENT_TYPE_UI.FACTORY_RESET:
						return "menu_settings";

					case LOG_EVENT_TYPE_UI.PAIRING_SUCCESS:
						return "menu_settings";

					case LOG_EVENT_TYPE_UI.WIFI_ENABLED_AUTH_FP:
					case LOG_EVENT_TYPE_UI.WIFI_ENABLED:
						return "wifi_green";

					case LOG_EVENT_TYPE_UI.WIFI_DISABLED:
						return "wifi_gray_small";

					case LOG_EVENT_TYPE_UI.FREE_ENTRANCE_ON:
					case LOG_EVENT_TYPE_UI.FREE_ENTRANCE_OFF:
						return "door_open_white";

					case LOG_EVENT_TYPE_UI.DB_CORRUPTED_FACTORY_RESET:
						return "menu_settings";

					case LOG_EVENT_TYPE_UI.BT_ENABLED:
						return "bt_blue_small";

					case LOG_EVENT_TYPE_UI.BT_DISABLED:
						return "bt_gray_small";

					// Types without a case, including ALL's siblings left out here, get no main
					// icon.
					default:
						return null;
				}
			}
		}

		/// <summary>
		/// Returns the name of the badge shown beside the main icon, which mostly tells how the
		/// event was authorized. Fingerprint and keycode openings return fixed green icons. NFC
		/// openings return TypeImageNfc, so their badge depends on NfcOpenType and is null when
		/// that is None. Failures, plain user edits and most system events get no badge.
		/// </summary>
		public string TypeImageSmall
		{
			get
			{
				switch (MsgTypeUI)
				{
					case LOG_EVENT_TYPE_UI.ALL:
						return null;

					// Admin acknowledged

					case LOG_EVENT_TYPE_UI.ADD_ADMIN:
					case LOG_EVENT_TYPE_UI.ADD_FP:
					case LOG_EVENT_TYPE_UI.ADD_NFC:
					case LOG_EVENT_TYPE_UI.ADD_KEYCODE:
					case LOG_EVENT_TYPE_UI.AUTH_ADMIN:
						return "admin_small";

					case LOG_EVENT_TYPE_UI.OPEN_MAINDOOR_SECOND_RELAY_AUTH_FP:
					case LOG_EVENT_TYPE_UI.GATEWAY_RELAY_AUTH_FP:
					case LOG_EVENT_TYPE_UI.OPEN_SECOND_RELAY_AUTH_FP:
					case LOG_EVENT_TYPE_UI.OPEN_MAIN_DOOR_AUTH_FP:
					case LOG_EVENT_TYPE_UI.AUTH_FP:
						return "fingerprint_big_green";

					case LOG_EVENT_TYPE_UI.OPEN_MAINDOOR_SECOND_RELAY_AUTH_NFC:
					case LOG_EVENT_TYPE_UI.GATEWAY_RELAY_AUTH_NFC:
					case LOG_EVENT_TYPE_UI.OPEN_SECOND_RELAY_AUTH_NFC:
					case LOG_EVENT_TYPE_UI.OPEN_MAIN_DOOR_AUTH_NFC:
					case LOG_EVENT_TYPE_UI.AUTH_NFC:
						// Delegates to TypeImageNfc; with NfcOpenType Android the badge is
						// "android_small", and with None it is null.
						return TypeImageNfc;

					case LOG_EVENT_TYPE_UI.OPEN_MAINDOOR_SECOND_RELAY_AUTH_KEYCODE:
					case LOG_EVENT_TYPE_UI.GATEWAY_RELAY_AUTH_KEYCODE:
					case LOG_EVENT_TYPE_UI.OPEN_SECOND_RELAY_AUTH_KEYCODE:
					case LOG_EVENT_TYPE_UI.OPEN_MAIN_DOOR_AUTH_KEYCODE:
					case LOG_EVENT_TYPE_UI.AUTH_KEYCODE:
						return "numkey_green_big";

					// Authentication failed

					case LOG_EVENT_TYPE_UI.AUTH_ADMIN_FAILED:
					case LOG_EVENT_TYPE_UI.AUTH_USER_FP_FAILED:
					case LOG_EVENT_TYPE_UI.AUTH_USER_NFC_FAILED:
					case LOG_EVENT_TYPE_UI.AUTH_USER_KEYCODE_FAILED:
					case LOG_EVENT_TYPE_UI.DEVICE_LOCKED:
						// Failed authentications and device lock get no badge; their red main icon
						// from TypeImage carries the meaning instead.
						return null;

					// Main door opened


					case LOG_EVENT_TYPE_UI.OPEN_MAIN_DOOR:
						return "door_gray_small";

					// Relay opened... small msgs

					case LOG_EVENT_TYPE_UI.OPEN_SECOND_RELAY:
					case LOG_EVENT_TYPE_UI.OPEN_MAINDOOR_SECOND_RELAY:
						return "relay_gray_small";

					// External sensor signal opened the door

					case LOG_EVENT_TYPE_UI.OPEN_SENSOR_SIGNAL:
						return "arrow_right";

					// Admin acknowledged, edit users

					case LOG_EVENT_TYPE_UI.ADD_USER:
					case LOG_EVENT_TYPE_UI.EDIT_USERNAME:
					case LOG_EVENT_TYPE_UI.DELETE_USER:
						return null;

					case LOG_EVENT_TYPE_UI.DELETE_FP:
					case LOG_EVENT_TYPE_UI.DELETE_NFC:
					case LOG_EVENT_TYPE_UI.DELETE_KEYCODE:
						return "cancel_big_red";

					// User enable/disable

					case LOG_EVENT_TYPE_UI.USER_ENABLED:
						return "done_big_green";

					case LOG_EVENT_TYPE_UI.USER_DISABLED:
						return "disabled";

					case LOG_EVENT_TYPE_UI.FP_IO_CHANGED:
					case LOG_EVENT_TYPE_UI.NFC_IO_CHANGED:
					case LOG_EVENT_TYPE_UI.KEYCODE_IO_CHANGED:
						return "menu_settings";

					// User acknowledged

					case LOG_EVENT_TYPE_UI.FP_ASSIGN_USER:
					case LOG_EVENT_TYPE_UI.NFC_ASSIGN_USER:
					case LOG_EVENT_TYPE_UI.KEYCODE_ASSIGN_USER:
						return "face_0";

					case LOG_EVENT_TYPE_UI.TIMER_ADDED:
					case LOG_EVENT_TYPE_UI.TIMER_DELETED:
						return null;

					case LOG_EVENT_TYPE_UI.TIMER_ENABLED:
						return "done_big_green";

					case LOG_EVENT_TYPE_UI.TIMER_DISABLED:
						return "disabled";

					case LOG_EVENT_TYPE_UI.TIMER_UPDATED:
						return "menu_settings";

					// System settings update

					case LOG_EVENT_TYPE_UI.SYSTEM_SETTINGS_UPDATE:
						return null;

					// Errors

					case LOG_EVENT_TYPE_UI.ERROR_GENERAL:
					case LOG_EVENT_TYPE_UI.ERROR_IO_MODUL:
					case LOG_EVENT_TYPE_UI.ERROR_MAIN_MODUL:
					case LOG_EVENT_TYPE_UI.ERROR_FP_SENSOR:
					case LOG_EVENT_TYPE_UI.ERROR_PAIRING:
					case LOG_EVENT_TYPE_UI.ERROR_FPC_ERROR:
					case LOG_EVENT_TYPE_UI.ERROR_NDEF_ERROR:
						return "cancel_big_red";

					case LOG_EVENT_TYPE_UI.ADD_ADMIN_ERROR:
						return null;

					// System level

					case LOG_EVENT_TYPE_UI.DEVICE_REBOOT:
						return null;

					case LOG_EVENT_TYPE_UI.FACTORY_RESET:
						return null;

					case LOG_EVENT_TYPE_UI.PAIRING_SUCCESS:
						return null;

					case LOG_EVENT_TYPE_UI.WIFI_ENABLED_AUTH_FP:
						// WiFi enabled by fingerprint gets the admin badge, while plain
						// WIFI_ENABLED has no case and falls to the default null.
						return "admin_small";

					case LOG_EVENT_TYPE_UI.WIFI_DISABLED:
						return "cancel_big_red";

					case LOG_EVENT_TYPE_UI.FREE_ENTRANCE_ON:
					case LOG_EVENT_TYPE_UI.FREE_ENTRANCE_OFF:
						return null;

					case LOG_EVENT_TYPE_UI.DB_CORRUPTED_FACTORY_RESET:
						return null;

					case LOG_EVENT_TYPE_UI.BT_ENABLED:
						return null;

					case LOG_EVENT_TYPE_UI.BT_DISABLED:
						return null;

					// Unlisted types, such as AUTH_FP_FAILED, AUTH_NFC_FAILED and
					// AUTH_KEYCODE_FAILED, end up here with no badge.
					default:
						return null;
				}
			}
		}

		/// <summary>
		/// Starts as None, which makes TypeImageNfc, and so the NFC badge, null until a source is
		/// assigned.
		/// </summary>
		Evbevio.LOG_EVENT_TYPE_NFC nfcOpenType = Evbevio.LOG_EVENT_TYPE_NFC.None;
		public Evbevio.LOG_EVENT_TYPE_NFC NfcOpenType
		{
			get
			{
				return nfcOpenType;
			}
			set
			{
				nfcOpenType = value;
				// Raises a change for TypeImageNfc because that property is computed from this
				// field, letting bindings on it re-read the new image.
				OnPropertyChanged(nameof(TypeImageNfc));
			}
		}

		/// <summary>
		/// Picks a small image for the kind of NFC source that opened the door; None and any value
		/// without a case give null.
		/// </summary>
		public string TypeImageNfc
		{
			get
			{
				switch (NfcOpenType)
				{
					case LOG_EVENT_TYPE_NFC.Android:
						return "android_small";

					case LOG_EVENT_TYPE_NFC.iOS:
						return "ios_small";

					case LOG_EVENT_TYPE_NFC.BTDongle:
						return "btdongle_small";

					default:
						break;
				}
				return null;
			}
		}

		/// <summary>
		/// Picks the avatar next to the user name. If UserName equals the unsuccessful-event text,
		/// only a blocked device shows "exclamation". Otherwise UserId from 0 to 100 inclusive
		/// gives "face_0": UserId 100 gives "face_0", 101 gives null, and a null UserId makes both
		/// lifted comparisons false, so it also gives null.
		/// </summary>
		public string UserImage
		{
			get
			{
				// Checked first, so an unsuccessful event never gets the face avatar, even when it
				// carries a UserId in range.
				if (UserName == StringResources.EventUnsuccesfullText)
				{
					if(DeviceBlocked)
						return "exclamation";

					return null;
				}

				if (UserId >= 0 && UserId <= 100)
				{
					return "face_0";
				}

				return null;
			}
		}

		/// <summary>
		/// Holds an explicitly set admin flag; while null, the getter works out the value from the
		/// user list.
		/// </summary>
		bool? _isAdmin;
		public bool IsAdmin
		{
			get
			{
				// The looked-up result is not stored in _isAdmin, so every read repeats the
				// DataController lookup until a value is set.
				if (_isAdmin == null)
				{
					// Returns false when no user has this id, because the null-conditional gives
					// null and ?? turns it into false.
					if(UserId.HasValue)
					return DataController.Users.GetById(UserId.Value)?.IsAdmin ?? false;

					return false;
				}
				return _isAdmin.Value;
			}
			set { _isAdmin = value; }
		}

		/// <summary>
		/// The enum member name of MsgType, or the number as text if the value has no named member.
		/// </summary>
		public string MessageTypeDesc => MsgType.ToString();

		/// <summary>
		/// Read only by UserImage, and only for unsuccessful events, where it turns on the
		/// exclamation avatar.
		/// </summary>
		public bool DeviceBlocked { get; set; }

		/// <summary>
		/// Written to the Source column of ToString.
		/// </summary>
		public LOG_EVENT_SOURCE EventSource { get; set; }

		/// <summary>
		/// Column titles for the rows made by ToString; each of the seven names matches one value
		/// in the same position there.
		/// </summary>
		public static string HeaderToString()
		{
			return $"EventType;Time;Text;IDX;ActiveID;Source;IsAdmin";
		}

		public override string ToString()
		{
			// Columns in header order: MsgType, Created as day.month.year with 24-hour time and
			// milliseconds, UserName, UserId, AuthItemId, EventSource, IsAdmin. A null UserId
			// gives an empty field. Reading IsAdmin here can trigger the user lookup.
			return $"{MsgType};{Created:dd.MM.yyyy HH:mm:ss.fff};{UserName};{UserId};{AuthItemId};{EventSource};{IsAdmin}";
		}
	}
}
