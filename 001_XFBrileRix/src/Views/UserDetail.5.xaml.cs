using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace XF_BrileRix.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UserDetail : AdminContentPage
	{
		private static ViewCell CreateDeviceItemCell()
		{
			var grid = new Grid
			{
				Margin = new Thickness(4),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HeightRequest = 45
			};
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(63) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });

			var iconLayout = new AbsoluteLayout
			{
				HorizontalOptions = LayoutOptions.Start,
				HeightRequest = 36,
				WidthRequest = 41,
				Padding = new Thickness(0, 0, 0, 3)
			};
			Grid.SetColumn(iconLayout, 0);

			var icon = new Image
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				WidthRequest = 40,
				HeightRequest = 40,
				Margin = new Thickness(0, 5, 5, 0)
			};
			icon.SetBinding(Image.SourceProperty, "IconSource");
			iconLayout.Children.Add(icon);

			var disabledMarker = new Image
			{
				Source = ImageSource.FromFile("disabled"),
				Margin = new Thickness(2, 0, 0, 0)
			};
			disabledMarker.SetBinding(VisualElement.IsVisibleProperty, "IsDisabled");
			AbsoluteLayout.SetLayoutFlags(disabledMarker, AbsoluteLayoutFlags.PositionProportional);
			AbsoluteLayout.SetLayoutBounds(disabledMarker, new Rectangle(0.99, 0.1, 18, 18));
			iconLayout.Children.Add(disabledMarker);
			grid.Children.Add(iconLayout);

			var textStack = new StackLayout
			{
				Margin = new Thickness(8, 0, 2, 0),
				Orientation = StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Spacing = 0
			};
			Grid.SetColumn(textStack, 1);

			var typeLabel = new Label
			{
				FontSize = 20,
				TextColor = Color.White,
				Margin = new Thickness(0)
			};
			typeLabel.SetBinding(Label.TextProperty, "PhoneTypeDisplayName");
			textStack.Children.Add(typeLabel);

			var nameLabel = new Label
			{
				FontSize = 16,
				TextColor = Color.FromRgb(176, 176, 176),
				Margin = new Thickness(0)
			};
			nameLabel.SetBinding(Label.TextProperty, "DisplayName");
			textStack.Children.Add(nameLabel);
			grid.Children.Add(textStack);

			var arrow = new Image
			{
				Source = ImageSource.FromFile("arrow_right"),
				WidthRequest = 20,
				HeightRequest = 20,
				Margin = new Thickness(5, 0, 3, 0),
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			Grid.SetColumn(arrow, 2);
			grid.Children.Add(arrow);

			return new ViewCell { View = grid };
		}
	}
}
