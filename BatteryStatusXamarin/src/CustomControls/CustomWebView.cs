/*
 * A WebView that exposes script evaluation and vertical scrolling as events. JsEval and ScrollBy
 * only raise OnJsEval and OnScrollBy, so nothing happens unless a handler subscribes.
 */
using System;

using Xamarin.Forms;

namespace BatteryStatusXamarin.CustomControls
{
    public class CustomWebView : WebView
    {
        #region String - Url

        /// <summary>
        /// A plain property, not bindable, so setting it raises no change notification.
        /// </summary>
        public string Url { get; set; }

        #endregion

        #region OnJSEval

        public event EventHandler<string> OnJsEval;
        public void JsEval(string eval)
        {
            OnJsEval?.Invoke(this, eval);
        }

        #endregion

        #region ScrollBy

        public event EventHandler<int> OnScrollBy;
        public void ScrollBy(int y)
        {
            OnScrollBy?.Invoke(this, y);
        }

        #endregion
    }
}
