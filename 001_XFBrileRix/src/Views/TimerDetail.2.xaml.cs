namespace XF_BrileRix.Views {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using XF_BrileRix;
    using XF_BrileRix.Common;

    public partial class TimerDetail : AdminContentPage {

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

        private void TimeNameEntry_OnTextChanged(object sender, TextChangedEventArgs e) {
            var s = e.NewTextValue;
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(s);
            string actualNameString = System.Text.Encoding.UTF8.GetString(bytes);
            if (Rutine.Utf8EncodedLength(actualNameString) > DataController.SystemSettings.MaxTimerNameLength) {
                ((CustomEntry)sender).Text = actualNameString.Substring(0, Math.Min(actualNameString.Length, DataController.SystemSettings.MaxTimerNameLength));
            }
        }

        private void swRepeat_Toggled(object sender, ToggledEventArgs e) {
            CheckAvailableWeekDays();
        }

        private void tpEndDate_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            CheckAvailableWeekDays();
        }

        private void tpStartDate_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            CheckAvailableWeekDays();
        }

        #endregion
    }
}
