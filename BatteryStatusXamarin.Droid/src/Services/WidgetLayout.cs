/*
 * Names three widget layouts, Layout1x1, Layout2x1 and Layout3x1, whose underlying values are 0, 1
 * and 2 in declaration order.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.Net.Wifi;
using Android.OS;
using Android.Provider;
using BatteryStatusXamarin;
using BatteryStatusXamarin.Droid;
using BatteryStatusXamarin.Droid.Helpers;
using BatteryStatusXamarin.Droid.Services;
using Java.Lang.Reflect;
using Shared;
using Shared.Helpers;
using Shared.Model;
using Xamarin.Forms;

namespace BatteryStatusXamarin.Droid.Services
{
    public enum WidgetLayout
    {
        Layout1x1,
        Layout2x1,
        Layout3x1
    }
}
