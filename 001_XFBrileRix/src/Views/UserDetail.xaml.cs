/*
 * Shows and edits one BrilerixUser: its name, enabled flag and timer, plus its fingerprints, NFC
 * devices and keycodes. The constructor keeps a copy of the user as the baseline that Cancel
 * restores and Done compares against, and binds the live object to the view. The page's events are
 * subscribed only while it is visible, so DataController responses reach these handlers only then.
 * Adding an item sets _enrollType and asks DataController to start enrollment. The EnrollPopup and
 * the pending _newKeycode and _newNfcDevice then carry the item until a success, assign or end
 * event adds it to the user or discards it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System.Linq;
using XF_BrileRix.Common;
using XF_BrileRix.Views.ModalDialog;
using XF_BrileRix.Resources;
using XF_BrileRix.Controls;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System.Text;

namespace XF_BrileRix.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class  UserDetail: AdminContentPage
  {
    /// <summary>
    /// Snapshot from Copy, taken before any edit; only Enabled and Name are compared in DoneTapped
    /// and restored in CancelTapped.
    /// </summary>
    private readonly BrilerixUser _userOriginal;
    /// <summary>
    /// Live object bound to the view, so UI edits change it directly.
    /// </summary>
    private BrilerixUser _user;
    /// <summary>
    /// The ten finger images in finger order, so finger number n sits at index n - 1.
    /// </summary>
    private List<Image> FingerImagesNormal;
    /// <summary>
    /// Indexed by ChangeFingerImage as fingerNo - 1; finger 1 maps to imgFinger01_selected at index
    /// 0.
    /// </summary>
    private readonly List<Image> FingerImagesSelected;
    /// <summary>
    /// Set by DoneTapped when changes were sent, read by ResponseSuccess to finish the toolbar, and
    /// cleared by ResponseError.
    /// </summary>
    private bool _done = false;    
    /// <summary>
    /// Set by the add taps before enrollment starts and passed to EnrollPopup in EnrollStart.
    /// </summary>
    private AuthItemType _enrollType;
    /// <summary>
    /// Keycode held between NewKeycodeAdding and EnrollSuccess or KeycodeAssigned; null means
    /// nothing is pending.
    /// </summary>
    private KeyCode _newKeycode = null;
    private NfcDevice _newNfcDevice = null;
    /// <summary>
    /// Non-null while the enroll popup is open; AdminRequested checks it so a second popup is not
    /// opened.
    /// </summary>
    private ModalDialog.EnrollPopup _enrollKeycodeDlg = null;
    /// <summary>
    /// Non-null while the timer popup is open, so Timer_Tapped cannot push it twice.
    /// </summary>
    private TimerSelectPopup _selectTimerDialog = null;
    #region Constructors
    /// <summary>
    /// BindingContext is set before InitializeComponent, so the XAML bindings resolve against _user
    /// as soon as they are created.
    /// </summary>
    public UserDetail(BrilerixUser user)
    {
      NavigationPage.SetHasNavigationBar(this, false);
      _user = user;
      // The copy is taken before the page can change _user.
      _userOriginal = user.Copy();
      BindingContext = _user;
      InitializeComponent();

      HideFooterIfNecesarry();

      // Without a keyboard the keycode section is hidden, leaving only fingers and NFC devices.
      if (DataController.SystemSettings.HasKeyboard == false)
      {
        keycodeSection.IsVisible = false;
      }

      var displayResulution = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;

      // MainDisplayInfo.Height is in pixels; displays at most 1280 pixels tall get 15-point
      // section labels and a 16-point switch label.
      if (displayResulution.Height <= 1280)
      {
        lblFingersTitle.FontSize = 15;
        lblNfcDevicesTitle.FontSize = 15;
        lblNumpadCodesTitle.FontSize = 15;
        lblFingerDetails.FontSize = 15;
        lblFPDetails.FontSize = 15;
        lblPermissionDetails.FontSize = 15;
        lblSwitchEnabled.FontSize = 16;
      }

      // Filled after InitializeComponent, because the named images exist only once the XAML has
      // loaded.
      FingerImagesNormal = new List<Image>()
      {
        imgFinger01, imgFinger02, imgFinger03, imgFinger04, imgFinger05, imgFinger06, imgFinger07, imgFinger08, imgFinger09, imgFinger10
      };

      FingerImagesSelected = new List<Image>()
      {
        imgFinger01_selected, imgFinger02_selected, imgFinger03_selected, imgFinger04_selected, imgFinger05_selected, imgFinger06_selected, imgFinger07_selected, imgFinger08_selected, imgFinger09_selected, imgFinger10_selected
      };

      UpdateSwitch();
      // Sets the timer button text once at start; SelectTimerDialog_Disappearing refreshes it
      // after a change.
      ChangeTimerUIName();

      // The timers section is hidden unless at least one timer has UserAuthenticaton set; three
      // timers with none flagged give a count of 0.
      if (DataController.DeviceTimers.TimerList.Count(x=>x.UserAuthenticaton) == 0)
      {
        SectionTimers.IsVisible = false;
      }

      btnChangePhoto.IsVisible = false;
    }
    #endregion
    private void HideFooterIfNecesarry()
    {
      // The footer shows when the user has no fingerprints or the action bar height is positive;
      // with 2 fingerprints and height 0 it is hidden.
      BrilerixFooter.IsVisible = _user.FingerprintCount  == 0 || DataController.SystemSettings.UIActionBarHeight > 0;
    }

    /// <summary>
    /// Rebuilds the label from the base text each time, so repeated calls do not stack suffixes.
    /// </summary>
    void ChangeTimerUIName()
    {
      // Timers
      lblTimerButton.Text = StringResources.Timer;

      // With a TimerId but no resolved Timer, the null-conditionals leave the text as the base
      // string followed by ": ".
      if (_user.TimerId != null)
        lblTimerButton.Text += $": {_user?.Timer?.Name}";
    }
    /// <summary>
    /// Reuses EnrollStart to open the enroll popup, but only if none is open already.
    /// </summary>
    private async void UserDetail_AdminRequested(object sender, EventArgs e)
    {
      if (_enrollKeycodeDlg == null)
      {
        UserDetail_EnrollStart(sender, e);
      }
    }
    /// <summary>
    /// Tells the popup first, then reads the device state from the sender to decide whether a
    /// keycode or an NFC device was enrolled.
    /// </summary>
    private void UserDetail_EnrollSuccess(object sender, ResponseEventArgs e)
    {
      _enrollKeycodeDlg?.EnrollSuccess();

      // data_state is parsed as hexadecimal, so "0E" gives 14 and "0F" gives 15; other values
      // match no case and change nothing. A sender of another type throws InvalidCastException.
      int state = Convert.ToInt32(((C_MsgsManager.C_GetSystemState_Response)sender).data_state, 16);
      switch (state)
      {
      case 14:
        // If the popup built no pending keycode, one is made from e.Id and details are requested
        // with CallGetKeyCode; the later KeycodeInfo response copies them into the matching
        // keycode.
        if (_newKeycode == null)
        {
          _newKeycode = new KeyCode((int)e.Id, -1);
          DataController.CallGetKeyCode(_newKeycode.Id);
        }
        else
        {
          // The pending keycode built by NewKeycodeAdding holds -1 as its Id until this assigns
          // the id from the response.
          _newKeycode.Id = (int)e.Id;
        }
        _user.AddNewKeycode(_newKeycode);
        HideFooterIfNecesarry();
        // Clearing the pending keycode lets the next enrollment start fresh.
        _newKeycode = null;
        break;
      case 15:

        // The NFC device gets the fixed name "NFC", the response id, enabled state and the main
        // door relay.
        _newNfcDevice = new NfcDevice("NFC", (int)e.Id);
        _newNfcDevice.Enabled = true;
        _newNfcDevice.MainDoorRelay = true;
        _user.AddNewNfcDevice(_newNfcDevice);
        HideFooterIfNecesarry();
        
        // If the enrollment is done from own device, this new nfc key will have the door open permission
        if (DataController.SystemSettings.DoorOpenAvailable && _newNfcDevice.IMEI == DataController.cIMEI)
        {
          DataController.ReaderConnection.ConnectedDoorDevice.DoorOpenPermission = true;
          // The permission change is saved locally straight away.
          DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();
        }

        _newNfcDevice = null;

        break;
      }

  }

    private void UserDetail_EnrollFailed(object sender, EventArgs e)
    {
      // The null-conditional makes this a no-op when no popup is open.
      _enrollKeycodeDlg?.EnrollFailed();
    }

    private void UserDetail_AdminConfirmed(object sender, EventArgs e)
    {
      _enrollKeycodeDlg?.AdminConfirmed();
    }

    /// <summary>
    /// Adds the pending device only if one exists; the field is cleared in either case.
    /// </summary>
    private void UserDetail_NfcDeviceAssigned(object sender, EventArgs e)
    {
      if (_newNfcDevice != null)
        _user.AddNewNfcDevice(_newNfcDevice);
      _newNfcDevice = null;
    }

    void UpdateSectionUI()
    {
      // The two finger sections are mutually exclusive; a FingerCount of 0 shows only
      // noFingerSection.
      noFingerSection.IsVisible = (_user.FingerCount == 0);
      fingerExistSection.IsVisible = !noFingerSection.IsVisible;
    }

    /// <summary>
    /// Finishes the toolbar only after DoneTapped has sent changes; other successful responses
    /// leave it unchanged.
    /// </summary>
    private void UserDetail_ResponseSuccess(object sender, EventArgs e)
    {
      if (_done)
      {
        MC_ToolBar.Done();
      }
    }
    /// <summary>
    /// The popup is built with the current _enrollType, so the add taps must set it first. The push
    /// runs through BeginInvokeOnMainThread, so it happens on the UI thread whichever thread raised
    /// the event.
    /// </summary>
    private void UserDetail_EnrollStart(object sender, EventArgs e)
    {
      _enrollKeycodeDlg = new ModalDialog.EnrollPopup(_user, _enrollType, null);
      _enrollKeycodeDlg.NewKeycodeAdding += EnrollKeycodeDlg_NewKeycodeAdding;
      _enrollKeycodeDlg.Disappearing += _enrollKeycodeDlg_Disappearing;

      Device.BeginInvokeOnMainThread(() =>
      {
        PopupNavigation.Instance.PushAsync(_enrollKeycodeDlg, true);
      });
    }
    /// <summary>
    /// Unhooks both handlers and clears the field, so AdminRequested and EnrollStart can open a new
    /// popup later.
    /// </summary>
    private void _enrollKeycodeDlg_Disappearing(object sender, EventArgs e)
    {
      if (_enrollKeycodeDlg != null)
      {
        _enrollKeycodeDlg.Disappearing -= _enrollKeycodeDlg_Disappearing;
        _enrollKeycodeDlg.NewKeycodeAdding -= EnrollKeycodeDlg_NewKeycodeAdding;
        _enrollKeycodeDlg = null;
      }
    }
    private void EnrollKeycodeDlg_NewKeycodeAdding(object sender, ResponseEventArgs e)
    {
      // Id is -1 until EnrollSuccess sets it. The keycode starts enabled, on the main door relay,
      // with the user's current timer.
      _newKeycode = new KeyCode(-1, e.Id);
      _newKeycode.Enabled = true;
      _newKeycode.MainDoorRelay = true;
      _newKeycode.TimerID = _user.TimerId;
    }
    /// <summary>
    /// Ending enrollment discards anything pending, so a later success event cannot add a stale
    /// item.
    /// </summary>
    private void UserDetail_EnrollEnd(object sender, EventArgs e)
    {
      _newNfcDevice = null;
      _newKeycode = null;
    }
    #region Responses
    private void UserDetail_UserDeleted(object sender, ResponseEventArgs e)
    {
      // A deletion reply for another id shows an error toast and resets the toolbar so the user
      // can retry.
      if (e.Id != _user.Id)
      {
        Rutine.ShortToast(StringResources.ToastUserDeletedError);
        MC_ToolBar.Reset();
        return;
      }

      Rutine.ShortToast(StringResources.ToastUserDeletedSuccess);

      DataController.Users.DeleteUserFromList(_user);
      DataController.DeviceTimers.DataChanged();

      // Deleting an admin clears the fingers of all users and reloads them.
      if (_user.IsAdmin)
      {
        DataController.ClearAllFingersFromAllUsers();
        DataController.LoadFingersAll();
      }

      MC_ToolBar.Done();
    }
    private void UserDetail_NfcDeviceDeleted(object sender, ResponseEventArgs e)
    {
      // Parameter is hexadecimal text, so "1A" matches the device with Id 26; if nothing matches,
      // the popups are still closed.
      NfcDevice nfcDevice = _user.NfcDeviceList.FirstOrDefault(n => n.Id == Convert.ToInt32(e.Parameter, 16));
      if (nfcDevice != null)
      {
        _user.RemoveNfcDevice(nfcDevice);
        _user.DataChanged();
        // If the nfc device deleted from own device, we have to remove the door open permission
        if (nfcDevice.IMEI == DataController.cIMEI)
        {
          DataController.ReaderConnection.ConnectedDoorDevice.DoorOpenPermission = false;
          DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();
        }
        // Timers are refreshed only when a device was actually removed.
        DataController.DeviceTimers.DataChanged();
      }
      Rutine.CloseAllPopups();
    }
    private void UserDetail_KeycodeDeleted(object sender, ResponseEventArgs e)
    {
      // Here the id is compared directly, not parsed from hex text as for NFC devices.
      KeyCode keycode = _user.KeyCodeList.FirstOrDefault(k => k.Id == e.Id);
      if (keycode != null)
      {
        // The removal and popup closing run on the UI thread, since _user's lists back the view.
        Device.BeginInvokeOnMainThread(() =>
        {
          _user.RemoveKeycode(keycode);
          _user.DataChanged();
          DataController.DeviceTimers.DataChanged();
          if (PopupNavigation.Instance.PopupStack.Count > 0)
          {
            PopupNavigation.Instance.PopAllAsync(true);
          }
        });
      }
      Rutine.CloseAllPopups();
    }
    private void UserDetail_NfcDeviceAdded(object sender, ResponseEventArgs e)
    {
      C_MsgsManager.C_SetNfcNew_Response response = (C_MsgsManager.C_SetNfcNew_Response)sender;
      // The device name is the id as decimal text, so nfcid 42 gives "42"; it inherits the user's
      // timer and starts enabled on the main door relay.
      _newNfcDevice = new NfcDevice(response.nfcid.ToString(), response.nfcid);

      _newNfcDevice.TimerID = _user.TimerId;
      _newNfcDevice.Enabled = true;
      _newNfcDevice.MainDoorRelay = true;
      _user.AddNewNfcDevice(_newNfcDevice);
      _newNfcDevice = null;
      Rutine.CloseAllPopups();
    }
    private void UserDetail_KeycodeAdded(object sender, ResponseEventArgs e)
    {
      C_MsgsManager.C_SetKeyCodeNew_Response response = (C_MsgsManager.C_SetKeyCodeNew_Response)sender;

      // Lets the open enroll popup show success before the list is refreshed.
      if (_enrollKeycodeDlg != null)
      {
        _enrollKeycodeDlg.EnrollSuccess();
      }

      // Over MQTT all keycodes are reloaded instead of adding the new one locally.
      if (DataController.ReaderConnection.CommunicationTypeMqtt)
      {
        DataController.LoadKeycodesAll();
      }
    }

    private void UserDetail_KeycodeAssigned(object sender, EventArgs e)
    {
      // Adds the keycode built during enrollment and closes the popups.
      _user.AddNewKeycode(_newKeycode);
      _newKeycode = null;
      Rutine.CloseAllPopups();
    }

    private void UserDetail_KeycodeInfo(object sender, ResponseEventArgs e)
    {
      KeyCode keycodeResponse = (KeyCode)e.ParameterObject;
      // Searches every defined user, not just this one, and stops at the first user holding the
      // id.
      foreach (var user in DataController.Users.DefinedUsers)
      {
        KeyCode keycode = user.KeyCodeList.FirstOrDefault(k => k.Id == keycodeResponse.Id);
        if (keycode != null)
        {
          // The field copy is posted to the UI thread. The break runs at once, so only the first
          // match is updated.
          Device.BeginInvokeOnMainThread(() =>
          {
            keycode.Code = keycodeResponse.Code;
            keycode.Enabled = keycodeResponse.Enabled;
            keycode.UserRelay = keycodeResponse.UserRelay;
            keycode.MainDoorRelay = keycodeResponse.MainDoorRelay;
            keycode.TimerID = keycodeResponse.TimerID;
          });
          break;
        }
      }
      // Any pending keycode is dropped once the info arrives.
      _newKeycode = null;
    }

    private void UserDetail_NfcDeviceInfo(object sender, ResponseEventArgs e)
    {
      NfcDevice NfcResponse = (NfcDevice)e.ParameterObject;

      // Locks the user list and then each device list while searching, so other code locking the
      // same lists waits. Unlike KeycodeInfo, the fields are updated on the calling thread.
      lock (DataController.Users.UserList)
      {
        foreach (BrilerixUser user in DataController.Users.DefinedUsers)
        {
          lock (user.NfcDeviceList)
          {
            NfcDevice nfcDevice = user.NfcDeviceList.FirstOrDefault(k => k.Id == NfcResponse.Id);
            if (nfcDevice != null)
            {
              nfcDevice.IMEI = NfcResponse.IMEI;
              nfcDevice.Enabled = NfcResponse.Enabled;
              nfcDevice.UserRelay = NfcResponse.UserRelay;
              nfcDevice.MainDoorRelay = NfcResponse.MainDoorRelay;
              nfcDevice.TimerID = NfcResponse.TimerID;

              // If the nfc device modified is from own device, the door open permission is updated
              if (DataController.SystemSettings.DoorOpenAvailable && nfcDevice.IMEI == DataController.cIMEI)
              {
                DataController.ReaderConnection.ConnectedDoorDevice.DoorOpenPermission = true;
                DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();
              }
              // Leaves the user loop after the first match; the lock block is not a loop.
              break;
            }
          }
        }
      }
      _newNfcDevice = null;
    }
    #endregion
    private void UserDetail_ResponseError(object sender, EventArgs e)
    {
      // Resets the toolbar and clears _done, so a later unrelated success does not close the page.
      MC_ToolBar.Reset();
      _done = false;
    }
    protected override void OnAppearing()
    {
      base.OnAppearing();

      // All selected images are hidden first, then shown again per finger, so returning from
      // FingerDetail reflects removed fingers.
      FingerImagesSelected.ForEach((img) => { img.IsVisible = false; });

      UpdateFingerImages(_user);
      UpdateSectionUI();

      // Each of these 16 subscriptions is removed in OnDisappearing, so a hidden page gets no
      // responses and handlers are not added twice.
      ResponseSuccess += UserDetail_ResponseSuccess;
      ResponseError += UserDetail_ResponseError;

      NfcDeviceAdded += UserDetail_NfcDeviceAdded;
      KeycodeAdded += UserDetail_KeycodeAdded;
      NfcDeviceAssigned += UserDetail_NfcDeviceAssigned;
      KeycodeAssigned += UserDetail_KeycodeAssigned;

      UserDeleted += UserDetail_UserDeleted;
      KeycodeDeleted += UserDetail_KeycodeDeleted;
      NfcDeviceDeleted += UserDetail_NfcDeviceDeleted;

      AdminRequested += UserDetail_AdminRequested;
      AdminConfirmed += UserDetail_AdminConfirmed;

      EnrollStart += UserDetail_EnrollStart;
      EnrollSuccess += UserDetail_EnrollSuccess;
      EnrollFailed += UserDetail_EnrollFailed;

      KeycodeInfo += UserDetail_KeycodeInfo;
      NfcDeviceInfo += UserDetail_NfcDeviceInfo;

      HideFooterIfNecesarry();
    }

    protected override void OnDisappearing()
    {
      ResponseSuccess -= UserDetail_ResponseSuccess;
      ResponseError -= UserDetail_ResponseError;

      NfcDeviceAdded -= UserDetail_NfcDeviceAdded;
      KeycodeAdded -= UserDetail_KeycodeAdded;
      NfcDeviceAssigned -= UserDetail_NfcDeviceAssigned;
      KeycodeAssigned -= UserDetail_KeycodeAssigned;

      UserDeleted -= UserDetail_UserDeleted;
      KeycodeDeleted -= UserDetail_KeycodeDeleted;
      NfcDeviceDeleted -= UserDetail_NfcDeviceDeleted;

      AdminRequested -= UserDetail_AdminRequested;
      AdminConfirmed -= UserDetail_AdminConfirmed;

      EnrollStart -= UserDetail_EnrollStart;
      EnrollSuccess -= UserDetail_EnrollSuccess;
      EnrollFailed -= UserDetail_EnrollFailed;

      KeycodeInfo -= UserDetail_KeycodeInfo;
      NfcDeviceInfo -= UserDetail_NfcDeviceInfo;

      // The base call comes after unsubscribing.
      base.OnDisappearing();
    }

    #region Fingers

    /// <summary>
    /// Marks each finger that has at least one fingerprint; finger 3 with two prints makes
    /// imgFinger03_selected visible. ToList iterates over a copy of the list.
    /// </summary>
    void UpdateFingerImages(BrilerixUser user)
    {
      // Selected image
      user.FingerList.ToList().ForEach((finger) =>
      {
        if (finger.FingerprintList.Count > 0 )
        {
          ChangeFingerImage(finger.FingerNo, 1, FingerImageType.selected, 30000);
        }
      });
    }
    void ChangeFingerImage(int fingerNo, uint visible, FingerImageType imageType, uint transitionTime = 2000)
    {
      // Finger numbers run from 1 to 10 to match the ten-entry list; 0 or a negative number is
      // ignored.
      if (fingerNo <= 0) return;

      FingerImagesSelected[fingerNo - 1].IsVisible = true;
    }
    void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
      BrilerixUser user = (BrilerixUser)e.SelectedItem;
      // Opens the item list for the chosen user without animation.
      Navigation.PushAsync(new NoUserItemList(user), false);
    }
    private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
    {
      // The generic user from DataController opens the same item list page.
      BrilerixUser user = DataController.Users.GenericUser;
      Navigation.PushAsync(new NoUserItemList(user), false);
    }

    private void SwEnabled_Toggled(object sender, ToggledEventArgs e)
    {
      UpdateSwitch();
    }

    private void UpdateSwitch()
    {
    }

    private void LvAuthItem_ItemTapped(object sender, ItemTappedEventArgs e)
    {
      // Opens a configuration popup for the tapped authentication item.
      AuthItemConfigPopup modalAuthItemConfig = new AuthItemConfigPopup((AuthenticationItem)e.Item);
      PopupNavigation.Instance.PushAsync(modalAuthItemConfig, true);
    }

    #endregion

    #region Buttons
    private void FingerSection_Tapped(object sender, EventArgs e)
    {
      // Opens finger management for this user; on return, OnAppearing redraws the finger images.
      Navigation.PushAsync(new FingerDetail(_user, null), false);
    }

    private void DeleteUser_Tapped(object sender, EventArgs e)
    {
      // An admin user cannot be deleted here; only a warning is shown.
      if (_user.IsAdmin)
      {
        Device.BeginInvokeOnMainThread(() =>
        {
          DisplayAlert(StringResources.DialogWarningTitle, StringResources.DeleteAdminUserWarningText , StringResources.DialogButtonOKText);
        });
        return;
      }

      Device.BeginInvokeOnMainThread(async () =>
      {
        bool answer = await DisplayAlert(StringResources.DialogWarningTitle, String.Format(StringResources.DeleteUserConfirmationText, _user.Name), StringResources.DialogConfirmButtonText, StringResources.DialogCancelButtonText);
        // On confirmation the delete request is sent; the result comes back through UserDeleted.
        if (answer) DataController.callDeleteUser(_user);
      });
    }

    private void CustomToolbar_CancelTapped(object sender, EventArgs e)
    {
      // Only Enabled and Name are restored; a timer change was already sent by
      // SelectTimerDialog_Disappearing.
      _user.Enabled = _userOriginal.Enabled;
      _user.Name = _userOriginal.Name;
    }

    private void CustomToolbar_DoneTapped(object sender, CancelEventArgs e)
    {
      bool doneAfterResponse = false;

      // A blank or whitespace name cancels Done, shows a warning and focuses the name entry.
      if (string.IsNullOrWhiteSpace(_user.Name))
      {
        Device.BeginInvokeOnMainThread(async () =>
        {
          await DisplayAlert(StringResources.DialogWarningTitle, "User name is required", StringResources.DialogButtonOKText);
        });
        txtUserName.Focus();
        e.Cancel = true;
        return;
      }
      if (_userOriginal.Enabled != _user.Enabled)
      {
        doneAfterResponse = true;
        // The switch state decides whether enable or disable is sent.
        if (swEnabled.IsToggled)
          DataController.callEnableUser(_user);
        else
          DataController.callDisableUser(_user);
      } 
      // Names are compared trimmed, so changing "Ann" to " Ann " sends nothing. A real change is
      // stored trimmed before callUpdateUser.
      if (_userOriginal.Name.Trim() != _user.Name.Trim())
      {
        doneAfterResponse = true;
        _user.Name = _user.Name.Trim();
        DataController.callUpdateUser(_user);
      }
      _done = true; // the toolbar most to wait until response for successfull confirmation

      // If nothing was sent the toolbar finishes now; otherwise ResponseSuccess finishes it via
      // _done.
      if (doneAfterResponse == false)
      {
        MC_ToolBar.Done();
      }
    }


    #endregion

        /// <summary>
        /// Blocked over MQTT. Otherwise sets the enroll type and NfcPairNewDevice before asking the
        /// device to enroll an NFC key with the user's id and timer.
        /// </summary>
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

        /// <summary>
        /// No MQTT check here; keycode enrollment starts with the user's id and timer.
        /// </summary>
        private void AddNewKeycode_Tapped(object sender, EventArgs e)
        {
            _enrollType = AuthItemType.KeyCode;
            DataController.callKeyCodeEnroll(_user.Id, _user.TimerId);
        }

        /// <summary>
        /// The UTF-8 round trip replaces invalid surrogates with U+FFFD before measuring. If
        /// Rutine.Utf8EncodedLength is above MaxUserNameLength, the text is replaced with the cut
        /// value, which calls this handler again with the shorter text.
        /// </summary>
        private void txtUserName_TextChanged(object sender, TextChangedEventArgs e)
        {
            string uName = e.NewTextValue;

            //get and validate the utf-8 byte length
            byte[] utfBytes = Encoding.UTF8.GetBytes(uName);
            string uNameUtf8 = Encoding.UTF8.GetString(utfBytes);

            if (Rutine.Utf8EncodedLength(uNameUtf8) > DataController.SystemSettings.MaxUserNameLength)
            {
                ((CustomEntry)sender).Text = Rutine.CutToUtf8Length(uNameUtf8, DataController.SystemSettings.MaxUserNameLength);
            }
        }

        /// <summary>
        /// A timer needs at least one fingerprint, NFC device or keycode; the popup opens only if
        /// none is open.
        /// </summary>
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
                // The first selected entry wins; with no selection the TimerId becomes null, which
                // removes the timer.
                TempTimer selectedTimer = _selectTimerDialog.TimerSelectionList.ToList().FirstOrDefault(t => t.Selected);
                if (_user.TimerId != selectedTimer?.Timer?.TimerID)
                {
                    _user.TimerId = selectedTimer?.Timer?.TimerID;
                    // The change is sent only when the id actually differs, and the label is
                    // updated afterwards.
                    _user.CallSetTimerID();
                    ChangeTimerUIName();
                }
            }
            finally
            {
                // The field is cleared even if reading the selection throws, so the popup can be
                // opened again.
                _selectTimerDialog = null;
            }
        }

		/// <summary>
		/// Builds a device row: a 63-unit icon column, a star text column and a 20-unit arrow
		/// column. The icon binds IconSource, the overlay binds IsDisabled, and two labels bind
		/// PhoneTypeDisplayName and DisplayName.
		/// </summary>
		private static ViewCell CreateDeviceItemCell()
		{
			var grid = new Grid
			{
				Margin = new Thickness(4),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HeightRequest = 45
			};
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(63) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });

			var iconLayout = new AbsoluteLayout
			{
				HorizontalOptions = LayoutOptions.Start,
				HeightRequest = 36,
				WidthRequest = 41,
				Padding = new Thickness(0, 0, 0, 3)
			};
			Grid.SetColumn(iconLayout, 0);

			var icon = new Image
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				WidthRequest = 40,
				HeightRequest = 40,
				Margin = new Thickness(0, 5, 5, 0)
			};
			icon.SetBinding(Image.SourceProperty, "IconSource");
			iconLayout.Children.Add(icon);

			var disabledMarker = new Image
			{
				Source = ImageSource.FromFile("disabled"),
				Margin = new Thickness(2, 0, 0, 0)
			};
			disabledMarker.SetBinding(VisualElement.IsVisibleProperty, "IsDisabled");
			AbsoluteLayout.SetLayoutFlags(disabledMarker, AbsoluteLayoutFlags.PositionProportional);
			// With PositionProportional, x 0.99 and y 0.1 are fractions of the icon area, while 18
			// by 18 stays an absolute size, placing the marker at the top right.
			AbsoluteLayout.SetLayoutBounds(disabledMarker, new Rectangle(0.99, 0.1, 18, 18));
			iconLayout.Children.Add(disabledMarker);
			grid.Children.Add(iconLayout);

			var textStack = new StackLayout
			{
				Margin = new Thickness(8, 0, 2, 0),
				Orientation = StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Spacing = 0
			};
			Grid.SetColumn(textStack, 1);

			var typeLabel = new Label
			{
				FontSize = 20,
				TextColor = Color.White,
				Margin = new Thickness(0)
			};
			typeLabel.SetBinding(Label.TextProperty, "PhoneTypeDisplayName");
			textStack.Children.Add(typeLabel);

			var nameLabel = new Label
			{
				FontSize = 16,
				TextColor = Color.FromRgb(176, 176, 176),
				Margin = new Thickness(0)
			};
			nameLabel.SetBinding(Label.TextProperty, "DisplayName");
			textStack.Children.Add(nameLabel);
			grid.Children.Add(textStack);

			var arrow = new Image
			{
				Source = ImageSource.FromFile("arrow_right"),
				WidthRequest = 20,
				HeightRequest = 20,
				Margin = new Thickness(5, 0, 3, 0),
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			Grid.SetColumn(arrow, 2);
			grid.Children.Add(arrow);

			return new ViewCell { View = grid };
		}

        /// <summary>
        /// Builds a keycode row with the same three-column layout. A fixed numpad icon is used, and
        /// there is a single DisplayName label at the Large named size.
        /// </summary>
        ViewCell CreateKeycodeCell()
        {
            Grid grid = new Grid()
            {
                Margin = new Thickness(4),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 55,
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });

            AbsoluteLayout iconLayout = new AbsoluteLayout()
            {
                HorizontalOptions = LayoutOptions.Start,
                HeightRequest = 40,
                WidthRequest = 34,
                Padding = new Thickness(3, 3, 0, 3),
            };
            Grid.SetColumn(iconLayout, 0);

            Image imgKey = new Image()
            {
                Source = "numkey_gray",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 35,
                Margin = new Thickness(0, 5, 5, 0),
            };
            iconLayout.Children.Add(imgKey);

            Image imgDisabled = new Image()
            {
                Source = "disabled",
                Margin = new Thickness(2, 0, 0, 0),
            };
            // InverseBool turns Enabled around, so the disabled marker shows only when Enabled is
            // false.
            imgDisabled.SetBinding(VisualElement.IsVisibleProperty, new Binding("Enabled", converter: new InverseBool()));
            AbsoluteLayout.SetLayoutFlags(imgDisabled, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(imgDisabled, new Rectangle(0.99, 0.1, 18, 18));
            iconLayout.Children.Add(imgDisabled);

            grid.Children.Add(iconLayout);

            StackLayout nameLayout = new StackLayout()
            {
                Margin = new Thickness(8, 0, 2, 5),
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            Grid.SetColumn(nameLayout, 1);

            Label lblName = new Label()
            {
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.White,
            };
            lblName.SetBinding(Label.TextProperty, "DisplayName");
            nameLayout.Children.Add(lblName);

            grid.Children.Add(nameLayout);

            Image imgArrow = new Image()
            {
                Source = "arrow_right",
                WidthRequest = 20,
                HeightRequest = 20,
                Margin = new Thickness(5, 0, 3, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            Grid.SetColumn(imgArrow, 2);
            grid.Children.Add(imgArrow);

            return new ViewCell() { View = grid };
        }
  }
}
