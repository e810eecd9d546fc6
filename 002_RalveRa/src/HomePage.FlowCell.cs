/*
 * Builds in code the card cell that HomePage uses for a flow entry: a name, an image, a
 * description and a start button inside a shadowed frame. The labels, image and button text bind
 * to the cell's item, while the button's command binds to the page's view model and receives the
 * item as its parameter. FindStyle looks a style up in the page's resources first and the
 * application's second.
 */
using FFImageLoading.Forms;
using RalveRa.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Clinical6;
using Xamarin.Forms.Clinical6.UI.Views;
using Xamarin.Forms.Xaml;

namespace RalveRa
{
    public partial class HomePage : BaseContentPage<MyTasksRenderViewModel>
	{
		private ViewCell CreateFlowCell()
		{
			// The cell height and the single grid row are both 400, so the card fills the cell
			// exactly.
			var cell = new ViewCell { Height = 400d };

			var grid = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(0d, 0d, 0d, 0d),
				VerticalOptions = LayoutOptions.FillAndExpand,
				RowSpacing = 0d,
				ColumnSpacing = 0d,
				Padding = new Thickness(0d)
			};
			// The layout grid and, further down, the image are left out of the accessibility tree,
			// so screen readers reach only the labels and the button.
			AutomationProperties.SetIsInAccessibleTree(grid, false);
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(400d) });

			var frame = new Frame
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HasShadow = true,
				Margin = new Thickness(20d, 20d, 20d, 10d),
				VerticalOptions = LayoutOptions.FillAndExpand,
				CornerRadius = 5f,
				BackgroundColor = Color.White
			};
			Grid.SetRow(frame, 0);

			var stack = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			var nameLabel = new Label
			{
				VerticalOptions = LayoutOptions.Start,
				VerticalTextAlignment = TextAlignment.Start,
				Margin = new Thickness(0d, 20d, 0d, 0d),
				TextColor = Color.FromHex("#909090"),
				FontSize = 20d,
				Style = FindStyle("loginTextSecondary"),
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			// These bindings resolve against the cell's binding context, the list item, through
			// its Name, ImageFlow, DescriptionFlow and ButtonTitle members.
			nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
			stack.Children.Add(nameLabel);

			var image = new CachedImage
			{
				Margin = new Thickness(0d, 15d, 0d, 0d),
				WidthRequest = 100d,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Start
			};
			AutomationProperties.SetIsInAccessibleTree(image, false);
			image.SetBinding(CachedImage.SourceProperty, new Binding("ImageFlow"));
			stack.Children.Add(image);

			var descriptionLabel = new Label
			{
				VerticalOptions = LayoutOptions.Start,
				VerticalTextAlignment = TextAlignment.Start,
				Margin = new Thickness(10d, 20d, 10d, 0d),
				TextColor = Color.Black,
				FontSize = 20d,
				Style = FindStyle("loginTextSecondary"),
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			descriptionLabel.SetBinding(Label.TextProperty, new Binding("DescriptionFlow"));
			stack.Children.Add(descriptionLabel);

			var startButton = new Button
			{
				Style = FindStyle("StartSuverButtonLight"),
				Margin = new Thickness(20d, 40d, 20d, 40d),
				VerticalOptions = LayoutOptions.Start
			};
			startButton.SetBinding(Button.TextProperty, new Binding("ButtonTitle"));
			// Using the page as the binding source takes the command from the page's view model
			// instead of the item, and the "." path passes the item itself as the parameter.
			startButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.OnLoadFlowCommand", source: this));
			startButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
			stack.Children.Add(startButton);

			frame.Content = stack;
			grid.Children.Add(frame);
			cell.View = grid;

			return cell;
		}

		private Style FindStyle(string key)
		{
			// A style defined on the page wins over the application's style with the same key.
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return (Style)value;

			// The application dictionary is indexed directly, so a key missing from both
			// dictionaries fails here, as does a value that is not a Style.
			return (Style)Application.Current.Resources[key];
		}
	}
}
