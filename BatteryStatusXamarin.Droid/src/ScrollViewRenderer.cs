/*
 * Registers this renderer for every Xamarin.Forms ScrollView. It overrides nothing, so scroll
 * views behave exactly as the stock Android scroll view renderer makes them.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text.Format;
using Android.Views;
using BatteryStatusXamarin.Droid.Helpers;
using Syncfusion.SfChart.XForms;
using System;
using Xamarin.Forms;
using Application = Android.App.Application;
using Point = Android.Graphics.Point;
using ScrollView = Xamarin.Forms.ScrollView;

[assembly: ExportRenderer(typeof(ScrollView), typeof(ScrollViewRenderer))]

public class ScrollViewRenderer : Xamarin.Forms.Platform.Android.ScrollViewRenderer
{
    public ScrollViewRenderer()
    {
    }

    /// <summary>
    /// Lets the runtime build the managed wrapper for an existing Java object, handing the
    /// ownership rules to the base class.
    /// </summary>
    public ScrollViewRenderer(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
    {
    }
}
