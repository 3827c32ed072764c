using BrilerixNetworkingLibrary.DataClasses;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using XF_BrileRix.Resources;

namespace XF_BrileRix.Views
{
    public partial class FingerDetail : AdminContentPage
    {
        private void ChangeFingerImage(int fingerNo, FingerImageType? imageType, uint transitionTime = 2000)
        {
            if (fingerNo <= 0) return;

            Device.BeginInvokeOnMainThread(async () =>
            {
                Image fpNew = FingerImagesSelected[fingerNo-1];
                Image fpExist = FingerImagesExist[fingerNo-1];

                if (Double.IsNaN(fpExist.Opacity))
                {
                    fpExist.Opacity = imageType == FingerImageType.exist ? 1 : 0;
                }
                else
                {
                    await fpExist.FadeTo(imageType == FingerImageType.exist ? 1 : 0, transitionTime, Easing.Linear);
                }

                if (Double.IsNaN(fpNew.Opacity))
                {
                    fpNew.Opacity = imageType == FingerImageType.selected ? 1 : 0;
                }
                else
                {
                    await fpNew.FadeTo(imageType == FingerImageType.selected ? 1 : 0, transitionTime, Easing.Linear);
                }
            });
       }
        private void RegisterImageTapHandlers()
        {
            int no = 1;

            FingerButtons.ForEach((img) => 
            {
                img.AddTap(() =>
                {
                    OnFingerTap(img);
                });
                ChangeFingerImage(no++, FingerImageType.normal, 0);
            });

        }

        private void OnFingerTap(Grid owner)
        {
            if (_selectedFingerNo >= 0)
            {
                FingerImageType? imageType = FingerprintsExist(_selectedFingerNo);
                ChangeFingerImage(_selectedFingerNo, imageType, 100); // Back to previous
            }
            int fingerNo = Convert.ToInt32(owner.ClassId);
            SelectFingerNo(fingerNo);
        }
        private void SelectFingerNo(int fingerId)
        {
            _selectedFingerNo = fingerId;
            _fingerAnimState = 1;

            if (_nonDefinedFinger != null && _isAssigning == false)
            {
                _isAssigning = true;
                DataController.CallAssignFingeprintToUserAndFinger(_nonDefinedFinger, _user, _selectedFingerNo);
            }
            else
            {
                _isAssigning = false;
            }
            DataModel.Init = true;
            // Finger schon angelegt?
            DataModel.SelectedFinger = DataModel.User.FingerList.FirstOrDefault(f => f.FingerNo == _selectedFingerNo);

            SectionDetails.IsVisible = (DataModel.SelectedFinger != null);

            // Finger noch nicht vorhanden
            if (_isAssigning == false && DataModel.SelectedFinger == null && _selectedFingerNo > 0)
            {
                if (DataController.ReaderConnection.CommunicationTypeMqtt)
                {
                    this.DisplayAlert(StringResources.DialogWarningTitle, StringResources.FunctionNotAvailableOnMqtt, StringResources.DialogButtonOKText);

                    // Cancel | back
                    _selectedFingerNo = 0;
                    _fingerAnimState = 0;
                    return;
                }
                DataController.callFingerEnroll(_user.Id, _selectedFingerNo, _user.TimerId);
            }
            ChangeFingerImage(_selectedFingerNo, FingerImageType.selected, 50);

            SetHelpText();
            if (DataModel.SelectedFinger != null)
            {
                swMainDoorRelay.Toggled -= Sw_Toggled;
                swGatewayRelay1.Toggled -= Sw_Toggled;
                swGatewayRelay2.Toggled -= Sw_Toggled;
                swUserRelay.Toggled -= Sw_Toggled;

                swMainDoorRelay.IsToggled = DataModel.SelectedFinger.MainDoorRelay;
                swUserRelay.IsToggled = DataModel.SelectedFinger.UserRelay;
                DataModel.Init = false;
                swMainDoorRelay.Toggled += Sw_Toggled;
                swUserRelay.Toggled += Sw_Toggled;
                swGatewayRelay1.Toggled += Sw_Toggled;
                swGatewayRelay2.Toggled += Sw_Toggled;
            }
        }

        void AddFingerprint_Tapped(object sender, EventArgs e)
        {
            if (_selectedFingerNo > 0)
            {
                DataController.callFingerEnroll(_user.Id, _selectedFingerNo, _user.TimerId);
            }
        }

        private void SetHelpText()
        {
            if (_selectedFingerNo < 0)
            {
                if (_nonDefinedFinger == null)
                {
                    lblHelp.Text = StringResources.AddFingerprintHelpText;
                }
                else
                {
                    lblHelp.Text = StringResources.AssignFPSelectFingerHelpText;
                }
            }
            else
            {
                if (DataModel.SelectedFinger != null)
                {
                    lblHelp.Text = StringResources.EditFingerprint;
                }
                else if (_isAssigning == false)
                {
                    lblHelp.Text = StringResources.AddNewFingerprintButton;
                }
                else
                {
                    lblHelp.Text = StringResources.AssignItemToUserButtonText;
                }
            }
        }

        protected override void OnDisappearing()
        {
            this._stopTimer = true;
            base.OnDisappearing();
            this.FingerprintAssigned -= FingerDetail_FingerprintAssigned;
            this.AdminRequested -= FingerDetail_AdminRequested;
            this.AdminConfirmed -= FingerDetail_AdminConfirmed;
            this.EnrollFingerprint -= FingerDetail_EnrollFingerprint2;
            this.EnrollFingerprint2 -= FingerDetail_EnrollFingerprint3;
            this.EnrollStart -= FingerDetail_EnrollStart;
            this.EnrollSuccess -= FingerDetail_EnrollSuccess;
            this.EnrollFailed -= FingerDetail_EnrollFailed;
            this.EnrollCancelled -= FingerDetail_EnrollCancelled;
            this.FingerprintDeleted -= FingerDetail_FingerprintDeleted;
            swMainDoorRelay.Toggled -= Sw_Toggled;
            swGatewayRelay1.Toggled -= Sw_Toggled;
            swGatewayRelay2.Toggled -= Sw_Toggled;
        }
        #region calls

        void Sw_Toggled(object sender, ToggledEventArgs e)
        {
            if (!DataModel.Init && DataModel.SelectedFinger != null)
            {
                DataController.CallFingerConfigureIO(DataModel.SelectedFinger);

                bool oldEnableStatus = DataModel.SelectedFinger.Enabled;
                DataModel.SelectedFinger.Enabled = DataModel.SelectedFinger.MainDoorRelay || DataModel.SelectedFinger.UserRelay || DataModel.SelectedFinger.GatewayRelay1 || DataModel.SelectedFinger.GatewayRelay2;
                if (DataModel.SelectedFinger.Enabled != oldEnableStatus)
                {
                    DataController.CallFingerEnable(DataModel.SelectedFinger);
                }
            }
        }

        async void DeleteItem_Tapped(object sender, EventArgs e)
        {
            if (this.DataModel.SelectedFinger.IsAdmin)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    AdminFingerDeletePopup popup = new AdminFingerDeletePopup();
                    popup.MoveConfirmed += AdminFingerDelete_MoveConfirmed;
                    PopupNavigation.Instance.PushAsync(popup, true);
                });
            }
            else
            {
                var confirmed = await this.DisplayAlert(StringResources.DialogWarningTitle, StringResources.DeleteFingerprintConfirmText, StringResources.DialogConfirmButtonText, StringResources.DialogCancelButtonText);
                if (confirmed == true)
                {
                    DataController.callDeleteFinger(DataModel.SelectedFinger);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        FingerImagesSelected.ForEach ((i) => i.Opacity = 0);
                    });

                }
                this.DataModel.SelectedFinger.DeleteinProgress = true;
            }
        }

        private void AdminFingerDelete_MoveConfirmed(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                UserSelectPopup popup = new UserSelectPopup(DataModel.SelectedFinger);
                popup.UserSelected += SelectUserDlg_UserSelected;
                PopupNavigation.Instance.PushAsync(popup, true);
            });
        }

        private void SelectUserDlg_UserSelected(object sender, EventArgs e)
        {
            if (sender != null)
            {
                _selectedUser = (BrilerixUser)sender;
            }
        }
        #endregion
    }
}
