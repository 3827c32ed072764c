using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Text;
using XF_BrileRix.Common;
using XF_BrileRix.Data.Local;
using XF_BrileRix.Data.LocalObjects;
using XF_BrileRix.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace XF_BrileRix.Views
{
    public partial class UserDetail : AdminContentPage
    {
        private void AddNewNfcDevice_Tapped(object sender, System.EventArgs e)
        {
            //not supported of MQTT
            if (DataController.ReaderConnection.CommunicationTypeMqtt)
            {
                DisplayAlert(StringResources.DialogWarningTitle, StringResources.FunctionNotAvailableOnMqtt, StringResources.DialogButtonOKText);
                return;
            }
            _enrollType = AuthItemType.NfcDevice;
            DataController.NfcPairNewDevice = true;
            DataController.callNFCEnroll(_user.Id, _user.TimerId);
        }

        private void AddNewKeycode_Tapped(object sender, EventArgs e)
        {
            _enrollType = AuthItemType.KeyCode;
            DataController.callKeyCodeEnroll(_user.Id, _user.TimerId);
        }

        private void txtUserName_TextChanged(object sender, TextChangedEventArgs e)
        {
            string uName = e.NewTextValue;

            //get and validate the utf-8 byte length
            byte[] utfBytes = Encoding.UTF8.GetBytes(uName);
            string uNameUtf8 = Encoding.UTF8.GetString(utfBytes);

            if (Rutine.Utf8EncodedLength(uNameUtf8) > DataController.SystemSettings.MaxUserNameLength)
            {
                ((CustomEntry)sender).Text = uNameUtf8.Substring(0, Math.Min(uNameUtf8.Length, DataController.SystemSettings.MaxUserNameLength));
            }
        }

        private void Timer_Tapped(object sender, System.EventArgs e)
        {
            //not possible without auth
            if (_user.FingerprintCount == 0 && _user.NfcDeviceCount == 0 && _user.KeyCodeCount == 0)
            {
                DisplayAlert(StringResources.DialogWarningTitle, StringResources.DialogUserTimerNotPossibleWithoutAuth, StringResources.DialogButtonOKText);
                return;
            }

            //show timer select popup
            if (_selectTimerDialog == null)
            {
                _selectTimerDialog = new TimerSelectPopup(_user);
                _selectTimerDialog.Disappearing += SelectTimerDialog_Disappearing;
                PopupNavigation.Instance.PushAsync(_selectTimerDialog, true);
            }
        }

        private void SelectTimerDialog_Disappearing(object sender, EventArgs e)
        {
            try
            {
                TempTimer selectedTimer = _selectTimerDialog.TimerSelectionList.ToList().FirstOrDefault(t => t.Selected);
                if (_user.TimerId != selectedTimer?.Timer?.TimerID)
                {
                    _user.TimerId = selectedTimer?.Timer?.TimerID;
                    _user.CallSetTimerID();
                    ChangeTimerUIName();
                }
            }
            finally
            {
                _selectTimerDialog = null;
            }
        }
    }
}
