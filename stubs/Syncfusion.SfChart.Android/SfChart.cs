// Stand-in for Syncfusion SfChart for Android (Com.Syncfusion.Charts): the native chart's axis, series and label objects; no drawing, so no labels are ever made.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Com.Syncfusion.Charts
{
    public class SfChart : ViewGroup
    {
        public SfChart(Context context) : base(context) { }

        public ChartAxis PrimaryAxis { get; set; }

        public event EventHandler<LabelsGeneratedEventArgs> LabelsGenerated;

        public class LabelsGeneratedEventArgs : EventArgs
        {
            public LabelsGeneratedEventArgs(IList<ChartPointInfo> p1) { P1 = p1; }
            public IList<ChartPointInfo> P1 { get; }
        }
    }

    public class ChartAxis : Java.Lang.Object
    {
        public event EventHandler<LabelCreatedEventArgs> LabelCreated;

        public class LabelCreatedEventArgs : EventArgs
        {
            public LabelCreatedEventArgs(ChartAxisLabel p1) { P1 = p1; }
            public ChartAxisLabel P1 { get; }
        }
    }

    public class ChartAxisLabel : Java.Lang.Object
    {
        public Java.Lang.Object LabelContent { get; set; }
    }

    public class ChartSeries : Java.Lang.Object
    {
        public int Color { get; set; }
    }

    public class ChartLabelStyle : Java.Lang.Object
    {
        public int BackgroundColor { get; set; }
        public float StrokeWidth { get; set; }
        public int StrokeColor { get; set; }
    }

    public class ChartPointInfo : Java.Lang.Object
    {
        public int DataPointIndex { get; set; }
        public string Label { get; set; }
        public ChartSeries Series { get; set; }
        public ChartLabelStyle LabelStyle { get; set; }
    }
}

// A namespace the Android part imports without using a type from it.
namespace Com.Syncfusion.Charts.Enums { internal static class NamespacePlaceholder { } }
