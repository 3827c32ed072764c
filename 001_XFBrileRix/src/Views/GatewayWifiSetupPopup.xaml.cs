/*
 * Shows a popup where the user enters a WiFi SSID and password for a door device's gateway, sends
 * them to the device, and reports whether the device accepted them. The constructor may prefill
 * the SSID from the phone's current WiFi network. OnAppearing subscribes to parsed protocol
 * responses, and the handler turns the device's replies into the success and error flags.
 * OnConfirm validates the input, sends the gateway settings, and polls those flags until it can
 * show a result. OnDisappearing removes the subscription, so replies reach the page only while it
 * is shown.
 */
using System;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Pages;
using XF_BrileRix.Services;
using Evbevio;
using XF_BrileRix.Common;
using XF_BrileRix.Resources;
using Permission = Plugin.Permissions.Abstractions.Permission;
using XF_BrileRix.Model.MqttBrokerApi;

namespace XF_BrileRix.Views
{
	public partial class GatewayWifiSetupPopup : PopupPage
	{
		BrilerixDoorDevice _selectedDevice;
		public GatewayWifiSetupPopup(BrilerixDoorDevice device)
		{
			this._selectedDevice = device;
			InitializeComponent();
			this.txtSSID.Focus();
			// The phone's SSID is used only when the device has none stored. If the phone returns
			// null, the SSID stays empty and focus stays on the SSID entry.
			if (string.IsNullOrWhiteSpace(this._selectedDevice.Gateway_AP_SSID))
			{
				//try to fill the SSID by phone wifi SSID
				var currentWifiSSID = DependencyService.Get<IFeatureService>().GetCurrentWifiSSID();
				if(currentWifiSSID != null)
				{
					this._selectedDevice.Gateway_AP_SSID = currentWifiSSID;
					// The SSID is already filled, so focus moves on to the password.
					this.txtPassword.Focus();
				}
			}
			BindingContext = DataController.ReaderConnection.ConnectedDoorDevice;
		}

		private BrokerApiService _brokerApi;
		private bool _mqttUsernameExist = false;
		private string _mqttUsername;
        /// <summary>
        /// The handler sets these flags and the polling loop in OnConfirm reads them; a rejection
        /// of either message type sets _ioUnitSaveError.
        /// </summary>
        private bool _gatewaySaveSuccess = false; //flag for Gateway MQTT save success
        private bool _wifiSaveSuccess = false;  //flag for Gateway IO unit save success
        private bool _ioUnitSaveError = false;

		protected override async void OnAppearing()
		{
			base.OnAppearing();
			// The subscription is registered with this page as subscriber, which lets the matching
			// Unsubscribe in OnDisappearing remove it.
			MessagingCenter.Subscribe<EvbevioProtokolMsgResponse>(this, MessageCenterMsgs.ResponsePacketParsed.ToString(), evbevioMsgResponse =>
			{
				if (evbevioMsgResponse.parsedResponse == null)
					return;
				try
				{
					switch (evbevioMsgResponse.msgType)
					{
						case MSG_TYPE.SET_MQTT_INFO:
							var newMQTTInfoResponse = (C_MsgsManager.C_SetMQTTInfo_Response)evbevioMsgResponse.parsedResponse;
							// A data_cmd of 0 means an unknown error, 1 means accepted and 2 means
							// rejected. Any other value sets no flag, so OnConfirm waits until its
							// timeout.
							switch (Convert.ToInt16(newMQTTInfoResponse.data_cmd))
							{
								case 0:
									Rutine.LongToast("Rejected: unknown error: 0x" + newMQTTInfoResponse.data_err);
									this._ioUnitSaveError = true;
									break;
								case 1:
									this._gatewaySaveSuccess = true;
									// Once the device accepts, the device list is saved locally so
									// the new settings persist.
									DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();
									Rutine.ShortToast(StringResources.GatewayMqttSettingsSavedToast);
									break;
								case 2:
									Rutine.LongToast("Saving rejected: 0x" + newMQTTInfoResponse.data_err);
									this._ioUnitSaveError = true;
									break;
							}
							break;
						case MSG_TYPE.SET_GATEWAY_INFO:
							var newGatewayInfoResponse = (C_MsgsManager.C_SetGatewayInfo_Response)evbevioMsgResponse.parsedResponse;
							switch (Convert.ToInt16(newGatewayInfoResponse.data_cmd))
							{
								case 0:
									Rutine.LongToast("Rejected: unknown error: 0x" + newGatewayInfoResponse.data_err);
									this._ioUnitSaveError = true;
									break;
								case 1:
									this._wifiSaveSuccess = true;
									DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();
									// Twenty seconds after acceptance the gateway info is
									// requested once; the callback returns false, so the timer
									// does not repeat.
									Device.StartTimer(TimeSpan.FromSeconds(20), () => {
										DataController.sendMessage_GetGatewayInfo();
										return false; // run only once
									});
									Rutine.ShortToast(StringResources.GatewaySettingsSavedToast);
									break;
								case 2:
									Rutine.LongToast("Saving rejected: 0x" + newGatewayInfoResponse.data_err);
									this._ioUnitSaveError = true;
									break;
							}
							break;						
					}
				}
				catch (Exception err)
				{
					Rutine.LongToast(StringResources.ErrorTextLabel + err.Message);
					Microsoft.AppCenter.Crashes.Crashes.TrackError(err);
				}
			});
		}
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			MessagingCenter.Unsubscribe<EvbevioProtokolMsgResponse>(this, MessageCenterMsgs.ResponsePacketParsed.ToString());
		}
		void OnSave(System.Object sender, System.EventArgs e)
		{
		}
		void OnCloseButtonTapped(System.Object sender, System.EventArgs e)
		{
			this.CloseAll();
		}

		protected override bool OnBackgroundClicked()
		{
			return false;
		}

		void CloseAll()
		{					
			// Closes every open popup, not just this one.
			Rutine.CloseAllPopups();
		}

		void OnCancel(System.Object sender, System.EventArgs e)
		{			
			this.CloseAll();
		}

		async void OnConfirm(System.Object sender, System.EventArgs e)
		{
			var connectedDevice = DataController.ReaderConnection.ConnectedDoorDevice as BrilerixDoorDevice;
			// The button is disabled at once so a second tap cannot send twice. Each validation
			// branch below enables it again before returning.
			this.btnConfirm.IsEnabled = false;
			if (!Rutine.ValidatePasswordLength(this.txtPassword.Text, this.txtPassword.MaxLength))
			{
				Device.BeginInvokeOnMainThread(() => {
					DisplayAlert(StringResources.DialogWarningTitle, StringResources.WarningPasswordLengthText, StringResources.DialogButtonOKText);
					this.btnConfirm.IsEnabled = true;
					this.txtPassword.Focus();
				});
				return;
			}
			if(!Rutine.ValidatePasswordExist(this.txtPassword.Text))
			{
				Device.BeginInvokeOnMainThread(() => {
					DisplayAlert(StringResources.DevicePasswordChangedErrorToast, StringResources.DevicePasswordChangedErrorToast, StringResources.DialogButtonOKText);
					this.btnConfirm.IsEnabled = true;
					this.txtPassword.Focus();
				});
				return;
			}
			// The SSID must pass both the character check and the length check.
			if (!Rutine.ValidateSSID(this.txtSSID.Text) || !Rutine.ValidateSSIDLength(this.txtSSID.Text))
			{
				Device.BeginInvokeOnMainThread(() => {
					DisplayAlert(StringResources.DialogWarningTitle, StringResources.WarningUsernameLengthText, StringResources.DialogButtonOKText);
					this.btnConfirm.IsEnabled = true;
					this.txtSSID.Focus();
				});
				return;
			}
			// Switches the form into its waiting state: the confirm button and password entry are
			// hidden, and the progress bar and status label appear.
			Device.BeginInvokeOnMainThread(() => {
				this.btnConfirm.IsEnabled = false;
				this.btnConfirm.IsVisible = false;
				this.txtPassword.IsEnabled = false;
				this.progressBar.IsVisible = true;
				this.lblStatus.IsVisible = true;
				this.txtPassword.IsVisible = false;
			});
			MqttBrokerUser _gatewayMQTTInfo = new MqttBrokerUser()
			{
				user_id = connectedDevice.MqttBrokerUsername,
				password = connectedDevice.MqttBrokerPassword
			};
			// Sends the connected device's stored gateway values, which include SSID, password,
			// connection and connect mode, NTP and both relay times.
			DataController.sendMessage_SetGatewayInfo(connectedDevice.Gateway_AP_SSID, connectedDevice.Gateway_AP_Password, connectedDevice.Gateway_Connection, connectedDevice.Gateway_ConnectMode, connectedDevice.Gateway_NTP, connectedDevice.GatewayRelay1Time, connectedDevice.GatewayRelay2Time);
            var timeout = DateTime.Now;
            // Checks every 100 ms until success, a rejection, or 30 seconds have passed. For
            // example, a reply after 2.3 s ends the loop after about 23 delays. Awaiting the delay
            // keeps the UI thread free while waiting.
            while (!_wifiSaveSuccess && !_ioUnitSaveError && (DateTime.Now - timeout).TotalSeconds < 30)
            {
                await Task.Delay(100);
            }
            // The else branch covers both an explicit rejection and a timeout, and both show the
            // same error label.
            if (this._wifiSaveSuccess)
            {
                Device.BeginInvokeOnMainThread(() => {
                    this.lblDetails.Text = StringResources.GatewayConfiguredSuccessLabel;
                    this.lblDetails.IsVisible = true;
                    this.progressBar.IsVisible = false;
                    this.lblSSID.IsVisible = false;
                    this.lblPasswordHelp.IsVisible = false;
                    this.txtSSID.IsVisible = false;
                    this.txtPassword.IsVisible = false;
                    this.btnCancel.IsVisible = true;
                    this.btnCancel.Text = StringResources.DialogCloseButtonText;
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => {
                    this.lblDetails.Text = StringResources.GatewayConfiguredErrorLabel;
                    this.lblDetails.IsVisible = true;
                    this.progressBar.IsVisible = false;
                    this.lblSSID.IsVisible = false;
                    this.lblPasswordHelp.IsVisible = false;
                    this.txtSSID.IsVisible = false;
                    this.txtPassword.IsVisible = false;
                    this.btnCancel.IsVisible = true;
                    this.btnCancel.Text = StringResources.DialogCloseButtonText;
                });
            }
		}

		void txtSSID_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
		{
			// An empty or whitespace-only value is accepted, so the field can be cleared.
			if (string.IsNullOrWhiteSpace(e.NewTextValue)) return;
			var entry = (Entry)sender;
			// If the new text fails the SSID check, the entry goes back to its previous text.
			if (!Rutine.ValidateSSID(entry.Text))
			{
				entry.Text = e.OldTextValue;
			}
		}

		void txtPassword_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
		{
			if (string.IsNullOrWhiteSpace(e.NewTextValue))
				return;
			var entry = (Entry)sender;
			// Matches any character that is not an ASCII letter, a digit, or one of the listed
			// punctuation marks. For example, "pass wörd" becomes "passwrd".
			Regex rgx = new Regex("[^a-zA-Z0-9\\@\\#\\%\\&\\$\\\"\\'\\?\\!\\-\\/\\.\\\\\\;\\:\\(\\)]");
			// Writing Text raises TextChanged again with the already stripped text, which the
			// regex leaves unchanged, so the loop stops after one extra call.
			entry.Text = rgx.Replace(e.NewTextValue, "");
			this.btnConfirm.IsVisible = true;
   			// Confirm is enabled only for 8 to MaxLength characters; a 7-character password leaves
   			// it visible but disabled.
   			this.btnConfirm.IsEnabled = entry.Text.Length >= 8 && entry.Text.Length <= entry.MaxLength;
		}
	}
}
