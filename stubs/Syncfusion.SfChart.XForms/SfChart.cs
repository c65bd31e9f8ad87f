// Stand-in for Syncfusion SfChart for Xamarin.Forms (Syncfusion.SfChart.XForms): bindable chart objects that keep what they are given; no drawing.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms {
    /// <summary>
    /// These enums keep only the members named here; Syncfusion's enums have more, for example
    /// LegendPlacement also has Top, Left and Right, and ZoomMode also has Y and XY.
    /// </summary>
    public enum AxisLabelsIntersectAction { Wrap }
    public enum ChartColorPalette { Custom }
    public enum CircularSeriesDataMarkerPosition { OutsideExtended }
    public enum ConnectorLineType { Straight }
    public enum DataMarkerPosition { OutsideEnd }
    public enum EdgeLabelsDrawingMode { Shift }
    public enum LabelContent { Percentage }
    public enum LabelPlacement { BetweenTicks }
    public enum LegendPlacement { Bottom }
    public enum ZoomMode { X }

    /// <summary>
    /// This chart only keeps what it is given and draws nothing, unlike Syncfusion's SfChart, which
    /// renders its series against its axes and legend.
    /// </summary>
    public class SfChart : View {
        public ChartAxis PrimaryAxis { get; set; }
        public RangeAxisBase SecondaryAxis { get; set; }
        public ChartLegend Legend { get; set; }
        public ChartSeriesCollection Series { get; } = new ChartSeriesCollection();
        public ChartBehaviorCollection ChartBehaviors { get; } = new ChartBehaviorCollection();
    }

    public class ChartSeriesCollection : ObservableCollection<ChartSeries> { }

    public class ChartBehaviorCollection : ObservableCollection<ChartBehavior> { }

    public class ChartDataPoint {
        public ChartDataPoint(object xValue, double yValue) {
            XValue = xValue;
            YValue = yValue;
        }

        public object XValue { get; }
        public double YValue { get; }
    }

    public class ChartLegend {
        public LegendPlacement DockPosition { get; set; }
        public ChartLegendLabelStyle LabelStyle { get; set; } = new ChartLegendLabelStyle();
    }

    public class ChartColorModel {
        public ChartColorPalette Palette { get; set; }
        public IList<Color> CustomBrushes { get; set; } = new List<Color>();
    }

    public class ChartLineStyle {
        public Color StrokeColor { get; set; }
        public double StrokeWidth { get; set; }
    }

    public class ChartAxisTickStyle {
        public Color StrokeColor { get; set; }
        public double StrokeWidth { get; set; }
        public double TickSize { get; set; }
    }

    public class ChartLabelStyle {
        public Color TextColor { get; set; }
        public Color BackgroundColor { get; set; }
        public Color BorderColor { get; set; }
        public double BorderThickness { get; set; }
        public string LabelFormat { get; set; }
        public Font Font { get; set; }
        public Thickness Margin { get; set; }
    }

    public class ChartAxisLabelStyle : ChartLabelStyle { }
    public class ChartDataMarkerLabelStyle : ChartLabelStyle { }
    public class ChartLegendLabelStyle : ChartLabelStyle { }
    public class ChartTrackballLabelStyle : ChartLabelStyle { }

    public class ChartAxisTitle : BindableObject {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(ChartAxisTitle), null);

        public string Text {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Color TextColor { get; set; }
        public Font Font { get; set; }
        public Thickness Margin { get; set; }
    }

    public abstract class ChartAxis : BindableObject {
        public static readonly BindableProperty MaximumLabelsProperty = BindableProperty.Create("MaximumLabels", typeof(int), typeof(ChartAxis), 0);

        public bool IsVisible { get; set; } = true;
        public bool ShowMajorGridLines { get; set; } = true;
        public bool ShowMinorGridLines { get; set; } = true;
        public bool OpposedPosition { get; set; }
        public double PlotOffset { get; set; }
        public EdgeLabelsDrawingMode EdgeLabelsDrawingMode { get; set; }
        public AxisLabelsIntersectAction LabelsIntersectAction { get; set; }
        public ChartLineStyle AxisLineStyle { get; } = new ChartLineStyle();
        public ChartLineStyle MajorGridLineStyle { get; } = new ChartLineStyle();
        public ChartLineStyle MinorGridLineStyle { get; } = new ChartLineStyle();
        public ChartAxisTickStyle MajorTickStyle { get; } = new ChartAxisTickStyle();
        public ChartAxisLabelStyle LabelStyle { get; } = new ChartAxisLabelStyle();
        public ChartAxisTitle Title { get; set; } = new ChartAxisTitle();
    }

    public class CategoryAxis : ChartAxis {
        public LabelPlacement LabelPlacement { get; set; }
    }

    public abstract class RangeAxisBase : ChartAxis { }

    public class DateTimeAxis : RangeAxisBase { }

    public class NumericalAxis : RangeAxisBase {
        public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(double?), typeof(NumericalAxis), null);
        public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(double?), typeof(NumericalAxis), null);

        public double? Minimum {
            get { return (double?)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double? Maximum {
            get { return (double?)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }
    }

    public class ChartDataMarker {
        public bool ShowLabel { get; set; }
        public LabelContent LabelContent { get; set; }
        public ChartDataMarkerLabelStyle LabelStyle { get; } = new ChartDataMarkerLabelStyle();
    }

    public abstract class ChartSeries : BindableObject {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(ChartSeries), null);
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(ChartSeries), Color.Default);
        public static readonly BindableProperty ColorModelProperty = BindableProperty.Create(nameof(ColorModel), typeof(ChartColorModel), typeof(ChartSeries), null);

        public object ItemsSource {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public Color Color {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public ChartColorModel ColorModel {
            get { return (ChartColorModel)GetValue(ColorModelProperty); }
            set { SetValue(ColorModelProperty, value); }
        }

        public double Opacity { get; set; } = 1;
        public ChartDataMarker DataMarker { get; set; }
    }

    public abstract class CartesianSeries : ChartSeries {
        public RangeAxisBase YAxis { get; set; }
    }

    public abstract class XyDataSeries : CartesianSeries {
        public double StrokeWidth { get; set; }
        public DataMarkerPosition DataMarkerPosition { get; set; }
    }

    public class AreaSeries : XyDataSeries {
        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(AreaSeries), Color.Default);

        public Color StrokeColor {
            get { return (Color)GetValue(StrokeColorProperty); }
            set { SetValue(StrokeColorProperty, value); }
        }
    }

    public class FastLineSeries : XyDataSeries { }
    public class LineSeries : XyDataSeries { }
    public class ColumnSeries : XyDataSeries { }
    public class BarSeries : XyDataSeries { }

    public class PieSeries : ChartSeries {
        public ConnectorLineType ConnectorLineType { get; set; }
        public CircularSeriesDataMarkerPosition DataMarkerPosition { get; set; }
    }

    public abstract class ChartBehavior { }

    public class ChartZoomPanBehavior : ChartBehavior {
        public ZoomMode ZoomMode { get; set; }
        public bool EnableDoubleTap { get; set; }
        public double MaximumZoomLevel { get; set; }
    }

    public class ChartTrackballBehavior : ChartBehavior {
        public ChartTrackballLabelStyle LabelStyle { get; set; } = new ChartTrackballLabelStyle();
        public ChartLineStyle LineStyle { get; set; } = new ChartLineStyle();
    }
}
