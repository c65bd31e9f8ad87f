/*
 * Builds one list row per call: a horizontal stack holding a 30x30 icon and a white label, both
 * centered and bound to the row item's Icon and Name.
 */
using Xamarin.Forms;
namespace BatteryStatusXamarin.Pages
{
	public partial class SettingsNotifications : ContentPage
	{
		private object LoadDataTemplate ()
		{
			var image = new Image
			{
				WidthRequest = 30,
				HeightRequest = 30,
				Aspect = Aspect.AspectFit,
				VerticalOptions = LayoutOptions.Center,
			};
			// The paths bind against each row's BindingContext, so items need Icon and Name
			// properties.
			image.SetBinding (Image.SourceProperty, "Icon");

			var label = new Label
			{
				VerticalOptions = LayoutOptions.Center,
				TextColor = Color.White,
			};
			label.SetBinding (Label.TextProperty, "Name");

			var viewCell = new ViewCell () 
			{
				View = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					Padding = new Thickness  (12),
					Spacing = 12,
					Children = 
					{
						image, 
						label
					}
				}
			};

			return viewCell;
		}
	}
}
