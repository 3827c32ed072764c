using Xamarin.Forms;
using XF_BrileRix.Controls;
using XF_BrileRix.Resources;

namespace XF_BrileRix.Views
{
    public partial class FingerDetail : AdminContentPage
    {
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
            relaySwitch.Toggled += Sw_Toggled;
            relaySwitch.HorizontalOptions = LayoutOptions.EndAndExpand;
            row.Children.Add(relaySwitch);

            return row;
        }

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
    }
}
