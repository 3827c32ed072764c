/*
 * Admin settings page for a connected door device: it shows keycode length, door open mode, a
 * far-sensor switch and geolocation buttons, and it leads into the motor and advanced tuning
 * screens, opening a popup or page for each. Tap handlers first check the connection or lock state
 * through DataController. They then run device commands inside TaskCreationUI calls and use
 * Dispatcher to return to the main thread before updating controls or pushing the next popup.
 * Popups pushed with PopupNavigation return an awaitable result; a second await yields the chosen
 * value as a string. UpdateSetting refreshes the cached device item before SetGUI redraws the
 * labels, and OnDisappearing shuts down _motorStatus.
 */
using Xamarin.Forms;

using System;
using System.Threading.Tasks;
using XF_BrileRix.Managers;
using XF_BrileRix.Connectors;
using XF_BrileRix.Connectors.Http.JsonScheme;
using XF_BrileRix.Extentions;
using XF_BrileRix.Connectors.DataFormators;
using XF_BrileRix.Language;
using Rg.Plugins.Popup.Services;
using XF_BrileRix.Managers.Log;
using XF_BrileRix.Utility;

using XF_BrileRix.Managers.DeviceEvent;
using Newtonsoft.Json;
using static XF_BrileRix.Controls.CustomToolbar;
using System.Linq;
using XF_BrileRix.Connectors.BluetoothLC;
using XF_BrileRix.Models.Device;
using XF_BrileRix.Configuration;
using Microsoft.AppCenter.Crashes;

namespace XF_BrileRix.Views
{
	public partial class Settings : AdminContentPage, IDisposable
	{
		/// <summary>
		/// Motor status helper used by the motor setting flow. When it is null, a successful
		/// close-torque request shows a cannot-change message instead of opening the motor popup.
		/// OnDisappearing stops it and clears it.
		/// </summary>
		MotorStatus _motorStatus;

		// added from 1.5
		bool swFarSwitch_tapped;

		/// <summary>
		/// The toolbar icon and swFarSwitch handlers are attached after InitializeComponent,
		/// because the XAML controls exist only once it has run.
		/// </summary>
		public Settings ()
		{
			InitializeComponent ();
            MyLog.Printlnc( "Settings");
            
			Toolbar.ActionIconTapped += OnMenuTapped;

			swFarSwitch.Toggled += swFarSwitch_Toggled;

			this.BackgroundImageSource = "background4";
        }

		/// <summary>
		/// The toolbar action pops the top page of the application's main navigation stack, not
		/// this page's own Navigation.
		/// </summary>
		async void OnMenuTapped (object sender, EventArgs e)
		{
			await App.Current.MainPage.Navigation.PopAsync ();
		}

		/// <summary>
		/// If polling is still running it is stopped first; then the manually changed settings are
		/// saved and the reference is dropped, so a later visit does not reuse this MotorStatus.
		/// The null check covers visits where no motor status was ever set.
		/// </summary>
		protected override void OnDisappearing()
		{
			if (_motorStatus != null) {
				// 스레드 죽이기
				if (_motorStatus.IsChecking() == true)
					_motorStatus.StopCheckingMotorStatus();

				// 수동 변경으로 인한 세팅값 저장
				_motorStatus.ManualProcessingComplete();

				_motorStatus = null;
			}

			base.OnDisappearing();
		}

		void SetGUI()
		{
			var ReaderConnection = DataController.ReaderConnection;
			// The cached door item is looked up by the connected device's type string, and every
			// label below reads from it.
			ConnectedEvbevioDoorItem ConnectedDoorDevice = ReaderConnection.GetEvbevioDoorItem(ReaderConnection.ConnectedDoorDevice.devicetype);

			// keycode length
			int KeycodeLength = ConnectedDoorDevice.KeycodeLength;
			// A stored KeycodeLength of 0 is treated as unset, so the device default is shown
			// instead.
			if( KeycodeLength != 0)
				SetKeycodeLengthText( KeycodeLength);
			else
				SetKeycodeLengthText( ConnectedDoorDevice.DEVICE_DEFAULT_KEYCODE_LENGTH);

			// door open mode

			SetDoorOpenModeText(DataController.CommandManager.GetCurrentDoorOpenMode());

			if (ConnectedDoorDevice.IsFarSwitch())
			{
				FarSwitch.IsVisible = true;
				// Assigning IsToggled raises Toggled when the value changes, and that event
				// reaches swFarSwitch_Toggled.
				swFarSwitch.IsToggled = DataController.CommandManager.IsFarSensorSwitchOn();
			}
			else
			{
				FarSwitch.IsVisible = false;
			}
		}

		/// <summary>
		/// With isFirst true, this only preloads the picker with the device's current mode. A
		/// current mode of -1 means none is known, so doorOpenModeNumber is selected instead; for
		/// example, -1 with DO_DEFAULT_INOPASS passed selects that default. With isFirst false, the
		/// picker's selected index is sent to the device.
		/// </summary>
		private void SetDoorOpenMode(bool isFirst, int doorOpenModeNumber = 0)
        {
			if (isFirst)
			{
				var cmdMan = DataController.CommandManager;

				int curDoorOpenMode = cmdMan.GetCurrentDoorOpenMode();

				MyLog.Logd(Common.TAG, "doorOpenModeNumber=" + doorOpenModeNumber + ", curDoorOpenMode=" + curDoorOpenMode);

				if (curDoorOpenMode == -1)
					pickerDoorOpenMode.SelectedIndex = doorOpenModeNumber;
				else
					pickerDoorOpenMode.SelectedIndex = curDoorOpenMode;
			}
			else
				DataController.CommandManager.SetDoorOpenMode( pickerDoorOpenMode.SelectedIndex);
        }

		/// <summary>
		/// Sends a switch's new state to the device's far-sensor setting, reading the state from
		/// the sender rather than from a named control.
		/// </summary>
		private void FarSwitch_Toggled(object sender,
		   ToggledEventArgs e)
		{
			var devLink = DataController.CommandManager;
			var toggleState = ((Switch)sender).IsToggled;
			devLink.SetFarSensorSwitch(toggleState);
		}

		/// <summary>
		/// swFarSwitch_tapped works as a one-shot skip flag: when it is set, one Toggled event is
		/// swallowed and the flag is cleared. Otherwise the toggle triggers a full UpdateSetting
		/// refresh.
		/// </summary>
		private void swFarSwitch_Toggled(object sender, ToggledEventArgs e)
        {
			// added from 1.5
			if (swFarSwitch_tapped)
				swFarSwitch_tapped = false;
			else
				UpdateSetting();
        }

        #region Keycode Length

		void OnSetKeycodeLengthTapped( object sender, EventArgs args) {
			// 아무 작업도 하지 말 것
		}

		void OnAdvancedKeycodeLengthTapped(object sender, EventArgs e)
		{
			PushSettingsKeycodeLength();
		}

		/// <summary>
		/// The label is reset to the device's stored KeycodeLength before the popup opens. It keeps
		/// that raw value, even 0, which SetGUI would replace with the default, until the popup
		/// returns a new one.
		/// </summary>
		void OnBasicKeycodeLengthTapped(object sender, EventArgs e)
		{
			SetKeycodeLengthText(DataController.ReaderConnection.ConnectedDoorDevice.KeycodeLength);
			PushSettingsKeycodeLength();
		}

		/// <summary>
		/// PushAsync returns a task whose result is itself awaitable. The second await waits for
		/// the popup to close and yields the chosen length as a string, or null when nothing was
		/// chosen.
		/// </summary>
		async void PushSettingsKeycodeLength()
		{
			var result = await PopupNavigation.Instance.PushAsync(new SettingsKeycodeLength());
			var keycodelength = await result;

			if (keycodelength != null)
				SetKeycodeLengthText(int.Parse(keycodelength));
		}

		/// <summary>
		/// The resource string is a format pattern, and the length is inserted into it as the first
		/// argument.
		/// </summary>
		private void SetKeycodeLengthText(int KeycodeLength)
		{
			lblKeycodeLength.Text = string.Format( AppResource_Manager.Instance.Settings_Security_keycode_length_format, KeycodeLength);
		}
        #endregion

		

		#region Door Open Mode
		void OnSetDoorOpenModeTapped(object sender, EventArgs args)
		{
			// 아무 작업도 하지 말 것
		}
			
		/// <summary>
		/// Preloads the picker with the device's current mode, falling back to DO_DEFAULT_INOPASS
		/// when the device reports -1, then opens the door open mode popup.
		/// </summary>
		void OnBasicDoorOpenModeTapped(object sender, EventArgs e)
		{
			SetDoorOpenMode(true, CommandManager.DO_DEFAULT_INOPASS);

			PushSettingsDoorOpenMode();
		}

		/// <summary>
		/// Same as the basic path, except that the fallback when the device reports -1 is the
		/// default parameter, index 0.
		/// </summary>
		void OnAdvancedDoorOpenModeTapped(object sender, EventArgs e)
		{
			SetDoorOpenMode(true);
			PushSettingsDoorOpenMode();
		}

		/// <summary>
		/// The popup receives this page. After the second await, its result is the chosen mode as a
		/// string, or null when nothing was chosen.
		/// </summary>
		async void PushSettingsDoorOpenMode()
		{
			var result = await PopupNavigation.Instance.PushAsync(new DoorOpenModeSettingsPopup(this));
			var doorOpenMode = await result;

			if (doorOpenMode != null)
				SetDoorOpenModeText(int.Parse(doorOpenMode));
		}
      

        /// <summary>
        /// Maps a mode number to label text. For the default and auto-relock modes, IsHome and
        /// _IsShuttle choose among the home, mode-specific and away names. Always-open also resets
        /// the device manager's steady state. Any other value shows away unless the page is in home
        /// or shuttle mode; in that case 1 to 254 is a countdown (e.g. 30 fills the countdown
        /// format with "30") and anything else shows the unknown name.
        /// </summary>
        void SetDoorOpenModeText(int doorOpenMode)
        {
            var cmdMan = DataController.CommandManager;

            switch (doorOpenMode)
            {
                case CommandManager.DO_DEFAULT_INOPASS: // Default(evbeVioPASS)
					if (IsHome) {
						if (_IsShuttle()) {
							TextUtil.UpdateSplitText(lblDoorOpenMode, AppResource_Manager.Instance.Settings_DoorLock_home_mode_name);
						} else {
							TextUtil.UpdateSplitText(lblDoorOpenMode, AppResource_Manager.Instance.Settings_DoorLock_doorOpenMode_default_name);
						}
					} else {
						TextUtil.UpdateSplitText(lblDoorOpenMode, AppResource_Manager.Instance.Settings_DoorLock_away_mode_name);
                    }
                    break;
                case CommandManager.DO_AUTO_RELOCK: // Auto Re-Lock
					if (IsHome) {
						if (_IsShuttle()) {
							TextUtil.UpdateSplitText(lblDoorOpenMode, AppResource_Manager.Instance.Settings_DoorLock_home_mode_name);
						} else {
							TextUtil.UpdateSplitText( lblDoorOpenMode, AppResource_Manager.Instance.Settings_DoorLock_doorOpenMode_onlyAT_name);
						}
					} else {
						TextUtil.UpdateSplitText(lblDoorOpenMode, AppResource_Manager.Instance.Settings_DoorLock_away_mode_name);
                    }
                    break;
                case CommandManager.DO_ALWAYS_OPEN: // Always Open
					TextUtil.UpdateSplitText(lblDoorOpenMode, AppResource_Manager.Instance.Settings_DoorLock_always_mode_name);
					// 개방상태에서 항상 열림으로 간다면 steady 상태가 들어온다.
					DataController.DeviceManager.InitSteadyState();
                    break;
                default:
				{
					if (!(IsHome || _IsShuttle()))
					{
						TextUtil.UpdateSplitText(lblDoorOpenMode, AppResource_Manager.Instance.Settings_DoorLock_away_mode_name);
					}
					else
					{
						// Case labels are matched before the default branch, so a value equal to
						// one of the named mode constants never reaches this range check.
						if (doorOpenMode >= 1 && doorOpenMode <= 254)
						{
							TextUtil.UpdateSplitText(lblDoorOpenMode, string.Format(AppResource_Manager.Instance.Settings_DoorLock_doorOpenMode_countdown_name_format, "" + doorOpenMode));
						}
						else
						{
							TextUtil.UpdateSplitText(lblDoorOpenMode, AppResource_Manager.Instance.Settings_DoorLock_doorOpenMode_unknown_name);
						}
					}
                    break;
				}
            }
        }
			 
        #endregion
        #region GeoLocation

        /// <summary>
        /// A stored position of exactly 0,0 counts as not registered. Any other pair counts as
        /// registered, even one with a single coordinate equal to 0.
        /// </summary>
        public bool IsRegisteredGeoLocation()
        {
            double latitude = AdminPopup.AdminSetting.Settings_Device.data.doorLatitude;
            double longitude = AdminPopup.AdminSetting.Settings_Device.data.doorLongitude;

            if (latitude == 0 && longitude == 0)
                return false;
            else
                return true;
        }

        /// <summary>
        /// All three geo buttons are shown only for device types that report geolocation. Once a
        /// location is registered, Show is enabled and Set is disabled and dimmed to 0.5; otherwise
        /// Set is enabled and Show is disabled and dimmed.
        /// </summary>
        private void UpdateGeoLocationLayout()
        {
            bool deviceTypeIsGeo = DataController.ReaderConnection.GetEvbevioDoorItem(DataController.ReaderConnection.ConnectedDoorDevice.devicetype).HasGeolocation();

            btnAdvancedSettings.IsVisible = deviceTypeIsGeo;
            btnSetGeoLocation.IsVisible = deviceTypeIsGeo;
            btnShowGeoLocation.IsVisible = deviceTypeIsGeo;

            if (deviceTypeIsGeo)
            {
                if (IsRegisteredGeoLocation())
                {
                    btnShowGeoLocation.IsEnabled = true;
                    btnSetGeoLocation.IsEnabled = false;
                    btnSetGeoLocation.Opacity = 0.5;
                }
                else
                {
                    btnShowGeoLocation.IsEnabled = false;
                    btnSetGeoLocation.IsEnabled = true;
                    btnShowGeoLocation.Opacity = 0.5;
                }
            }
        }

        void OnSetGeoLocationTapped(object sender, EventArgs args)
        {
            // 아무 작업도 하지 말 것
        }

        /// <summary>
        /// Stops any running geolocation lookup, then opens the location popup.
        /// </summary>
        void OnAdvancedGeoTapped(object sender, EventArgs e)
        {
            MyLog.Printlnc("onAdvanceGeo");
            GeoManager.GetInstance().StopGettingGeolocation();
            PushSettingsGeoLocation();
        }

        /// <summary>
        /// Gets the current position through TaskCreationUI, then switches to the main thread. When
        /// a location was set, it is stored in the admin device settings and the location popup
        /// opens. ERROR_NOT_SET and every other result show an error dialog, each with its own
        /// message. previousTask.Result throws an AggregateException if the lookup task faulted.
        /// </summary>
        void OnBasicGeoTapped(object sender, EventArgs e)
        {
            MyLog.Printlnc( "onBasicGeo");

            Task<object[]> task = TaskCreationUI.DoAsyncCall(async () =>
            {
                Location location = await GeoManager.GetInstance().GetGeolocation();

                // The location is wrapped in an object array because DoAsyncCall here yields
                // object[].
                return new object[] { location };
            });

            task.ContinueWith(previousTask =>
            {
                this.Dispatcher.BeginInvokeOnMainThread(() =>
                {
                    object[] ret_objects = previousTask.Result;
                    Location location = (Location)ret_objects[0];

                    switch (location.result)
                    {
                        case Location.RESULTS.LOCATION_SET:
							AdminPopup.AdminSetting.Settings_Device.data.doorLatitude = location.latitude;
							AdminPopup.AdminSetting.Settings_Device.data.doorLongitude = location.longitude;
							PushSettingsGeoLocation();
                            break;
                        case Location.RESULTS.ERROR_NOT_SET:
                            ShowGeolocationErrorDialog(AppResource_Manager.Instance.Geo_cannot_searched);
                            break;
                        default:
                            ShowGeolocationErrorDialog(AppResource_Manager.Instance.Error_Fail_GetCurrentLocation);
                            break;
                    }
                    
                });
            });
        }

        /// <summary>
        /// Only the push is awaited and the popup's own result is ignored, so this method returns
        /// once the popup is shown.
        /// </summary>
        async void PushSettingsGeoLocation()
        {
            MyLog.Printlnc("Move to  SettingsGeolocation");
            var result = await PopupNavigation.Instance.PushAsync(new SettingsGeoLocation(this));
        }

        void OnShowGeoLocationTapped(object sender, EventArgs args)
        {
			ShowMap();
        }

		/// <summary>
		/// Reads the stored coordinates and opens the map centred on them. When they are 0,0,
		/// UpdateGeoLocationLayout has already disabled the Show button.
		/// </summary>
		private void ShowMap()
		{
			double latitude = AdminPopup.AdminSetting.Settings_Device.data.doorLatitude;
			double longitude = AdminPopup.AdminSetting.Settings_Device.data.doorLongitude;
			PushMap(latitude, longitude);
		}

		/// <summary>
		/// The map goes on this page's own navigation stack as a full page, unlike the popups used
		/// elsewhere.
		/// </summary>
		async void PushMap(double latitude, double longitude)
		{
			MyLog.Printlnc("Move to Map");
			await this.Navigation.PushAsync(new SettingsGeoMap(latitude, longitude));
		}

        /// <summary>
        /// Shows exit and cancel buttons. A true result, meaning the exit button was pressed as the
        /// accept button, still opens the geolocation popup.
        /// </summary>
        void ShowGeolocationErrorDialog(string errorMessage)
        {
            DisplayAlert(Common.NAME_OF_APP, errorMessage, AppResource_Manager.Instance.Settings_exit, AppResource_Manager.Instance.Settings_cancel).ContinueWith(t =>
            {
                if (t.Result)
                    PushSettingsGeoLocation();
            });
        }
        #endregion //GeoLocation

        #region Advanced Settings

		/// <summary>
		/// Advanced tuning expects lock state 2, the state the warning text calls open. If the
		/// state differs, the warning always shows, but only home or shuttle mode stops the flow;
		/// otherwise it continues. It then requests motor speed status, motor speed and door torque
		/// in order, retrying each once. Any false result shows the connection-failed message
		/// instead of the advanced popup.
		/// </summary>
		private void OnAdvancedTapped(object sender, EventArgs e)
		{
            var cmdMan = DataController.CommandManager;

            if (DataController.DeviceManager.getLockState().GetState() != 2)
            {
                ShowCMessage("", AppResource_Manager.Instance.Settings_Warning_adjust_can_use_if_open);

                if ( IsHome || _IsShuttle()) {
                    MyLog.LOGFILE("==> Status is not open!");
                    return;
                }
            }
            
            Task<object[]> task = TaskCreationUI.DoAsyncCallWithProgress("", AppResource_Manager.Instance.Settings_sending, async () =>
            {
                // Starts as all false, so an early return after a failed retry reads as failure in
                // the continuation.
                object[] ret_objects = { false, false, false };

                var ret_curSpeed = await cmdMan.DO_REQ_MOTOR_SPEED_STATUS();

                if (ret_curSpeed == false)
                {
                    MyLog.LOGFILE("==> DO_REQ_MOTOR_SPEED_STATUS: Fail");

                    // retry
                    ret_curSpeed = await cmdMan.DO_REQ_MOTOR_SPEED_STATUS();
                    if (ret_curSpeed == false)
                    {
                        MyLog.LOGFILE("==> DO_REQ_MOTOR_SPEED_STATUS: retry Fail");
                        return ret_objects;
                    }
                }

                var ret_motorSpeed = await cmdMan.DO_REQ_MOTOR_SPEED();

                if (ret_motorSpeed == false)
                {
                    MyLog.LOGFILE("==> DO_REQ_MOTOR_SPEED: Fail");

                    ret_motorSpeed = await cmdMan.DO_REQ_MOTOR_SPEED();
                    if (ret_motorSpeed == false)
                    {
                        MyLog.LOGFILE("==> DO_REQ_MOTOR_SPEED: retry Fail");
                        return ret_objects;
                    }
                }

                var ret_doorTorque = await cmdMan.DO_REQ_DOOR_TORQUE();

                if (ret_doorTorque == false)
                {
                    MyLog.LOGFILE("==> DO_REQ_DOOR_TORQUE: Fail");

                    ret_doorTorque = await cmdMan.DO_REQ_DOOR_TORQUE();
                    if (ret_doorTorque == false)
                    {
                        MyLog.LOGFILE("==> DO_REQ_DOOR_TORQUE: retry Fail");
                        return ret_objects;
                    }
                }
				
                // Reached only when all three commands succeeded, so every element is true here.
                ret_objects = new object[] { ret_curSpeed, ret_motorSpeed, ret_doorTorque };

                return ret_objects;
            });

            task.ContinueWith(previousTask =>
            {
                this.Dispatcher.BeginInvokeOnMainThread(() =>
                {
                    object[] ret_objects = previousTask.Result;
                    bool ret_curSpeed = (bool)ret_objects[0];
                    bool ret_motorSpeed = (bool)ret_objects[1];
                    bool ret_doorTorque = (bool)ret_objects[2];

                    if (ret_curSpeed == false || ret_motorSpeed == false || ret_doorTorque == false)
                    {
                        ConnectorManager.GetInstance().ShowConnectionFailedMsg(false);
                    }
                    else
                    {
                        PushSettingsAdvanced();
                    }
                });
            });
        }

        /// <summary>
        /// The current open and close speeds are copied into the saved slots and persisted before
        /// the popup opens. Any exception, including one from the popup, is reported to App Center
        /// Crashes instead of leaving this async void method.
        /// </summary>
        async void PushSettingsAdvanced()
        {
            try
            {
                // save data
                var SettingMotorSpeed = DataController.SettingMotorSpeed;
                SettingMotorSpeed.SavedOpenSpeed = SettingMotorSpeed.CurOpenSpeed;
                SettingMotorSpeed.SavedCloseSpeed = SettingMotorSpeed.CurCloseSpeed;
                SettingMotorSpeed.saveSpeedSettings();

                var result = await PopupNavigation.Instance.PushAsync(new SettingsAdvanced(this));
                var doorOpenMode = await result;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, Common.GetDefaultErrorProperties());
			}
        }
        #endregion

        #region Motor Setting

        /// <summary>
        /// Motor setting requires an active connection and lock state 1, the state the warning text
        /// calls close. DO_REQ_CLOSE_TORQUE is sent up to three times and stops at the first
        /// success; after three failures, the connection-failed message shows. On success, if
        /// _motorStatus exists, the slider range is set from 0 to the motor status maximum and the
        /// motor display flow starts.
        /// </summary>
        void OnMotorSettingTapped(object sender, EventArgs e)
        {
            var cmdMan = DataController.CommandManager;

            if (!cmdMan.IsConnecting())
            {
                // 연결 오류인 상황에서 이 화면 넘어올 일은 없지만
                MyLog.LOGFILE("==> Reader is not connecting!!");
                ConnectorManager.GetInstance().ShowConnectionFailedMsg(true);
                return;
            }

            if (DataController.DeviceManager.getLockState().GetState() != 1)
            {
                ShowCMessage("", AppResource_Manager.Instance.Settings_Warning_adjust_can_use_if_close);
                return;
            }

            Task<bool> task = TaskCreationUI.DoAsyncCallWithProgress("", AppResource_Manager.Instance.Settings_sending, async () =>
            {
                // DO-REQ-CLOSE-TORQUE
                int exeCount = 0;
                while (exeCount < 3)
                {
                    if (await cmdMan.DO_REQ_CLOSE_TORQUE() == true)
                    {
                        MyLog.LOGFILE( "==> DO_REQ_CLOSE_TORQUE success" );
                        return true;
                    }

                    MyLog.LOGFILE("==> DO_REQ_CLOSE_TORQUE fail ==> error");

                    ++exeCount;
                }

                return false;
            });

            task.ContinueWith(previousTask =>
           {
               this.Dispatcher.BeginInvokeOnMainThread(() =>
               {
                   bool ret = previousTask.Result;

                   if (ret == true)
                   {
                       if (_motorStatus != null)
                       {
                           MotorHandleLedSlider1.Minimum = 0.0;
                           MotorHandleLedSlider1.Maximum = MotorStatus.DEFAULT_CURONGOINGSPEED_MAX_NUMBER;

                            DisplayMotorSettings();
                       }
                       else
                       {
                           ShowCMessage("", AppResource_Manager.Instance.Settings_Warning_adjust_cannot_change_now);
                       }
                   }
                   else
                   {
                       MyLog.LOGFILE("==> Error: " + cmdMan.LastErrorMessage);

                       // fail on sending msg
                       // show error msg
                       ConnectorManager.GetInstance().ShowConnectionFailedMsg(false);
                   }
               });
           });
        }

        /// <summary>
        /// _IsToProgress works as a gate: when it is false the call is dropped. Otherwise it is
        /// cleared on the main thread so the user cannot go back while the motor popup is open. If
        /// the popup returns a value whose procType is not DONE_ONLY, ChangeAutoRetorqOfNonMapping
        /// runs; the cast expects a SettingsMotorReturnClass.
        /// </summary>
        async void PushMotorSettings(MotorStatus.PROC_TYPE ptype)
        {
            if (!_IsToProgress)
                return;

            //뒤로가기 실행하지 못하게 막자 
            this.Dispatcher.BeginInvokeOnMainThread(() => {
                _IsToProgress = false;
            });

            var result = await PopupNavigation.Instance.PushAsync(new SettingsMotor(this, _motorStatus.GetResult(ptype)));

            var returned_value = await result;

            if (returned_value != null)
            {
                if (((SettingsMotorReturnClass)returned_value).procType != MotorStatus.PROC_TYPE.DONE_ONLY)
                    ChangeAutoRetorqOfNonMapping();
            }
        }

        /// <summary>
        /// A display type of 8 for the close re-torque result opens the motor popup directly.
        /// Otherwise, a non-empty message is shown first and the popup opens after OK; an empty
        /// message opens nothing.
        /// </summary>
        void DisplayMotorSettings()
        {
            int ret = _motorStatus.GetResult( MotorStatus.PROC_TYPE.CLOSE_RETORQ);

            if (GetDisplayType( ret) == 8)
            {
                // 바로가기
                // continuing motor setting
                PushMotorSettings(MotorStatus.PROC_TYPE.CLOSE_RETORQ);
			}
            else
            {
                string message = _motorStatus.GetDisplayMessage(ret);
                if (message != "")
                {
                    DisplayAlert(Common.NAME_OF_APP, message, AppResource_Manager.Instance.Common_OK).ContinueWith(t =>
                    {
                        {
                            // 바로가기
                            // continuing motor setting
                            PushMotorSettings(MotorStatus.PROC_TYPE.CLOSE_RETORQ);
                        }
                    });
                }
            }
        }
        #endregion

        #region About Device

        void OnAboutDeviceTapped(object sender, EventArgs e)
        {
            PushAboutDevice();
        }

        /// <summary>
        /// Fetches the door's current status strings. Element 0 is read as the device version, and
        /// elements 1 and 2 as the firmware and BLE versions. A null array shows the
        /// connection-failed message. Any exception, such as a faulted task or a too-short array,
        /// is logged and shows that message as well. The popup is stored in AppGlobal.MainPopup
        /// before it is pushed.
        /// </summary>
        async void PushAboutDevice()
        {
            var ReaderConnection = DataController.ReaderConnection;

            Task<string[]> task = TaskCreationUI.DoAsyncGetDoorCurrentStatusData();

            task.ContinueWith(previousTask =>
            {
                this.Dispatcher.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        string[] returnValue = previousTask.Result;
                        if (returnValue == null)
                        {
                            // Data spec. 이 변경될 가능성이 있다.
                            // error는 아닐 수 있으니 명확히 해야 함.
                            MyLog.LOGFILE("==> Fail Get Current Status Data");

							ConnectorManager.GetInstance().ShowConnectionFailedMsg(true);
						}
						else
						{
							string deviceVersion = returnValue[0];
							string apkVersion = AppConstant.DEF_APP_VERSION;

							string model;
							string serialNumber;
							string macAddress;
							string firmwareVersion;
							string bleVersion;

							model = ReaderConnection.ConnectedDoorDevice.devicetype;
							serialNumber = DataController.DeviceManager.SerialNumber;
							macAddress = DataController.DeviceManager.SerialNumber;
							firmwareVersion = returnValue[1];
							bleVersion = returnValue[2];

							AppGlobal.MainPopup = new SettingsAboutDevice(model, serialNumber, macAddress, firmwareVersion, bleVersion, apkVersion);
							await PopupNavigation.Instance.PushAsync(AppGlobal.MainPopup);
						}
					}
					catch( Exception ex)
					{
						MyLog.LOGFILE( ex.StackTrace);
						ConnectorManager.GetInstance().ShowConnectionFailedMsg();
		            }
                });
            });
        }

        #endregion

        /// <summary>
        /// When no connection is active or in progress, the cached door item is refreshed from the
        /// stored connected device. For admins with a connection, it is then replaced by an item
        /// freshly requested from the reader. SetGUI runs last, so the labels reflect whichever
        /// update happened.
        /// </summary>
        public async void UpdateSetting()
		{
			await TaskCreationUI.DoAsyncCall(async () =>
			{
				if (!ConnectorManager.GetInstance().IsConnectingOrConnected())
				{
					DataController.ConnectedEvbevioDoorItem.UpdateEvbevioDoorItem(DataController.ReaderConnection.ConnectedDoorDevice);
				}
			});

			if (IsAdmin)
			{
				if (ConnectorManager.GetInstance().IsConnectingOrConnected())
				{
					await TaskCreationUI.DoAsyncCall(async () =>
					{
						DataController.ConnectedEvbevioDoorItem.UpdateEvbevioDoorItem(await DataController.ReaderConnection.RequestCurrentEvbevioDoorItem());
					});
				}
			}

			SetGUI();
		}
	}
}
