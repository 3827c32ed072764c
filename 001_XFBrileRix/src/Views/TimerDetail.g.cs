using Xamarin.Forms;
using XF_BrileRix.Resources;

namespace XF_BrileRix.Views {
    
    
    public partial class TimerDetail : AdminContentPage {
        
        private void InitializeComponent() {
            IValueConverter CreateInverseBool() =>
                (IValueConverter)((Xamarin.Forms.Xaml.IMarkupExtension)new XF_BrileRix.Common.InverseBool()).ProvideValue(null);

            DataTrigger CreateLabelTrigger(Binding binding, string value, params Setter[] setters) {
                var trigger = new DataTrigger(typeof(Label)) { Binding = binding, Value = value };
                foreach (var setter in setters)
                    trigger.Setters.Add(setter);
                return trigger;
            }

            BoxView CreateSeparator() {
                var separator = new BoxView {
                    HeightRequest = 1d,
                    Margin = new Thickness(0d),
                    BackgroundColor = Color.FromHex("#1BFFFFFF"),
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetRow(separator, 1);
                return separator;
            }

            double largeSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
            double mediumSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            Color textEnabled = Color.FromHex("#F3F3F3");
            Color textDisabled = Color.FromHex("#808080");

            BackgroundImageSource = "background9";

            var root = new StackLayout {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0d
            };
            CompressedLayout.SetIsHeadless(root, true);

            // Toolbar
            MC_ToolBar = new XF_BrileRix.Controls.CustomToolbar();
            MC_ToolBar.SetValue(XF_BrileRix.Controls.CustomToolbar.TitleProperty, "");
            MC_ToolBar.SetValue(XF_BrileRix.Controls.CustomToolbar.ImageProperty, "title_user_small");
            MC_ToolBar.SetValue(XF_BrileRix.Controls.CustomToolbar.ModeOkCancelProperty, true);
            MC_ToolBar.DoneTapped += CustomToolbar_DoneTapped;
            MC_ToolBar.CancelTapped += CustomToolbar_CancelTapped;
            root.Children.Add(MC_ToolBar);

            // LED timer header
            SectionDetailsLED = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(10d, 0d, 10d, 20d),
                Spacing = 10d
            };
            SectionDetailsLED.SetBinding(VisualElement.IsVisibleProperty, new Binding("DoorLED"));
            SectionDetailsLED.Children.Add(new Image { Source = "light", WidthRequest = 25d, HeightRequest = 25d });
            SectionDetailsLED.Children.Add(new Label {
                Text = StringResources.LEDTimerNameLabel,
                FontSize = 23d,
                TextColor = Color.FromHex("#E0FFFFFF"),
                WidthRequest = 200d
            });
            root.Children.Add(SectionDetailsLED);

            // Free entrance header
            var freePassHeader = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(10d, 0d, 10d, 20d),
                Spacing = 0d
            };
            freePassHeader.SetBinding(VisualElement.IsVisibleProperty, new Binding("FreePass"));
            freePassHeader.Children.Add(new Label {
                Text = StringResources.FreeEntranceButton,
                FontSize = 23d,
                TextColor = Color.FromHex("#E0FFFFFF")
            });
            root.Children.Add(freePassHeader);

            // Enabled row (LED timers)
            var enabledRow = new StackLayout {
                Margin = new Thickness(20d, 15d, 10d, 15d),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 2d
            };
            enabledRow.SetBinding(VisualElement.IsVisibleProperty, new Binding("DoorLED"));
            var enabledLabel = new Label {
                Text = StringResources.EnabledLabel,
                FontSize = largeSize,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            enabledLabel.Triggers.Add(CreateLabelTrigger(new Binding("Enabled"), "True",
                new Setter { Property = Label.TextColorProperty, Value = textEnabled },
                new Setter { Property = Label.TextProperty, Value = StringResources.EnabledLabel }));
            enabledLabel.Triggers.Add(CreateLabelTrigger(new Binding("Enabled"), "False",
                new Setter { Property = Label.TextColorProperty, Value = textDisabled },
                new Setter { Property = Label.TextProperty, Value = StringResources.DisabledLabel }));
            enabledRow.Children.Add(enabledLabel);
            var enabledSwitch = new Switch {
                Margin = new Thickness(15d, 0d, 3d, 0d),
                HorizontalOptions = LayoutOptions.End
            };
            enabledSwitch.SetBinding(Switch.IsToggledProperty, new Binding("Enabled"));
            enabledRow.Children.Add(enabledSwitch);
            root.Children.Add(enabledRow);

            // Name and switches row
            var nameRow = new StackLayout {
                Margin = new Thickness(3d, 3d, 2d, 3d),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0d
            };

            var namePanel = new StackLayout { Margin = new Thickness(5d, 0d, 0d, 0d) };
            namePanel.SetBinding(VisualElement.IsVisibleProperty, new Binding("DoorLED", converter: CreateInverseBool()));

            var nameCaption = new Label {
                Text = StringResources.TimerNamePlaceholderText,
                FontSize = 14d,
                TextColor = Color.FromHex("#E0E0E0"),
                Margin = new Thickness(0d, 0d, 0d, 0d)
            };
            nameCaption.SetBinding(VisualElement.IsVisibleProperty, new Binding("FreePass", converter: CreateInverseBool()));
            namePanel.Children.Add(nameCaption);

            var nameEntry = new CustomEntry {
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Entry)),
                Placeholder = StringResources.TimerNamePlaceholderText,
                PlaceholderColor = Color.FromHex("#606060"),
                Opacity = 0.9,
                WidthRequest = 180d,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#22AAAAAA"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                MaxLength = 16
            };
            nameEntry.SetBinding(Entry.TextProperty, new Binding("Name"));
            nameEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("FreePass", converter: CreateInverseBool()));
            nameEntry.TextChanged += TimeNameEntry_OnTextChanged;
            namePanel.Children.Add(nameEntry);

            var deletePanel = new StackLayout();
            var deleteTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            deleteTap.Tapped += DeleteTimer_Tapped;
            deletePanel.GestureRecognizers.Add(deleteTap);
            deletePanel.Children.Add(new Image {
                Source = "basket",
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 40d,
                HeightRequest = 40d,
                Margin = new Thickness(10d, 0d, 0d, 10d)
            });
            namePanel.Children.Add(deletePanel);
            nameRow.Children.Add(namePanel);

            var switchesPanel = new StackLayout {
                Margin = new Thickness(0d, 0d, 0d, 0d),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Start
            };

            var layoutSwitchEnabled = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End,
                Padding = new Thickness(10d, 10d, 10d, 0d),
                Spacing = 0d
            };
            layoutSwitchEnabled.SetBinding(VisualElement.IsVisibleProperty, new Binding("DoorLED", converter: CreateInverseBool()));
            lblSwitchEnabled = new Label {
                Text = StringResources.EnabledLabel,
                FontSize = 17d,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.End,
                Margin = new Thickness(0d, 0d, 5d, 0d)
            };
            lblSwitchEnabled.Triggers.Add(CreateLabelTrigger(new Binding("Enabled"), "True",
                new Setter { Property = Label.TextColorProperty, Value = textEnabled },
                new Setter { Property = Label.TextProperty, Value = StringResources.EnabledLabel }));
            lblSwitchEnabled.Triggers.Add(CreateLabelTrigger(new Binding("Enabled"), "False",
                new Setter { Property = Label.TextColorProperty, Value = textDisabled },
                new Setter { Property = Label.TextProperty, Value = StringResources.DisabledLabel }));
            layoutSwitchEnabled.Children.Add(lblSwitchEnabled);
            swEnabled = new Switch { HorizontalOptions = LayoutOptions.End };
            swEnabled.SetBinding(Switch.IsToggledProperty, new Binding("Enabled"));
            layoutSwitchEnabled.Children.Add(swEnabled);
            switchesPanel.Children.Add(layoutSwitchEnabled);

            layoutSwitchRepeat = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End,
                Padding = new Thickness(10d, 10d, 10d, 10d),
                Spacing = 0d
            };
            lblSwitchRepeat = new Label {
                Text = StringResources.TimerRepeatableLabel,
                FontSize = 17d,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.End,
                Margin = new Thickness(0d, 0d, 5d, 0d)
            };
            lblSwitchRepeat.Triggers.Add(CreateLabelTrigger(new Binding("Repeatable"), "True",
                new Setter { Property = Label.TextColorProperty, Value = textEnabled }));
            lblSwitchRepeat.Triggers.Add(CreateLabelTrigger(new Binding("Repeatable"), "False",
                new Setter { Property = Label.TextColorProperty, Value = textDisabled }));
            layoutSwitchRepeat.Children.Add(lblSwitchRepeat);
            swRepeat = new Switch { HorizontalOptions = LayoutOptions.End };
            swRepeat.SetBinding(Switch.IsToggledProperty, new Binding("Repeatable"));
            swRepeat.Toggled += swRepeat_Toggled;
            layoutSwitchRepeat.Children.Add(swRepeat);
            switchesPanel.Children.Add(layoutSwitchRepeat);

            nameRow.Children.Add(switchesPanel);
            root.Children.Add(nameRow);

            root.Children.Add(CreateSeparator());

            // Start row
            var startRow = new StackLayout {
                Margin = new Thickness(20d, 15d, 10d, 15d),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 2d
            };
            var startTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            startTap.Tapped += ChangeTimerStart_Tapped;
            startRow.GestureRecognizers.Add(startTap);

            var startLabel = new Label {
                Text = StringResources.TimerStartLabel,
                FontSize = largeSize,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            startLabel.Triggers.Add(CreateLabelTrigger(new Binding("Automatic"), "True",
                new Setter { Property = Label.TextColorProperty, Value = textDisabled }));
            startLabel.Triggers.Add(CreateLabelTrigger(new Binding("Automatic"), "False",
                new Setter { Property = Label.TextColorProperty, Value = Color.White }));
            startRow.Children.Add(startLabel);

            var startDateLabel = new Label {
                FontSize = largeSize,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            startDateLabel.SetBinding(Label.TextProperty, new Binding("StartInterval", stringFormat: "{0:dd.MM.}"));
            startDateLabel.Triggers.Add(CreateLabelTrigger(new Binding("Repeatable"), "True",
                new Setter { Property = VisualElement.IsVisibleProperty, Value = false }));
            startDateLabel.Triggers.Add(CreateLabelTrigger(new Binding("Repeatable"), "False",
                new Setter { Property = VisualElement.IsVisibleProperty, Value = true }));
            startRow.Children.Add(startDateLabel);

            var startTimeLabel = new Label {
                FontSize = largeSize,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.End
            };
            startTimeLabel.SetBinding(Label.TextProperty, new Binding("StartInterval", stringFormat: "{0:HH:mm}"));
            startTimeLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Automatic", converter: CreateInverseBool()));
            startRow.Children.Add(startTimeLabel);

            var startTimeAutomaticLabel = new Label {
                FontSize = largeSize,
                TextColor = textDisabled,
                HorizontalOptions = LayoutOptions.End,
                Padding = new Thickness(0d, 0d, 20d, 0d)
            };
            startTimeAutomaticLabel.SetBinding(Label.TextProperty, new Binding("StartInterval", stringFormat: "{0:HH:mm}"));
            startTimeAutomaticLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Automatic"));
            startRow.Children.Add(startTimeAutomaticLabel);

            tpStartDate = new DatePicker { Format = "dd.MM.", IsVisible = false };
            tpStartDate.SetBinding(DatePicker.DateProperty, new Binding("StartDate"));
            tpStartDate.PropertyChanged += tpStartDate_PropertyChanged;
            startRow.Children.Add(tpStartDate);

            tpStartTime = new TimePicker { Format = "HH:mm", IsVisible = false };
            tpStartTime.SetBinding(TimePicker.TimeProperty, new Binding("StartTime"));
            startRow.Children.Add(tpStartTime);

            var startArrow = new Image {
                Source = "arrow_right",
                WidthRequest = 15d,
                HeightRequest = 15d,
                Margin = new Thickness(15d, 0d, 3d, 0d),
                HorizontalOptions = LayoutOptions.End
            };
            startArrow.SetBinding(VisualElement.IsVisibleProperty, new Binding("Automatic", converter: CreateInverseBool()));
            startRow.Children.Add(startArrow);
            root.Children.Add(startRow);

            root.Children.Add(CreateSeparator());

            // End row
            var endRow = new StackLayout {
                Margin = new Thickness(20d, 15d, 10d, 15d),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 2d
            };
            var endTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            endTap.Tapped += ChangeTimerEnd_Tapped;
            endRow.GestureRecognizers.Add(endTap);

            var endLabel = new Label {
                Text = StringResources.TimerEndLabel,
                FontSize = largeSize,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            endLabel.Triggers.Add(CreateLabelTrigger(new Binding("Automatic"), "True",
                new Setter { Property = Label.TextColorProperty, Value = textDisabled }));
            endLabel.Triggers.Add(CreateLabelTrigger(new Binding("Automatic"), "False",
                new Setter { Property = Label.TextColorProperty, Value = Color.White }));
            endRow.Children.Add(endLabel);

            var endDateLabel = new Label {
                FontSize = largeSize,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            endDateLabel.SetBinding(Label.TextProperty, new Binding("EndInterval", stringFormat: "{0:dd.MM.}"));
            endDateLabel.Triggers.Add(CreateLabelTrigger(new Binding("Repeatable"), "True",
                new Setter { Property = VisualElement.IsVisibleProperty, Value = false }));
            endDateLabel.Triggers.Add(CreateLabelTrigger(new Binding("Repeatable"), "False",
                new Setter { Property = VisualElement.IsVisibleProperty, Value = true }));
            endRow.Children.Add(endDateLabel);

            var endTimeLabel = new Label {
                FontSize = largeSize,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.End
            };
            endTimeLabel.SetBinding(Label.TextProperty, new Binding("EndInterval", stringFormat: "{0:HH:mm}"));
            endTimeLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Automatic", converter: CreateInverseBool()));
            endRow.Children.Add(endTimeLabel);

            var endTimeAutomaticLabel = new Label {
                FontSize = largeSize,
                TextColor = textDisabled,
                HorizontalOptions = LayoutOptions.End,
                Padding = new Thickness(0d, 0d, 20d, 0d)
            };
            endTimeAutomaticLabel.SetBinding(Label.TextProperty, new Binding("EndInterval", stringFormat: "{0:HH:mm}"));
            endTimeAutomaticLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Automatic"));
            endRow.Children.Add(endTimeAutomaticLabel);

            tpEndDate = new DatePicker { Format = "dd.MM.", IsVisible = false };
            tpEndDate.SetBinding(DatePicker.DateProperty, new Binding("EndDate"));
            tpEndDate.PropertyChanged += tpEndDate_PropertyChanged;
            endRow.Children.Add(tpEndDate);

            tpEndTime = new TimePicker { Format = "HH:mm", IsVisible = false };
            tpEndTime.SetBinding(TimePicker.TimeProperty, new Binding("EndTime"));
            endRow.Children.Add(tpEndTime);

            var endArrow = new Image {
                Source = "arrow_right",
                WidthRequest = 15d,
                HeightRequest = 15d,
                Margin = new Thickness(15d, 0d, 3d, 0d),
                HorizontalOptions = LayoutOptions.End
            };
            endArrow.SetBinding(VisualElement.IsVisibleProperty, new Binding("Automatic", converter: CreateInverseBool()));
            endRow.Children.Add(endArrow);
            root.Children.Add(endRow);

            root.Children.Add(CreateSeparator());

            // Automatic row
            var automaticRow = new StackLayout {
                Margin = new Thickness(20d, 15d, 10d, 15d),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 2d
            };
            automaticRow.SetBinding(VisualElement.IsVisibleProperty, new Binding("AutomaticAvailable"));
            var automaticLabel = new Label {
                Text = StringResources.TimerAutomatic,
                FontSize = largeSize,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            automaticLabel.Triggers.Add(CreateLabelTrigger(new Binding("Automatic"), "True",
                new Setter { Property = Label.TextColorProperty, Value = textEnabled }));
            automaticLabel.Triggers.Add(CreateLabelTrigger(new Binding("Automatic"), "False",
                new Setter { Property = Label.TextColorProperty, Value = textDisabled }));
            automaticRow.Children.Add(automaticLabel);
            var automaticSwitch = new Switch {
                Margin = new Thickness(15d, 0d, 3d, 0d),
                HorizontalOptions = LayoutOptions.End
            };
            automaticSwitch.SetBinding(Switch.IsToggledProperty, new Binding("Automatic"));
            automaticRow.Children.Add(automaticSwitch);
            root.Children.Add(automaticRow);

            var automaticDescriptionRow = new StackLayout {
                Margin = new Thickness(20d, 15d, 10d, 15d),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Spacing = 2d
            };
            automaticDescriptionRow.SetBinding(VisualElement.IsVisibleProperty, new Binding("AutomaticAvailable"));
            var automaticDescription = new Label {
                Text = StringResources.TimerAutomaticDescription,
                FontSize = 20d,
                TextColor = Color.FromHex("#B0B0B0"),
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            automaticDescription.SetBinding(VisualElement.IsVisibleProperty, new Binding("Automatic"));
            automaticDescriptionRow.Children.Add(automaticDescription);
            root.Children.Add(automaticDescriptionRow);

            // Days of week
            layoutDaysOfWeek = new StackLayout {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(10d, 5d, 10d, 10d),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 5d,
                VerticalOptions = LayoutOptions.Start
            };
            layoutDaysOfWeek.Children.Add(new Label {
                Text = StringResources.DaysOfWeekLabel,
                FontSize = 20d,
                TextColor = Color.FromHex("#B0F0F0F0"),
                HorizontalOptions = LayoutOptions.StartAndExpand
            });

            var daysGrid = new Grid {
                ColumnSpacing = 2d,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            for (int column = 0; column < 7; column++)
                daysGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1d, GridUnitType.Star) });

            Button CreateDayButton(string text, int day) {
                var button = new Button {
                    Text = text,
                    Padding = new Thickness(0d),
                    BorderWidth = 1d,
                    BorderColor = Color.FromHex("#20909090"),
                    CornerRadius = 0
                };
                Grid.SetColumn(button, day);
                button.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BackgroundColorDay" + day));
                button.SetBinding(Button.TextColorProperty, new Binding("ColorDay" + day));
                button.Clicked += WeekDayButton_Clicked;
                daysGrid.Children.Add(button);
                return button;
            }

            btnMonday = CreateDayButton("MON", 0);
            btnTuesday = CreateDayButton("TUE", 1);
            btnWednesday = CreateDayButton("WED", 2);
            btnThursday = CreateDayButton("THU", 3);
            btnFriday = CreateDayButton("FRI", 4);
            btnSaturday = CreateDayButton("SAT", 5);
            btnSunday = CreateDayButton("SUN", 6);
            btnSunday.Margin = new Thickness(0d);

            layoutDaysOfWeek.Children.Add(daysGrid);
            root.Children.Add(layoutDaysOfWeek);

            // Details section
            SectionDetails = new StackLayout {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Spacing = 15d,
                Margin = new Thickness(40d, 10d, 40d, 0d)
            };
            SectionDetails.SetBinding(VisualElement.IsVisibleProperty, new Binding("DoorLED", converter: CreateInverseBool()));

            var userPanel = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(5d, 5d, 5d, 0d),
                Spacing = 5d
            };
            lblSwUser = new Label {
                Text = StringResources.AdminMenuUsers,
                FontSize = mediumSize,
                TextColor = Color.White
            };
            lblSwUser.Triggers.Add(CreateLabelTrigger(new Binding("UserCount", source: DataController.Users), "0",
                new Setter { Property = Label.TextColorProperty, Value = textDisabled }));
            userPanel.Children.Add(lblSwUser);
            swUser = new Switch { HorizontalOptions = LayoutOptions.EndAndExpand };
            swUser.SetBinding(Switch.IsToggledProperty, new Binding("UserAuthenticaton"));
            swUser.Toggled += swUser_Toggled;
            userPanel.Children.Add(swUser);
            SectionDetails.Children.Add(userPanel);

            var ledPanel = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(5d, 5d, 5d, 0d),
                Spacing = 5d
            };
            ledPanel.SetBinding(VisualElement.IsVisibleProperty, new Binding("DoorLED"));
            lblSwLed = new Label {
                Text = StringResources.LedLights,
                FontSize = mediumSize,
                TextColor = Color.White
            };
            ledPanel.Children.Add(lblSwLed);
            swLed = new Switch {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                IsEnabled = false
            };
            swLed.SetBinding(Switch.IsToggledProperty, new Binding("DoorLED"));
            swLed.Toggled += swLed_Toggled;
            ledPanel.Children.Add(swLed);
            SectionDetails.Children.Add(ledPanel);

            panelMainFreePass = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(5d, 5d, 5d, 0d),
                Spacing = 5d
            };
            panelMainFreePass.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("FreeEntranceTimerAvailable", source: DataController.SystemSettings));
            panelMainFreePass.Children.Add(new Label {
                Text = StringResources.MainDoorFreePassLabel,
                FontSize = mediumSize,
                TextColor = Color.White
            });
            swMainFreePass = new Switch { HorizontalOptions = LayoutOptions.EndAndExpand };
            swMainFreePass.SetBinding(Switch.IsToggledProperty, new Binding("FreePass"));
            swMainFreePass.Toggled += swMainFreePass_Toggled;
            panelMainFreePass.Children.Add(swMainFreePass);
            SectionDetails.Children.Add(panelMainFreePass);

            var customRelayPanel = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(5d, 5d, 5d, 0d),
                Spacing = 5d,
                IsVisible = false
            };
            lblSecondRelay = new Label {
                Text = StringResources.SecondRelayText,
                FontSize = mediumSize,
                TextColor = Color.White
            };
            customRelayPanel.Children.Add(lblSecondRelay);
            swCustomRelay = new Switch { HorizontalOptions = LayoutOptions.EndAndExpand };
            swCustomRelay.SetBinding(Switch.IsToggledProperty, new Binding("CustomRelay"));
            swCustomRelay.Toggled += swCustomRelay_Toggled;
            customRelayPanel.Children.Add(swCustomRelay);
            SectionDetails.Children.Add(customRelayPanel);

            root.Children.Add(SectionDetails);

            // Assigned users section
            SectionTimers = new StackLayout {
                Margin = new Thickness(0d, 0d, 0d, 0d),
                Padding = new Thickness(7d, 1d, 7d, 1d),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Spacing = 30d,
                HeightRequest = 56d,
                BackgroundColor = Color.FromHex("#40DDDDDD"),
                Opacity = 0.95
            };
            SectionTimers.SetBinding(VisualElement.IsVisibleProperty, new Binding("UserAuthenticaton"));
            var timersTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            timersTap.Tapped += SectionTimers_Tapped;
            SectionTimers.GestureRecognizers.Add(timersTap);

            var usersButton = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 15d
            };
            usersButton.Children.Add(new Image {
                Source = "people_small",
                HeightRequest = 40d,
                HorizontalOptions = LayoutOptions.Start
            });

            var usersCaption = new StackLayout { Orientation = StackOrientation.Horizontal };
            usersCaption.Children.Add(new Label {
                Text = StringResources.TimerAssignedUsersButtonLabel,
                FontSize = mediumSize,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            var attachedUsersLabel = new Label {
                TextColor = Color.FromHex("#F0F0F0"),
                FontSize = 20d,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            attachedUsersLabel.SetBinding(Label.TextProperty, new Binding("AttachedUsers", stringFormat: "{0:(0)}"));
            attachedUsersLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("UserAuthenticaton"));
            usersCaption.Children.Add(attachedUsersLabel);
            usersButton.Children.Add(usersCaption);

            usersButton.Children.Add(new Image {
                Source = "arrow_right",
                WidthRequest = 15d,
                HeightRequest = 15d,
                HorizontalOptions = LayoutOptions.EndAndExpand
            });
            SectionTimers.Children.Add(usersButton);
            root.Children.Add(SectionTimers);

            root.Children.Add(new XF_BrileRix.Controls.CustomFooter());

            Content = root;
        }
    }
}
