/*
 * Event arguments that carry one or four typed values, plus a helper that raises a one-value
 * event. A T converts implicitly to EventArgs<T>, so a bare value can be passed where the argument
 * object is expected.
 */
using System;

namespace BatteryStatusXamarin.Helpers
{
    public class EventArgs<T> : EventArgs
    {
        public T Value { get; private set; }

        public EventArgs(T value)
        {
            Value = value;
        }

        public static implicit operator EventArgs<T>(T value)
        {
            return new EventArgs<T>(value);
        }
    }

    public class EventArgs<T1, T2, T3, T4> : EventArgs
    {
        public T1 Value1 { get; private set; }
        public T2 Value2 { get; private set; }
        public T3 Value3 { get; private set; }
        public T4 Value4 { get; private set; }

        public EventArgs(T1 value1, T2 value2, T3 value3, T4 value4)
        {
            Value1 = value1;
            Value2 = value2;
            Value3 = value3;
            Value4 = value4;
        }
    }

    public static class EventExtensions
    {
        public static void Invoke<T>(EventHandler<EventArgs<T>> handler, object sender, T value)
        {
            // The null-conditional call makes raising an event that has no subscribers do nothing.
            handler?.Invoke(sender, new EventArgs<T>(value));
        }
    }
}
