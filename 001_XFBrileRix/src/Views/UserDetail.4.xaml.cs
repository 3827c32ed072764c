/*
 * Shows one user's details (photo, name, enabled switch, fingerprint count, NFC cards and devices,
 * pin codes and timers) and refreshes them whenever the view model reports a change. The
 * constructor creates a OneUserViewModel and attaches OnPropertiesChanged to its PropertyChanged
 * event. OnAppearing resets the cancellation token source shared through MyGlobal, subscribes to
 * pin-code change messages and triggers the loads in order. Each load's property change then
 * reaches OnPropertiesChanged, which updates the matching controls on the main thread.
 * OnDisappearing removes the message subscription and detaches the handler from AppGlobalEvent.
 */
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

        /// <summary>
        /// Numeric entry that starts hidden, so it takes no layout space until something makes it
        /// visible.
        /// </summary>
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

        /// <summary>
        /// The view model is built for the Admin building type and stored in the base-class
        /// _viewModel field, so other methods cast it back to OneUserViewModel.
        /// </summary>
        public UserDetail()
        {
            InitComponentNotRuntime();
            
            this._viewModel = new OneUserViewModel(BuildingType.Admin);
            OneUserViewModel _viewModel = (OneUserViewModel)this._viewModel;
            // Removing the handler before adding it keeps it attached at most once.
            _viewModel.PropertyChanged -= OnPropertiesChanged;
            _viewModel.PropertyChanged += OnPropertiesChanged;

            // Any earlier source held in MyGlobal is disposed before it is replaced, so this page
            // starts with a fresh, uncancelled token source.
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

        /// <summary>
        /// All work is posted to the main thread, so this method returns before any data loads;
        /// base.OnAppearing runs only when the view model is not null.
        /// </summary>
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

                // Cancelling first stops any wait still using the previous token, such as the
                // focus wait below from an earlier appearance, before the source is disposed and
                // replaced.
                MyGlobal.GlobalCancellationTokenSource?.Cancel();
                MyGlobal.GlobalCancellationTokenSource?.Dispose();
                MyGlobal.GlobalCancellationTokenSource = new System.Threading.CancellationTokenSource();
                CancellationToken ct = MyGlobal.GlobalCancellationTokenSource.Token;

                // Unsubscribing first keeps repeated appearances from stacking message handlers.
                MessagingCenter.Unsubscribe<AccessKeyCell, AccessKeyCellArg>(this, have_change_pincode_mesg);
                MessagingCenter.Subscribe<AccessKeyCell, AccessKeyCellArg>(this, have_change_pincode_mesg, (sender, arg) =>
                {
                    // The flag passed is true when the message carries a code item and false when
                    // CodeItem is null.
                    _viewModel.OnKeyManageChanged(KeyItem.KEYTYPE.KEY_PIN, arg.CodeItem != null);
                });

                // Loading is skipped only when both checks return false; the message subscription
                // made above stays in place in that case.
                if (FrameWorkHelper.CheckReturnPage(true) == false && FrameWorkHelper.CheckReturnPage() == false)
                {
                    return;
                }

                btnChangePhoto.IsEnabled = true;

                // The photo button stays disabled while the choice popup is on.
                if (DependencyService.Get<IChoicePoupPageRequired>().ChoicePopupPageOn())
                    btnChangePhoto.IsEnabled = false;

                // User data is awaited first. Fingerprint, NFC and timer loads are then queued on
                // the main thread without being awaited, while pin codes are awaited directly.
                await _viewModel.LoadData();

                Device.BeginInvokeOnMainThread(async () => await _viewModel.LoadFPData());
                Device.BeginInvokeOnMainThread(async () => await _viewModel.LoadNfcData());
                Device.BeginInvokeOnMainThread(() => _viewModel.LoadTimerData());

                await _viewModel.LoadPinCodes();

                await FrameWorkHelper.DoEvents();
                // Waits while the page is not focused, using 100 as the first argument, and ends
                // early if the token created above is cancelled.
                await FrameWorkHelper.SleepExWhile(100, () => IsFocused == false, ct);

                SetSubscriptions();
            });
        }

        private void OnDigitalKeyRecieved(object source, DigitalKeyEvent e)
        {
        }

        /// <summary>
        /// The switch runs inside Task.Run, so each case posts its control updates back to the main
        /// thread.
        /// </summary>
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
                            // A null list counts as 0; with three fingerprints, the count
                            // placeholder in Strings.Current_Count receives 3.
                            lblFPDetails.Text = string.Format("(" + Strings.User_FingerPrint_Desc + ")" + Environment.NewLine + Strings.Current_Count, _viewModel.FingerPrintList?.Count ?? 0);
                        });
                        break;
                    case nameof(OneUserViewModel.NfcDeviceDatas):
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            LvNfcDeviceList.ItemsSource = _viewModel.NfcDeviceDatas;
                            // Asks for a new measure so the layout adjusts to the new list's size.
                            InvalidateMeasure();
                        });
                        break;
                    case nameof(OneUserViewModel.NfcDatas):
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // The title shows the card count, or 0 for a null list, before the NFC
                            // device list is reloaded.
                            lblNfcDevicesTitle.Text = string.Format(Strings.Setting_NFC_Card_Desc + "({0}" + Strings.Count + ")", _viewModel.NfcDatas?.Count ?? 0);
                            await _viewModel.LoadNfcDeviceList();
                        });
                        break;
                    case nameof(OneUserViewModel.PinCodeViewDatas):
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lblNumpadCodesTitle.Text = string.Format(Strings.Numpad_Codes_Title, _viewModel.PinCodeViewDatas?.Count ?? 0);

                            // The key code section and list are visible only when the list is
                            // non-null and has at least one entry; a null list hides them and
                            // leaves ItemsSource unchanged.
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
                            // The timer button is refreshed on the main thread whenever TimerList
                            // changes.
                            SetSchduleTimerBtn();
                        });
                        break;
                }
            });
        }
    }
}
