/*
 * Runs the search-and-add dialog as a small state machine driven by MessagingCenter events. Either
 * constructor picks the start: with no device the BLE scan and the Wi-Fi scan fill the list, with
 * a device the page goes straight to password entry. Once a password is given, Connect sends the
 * request on the reader's own transport, and the _connecting flag decides which BTEvent or Wi-Fi
 * state messages still count. Success or failure then leads to Connected, ConnectFailed or the
 * pairing popup, and every way out goes through Close or Connected, which remove the
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XF_BrileRix.Common;
using XF_BrileRix.Resources;

namespace XF_BrileRix.Views
{
    /* Finding and adding a reader: lists the readers the BLE scan and the phone's Wi-Fi scan find that are
     * not saved yet; the chosen one gets its password and is connected. A reader in factory state goes on to
     * the admin menu, whose forced rename saves it to the list; a reader already set up is saved at once.
    */
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceSearchPopup : PopupPage
    {
        /// <summary>
        /// The page whose navigation stack receives the admin menu for a reader in factory state.
        /// </summary>
        private readonly ContentPage _parent;
        private readonly ObservableCollection<BrilerixDoorDevice> _foundDevices = new ObservableCollection<BrilerixDoorDevice>();
        /// <summary>
        /// Null while searching; once set, AddFoundDevices ignores further finds and the list stays
        /// hidden.
        /// </summary>
        private BrilerixDoorDevice _selectedDevice;
        /// <summary>
        /// Subscriptions and the search start only on the first appearance, so a later OnAppearing
        /// neither subscribes twice nor scans again.
        /// </summary>
        private bool _started = false;
        /// <summary>
        /// True from Connect until the attempt ends; connection events outside that window are
        /// ignored.
        /// </summary>
        private bool _connecting = false;
        /// <summary>
        /// Set when the Wi-Fi connector reports ready; until then a Wi-Fi connect waits for that
        /// message instead of sending at once.
        /// </summary>
        private bool _wifiConnectorReady = false;
        /// <summary>
        /// Non-null while shown, so repeated failure events push only one copy of each popup.
        /// </summary>
        private PairingPopup _pairingFailedPopup;
        private BleErrorPopup _bleErrorDialog;

        public DeviceSearchPopup(ContentPage parent) : this(parent, null)
        {
        }

        /// <summary>
        /// Given a device, the search is skipped and the page opens on the password entry for it.
        /// </summary>
        public DeviceSearchPopup(ContentPage parent, BrilerixDoorDevice newDevice)
        {
            InitializeComponent();

            _parent = parent;
            IsAnimationEnabled = true;
            lvDevices.ItemsSource = _foundDevices;
            _selectedDevice = newDevice;

            // The password controls stay hidden until a reader has been chosen.
            lblPasswordHelp.IsVisible = false;
            txtPassword.IsVisible = false;
            btnConnect.IsVisible = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (_started)
                return;
            _started = true;

            MessagingCenter.Subscribe<BTEvent>(this, Evbevio.MessageCenterMsgs.BTEvent.ToString(), (result) =>
            {
                switch (result.State)
                {
                    case Evbevio.BTState.BTScanNewDeviceResults:
                        Device.BeginInvokeOnMainThread(AddFoundDevices);
                        break;

                    // BTConnected counts only during an attempt; BLE_service also repeats it when
                    // the reader asked for is already connected.
                    case Evbevio.BTState.BTConnected:
                        if (_connecting)
                            Connected();
                        break;

                    case Evbevio.BTState.BTParingFailed:
                    case Evbevio.BTState.BTNotPaired:
                    case Evbevio.BTState.BTIORemovedPairingInfo:
                        // Pairing failures only matter during an attempt, and _connecting is left
                        // true so a retry from the popup is still followed.
                        if (_connecting)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                if (_pairingFailedPopup == null)
                                {
                                    _pairingFailedPopup = new PairingPopup(true);
                                    _pairingFailedPopup.Disappearing += _pairingFailedPopup_Disappearing;
                                    PopupNavigation.Instance.PushAsync(_pairingFailedPopup);
                                }
                            });
                        }
                        break;

                    case Evbevio.BTState.BTUnreachable:
                    case Evbevio.BTState.BTDisconnected:
                    case Evbevio.BTState.BTGeneralException:
                    case Evbevio.BTState.BTDeviceNotFound:
                    case Evbevio.BTState.BTOff:
                        // Only a BLE reader fails on these; a Wi-Fi reader's failure arrives as a
                        // WifiConnectionState message.
                        if (_connecting && _selectedDevice?.CommunicationType == ReaderCommunicationType.BLE)
                            ConnectFailed();
                        break;
                }
            });

            MessagingCenter.Subscribe<List<BrilerixDoorDevice>>(this, Evbevio.MessageCenterMsgs.WifiDevicesList.ToString(), (wifiDevices) =>
            {
                Device.BeginInvokeOnMainThread(() => AddFoundDevices(wifiDevices));
            });

            // Ready either finishes a Wi-Fi connect that was waiting or, while still searching,
            // starts the Wi-Fi scan; with a reader chosen but not connecting it does nothing else.
            MessagingCenter.Subscribe<ConnectionViewModel>(this, Evbevio.MessageCenterMsgs.EvbevioWifiConnectorReady.ToString(), (message) =>
            {
                _wifiConnectorReady = true;
                if (_connecting && _selectedDevice?.CommunicationType == ReaderCommunicationType.Wifi)
                    ConnectToWifiDevice();
                else if (_selectedDevice == null)
                    ScanWifiDevices();
            });

            MessagingCenter.Subscribe<ConnectionViewModel>(this, Evbevio.MessageCenterMsgs.WifiConnectionState.ToString(), (message) =>
            {
                // Wi-Fi states are ignored unless a Wi-Fi reader is being connected.
                if (!_connecting || _selectedDevice?.CommunicationType != ReaderCommunicationType.Wifi)
                    return;

                switch (message.WifiConnectionState)
                {
                    case Evbevio.WifiState.WifiConnected:
                        Connected();
                        break;
                    case Evbevio.WifiState.WifiUnreachable:
                    case Evbevio.WifiState.WifiNoRouteToHost:
                    case Evbevio.WifiState.WifiGeneralSocketException:
                    case Evbevio.WifiState.WifiOff:
                        ConnectFailed();
                        break;
                }
            });

            if (_selectedDevice == null)
                StartSearch();
            else
                SelectDevice(_selectedDevice);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            UnsubscribeAll();
        }

        /// <summary>
        /// Returning false keeps the popup open when the background is tapped.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return false;
        }

        /// <summary>
        /// Also called by Connected and Close, so no handler reacts to events after the dialog has
        /// finished.
        /// </summary>
        private void UnsubscribeAll()
        {
            MessagingCenter.Unsubscribe<BTEvent>(this, Evbevio.MessageCenterMsgs.BTEvent.ToString());
            MessagingCenter.Unsubscribe<List<BrilerixDoorDevice>>(this, Evbevio.MessageCenterMsgs.WifiDevicesList.ToString());
            MessagingCenter.Unsubscribe<ConnectionViewModel>(this, Evbevio.MessageCenterMsgs.EvbevioWifiConnectorReady.ToString());
            MessagingCenter.Unsubscribe<ConnectionViewModel>(this, Evbevio.MessageCenterMsgs.WifiConnectionState.ToString());
        }

        /// <summary>
        /// The list first shows readers already found, then the BLE scan starts; the Wi-Fi scan
        /// starts now if the manager runs, or after the connector-ready message otherwise.
        /// </summary>
        private void StartSearch()
        {
            lblStatus.Text = StringResources.ScanningForNewDevicesText;
            progressBar.IsVisible = true;
            lvDevices.IsVisible = true;

            AddFoundDevices();
            MessagingCenter.Send(new BTEvent(), Evbevio.MessageCenterMsgs.ScanBTDevices.ToString());

            if (DataController.ReaderConnection.WIFIManagerIsRunning)
                ScanWifiDevices();
            else
                ((App)Application.Current).StartWifiConnection();

            // Fires once after 10 seconds (the handler returns false); the no-readers text appears
            // only if nothing was found and nothing chosen.
            Device.StartTimer(TimeSpan.FromSeconds(10), () =>
            {
                if (_selectedDevice == null && _foundDevices.Count == 0)
                {
                    lblStatus.Text = StringResources.DeviceScanNoDevicesFound;
                    progressBar.IsVisible = false;
                }
                return false;
            });
        }

        private void ScanWifiDevices()
        {
            MessagingCenter.Send<object, List<BrilerixDoorDevice>>(this, Evbevio.MessageCenterMsgs.ScanWifiDevices.ToString(), new List<BrilerixDoorDevice>());
        }

        private void AddFoundDevices()
        {
            // Both lists are copied first, so they can change while the loop below runs.
            AddFoundDevices(DataController.ReaderConnection.BrilerixDoorDevices.FoundNewDoorDeviceList.ToList()
                .Concat(DataController.ReaderConnection.BrilerixDoorDevices.FoundDoorDeviceList.ToList()));
        }

        private void AddFoundDevices(IEnumerable<BrilerixDoorDevice> devices)
        {
            if (_selectedDevice != null)
                return;

            foreach (BrilerixDoorDevice device in devices)
            {
                // A reader is skipped when one with the same name and transport is already listed
                // or saved. Example: a saved Wi-Fi reader named Door1 hides a found Wi-Fi Door1,
                // but not a BLE Door1.
                bool known = _foundDevices.Concat(DataController.ReaderConnection.BrilerixDoorDevices.BrilerixDoorDeviceList)
                    .Any(d => d.Name == device.Name && d.CommunicationType == device.CommunicationType);
                if (!known)
                    _foundDevices.Add(device);
            }

            if (_foundDevices.Count > 0)
                lblStatus.Text = StringResources.NewDeviceFoundText;
        }

        void lvDevices_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            SelectDevice((BrilerixDoorDevice)e.Item);
        }

        private void SelectDevice(BrilerixDoorDevice device)
        {
            _selectedDevice = device;

            // The title depends on whether the reader still has its factory name.
            lblTitle.Text = device.IsFactorySSID() ? StringResources.AddNewFingerprintReaderDeviceTitle : StringResources.ReaderDeviceAddExisting;
            lblStatus.Text = device.Name;
            progressBar.IsVisible = false;
            lvDevices.IsVisible = false;

            lblPasswordHelp.Text = string.Format(StringResources.ReaderDeviceEnterPassword, device.Name);
            lblPasswordHelp.IsVisible = true;
            txtPassword.IsVisible = true;
            btnConnect.IsVisible = true;
            // The button starts enabled only if the text already in the field has a valid length.
            btnConnect.IsEnabled = Rutine.ValidatePasswordLength(txtPassword.Text, txtPassword.MaxLength);
            txtPassword.Focus();
        }

        void txtPassword_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Letters and digits only: typing "ab-1" leaves "ab1". Setting Text raises this
            // handler again, which then finds nothing to remove.
            Regex regEx = new Regex("[^a-zA-Z0-9]");
            txtPassword.Text = regEx.Replace(e.NewTextValue ?? "", "");
            btnConnect.IsEnabled = Rutine.ValidatePasswordLength(txtPassword.Text, txtPassword.MaxLength);
        }

        void btnConnect_Clicked(object sender, EventArgs e)
        {
            // Checked again on the click, so a password of the wrong length never reaches the
            // connect.
            if (!Rutine.ValidatePasswordLength(txtPassword.Text, txtPassword.MaxLength))
            {
                DisplayAlert(StringResources.DialogWarningTitle, StringResources.WarningPasswordLengthText, StringResources.DialogButtonOKText);
                txtPassword.Focus();
                return;
            }

            _selectedDevice.Password = txtPassword.Text;
            Connect();
        }

        private void Connect()
        {
            _connecting = true;
            // Marks the connect as adding a new reader only when the reader is in factory state.
            DataController.AddingNewDeviceProcess = _selectedDevice.IsFactorySSID();

            lblStatus.Text = StringResources.ConnectingToDeviceText + Environment.NewLine + _selectedDevice.Name;
            progressBar.IsVisible = true;
            lblPasswordHelp.IsVisible = false;
            txtPassword.IsVisible = false;
            btnConnect.IsVisible = false;

            if (_selectedDevice.CommunicationType == ReaderCommunicationType.Wifi)
            {
                // A Wi-Fi connect stops the BLE scan first; if the connector is not ready yet, the
                // connector-ready handler sends the request later.
                MessagingCenter.Send(new BTEvent(), Evbevio.MessageCenterMsgs.StopScanBTDevices.ToString());
                if (_wifiConnectorReady)
                    ConnectToWifiDevice();
                else
                    ((App)Application.Current).StartWifiConnection();
            }
            else
            {
                // A BLE reader is stored as the connected door device before the request, so
                // ReaderConnection points at it during the attempt.
                DataController.ReaderConnection.ConnectedDoorDevice = _selectedDevice;
                MessagingCenter.Send(_selectedDevice, Evbevio.MessageCenterMsgs.ConnectToBleDevice.ToString());
            }
        }

        private void ConnectToWifiDevice()
        {
            DataController.ReaderConnection.ConnectedDoorDevice = _selectedDevice;
            // The state is set to connecting before the request goes out, so WifiConnectionState
            // reflects the attempt from the start.
            DataController.ReaderConnection.WifiConnectionState = Evbevio.WifiState.WifiConnecting;
            MessagingCenter.Send(_selectedDevice, Evbevio.MessageCenterMsgs.ConnectToWifiDevice.ToString());
        }

        private void Connected()
        {
            _connecting = false;
            // Ends the attempt and the subscriptions, so later connection events cannot run
            // Connected a second time.
            UnsubscribeAll();

            if (_selectedDevice.IsFactorySSID())
            {
                // the admin menu asks for the reader's name; the renamed reader is saved there. The rename sends the
                // reader's address, port and encryption back as they are: they are read first.
                DataController.LoadDeviceInfo();
                Device.BeginInvokeOnMainThread(() =>
                {
                    _parent.Navigation.PushAsync(new AdminMenu());
                });
                Rutine.CloseAllPopups();
                return;
            }

            // Saved to local storage only when AddNewDevice reports it added the reader; the toast
            // and Close follow either way.
            if (DataController.ReaderConnection.BrilerixDoorDevices.AddNewDevice(_selectedDevice))
                DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();

            Device.BeginInvokeOnMainThread(() => Rutine.ShortToast(StringResources.ReaderDeviceAddToListSuccessToast));
            Close();
        }

        private void ConnectFailed()
        {
            // Cleared first, so further failure events of the same attempt do nothing while the
            // dialog is open.
            _connecting = false;

            Device.BeginInvokeOnMainThread(() =>
            {
                if (_bleErrorDialog == null)
                {
                    _bleErrorDialog = new BleErrorPopup(string.Format(StringResources.ReaderDeviceNotFoundTitle, _selectedDevice.Name) +
                        Environment.NewLine + StringResources.ReaderDeviceNotFoundHelp);
                    _bleErrorDialog.Disappearing += _bleErrorDialog_Disappearing;
                    PopupNavigation.Instance.PushAsync(_bleErrorDialog);
                }
            });
        }

        /// <summary>
        /// _bleErrorDialog is cleared afterwards so a later failure can show the dialog again; a
        /// retry reuses the stored password.
        /// </summary>
        private void _bleErrorDialog_Disappearing(object sender, EventArgs e)
        {
            // OK tries again, the close button gives up
            if (_bleErrorDialog.Result == BleErrorPopup.ResultType.OK)
                Connect();
            else
                Close();

            _bleErrorDialog = null;
        }

        private void _pairingFailedPopup_Disappearing(object sender, EventArgs e)
        {
            // OK sends the BLE connect request again directly; _connecting is still true, so its
            // events are followed.
            if (_pairingFailedPopup.Result == PairingPopup.ResultType.OK)
                MessagingCenter.Send(_selectedDevice, Evbevio.MessageCenterMsgs.ConnectToBleDevice.ToString());
            else
                Close();

            _pairingFailedPopup = null;
        }

        /// <summary>
        /// Every way out of the dialog ends here: subscriptions and flags are reset, App stops its
        /// connection managers, and a new BLE scan is requested before all popups close.
        /// </summary>
        private void Close()
        {
            UnsubscribeAll();
            _connecting = false;
            DataController.AddingNewDeviceProcess = false;

            ((App)Application.Current).StopConnectionManagers(true);
            MessagingCenter.Send(new BTEvent(), Evbevio.MessageCenterMsgs.ScanBTDevices.ToString());

            Rutine.CloseAllPopups();
        }

        void OnCancel(object sender, EventArgs e)
        {
            Close();
        }

        void OnCloseButtonTapped(object sender, EventArgs e)
        {
            Close();
        }
    }
}
