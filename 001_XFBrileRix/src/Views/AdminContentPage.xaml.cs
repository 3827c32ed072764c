/*
 * Turns the reader's parsed protocol replies into short notices and typed events for the admin
 * screens built on this page, and sends the user back to the device list when the active link
 * drops. OnAppearing subscribes to parsed-response messages and to state messages for the current
 * Wi‑Fi, Bluetooth or MQTT link, then checks the current link state at once. Each reply reaches
 * ShowResponse, which matches it to the request with the same SessionID in a snapshot of
 * DataController.RequestList and decodes hex string fields. A lost link runs ReturnToDeviceList,
 * which unsubscribes, closes popups and removes every admin page from the navigation stack.
 * Dispose, OnDisappearing and the back button end the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XF_BrileRix.Common;
using XF_BrileRix.Resources;
using XF_BrileRix.Services;
using XF_BrileRix.ViewModels;

namespace XF_BrileRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminContentPage : ContentPage
    {
        /// <summary>
        /// Set on the first Dispose call so that later calls do nothing.
        /// </summary>
        private bool _disposed;

        #region Evidencia: User - ResponseEventArgs

        /// <summary>
        /// The sender is usually the parsed response, and SystemInfoChanged sends the matched
        /// request instead. Plain events get EventArgs.Empty or null. ResponseEventArgs carry an
        /// index or value parsed from the reply or request, and for the info events also the built
        /// object in ParameterObject.
        /// </summary>
        public event EventHandler ResponseSuccess;
        public event EventHandler ResponseError;
        public event EventHandler EnrollStandby;
        public event EventHandler AdminRequested;
        public event EventHandler AdminRefused;
        public event EventHandler AdminConfirmed;
        public event EventHandler EnrollTimeout;
        public event EventHandler EnrollFingerprint;
        public event EventHandler EnrollFingerprint2;
        public event EventHandler EnrollFailed;
        public event EventHandler<ResponseEventArgs> EnrollSuccess;
        public event EventHandler EnrollCancelled;
        public event EventHandler EnrollNfcDevice;
        public event EventHandler EnrollKeycode;
        public event EventHandler FingerprintAssigned;
        public event EventHandler<ResponseEventArgs> KeycodeAdded;
        public event EventHandler<ResponseEventArgs> NfcDeviceAdded;
        public event EventHandler<ResponseEventArgs> UserAdded;
        public event EventHandler<ResponseEventArgs> UserDeleted;
        public event EventHandler FingerprintDeleted;
        public event EventHandler<ResponseEventArgs> KeycodeDeleted;
        public event EventHandler<ResponseEventArgs> NfcDeviceDeleted;
        public event EventHandler<ResponseEventArgs> KeycodeInfo;
        public event EventHandler<ResponseEventArgs> NfcDeviceInfo;
        public event EventHandler KeycodeAssigned;
        public event EventHandler NfcDeviceAssigned;
        public event EventHandler EnrollStart;
        public event EventHandler<ResponseEventArgs> DeviceReset;
        public event EventHandler SystemInfoChanged;
        public event EventHandler ErrorAtLastFPC;
        #endregion

        /// <summary>
        /// The back button is enabled on the page before the XAML is loaded.
        /// </summary>
        public AdminContentPage()
        {
            NavigationPage.SetHasBackButton(this, true);

            InitializeComponent();
        }

        public bool IsClosing { get; set; }
        /// <summary>
        /// Set on every OnAppearing, and true only when the running instance is an AdminMenu.
        /// </summary>
        public bool IsAdminMenu { get; set; }

        /// <summary>
        /// The order matters: the response subscription comes before the connection check. A page
        /// with no connected door device still handles replies but never watches the link.
        /// </summary>
        protected override void OnAppearing()
        {
            IsAdminMenu = this is AdminMenu;
            base.OnAppearing();
            // The handler runs for every parsed packet sent under this message name, as long as
            // this page is subscribed. Replies whose parsedResponse is null are dropped before
            // ShowResponse.
            MessagingCenter.Subscribe<Common.EvbevioProtokolMsgResponse>(this, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString(), evbevioMsgReponse =>
            {
                if (evbevioMsgReponse.parsedResponse == null)
                    return;

                ShowResponse(evbevioMsgReponse);
            });

            // With no connected device there is no link to watch, so the method stops here and no
            // state subscription is made.
            if (DataController.ReaderConnection.ConnectedDoorDevice == null)
                return;

            // Each link type needs both a subscription, for later changes, and an immediate check.
            // The link may already be down before the page appears, and then no new state message
            // would arrive.
            switch (DataController.ReaderConnection.CommunicationType)
            {
                case CurrentCommunicationType.Wifi:
                    // The message carries no state of its own, so the handler reads the current
                    // Wi‑Fi state from DataController. NotConnected, Off, Default and
                    // NetworkSubsystemIsDown all count as lost.
                    MessagingCenter.Subscribe<ConnectionViewModel>(this, Evbevio.MessageCenterMsgs.WifiConnectionState.ToString(), (message) =>
                    {
                        if (DataController.ReaderConnection.WifiConnectionState == Evbevio.WifiState.WifiNotConnected ||
                            DataController.ReaderConnection.WifiConnectionState == Evbevio.WifiState.WifiOff ||
                            DataController.ReaderConnection.WifiConnectionState == Evbevio.WifiState.Default ||
                            DataController.ReaderConnection.WifiConnectionState == Evbevio.WifiState.WifiNetworkSubsystemIsDown)
                        {
                            ReturnToDeviceList();
                        }
                    });
                    // Applies the same four lost states to the Wi‑Fi state that holds when the
                    // page appears.
                    if (DataController.ReaderConnection.WifiConnectionState == Evbevio.WifiState.WifiNotConnected ||
                        DataController.ReaderConnection.WifiConnectionState == Evbevio.WifiState.WifiOff ||
                        DataController.ReaderConnection.WifiConnectionState == Evbevio.WifiState.Default ||
                        DataController.ReaderConnection.WifiConnectionState == Evbevio.WifiState.WifiNetworkSubsystemIsDown)
                    {
                        ReturnToDeviceList();
                    }
                    break;
                case CurrentCommunicationType.BLE:
                    // Here the state comes from the BTEvent itself. Only Disconnected and Off
                    // count as lost, so other states keep the page open.
                    MessagingCenter.Subscribe<BTEvent>(this, Evbevio.MessageCenterMsgs.BTEvent.ToString(), (result) =>
                    {
                        if (result.State == Evbevio.BTState.BTDisconnected || result.State == Evbevio.BTState.BTOff)
                            ReturnToDeviceList();
                    });
                    // Runs the same Bluetooth check on the state stored in DataController.
                    if (DataController.ReaderConnection.BTConnectionState == Evbevio.BTState.BTDisconnected ||
                        DataController.ReaderConnection.BTConnectionState == Evbevio.BTState.BTOff)
                    {
                        ReturnToDeviceList();
                    }
                    break;
                case CurrentCommunicationType.MQTT:
                    // For MQTT the test is reversed: any state other than Connecting or Connected
                    // counts as lost.
                    MessagingCenter.Subscribe<MqttEvent>(this, Evbevio.MessageCenterMsgs.MqttEvent.ToString(), (result) =>
                    {
                        if (result.State != Evbevio.MqttState.Connecting && result.State != Evbevio.MqttState.Connected)
                            ReturnToDeviceList();
                    });
                    if (DataController.ReaderConnection.MqttConnectionState != Evbevio.MqttState.Connecting &&
                        DataController.ReaderConnection.MqttConnectionState != Evbevio.MqttState.Connected)
                    {
                        ReturnToDeviceList();
                    }
                    break;
                // With no communication type set the page cannot talk to the reader, so it leaves
                // at once.
                case CurrentCommunicationType.None:
                    ReturnToDeviceList();
                    break;
                // An enum value outside the four handled types throws here, inside OnAppearing.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Unsubscribing comes first, so that further replies or state messages cannot run handlers
        /// while the pages are being removed.
        /// </summary>
        void ReturnToDeviceList()
        {
            MessagingCenter.Unsubscribe<Common.EvbevioProtokolMsgResponse>(this, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString());
            MessagingCenter.Unsubscribe<ConnectionViewModel>(this, Evbevio.MessageCenterMsgs.WifiConnectionState.ToString());
            MessagingCenter.Unsubscribe<BTEvent>(this, Evbevio.MessageCenterMsgs.BTEvent.ToString());
            MessagingCenter.Unsubscribe<MqttEvent>(this, Evbevio.MessageCenterMsgs.MqttEvent.ToString());
            // Popups are closed before the stack changes, so none is left open over the device
            // list.
            Rutine.CloseAllPopups();

            // Removing pages and showing the alert are UI work, so they run on the main thread.
            // The caller may be a message handler on another thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                // The pages are collected into a separate list first, because removing them while
                // looping over NavigationStack would change the collection during the loop. Every
                // AdminContentPage is removed, including derived pages and this one, so the stack
                // falls back to the first page that is not an admin page.
                var pagesToRemove = new List<Page>();
                foreach (var p in Navigation.NavigationStack)
                {
                    if (p is AdminContentPage)
                        pagesToRemove.Add(p);
                }

                pagesToRemove.ForEach(page => Navigation.RemovePage(page));
                // Dispose repeats the unsubscribes and sets _disposed. A later back press or
                // Dispose then does nothing more.
                Dispose();
                DisplayAlert(StringResources.DialogWarningTitle, StringResources.FingerprintReaderDisconnected, StringResources.DialogButtonOKText);
            });
        }

        /// <summary>
        /// A hidden page stops reacting to reader replies and link state. The next OnAppearing
        /// subscribes again.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<Common.EvbevioProtokolMsgResponse>(this, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString());
            MessagingCenter.Unsubscribe<ConnectionViewModel>(this, Evbevio.MessageCenterMsgs.WifiConnectionState.ToString());
            MessagingCenter.Unsubscribe<BTEvent>(this, Evbevio.MessageCenterMsgs.BTEvent.ToString());
            MessagingCenter.Unsubscribe<MqttEvent>(this, Evbevio.MessageCenterMsgs.MqttEvent.ToString());
        }

        /// <summary>
        /// The method never throws. Any exception, including a failed cast when the request found
        /// by SessionID is of another type, is caught at the end, shown as a notice and reported to
        /// App Center.
        /// </summary>
        private void ShowResponse(Common.EvbevioProtokolMsgResponse evbevioMsgResponse)
        {
            try
            {
                // The request list is copied while holding RequestListLock. The lookups below then
                // run on a stable snapshot while other code may add or remove requests.
                var requests = new List<BrilerixTcpMessage>();

                lock (DataController.RequestListLock)
                {
                    requests = new List<BrilerixTcpMessage>(DataController.RequestList);
                }

                // Most fields arrive as hex strings. Prefixing "0x" and parsing in base 16 gives
                // the same number, so "01" and "0x01" both give 1, and "0A" gives 10. Message
                // types not listed here are ignored.
                switch (evbevioMsgResponse.msgType)
                {
                    #region DONE

                    case Evbevio.MSG_TYPE.SET_NEW_ENROLL:
                        {
                            var msg = (C_MsgsManager.C_SetNewEnroll_Response)evbevioMsgResponse.parsedResponse;

                            // Only the values 0 (unknown error), 1 (ok) and 2 (rejected) are
                            // handled. Any other data_cmd gives no notice and no event.
                            switch (Convert.ToInt32("0x" + msg.data_cmd, 16))
                            {
                                case 0:
                                    Rutine.ShortToast(StringResources.ToastEnrollStartUnknownError);
                                    ResponseError?.Invoke(msg, EventArgs.Empty);
                                    break;
                                case 1: // Ok
                                    // The reply itself cannot tell a start from a cancel, so the
                                    // matching request is used. An enroll_data of "00" parses to 0
                                    // and is reported as a cancel.
                                    var request = (C_MsgsManager.C_SetNewEnroll_Request)requests.FirstOrDefault(x => x.Header.SessionID == evbevioMsgResponse.SessionID);
                                    // If no request matches the SessionID, the reply counts as a
                                    // start. Both outcomes are followed by ResponseSuccess.
                                    if (request != null && Convert.ToInt32("0x" + request.enroll_data, 16) == 0)
                                    {
                                        Rutine.ShortToast(StringResources.ToastEnrollCancelSuccess);
                                        EnrollCancelled?.Invoke(msg, EventArgs.Empty);
                                    }
                                    else
                                    {
                                        Rutine.ShortToast(StringResources.ToastEnrollStartSuccess);
                                        EnrollStart?.Invoke(msg, EventArgs.Empty);
                                    }
                                    ResponseSuccess?.Invoke(msg, EventArgs.Empty);
                                    break;
                                case 2:
                                    Rutine.ShortToast(StringResources.ToastEnrollStartReject);
                                    ResponseError?.Invoke(msg, EventArgs.Empty);
                                    break;
                            }

                            break;
                        }

                    // Only a data_cmd of 1 counts as success. Which notice or event follows
                    // depends on the operation code stored in the original request, not on the
                    // reply.
                    case Evbevio.MSG_TYPE.SET_USER_NAME:
                        {
                            var msg = (C_MsgsManager.C_SetUserName_Response)evbevioMsgResponse.parsedResponse;

                            if (Convert.ToInt32("0x" + msg.data_cmd, 16) == 1) //OK
                            {
                                var request = (C_MsgsManager.C_SetUserName_Request)requests.FirstOrDefault(x => x.Header.SessionID == evbevioMsgResponse.SessionID);
                                if (request != null)
                                {
                                    // The request's data_cmd is parsed as hex and cast to
                                    // DATA_SET_USER_NAME. Codes not listed give no notice, but
                                    // ResponseSuccess is still raised below.
                                    switch ((Evbevio.DATA_SET_USER_NAME)Convert.ToInt32("0x" + request.data_cmd, 16))
                                    {
                                        case Evbevio.DATA_SET_USER_NAME.USER_ONLY_DELETE:
                                            Rutine.ShortToast(StringResources.ToastUserOnlyDeleteSuccess);
                                            break;
                                        case Evbevio.DATA_SET_USER_NAME.ADD:
                                            Rutine.ShortToast(StringResources.ToastUserAddedSuccess);
                                            UserAdded?.Invoke(msg, new ResponseEventArgs(msg.userid, request));
                                            break;
                                        case Evbevio.DATA_SET_USER_NAME.RENAME:
                                            Rutine.ShortToast(StringResources.ToastUserRenamedSucess);
                                            break;
                                        case Evbevio.DATA_SET_USER_NAME.DISABLE:
                                            Rutine.ShortToast(StringResources.ToastUserDisabledSuccess);
                                            break;
                                        case Evbevio.DATA_SET_USER_NAME.ENABLE:
                                            Rutine.ShortToast(StringResources.ToastUserEnabledSuccess);
                                            break;
                                        case Evbevio.DATA_SET_USER_NAME.DELETE_ALL:
                                            // A subscriber to UserDeleted takes over the user
                                            // feedback. Without one, a generic deleted notice is
                                            // shown instead.
                                            if (UserDeleted != null)
                                                UserDeleted?.Invoke(msg, new ResponseEventArgs(msg.userid));
                                            else
                                                Rutine.ShortToast(StringResources.ToastUserDeletedSuccess);

                                            break;
                                    }
                                }
                                else
                                {
                                    Rutine.ShortToast(StringResources.ToastUserUpdateError);
                                }

                                ResponseSuccess?.Invoke(msg, EventArgs.Empty);
                            }
                            else
                            {
                                Rutine.ShortToast(StringResources.ToastUserUpdateError);
                                ResponseError?.Invoke(msg, EventArgs.Empty);
                            }
                            
                            break;
                        }

                    // The reply's keycodeId goes into the event, so the screen learns the slot the
                    // reader chose.
                    case Evbevio.MSG_TYPE.SET_KEYCODE_NEW:
                        {
                            var msg = (C_MsgsManager.C_SetKeyCodeNew_Response)evbevioMsgResponse.parsedResponse;

                            if (Convert.ToInt32("0x" + msg.data_cmd, 16) == 1) //OK
                            {
                                Rutine.ShortToast(StringResources.ToastKeycodeAddSuccess);
                                KeycodeAdded?.Invoke(msg, new ResponseEventArgs(msg.keycodeId));
                                ResponseSuccess?.Invoke(msg, EventArgs.Empty);
                            }
                            else
                            {
                                // The reader's data_err string is put into the error notice as it
                                // stands.
                                Rutine.ShortToast(string.Format(StringResources.ToastKeycodeAddError, msg.data_err));
                                ResponseError?.Invoke(msg, EventArgs.Empty);
                            }
                            
                            break;
                        }

                    case Evbevio.MSG_TYPE.SET_NFC_NEW:
                        {
                            var msg = (C_MsgsManager.C_SetNfcNew_Response)evbevioMsgResponse.parsedResponse;

                            if (Convert.ToInt32("0x" + msg.data_cmd, 16) == 1) //OK
                            {
                                // The events are raised before the notice, so handlers run before
                                // the toast call.
                                NfcDeviceAdded?.Invoke(msg, new ResponseEventArgs(msg.nfcid));
                                ResponseSuccess?.Invoke(msg, EventArgs.Empty);
                                Rutine.ShortToast(StringResources.ToastNfcEnrollSuccess);
                            }
                            else
                            {
                                Rutine.ShortToast(StringResources.ToastNfcEnrollError);
                                ResponseError?.Invoke(msg, EventArgs.Empty);
                            }

                            break;
                        }

                    case Evbevio.MSG_TYPE.SET_FINGER_INFO:
                        {
                            var msg = (C_MsgsManager.C_SetFingerInfo_Response)evbevioMsgResponse.parsedResponse;
                            // The request is looked up before the result is checked, because a
                            // successful reply is described by the mask the request sent.
                            var request = (C_MsgsManager.C_SetFingerInfo_Request)requests.FirstOrDefault(x => x.Header.SessionID == evbevioMsgResponse.SessionID);

                            switch (Convert.ToInt32("0x" + msg.data_cmd, 16))
                            {
                                case 0:
                                    Rutine.ShortToast(string.Format(StringResources.ToastFingerUpdateError, msg.data_err));
                                    ResponseError?.Invoke(msg, EventArgs.Empty);
                                    break;
                                case 1: //OK
                                    if (request != null)
                                    {
                                        // The mask must match one of the listed values exactly. A
                                        // combination not listed gives no notice, but
                                        // ResponseSuccess is still raised after the switch.
                                        switch (Convert.ToInt32("0x" + request.data_info_mask, 16))
                                        {
                                            // The values 1, 33 and 57 are all treated as an
                                            // assignment, so each shows the assign notice and
                                            // raises FingerprintAssigned.
                                            case 1:
                                            case 33:
                                            case 57:
                                                Rutine.ShortToast(StringResources.ToastFingerAssignSuccess);
                                                FingerprintAssigned?.Invoke(msg, EventArgs.Empty);
                                                break;
                                            case 2:
                                                Rutine.ShortToast(StringResources.ToastFingerUpdateSucess);
                                                break;
                                            case 4:
                                                // Whether the finger was enabled or disabled comes
                                                // from the request's data_active: "00" means
                                                // disabled and "01" means enabled. Other values give
                                                // no notice.
                                                if (Convert.ToInt32("0x" + request.data_active, 16) == 0)
                                                {
                                                    Rutine.ShortToast(StringResources.ToastFingerDisableSuccess);
                                                }
                                                else if (Convert.ToInt32("0x" + request.data_active, 16) == 1)
                                                {
                                                    Rutine.ShortToast(StringResources.ToastFingerEnableSuccess);
                                                }
                                                break;
                                            case 8:
                                                Rutine.ShortToast(StringResources.ToastFingerTimerAssignedSuccess);
                                                break;
                                            case 32:
                                                Rutine.ShortToast(StringResources.ToastFingerUpdateSucess);
                                                break;
                                            // Only bit 15 set, for example the mask "8000" =
                                            // 32768, is reported as a delete.
                                            case 32768: //1000000000000000
                                                FingerprintDeleted?.Invoke(msg, EventArgs.Empty);
                                                Rutine.ShortToast(StringResources.ToastFingerDeleteSuccess);
                                                break;
                                        }
                                        
                                    }

                                    ResponseSuccess?.Invoke(msg, EventArgs.Empty);
                                    break;
                                case 2:
                                    Rutine.ShortToast(string.Format(StringResources.ToastFingerUpdateReject, msg.data_err));
                                    ResponseError?.Invoke(msg, EventArgs.Empty);
                                    break;
                            }

                            break;
                        }

                    case Evbevio.MSG_TYPE.SET_NFC_INFO:
                        {
                            var msg = (C_MsgsManager.C_SetNfcInfo_Response)evbevioMsgResponse.parsedResponse;
                            var request = (C_MsgsManager.C_SetNfcInfo_Request)requests.FirstOrDefault(x => x.Header.SessionID == evbevioMsgResponse.SessionID);
                            // Unlike the fingerprint case, the mask here is read as flags and not
                            // as one exact value. The result code is cast to DATA_MASK_RESPONSE.
                            var dataInfoMask = (Evbevio.DATA_INFO_MASK)Convert.ToInt32("0x" + request?.data_mask, 16);
                            switch ((Evbevio.DATA_MASK_RESPONSE)Convert.ToInt32("0x" + msg.data_cmd, 16))
                            {
                                // The known failure codes end the case silently, with no notice
                                // and no ResponseError. Only codes outside the enum reach the
                                // default branch.
                                case Evbevio.DATA_MASK_RESPONSE.USER_NOT_EXIST:
                                    break;
                                case Evbevio.DATA_MASK_RESPONSE.WRONG_IO:
                                    break;
                                case Evbevio.DATA_MASK_RESPONSE.WRONG_ACTIVE:
                                    break;
                                case Evbevio.DATA_MASK_RESPONSE.WRONG_TIMERXEN:
                                    break;
                                case Evbevio.DATA_MASK_RESPONSE.WRONG_TIMERX:
                                    break;
                                case Evbevio.DATA_MASK_RESPONSE.PHONE_NOT_EXIST:
                                    break;
                                case Evbevio.DATA_MASK_RESPONSE.PARAM_ERR:
                                    break;
                                case Evbevio.DATA_MASK_RESPONSE.OK:

                                    // Each bit is tested on its own, so one reply can show more
                                    // than one notice. For example, a mask with both IO and ACTIVE
                                    // set shows an update notice and an enable or disable notice.
                                    if ((dataInfoMask & Evbevio.DATA_INFO_MASK.USERIX) != 0)
                                    {
                                        if (request != null)
                                            NfcDeviceAssigned?.Invoke(msg, new ResponseEventArgs(request.data_phoneix));
                                    }
                                    if ((dataInfoMask & Evbevio.DATA_INFO_MASK.IO) != 0)
                                    {
                                        Rutine.ShortToast(StringResources.ToastNfcUpdateSuccess);
                                    }
                                    if ((dataInfoMask & Evbevio.DATA_INFO_MASK.ACTIVE) != 0)
                                    {
                                        if (Convert.ToInt32("0x" + request.data_active, 16) == 0)
                                        {
                                            Rutine.ShortToast(StringResources.ToastNfcDisabledSuccess);
                                        }
                                        else if (Convert.ToInt32("0x" + request.data_active, 16) == 1)
                                        {
                                            Rutine.ShortToast(StringResources.ToastNfcEnabledSuccess);
                                        }
                                    }
                                    // With DELETE set, NfcDeviceDeleted is raised instead of
                                    // ResponseSuccess. Without it, ResponseSuccess is raised
                                    // whatever other bits were set.
                                    if ((dataInfoMask & Evbevio.DATA_INFO_MASK.DELETE) != 0)
                                    {
                                        Rutine.ShortToast(StringResources.ToastNfcDeleteSuccess);
                                        if (request != null)
                                            NfcDeviceDeleted?.Invoke(msg, new ResponseEventArgs(request.data_phoneix));
                                    }
                                    else
                                    {
                                        ResponseSuccess?.Invoke(msg, EventArgs.Empty);
                                    }
                                    break;
                                
                                // Any result code outside DATA_MASK_RESPONSE counts as an update
                                // failure.
                                default:
                                    Rutine.ShortToast(StringResources.ToastNfcUpdateError);
                                    ResponseError?.Invoke(msg, EventArgs.Empty);
                                    break;
                            }

                            break;
                        }

                    // Nothing is reported unless the matching request is found, because the reply
                    // is described by the request's mask.
                    case Evbevio.MSG_TYPE.SET_KEYCODE_INFO:
                        {
                            var msg = (C_MsgsManager.C_SetKeyCodeInfo_Response)evbevioMsgResponse.parsedResponse;
                            var request = (C_MsgsManager.C_SetKeycodeInfo_Request)requests.FirstOrDefault(x => x.Header.SessionID == evbevioMsgResponse.SessionID);

                            if (request != null)
                            {
                                // Unlike the NFC case, this is an else‑if chain, so only the first
                                // matching bit gives feedback, in the order USERIX, IO, ACTIVE,
                                // then delete.
                                var dataInfoMask = (Evbevio.DATA_INFO_MASK)Convert.ToInt32("0x" + request.data_mask, 16);

                                if ((dataInfoMask & Evbevio.DATA_INFO_MASK.USERIX) != 0)
                                {
                                    Rutine.ShortToast(StringResources.ToastKeycodeAssignSuccess);
                                    KeycodeAssigned?.Invoke(msg, EventArgs.Empty);
                                }
                                else if ((dataInfoMask & Evbevio.DATA_INFO_MASK.IO) != 0)
                                {
                                    Rutine.ShortToast(StringResources.ToastKeycodeUpdateSuccess);
                                }
                                else if ((dataInfoMask & Evbevio.DATA_INFO_MASK.ACTIVE) != 0)
                                {
                                    if (Convert.ToInt32("0x" + request.data_active, 16) == 0)
                                    {
                                        Rutine.ShortToast(StringResources.ToastKeycodeDisabledSuccess);
                                    }
                                    else if (Convert.ToInt32("0x" + request.data_active, 16) == 1)
                                    {
                                        Rutine.ShortToast(StringResources.ToastKeycodeEnabledSuccess);
                                    }
                                }
                                else if ((dataInfoMask & Evbevio.DATA_INFO_MASK.TIMERX) == 0 &&
                                         (dataInfoMask & Evbevio.DATA_INFO_MASK.FINGER_IDX) == 0 &&
                                         (dataInfoMask & Evbevio.DATA_INFO_MASK.FINGER_IDX) == 0 &&
                                         (dataInfoMask & Evbevio.DATA_INFO_MASK.DELETE) != 0)
                                {
                                    // A delete is reported only when DELETE is set and the timer
                                    // and finger bits are clear. The deleted index comes from the
                                    // request's data_kodeix, parsed as hex.
                                    Rutine.ShortToast(StringResources.ToastKeycodeDeleteSuccess);
                                    KeycodeDeleted?.Invoke(msg, new ResponseEventArgs(Convert.ToInt32(request.data_kodeix, 16)));
                                }
                            }
                          
                            // Raised for every SET_KEYCODE_INFO reply, whether or not a request
                            // matched.
                            ResponseSuccess?.Invoke(msg, EventArgs.Empty);
                            
                            break;
                        }

                    // Builds a KeyCode model from the reply and hands it to the screen in
                    // ParameterObject. The slot index comes from the request, not the reply.
                    case Evbevio.MSG_TYPE.GET_KEYCODE_INFO:
                        {
                            var msg = (C_MsgsManager.C_GetKeyCodeInfo_Response)evbevioMsgResponse.parsedResponse;
                            var request = (C_MsgsManager.C_GetKeycodeInfo_Request)requests.FirstOrDefault(x => x.Header.SessionID == evbevioMsgResponse.SessionID);

                            if (request != null)
                            {
                                if (Convert.ToInt32("0x" + msg.data_cmd, 16) == 1) //OK
                                {
                                    // The user index is hex, but data_KeyCode is parsed as a
                                    // decimal string. For example, a user index of "0A" gives 10,
                                    // while a keycode of "1234" stays 1234.
                                    var userid = Convert.ToInt32(msg.data_UserIx, 16);
                                    var keycodevalue = Convert.ToInt32(msg.data_KeyCode);

                                    var user = DataController.Users.GetById(userid);

                                    // TimerID is set only when data_timerxen parses to a nonzero
                                    // value. For example, timerxen "01" with timerx "03" gives 3,
                                    // and timerxen "00" gives null whatever timerx holds.
                                    var keyCode = new KeyCode(Convert.ToInt32(request.data_keyix, 16), keycodevalue)
                                    {
                                        Enabled = Convert.ToInt32(msg.data_active, 16) == 1,
                                        TimerID = System.Convert.ToBoolean(Convert.ToInt32("0x" + msg.data_timerxen, 16)) ? Convert.ToInt32("0x" + msg.data_timerx, 16) : (int?)null,
                                        UserID = userid
                                    };

                                    // A timer value of 255 ("FF") is treated the same as no timer.
                                    if (keyCode.TimerID == 255)
                                    {
                                        keyCode.TimerID = null;
                                    }

                                    // KeycodeInfo is raised only when the user index is found in
                                    // DataController.Users. The relay flags are set only on that
                                    // path too.
                                    if (user != null)
                                    {
                                        var io = Convert.ToInt32(msg.data_io, 16);
                                        
                                        // Each relay is one bit of data_io. For example, "15" =
                                        // 0x15 sets MainDoorRelay (0x01), UserRelay (0x04) and
                                        // GatewayRelay1 (0x10), and leaves GatewayRelay2 (0x20)
                                        // false.
                                        keyCode.MainDoorRelay = (io & 0x01) == 0x01;
                                        keyCode.UserRelay = (io & 0x04) == 0x04;
                                        keyCode.GatewayRelay1 = (io & 0x10) == 0x10;
                                        keyCode.GatewayRelay2 = (io & 0x20) == 0x20;

                                        var retEvArgs = new ResponseEventArgs(Convert.ToInt32(request.data_keyix, 16))
                                        {
                                            ParameterObject = keyCode
                                        };
                                        KeycodeInfo?.Invoke(msg, retEvArgs);
                                    }
                                }
                            }

                            break;
                        }

                    // Like the keycode case, this builds a model from the reply and an index from
                    // the request. Here the event is raised whether or not the user exists.
                    case Evbevio.MSG_TYPE.GET_NFC_INFO:
                        {
                            var msg = (C_MsgsManager.C_GetNfcInfo_Response)evbevioMsgResponse.parsedResponse;
                            var request = (C_MsgsManager.C_GetNfcInfo_Request)requests.FirstOrDefault(x => x.Header.SessionID == evbevioMsgResponse.SessionID);

                            if (request != null)
                            {
                                if (Convert.ToInt32("0x" + msg.data_cmd, 16) == 1) //OK
                                {
                                    var userid = Convert.ToInt32(msg.data_userix, 16);

                                    DataController.Users.GetById(userid);
                                    // The device is built from the reply's data_imei and the
                                    // request's data_phoneix, parsed as hex. The same index goes
                                    // into the event args.
                                    var nfcDevice = new NfcDevice(msg.data_imei, Convert.ToInt32(request.data_phoneix, 16));
                                    var retEvArgs = new ResponseEventArgs(Convert.ToInt32(request.data_phoneix, 16));

                                    nfcDevice.Enabled = Convert.ToInt32(msg.data_active, 16) == 1;

                                    // This uses the same bit layout for data_io as the keycode
                                    // case.
                                    var io = Convert.ToInt32(msg.data_io, 16);

                                    nfcDevice.MainDoorRelay = (io & 0x01) == 0x01;
                                    nfcDevice.UserRelay = (io & 0x04) == 0x04;
                                    nfcDevice.GatewayRelay1 = (io & 0x10) == 0x10;
                                    nfcDevice.GatewayRelay2 = (io & 0x20) == 0x20;

                                    retEvArgs.ParameterObject = nfcDevice;

                                    NfcDeviceInfo?.Invoke(msg, retEvArgs);
                                }
                            }

                            break;
                        }

                    case Evbevio.MSG_TYPE.SET_SYSTEM_INFO:
                        {
                            var resp = (C_MsgsManager.C_SetSystemInfo_Response)evbevioMsgResponse.parsedResponse;
                            var req = (C_MsgsManager.C_SetSystemInfo_Request) requests.FirstOrDefault(x => x.Header.SessionID == evbevioMsgResponse.SessionID);

                            if (req != null)
                            {
                                if (Convert.ToInt32("0x" + resp.data_cmd, 16) == 1) //OK
                                {
                                    // Unlike the other events, the sender here is the original
                                    // request and the args are null. Handlers can then read the
                                    // settings they sent.
                                    SystemInfoChanged?.Invoke(req, null);
                                }
                            }

                            break;
                        }

                    // The reader reports enrolment and admin progress as a numbered state. Each
                    // number maps to one event, and all of them pass null args, except the success
                    // and reset states.
                    case Evbevio.MSG_TYPE.GET_SYSTEM_STATE:
                        {
                            var msg = (C_MsgsManager.C_GetSystemState_Response)evbevioMsgResponse.parsedResponse;

                            // data_state is parsed as hex without a prefix, so "0D" gives 13 and
                            // "100" gives 256. States not listed raise nothing.
                            switch (Convert.ToInt32(msg.data_state, 16))
                            {
                                case 0: //Enroll Standby
                                    EnrollStandby?.Invoke(msg, null);
                                    break;
                                case 4: //Enroll Cancelled
                                    EnrollCancelled?.Invoke(msg, null);
                                    break;

                                case 1: //Admin requested
                                    AdminRequested?.Invoke(msg, null);
                                    break;
                                case 2: //Admin refused
                                    AdminRefused?.Invoke(msg, null);
                                    break;
                                case 3: //Admin confirmed
                                    AdminConfirmed?.Invoke(msg, null);
                                    break;
                                // A timeout raises EnrollTimeout and then EnrollFailed, so a
                                // screen that only listens for failures still sees it.
                                case 5: //Enroll Timeout
                                    EnrollTimeout?.Invoke(msg, null);
                                    EnrollFailed?.Invoke(msg, null);
                                    break;
                                case 6: //Enter your finger now
                                    EnrollFingerprint?.Invoke(msg, null);
                                    break;
                                case 7: //Enter your Keycode now
                                    EnrollKeycode?.Invoke(msg, null);
                                    break;
                                case 8: //Holde your sync device on your device reader
                                    EnrollNfcDevice?.Invoke(msg, null);
                                    break;
                                case 9: //Enter your finger again now
                                    EnrollFingerprint2?.Invoke(msg, null);
                                    break;
                                // States 10, 11 and 12 all raise the same EnrollFailed event.
                                // Listeners can only tell the finger, keycode and NFC failures
                                // apart by reading data_state from the sender.
                                case 10: //Finger enrollment FAILED
                                    EnrollFailed?.Invoke(msg, null);
                                    break;
                                case 11: //Keycode enrollment FAILED
                                    EnrollFailed?.Invoke(msg, null);
                                    break;
                                case 12: //Nfc enrollment FAILED
                                    EnrollFailed?.Invoke(msg, null);
                                    break;
                                // States 13, 14 and 15 all raise EnrollSuccess, with
                                // data_state_ext parsed as hex in the args.
                                case 13: //User successfuly added with fingerprints
                                    EnrollSuccess?.Invoke(msg, new ResponseEventArgs(Convert.ToInt32(msg.data_state_ext, 16)));
                                    break;
                                case 14: //User successfuly added with Keycode
                                    EnrollSuccess?.Invoke(msg, new ResponseEventArgs(Convert.ToInt32(msg.data_state_ext, 16)));
                                    break;
                                case 15: //User successfuly added with Nfc
                                    EnrollSuccess?.Invoke(msg, new ResponseEventArgs(Convert.ToInt32(msg.data_state_ext, 16)));
                                    break;

                                // State 256 passes data_state_ext, parsed as hex, to DeviceReset.
                                case 256: //Device resetting...
                                    DeviceReset?.Invoke(msg, new ResponseEventArgs(Convert.ToInt32(msg.data_state_ext, 16)));
                                    break;

                                case 24: //Error at last fpc assignment. Please try again.
                                    ErrorAtLastFPC?.Invoke(msg, null);
                                    break;
                            }

                            break;
                        }

                        #endregion
                }
            }
            catch (Exception ex)
            {
                // The exception text is shown to the user after the localized error label, and the
                // exception is sent to App Center Crashes.
                Rutine.ShortToast(StringResources.ErrorTextLabel + ex.Message);
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Dispose can be called many times; only the first call unsubscribes. It is virtual, so
        /// derived pages can add their own cleanup.
        /// </summary>
        public virtual void Dispose()
        {
            // After the first call, later calls find _disposed set and skip the unsubscribes.
            if (!_disposed)
            {
                _disposed = true;
                MessagingCenter.Unsubscribe<Common.EvbevioProtokolMsgResponse>(this, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString());
                MessagingCenter.Unsubscribe<ConnectionViewModel>(this, Evbevio.MessageCenterMsgs.WifiConnectionState.ToString());
                MessagingCenter.Unsubscribe<BTEvent>(this, Evbevio.MessageCenterMsgs.BTEvent.ToString());
                MessagingCenter.Unsubscribe<MqttEvent>(this, Evbevio.MessageCenterMsgs.MqttEvent.ToString());
            }
        }

        /// <summary>
        /// The page is disposed before the normal back handling, so its handlers are gone before it
        /// leaves the stack. The base result is returned unchanged.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Dispose();
            return base.OnBackButtonPressed();
        }
    }
}
