/*
 * Shows one user's fingerprints on a drawing of two hands and lets the user enrol, assign,
 * configure or delete a fingerprint on each of the ten fingers. A tap on a finger button goes
 * through OnFingerTap to SelectFingerNo. That method does one of three things: it opens the relay
 * settings of a stored finger, asks DataController to assign the pending _nonDefinedFinger to that
 * finger, or starts an enrolment. The reader's replies come back as page events subscribed in
 * OnAppearing, and their handlers update _user.FingerList and the hand images. _selectedFingerNo,
 * _isAssigning and DataModel.Init are state shared between the tap path and those reply handlers.
 * The layout is built in code by InitializeComponent, so the constructor must call it before
 * filling the per-finger lists from its fields.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using XF_BrileRix.Controls;
using XF_BrileRix.Resources;

namespace XF_BrileRix.Views
{
    public partial class FingerDetail : AdminContentPage
    {
        // What the relay switches bind to: the user, the finger picked on the hand, and Init while the page sets the switches itself.
        public class FingerDetailModel : BaseViewModel
        {
            private Finger _selectedFinger;
            public bool Init { get; set; }
            public BrilerixUser User { get; set; }
            /// <summary>
            /// SetProperty raises change notification, so the relay bindings on "SelectedFinger.*"
            /// follow each newly selected finger; User and Init are plain properties and notify
            /// nothing.
            /// </summary>
            public Finger SelectedFinger { get => _selectedFinger; set => SetProperty(ref _selectedFinger, value); }
        }

        /// <summary>
        /// DataModel is the page's BindingContext, and every relay binding path in CreateRelayRow
        /// is resolved against it.
        /// </summary>
        private readonly FingerDetailModel DataModel;
        private readonly BrilerixUser _user;
        private BrilerixUser _selectedUser;
        /// <summary>
        /// Cleared once FingerprintAssigned moves the finger to _user; while it is set, the next
        /// finger tap assigns this finger instead of enrolling a new one.
        /// </summary>
        private Finger _nonDefinedFinger;
        /// <summary>
        /// -1 means no finger tapped yet, which SetHelpText and OnFingerTap test for; it is set to
        /// 0 when an enrolment is refused over MQTT. ChangeFingerImage ignores both values.
        /// </summary>
        private int _selectedFingerNo = -1;
        private int _fingerAnimState;
        /// <summary>
        /// True between sending the assign request and the FingerprintAssigned reply; it keeps
        /// SelectFingerNo from starting an enrolment on the finger being assigned.
        /// </summary>
        private bool _isAssigning;
        private bool _stopTimer;
        /// <summary>
        /// These four lists are indexed by finger number minus one: finger 1 is index 0 and finger
        /// 10 is index 9.
        /// </summary>
        private readonly List<Image> FingerImagesSelected;
        private readonly List<Image> FingerImagesExist;
        private readonly List<Image> FingerImagesAdmin;
        private readonly List<Grid> FingerButtons;

        private CustomToolbar toolbar;
        private Label lblHelp;
        private Grid btnFinger01, btnFinger02, btnFinger03, btnFinger04, btnFinger05, btnFinger06, btnFinger07, btnFinger08, btnFinger09, btnFinger10;
        private Image imgFinger01, imgFinger02, imgFinger03, imgFinger04, imgFinger05, imgFinger06, imgFinger07, imgFinger08, imgFinger09, imgFinger10;
        private Image imgFinger01_selected, imgFinger02_selected, imgFinger03_selected, imgFinger04_selected, imgFinger05_selected, imgFinger06_selected, imgFinger07_selected, imgFinger08_selected, imgFinger09_selected, imgFinger10_selected;
        private Image imgFinger01_exist, imgFinger02_exist, imgFinger03_exist, imgFinger04_exist, imgFinger05_exist, imgFinger06_exist, imgFinger07_exist, imgFinger08_exist, imgFinger09_exist, imgFinger10_exist;
        private Image imgFinger01_admin, imgFinger02_admin, imgFinger03_admin, imgFinger04_admin, imgFinger05_admin, imgFinger06_admin, imgFinger07_admin, imgFinger08_admin, imgFinger09_admin, imgFinger10_admin;
        private Label lblFpNo01, lblFpNo02, lblFpNo03, lblFpNo04, lblFpNo05, lblFpNo06, lblFpNo07, lblFpNo08, lblFpNo09, lblFpNo10;
        private StackLayout SectionDetails, btnDelete;
        private Switch swMainDoorRelay, swUserRelay, swGatewayRelay1, swGatewayRelay2;

        // nonDefinedFinger: a finger without a user (or an admin finger being moved) that this user takes on the finger tapped next.
        public FingerDetail(BrilerixUser user, Finger nonDefinedFinger)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            _user = user;
            _nonDefinedFinger = nonDefinedFinger;
            DataModel = new FingerDetailModel { User = user };
            BindingContext = DataModel;
            // Creates every control field read below; the lists built after this line would hold
            // nulls if they were built before it.
            InitializeComponent();

            FingerImagesSelected = new List<Image> { imgFinger01_selected, imgFinger02_selected, imgFinger03_selected, imgFinger04_selected, imgFinger05_selected, imgFinger06_selected, imgFinger07_selected, imgFinger08_selected, imgFinger09_selected, imgFinger10_selected };
            FingerImagesExist = new List<Image> { imgFinger01_exist, imgFinger02_exist, imgFinger03_exist, imgFinger04_exist, imgFinger05_exist, imgFinger06_exist, imgFinger07_exist, imgFinger08_exist, imgFinger09_exist, imgFinger10_exist };
            FingerImagesAdmin = new List<Image> { imgFinger01_admin, imgFinger02_admin, imgFinger03_admin, imgFinger04_admin, imgFinger05_admin, imgFinger06_admin, imgFinger07_admin, imgFinger08_admin, imgFinger09_admin, imgFinger10_admin };
            FingerButtons = new List<Grid> { btnFinger01, btnFinger02, btnFinger03, btnFinger04, btnFinger05, btnFinger06, btnFinger07, btnFinger08, btnFinger09, btnFinger10 };

            // Each finger is reset to the normal image through ChangeFingerImage, which indexes
            // the lists, so this call must follow the list setup.
            RegisterImageTapHandlers();
            // Posted after the resets, so fingers that hold a fingerprint end on the exist image.
            UpdateFingerImages();
            // The relay section stays hidden until a finger with a stored fingerprint is selected.
            SectionDetails.IsVisible = false;
            SetHelpText();
        }

        /// <summary>
        /// Sets each finger's admin marker from whether _user holds an admin fingerprint on it, and
        /// fades in the exist image where any fingerprint is stored. Fingers without one are left
        /// untouched, so a deleted finger has to be reset by its own handler.
        /// </summary>
        private void UpdateFingerImages()
        {
            for (int no = 1; no <= 10; no++)
            {
                int fingerNo = no;
                FingerImagesAdmin[no - 1].IsVisible = _user.FingerList.Any(f => f.FingerNo == fingerNo && f.IsAdmin);
                if (FingerprintsExist(no) == FingerImageType.exist)
                    ChangeFingerImage(no, FingerImageType.exist, 0);
            }
        }

        /// <summary>
        /// Returns exist when _user has any finger with this number and normal otherwise, never
        /// selected or null; callers use it to restore a finger's resting image, and 0 or -1 give
        /// normal.
        /// </summary>
        private FingerImageType? FingerprintsExist(int fingerNo)
        {
            return _user.FingerList.Any(f => f.FingerNo == fingerNo) ? FingerImageType.exist : FingerImageType.normal;
        }

        /// <summary>
        /// Handlers are attached on every appearance, and OnDisappearing removes the same ten, so
        /// returning to the page leaves one subscription each.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            this._stopTimer = false;
            this.FingerprintAssigned += FingerDetail_FingerprintAssigned;
            this.AdminRequested += FingerDetail_AdminRequested;
            this.AdminConfirmed += FingerDetail_AdminConfirmed;
            // The EnrollFingerprint event shows the step 2 text and EnrollFingerprint2 shows the
            // step 3 text.
            this.EnrollFingerprint += FingerDetail_EnrollFingerprint2;
            this.EnrollFingerprint2 += FingerDetail_EnrollFingerprint3;
            this.EnrollStart += FingerDetail_EnrollStart;
            this.EnrollSuccess += FingerDetail_EnrollSuccess;
            this.EnrollFailed += FingerDetail_EnrollFailed;
            this.EnrollCancelled += FingerDetail_EnrollCancelled;
            this.FingerprintDeleted += FingerDetail_FingerprintDeleted;
        }

        #region Enrolment and replies

        /// <summary>
        /// Posts the text to the main thread, so any of the reply handlers can call this from any
        /// thread.
        /// </summary>
        private void ShowHelp(string text)
        {
            Device.BeginInvokeOnMainThread(() => lblHelp.Text = text);
        }

        private void FingerDetail_EnrollStart(object sender, EventArgs e) => ShowHelp(StringResources.EnrollFingerprintInProgressHelp);
        private void FingerDetail_AdminRequested(object sender, EventArgs e) => ShowHelp(StringResources.EnrollAdminFPText);
        private void FingerDetail_AdminConfirmed(object sender, EventArgs e) => ShowHelp(StringResources.EnrollFingerprintInProgressHelp);
        private void FingerDetail_EnrollFingerprint2(object sender, EventArgs e) => ShowHelp(StringResources.EnrollFingerprintProgressHelpStep2);
        private void FingerDetail_EnrollFingerprint3(object sender, EventArgs e) => ShowHelp(StringResources.EnrollFingerprintProgressHelpStep3);

        /// <summary>
        /// The finger returns to its resting image within 100 ms: exist if it already held a
        /// fingerprint, otherwise normal. With no finger selected (-1), ChangeFingerImage does
        /// nothing.
        /// </summary>
        private void FingerDetail_EnrollFailed(object sender, EventArgs e)
        {
            ShowHelp(StringResources.EnrollFingerprintFailed);
            ChangeFingerImage(_selectedFingerNo, FingerprintsExist(_selectedFingerNo), 100);
        }

        private void FingerDetail_EnrollCancelled(object sender, EventArgs e)
        {
            ShowHelp(StringResources.EnrollIsCanceled);
            ChangeFingerImage(_selectedFingerNo, FingerprintsExist(_selectedFingerNo), 100);
        }

        // e.Id is the reader's id of the new fingerprint (GET_SYSTEM_STATE 13, state_ext).
        private void FingerDetail_EnrollSuccess(object sender, ResponseEventArgs e)
        {
            // Copied before posting, so the new Finger gets the number selected when the reply
            // arrived, even if another tap runs before the posted block.
            int fingerNo = _selectedFingerNo;
            Device.BeginInvokeOnMainThread(() =>
            {
                // A newly enrolled finger starts enabled, with the main door relay on and the
                // user's timer.
                Finger finger = new Finger((int)e.Id, fingerNo) { UserID = _user.Id, Enabled = true, MainDoorRelay = true, TimerID = _user.TimerId };
                finger.AddNewFingerprintTemplate((int)e.Id);
                _user.addNewFinger(finger);
                ChangeFingerImage(fingerNo, FingerImageType.exist, 100);
                // SelectFingerNo now finds the new finger and opens its relay settings; lblHelp is
                // set afterwards so the success text replaces the edit text chosen by SetHelpText.
                SelectFingerNo(fingerNo);
                lblHelp.Text = StringResources.EnrollFingerprintSuccess;
            });
        }

        private void FingerDetail_FingerprintAssigned(object sender, EventArgs e)
        {
            Finger finger = _nonDefinedFinger;
            // Both values are captured before posting, so the posted block uses the finger and
            // number that were current when the reply came in.
            int fingerNo = _selectedFingerNo;
            if (finger == null) return;
            Device.BeginInvokeOnMainThread(() =>
            {
                (DataController.Users.UserList.FirstOrDefault(u => u.FingerList.Contains(finger)) ?? DataController.Users.GenericUser)?.RemoveFinger(finger);
                finger.FingerNo = fingerNo;
                finger.UserID = _user.Id;
                finger.TimerID = _user.TimerId;
                _user.addNewFinger(finger);
                // Clearing these makes the SelectFingerNo call below take the non-assign branch;
                // since the finger now exists at fingerNo, that call opens its relay settings.
                _nonDefinedFinger = null;
                _isAssigning = false;
                // Refreshes all ten fingers, so the admin marker appears if the moved finger is an
                // admin finger.
                UpdateFingerImages();
                SelectFingerNo(fingerNo);
            });
        }

        private void FingerDetail_FingerprintDeleted(object sender, EventArgs e)
        {
            // The finger selected when the reply arrives; DeleteItem_Tapped sent the delete
            // request for it.
            Finger finger = DataModel.SelectedFinger;
            if (finger == null) return;
            Device.BeginInvokeOnMainThread(() =>
            {
                _user.RemoveFinger(finger);
                DataModel.SelectedFinger = null;
                SectionDetails.IsVisible = false;
                FingerImagesAdmin[finger.FingerNo - 1].IsVisible = false;
                ChangeFingerImage(finger.FingerNo, FingerImageType.normal, 100);
                // With the number still selected and SelectedFinger now null, the help text
                // switches to the add-fingerprint prompt, unless an assignment is pending.
                SetHelpText();
            });
        }
        #endregion

        /// <summary>
        /// Fades the exist layer and then the selected layer of one finger, since each FadeTo is
        /// awaited. The exist type leaves exist at 1 and selected at 0, the selected type gives
        /// exist 0 and selected 1, and normal or null hides both so the normal image underneath
        /// shows. For example, (3, selected, 50) fades finger 3's exist image to 0 in 50 ms, then
        /// its selected image to 1 in 50 ms. Values of 0 or below return at once.
        /// </summary>
        private void ChangeFingerImage(int fingerNo, FingerImageType? imageType, uint transitionTime = 2000)
        {
            if (fingerNo <= 0) return;

            Device.BeginInvokeOnMainThread(async () =>
            {
                Image fpNew = FingerImagesSelected[fingerNo-1];
                Image fpExist = FingerImagesExist[fingerNo-1];

                // When the opacity is NaN, it is set directly instead of faded.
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
        /// <summary>
        /// Attaches a tap to each finger grid and starts it on the normal image with no animation;
        /// no counts 1 to 10 in list order.
        /// </summary>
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
            // Returns the previously tapped finger to its resting image before the new one is
            // highlighted.
            if (_selectedFingerNo >= 0)
            {
                FingerImageType? imageType = FingerprintsExist(_selectedFingerNo);
                ChangeFingerImage(_selectedFingerNo, imageType, 100); // Back to previous
            }
            // ClassId holds "1" to "10", set per grid by CreateFingerGrid.
            int fingerNo = Convert.ToInt32(owner.ClassId);
            SelectFingerNo(fingerNo);
        }
        /// <summary>
        /// Records the tapped finger and then does one of three things. With a pending unassigned
        /// finger, it sends the assign request. With no stored finger at that number, it starts an
        /// enrolment. With a stored finger, it shows that finger's relay switches.
        /// </summary>
        private void SelectFingerNo(int fingerId)
        {
            _selectedFingerNo = fingerId;
            _fingerAnimState = 1;

            // Only the first tap with a pending finger sends the assign request; a further tap
            // while waiting clears _isAssigning. FingerprintAssigned calls back in with
            // _nonDefinedFinger already null.
            if (_nonDefinedFinger != null && _isAssigning == false)
            {
                _isAssigning = true;
                DataController.CallAssignFingeprintToUserAndFinger(_nonDefinedFinger, _user, _selectedFingerNo);
            }
            else
            {
                _isAssigning = false;
            }
            // Set before SelectedFinger changes, so switch updates that the bindings push are
            // ignored by Sw_Toggled rather than sent to the reader.
            DataModel.Init = true;
            // Finger schon angelegt?
            DataModel.SelectedFinger = DataModel.User.FingerList.FirstOrDefault(f => f.FingerNo == _selectedFingerNo);

            SectionDetails.IsVisible = (DataModel.SelectedFinger != null);

            // Finger noch nicht vorhanden
            if (_isAssigning == false && DataModel.SelectedFinger == null && _selectedFingerNo > 0)
            {
                // Over MQTT the alert is shown without awaiting it. The selection is reset to 0,
                // and the method returns before the finger is highlighted or the help text
                // changes.
                if (DataController.ReaderConnection.CommunicationTypeMqtt)
                {
                    this.DisplayAlert(StringResources.DialogWarningTitle, StringResources.FunctionNotAvailableOnMqtt, StringResources.DialogButtonOKText);

                    // Cancel | back
                    _selectedFingerNo = 0;
                    _fingerAnimState = 0;
                    return;
                }
                // Progress and the result come back through the Enroll* events handled above.
                DataController.callFingerEnroll(_user.Id, _selectedFingerNo, _user.TimerId);
            }
            ChangeFingerImage(_selectedFingerNo, FingerImageType.selected, 50);

            SetHelpText();
            if (DataModel.SelectedFinger != null)
            {
                // The handlers are detached while the switches are written, so these writes raise
                // no Sw_Toggled. Only the main door and user relay switches are written here; the
                // gateway switches take their values from their bindings. Each switch is detached
                // before it is reattached, which keeps a single subscription per switch.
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

        /// <summary>
        /// Sends a new enrolment request for the selected finger and does nothing while no finger
        /// is selected (0 or -1).
        /// </summary>
        void AddFingerprint_Tapped(object sender, EventArgs e)
        {
            if (_selectedFingerNo > 0)
            {
                DataController.callFingerEnroll(_user.Id, _selectedFingerNo, _user.TimerId);
            }
        }

        /// <summary>
        /// With nothing selected, the help asks the user to pick a finger, worded for adding or,
        /// with a pending finger, for assigning. With a finger selected, it reads edit for a stored
        /// finger, and add or assign otherwise.
        /// </summary>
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

        /// <summary>
        /// Acts only on user changes, since Init is true while SelectFingerNo loads a finger. It
        /// sends the finger's IO configuration, then keeps Enabled equal to "any of the four relays
        /// on". If all four flags read false, Enabled becomes false; CallFingerEnable is sent only
        /// when this changes Enabled. A change that leaves one relay on sends the configuration
        /// alone.
        /// </summary>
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

        /// <summary>
        /// An admin finger opens the admin delete popup, whose move confirmation leads to picking
        /// another user; any other finger asks for confirmation and sends the delete request.
        /// SelectedFinger is read without a null check, since the delete button sits in
        /// SectionDetails.
        /// </summary>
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
                    // The finger leaves _user's list only when FingerprintDeleted arrives; until
                    // then, the highlights are cleared and the finger is marked DeleteinProgress.
                    DataController.callDeleteFinger(DataModel.SelectedFinger);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        FingerImagesSelected.ForEach ((i) => i.Opacity = 0);
                    });

                    this.DataModel.SelectedFinger.DeleteinProgress = true;
                }
            }
        }

        private void AdminFingerDelete_MoveConfirmed(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The popup gets the admin finger, and the user picked in it arrives through
                // SelectUserDlg_UserSelected.
                UserSelectPopup popup = new UserSelectPopup(DataModel.SelectedFinger);
                popup.UserSelected += SelectUserDlg_UserSelected;
                PopupNavigation.Instance.PushAsync(popup, true);
            });
        }

        private void SelectUserDlg_UserSelected(object sender, EventArgs e)
        {
            if (sender != null)
            {
                // The picked user is passed as sender; a null sender leaves _selectedUser
                // unchanged.
                _selectedUser = (BrilerixUser)sender;
            }
        }
        #endregion

        #region UI

        /// <summary>
        /// Builds the page in code from top to bottom: toolbar, help label, a row of ten finger
        /// grids, the relay and delete section, and the footer. Fingers 1–5 use hand images 01–05,
        /// and fingers 6–10 reuse 05 down to 01 mirrored.
        /// </summary>
        private void InitializeComponent()
        {
            BackgroundImageSource = "background9";

            var root = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };
            CompressedLayout.SetIsHeadless(root, true);

            toolbar = new CustomToolbar();
            toolbar.SetValue(CustomToolbar.TitleProperty, "");
            toolbar.SetValue(CustomToolbar.ImageProperty, "people_small");
            toolbar.SetValue(CustomToolbar.ModeOkCancelProperty, false);
            root.Children.Add(toolbar);

            var helpLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(30, 0, 30, 0)
            };
            lblHelp = new Label
            {
                Text = StringResources.AddFingerprintHelpLongText,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex("#F0F0F0"),
                Margin = new Thickness(0, 0, 10, 0)
            };
            helpLayout.Children.Add(lblHelp);
            root.Children.Add(helpLayout);

            var fingers = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 300,
                VerticalOptions = LayoutOptions.Start,
                Spacing = 0,
                Margin = new Thickness(0, 30, 0, 0)
            };

            btnFinger01 = CreateFingerGrid("1", "01", false, null, new Thickness(-4, 50, 0, 0), new Thickness(-4, 60, 0, 0),
                out imgFinger01, out imgFinger01_selected, out imgFinger01_exist, out lblFpNo01, out imgFinger01_admin);
            fingers.Children.Add(btnFinger01);

            btnFinger02 = CreateFingerGrid("2", "02", false, null, new Thickness(0, 10, 0, 0), new Thickness(-2, 18, 0, 0),
                out imgFinger02, out imgFinger02_selected, out imgFinger02_exist, out lblFpNo02, out imgFinger02_admin);
            fingers.Children.Add(btnFinger02);

            btnFinger03 = CreateFingerGrid("3", "03", false, null, new Thickness(10, 0, 0, 0), new Thickness(1, 5, 0, 0),
                out imgFinger03, out imgFinger03_selected, out imgFinger03_exist, out lblFpNo03, out imgFinger03_admin);
            fingers.Children.Add(btnFinger03);

            btnFinger04 = CreateFingerGrid("4", "04", false, "1", new Thickness(12, 15, 0, 0), new Thickness(3, 28, 0, 0),
                out imgFinger04, out imgFinger04_selected, out imgFinger04_exist, out lblFpNo04, out imgFinger04_admin);
            fingers.Children.Add(btnFinger04);

            btnFinger05 = CreateFingerGrid("5", "05", false, "5", new Thickness(12, 110, 0, 0), new Thickness(4, 120, 0, 0),
                out imgFinger05, out imgFinger05_selected, out imgFinger05_exist, out lblFpNo05, out imgFinger05_admin);
            fingers.Children.Add(btnFinger05);

            btnFinger06 = CreateFingerGrid("6", "05", true, "5", new Thickness(-12, 110, 0, 0), new Thickness(-4, 120, 0, 0),
                out imgFinger06, out imgFinger06_selected, out imgFinger06_exist, out lblFpNo06, out imgFinger06_admin);
            fingers.Children.Add(btnFinger06);

            btnFinger07 = CreateFingerGrid("7", "04", true, "1", new Thickness(-12, 15, 0, 0), new Thickness(-10, 28, 0, 0),
                out imgFinger07, out imgFinger07_selected, out imgFinger07_exist, out lblFpNo07, out imgFinger07_admin);
            fingers.Children.Add(btnFinger07);

            btnFinger08 = CreateFingerGrid("8", "03", true, null, new Thickness(-10, 0, 0, 0), new Thickness(-14, 3, 0, 0),
                out imgFinger08, out imgFinger08_selected, out imgFinger08_exist, out lblFpNo08, out imgFinger08_admin);
            fingers.Children.Add(btnFinger08);

            btnFinger09 = CreateFingerGrid("9", "02", true, null, new Thickness(0, 10, 0, 0), new Thickness(2, 18, 0, 0),
                out imgFinger09, out imgFinger09_selected, out imgFinger09_exist, out lblFpNo09, out imgFinger09_admin);
            fingers.Children.Add(btnFinger09);

            btnFinger10 = CreateFingerGrid("10", "01", true, null, new Thickness(4, 50, 0, 0), new Thickness(4, 60, 0, 0),
                out imgFinger10, out imgFinger10_selected, out imgFinger10_exist, out lblFpNo10, out imgFinger10_admin);
            fingers.Children.Add(btnFinger10);

            root.Children.Add(fingers);

            SectionDetails = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(40, 10, 40, 20),
                Spacing = 5
            };

            var mainDoorRelayRow = CreateRelayRow(new Label { Text = StringResources.MainDoorRelayText }, "SelectedFinger.MainDoorRelay", out swMainDoorRelay);
            SectionDetails.Children.Add(mainDoorRelayRow);

            var userRelayRow = CreateRelayRow(new Label { Text = StringResources.SecondRelayText }, "SelectedFinger.UserRelay", out swUserRelay);
            userRelayRow.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasSecondRelay", source: DataController.SystemSettings));
            SectionDetails.Children.Add(userRelayRow);

            var gatewayRelay1Label = new Label();
            gatewayRelay1Label.SetBinding(Label.TextProperty, new Binding("ConnectedDoorDevice.GatewayRelay1Name", source: DataController.ReaderConnection));
            var gatewayRelay1Row = CreateRelayRow(gatewayRelay1Label, "SelectedFinger.GatewayRelay1", out swGatewayRelay1);
            gatewayRelay1Row.SetBinding(VisualElement.IsVisibleProperty, new Binding("GatewayAvailable", source: DataController.SystemSettings));
            SectionDetails.Children.Add(gatewayRelay1Row);

            var gatewayRelay2Label = new Label();
            gatewayRelay2Label.SetBinding(Label.TextProperty, new Binding("ConnectedDoorDevice.GatewayRelay2Name", source: DataController.ReaderConnection));
            var gatewayRelay2Row = CreateRelayRow(gatewayRelay2Label, "SelectedFinger.GatewayRelay2", out swGatewayRelay2);
            gatewayRelay2Row.SetBinding(VisualElement.IsVisibleProperty, new Binding("GatewayAvailable", source: DataController.SystemSettings));
            SectionDetails.Children.Add(gatewayRelay2Row);

            btnDelete = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(5, 10, 5, 10),
                Spacing = 5
            };
            var deleteTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            deleteTap.Tapped += DeleteItem_Tapped;
            btnDelete.GestureRecognizers.Add(deleteTap);
            btnDelete.Children.Add(new Image { Source = "basket", WidthRequest = 25 });
            btnDelete.Children.Add(new Label
            {
                Text = StringResources.DeleteFingerprint,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.White
            });
            SectionDetails.Children.Add(btnDelete);

            root.Children.Add(SectionDetails);

            root.Children.Add(new CustomFooter { VerticalOptions = LayoutOptions.EndAndExpand });

            Content = root;
        }

        /// <summary>
        /// Builds one finger button. ClassId carries the finger number that OnFingerTap parses. The
        /// five children share the grid's single cell, and later children draw on top: normal,
        /// selected, exist, number label, admin marker.
        /// </summary>
        private static Grid CreateFingerGrid(string classId, string handNumber, bool mirrored, string imageClassId,
            Thickness numberMargin, Thickness adminMargin,
            out Image normal, out Image selected, out Image exist, out Label number, out Image admin)
        {
            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ClassId = classId
            };

            normal = CreateHandImage("hand_normal_" + handNumber, mirrored, null);
            selected = CreateHandImage("hand_selected_" + handNumber, mirrored, imageClassId);
            exist = CreateHandImage("hand_exist_" + handNumber, mirrored, imageClassId);

            number = new Label
            {
                IsVisible = false,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.FromHex("#D0D0D0"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Margin = numberMargin
            };

            // The admin marker starts visible; UpdateFingerImages then sets its visibility for
            // each finger.
            admin = new Image
            {
                Source = "admin_small",
                Opacity = 0.9,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = 18,
                Margin = adminMargin
            };

            grid.Children.Add(normal);
            grid.Children.Add(selected);
            grid.Children.Add(exist);
            grid.Children.Add(number);
            grid.Children.Add(admin);
            return grid;
        }

        /// <summary>
        /// ScaleX of -1 mirrors the image horizontally for the second hand; ClassId is set only
        /// when one is given.
        /// </summary>
        private static Image CreateHandImage(string source, bool mirrored, string classId)
        {
            var image = new Image
            {
                Source = source,
                Aspect = Aspect.Fill,
                Margin = new Thickness(0, 30, 0, 0)
            };
            if (mirrored)
                image.ScaleX = -1;
            if (classId != null)
                image.ClassId = classId;
            return image;
        }

        /// <summary>
        /// Builds one relay row with a label and a switch, both bound to relayPath on DataModel.
        /// The label is white, and its two data triggers light it when the relay reads True and
        /// grey it when it reads False.
        /// </summary>
        private StackLayout CreateRelayRow(Label label, string relayPath, out Switch relaySwitch)
        {
            var row = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(5, 5, 5, 0),
                Spacing = 5
            };

            label.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            label.TextColor = Color.White;
            label.Triggers.Add(CreateRelayTrigger(relayPath, "True", Color.FromHex("#F3F3F3")));
            label.Triggers.Add(CreateRelayTrigger(relayPath, "False", Color.FromHex("#808080")));
            row.Children.Add(label);

            relaySwitch = new Switch();
            relaySwitch.SetBinding(Switch.IsToggledProperty, new Binding(relayPath));
            // Attached once here; SelectFingerNo detaches and reattaches it around its own writes.
            relaySwitch.Toggled += Sw_Toggled;
            relaySwitch.HorizontalOptions = LayoutOptions.EndAndExpand;
            row.Children.Add(relaySwitch);

            return row;
        }

        /// <summary>
        /// The trigger applies textColor to the label while the bound value matches value.
        /// </summary>
        private static DataTrigger CreateRelayTrigger(string relayPath, string value, Color textColor)
        {
            var trigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding(relayPath),
                Value = value
            };
            trigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = textColor });
            return trigger;
        }
        #endregion
    }
}
