using Rg.Plugins.Popup.Services;
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Essentials;
using XF_BrileRix.Common;
using XF_BrileRix.Controls;
using XF_BrileRix.Services;
using XF_BrileRix.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;



namespace XF_BrileRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsMqttAdvanced : ContentPage, IDisposable
    {
        KeycodeLengthChangePopup _keycodeLengthPopup;

        public SettingsMqttAdvanced()
        {
            DataController.SystemSettings.Init = true;
            NavigationPage.SetHasNavigationBar(this, false);

            BindingContext = DataController.ReaderConnection.ConnectedDoorDevice;
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            SubscribeMessageCenter();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            UnSubscribeMessageCenter();
        }

        private void SubscribeMessageCenter()
        {
            MessagingCenter.Subscribe<EvbevioProtokolMsgResponse>(this, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString(), ((evbevioMsgResponse) =>
            {
                if (evbevioMsgResponse.parsedResponse == null) return;

                try
                {
                    var request = DataController.RequestList.FirstOrDefault(x => x.Header?.SessionID == evbevioMsgResponse.SessionID);

                    switch (evbevioMsgResponse.msgType)
                    {
                        case Evbevio.MSG_TYPE.SET_MQTT_INFO:
                            {
                                var setMqttInfoResponse = (C_MsgsManager.C_SetMQTTInfo_Response)evbevioMsgResponse.parsedResponse;
                                switch (Convert.ToInt16(setMqttInfoResponse.data_cmd))
                                {
                                    case 0: /// Rejected
                                        Rutine.LongToast($"Rejected: unknown error: 0x{setMqttInfoResponse.data_err}");
                                        break;

                                    case 1: /// Approved
                                        DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();
                                        Rutine.LongToast($"Mqtt nastavitve shranjene");
                                        break;

                                    case 2:
                                        Rutine.LongToast($"Saving rejected: 0x{setMqttInfoResponse.data_err}");
                                        break;
                                }
                            }
                            break;

                        case Evbevio.MSG_TYPE.SET_GATEWAY_INFO:
                            {
                                var setGatewayInfoResponse = (C_MsgsManager.C_SetGatewayInfo_Response)evbevioMsgResponse.parsedResponse;
                                switch (Convert.ToInt16(setGatewayInfoResponse.data_cmd))
                                {
                                    case 0: //    Rejected
                                        Rutine.LongToast($"Rejected: unknown error: 0x{setGatewayInfoResponse.data_err}");
                                        break;

                                    case 1: //    Approved
                                        DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();
                                        Rutine.LongToast($"Gateway nastavitve shranjene");
                                        break;

                                    case 2:
                                        Rutine.LongToast($"Saving rejected: 0x{setGatewayInfoResponse.data_err}");
                                        break;
                                }
                            }
                            break;

                    }
                }
                catch (Exception ex)
                {
                    Rutine.LongToast(StringResources.ErrorTextLabel + ex.Message);
                    Crashes.TrackError(ex);
                }
            }));
        }

        private void UnSubscribeMessageCenter()
        {
            MessagingCenter.Unsubscribe<EvbevioProtokolMsgResponse>(this, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString());
        }

        public void Dispose()
        {
            DataController.SystemSettings.Init = false;
        }

        private void BtnSaveGatewaySettings_OnClicked(object sender, EventArgs e)
		{
            var dd = DataController.ReaderConnection.ConnectedDoorDevice;
			if (dd == null)
			{
                DisplayAlert(StringResources.DialogWarningTitle, StringResources.FingerprintReaderDisconnected, StringResources.DialogButtonOKText);
				return;
			}

			DataController.sendMessage_SetGatewayInfo(dd.Gateway_AP_SSID, dd.Gateway_AP_Password, dd.Gateway_Connection, dd.Gateway_ConnectMode, dd.Gateway_NTP, dd.GatewayRelay1Time, dd.GatewayRelay2Time);
            DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();
			Rutine.LongToast("Gateway nastavitve poslane");
        }


        private void BtnSaveMqttSettings_OnClicked(object sender, EventArgs e)
        {
            var dd = DataController.ReaderConnection.ConnectedDoorDevice;
            if (dd == null)
            {
                DisplayAlert(StringResources.DialogWarningTitle, StringResources.FingerprintReaderDisconnected, StringResources.DialogButtonOKText);
                return;
            }

            DataController.sendMessage_SetMqttInfo(dd.MqttBrokerUsername, dd.MqttBrokerPassword, dd.MqttBrokerUrl, dd.MqttBrokerPort, dd.MqttClientID, dd.MqttUserStatus, dd.MqttEncryptionF, dd.MqttEncryptionU);
            DataController.ReaderConnection.BrilerixDoorDevices.SaveDoorDeviceListLocal();
            Rutine.LongToast("MQTT nastavitve poslane");
        }

        private async void BtnFactoryReset_OnClicked(object sender, EventArgs e)
        {
            var doorDevice = DataController.ReaderConnection.ConnectedDoorDevice;
            if (doorDevice == null)
            {
                DisplayAlert(StringResources.DialogWarningTitle, StringResources.FingerprintReaderDisconnected, StringResources.DialogButtonOKText);
                return;
            }
            DataController.sendMessage_SetMqttInfoFactoryReset();
            doorDevice.MqttBrokerPassword = "";
            doorDevice.MqttBrokerUrl = "";
            doorDevice.MqttBrokerPort = 0;
            doorDevice.MqttClientID = "";
            Rutine.ShortToast("MQTT reset zahtevan");
            DataController.sendMessage_SetGatewayInfoFactoryReset();
            await System.Threading.Tasks.Task.Delay(2000);
            doorDevice.Gateway_AP_SSID = "";
            doorDevice.Gateway_AP_Password = "";
            doorDevice.Gateway_Connection = Evbevio.GATEWAY_CONNECTION.PRIORITY_WIFI;
            doorDevice.Gateway_ConnectMode = Evbevio.GATEWAY_CONNECT.CONNECT;
            doorDevice.Gateway_NTP = Evbevio.GATEWAY_NTP.OFF;
            Rutine.ShortToast("Gateway reset zahtevan");
        }

        private void TxtGatewayRelayTime_OnTextChanged(Object sender, TextChangedEventArgs e)
        {
            var _label = (Entry)sender;
            _label.TextChanged -= TxtGatewayRelayTime_OnTextChanged;

            try
            {
                char[] allowedCharacters = new char[]{
                        '1', '2', '3', '4', '5', '6', '7', '8', '9', '0'     // digits
                ,       ','     // decimal symbol for Slovenia
                ,       '.'     // decimal symbol for USA
                };

                if (e.NewTextValue?.Length - e.NewTextValue?.Replace(".", string.Empty).Replace(",", string.Empty).Length == 1)
                {
                    _label.Text = e.NewTextValue.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator).Replace(",", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
                }
                else if (e.NewTextValue?.Length - e.NewTextValue?.Replace(".", string.Empty).Replace(",", string.Empty).Length > 1)
                {
                    _label.Text = e.OldTextValue;
                }

                // this will ignore all non-digit and non-decimal separator text input
                foreach (var character in _label.Text)
                {
                    if (!allowedCharacters.Contains(character))
                    {
                        _label.Text = e.OldTextValue;
                        return;
                    }
                }
            }
            finally
            {
                _label.TextChanged += TxtGatewayRelayTime_OnTextChanged;
            }
        }

        private static readonly Color FieldBackground = Color.FromHex("#22AAAAAA");
        private static readonly Color SeparatorColor = Color.FromHex("#1BFFFFFF");
        private static readonly Color ButtonBackground = Color.FromHex("#60A0A0A0");

        private CustomEntry txtGatewayRelayTime;
        private StackLayout debugTools;
        private Button btnSaveGatewaySettings;
        private Button btnSaveMqttSettings;
        private Button btnFactoryReset;

        private void InitializeComponent()
        {
            BackgroundImageSource = "background9";

            var toolbar = new CustomToolbar();
            toolbar.SetValue(CustomToolbar.TitleProperty, "");
            toolbar.SetValue(CustomToolbar.ImageProperty, "menu_settings");

            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 15,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 43
            };
            header.Children.Add(new Label
            {
                Text = "Gateway advanced settings",
                FontSize = 17,
                TextColor = Color.FromHex("#B0F0F0F0"),
                Margin = new Thickness(0, 1, 0, 0)
            });

            var settings = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(10, 0, 10, 5),
                Spacing = 5
            };

            settings.Children.Add(CreateRow(LayoutOptions.Center,
                CreateCaption("Wifi name (AP SSID)", 15),
                CreateEntry("Gateway_AP_SSID", 18, 200, 32, false)));
            settings.Children.Add(CreateRow(LayoutOptions.Center,
                CreateCaption("Wifi password", 15),
                CreateEntry("Gateway_AP_Password", 18, 200, 63, false)));
            settings.Children.Add(CreateRow(LayoutOptions.Center,
                CreateCaption("Wifi priority", 15),
                CreateSwitch("Gateway_Connection_WifiPriority")));
            settings.Children.Add(CreateRow(LayoutOptions.Center,
                CreateCaption("Connection priority", 15),
                CreatePicker("GATEWAY_CONNECTION_LIST", "Gateway_Connection")));
            settings.Children.Add(CreateRow(LayoutOptions.Center,
                CreateCaption("Connection mode", 15),
                CreatePicker("GATEWAY_CONNECT_LIST", "Gateway_ConnectMode")));
            settings.Children.Add(CreateRow(LayoutOptions.Center,
                CreateCaption("NTP mode", 15),
                CreatePicker("GATEWAY_NTP_LIST", "Gateway_NTP")));
            settings.Children.Add(CreateSeparator());

            txtGatewayRelayTime = CreateEntry("GatewayRelay1Time", 18, 120, 5, null);
            txtGatewayRelayTime.TextChanged += TxtGatewayRelayTime_OnTextChanged;
            settings.Children.Add(CreateRow(LayoutOptions.Start,
                CreateCaption("GW Relay 1 open time [s]", 15),
                txtGatewayRelayTime));

            var relay2Entry = CreateEntry("GatewayRelay2Time", 18, 120, 5, null);
            relay2Entry.TextChanged += TxtGatewayRelayTime_OnTextChanged;
            settings.Children.Add(CreateRow(LayoutOptions.Start,
                CreateCaption("GW Relay 2 open time [s]", 15),
                relay2Entry));
            settings.Children.Add(CreateSeparator());

            settings.Children.Add(CreateRow(LayoutOptions.Start,
                CreateCaption("MQTT Username", 15),
                CreateEntry("MqttBrokerUsername", 18, 200, 96, false)));
            settings.Children.Add(CreateRow(LayoutOptions.Start,
                CreateCaption("MQTT Passord", 15),
                CreateEntry("MqttBrokerPassword", 18, 200, 96, false)));

            var clientIdEntry = CreateEntry("MqttClientID", 16, 230, 23, false);
            clientIdEntry.IsReadOnly = true;
            settings.Children.Add(CreateRow(LayoutOptions.Start,
                CreateCaption("MQTTT ClientID", 15),
                clientIdEntry));

            settings.Children.Add(CreateRow(LayoutOptions.Center,
                CreateCaption("MQTT Send status", 15),
                CreateSwitch("MqttUserStatus")));
            settings.Children.Add(CreateRow(LayoutOptions.Start,
                CreateCaption("EncryptionF (dec)", 15),
                CreateEntry("MqttEncryptionF", 18, 120, 5, true)));
            settings.Children.Add(CreateRow(LayoutOptions.Start,
                CreateCaption("Secret KEY", 15),
                CreateValueLabel("MqttSecretKey", 14)));
            settings.Children.Add(CreateRow(LayoutOptions.Start,
                CreateCaption("Gateway NTP status", 15),
                CreateValueLabel("Gateway_NTP_Status", 18)));
            settings.Children.Add(CreateRow(LayoutOptions.Start,
                CreateCaption("Gateway connection", 14),
                CreateValueLabel("Gateway_ConnectionStatus", 18)));
            settings.Children.Add(CreateSeparator());

            settings.Children.Add(CreateRow(LayoutOptions.Start,
                CreateCaption("Gateway firmware", 14),
                CreateValueLabel("Gateway_FirmwareVersion", 18)));
            settings.Children.Add(CreateRow(LayoutOptions.Start,
                CreateCaption("Gateway HW model", 14),
                CreateValueLabel("Gateway_Model", 18)));

            var scroll = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = settings
            };

            btnSaveGatewaySettings = CreateButton("Save Gateway settings", BtnSaveGatewaySettings_OnClicked);
            btnSaveMqttSettings = CreateButton("Save MQTT settings", BtnSaveMqttSettings_OnClicked);
            debugTools = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 10)
            };
            debugTools.Children.Add(btnSaveGatewaySettings);
            debugTools.Children.Add(btnSaveMqttSettings);

            btnFactoryReset = CreateButton("Factory reset", BtnFactoryReset_OnClicked);
            var resetTools = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 10)
            };
            resetTools.Children.Add(btnFactoryReset);

            var footer = new CustomFooter();
            footer.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("SmallPhoneScreen", converter: ProvideConverter(new InverseBool())));

            var root = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            root.Children.Add(toolbar);
            root.Children.Add(header);
            root.Children.Add(scroll);
            root.Children.Add(CreateSeparator());
            root.Children.Add(debugTools);
            root.Children.Add(resetTools);
            root.Children.Add(footer);

            Content = root;
        }

        private static IValueConverter ProvideConverter(IMarkupExtension extension)
        {
            return (IValueConverter)extension.ProvideValue(null);
        }

        private static StackLayout CreateRow(LayoutOptions verticalOptions, params View[] children)
        {
            var row = new StackLayout
            {
                Padding = new Thickness(20, 0, 5, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = verticalOptions,
                Orientation = StackOrientation.Horizontal,
                Spacing = 20
            };
            foreach (var child in children)
                row.Children.Add(child);
            return row;
        }

        private static Label CreateCaption(string text, double fontSize)
        {
            return new Label
            {
                Text = text,
                TextColor = Color.White,
                FontSize = fontSize,
                WidthRequest = 100,
                Padding = new Thickness(0, 3, 0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
        }

        private static Label CreateValueLabel(string path, double fontSize)
        {
            var label = new Label
            {
                TextColor = Color.White,
                FontSize = fontSize,
                WidthRequest = 150,
                Padding = new Thickness(0, 3, 0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            label.SetBinding(Label.TextProperty, path);
            return label;
        }

        private static CustomEntry CreateEntry(string path, double fontSize, double width, int maxLength, bool? isNumeric)
        {
            var entry = new CustomEntry
            {
                FontSize = fontSize,
                Opacity = 0.9,
                WidthRequest = width,
                TextColor = Color.White,
                BackgroundColor = FieldBackground,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                MaxLength = maxLength
            };
            entry.SetBinding(Entry.TextProperty, path);
            if (isNumeric.HasValue)
                entry.SetValue(CustomEntry.IsNumericProperty, isNumeric.Value);
            return entry;
        }

        private static Switch CreateSwitch(string path)
        {
            var toggle = new Switch
            {
                Margin = new Thickness(15, 0, 3, 0),
                HorizontalOptions = LayoutOptions.End
            };
            toggle.SetBinding(Switch.IsToggledProperty, path);
            return toggle;
        }

        private static Picker CreatePicker(string itemsPath, string selectedPath)
        {
            var picker = new Picker
            {
                TextColor = Color.White,
                BackgroundColor = FieldBackground,
                Margin = new Thickness(0, 0, 5, 0),
                WidthRequest = 200
            };
            picker.SetBinding(Picker.ItemsSourceProperty, itemsPath);
            picker.SetBinding(Picker.SelectedItemProperty,
                new Binding(selectedPath, converter: ProvideConverter(new IntEnumConverter())));
            return picker;
        }

        private static BoxView CreateSeparator()
        {
            return new BoxView
            {
                HeightRequest = 1,
                Margin = new Thickness(0),
                BackgroundColor = SeparatorColor,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
        }

        private static Button CreateButton(string text, EventHandler clicked)
        {
            var button = new Button
            {
                Text = text,
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
                BackgroundColor = ButtonBackground,
                Padding = new Thickness(0),
                Margin = new Thickness(5, 0, 5, 0),
                WidthRequest = 190,
                HorizontalOptions = LayoutOptions.Center
            };
            button.Clicked += clicked;
            return button;
        }
    }
}
