/*
 * Customises the Syncfusion chart for MainChartEx on Android. For non-preview charts it hooks two
 * events. Axis label creation rewrites "dd MMM HH:mm:ss" labels into a short time plus the
 * culture's month-day form. Data label generation turns labels of the series drawn in one specific
 * colour into boxed readouts. Each readout combines the next label's value, units, the change, and
 * the log time from App.Locator.MainChart.Logs. Preview charts get no hooks, only zero padding.
 * The chart field keeps the current element so the label handler can read its data type.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using BatteryStatusXamarin.CustomControls;
using Syncfusion.SfChart.XForms.Droid;
using Xamarin.Forms.Platform.Android;
using Com.Syncfusion.Charts;
using Com.Syncfusion.Charts.Enums;
using System.Globalization;

[assembly: Xamarin.Forms.ExportRenderer(typeof(MainChartEx), typeof(BatteryStatusXamarin.Droid.Renderers.MainChartExRenderer))]

namespace BatteryStatusXamarin.Droid.Renderers
{
	public class MainChartExRenderer : SfChartRenderer
	{
		MainChartEx chart;

		public MainChartExRenderer()
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Syncfusion.SfChart.XForms.SfChart> e)
		{
			base.OnElementChanged(e);
			chart = e.NewElement as MainChartEx;
			// The field is null when the chart is detached or the element is not a MainChartEx,
			// and nothing more is done.
			if (chart == null)
				return;
			if (Control != null && Control.PrimaryAxis != null && !chart.IsPreview)
			{
				Control.PrimaryAxis.LabelCreated+= PrimaryAxis_LabelUpdate;
				Control.LabelsGenerated += nativeControl_LabelsGenerated;
			}
			// Preview charts only lose their padding; they never receive the label handlers.
			if(chart.IsPreview)
				Control.SetPadding(0,0,0,0);
		}

		void PrimaryAxis_LabelUpdate(object sender, ChartAxis.LabelCreatedEventArgs e)
		{
			Java.Lang.Object lab = e.P1.LabelContent;
			DateTime date;
			// The return value is ignored: on a failed parse, date stays default(DateTime), whose
			// Year is 1, so the test below leaves the label unchanged.
			DateTime.TryParseExact(
				(String)lab, "dd MMM HH:mm:ss",
				CultureInfo.CurrentCulture,
				DateTimeStyles.None,
				out date);
			if(date.Year>1)
			{
				string dt = date.ToString("t");
				string MonthDayPattern = CultureInfo.CurrentCulture.DateTimeFormat.MonthDayPattern;
				// Full month names are shortened; in en-US "MMMM d" becomes "MMM d", so "05 Mar
				// 14:30:00" turns into "2:30 PM Mar 5".
				MonthDayPattern = MonthDayPattern.Replace("MMMM", "MMM");
				dt += " ";
				dt += date.ToString (MonthDayPattern);
				e.P1.LabelContent = dt;
			}
		}
		void nativeControl_LabelsGenerated (object sender, Com.Syncfusion.Charts.SfChart.LabelsGeneratedEventArgs e)
		{
			var list = e.P1;
			//сместить значение, совпадающее с точкой, чтобы не перекрывалось с данными за прошлый период
			for (int i = 0; i < list.Count; i++) {
				var item = list [i];
				// Only the series whose colour equals dddc5d gets the readout; every other label
				// has its box styling cleared in the else branch.
				if (Xamarin.Forms.Color.FromUint ((uint)item.Series.Color) == Xamarin.Forms.Color.FromHex ("dddc5d")) {
					string valueUnit="";
					string changeUnit="";
					Android.Graphics.Color riseColor = Resources.GetColor(Resource.Color.chartBackground);
					Android.Graphics.Color fallColor = Resources.GetColor(Resource.Color.chartColor);
					// By default rise uses chartBackground and fall uses chartColor; Percentage
					// swaps them. Percentage's change unit is "%/" plus the hour letter, while
					// Temperature and Voltage reuse the value unit.
					switch (chart.HistoryChartDataType) {
						case HistoryChartDataType.Percentage:
							valueUnit += "%";
							changeUnit += "%/" + Shared.Resources.AppResources.HourFirstLetter;
							riseColor = Resources.GetColor(Resource.Color.chartColor);
							fallColor = Resources.GetColor (Resource.Color.chartBackground);
							break;
						case HistoryChartDataType.Temperature:
							valueUnit += "°";
							changeUnit = valueUnit;
							break;
						case HistoryChartDataType.Voltage:
							valueUnit += " V";
							changeUnit = valueUnit;
							break;
					}
						
					var backgroundColor = fallColor;
					var borderColor = fallColor;
					// Non-negative values get a "+" and riseColor; negatives keep fallColor. The
					// two colours swap for Charge.
					if (!item.Label.StartsWith ("-")) {
						item.Label = "+" + item.Label;
						backgroundColor = riseColor;
						borderColor = riseColor;
					}
					// A zero change gets a dark border and a translucent dark background instead
					// of the rise colour.
					if (item.Label == "+0") {
						borderColor = Xamarin.Forms.Color.FromHex ("222222").ToAndroid();
						Android.Graphics.Color tempColor = Xamarin.Forms.Color.FromHex ("C8333333").ToAndroid();
						// The ARGB bytes are packed into the single int the label style expects;
						// alpha C8 is 200, the same as the other branch.
						item.LabelStyle.BackgroundColor = (tempColor.A << 24) | (tempColor.R << 16) | (tempColor.G << 8) | (tempColor.B);						
					} else {
						// An alpha of 200 out of 255 makes the box slightly translucent.
						backgroundColor.A = 200;
						item.LabelStyle.BackgroundColor = (backgroundColor.A << 24) | (backgroundColor.R << 16) | (backgroundColor.G << 8) | (backgroundColor.B);
					}
					item.LabelStyle.StrokeWidth = 1;
					item.LabelStyle.StrokeColor = (borderColor.A<<24) | (borderColor.R<<16) | (borderColor.G<<8) | (borderColor.B);
					// The index wraps, so the last item pairs with the first. The next label
					// supplies the value and is then blanked. For example, Percentage with "+5"
					// and a next label "42" gives "42% (+5%/" plus the hour letter and ")".
					int next = (i + 1) % list.Count;
					item.Label = item.Label.Insert (0, list [next].Label + valueUnit + " (");
					item.Label = item.Label + changeUnit + ")";
					list [next].Label = "";

					//add time
					string timeStr = App.Locator.MainChart.Logs[item.DataPointIndex].Time.ToString("t");
					string fmt = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.MonthDayPattern;
					fmt = fmt.Replace ("MMMM","MMM");
					timeStr += " ";
					timeStr += App.Locator.MainChart.Logs[item.DataPointIndex].Time.ToString(fmt);

					item.Label = item.Label + ", " + timeStr;
				} else {
					item.LabelStyle.StrokeWidth = 0;
					item.LabelStyle.StrokeColor = 0;
					item.LabelStyle.BackgroundColor = 0;
				}
			}
		}
	}
}
