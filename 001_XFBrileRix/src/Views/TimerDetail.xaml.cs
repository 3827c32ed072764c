/*
 * Builds a page that creates or edits one timer, binding every control to the BrilerixTimer passed
 * in, so edits change that object in place while a copy taken first is kept for Cancel. The
 * toolbar's Done handler checks the name and sends add, update or enable/disable calls through
 * DataController. Results arrive while the page is visible as parsed reader responses via
 * MessagingCenter, and ProcessResponse finishes each step. On confirmation it writes the outcome
 * into the shared DataController timer and user lists, then sends geo data. The toolbar is only
 * closed with Done after the reader has confirmed, or reset so the user can try again after a
 * rejection. Four mode switches are kept mutually exclusive by a re-entry flag, and week-day
 * buttons are recomputed from the date range for timers that do not repeat.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using MessagingCenter = Xamarin.Forms.MessagingCenter;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XF_BrileRix.Resources;
using XF_BrileRix.Common;

namespace XF_BrileRix.Views
{
    public partial class TimerDetail : AdminContentPage
    {
        /// <summary>
        /// Users picked while the timer has no reader ID yet (ID below zero); they are applied only
        /// after the reader confirms the add and returns a real ID.
        /// </summary>
        public List<TempUser> _timerUsers { get; set; }
        /// <summary>
        /// Snapshot taken before any binding can change the timer; Cancel puts it back into the
        /// shared list in place of the edited object.
        /// </summary>
        private readonly BrilerixTimer _timerOriginalState;
        /// <summary>
        /// The live timer used as BindingContext, so every control writes straight into it; it is
        /// the same instance the caller passed in.
        /// </summary>
        private readonly BrilerixTimer _timer;
        /// <summary>
        /// Set when Done or Cancel starts and cleared again only when validation fails; it blocks
        /// double taps and tells the geo-data confirmation that the page should close.
        /// </summary>
        public bool _exiting { get; set; }
        public bool MC_AddMode { get; set; }
        /// <summary>
        /// Trimmed once at construction; Done compares the current name against it to choose
        /// between a rename update and an update without the name.
        /// </summary>
        private readonly string _oldTimerName;
        private readonly bool _oldTimerEnabled;
        /// <summary>
        /// Re-entry guard for the mode switches: setting one switch's IsToggled raises the Toggled
        /// event of that switch, and without this flag the handlers would call each other in a
        /// loop.
        /// </summary>
        private bool _swSettingsIsRunning;

        private UserMultiSelectPopup _selectUserDlg;
        private XF_BrileRix.Controls.CustomToolbar MC_ToolBar;
        private StackLayout SectionDetailsLED, layoutSwitchRepeat, layoutDaysOfWeek, SectionDetails, panelMainFreePass, SectionTimers;
        private Label lblSwitchEnabled, lblSwitchRepeat, lblSwUser, lblSwLed, lblSecondRelay;
        private Switch swEnabled, swRepeat, swUser, swLed, swMainFreePass, swCustomRelay;
        private DatePicker tpStartDate, tpEndDate;
        private TimePicker tpStartTime, tpEndTime;
        private Button btnMonday, btnTuesday, btnWednesday, btnThursday, btnFriday, btnSaturday, btnSunday;

        /// <summary>
        /// The order matters here: the snapshot comes before anything can touch the timer, and
        /// InitializeComponent must run before the named controls are used. BindingContext is set
        /// before any switch is changed, so that later switch changes write through to the timer.
        /// </summary>
        public TimerDetail(BrilerixTimer timer)
        {
            _timerOriginalState = timer.Copy();
            _timer = timer;
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            _oldTimerName = timer.Name.Trim();
            _oldTimerEnabled = timer.Enabled;

            // Week-day captions are the first three letters of each localized name, or two when
            // the display is at most 500 pixels wide; each label must have at least that many
            // characters or Substring throws.
            var buttonTextLenght = 3;
            if (DeviceDisplay.MainDisplayInfo.Width <= 500)
            {
                buttonTextLenght = 2;
            }
            btnMonday.Text = StringResources.WeekdayMondayLabel.Substring(0, buttonTextLenght).ToUpper();
            btnTuesday.Text = StringResources.WeekdayTuesdayLabel.Substring(0, buttonTextLenght).ToUpper();
            btnWednesday.Text = StringResources.WeekdayWednesdayLabel.Substring(0, buttonTextLenght).ToUpper();
            btnThursday.Text = StringResources.WeekdayThursdayLabel.Substring(0, buttonTextLenght).ToUpper();
            btnFriday.Text = StringResources.WeekdayFridayLabel.Substring(0, buttonTextLenght).ToUpper();
            btnSaturday.Text = StringResources.WeekdaySaturdayLabel.Substring(0, buttonTextLenght).ToUpper();
            btnSunday.Text = StringResources.WeekdaySundayLabel.Substring(0, buttonTextLenght).ToUpper();

            // Only one LED timer is allowed. The LED switch is locked when an LED timer already
            // exists and this is either a new timer (ID -1) or an existing timer that is not the
            // LED one; the LED timer itself keeps its state.
            var isLedTimerAdded = IsLEDTimerAdded();
            BindingContext = _timer;
            if ((_timer.TimerID == -1 && isLedTimerAdded) || (_timer.TimerID != -1 && isLedTimerAdded && !_timer.DoorLED))
            {
                swLed.IsEnabled = false;
                lblSwLed.TextColor = Color.FromHex(swLed.IsEnabled ? "#F3f3f3" : "#808080");
                swLed.IsToggled = swLed.IsToggled && swLed.IsEnabled;
                // A new timer that cannot be an LED timer starts in user-authentication mode;
                // toggling swUser here also runs swUser_Toggled, which clears the other mode
                // switches.
                if (_timer.TimerID == -1 && swUser.IsEnabled)
                {
                    swUser.IsToggled = true;
                }
                timer.DoorLED = false;
            }
            swLed.ThumbColor = swLed.IsEnabled ? swLed.ThumbColor : Color.FromHex("#80808080");
            swLed.OnColor = swLed.IsEnabled ? swLed.OnColor : Color.FromHex("#80808080");

            // Syncs the model with the switch, since a disabled user switch must not leave
            // authentication on.
            _timer.UserAuthenticaton = swUser.IsToggled && swUser.IsEnabled;
            swUser.ThumbColor = swUser.IsEnabled ? swUser.ThumbColor : Color.FromHex("#80808080");
            swUser.OnColor = swUser.IsEnabled ? swUser.OnColor : Color.FromHex("#80808080");

            // With neither users nor LED chosen, the timer falls back to custom-relay mode, so it
            // always has some mode.
            if (!_timer.UserAuthenticaton && !_timer.DoorLED)
            {
                _timer.CustomRelay = true;
            }

            layoutSwitchRepeat.IsVisible = !_timer.DoorLED; // Hide Repeat for LED
            layoutDaysOfWeek.IsVisible = !_timer.DoorLED; // Hide DaysOfWeek for LED

            // A new timer may not become a free-pass timer once two already exist; the switch is
            // disabled, the flag cleared and its row hidden.
            if (_timer.TimerID == -1)
            {
                if (DataController.DeviceTimers.TimerList.Count(t=>t.FreePass) >= 2)
                {
                    swMainFreePass.IsEnabled = false;
                    _timer.FreePass = false;
                    panelMainFreePass.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Asks for location permission when it is missing, showing a warning first if the platform
        /// wants a rationale. A granted result sets GeolocationPermisson to true and any other
        /// known result sets it to false. Unknown leaves the flag unchanged, and exceptions are
        /// only reported to App Center.
        /// </summary>
        private async Task CheckLocationPermissions()
        {
            try
            {
                var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync<Plugin.Permissions.LocationPermission>();
                if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    if (await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Plugin.Permissions.Abstractions.Permission.Location))
                    {
                        await DisplayAlert(StringResources.DialogWarningTitle, StringResources.NoLocationPermissionAlertText,
                            StringResources.DialogButtonOKText, StringResources.DialogCancelButtonText);
                    }
                    status = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionAsync<Plugin.Permissions.LocationPermission>();
                }
                if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    _timer.GeolocationPermisson = true;
                }
                else if (status != Plugin.Permissions.Abstractions.PermissionStatus.Unknown)
                {
                    _timer.GeolocationPermisson = false;
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// True when any timer in the shared device list is an LED timer.
        /// </summary>
        private bool IsLEDTimerAdded()
        {
            return DataController.DeviceTimers.TimerList.Any(cTimer => cTimer.DoorLED);
        }

        /// <summary>
        /// In add mode nothing has been sent, so closing needs no restore. When editing, the edited
        /// instance is replaced in the shared list by the snapshot from the constructor (added at
        /// the end of the list), which undoes every binding change.
        /// </summary>
        void CustomToolbar_CancelTapped(object sender, EventArgs e)
        {
            if (_exiting) return;
            _exiting = true;
            if (MC_AddMode)
            {
                return;
            }

            for (int i = 0; i < DataController.DeviceTimers.TimerList.Count; i++)
            {
                if (DataController.DeviceTimers.TimerList[i].TimerID == _timerOriginalState.TimerID)
                {
                    DataController.DeviceTimers.TimerList.RemoveAt(i);
                    DataController.DeviceTimers.TimerList.Add(_timerOriginalState);
                }
            }
        }

        /// <summary>
        /// Each failed check shows an alert, cancels the close, resets the toolbar and clears
        /// _exiting so the user can correct the input and tap Done again. Success does not close
        /// the page here; the toolbar's Done call comes from ProcessResponse once the reader has
        /// confirmed.
        /// </summary>
        void CustomToolbar_DoneTapped(object sender, CancelEventArgs e)
        {
            if (_exiting) return;
            _exiting = true;
            // LED timers have no visible name field, so only other timers need a name.
            if (!_timer.DoorLED && String.IsNullOrWhiteSpace(_timer.Name))
            {
                DisplayAlert(StringResources.DialogWarningTitle, StringResources.AlertTimerNameRequired, StringResources.DialogButtonOKText);
                e.Cancel = true;
                MC_ToolBar.Reset();
                _exiting = false;
                return;
            }

            if (MC_AddMode)
            {
                if (_timer.TimerNameExists(_timer.Name, _timer.TimerID))
                {
                    DisplayAlert(StringResources.DialogWarningTitle, StringResources.AlertTimerExists, StringResources.DialogButtonOKText);
                    e.Cancel = true;
                    MC_ToolBar.Reset();
                    _exiting = false;
                    return;
                }

                // Free-pass timers get a fixed localized name. If any free-pass timer already
                // exists, this one gets the suffix " 2" (for example "X" becomes "X 2").
                if (_timer.FreePass)
                {
                    _timer.Name = StringResources.FreeEntranceButton;
                    if (DataController.DeviceTimers.TimerList.Any(t => t.FreePass))
                    {
                        _timer.Name += " 2";
                    }
                }
                // The timer is not yet in the shared list; ProcessResponse adds it once the reader
                // confirms and returns its ID.
                DataController.callAddTimer(_timer);
                MC_AddMode = false;

                if (_timer.Dummy)
                {
                    _timer.Dummy = false;
                    DataController.DeviceTimers.TimerList.Remove(_timer);
                }
            }
            else
            {
                // The uniqueness check runs only for a real rename, so saving an unchanged name
                // does not collide with the timer itself.
                if (_timer.Name != _oldTimerName && _timer.TimerNameExists(_timer.Name, _timer.TimerID))
                {
                    DisplayAlert(StringResources.DialogWarningTitle, StringResources.AlertTimerExists, StringResources.DialogButtonOKText);
                    e.Cancel = true;
                    MC_ToolBar.Reset();
                    _exiting = false;
                    return;
                }

                if (_timer.FreePass)
                {
                    _timer.Name = StringResources.FreeEntranceButton;
                    // Unlike the add path, this excludes the timer itself and looks only for
                    // another free-pass timer named exactly the base name. If the other one is
                    // "X", this becomes "X 2"; if the other is "X 2", this stays "X".
                    if (DataController.DeviceTimers.TimerList.Any(t => t != _timer && t.FreePass && t.Name == StringResources.FreeEntranceButton))
                    {
                        _timer.Name += " 2";
                    }
                }

                // A changed name needs the full update; otherwise the update is sent without the
                // name.
                if (_timer.Name != _oldTimerName)
                {
                    DataController.callUpdateTimer(_timer);
                }
                else
                {
                    DataController.callUpdateTimerWithoutName(_timer);
                }

                // Enable or disable is sent only when the state differs from the one on entry, and
                // then each attached user's timer ID is sent again.
                if (_timer.Enabled != _oldTimerEnabled)
                {
                    if (_timer.Enabled)
                    {
                        DataController.callEnableTimer(_timer);
                    }
                    else
                    {
                        DataController.callDisableTimer(_timer);
                    }
                    _timer.AttachedUserList.ForEach(u => u.CallSetTimerID());
                    MC_ToolBar.Reset();
                }
            }
        }

        /// <summary>
        /// Choosing user authentication clears the LED, free-pass and custom-relay switches. It
        /// also runs on switching off: turning users off leaves all four off, so CheckIOSettings
        /// turns users back on, and authentication cannot be cleared this way while the switch is
        /// enabled.
        /// </summary>
        void swUser_Toggled(object sender, ToggledEventArgs e)
        {
            if (_swSettingsIsRunning)
            {
                return;
            }
            _swSettingsIsRunning = true;
            swLed.IsToggled = false;
            swMainFreePass.IsToggled = false;
            swCustomRelay.IsToggled = false;
            CheckIOSettings();
            _swSettingsIsRunning = false;
        }

        /// <summary>
        /// Turning on LED mode clears the user and custom-relay switches; the free-pass switch is
        /// left as it is.
        /// </summary>
        void swLed_Toggled(object sender, ToggledEventArgs e)
        {
            if (_swSettingsIsRunning)
            {
                return;
            }
            _swSettingsIsRunning = true;
            swUser.IsToggled = false;
            swCustomRelay.IsToggled = false;
            CheckIOSettings();
            _swSettingsIsRunning = false;
        }

        /// <summary>
        /// Free pass clears the user, LED and custom-relay switches.
        /// </summary>
        void swMainFreePass_Toggled(object sender, ToggledEventArgs e)
        {
            if (_swSettingsIsRunning)
            {
                return;
            }
            _swSettingsIsRunning = true;
            swUser.IsToggled = false;
            swLed.IsToggled = false;
            swCustomRelay.IsToggled = false;
            CheckIOSettings();
            _swSettingsIsRunning = false;
        }

        /// <summary>
        /// Custom relay clears the user and LED switches; the free-pass switch is left as it is.
        /// </summary>
        void swCustomRelay_Toggled(object sender, ToggledEventArgs e)
        {
            if (_swSettingsIsRunning)
            {
                return;
            }
            _swSettingsIsRunning = true;
            swUser.IsToggled = false;
            swLed.IsToggled = false;
            CheckIOSettings();
            _swSettingsIsRunning = false;
        }

        /// <summary>
        /// Falls back to user authentication when every mode switch is off and the user switch is
        /// enabled. It is called with the guard still set, so the toggle here does not start
        /// swUser_Toggled again.
        /// </summary>
        void CheckIOSettings()
        {
            if (swUser.IsEnabled && !swUser.IsToggled && !swLed.IsToggled && !swCustomRelay.IsToggled && !swMainFreePass.IsToggled)
            {
                swUser.IsToggled = true;
            }
        }

        /// <summary>
        /// WeekDaysList runs Monday at 0 to Sunday at 6; each button flips its own day, and
        /// WeekDaysListChanged refreshes the bound day colours.
        /// </summary>
        void WeekDayButton_Clicked(object sender, EventArgs e)
        {
            if (sender == btnMonday)
            {
                _timer.WeekDaysList[0] = !_timer.WeekDaysList[0];
            }
            if (sender == btnTuesday)
            {
                _timer.WeekDaysList[1] = !_timer.WeekDaysList[1];
            }
            if (sender == btnWednesday)
            {
                _timer.WeekDaysList[2] = !_timer.WeekDaysList[2];
            }
            if (sender == btnThursday)
            {
                _timer.WeekDaysList[3] = !_timer.WeekDaysList[3];
            }
            if (sender == btnFriday)
            {
                _timer.WeekDaysList[4] = !_timer.WeekDaysList[4];
            }
            if (sender == btnSaturday)
            {
                _timer.WeekDaysList[5] = !_timer.WeekDaysList[5];
            }
            if (sender == btnSunday)
            {
                _timer.WeekDaysList[6] = !_timer.WeekDaysList[6];
            }
            _timer.WeekDaysListChanged();
        }

        /// <summary>
        /// The subscription lives only while the page is visible, so responses are handled only for
        /// the timer shown. Responses with no parsed payload are ignored before dispatch.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            MessagingCenter.Subscribe<EvbevioProtokolMsgResponse>(this, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString(), (evbevioMsgReponse) =>
            {
                if (evbevioMsgReponse.parsedResponse == null)
                {
                    return;
                }
                ProcessResponse(evbevioMsgReponse);
            });

            await CheckLocationPermissions();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<EvbevioProtokolMsgResponse>(this, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString());
        }

        /// <summary>
        /// Dispatches on message type, then on the reader's data_cmd converted to DATA_CMD. Unknown
        /// and Reject results show a toast and reset the toolbar so Done can be tapped again.
        /// Confirmed results update the shared lists and send geo data. A toast is shown at the end
        /// for any non-blank message collected.
        /// </summary>
        async void ProcessResponse(EvbevioProtokolMsgResponse evbevioMsgReponse)
        {
            try
            {
                string cmsg = "";
                switch (evbevioMsgReponse.msgType)
                {
                    case Evbevio.MSG_TYPE.SET_TIMERX_NEW:
                        C_MsgsManager.C_SetTimerxNew_Response rI = (C_MsgsManager.C_SetTimerxNew_Response)evbevioMsgReponse.parsedResponse;
                        switch ((Evbevio.DATA_CMD)Convert.ToInt16(rI.data_cmd))
                        {
                            case Evbevio.DATA_CMD.UNKNOWN:
                                cmsg = "Unknown error adding timer";
                                MC_ToolBar.Reset();
                                break;
                            case Evbevio.DATA_CMD.CONFIRMED:
                                cmsg = "Timer successfully added";
                                // The reader's ID replaces the temporary -1; the timer is then
                                // added to the shared list and the code waits in 100 ms steps
                                // until the list contains it.
                                _timer.TimerID = rI.timerxid;
                                DataController.DeviceTimers.TimerList.Add(_timer);
                                while (!DataController.DeviceTimers.TimerList.Contains(_timer))
                                {
                                    await Task.Delay(100);
                                }

                                // Users picked while the timer was temporary could not be sent
                                // before; they are assigned now that the ID is real.
                                if (_timerUsers != null)
                                {
                                    AssignTimerToSelection(_timerUsers);
                                }
                                if (_timer.Enabled)
                                {
                                    DataController.callEnableTimer(_timer);
                                }
                                // When SetGeoData returns false, no geo confirmation is awaited
                                // and the toolbar is finished at once. Otherwise the SET_GEO_DATA
                                // branch closes it later.
                                if(!await TimersList.SetGeoData(_timer))
                                {
                                    MC_ToolBar.Reset();
                                    MC_ToolBar.Done();
                                }
                                // Returns before the common toast step at the end of the method.
                                return;
                            case Evbevio.DATA_CMD.REJECT:
                                cmsg = String.Format(StringResources.ToastTimerUpdateReject, rI.data_err);
                                MC_ToolBar.Reset();
                                break;
                        }
                        break;
                    case Evbevio.MSG_TYPE.SET_TIMERX_INFO:
                        C_MsgsManager.C_SetTimerxInfo_Response cResponse = (C_MsgsManager.C_SetTimerxInfo_Response)evbevioMsgReponse.parsedResponse;
                        switch ((Evbevio.DATA_CMD)Convert.ToInt16(cResponse.data_cmd))
                        {
                            case Evbevio.DATA_CMD.UNKNOWN:
                                cmsg = StringResources.ToastTimerUpdateUknownError;
                                MC_ToolBar.Reset();
                                break;
                            case Evbevio.DATA_CMD.CONFIRMED:
                                try
                                {
                                    // The response carries only the session; the matching request
                                    // from DataController.RequestList tells which change was
                                    // confirmed.
                                    C_MsgsManager.C_SetTimerxInfo_Request vRequest = (C_MsgsManager.C_SetTimerxInfo_Request)DataController.RequestList.FirstOrDefault(x => x.Header.SessionID == cResponse.Header.SessionID);
                                    if (vRequest != null)
                                    {
                                        // data_mask is a hex string; with "0x" added,
                                        // Convert.ToInt32 in base 16 accepts it, so "1A" parses to
                                        // 26. ENABLED is tested first, then DISABLED, then DELETE,
                                        // and any other mask counts as a general update.
                                        Evbevio.TIMERX_MASK mask = (Evbevio.TIMERX_MASK)Convert.ToInt32("0x" + vRequest.data_mask, 16);
                                        if ((mask & Evbevio.TIMERX_MASK.ENABLED) != 0)
                                        {
                                            cmsg = StringResources.ToastTimerEnabledSuccess;
                                        }
                                        else if ((mask & Evbevio.TIMERX_MASK.DISABLED) != 0)
                                        {
                                            cmsg = StringResources.ToastTimerDisabledSuccess;
                                        }
                                        else if ((mask & Evbevio.TIMERX_MASK.DELETE) != 0)
                                        {
                                            // After a delete, users still tied to this timer who
                                            // have fingerprints, NFC devices or key codes lose the
                                            // link (TimerId null).
                                            DataController.DeviceTimers.TimerList.Remove(_timer);
                                            cmsg = StringResources.ToastTimerDeleteSuccess;
                                            DataController.Users.DefinedUsers.Where(u => u.TimerId == _timer.TimerID && (u.FingerprintCount > 0 || u.NfcDeviceCount > 0 || u.KeyCodeCount > 0)).ToList()
                                                .ForEach(u => u.TimerId = null);
                                        }
                                        else
                                        {
                                            cmsg = StringResources.ToastTimerUpdateSuccess;
                                        }

                                        // Free-pass timers keep no users: the attached list is
                                        // emptied and users pointing at this timer get TimerId 0.
                                        if (_timer.FreePass)
                                        {
                                            _timer.AttachedUserList.Clear();
                                            DataController.Users.DefinedUsers.Where(u => u.TimerId == _timer.TimerID).ToList()
                                                .ForEach(u => u.TimerId = 0);

                                        }
                                    }
                                    else
                                    {
                                        // No matching request means the confirmed change cannot be
                                        // identified, so the full timer list is loaded again from
                                        // the reader.
                                        cmsg = StringResources.ToastTimerUpdateUknownError;
                                        DataController.LoadTimersAll();
                                    }
                                    if(!await TimersList.SetGeoData(_timer))
                                    {
                                        MC_ToolBar.Reset();
                                        MC_ToolBar.Done();
                                    }

                                }
                                catch (Exception ex)
                                {
                                    Rutine.LongToast(String.Format(StringResources.ToastTimerUpdateReject, ex.Message));
                                    MC_ToolBar.Reset();
                                }
                                break;
                            case Evbevio.DATA_CMD.REJECT:
                                cmsg = String.Format(StringResources.ToastTimerUpdateReject, cResponse.data_err);
                                MC_ToolBar.Reset();
                                break;
                        }
                        break;
                    // A confirmed geo save asks for the geo data again and, only if Done or Cancel
                    // has started, closes the toolbar; failures reset it for another try.
                    case Evbevio.MSG_TYPE.SET_GEO_DATA:
                        C_MsgsManager.C_SetGeoData_Response cGeoSetResponse = (C_MsgsManager.C_SetGeoData_Response)evbevioMsgReponse.parsedResponse;
                        C_MsgsManager.C_SetGeoData_Request vGeoSetRequest = (C_MsgsManager.C_SetGeoData_Request)DataController.RequestList.FirstOrDefault(x => x.Header.SessionID == cGeoSetResponse.Header.SessionID);
                        switch ((Evbevio.DATA_CMD)Convert.ToInt16(cGeoSetResponse.data_cmd))
                        {
                            case Evbevio.DATA_CMD.UNKNOWN:
                                Rutine.LongToast("Error saving GEO data to reader");
                                MC_ToolBar.Reset();
                                break;
                            case Evbevio.DATA_CMD.CONFIRMED:
                                DataController.sendMessages_GetGeoData();
                                if(_exiting)
                                {
                                    MC_ToolBar.Done();
                                }
                                break;
                            case Evbevio.DATA_CMD.REJECT:
                                Rutine.LongToast("Error saving GEO data to reader");
                                MC_ToolBar.Reset();
                                break;
                        }
                        break;
                }
                if (!String.IsNullOrWhiteSpace(cmsg))
                {
                    Rutine.LongToast(cmsg);
                }
            }
            catch (Exception e)
            {
                Rutine.LongToast(StringResources.ErrorTextLabel + e.Message);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
        }
        /// <summary>
        /// Tests one bit: IsBitSet(5, 2) checks 5 &amp; 4, which is 4, so it returns true;
        /// IsBitSet(5, 1) checks 5 &amp; 2, which is 0, so it returns false.
        /// </summary>
        bool IsBitSet(int b, int pos)
        {
            return (b & (1 << pos)) != 0;
        }

        /// <summary>
        /// Only sends the delete request after confirmation; the timer stays in the shared list
        /// here.
        /// </summary>
        async void DeleteTimer_Tapped(object sender, EventArgs e)
        {
            if (await DisplayAlert(StringResources.DialogWarningTitle, StringResources.AlertTimerDeleteConfirm, StringResources.DialogConfirmButtonText, StringResources.DialogCancelButtonText))
            {
                DataController.callDeleteTimer(_timer);
            }
        }

        /// <summary>
        /// Opens the hidden pickers; the date picker only opens for one-off timers, since repeating
        /// timers have no dates. The end is then pushed past the start using the values held at
        /// this tap.
        /// </summary>
        void ChangeTimerStart_Tapped(object sender, EventArgs e)
        {
            //Time
            tpStartTime.Focus();

            //Date
            if (!_timer.Repeatable)
            {
                tpStartDate.Focus();
            }

            if (_timer.StartDate > _timer.EndDate)
            {
                // The end keeps its own time of day unless that time is not after the start. Start
                // 10.05 14:00 (50400 s) and end 09.05 09:00 (32400 s) give max(50401, 32400), so
                // the end becomes 10.05 14:00:01.
                _timer.EndDate = _timer.StartDate.Date.AddSeconds(Math.Max(_timer.StartDate.TimeOfDay.TotalSeconds + 1, _timer.EndDate.TimeOfDay.TotalSeconds));
            }
            CheckAvailableWeekDays();
        }

        void ChangeTimerEnd_Tapped(object sender, EventArgs e)
        {
            tpEndTime.Focus();
            if (!_timer.Repeatable)
            {
                tpEndDate.Focus();
            }
            CheckAvailableWeekDays();
        }

        /// <summary>
        /// Applies only to one-off timers: a range of seven or more days marks all seven days, and
        /// a shorter range marks exactly the days it covers, wrapping past Sunday.
        /// </summary>
        void CheckAvailableWeekDays()
        {
            if (!_timer.Repeatable)
            {
                DateTime startDate = _timer.StartDate.Date;
                DateTime endDate = _timer.EndDate.Date;
                double daysDiff = (endDate - startDate).TotalDays;
                if (daysDiff < 7)
                {
                    for (var i = 0; i < 7; i++)
                    {
                        _timer.WeekDaysList[i] = false;
                    }
                    // DayOfWeek counts Sunday as 0; adding 6 mod 7 maps Monday to 0 and Sunday to
                    // 6, matching WeekDaysList. A range from Friday (4) to Tuesday (1) wraps and
                    // marks indices 4 to 6 and 0 to 1.
                    var startDiff = ((int)startDate.DayOfWeek + 6) % 7;
                    var endDiff = ((int)endDate.DayOfWeek + 6) % 7;
                    if (startDiff > endDiff)
                    {
                        for (var i = startDiff; i <= 6; i++)
                        {
                            _timer.WeekDaysList[i] = true;
                        }
                        for (var i = 0; i <= endDiff; i++)
                        {
                            _timer.WeekDaysList[i] = true;
                        }
                    }
                    else
                    {
                        for (var i = startDiff; i <= Math.Min(endDiff, 6); i++)
                        {
                            _timer.WeekDaysList[i] = true;
                        }
                    }
                }
                else
                {
                    for (var i = 0; i < 7; i++)
                    {
                        _timer.WeekDaysList[i] = true;
                    }
                }
                _timer.WeekDaysListChanged();
            }
        }

        /// <summary>
        /// Opens the user picker for this timer's ID; the selection is applied when the popup
        /// disappears.
        /// </summary>
        private void SectionTimers_Tapped(object sender, EventArgs e)
        {
            _selectUserDlg = new UserMultiSelectPopup(_timer.TimerID);
            _selectUserDlg.UserSelected += SelectUserDlg_UserSelected;
            _selectUserDlg.Disappearing += SelectUserDlg_Disappearing;
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(_selectUserDlg);
        }

        /// <summary>
        /// Runs on the main thread because it changes bound user data. A temporary timer (ID below
        /// zero) also keeps the selection so the add confirmation can send it later.
        /// </summary>
        private void SelectUserDlg_Disappearing(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                AssignTimerToSelection(_selectUserDlg.UserListSelection);
                //if temporary timer
                if (_timer.TimerID < 0)
                {
                    _timerUsers = _selectUserDlg.UserListSelection;
                }

                _selectUserDlg = null;
            });
        }

        /// <summary>
        /// Only users whose state changes are touched: a user on this timer who is now unselected
        /// gets TimerId null, and a selected user on another timer or none moves to this one. With
        /// ID 3, a user on 5 who is selected becomes 3, and a user on 3 who stays selected is left
        /// alone. Changes reach the reader only when the ID is zero or more.
        /// </summary>
        private void AssignTimerToSelection(List<TempUser> userSelectionList) {
            userSelectionList.ForEach(u => {
                if ((u.User.TimerId == _timer.TimerID && u.Selected == false) ||
                    (u.User.TimerId != _timer.TimerID && u.Selected == true)) {
                    if (u.User.TimerId != null && u.Selected == false)
                        u.User.TimerId = null;
                    else
                        u.User.TimerId = _timer.TimerID;

                    if (_timer.TimerID >= 0)
                        u.User.CallSetTimerID();
                }
            }
            );
            _timer.DataChanged();
        }

        private void SelectUserDlg_UserSelected(object sender, EventArgs e) {
        }


        #region Semnale Elemente UI

        /// <summary>
        /// Limits the name by UTF-8 bytes rather than characters, after round-tripping it through
        /// UTF-8. Setting Text raises this handler again, and the shortened text then passes. With
        /// a limit of 16, nine two-byte letters give 18 bytes and are cut.
        /// </summary>
        private void TimeNameEntry_OnTextChanged(object sender, TextChangedEventArgs e) {
            var s = e.NewTextValue;
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(s);
            string actualNameString = System.Text.Encoding.UTF8.GetString(bytes);
            if (Rutine.Utf8EncodedLength(actualNameString) > DataController.SystemSettings.MaxTimerNameLength) {
                ((CustomEntry)sender).Text = Rutine.CutToUtf8Length(actualNameString, DataController.SystemSettings.MaxTimerNameLength);
            }
        }

        /// <summary>
        /// Switching repeat on or off recomputes the days, since only one-off timers derive them
        /// from dates.
        /// </summary>
        private void swRepeat_Toggled(object sender, ToggledEventArgs e) {
            CheckAvailableWeekDays();
        }

        /// <summary>
        /// Runs on any property change of the picker, including Date; CheckAvailableWeekDays does
        /// nothing for repeating timers.
        /// </summary>
        private void tpEndDate_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            CheckAvailableWeekDays();
        }

        private void tpStartDate_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            CheckAvailableWeekDays();
        }

        #endregion

        /// <summary>
        /// Builds the whole page in code and assigns the named control fields the constructor
        /// relies on, so it must run before them. Bindings have no source here; they resolve once
        /// the constructor sets the timer as BindingContext. DataTriggers compare bound booleans
        /// with the strings "True" and "False". Day buttons bind to "BackgroundColorDay" or
        /// "ColorDay" plus indices 0 to 6, and their placeholder captions are replaced by the
        /// constructor. The LED switch starts disabled, and the custom-relay row is always hidden.
        /// </summary>
        private void InitializeComponent() {
            IValueConverter CreateInverseBool() =>
                (IValueConverter)((Xamarin.Forms.Xaml.IMarkupExtension)new XF_BrileRix.Common.InverseBool()).ProvideValue(null);

            DataTrigger CreateLabelTrigger(Binding binding, string value, params Setter[] setters) {
                var trigger = new DataTrigger(typeof(Label)) { Binding = binding, Value = value };
                foreach (var setter in setters)
                    trigger.Setters.Add(setter);
                return trigger;
            }

            BoxView CreateSeparator() {
                var separator = new BoxView {
                    HeightRequest = 1d,
                    Margin = new Thickness(0d),
                    BackgroundColor = Color.FromHex("#1BFFFFFF"),
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetRow(separator, 1);
                return separator;
            }

            double largeSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
            double mediumSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            Color textEnabled = Color.FromHex("#F3F3F3");
            Color textDisabled = Color.FromHex("#808080");

            BackgroundImageSource = "background9";

            var root = new StackLayout {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0d
            };
            CompressedLayout.SetIsHeadless(root, true);

            // Toolbar
            MC_ToolBar = new XF_BrileRix.Controls.CustomToolbar();
            MC_ToolBar.SetValue(XF_BrileRix.Controls.CustomToolbar.TitleProperty, "");
            MC_ToolBar.SetValue(XF_BrileRix.Controls.CustomToolbar.ImageProperty, "title_user_small");
            MC_ToolBar.SetValue(XF_BrileRix.Controls.CustomToolbar.ModeOkCancelProperty, true);
            MC_ToolBar.DoneTapped += CustomToolbar_DoneTapped;
            MC_ToolBar.CancelTapped += CustomToolbar_CancelTapped;
            root.Children.Add(MC_ToolBar);

            // LED timer header
            SectionDetailsLED = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(10d, 0d, 10d, 20d),
                Spacing = 10d
            };
            SectionDetailsLED.SetBinding(VisualElement.IsVisibleProperty, new Binding("DoorLED"));
            SectionDetailsLED.Children.Add(new Image { Source = "light", WidthRequest = 25d, HeightRequest = 25d });
            SectionDetailsLED.Children.Add(new Label {
                Text = StringResources.LEDTimerNameLabel,
                FontSize = 23d,
                TextColor = Color.FromHex("#E0FFFFFF"),
                WidthRequest = 200d
            });
            root.Children.Add(SectionDetailsLED);

            // Free entrance header
            var freePassHeader = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(10d, 0d, 10d, 20d),
                Spacing = 0d
            };
            freePassHeader.SetBinding(VisualElement.IsVisibleProperty, new Binding("FreePass"));
            freePassHeader.Children.Add(new Label {
                Text = StringResources.FreeEntranceButton,
                FontSize = 23d,
                TextColor = Color.FromHex("#E0FFFFFF")
            });
            root.Children.Add(freePassHeader);

            // Enabled row (LED timers)
            var enabledRow = new StackLayout {
                Margin = new Thickness(20d, 15d, 10d, 15d),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 2d
            };
            enabledRow.SetBinding(VisualElement.IsVisibleProperty, new Binding("DoorLED"));
            var enabledLabel = new Label {
                Text = StringResources.EnabledLabel,
                FontSize = largeSize,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            enabledLabel.Triggers.Add(CreateLabelTrigger(new Binding("Enabled"), "True",
                new Setter { Property = Label.TextColorProperty, Value = textEnabled },
                new Setter { Property = Label.TextProperty, Value = StringResources.EnabledLabel }));
            enabledLabel.Triggers.Add(CreateLabelTrigger(new Binding("Enabled"), "False",
                new Setter { Property = Label.TextColorProperty, Value = textDisabled },
                new Setter { Property = Label.TextProperty, Value = StringResources.DisabledLabel }));
            enabledRow.Children.Add(enabledLabel);
            var enabledSwitch = new Switch {
                Margin = new Thickness(15d, 0d, 3d, 0d),
                HorizontalOptions = LayoutOptions.End
            };
            enabledSwitch.SetBinding(Switch.IsToggledProperty, new Binding("Enabled"));
            enabledRow.Children.Add(enabledSwitch);
            root.Children.Add(enabledRow);

            // Name and switches row
            var nameRow = new StackLayout {
                Margin = new Thickness(3d, 3d, 2d, 3d),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0d
            };

            var namePanel = new StackLayout { Margin = new Thickness(5d, 0d, 0d, 0d) };
            namePanel.SetBinding(VisualElement.IsVisibleProperty, new Binding("DoorLED", converter: CreateInverseBool()));

            var nameCaption = new Label {
                Text = StringResources.TimerNamePlaceholderText,
                FontSize = 14d,
                TextColor = Color.FromHex("#E0E0E0"),
                Margin = new Thickness(0d, 0d, 0d, 0d)
            };
            nameCaption.SetBinding(VisualElement.IsVisibleProperty, new Binding("FreePass", converter: CreateInverseBool()));
            namePanel.Children.Add(nameCaption);

            var nameEntry = new CustomEntry {
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Entry)),
                Placeholder = StringResources.TimerNamePlaceholderText,
                PlaceholderColor = Color.FromHex("#606060"),
                Opacity = 0.9,
                WidthRequest = 180d,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#22AAAAAA"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                MaxLength = 16
            };
            nameEntry.SetBinding(Entry.TextProperty, new Binding("Name"));
            nameEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("FreePass", converter: CreateInverseBool()));
            nameEntry.TextChanged += TimeNameEntry_OnTextChanged;
            namePanel.Children.Add(nameEntry);

            var deletePanel = new StackLayout();
            var deleteTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            deleteTap.Tapped += DeleteTimer_Tapped;
            deletePanel.GestureRecognizers.Add(deleteTap);
            deletePanel.Children.Add(new Image {
                Source = "basket",
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 40d,
                HeightRequest = 40d,
                Margin = new Thickness(10d, 0d, 0d, 10d)
            });
            namePanel.Children.Add(deletePanel);
            nameRow.Children.Add(namePanel);

            var switchesPanel = new StackLayout {
                Margin = new Thickness(0d, 0d, 0d, 0d),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Start
            };

            var layoutSwitchEnabled = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End,
                Padding = new Thickness(10d, 10d, 10d, 0d),
                Spacing = 0d
            };
            layoutSwitchEnabled.SetBinding(VisualElement.IsVisibleProperty, new Binding("DoorLED", converter: CreateInverseBool()));
            lblSwitchEnabled = new Label {
                Text = StringResources.EnabledLabel,
                FontSize = 17d,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.End,
                Margin = new Thickness(0d, 0d, 5d, 0d)
            };
            lblSwitchEnabled.Triggers.Add(CreateLabelTrigger(new Binding("Enabled"), "True",
                new Setter { Property = Label.TextColorProperty, Value = textEnabled },
                new Setter { Property = Label.TextProperty, Value = StringResources.EnabledLabel }));
            lblSwitchEnabled.Triggers.Add(CreateLabelTrigger(new Binding("Enabled"), "False",
                new Setter { Property = Label.TextColorProperty, Value = textDisabled },
                new Setter { Property = Label.TextProperty, Value = StringResources.DisabledLabel }));
            layoutSwitchEnabled.Children.Add(lblSwitchEnabled);
            swEnabled = new Switch { HorizontalOptions = LayoutOptions.End };
            swEnabled.SetBinding(Switch.IsToggledProperty, new Binding("Enabled"));
            layoutSwitchEnabled.Children.Add(swEnabled);
            switchesPanel.Children.Add(layoutSwitchEnabled);

            layoutSwitchRepeat = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End,
                Padding = new Thickness(10d, 10d, 10d, 10d),
                Spacing = 0d
            };
            lblSwitchRepeat = new Label {
                Text = StringResources.TimerRepeatableLabel,
                FontSize = 17d,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.End,
                Margin = new Thickness(0d, 0d, 5d, 0d)
            };
            lblSwitchRepeat.Triggers.Add(CreateLabelTrigger(new Binding("Repeatable"), "True",
                new Setter { Property = Label.TextColorProperty, Value = textEnabled }));
            lblSwitchRepeat.Triggers.Add(CreateLabelTrigger(new Binding("Repeatable"), "False",
                new Setter { Property = Label.TextColorProperty, Value = textDisabled }));
            layoutSwitchRepeat.Children.Add(lblSwitchRepeat);
            swRepeat = new Switch { HorizontalOptions = LayoutOptions.End };
            swRepeat.SetBinding(Switch.IsToggledProperty, new Binding("Repeatable"));
            swRepeat.Toggled += swRepeat_Toggled;
            layoutSwitchRepeat.Children.Add(swRepeat);
            switchesPanel.Children.Add(layoutSwitchRepeat);

            nameRow.Children.Add(switchesPanel);
            root.Children.Add(nameRow);

            root.Children.Add(CreateSeparator());

            // Start row
            var startRow = new StackLayout {
                Margin = new Thickness(20d, 15d, 10d, 15d),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 2d
            };
            var startTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            startTap.Tapped += ChangeTimerStart_Tapped;
            startRow.GestureRecognizers.Add(startTap);

            var startLabel = new Label {
                Text = StringResources.TimerStartLabel,
                FontSize = largeSize,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            startLabel.Triggers.Add(CreateLabelTrigger(new Binding("Automatic"), "True",
                new Setter { Property = Label.TextColorProperty, Value = textDisabled }));
            startLabel.Triggers.Add(CreateLabelTrigger(new Binding("Automatic"), "False",
                new Setter { Property = Label.TextColorProperty, Value = Color.White }));
            startRow.Children.Add(startLabel);

            var startDateLabel = new Label {
                FontSize = largeSize,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            startDateLabel.SetBinding(Label.TextProperty, new Binding("StartInterval", stringFormat: "{0:dd.MM.}"));
            startDateLabel.Triggers.Add(CreateLabelTrigger(new Binding("Repeatable"), "True",
                new Setter { Property = VisualElement.IsVisibleProperty, Value = false }));
            startDateLabel.Triggers.Add(CreateLabelTrigger(new Binding("Repeatable"), "False",
                new Setter { Property = VisualElement.IsVisibleProperty, Value = true }));
            startRow.Children.Add(startDateLabel);

            var startTimeLabel = new Label {
                FontSize = largeSize,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.End
            };
            startTimeLabel.SetBinding(Label.TextProperty, new Binding("StartInterval", stringFormat: "{0:HH:mm}"));
            startTimeLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Automatic", converter: CreateInverseBool()));
            startRow.Children.Add(startTimeLabel);

            var startTimeAutomaticLabel = new Label {
                FontSize = largeSize,
                TextColor = textDisabled,
                HorizontalOptions = LayoutOptions.End,
                Padding = new Thickness(0d, 0d, 20d, 0d)
            };
            startTimeAutomaticLabel.SetBinding(Label.TextProperty, new Binding("StartInterval", stringFormat: "{0:HH:mm}"));
            startTimeAutomaticLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Automatic"));
            startRow.Children.Add(startTimeAutomaticLabel);

            tpStartDate = new DatePicker { Format = "dd.MM.", IsVisible = false };
            tpStartDate.SetBinding(DatePicker.DateProperty, new Binding("StartDate"));
            tpStartDate.PropertyChanged += tpStartDate_PropertyChanged;
            startRow.Children.Add(tpStartDate);

            tpStartTime = new TimePicker { Format = "HH:mm", IsVisible = false };
            tpStartTime.SetBinding(TimePicker.TimeProperty, new Binding("StartTime"));
            startRow.Children.Add(tpStartTime);

            var startArrow = new Image {
                Source = "arrow_right",
                WidthRequest = 15d,
                HeightRequest = 15d,
                Margin = new Thickness(15d, 0d, 3d, 0d),
                HorizontalOptions = LayoutOptions.End
            };
            startArrow.SetBinding(VisualElement.IsVisibleProperty, new Binding("Automatic", converter: CreateInverseBool()));
            startRow.Children.Add(startArrow);
            root.Children.Add(startRow);

            root.Children.Add(CreateSeparator());

            // End row
            var endRow = new StackLayout {
                Margin = new Thickness(20d, 15d, 10d, 15d),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 2d
            };
            var endTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            endTap.Tapped += ChangeTimerEnd_Tapped;
            endRow.GestureRecognizers.Add(endTap);

            var endLabel = new Label {
                Text = StringResources.TimerEndLabel,
                FontSize = largeSize,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            endLabel.Triggers.Add(CreateLabelTrigger(new Binding("Automatic"), "True",
                new Setter { Property = Label.TextColorProperty, Value = textDisabled }));
            endLabel.Triggers.Add(CreateLabelTrigger(new Binding("Automatic"), "False",
                new Setter { Property = Label.TextColorProperty, Value = Color.White }));
            endRow.Children.Add(endLabel);

            var endDateLabel = new Label {
                FontSize = largeSize,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            endDateLabel.SetBinding(Label.TextProperty, new Binding("EndInterval", stringFormat: "{0:dd.MM.}"));
            endDateLabel.Triggers.Add(CreateLabelTrigger(new Binding("Repeatable"), "True",
                new Setter { Property = VisualElement.IsVisibleProperty, Value = false }));
            endDateLabel.Triggers.Add(CreateLabelTrigger(new Binding("Repeatable"), "False",
                new Setter { Property = VisualElement.IsVisibleProperty, Value = true }));
            endRow.Children.Add(endDateLabel);

            var endTimeLabel = new Label {
                FontSize = largeSize,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.End
            };
            endTimeLabel.SetBinding(Label.TextProperty, new Binding("EndInterval", stringFormat: "{0:HH:mm}"));
            endTimeLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Automatic", converter: CreateInverseBool()));
            endRow.Children.Add(endTimeLabel);

            var endTimeAutomaticLabel = new Label {
                FontSize = largeSize,
                TextColor = textDisabled,
                HorizontalOptions = LayoutOptions.End,
                Padding = new Thickness(0d, 0d, 20d, 0d)
            };
            endTimeAutomaticLabel.SetBinding(Label.TextProperty, new Binding("EndInterval", stringFormat: "{0:HH:mm}"));
            endTimeAutomaticLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Automatic"));
            endRow.Children.Add(endTimeAutomaticLabel);

            tpEndDate = new DatePicker { Format = "dd.MM.", IsVisible = false };
            tpEndDate.SetBinding(DatePicker.DateProperty, new Binding("EndDate"));
            tpEndDate.PropertyChanged += tpEndDate_PropertyChanged;
            endRow.Children.Add(tpEndDate);

            tpEndTime = new TimePicker { Format = "HH:mm", IsVisible = false };
            tpEndTime.SetBinding(TimePicker.TimeProperty, new Binding("EndTime"));
            endRow.Children.Add(tpEndTime);

            var endArrow = new Image {
                Source = "arrow_right",
                WidthRequest = 15d,
                HeightRequest = 15d,
                Margin = new Thickness(15d, 0d, 3d, 0d),
                HorizontalOptions = LayoutOptions.End
            };
            endArrow.SetBinding(VisualElement.IsVisibleProperty, new Binding("Automatic", converter: CreateInverseBool()));
            endRow.Children.Add(endArrow);
            root.Children.Add(endRow);

            root.Children.Add(CreateSeparator());

            // Automatic row
            var automaticRow = new StackLayout {
                Margin = new Thickness(20d, 15d, 10d, 15d),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 2d
            };
            automaticRow.SetBinding(VisualElement.IsVisibleProperty, new Binding("AutomaticAvailable"));
            var automaticLabel = new Label {
                Text = StringResources.TimerAutomatic,
                FontSize = largeSize,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            automaticLabel.Triggers.Add(CreateLabelTrigger(new Binding("Automatic"), "True",
                new Setter { Property = Label.TextColorProperty, Value = textEnabled }));
            automaticLabel.Triggers.Add(CreateLabelTrigger(new Binding("Automatic"), "False",
                new Setter { Property = Label.TextColorProperty, Value = textDisabled }));
            automaticRow.Children.Add(automaticLabel);
            var automaticSwitch = new Switch {
                Margin = new Thickness(15d, 0d, 3d, 0d),
                HorizontalOptions = LayoutOptions.End
            };
            automaticSwitch.SetBinding(Switch.IsToggledProperty, new Binding("Automatic"));
            automaticRow.Children.Add(automaticSwitch);
            root.Children.Add(automaticRow);

            var automaticDescriptionRow = new StackLayout {
                Margin = new Thickness(20d, 15d, 10d, 15d),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Spacing = 2d
            };
            automaticDescriptionRow.SetBinding(VisualElement.IsVisibleProperty, new Binding("AutomaticAvailable"));
            var automaticDescription = new Label {
                Text = StringResources.TimerAutomaticDescription,
                FontSize = 20d,
                TextColor = Color.FromHex("#B0B0B0"),
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            automaticDescription.SetBinding(VisualElement.IsVisibleProperty, new Binding("Automatic"));
            automaticDescriptionRow.Children.Add(automaticDescription);
            root.Children.Add(automaticDescriptionRow);

            // Days of week
            layoutDaysOfWeek = new StackLayout {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(10d, 5d, 10d, 10d),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 5d,
                VerticalOptions = LayoutOptions.Start
            };
            layoutDaysOfWeek.Children.Add(new Label {
                Text = StringResources.DaysOfWeekLabel,
                FontSize = 20d,
                TextColor = Color.FromHex("#B0F0F0F0"),
                HorizontalOptions = LayoutOptions.StartAndExpand
            });

            var daysGrid = new Grid {
                ColumnSpacing = 2d,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            for (int column = 0; column < 7; column++)
                daysGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1d, GridUnitType.Star) });

            Button CreateDayButton(string text, int day) {
                var button = new Button {
                    Text = text,
                    Padding = new Thickness(0d),
                    BorderWidth = 1d,
                    BorderColor = Color.FromHex("#20909090"),
                    CornerRadius = 0
                };
                Grid.SetColumn(button, day);
                button.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BackgroundColorDay" + day));
                button.SetBinding(Button.TextColorProperty, new Binding("ColorDay" + day));
                button.Clicked += WeekDayButton_Clicked;
                daysGrid.Children.Add(button);
                return button;
            }

            btnMonday = CreateDayButton("MON", 0);
            btnTuesday = CreateDayButton("TUE", 1);
            btnWednesday = CreateDayButton("WED", 2);
            btnThursday = CreateDayButton("THU", 3);
            btnFriday = CreateDayButton("FRI", 4);
            btnSaturday = CreateDayButton("SAT", 5);
            btnSunday = CreateDayButton("SUN", 6);
            btnSunday.Margin = new Thickness(0d);

            layoutDaysOfWeek.Children.Add(daysGrid);
            root.Children.Add(layoutDaysOfWeek);

            // Details section
            SectionDetails = new StackLayout {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Spacing = 15d,
                Margin = new Thickness(40d, 10d, 40d, 0d)
            };
            SectionDetails.SetBinding(VisualElement.IsVisibleProperty, new Binding("DoorLED", converter: CreateInverseBool()));

            var userPanel = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(5d, 5d, 5d, 0d),
                Spacing = 5d
            };
            lblSwUser = new Label {
                Text = StringResources.AdminMenuUsers,
                FontSize = mediumSize,
                TextColor = Color.White
            };
            lblSwUser.Triggers.Add(CreateLabelTrigger(new Binding("UserCount", source: DataController.Users), "0",
                new Setter { Property = Label.TextColorProperty, Value = textDisabled }));
            userPanel.Children.Add(lblSwUser);
            swUser = new Switch { HorizontalOptions = LayoutOptions.EndAndExpand };
            swUser.SetBinding(Switch.IsToggledProperty, new Binding("UserAuthenticaton"));
            swUser.Toggled += swUser_Toggled;
            userPanel.Children.Add(swUser);
            SectionDetails.Children.Add(userPanel);

            var ledPanel = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(5d, 5d, 5d, 0d),
                Spacing = 5d
            };
            ledPanel.SetBinding(VisualElement.IsVisibleProperty, new Binding("DoorLED"));
            lblSwLed = new Label {
                Text = StringResources.LedLights,
                FontSize = mediumSize,
                TextColor = Color.White
            };
            ledPanel.Children.Add(lblSwLed);
            swLed = new Switch {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                IsEnabled = false
            };
            swLed.SetBinding(Switch.IsToggledProperty, new Binding("DoorLED"));
            swLed.Toggled += swLed_Toggled;
            ledPanel.Children.Add(swLed);
            SectionDetails.Children.Add(ledPanel);

            panelMainFreePass = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(5d, 5d, 5d, 0d),
                Spacing = 5d
            };
            panelMainFreePass.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("FreeEntranceTimerAvailable", source: DataController.SystemSettings));
            panelMainFreePass.Children.Add(new Label {
                Text = StringResources.MainDoorFreePassLabel,
                FontSize = mediumSize,
                TextColor = Color.White
            });
            swMainFreePass = new Switch { HorizontalOptions = LayoutOptions.EndAndExpand };
            swMainFreePass.SetBinding(Switch.IsToggledProperty, new Binding("FreePass"));
            swMainFreePass.Toggled += swMainFreePass_Toggled;
            panelMainFreePass.Children.Add(swMainFreePass);
            SectionDetails.Children.Add(panelMainFreePass);

            var customRelayPanel = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(5d, 5d, 5d, 0d),
                Spacing = 5d,
                IsVisible = false
            };
            lblSecondRelay = new Label {
                Text = StringResources.SecondRelayText,
                FontSize = mediumSize,
                TextColor = Color.White
            };
            customRelayPanel.Children.Add(lblSecondRelay);
            swCustomRelay = new Switch { HorizontalOptions = LayoutOptions.EndAndExpand };
            swCustomRelay.SetBinding(Switch.IsToggledProperty, new Binding("CustomRelay"));
            swCustomRelay.Toggled += swCustomRelay_Toggled;
            customRelayPanel.Children.Add(swCustomRelay);
            SectionDetails.Children.Add(customRelayPanel);

            root.Children.Add(SectionDetails);

            // Assigned users section
            SectionTimers = new StackLayout {
                Margin = new Thickness(0d, 0d, 0d, 0d),
                Padding = new Thickness(7d, 1d, 7d, 1d),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Spacing = 30d,
                HeightRequest = 56d,
                BackgroundColor = Color.FromHex("#40DDDDDD"),
                Opacity = 0.95
            };
            SectionTimers.SetBinding(VisualElement.IsVisibleProperty, new Binding("UserAuthenticaton"));
            var timersTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            timersTap.Tapped += SectionTimers_Tapped;
            SectionTimers.GestureRecognizers.Add(timersTap);

            var usersButton = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 15d
            };
            usersButton.Children.Add(new Image {
                Source = "people_small",
                HeightRequest = 40d,
                HorizontalOptions = LayoutOptions.Start
            });

            var usersCaption = new StackLayout { Orientation = StackOrientation.Horizontal };
            usersCaption.Children.Add(new Label {
                Text = StringResources.TimerAssignedUsersButtonLabel,
                FontSize = mediumSize,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            var attachedUsersLabel = new Label {
                TextColor = Color.FromHex("#F0F0F0"),
                FontSize = 20d,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            attachedUsersLabel.SetBinding(Label.TextProperty, new Binding("AttachedUsers", stringFormat: "{0:(0)}"));
            attachedUsersLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("UserAuthenticaton"));
            usersCaption.Children.Add(attachedUsersLabel);
            usersButton.Children.Add(usersCaption);

            usersButton.Children.Add(new Image {
                Source = "arrow_right",
                WidthRequest = 15d,
                HeightRequest = 15d,
                HorizontalOptions = LayoutOptions.EndAndExpand
            });
            SectionTimers.Children.Add(usersButton);
            root.Children.Add(SectionTimers);

            root.Children.Add(new XF_BrileRix.Controls.CustomFooter());

            Content = root;
        }
    }
}
