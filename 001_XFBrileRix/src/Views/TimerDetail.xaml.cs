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
        public List<TempUser> _timerUsers { get; set; }
        private readonly BrilerixTimer _timerOriginalState;
        private readonly BrilerixTimer _timer;
        public bool _exiting { get; set; }
        public bool MC_AddMode { get; set; }
        private readonly string _oldTimerName;
        private readonly bool _oldTimerEnabled;
        private bool _swSettingsIsRunning;

        private UserMultiSelectPopup _selectUserDlg;

        public TimerDetail(BrilerixTimer timer)
        {
            _timerOriginalState = timer.Copy();
            _timer = timer;
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            _oldTimerName = timer.Name.Trim();
            _oldTimerEnabled = timer.Enabled;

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

            var isLedTimerAdded = IsLEDTimerAdded();
            BindingContext = _timer;
            if ((_timer.TimerID == -1 && isLedTimerAdded) || (_timer.TimerID != -1 && isLedTimerAdded && !_timer.DoorLED))
            {
                swLed.IsEnabled = false;
                lblSwLed.TextColor = Color.FromHex(swLed.IsEnabled ? "#F3f3f3" : "#808080");
                swLed.IsToggled = swLed.IsToggled && swLed.IsEnabled;
                if (_timer.TimerID == -1 && swUser.IsEnabled)
                {
                    swUser.IsToggled = true;
                }
                timer.DoorLED = false;
            }
            swLed.ThumbColor = swLed.IsEnabled ? swLed.ThumbColor : Color.FromHex("#80808080");
            swLed.OnColor = swLed.IsEnabled ? swLed.OnColor : Color.FromHex("#80808080");

            _timer.UserAuthenticaton = swUser.IsToggled && swUser.IsEnabled;
            swUser.ThumbColor = swUser.IsEnabled ? swUser.ThumbColor : Color.FromHex("#80808080");
            swUser.OnColor = swUser.IsEnabled ? swUser.OnColor : Color.FromHex("#80808080");

            if (!_timer.UserAuthenticaton && !_timer.DoorLED)
            {
                _timer.CustomRelay = true;
            }

            layoutSwitchRepeat.IsVisible = !_timer.DoorLED; // Hide Repeat for LED
            layoutDaysOfWeek.IsVisible = !_timer.DoorLED; // Hide DaysOfWeek for LED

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

        private bool IsLEDTimerAdded()
        {
            return DataController.DeviceTimers.TimerList.Any(cTimer => cTimer.DoorLED);
        }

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

        void CustomToolbar_DoneTapped(object sender, CancelEventArgs e)
        {
            if (_exiting) return;
            _exiting = true;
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

                if (_timer.FreePass)
                {
                    _timer.Name = StringResources.FreeEntranceButton;
                    if (DataController.DeviceTimers.TimerList.Any(t => t.FreePass))
                    {
                        _timer.Name += " 2";
                    }
                }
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
                }

                if (_timer.Name != _oldTimerName)
                {
                    DataController.callUpdateTimer(_timer);
                }
                else
                {
                    DataController.callUpdateTimerWithoutName(_timer);
                }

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

        void CheckIOSettings()
        {
            if (swUser.IsEnabled && !swUser.IsToggled && !swLed.IsToggled && !swCustomRelay.IsToggled && !swMainFreePass.IsToggled)
            {
                swUser.IsToggled = true;
            }
        }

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
                                _timer.TimerID = rI.timerxid;
                                DataController.DeviceTimers.TimerList.Add(_timer);
                                while (!DataController.DeviceTimers.TimerList.Contains(_timer))
                                {
                                    await Task.Delay(100);
                                }

                                if (_timerUsers != null)
                                {
                                    AssignTimerToSelection(_timerUsers);
                                }
                                if (_timer.Enabled)
                                {
                                    DataController.callEnableTimer(_timer);
                                }
                                if(!await TimersList.SetGeoData(_timer))
                                {
                                    MC_ToolBar.Reset();
                                    MC_ToolBar.Done();
                                }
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
                                    C_MsgsManager.C_SetTimerxInfo_Request vRequest = (C_MsgsManager.C_SetTimerxInfo_Request)DataController.RequestList.FirstOrDefault(x => x.Header.SessionID == cResponse.Header.SessionID);
                                    if (vRequest != null)
                                    {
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
                                            DataController.DeviceTimers.TimerList.Remove(_timer);
                                            cmsg = StringResources.ToastTimerDeleteSuccess;
                                            DataController.Users.DefinedUsers.Where(u => u.TimerId == _timer.TimerID && (u.FingerprintCount > 0 || u.NfcDeviceCount > 0 || u.KeyCodeCount > 0)).ToList()
                                                .ForEach(u => u.TimerId = null);
                                        }
                                        else
                                        {
                                            cmsg = StringResources.ToastTimerUpdateSuccess;
                                        }

                                        if (_timer.FreePass)
                                        {
                                            _timer.AttachedUserList.Clear();
                                            DataController.Users.DefinedUsers.ForEach(user => 
                                                user.TimerId = 0);

                                        }
                                    }
                                    else
                                    {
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
        bool IsBitSet(int b, int pos)
        {
            return (b & (1 << pos)) != 0;
        }

        async void DeleteTimer_Tapped(object sender, EventArgs e)
        {
            if (await DisplayAlert(StringResources.DialogWarningTitle, StringResources.AlertTimerDeleteConfirm, StringResources.DialogConfirmButtonText, StringResources.DialogCancelButtonText))
            {
                DataController.callDeleteTimer(_timer);
            }
        }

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

        private void SectionTimers_Tapped(object sender, EventArgs e)
        {
            _selectUserDlg = new UserMultiSelectPopup(_timer.TimerID);
            _selectUserDlg.UserSelected += SelectUserDlg_UserSelected;
            _selectUserDlg.Disappearing += SelectUserDlg_Disappearing;
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(_selectUserDlg);
        }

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
    }
}
