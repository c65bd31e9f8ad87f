/*
 * Styles the native picker text field for PickerEx. It sets a transparent background, colour and
 * size from the element, a light sans-serif font, no padding, a single ellipsized line, and end
 * gravity when the horizontal alignment is End. All of this is applied once, on first attach.
 * After that, only SelectedItemColor changes are reapplied.
 */
using Android.Content;
using Android.Text;
using Android.Util;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Picker=Xamarin.Forms.Picker;
using PickerRenderer=Xamarin.Forms.Platform.Android.PickerRenderer;
using BatteryStatusXamarin.Droid.Renderers;
using Android.Text.Method;
using BatteryStatusXamarin.CustomControls;
using Android.Widget;
using Android.Views;
using Android.Graphics;


[assembly: ExportRenderer(typeof(PickerEx), typeof(PickerExRenderer))]

namespace BatteryStatusXamarin.Droid.Renderers
{
	public class PickerExRenderer: PickerRenderer
	{
		public PickerExRenderer ()
		{
		}

		protected override void OnElementChanged (ElementChangedEventArgs<Picker> e)
		{
			base.OnElementChanged (e);

			// Styling runs only when there was no previous element, so a renderer moved to another
			// element keeps its earlier look.
			if (e.OldElement == null) {
				var view = ((PickerEx)Element);
				var nativeControl = Control;
				nativeControl.SetBackgroundColor (global::Android.Graphics.Color.Transparent);
				nativeControl.SetTextColor (view.SelectedItemColor.ToAndroid ());
				nativeControl.SetHintTextColor (view.SelectedItemColor.ToAndroid ());
				// This turns off keyboard suggestions for the field.
				nativeControl.SetRawInputType (InputTypes.TextFlagNoSuggestions);

				// Sp units make the size follow the user's font scale setting.
				nativeControl.SetTextSize (ComplexUnitType.Sp, view.SelectedItemFontSize);
				nativeControl.Typeface = Typeface.Create ("sans-serif-light", TypefaceStyle.Normal);

				nativeControl.SetPadding (0,0,0,0);
				nativeControl.SetMaxLines (1);
				nativeControl.Ellipsize = TextUtils.TruncateAt.End;
				// Horizontal scrolling keeps the text on one line, so the end ellipsis cuts long
				// item names.
				nativeControl.SetHorizontallyScrolling (true);

				if (view.HorizontalContentAlign.Alignment == LayoutOptions.End.Alignment)
					nativeControl.Gravity = GravityFlags.End;
			}
		}
		protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			// The check compares against a string literal, so it must match the bindable
			// property's registered name exactly.
			if (e.PropertyName == "SelectedItemColor")
			{
				var view = ((PickerEx)Element);
				var nativeControl = Control;
				nativeControl.SetTextColor(view.SelectedItemColor.ToAndroid());
				nativeControl.SetHintTextColor (view.SelectedItemColor.ToAndroid ());
			}
		}
	}
}
