/*
 * Builds the About page, binding it to the shared main view model and filling its labels.
 */
using System;
using Xamarin.Forms;

namespace BatteryStatusXamarin.Pages
{
	public partial class About : ContentPage
	{
		public About()
		{
			// Must run first, since it creates the named labels set below.
			InitializeComponent();
			BindingContext = App.Locator.Main;
			appnamelowercase.Text = Shared.Resources.AppResources.TitleLowercase;
			Version.Text = Shared.Resources.AppResources.Version + " 1.2.4";
		}
	}
}
