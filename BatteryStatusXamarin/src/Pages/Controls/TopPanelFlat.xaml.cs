/*
 * Header bar view whose bindable properties and device checks control what it shows. Setting
 * HideTitle swaps visibility between the refresh and title2 elements. After construction, a
 * delayed main-thread pass on non-phone devices sizes the app-name grid by locale and caps the
 * right panel's width, then hides the hamburger menu when the navigation bar's IgnorePage returns
 * true.
 */
using System;
using System.Threading.Tasks;
using BatteryStatusXamarin.Helpers;
using BatteryStatusXamarin.Services;
using Shared.Resources;
using Xamarin.Forms;

namespace BatteryStatusXamarin.Pages.Controls
{
	public partial class TopPanelFlat : ContentView
	{

		public static readonly BindableProperty PageTitleProperty = BindableProperty.Create<TopPanelFlat, String>(o => o.PageTitle, defaultValue: string.Empty, defaultBindingMode: BindingMode.OneWay);
		public static readonly BindableProperty HideTitleProperty =  BindableProperty.Create<TopPanelFlat, bool>(o => o.HideTitle, default(bool), propertyChanged: OnHideTitleChanged);

		public string PageTitle
		{
			get { return (string)GetValue(PageTitleProperty); }
			set { SetValue(PageTitleProperty, value); }
		}

		public bool HideTitle
		{
			get { return (bool)GetValue(HideTitleProperty); }
			set { SetValue(HideTitleProperty, value); }
		}

		/// <summary>
		/// Runs when HideTitle changes: true shows refresh and hides title2, false does the
		/// reverse.
		/// </summary>
		private static void OnHideTitleChanged(BindableObject bindable, bool oldvalue, bool newvalue)
		{

			TopPanelFlat tp = bindable as TopPanelFlat;
			if (newvalue)
			{
				tp.refresh.IsVisible = true;
				tp.title2.IsVisible = false;
			}
			else
			{
				tp.refresh.IsVisible = false;
				tp.title2.IsVisible = true;
			}
		}

		public TopPanelFlat()
		{
			InitializeComponent();
			InitializeUI();
		}

		public void InitializeUI()
		{

			Device.BeginInvokeOnMainThread(async () =>
			{
			
				// Waits 100 ms before reading RightPanel2.Width, which stays -1 until the view has
				// been laid out.
				await Task.Delay(100);

				if(DeviceHelper.IsPhone() == false)
				{
					var display = DependencyService.Get<IDisplay>();
					var device = DependencyService.Get<IDevice>();


					if(device.GetLocale().ToLower().StartsWith("ja") == true)
					{
						appNameGrid2.WidthRequest = 100;
					}
					else
					{
						appNameGrid2.WidthRequest = 130;
					}


					const double loginBarwidth = 0.41944444444444445;
					const double appnameWidth = 0.5;
					// Example: a 1080 dp wide display gives 1080 × 0.41944… × 0.5 ≈ 226.5 dp as
					// the cap.
					double loginWidthLimit = display.WidthDp * loginBarwidth * appnameWidth;
					if(RightPanel2.Width > loginWidthLimit)
					{
						RightPanel2.WidthRequest = loginWidthLimit;
					}
				}

				if(App.Locator.NavigationBar.IgnorePage() == true)
				{
					hamburgerMenu2.IsVisible = false;
				}

				return;
			});
		}

		private void ShowDrawer(object sender, EventArgs args)
		{
			App.Locator.NavigationBar.OpenBar (true, false);
		}
	}
}
