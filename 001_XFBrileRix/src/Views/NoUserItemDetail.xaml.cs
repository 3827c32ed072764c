/*
 * Shows one authentication item (a fingerprint, NFC device or keycode) held by the generic user,
 * and lets the admin switch its relays, delete it or, for NFC devices and keycodes, assign it to a
 * real user. Taps and toggles only start DataController calls. The results come back through the
 * base page's events, whose handlers then update the generic user's lists and the navigation
 * stack. The user chosen in the popup is kept in _selectedUser, which the assignment handler
 * needs. So a pick must happen before an assignment event arrives.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XF_BrileRix.Controls;
using XF_BrileRix.Resources;

namespace XF_BrileRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoUserItemDetail : AdminContentPage
    {
        /// <summary>
        /// Set once in the constructor and also used as BindingContext, so the XAML bindings change
        /// the same object that the controller calls later read.
        /// </summary>
        private AuthenticationItem _authItem { get; set; }
        /// <summary>
        /// Stays true until the constructor ends, so any Toggled raised while the bindings apply
        /// initial switch values sends nothing to the controller.
        /// </summary>
        private bool _init = true;
        /// <summary>
        /// Null until a user is picked in the popup; NoUserItemDetail_ItemAssigned dereferences it.
        /// </summary>
        private BrilerixUser _selectedUser;
        /// <summary>
        /// Last known Enabled value; Sw_Toggled sends an enable call only when the derived Enabled
        /// differs from it.
        /// </summary>
        private bool _oldEnabledState;

        /// <summary>
        /// Creates a new NoUserItemDetail display
        /// requires an AuthenticationItem to display the details
        /// </summary>
        /// <param name="authItem">Authentication Item</param>
        public NoUserItemDetail(AuthenticationItem authItem)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            _authItem = authItem;
            // Set before InitializeComponent so bindings resolve against the item as the page
            // loads.
            BindingContext = authItem;

            InitializeComponent();

            // Admin items cannot be deleted from this page, so the delete button is hidden and
            // disabled.
            if (_authItem.IsAdmin)
            {
                btnDelete.IsEnabled = false;
                btnDelete.IsVisible = false;
            }

            UpdateSwitches();

            // subscribe local events 
            KeycodeAssigned += NoUserItemDetail_ItemAssigned;
            // Keycode and NFC assignment share one handler, which branches on the item's type.
            NfcDeviceAssigned += NoUserItemDetail_ItemAssigned;

            FingerprintDeleted += NoUserItemDetail_FingerprintDeleted;
            KeycodeDeleted += NoUserItemDetail_KeycodeDeleted;
            NfcDeviceDeleted += NoUserItemDetail_NfcDeviceDeleted;

            ResponseSuccess += NoUserItemDetail_ResponseSuccess;
            ResponseError += NoUserItemDetail_ResponseError;

            if (_authItem is Finger)
            {
                lblInfo.Text = StringResources.NoUserInfoFingerprintText;
            }
            if (_authItem is NfcDevice)
            {
                lblInfo.Text = StringResources.NoUserInfoNfcDeviceText;
            }
            if (_authItem is KeyCode)
            {
                lblInfo.Text = StringResources.NoUserInfoKeycodeText;
            }

            // Captured from the bound item before _init is cleared.
            _oldEnabledState = authItem.Enabled;

            _init = false;
        }

        /// <summary>
        /// Runs when an assignment is reported. The navigation is queued on the main thread, while
        /// the item's move from the generic user to _selectedUser runs right away in this handler.
        /// </summary>
        private void NoUserItemDetail_ItemAssigned(object sender, EventArgs e)
        {
            // assign user to item
            
            Device.BeginInvokeOnMainThread(() =>
            {
                Common.Rutine.CloseAllPopups();
               
                // The nested dispatch queues the navigation after the popups are closed.
                Device.BeginInvokeOnMainThread(() => {
                    // Replaces the page below this one with the chosen user's detail and then
                    // pops. Example: a stack of [Main, List, this] gives Count - 2 = 1, so List is
                    // removed; inserting gives [Main, UserDetail, this]; popping leaves [Main,
                    // UserDetail].
                    this.Navigation.RemovePage(this.Navigation.NavigationStack.ElementAt(this.Navigation.NavigationStack.Count - 2));
                    this.Navigation.InsertPageBefore(new UserDetail(_selectedUser), this);
                    this.Navigation.PopAsync();

                    GC.Collect();
                });
            });

            _authItem.UserID = _selectedUser.Id;
            

            if (_authItem is NfcDevice)
            {
                DataController.Users.GenericUser.RemoveNfcDevice((NfcDevice) _authItem);
                _selectedUser.AddNewNfcDevice((NfcDevice)_authItem);
            }
            if (_authItem is KeyCode)
            {
                DataController.Users.GenericUser.RemoveKeycode((KeyCode) _authItem);
                _selectedUser.AddNewKeycode((KeyCode)_authItem);
            }

        }

        private void NoUserItemDetail_ResponseError(object sender, EventArgs e)
        {
            
        }

        private void NoUserItemDetail_ResponseSuccess(object sender, EventArgs e)
        {
           
        }

        private void NoUserItemDetail_FingerprintDeleted(object sender, EventArgs e)
        {
            // Each delete handler removes the item from the generic user's list and then calls
            // Done on the toolbar.
            DataController.Users.GenericUser.RemoveFinger((Finger)_authItem);
            this.MC_ToolBar.Done();
        }

        private void NoUserItemDetail_NfcDeviceDeleted(object sender, EventArgs e)
        {
            DataController.Users.GenericUser.RemoveNfcDevice((NfcDevice)_authItem);

            // If the deleted NFC device is this phone and door opening is available, its door-open
            // permission is revoked, and the door device list is saved locally.
            var isThisDevice = ((NfcDevice)_authItem).IMEI == DataController.cIMEI;
            if (DataController.SystemSettings.DoorOpenAvailable && isThisDevice)
            {
                DataController.ReaderConnection.ConnectedDoorDevice.DoorOpenPermission = false;
                DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();
            }
            this.MC_ToolBar.Done();
        }

        private void NoUserItemDetail_KeycodeDeleted(object sender, EventArgs e)
        {
            DataController.Users.GenericUser.RemoveKeycode((KeyCode)_authItem);
            this.MC_ToolBar.Done();
        }

        private void Sw_Toggled(object sender, ToggledEventArgs e)
        {
            // Skips controller calls while the constructor runs; UpdateSwitches still runs below.
            if (!_init)
            { 
                if (_authItem is Finger)
                {
                    DataController.CallFingerConfigureIO((Finger)_authItem);
                }
                else if (_authItem is NfcDevice)
                {
                    DataController.CallNfcDeviceConfigureIO((NfcDevice)_authItem);
                }
                else if (_authItem is KeyCode)
                {
                    DataController.CallKeycodeConfigureIO((KeyCode)_authItem);
                }

                // The item counts as enabled when any of its four relays is on. Example: if the
                // last relay is switched off, all four are false, so Enabled becomes false; if it
                // was true, the matching enable call sends the new state.
                _authItem.Enabled = _authItem.MainDoorRelay || _authItem.UserRelay || _authItem.GatewayRelay1 || _authItem.GatewayRelay2;
                
                if (_authItem.Enabled != _oldEnabledState)
                {
                    if (_authItem is Finger)
                    {
                        DataController.CallFingerEnable((Finger)_authItem);
                    }
                    else if (_authItem is NfcDevice)
                    {
                        DataController.CallNfcDeviceEnable((NfcDevice)_authItem);
                    }
                    else if (_authItem is KeyCode)
                    {
                        DataController.CallKeycodeEnable((KeyCode)_authItem);
                    }
                    // Updated only after the call is sent, so repeated toggles that do not change
                    // Enabled send no further enable calls.
                    _oldEnabledState = _authItem.Enabled;
                }
            }
            UpdateSwitches();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Opens the list of the generic user's items, without animation.
            var user = DataController.Users.GenericUser;
            Navigation.PushAsync(new NoUserItemList(user), false);
        }


        private void SelectUser_Tapped(object sender, EventArgs e)
        {
            var popUp = new UserSelectPopup(_authItem);
            // The popup reports the chosen user through UserSelected, with the user passed as
            // sender.
            popUp.UserSelected += SelectUserDlg_UserSelected;
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popUp, true);
        }

        private void SelectUserDlg_UserSelected(object sender, EventArgs e)
        {
            if (sender != null)
            {
                // Only NFC devices and keycodes can be assigned; a picked user is ignored for
                // fingerprints.
                if (_authItem is NfcDevice || _authItem is KeyCode)
                {
                    // Stored before the assign call so the later ItemAssigned event can use it.
                    _selectedUser = (BrilerixUser)sender;

                    if (_authItem is NfcDevice)
                    {
                        DataController.CallAssignNfcToUser((NfcDevice)_authItem, _selectedUser);
                    }
                    if (_authItem is KeyCode)
                    {
                        DataController.CallAssignKeycodeToUser((KeyCode)_authItem, _selectedUser);
                    }
                }
            }
        }
        

        private void UpdateSwitches()
        {
            // The label is light only when the item is enabled and its main door relay is on;
            // otherwise it is grey.
            lblMainDoorRelay.TextColor = Color.FromHex(_authItem.Enabled && _authItem.MainDoorRelay ? "#F3f3f3" : "#808080");
        }

        /// <summary>
        /// Asks for confirmation using the text for the item's type. It then starts the delete and
        /// marks the item as in progress. The list removal happens later, in the matching Deleted
        /// handler.
        /// </summary>
        private async void DeleteItem_Tapped(object sender, EventArgs e)
        {
            if (_authItem is Finger)
            {
                if (await DisplayAlert(StringResources.DialogWarningTitle, StringResources.DeleteFingerprintConfirmText, StringResources.DialogConfirmButtonText, StringResources.DialogCancelButtonText))
                {
                    DataController.callDeleteFinger((Finger)_authItem);
                    _authItem.DeleteinProgress = true;
                }
            }
            if (_authItem is NfcDevice)
            {
                if (await DisplayAlert(StringResources.DialogWarningTitle, StringResources.DeleteNfcConfirmText, StringResources.DialogConfirmButtonText, StringResources.DialogCancelButtonText))
                {
                    DataController.callDeleteNfcDevice((NfcDevice)_authItem);
                    _authItem.DeleteinProgress = true;
                }
            }
            if (_authItem is KeyCode)
            {
                if (await DisplayAlert(StringResources.DialogWarningTitle, StringResources.DeleteKeycodeConfirmText, StringResources.DialogConfirmButtonText, StringResources.DialogCancelButtonText))
                {
                    DataController.callDeleteKeycode((KeyCode)_authItem);
                    _authItem.DeleteinProgress = true;
                }
            }
        }

    }
}
