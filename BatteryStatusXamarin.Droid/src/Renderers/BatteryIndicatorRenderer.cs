/*
 * Draws the battery indicator as a native Android RelativeLayout holding two stacked ImageViews.
 * One is a frame image shown at full height; the other is a coloured bar clipped from the bottom
 * in proportion to BatteryPercent. The whole layout is rebuilt and set as the native control when
 * the element first attaches. It is rebuilt again whenever the percent, width or height property
 * changes. The bar colour comes from two thresholds read through SettingsHelper.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using BatteryStatusXamarin.CustomControls;
using BatteryStatusXamarin.Droid.Renderers;
using BatteryStatusXamarin.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using RelativeLayout = Android.Widget.RelativeLayout;

[assembly: ExportRenderer(typeof(BatteryIndicator), typeof(BatteryIndicatorRenderer))]

namespace BatteryStatusXamarin.Droid.Renderers
{
	public class BatteryIndicatorRenderer : ViewRenderer<BatteryIndicator, RelativeLayout>
	{
		public BatteryIndicatorRenderer()
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<BatteryIndicator> e)
		{
			base.OnElementChanged(e);

			// A renderer moving from an old element, or one left without an element, builds
			// nothing; only a fresh attach creates the layout.
			if (e.OldElement != null || this.Element == null)
			{
				return;
			}

			this.UpdateControl();
		}

		protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			// Control stays null until UpdateControl has run once, so property changes arriving
			// before the first build are ignored.
			if (this.Element == null || this.Control == null)
			{
				return;
			}

			if (e.PropertyName == BatteryIndicator.BatteryPercentProperty.PropertyName ||
				e.PropertyName == BatteryIndicator.IndicatorWidthProperty.PropertyName ||
				e.PropertyName == BatteryIndicator.IndicatorHeightProperty.PropertyName)
			{
				UpdateControl();
			}
		}

		void UpdateControl()
		{
			// Density converts the element's sizes from dp to pixels; for example, width 40 at
			// density 2.0 becomes 80 px after truncation.
			var scale = Context.Resources.DisplayMetrics.Density;

			var relLayout = new RelativeLayout(Context);

			ImageView frameImage = new ImageView(Context);
			ClipDrawable frameDrawable = new ClipDrawable(Resources.GetDrawable(Resource.Drawable.battery_immagine), GravityFlags.Bottom, ClipDrawableOrientation.Vertical);
			// ClipDrawable levels run from 0 to 10000, so 10000 shows the whole frame unclipped.
			frameDrawable.SetLevel(10000);
			frameImage.SetBackgroundDrawable(frameDrawable);
			int indWidth = (int)(Element.IndicatorWidth*scale);
			int indHeight = (int)(Element.IndicatorHeight*scale);

			ImageView barImage = new ImageView(Context);
			int drawableId = 0;
			// The comparisons are strict: with the defaults 70 and 35, a reading of 71 is green,
			// 70 is orange and 35 is red.
			if (Element.BatteryPercent > SettingsHelper.GetSetting("BatteryLevelThresholdHigh",70))
				drawableId = Resource.Drawable.bar_green;
			else if (Element.BatteryPercent > SettingsHelper.GetSetting("BatteryLevelThresholdMedium",35))
				drawableId = Resource.Drawable.bar_orange;
			else
				drawableId = Resource.Drawable.bar_red;
			ClipDrawable barDrawable = new ClipDrawable(Resources.GetDrawable(drawableId), GravityFlags.Bottom, ClipDrawableOrientation.Vertical);
			// Maps percent to clip level with integer math; 42 percent gives 4200, so only the
			// bottom 42 percent of the bar image shows.
			barDrawable.SetLevel((10000*Element.BatteryPercent)/100);
			barImage.SetBackgroundDrawable(barDrawable);

			// When either size is negative, both views keep no explicit layout parameters.
			if (Element.IndicatorWidth >= 0 && Element.IndicatorHeight >= 0)
			{
				frameImage.LayoutParameters = new ViewGroup.LayoutParams(indWidth, indHeight);
				barImage.LayoutParameters = new ViewGroup.LayoutParams(indWidth, indHeight);
			}
			// The bar is added after the frame, so it draws on top of it.
			relLayout.AddView(frameImage);
			relLayout.AddView(barImage);

			SetNativeControl(relLayout);
		}
	}
}
