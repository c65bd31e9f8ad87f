/*
 * Shows finished calibration tests: each time the page appears, crPanel is rebuilt with one
 * CalibrationResultView per FinishedTests entry, and RemoveItemAt lets other code drop a row by
 * index through the static Instance.
 */
using BatteryStatusXamarin.Pages.Controls;
using BatteryStatusXamarin.Services;
using Shared.Services;
using Xamarin.Forms;

namespace BatteryStatusXamarin.Pages
{
	public partial class CalibrationResults : ContentPage
	{
		// Singleton Pattern
		private static CalibrationResults _instance;
		public static CalibrationResults Instance
		{
			get
			{
				return _instance;
			}
			private set
			{
				_instance = value;
			}
		}

		// Constructor
		public CalibrationResults()
		{
			InitializeComponent();
			// Every construction overwrites this, so Instance refers to the newest page and stays
			// null until one is built.
			_instance = this;

			BindingContext = App.Locator.Activity;

			string title = GetType().Name;
			DependencyService.Get<IAppInfo>().Trait(title);
			DependencyService.Get<IAnalyticsManager>().SetPage(title);
		}

		protected override void OnAppearing()
		{
			// Clearing first stops rows from duplicating across repeated appearances.
			crPanel.Children.Clear();
			for(int i = 0; i < App.Locator.Activity.FinishedTests.Count; i++)
			{
				crPanel.Children.Add(new CalibrationResultView
				{
					BindingContext = App.Locator.Activity.FinishedTests[i]
				});
			}

			base.OnAppearing();
		}

		public void RemoveItemAt(int index)
		{
			// The index follows FinishedTests order as of the last rebuild.
			crPanel.Children.RemoveAt(index);
		}
	}
}
