/*
 * Wraps GestureDetector's simple listener so callers can subscribe to long-press, single-tap-up
 * and fling gestures as C# events. Each of these three overrides raises its event before handing
 * the call to the base class, while the remaining overrides only forward to the base.
 */
using System;
using Android.Views;
using BatteryStatusXamarin.Helpers;

namespace BatteryStatusXamarin.Droid.Helpers
{
    public class GestureListenerEx : GestureDetector.SimpleOnGestureListener
    {
        public event EventHandler<EventArgs<MotionEvent>> OnLongPressEvent;
        public event EventHandler<EventArgs<MotionEvent>> OnSingleTapUpEvent;
        public event EventHandler<EventArgs<MotionEvent, MotionEvent, float, float>> OnFlingEvent;

        public override void OnLongPress(MotionEvent e)
        {
            // Passing e directly relies on a conversion from MotionEvent to
            // EventArgs<MotionEvent>; nothing is raised when no handler is attached.
            OnLongPressEvent?.Invoke(this, e);
            base.OnLongPress(e);
        }

        public override bool OnDoubleTap(MotionEvent e)
        {
            return base.OnDoubleTap(e);
        }

        public override bool OnDoubleTapEvent(MotionEvent e)
        {
            return base.OnDoubleTapEvent(e);
        }

        public override bool OnSingleTapUp(MotionEvent e)
        {
            OnSingleTapUpEvent?.Invoke(this, e);
            // The return value comes from the base class, so handlers cannot change whether the
            // tap is consumed.
            return base.OnSingleTapUp(e);
        }

        public override bool OnDown(MotionEvent e)
        {
            return base.OnDown(e);
        }

        public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            // Both motion events and the two velocities, in pixels per second, reach handlers in
            // one argument object.
            OnFlingEvent?.Invoke(this, new EventArgs<MotionEvent, MotionEvent, float, float>(e1, e2, velocityX, velocityY));
            return base.OnFling(e1, e2, velocityX, velocityY);
        }

        public override bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            return base.OnScroll(e1, e2, distanceX, distanceY);
        }
  
        public override void OnShowPress(MotionEvent e)
        {
            base.OnShowPress(e);
        }

        public override bool OnSingleTapConfirmed(MotionEvent e)
        {
            return base.OnSingleTapConfirmed(e);
        }
    }
}
