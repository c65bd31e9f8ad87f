/*
 * Registers this renderer for every Xamarin.Forms Page. It adds nothing to the stock Android page
 * renderer beyond its constructors.
 */
using System;
using Android.Content;
using Android.Runtime;
using Xamarin.Forms;
using Platform = Xamarin.Forms.Platform.Android.Platform;

[assembly: ExportRenderer(typeof(Page), typeof(PageRenderer))]

public class PageRenderer : Xamarin.Forms.Platform.Android.PageRenderer
{
    public PageRenderer()
    {
    }

    /// <summary>
    /// Lets the Android runtime wrap an existing Java peer, passing the handle ownership to the
    /// base renderer.
    /// </summary>
    public PageRenderer(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
    {
    }
}
