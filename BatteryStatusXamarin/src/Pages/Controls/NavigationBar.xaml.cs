/*
 * Builds a slide-in side menu: a dark column holding a menu list, laid over a translucent dimming
 * layer, all inside a grid that starts hidden. The column width comes from the screen width
 * reported by the platform IDisplay service, clamped to a range and stored on the shared
 * navigation-bar view model. That view model also supplies the menu items, handles selection and
 * gets a reference to this view.
 */
using BatteryStatusXamarin.ViewModel;
using Xamarin.Forms;
using BatteryStatusXamarin.Services;
using BatteryStatusXamarin.CustomControls;

namespace BatteryStatusXamarin.Pages.Controls
{
	public class StackLayoutEx : StackLayout
	{
		
	}

	public class NavigationBar : ContentView
	{
		public NavigationBar ()
		{
			BindingContext = App.Locator.NavigationBar;
			var stack = new StackLayoutEx
			{
				Spacing=0,
				BackgroundColor = Color.FromHex("#333333"),
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.StartAndExpand,
			};

			var di = DependencyService.Get<IDisplay>();
			var screenWidthDp = di.WidthDp;
			// Screen width minus 64, clamped to 240–320; e.g. 360 gives 296, 400 gives 336 then
			// 320, 280 gives 216 then 240.
			App.Locator.NavigationBar.BarWidth = screenWidthDp - 64;
			if (screenWidthDp - 64 > 320) 
			{
				App.Locator.NavigationBar.BarWidth = 320;
			} else 
			{
				if (screenWidthDp - 64 < 240)
					App.Locator.NavigationBar.BarWidth = 240;
			}

			stack.WidthRequest = App.Locator.NavigationBar.BarWidth;

			ListNavEx listPageItem = new CustomControls.ListNavEx();
			listPageItem.VerticalOptions = LayoutOptions.FillAndExpand;
			listPageItem.ItemsSource = App.Locator.NavigationBar.MenuItems;
			listPageItem.ItemSelected += App.Locator.NavigationBar.SelectedPageChanged;

			stack.Children.Add (listPageItem);

			var finalcontent = new Grid
			{
				BackgroundColor = Color.FromHex("#00ffffff"),
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				IsVisible = false,
			};

			var contentsoft = new Grid
			{
				BackgroundColor = Color.FromHex( "#aa000000"),
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Opacity = 0,
			};
			// The dim layer goes in first so the menu column draws above it.
			finalcontent.Children.Add(contentsoft);
			finalcontent.Children.Add(stack);

			// Shifting by the full width puts the column just off the left edge; with the dim
			// layer at opacity 0, the menu starts unseen.
			stack.TranslationX = - App.Locator.NavigationBar.BarWidth;

			Content = finalcontent;

			App.Locator.NavigationBar.View = this;

			// Two-way binding, with the view model given explicitly as source, keeps the list
			// selection and SelectedPageItem in step both ways.
			listPageItem.SetBinding (CustomControls.ListNavEx.SelectedItemProperty, new Binding ("SelectedPageItem", BindingMode.TwoWay, null, null, null, App.Locator.NavigationBar));
		}

	}
}
