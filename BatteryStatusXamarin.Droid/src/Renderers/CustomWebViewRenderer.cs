/*
 * Replaces the Forms WebView's native view with a new Android WebView that has JavaScript enabled,
 * loads the CustomWebView's Url and keeps link navigation inside itself. The element raises
 * OnJsEval and OnScrollBy, and the renderer forwards them to the stored native view as script
 * evaluation and vertical scrolling. On each element change, handlers are removed from the old
 * element and added to the new one.
 */
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using BatteryStatusXamarin.Droid.Renderers;
using Android.Content;
using Android.Webkit;
using BatteryStatusXamarin.CustomControls;
using Android.Graphics;
using Android.Provider;

[assembly: ExportRenderer(typeof(CustomWebView), typeof(CustomWebViewRenderer))]

namespace BatteryStatusXamarin.Droid.Renderers
{
	public class CustomWebViewRenderer : WebViewRenderer
	{
		Android.Webkit.WebView _view;

		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
		{
			if(e.OldElement is CustomWebView old)
			{
				old.OnJsEval -= Vw_OnJsEval;
				old.OnScrollBy -= Vw_OnScrollBy;
			}
			if(Element != null)
			{
				// The renderer is registered for CustomWebView, so the cast is expected to
				// succeed.
				var view = Element as CustomWebView;
				_view = new Android.Webkit.WebView(Xamarin.Forms.Forms.Context);
				// The size is taken from the element's Width and Height at this moment, truncated
				// to whole pixels.
				_view.LayoutParameters = new global::Android.Widget.LinearLayout.LayoutParams((int)view.Width, (int)view.Height);
				_view.Settings.JavaScriptEnabled = true;
				_view.Settings.AllowContentAccess = true;
				_view.Settings.LoadsImagesAutomatically = true;
				_view.SetWebViewClient(new MyWebViewClient());
				_view.LoadUrl(view.Url);
				// The old element's handlers are removed above, so only the current element
				// reaches this view.
				view.OnJsEval += Vw_OnJsEval;
				view.OnScrollBy += Vw_OnScrollBy;
				SetNativeControl(_view);
			}				
		}

		void Vw_OnScrollBy(object sender, int e)
		{
			// The null check covers events raised before any native view has been created.
			if(_view != null)
				_view.ScrollBy(0, e);
		}

		void Vw_OnJsEval(object sender, string e)
		{
			// The null callback means the script's result is discarded.
			if(_view != null)
				_view.EvaluateJavascript(e, null);
		}

		public class MyWebViewClient : WebViewClient
		{
			public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, string url)
			{
				// Loading the URL in the same view and returning true keeps followed links inside
				// this WebView.
				view.LoadUrl(url);
				return true;
			}

			public override void OnPageStarted(Android.Webkit.WebView view, string url, global::Android.Graphics.Bitmap favicon)
			{
				base.OnPageStarted(view, url, favicon);
			}

			public override void OnPageFinished(Android.Webkit.WebView view, string url)
			{
				base.OnPageFinished(view, url);
			}

			public override void OnReceivedError(Android.Webkit.WebView view, ClientError errorCode, string description, string failingUrl)
			{
				base.OnReceivedError(view, errorCode, description, failingUrl);
			}
		}
	}
}
