using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Essentials;
using Xamarin.Forms;
using XF_BrileRix.Common;
using XF_BrileRix.Controls;
using XF_BrileRix.Models;
using XF_BrileRix.Resources;
using XF_BrileRix.ViewModels;

namespace XF_BrileRix.Views
{
    public partial class UserDetail : AdminContentPage
    {
        List<NfcCardItem> currentCardList;
        List<FingerPrintItem> curFingerPrintList;
        List<string> currentLockPermissions;
        List<AccessPinCode> currentPinCodeList;
        int currentFingerPrintUserId;

        ObservableCollection<NFCDeviceItem> _nfcDeviceItems = new ObservableCollection<NFCDeviceItem>();


        int NoFingerPrintFound = -1;
        private bool bPairing { get; set; }

        Dictionary<string, string> VendorResultList = new Dictionary<string, string>();
        public delegate void DigitalKeyEventHandler(object source, DigitalKeyEvent e);

        Xamarin.Forms.Entry _entPinCodeEntry = new Xamarin.Forms.Entry()
        {
            Keyboard = Keyboard.Numeric,
            TextColor = Color.White,
            IsVisible = false
        };

        Label _lblPinCodeFBL = new Label()
        {
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Center,
            VerticalTextAlignment = TextAlignment.End,
            HorizontalTextAlignment = TextAlignment.Start,
            TextColor = Color.White,
            BackgroundColor = Color.Transparent,
        };

        Label _lblPinCodeChanged = new Label()
        {
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Center,
            VerticalTextAlignment = TextAlignment.End,
            HorizontalTextAlignment = TextAlignment.Start,
            TextColor = Color.White,
            BackgroundColor = Color.Transparent,
        };

        public UserDetail()
        {
            InitComponentNotRuntime();
            
            this._viewModel = new OneUserViewModel(BuildingType.Admin);
            OneUserViewModel _viewModel = (OneUserViewModel)this._viewModel;
            _viewModel.PropertyChanged -= OnPropertiesChanged;
            _viewModel.PropertyChanged += OnPropertiesChanged;

            MyGlobal.GlobalCancellationTokenSource?.Dispose();
            MyGlobal.GlobalCancellationTokenSource = new System.Threading.CancellationTokenSource();
        }

        void SetSubscriptions()
        {
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            AppGlobalEvent.OnPropertyChanged -= OnPropertiesChanged;
            MessagingCenter.Unsubscribe<AccessKeyCell, AccessKeyCellArg>(this, have_change_pincode_mesg);
        }

        protected override async void OnAppearing()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                OneUserViewModel _viewModel = (OneUserViewModel)this._viewModel;
                if (_viewModel == null)
                {
                    return;
                }

                base.OnAppearing();

                MyGlobal.GlobalCancellationTokenSource = new System.Threading.CancellationTokenSource();
                CancellationToken ct = MyGlobal.GlobalCancellationTokenSource.Token;

                MessagingCenter.Unsubscribe<AccessKeyCell, AccessKeyCellArg>(this, have_change_pincode_mesg);
                MessagingCenter.Subscribe<AccessKeyCell, AccessKeyCellArg>(this, have_change_pincode_mesg, (sender, arg) =>
                {
                    _viewModel.OnKeyManageChanged(KeyItem.KEYTYPE.KEY_PIN, arg.CodeItem != null);
                });

                if (FrameWorkHelper.CheckReturnPage(true) == false && FrameWorkHelper.CheckReturnPage() == false)
                {
                    return;
                }

                btnChangePhoto.IsEnabled = true;

                if (DependencyService.Get<IChoicePoupPageRequired>().ChoicePopupPageOn())
                    btnChangePhoto.IsEnabled = false;

                await _viewModel.LoadData();

                Device.BeginInvokeOnMainThread(async () => await _viewModel.LoadFPData());
                Device.BeginInvokeOnMainThread(async () => await _viewModel.LoadNfcData());
                Device.BeginInvokeOnMainThread(() => _viewModel.LoadTimerData());

                await _viewModel.LoadPinCodes();

                await FrameWorkHelper.DoEvents();
                await FrameWorkHelper.SleepExWhile(100, () => IsFocused == false, ct);

                SetSubscriptions();
            });
        }

        private void OnDigitalKeyRecieved(object source, DigitalKeyEvent e)
        {
        }

        public void OnPropertiesChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OneUserViewModel _viewModel = (OneUserViewModel)this._viewModel;

            Task.Run(async () =>
            {
                switch (e.PropertyName)
                {
                    case nameof(OneUserViewModel.UserDataModel):
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (_viewModel.UserDataModel != null)
                            {
                                imgUserPhoto.Source = _viewModel.UserDataModel.UserPhotoPath;
                                txtUserName.Text = _viewModel.UserDataModel.UserName;
                                swEnabled.IsToggled = _viewModel.UserDataModel.Enabled;
                            }
                        });
                        break;
                    case nameof(OneUserViewModel.FingerPrintList):
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lblFPDetails.Text = string.Format("(" + Strings.User_FingerPrint_Desc + ")" + Environment.NewLine + Strings.Current_Count, _viewModel.FingerPrintList?.Count ?? 0);
                        });
                        break;
                    case nameof(OneUserViewModel.NfcDeviceDatas):
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            LvNfcDeviceList.ItemsSource = _viewModel.NfcDeviceDatas;
                            InvalidateMeasure();
                        });
                        break;
                    case nameof(OneUserViewModel.NfcDatas):
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            lblNfcDevicesTitle.Text = string.Format(Strings.Setting_NFC_Card_Desc + "({0}" + Strings.Count + ")", _viewModel.NfcDatas?.Count ?? 0);
                            await _viewModel.LoadNfcDeviceList();
                        });
                        break;
                    case nameof(OneUserViewModel.PinCodeViewDatas):
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lblNumpadCodesTitle.Text = string.Format(Strings.Numpad_Codes_Title, _viewModel.PinCodeViewDatas?.Count ?? 0);

                            if (_viewModel.PinCodeViewDatas != null)
                            {
                                LvKeycodeList.ItemsSource = _viewModel.PinCodeViewDatas;

                                if (_viewModel.PinCodeViewDatas.Count > 0)
                                {
                                    keycodeSection.IsVisible = true;
                                    LvKeycodeList.IsVisible = true;
                                }
                                else
                                {
                                    keycodeSection.IsVisible = false;
                                    LvKeycodeList.IsVisible = false;
                                }
                            }
                            else
                            {
                                keycodeSection.IsVisible = false;
                                LvKeycodeList.IsVisible = false;
                            }
                        });
                        break;
                    case nameof(OneUserViewModel.TimerList):
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            SetSchduleTimerBtn();
                        });
                        break;
                }
            });
        }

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
