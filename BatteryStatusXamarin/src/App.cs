/*
 * Configures the application at startup: it loads size and layout values from a phone or tablet
 * style asset into the application resources, prepares the database and shows a single shared main
 * page. Static properties create the view-model locator, battery service, settings service and
 * root page on first use and then reuse them. The full-version flag is read from the database once
 * and kept in memory. Each start or resume subscribes the main view model to log and setting
 * events, and each sleep removes those subscriptions, so the handlers stay attached only once.
 */
[assembly: Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]

namespace BatteryStatusXamarin {
	using System;
	using System.IO;
	using BatteryStatusXamarin.Helpers;
	using BatteryStatusXamarin.Model;
	using BatteryStatusXamarin.Services;
	using BatteryStatusXamarin.ViewModel;
	using Shared.Helpers;
	using Xamarin.Forms;

	public partial class App : Application {
		private static ViewModelLocator _locator;
		private static IBattery _battery;
		private static ISettingsService _iSettingsService;

		private static bool? _fullVersion;
		private static Page _rootPage;
		public App() {
			this.InitializeComponent();
			this.InitStyles();
			// Styles are loaded before the page is created, so the resources the page may look up
			// already exist.
			DbHelper.InitializeDb();

			this.MainPage = RootPage;
		}

		public void InitStyles() {
			if (Current.Resources == null)
				Current.Resources = new ResourceDictionary();

			Current.Resources.Add("Locator", Locator);

			// Each asset line has the form name;type;value and is split on semicolons. Reading
			// stops at the end of the file or at the first empty line.
			string stylesString = "";
			if (DeviceHelper.IsPhone())
				stylesString = "StylesPhone.stl";
			else
				stylesString = "StylesTablet.stl";

			using (var r = new StreamReader(DependencyService.Get<IFileOperations>().OpenAsset(stylesString))) {
				string line = r.ReadLine();
				while (!String.IsNullOrEmpty(line)) {
					var words = line.Split(new string[] { ";" }, StringSplitOptions.None);
					if (words[1] == "Thickness") {
						var values = words[2].Split(",".ToCharArray());
						var t = new Thickness();
						// A Thickness takes one, two or four comma-separated numbers. Any other
						// count leaves the default Thickness.
						if (values.Length == 1) {
							t = new Thickness(Double.Parse(values[0]));
						} else if (values.Length == 2) {
							t = new Thickness(Double.Parse(values[0]), Double.Parse(values[1]));
						} else if (values.Length == 4) {
							t = new Thickness(Double.Parse(values[0]), Double.Parse(values[1]), Double.Parse(values[2]), Double.Parse(values[3]));
						}

						Current.Resources.Add(words[0], t);
					} else if (words[1] == "LayoutOptions") {
						// The value must be a LayoutAlignment member name, and the option is
						// created without expansion.
						Current.Resources.Add(words[0], new LayoutOptions((LayoutAlignment)Enum.Parse(typeof(LayoutAlignment), words[2]), false));
					} else if (words[1] == "Double") {
						Current.Resources.Add(words[0], Double.Parse(words[2]));
					}

					line = r.ReadLine();
				}
			}
		}

		protected override void OnStart() {
			this.Initialize();
		}

		protected override void OnSleep() {
			this.Pause();
		}

		protected override void OnResume() {
			this.Initialize();
		}

		private void Initialize() {
			if (FeedbackReminderHelper.Notify() && Locator.NavigationBar.SelectedPageItem.MenuType != MenuType.Feedback) {
				Locator.Main.ShowFeedback = true;
				Locator.Feedback.InitFeedbackPopUp();
			}

			// The first call after launch skips the refresh and only clears the flag. Later starts
			// and resumes refresh the stats and shortcuts.
			if (!Locator.Main.OnResumeFirstTime) {
				Locator.Main.RefreshStatsAndBattery(false);
				Locator.Main.RefreshPreviewShortcuts();
			}
			else {
				Locator.Main.OnResumeFirstTime = false;
			}

			// These subscriptions are removed again in Pause. A start, then a sleep, then a resume
			// therefore leaves one subscription of each.
			LogHelper.LogUpdated += Locator.Main.OnLogUpdated;
			SettingsService.OnSettingChanged += Locator.Main.OnSettingChanged;
		}

		private void Pause() {
			LogHelper.LogUpdated -= Locator.Main.OnLogUpdated;
			SettingsService.OnSettingChanged -= Locator.Main.OnSettingChanged;
		}

		public static ViewModelLocator Locator => _locator ?? (_locator = new ViewModelLocator());

		public static IBattery Battery => _battery ?? (_battery = DependencyService.Get<IBattery>());

		public static ISettingsService SettingsService => _iSettingsService ?? (_iSettingsService = DependencyService.Get<ISettingsService>());

		public static bool FullVersion {
			get {
				if (!_fullVersion.HasValue) {
					// The value is read from the database only on first access, defaulting to
					// false. The setter changes only this cached value.
					_fullVersion = DbHelper.GetSetting("FullVersion", false);
				}

				return _fullVersion.Value;
			}

			set {
				_fullVersion = value;
			}
		}

		public static bool IsInForeground { get; set; }

		public static Page RootPage => _rootPage ?? (_rootPage = new Pages.MainPage());
	}
}
