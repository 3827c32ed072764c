/*
 * Code-behind for the header bar. Bindable properties choose which images fill its two tap areas,
 * and OnPropertyChanged restyles those images as each value arrives. A tap on the left area runs
 * Done_Tapped, which raises the cancellable DoneTapped, otherwise MenuTapped, otherwise closes the
 * page. A tap on the right area runs Back_Tapped, which raises CancelTapped and AddTapped, or else
 * pops popups and the page. Done pops the page at most once per instance, and Reset brings back
 * the buttons that Done_Tapped hid. A pull on the RefreshView clears the users, timers and
 * settings in DataController, then reloads them on a background task.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XF_BrileRix.Common;
using XF_BrileRix.Views;

namespace XF_BrileRix.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomToolbar : StackLayout
    {
        /// <summary>
        /// Every property is two-way and only takes effect through OnPropertyChanged, which matches
        /// on PropertyName. BackVisible and IsRefreshEnabled default to true and the rest to false,
        /// so a bare toolbar shows only the back arrow.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(CustomToolbar), null, BindingMode.TwoWay);
        public static readonly BindableProperty ImageProperty = BindableProperty.Create(nameof(Image), typeof(string), typeof(CustomToolbar), null, BindingMode.TwoWay);
        public static readonly BindableProperty BackButtonVisibleProperty = BindableProperty.Create(nameof(BackVisible), typeof(bool), typeof(CustomToolbar), true, BindingMode.TwoWay);
        public static readonly BindableProperty ModeOkCancelProperty = BindableProperty.Create(nameof(ModeOkCancel), typeof(bool), typeof(CustomToolbar), false, BindingMode.TwoWay);
        public static readonly BindableProperty ModeCancelProperty = BindableProperty.Create(nameof(ModeCancel), typeof(bool), typeof(CustomToolbar), false, BindingMode.TwoWay);
        public static readonly BindableProperty ModeMenuProperty = BindableProperty.Create(nameof(ModeMenu), typeof(bool), typeof(CustomToolbar), false, BindingMode.TwoWay);
        public static readonly BindableProperty ShowHelpProperty = BindableProperty.Create(nameof(ShowHelp), typeof(bool), typeof(CustomToolbar), false, BindingMode.TwoWay);
        public static readonly BindableProperty IsRefreshEnabledProperty = BindableProperty.Create(nameof(IsRefreshEnabled), typeof(bool), typeof(CustomToolbar), true, BindingMode.TwoWay);
        
        /// <summary>
        /// The add button has no image of its own. It reuses imgRight, the image that cancel and
        /// help also use, and the last property handled decides its icon.
        /// </summary>
        public static readonly BindableProperty AddButtonVisibleProperty = BindableProperty.Create(nameof(AddButtonVisible), typeof(bool), typeof(CustomToolbar), false, BindingMode.TwoWay);
        public static readonly BindableProperty AddButtonEnabledProperty = BindableProperty.Create(nameof(AddButtonEnabled), typeof(bool), typeof(CustomToolbar), false, BindingMode.TwoWay);
        
        /// <summary>
        /// Keeps a second pull from queuing another reload while one is pending, until the queued
        /// work clears it again.
        /// </summary>
        private bool _isRefreshing = false;
        /// <summary>
        /// Set once Done has queued the pop. Nothing in this class clears it, so every later Done
        /// call on the same toolbar does nothing.
        /// </summary>
        private bool _done;
        /// <summary>
        /// When true, Done_Tapped closes the page itself after DoneTapped handlers leave Cancel
        /// false. When false, closing is left to the handler.
        /// </summary>
        public bool IsDone { get; set; } = false;
        
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        
        public string Image
        {
            get { return (string)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        public bool BackVisible
        {
            get { return (bool)GetValue(BackButtonVisibleProperty); }
            set { SetValue(BackButtonVisibleProperty, value); }
        }

        public bool ModeOkCancel
        {
            get { return (bool)GetValue(ModeOkCancelProperty); }
            set { SetValue(ModeOkCancelProperty, value); }
        }

        public bool ModeCancel
        {
            get { return (bool)GetValue(ModeCancelProperty); }
            set { SetValue(ModeCancelProperty, value); }
        }
        
        public bool ModeMenu
        {
            get { return (bool)GetValue(ModeMenuProperty); }
            set { SetValue(ModeMenuProperty, value); }
        }
        
        public bool AddButtonVisible
        {
            get { return (bool)GetValue(AddButtonVisibleProperty); }
            set { SetValue(AddButtonVisibleProperty, value); }
        }

        public bool AddButtonEnabled
        {
            get { return (bool)GetValue(AddButtonEnabledProperty); }
            set { SetValue(AddButtonEnabledProperty, value); }
        }
        
        public bool ShowHelp
        {
            get { return (bool)GetValue(ShowHelpProperty); }
            set { SetValue(ShowHelpProperty, value); }
        }

        public bool IsRefreshEnabled
        {
            get { return (bool)GetValue(IsRefreshEnabledProperty); }
            set { SetValue(IsRefreshEnabledProperty, value); }
        }
        
        /// <summary>
        /// DoneTapped handlers can set Cancel to true to keep the page open and get the buttons
        /// back.
        /// </summary>
        public event CancelEventHandler DoneTapped;
        public event EventHandler MenuTapped;
        public event EventHandler CancelTapped;
        public event EventHandler AddTapped;

        /// <summary>
        /// Bindings and XAML attributes have not applied yet, so these lines draw the default
        /// state. With every mode false, imgRight is hidden and the back arrow shows. Values set
        /// later reach the controls through OnPropertyChanged.
        /// </summary>
        public CustomToolbar()
        {
            InitializeComponent();

            progressWaiting.IsVisible = false;
            progressWaiting.IsRunning = false;
            leftButtonLayout.IsVisible = true;
            
            title.Text = Title;
            imgRight.IsVisible = ModeOkCancel || AddButtonVisible || ModeCancel || ModeMenu;
            backButtonImage.IsVisible = BackVisible;
            imgRight.Opacity = 0.5;
        }

        private void Done_Tapped(object sender, EventArgs e)
        {
            // Only the branch for a cancelled DoneTapped enables this image again.
            backButtonImage.IsEnabled = false;
            if (DoneTapped != null)
            {
                // The swap to the spinner is queued, while the handler below runs at once, so the
                // handler can run before the spinner appears.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    imgRight.IsVisible = false;
                    backButtonImage.IsVisible = false;
                    leftButtonLayout.IsVisible = false;
                    progressWaiting.IsVisible = true;
                    progressWaiting.IsRunning = true;
                });
                
                var cancelEventArgs = new CancelEventArgs();
                DoneTapped(sender, cancelEventArgs);
                // If Cancel stays false and IsDone is false, the spinner stays until the caller
                // runs Reset or closes the page.
                if (cancelEventArgs.Cancel == false)
                {
                    if (IsDone) Done();
                }
                else
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        imgRight.IsVisible = true;
                        backButtonImage.IsVisible = true;
                        backButtonImage.IsEnabled = true;
                        leftButtonLayout.IsVisible = true;
                        progressWaiting.IsVisible = false;
                        progressWaiting.IsRunning = false;
                       
                    });
                }
        
            }
            else if (MenuTapped != null)
            {
                // MenuTapped is used only when nobody handles DoneTapped, and it shows no spinner.
                MenuTapped(sender, EventArgs.Empty);
            }
            else
            {
                // With no handlers at all, the left area acts as a plain back button.
                Done();
            }
        }

        private void Back_Tapped(object sender, EventArgs e)
        {
            // The right area is disabled while its handlers run and enabled again on both paths
            // below.
            cancelButton.IsEnabled = false;
            if (CancelTapped != null)
            {
                CancelTapped(sender, e);
            }

            // An AddTapped handler turns the right area into an add button, and it never
            // navigates. A disabled add button ignores the tap but still gets enabled again.
            if (AddTapped != null)
            {
                if (AddButtonEnabled)
                {
                    AddTapped(sender, e);
                }

                cancelButton.IsEnabled = true;
            }
            else
            {
                cancelButton.IsEnabled = true;
                // false : Close button do not close current page , app do close it on its. true : otherwise.
                if (!this.ShowHelp)
                {
                    // Open popups are cleared first, because PopAsync removes only from the page
                    // stack. If the page it removes is an AdminContentPage, that page is disposed.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (PopupNavigation.Instance.PopupStack.Count > 0)
                        {
                            await PopupNavigation.Instance.PopAllAsync();
                        }

                        var page = await Navigation.PopAsync(true);
                        if (page != null)
                        {
                            if (page is AdminContentPage)
                            {
                                ((AdminContentPage)page).Dispose();
                            }
                        }
                        
                        GC.Collect();
                    });
                }
            }
        }

        /// <summary>
        /// Runs the same popup-then-page close as Back_Tapped. _done is set right after the work is
        /// queued, before the pop runs, so a second call in that gap is already ignored.
        /// </summary>
        public void Done()
        {
            if (!_done)
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    if (PopupNavigation.Instance.PopupStack.Count > 0)
                    {
                        await PopupNavigation.Instance.PopAllAsync();
                    }

                    var page = await Navigation.PopAsync(true);
                    if (page != null)
                    {
                        if (page is AdminContentPage)
                        {
                            ((AdminContentPage)page).Dispose();
                        }
                    }
                    
                    GC.Collect();
                });

                _done = true;
            }
        }
        
        /// <summary>
        /// Runs for every property change on this layout, inherited ones included, so only the
        /// names below act. The branches exclude one another, and IsRefreshEnabled is checked on
        /// its own after them. Exceptions are reported to App Center and swallowed, so that setting
        /// a property does not throw.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            try
            {
                if (propertyName == TitleProperty.PropertyName)
                {
                    title.Text = Title;
                }
                else if (propertyName == BackButtonVisibleProperty.PropertyName)
                {
                    backButtonImage.IsVisible = BackVisible;
                }
                else if (propertyName == ModeOkCancelProperty.PropertyName || propertyName == ModeCancelProperty.PropertyName)
                {
                    // Either mode switches the left image to the done icon. With ModeCancel true,
                    // that icon drops to 0.8 opacity at 85% scale and the right image keeps the
                    // constructor's 0.5. With only ModeOkCancel, the right image goes to full
                    // opacity.
                    backButtonImage.Source = "done";
                    imgRight.IsVisible = true;
                    if (ModeCancel == true)
                    {
                        backButtonImage.Opacity = 0.8;
                        backButtonImage.Scale = 0.85;
                    }
                    else
                    {
                        imgRight.Opacity = 1.0;
                    }

                }
                else if (propertyName == ModeMenuProperty.PropertyName)
                {
                    // Setting ModeMenu back to false leaves the menu icon in place.
                    if (true == ModeMenu)
                    {
                        leftButtonLayout.IsVisible = true;
                        backButtonImage.Source = "sandwich_menu";
                        backButtonImage.Opacity = 1.0;
                        backButtonImage.Scale = 0.6;
                    }
                }
                else if (propertyName == AddButtonVisibleProperty.PropertyName)
                {
                    // Visibility depends only on ModeOkCancel or AddButtonVisible. For example,
                    // with ModeCancel true, setting AddButtonVisible to false hides the cancel
                    // image. The source switches to add even when the image is hidden.
                    imgRight.IsVisible = ModeOkCancel || AddButtonVisible;
                    imgRight.Source = "add";
                }
                else if (propertyName == AddButtonEnabledProperty.PropertyName)
                {
                    // A disabled add button is dimmed to 0.5 and an enabled one shown at full
                    // opacity.
                    imgRight.IsEnabled = AddButtonEnabled;
                    if (!AddButtonEnabled)
                    {
                        imgRight.Opacity = 0.5;
                    }
                    else
                    {
                        imgRight.Opacity = 1.0;
                    }
                }
                else if (propertyName == ShowHelpProperty.PropertyName)
                {
                    // This branch runs on any change to ShowHelp, true or false. It puts the help
                    // icon on the right and narrows that area.
                    imgRight.IsVisible = true;
                    imgRight.Source = "help_white";
                    imgRight.Opacity = 15.0;
                    imgRight.Scale = 0.8;
                    rightButtonLayout.WidthRequest = 15;
                    rightButtonLayout.Padding = new Thickness(0.0 , 0.0, 4.0, 0.0);

                    // In cancel mode the cancel icon moves to the left image, which takes the same
                    // 22-wide sizing as the right button.
                    if(ModeCancel == true)
                    {
                        backButtonImage.IsVisible = true;
                        backButtonImage.Source = "cancel";
                        leftButtonLayout.WidthRequest = 22;
                        leftButtonLayout.Padding = new Thickness(5.0, 3.0, 5.0, 2.0);
                    }
                }

                // This can only disable the RefreshView. Setting IsRefreshEnabled back to true
                // does not enable it here.
                if (propertyName == IsRefreshEnabledProperty.PropertyName && IsRefreshEnabled == false)
                {
                    RefreshViewCtrl.IsEnabled = false;
                }
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        void Header_Tapped(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Undoes what Done_Tapped hid and enables the right area again. The work is queued on the
        /// main thread, so Reset can be called from any thread.
        /// </summary>
        public void Reset()
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                imgRight.IsVisible = true;
                backButtonImage.IsVisible = true;
                leftButtonLayout.IsVisible = true;
                progressWaiting.IsVisible = false;
                progressWaiting.IsRunning = false;
                cancelButton.IsEnabled = true;
            });
        }

        /// <summary>
        /// IsRefreshing on the RefreshView is bound to ReaderConnection.IsRefreshing, so setting
        /// that property false below stops the pull spinner.
        /// </summary>
        private async void CustomToolbar_OnRefreshing(object sender, EventArgs e)
        {
            if (IsRefreshEnabled == false) return;
            if (_isRefreshing == false)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    this._isRefreshing = true;


                    // need to reloading
                    DataController.Users.UserDataSync = true;

                    // clear
                    DataController.Users.UserList.Clear();

                    // Each Clear runs between raising and lowering its DataSync flag. All the
                    // other sync and checked flags are also left false before InitData runs.
                    DataController.Users.UserDataSync = false;

                    DataController.Users.FingerDataSync = false;
                    DataController.Users.NfcDataSync = false;
                    DataController.Users.KeycodeDataSync = false;

                    DataController.DeviceTimers.DataSync = true;

                    DataController.DeviceTimers.TimerList.Clear();

                    DataController.DeviceTimers.DataSync = false;

                    DataController.SystemSettings.DeviceInfoDataSync = false;
                    DataController.SystemSettings.SystemSettingsDataSync = false;
                    DataController.SystemSettings.FirmwareVersionChecked = false;

                    // The spinner and _isRefreshing are reset before the reload starts, so the
                    // guard does not cover the reload itself.
                    DataController.ReaderConnection.IsRefreshing = false;
                    this._isRefreshing = false;

                    // Both load flags are lowered so that DataController starts the InitData call
                    // below from the not-loaded state.
                    DataController.IsInitDataLoading = false;
                    DataController.InitLoadOK = false;

                    // After a 200 ms pause, InitData(false) runs on a thread-pool thread rather
                    // than the UI thread. The main-thread lambda waits for it to finish.
                    await Task.Run(async () =>
                    {
                        await Task.Delay(200);
                        DataController.InitData(false);
                    });
                });
            }
        }
    }
}
