/*
 * Feeds touch and generic motion events from the StackLayoutEx's native view into a
 * GestureDetector driven by a GestureListenerEx. Each renderer creates one listener and one
 * detector in its constructor. It subscribes its handlers on first attach and removes them on
 * detach.
 */
using BatteryStatusXamarin.Droid.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using StackLayout=Xamarin.Forms.StackLayout;
using Android.Support.V4.View;
using Android.Views;
using BatteryStatusXamarin.CustomControls;

[assembly: ExportRenderer(typeof(BatteryStatusXamarin.Pages.Controls.StackLayoutEx), typeof(BatteryStatusXamarin.Droid.Renderers.StackLayoutExRenderer))]

namespace BatteryStatusXamarin.Droid.Renderers
{
	public class StackLayoutExRenderer:ViewRenderer
	{
		private readonly GestureListenerEx _listener;
		private readonly GestureDetector _detector;

		public StackLayoutExRenderer()
		{
			_listener = new GestureListenerEx();
			_detector = new GestureDetector(_listener);
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e)
		{
			base.OnElementChanged(e);
			// Unsubscribing on detach stops events from reaching the detector once the element is
			// gone.
			if(e.NewElement == null)
			{
				GenericMotion -= HandleGenericMotion;
				Touch -= HandleTouch;
			}

			// Subscribing only when there is no old element keeps handlers from doubling when
			// elements are swapped.
			if (e.OldElement == null)
			{
				GenericMotion += HandleGenericMotion;
				Touch += HandleTouch;
			}
		}

		void HandleTouch (object sender, Android.Views.View.TouchEventArgs e)
		{
			_detector.OnTouchEvent(e.Event);
		}

		void HandleGenericMotion (object sender, Android.Views.View.GenericMotionEventArgs e)
		{
			// Generic motion events, such as mouse or trackpad input, go through the same detector
			// as touches.
			_detector.OnTouchEvent(e.Event);
		}
	}
}
