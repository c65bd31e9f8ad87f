/*
 * Builds the main screen's content: it binds to the shared main view model, lays out the top bar
 * and battery indicator differently for phones and tablets, and fills two shortcut panels. The
 * constructor sets the binding context, queues the layout pass on the main thread and adds the
 * chart preview, while DefferedInit loads the shortcut panels as a separate step. The layout pass
 * waits until the battery images have real sizes, rescales them, then creates and shows the
 * charging markers and finally checks promotions. The _isBatteryIndicatorInitialized flag makes
 * SetChargingMarkers and ShowChargingMarkers do nothing until those sizes exist, because the
 * marker padding is computed from them.
 */
using System;
using System.Threading.Tasks;
using BatteryStatusXamarin.CustomControls;
using BatteryStatusXamarin.Helpers;
using Shared.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BatteryStatusXamarin.Services;
using Shared.Resources;

namespace BatteryStatusXamarin.Pages.Controls
{
	public partial class MainPageContent : ContentView
	{
		/// <summary>
		/// Set to true only near the end of InitializeUI, once the battery image and line sizes
		/// have been written.
		/// </summary>
		private bool _isBatteryIndicatorInitialized = false;

		public MainPageContent ()
		{
			InitializeComponent ();

			BindingContext = App.Locator.Main;

			InitializeUI();
			ShowChartPreview();
		}

		/// <summary>
		/// This is async void, so callers can't await it and its exceptions aren't returned to
		/// them. The preview panel is filled from the short list first, and the full panel 500 ms
		/// later.
		/// </summary>
		public async void DefferedInit()
		{
			await App.Locator.Main.CreateShortcutsShort();
			FillShortcutsPreviewPanel();

			await Task.Delay (500);

			await App.Locator.Main.CreateShortcuts(false);
			FillShortcutsFullPanel();
		}

		public void HideAds()
		{
			ads1.HideAds();
		}

		public void FillShortcutsPreviewPanel()
		{
			// An already filled panel is left as it is, so repeated calls never add duplicate
			// items, and later list changes are not picked up here.
			if (shortcutsPanel.Children.Count != 0)
				return;
				
			int shortcutWidth = int.Parse(Application.Current.Resources["ShortcutWidth"].ToString());
			// Tablets show 6 shortcuts, phones 4, and small phone screens 3. The loop also stops
			// at the list size, so a list of 2 gives 2 items.
			int shortcutsCount = 6;

			if (DeviceHelper.IsPhone())
			{
				shortcutsCount = DeviceHelper.IsSmallSceen() ? 3 : 4;
			}

			for (int i = 0; i < App.Locator.Main.ShortcutsList.Count && i < shortcutsCount; i++)
			{
				shortcutsPanel.Children.Add (new ShortcutItem
				{
					BindingContext = App.Locator.Main.ShortcutsList [i],
					WidthRequest = shortcutWidth
				});
			}
		}

		public void FillShortcutsFullPanel()
		{
			if (shortcutsPanelFull.Children.Count != 0)
				return;

			int shortcutWidth = int.Parse(Application.Current.Resources["ShortcutWidth"].ToString());

			for (int i = 0; i < App.Locator.Main.ShortcutsList.Count; i++)
			{
				shortcutsPanelFull.Children.Add (new ShortcutItem
					{
						BindingContext = App.Locator.Main.ShortcutsList[i],
						WidthRequest = shortcutWidth
					});
			}
		}

		/// <summary>
		/// Only markers that currently exist are closed. The cast relies on the content being the
		/// ChargingMarker that SetChargingMarkers creates.
		/// </summary>
		public void HideChargingMarkerTooltips()
		{
			if (ChargingMarkerTrickle.Content != null)
				((ChargingMarker)(ChargingMarkerTrickle.Content)).CloseTooltip();

			if (ChargingMarkerSlow.Content != null)
				((ChargingMarker)(ChargingMarkerSlow.Content)).CloseTooltip();

			if (ChargingMarkerFast.Content != null)
				((ChargingMarker)(ChargingMarkerFast.Content)).CloseTooltip();
		}

		/// <summary>
		/// Clearing the content lets a later SetChargingMarkers call build fresh markers, since it
		/// creates only those whose Content is null.
		/// </summary>
		public void RemoveChargingMarkerTooltips()
		{
			ChargingMarkerTrickle.Content = null;
			ChargingMarkerSlow.Content = null;
			ChargingMarkerFast.Content = null;
		}

		public void ShowChartPreview()
		{
			if (chartPreviewView.Content == null)
				chartPreviewView.Content = new MainChartPreview ();
		}

		private void InitializeUI()
		{
			// Runs on the UI thread because it changes views and waits for them to be measured.
			Device.BeginInvokeOnMainThread(async() =>
				{	
					var display = DependencyService.Get<IDisplay>();
					double imgRight2Coef = 1;

					if (DeviceHelper.IsPhone())
					{
						// Japanese locales get a narrower app-name column: 100 instead of 130.
						appNameGrid.WidthRequest = DependencyService.Get<IDevice>().GetLocale().ToLower().StartsWith("ja")
							? 100
							: 130;
									
						RightPanel.IsVisible = false;
						topBarNormal.IsVisible = true;
						TopPanelView0.IsVisible = false;
						MainInfoFirstRow.BindingContext = topBarNormal;
						MainInfoFirstRow.SetBinding (HeightRequestProperty, new Binding("Height", BindingMode.Default, null, null, null, topBarNormal));

						// Sizes scale with screen width. For example, at WidthDp 360 the button
						// image is about 151 wide and 151·219/453 ≈ 73 high, the top image is 73
						// high and Column2 is about 71.7 wide.
						double btnImgWidthCoef = 0.41944444444444445;
						double btnImgWidth = display.WidthDp * btnImgWidthCoef;
						double btnImgHeight = btnImgWidth * 219d / 453d;
						TopBgImg.WidthRequest = display.WidthDp;
						TopBgImg.HeightRequest = display.WidthDp * 219 / 1080d ;
						TopBgRight2ImgPressed.WidthRequest = btnImgWidth;
						TopBgRight2ImgPressed.HeightRequest = btnImgHeight;

						RightPanel2.HeightRequest = btnImgHeight;

						Column2.Width = new GridLength(display.WidthDp * 215 / 1080d);

						var percentLabelFontSize = DeviceHelper.IsSmallSceen() ?
							Application.Current.Resources["PercentLabelFontSizeSmallScreen"] : Application.Current.Resources["PercentLabelFontSize"];

						PercentLabel.FontSize = int.Parse (percentLabelFontSize.ToString());

						// Switching the alignment away and back after a short wait makes the
						// layout apply End again once the sizes above have taken effect.
						await Task.Delay(10);						
						RightPanel2.HorizontalOptions = LayoutOptions.Center;
						RightPanel2.HorizontalOptions = LayoutOptions.End;
					}
					else
					{
						RightPanel.IsVisible = true;
						topBarNormal.IsVisible = false;
						TopPanelView0.IsVisible = true;
						MainInfoFirstRow.BindingContext = TopPanelView0;
						MainInfoFirstRow.SetBinding (HeightRequestProperty, new Binding("Height", BindingMode.Default, null, null, null, TopPanelView0));

						// Tablets scale the battery images by 1.44.
						imgRight2Coef = 1.44;
					}

					// Polls every 400 ms with no limit until all three views have a measured
					// height of at least 1. The ratios below divide by BatteryLineBgImg.Height, so
					// it must not be zero.
					while (VisualsNotReady())
						await Task.Delay(400);

					double batteryLineBgRealHeight = BatteryLineBgImg.Height * imgRight2Coef;

					var batteryLineHeightCoef = BatteryLine.Height / BatteryLineBgImg.Height;
					double batteryLineBgRealWidth = BatteryLineBgImg.Width * imgRight2Coef;
					var batteryLineWidthCoef = BatteryLine.Width / BatteryLineBgImg.Width;

					// The scaled height is capped at 85% of the panel height, and the width
					// shrinks by the same factor. For example, height 100·1.44 = 144 with a panel
					// of 150 becomes 127.5, so width 86.4 becomes 86.4·127.5/144 = 76.5.
					if (batteryLineBgRealHeight > 0.85 * RightPanelGrid.Height)
					{
						batteryLineBgRealHeight = 0.85 * RightPanelGrid.Height;
						batteryLineBgRealWidth = batteryLineBgRealHeight * batteryLineBgRealWidth / (BatteryLineBgImg.Height * imgRight2Coef);
					}

					double batteryLineRealHeight = batteryLineBgRealHeight;
					BatteryLineBgImg.HeightRequest = batteryLineBgRealHeight;
					// The battery line keeps the proportion to its background that was measured
					// before resizing.
					BatteryLine.HeightRequest = batteryLineRealHeight * batteryLineHeightCoef;
					BatteryLine.IndicatorHeight = batteryLineHeightCoef * batteryLineRealHeight;

					double batteryLineRealWidth = batteryLineBgRealWidth;
					BatteryLineBgImg.WidthRequest = batteryLineBgRealWidth;
					BatteryLine.WidthRequest = batteryLineRealWidth * batteryLineWidthCoef;
					BatteryLine.IndicatorWidth = batteryLineWidthCoef * batteryLineRealWidth;

					App.Locator.Main.ReloadBatteryImage();
					_isBatteryIndicatorInitialized = true;

					// restHeight is the space above and below the line. The three rows end at 10%
					// of the line, then cover the next 20%, then the remaining 70% plus
					// restHeight, so together they equal the panel height.
					var restHeight = (RightPanelGrid.Height - BatteryLine.HeightRequest) / 2;
					ChargingTipGrid1.Height = new GridLength(restHeight + BatteryLine.HeightRequest * 0.1);
					ChargingTipGrid2.Height = new GridLength(BatteryLine.HeightRequest * 0.2);
					ChargingTipGrid3.Height = new GridLength(restHeight + BatteryLine.HeightRequest * 0.7);

					SetChargingMarkers();

					// Opacity is raised only after a short delay, once the new marker padding has
					// been applied.
					await Task.Delay(100);
					ShowChargingMarkers();

					// If no installation date is stored, the date one month before now is used.
					var promos = await BatteryStatusWcf.GetActivePromotions(DbHelper.GetSetting("InstallationDate", DateTime.UtcNow.AddMonths(-1), false));
					await App.Locator.Main.CheckPromos(promos);
			});
		}

		public void SetChargingMarkers()
		{
			if (!_isBatteryIndicatorInitialized)
				return;

			if (ChargingMarkerTrickle.Content == null)
			{
				ChargingMarkerTrickle.Content = new ChargingMarker("ic_drop.png");
				// The left padding places each marker just right of the battery background, and
				// the negative vertical padding moves it: trickle up by the full line height, slow
				// up by 60%, fast down by the full height.
				ChargingMarkerTrickle.Padding = new Thickness(
					BatteryLineBgImg.WidthRequest,
					-BatteryLine.HeightRequest * 1.0,
					-BatteryLineBgImg.WidthRequest, 
					0); 
			}

			if (ChargingMarkerSlow.Content == null)
			{
				ChargingMarkerSlow.Content = new ChargingMarker("ic_battery_full.png");
				ChargingMarkerSlow.Padding = new Thickness(
					BatteryLineBgImg.WidthRequest,
					-BatteryLine.HeightRequest * 0.6, 
					-BatteryLineBgImg.WidthRequest, 
					0); 
			}

			if (ChargingMarkerFast.Content == null)
			{
				ChargingMarkerFast.Content = new ChargingMarker("ic_athlete.png");
				ChargingMarkerFast.Padding = new Thickness(
					BatteryLineBgImg.WidthRequest,
					0, 
					-BatteryLineBgImg.WidthRequest, 
					-BatteryLine.HeightRequest * 1.0); 
			}
		}

		public void ShowChargingMarkers()
		{
			if (!_isBatteryIndicatorInitialized)
				return;									
			
			if (ChargingMarkerTrickle.Content != null)
				ChargingMarkerTrickle.Opacity = 1;
			
			if (ChargingMarkerSlow.Content != null)
				ChargingMarkerSlow.Opacity = 1;

			if (ChargingMarkerFast.Content != null)
				ChargingMarkerFast.Opacity = 1;
		}

		/// <summary>
		/// A height below 1 means the view hasn't been measured yet; Xamarin.Forms reports -1
		/// before layout.
		/// </summary>
		private bool VisualsNotReady()
		{
			return BatteryLineBgImg.Height < 1 ||
			BatteryLine.Height < 1 ||
			RightPanelGrid.Height < 1;

		}

		private void ShowDrawer(object sender, EventArgs args)
		{
			App.Locator.NavigationBar.OpenBar (true);
		}

		/// <summary>
		/// Shows brief pressed feedback for 150 ms, on the image for phones or the panel colour for
		/// tablets, before refreshing stats and shortcuts.
		/// </summary>
		private async void RefreshTapped(object sender, EventArgs args)
		{
			if (DeviceHelper.IsPhone())
			{
				TopBgRight2ImgPressed.Opacity = 1;
				await Task.Delay(150);
				TopBgRight2ImgPressed.Opacity = 0;
			}
			else
			{
				RightPanel.BackgroundColor = Color.FromHex ("#5d5d5d");
				await Task.Delay(150);
				RightPanel.BackgroundColor = Color.FromHex ("#e4e4e4");
			}

			App.Locator.Main.RefreshStatsAndBattery(false);
			App.Locator.Main.RefreshAllShortcuts();
		}

		/// <summary>
		/// Each tap handler opens its own marker's tooltip with localized text and expects that
		/// marker's content to be set.
		/// </summary>
		private void TrickleHintTapped(object sender, EventArgs args)
		{
			((ChargingMarker)(ChargingMarkerTrickle.Content)).ShowTooltip(AppResources.ChargingHintTrickle);
		}

		private void SlowHintTapped(object sender, EventArgs args)
		{
			((ChargingMarker)(ChargingMarkerSlow.Content)).ShowTooltip(AppResources.ChargingHintSlow);
		}

		private void FastHintTapped(object sender, EventArgs args)
		{
			((ChargingMarker)(ChargingMarkerFast.Content)).ShowTooltip(AppResources.ChargingHintFast);
		}
	}
}
