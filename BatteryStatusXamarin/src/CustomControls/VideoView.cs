/*
 * A View that exposes a two-way bindable FileSource, which defaults to an empty string. Stop
 * forwards to whatever delegate has been assigned to StopAction.
 */
using System;
using Xamarin.Forms;

namespace BatteryStatusXamarin.CustomControls
{

    public class VideoView : View
    {
        #region fields

        public Action StopAction;

        #endregion fields

        #region binding

        public static readonly BindableProperty FileSourceProperty =
            BindableProperty.Create((VideoView p) => p.FileSource, string.Empty, BindingMode.TwoWay);

        public string FileSource
        {
            get { return (string)GetValue(FileSourceProperty); }
            set { SetValue(FileSourceProperty, value); }
        }

        #endregion binding

        #region interfaces
        #endregion interfaces

        public void Stop()
        {
            // If no StopAction has been assigned, Stop does nothing.
            if (StopAction != null)
                StopAction();
        }

    }
}
