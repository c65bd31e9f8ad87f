/*
 * Provides a bindable top bar that hands its display to one of two inner panels, chosen by device
 * type: TopPanelNormal on phones, TopPanelFlat otherwise. PageTitle and HideTitle are bindable
 * properties whose change callbacks forward each new value to that inner panel.
 */
using Xamarin.Forms;
using BatteryStatusXamarin.Helpers;
using BatteryStatusXamarin.Model;
using BatteryStatusXamarin.CustomControls;

namespace BatteryStatusXamarin.Pages.Controls
{
	public partial class TopPanel : ContentView
	{
		public static readonly BindableProperty PageTitleProperty = BindableProperty.Create<TopPanel, string> (o => o.PageTitle, string.Empty, BindingMode.OneWay, null, OnPageTitleChanged);

		public string PageTitle
		{
			get {
				return (string)GetValue(PageTitleProperty);
			}
			set 
			{
				SetValue (PageTitleProperty, value);
			}
		}	

		public static readonly BindableProperty HideTitleProperty = BindableProperty.Create<TopPanel, bool> (o => o.HideTitle, false, BindingMode.OneWay, null, OnHideTitleChanged);

		public bool HideTitle
		{
			get { 
				return (bool)GetValue(HideTitleProperty);
			}
			set 
			{
				SetValue (HideTitleProperty, value);
			}
		}

		/// <summary>
		/// The cast matches the constructor's choice only while DeviceHelper.IsPhone gives the same
		/// answer and Content has not been replaced.
		/// </summary>
		static void OnPageTitleChanged(BindableObject bindable, string oldvalue, string newvalue)
		{
			TopPanel control = bindable as TopPanel;
			if (DeviceHelper.IsPhone ())
				((TopPanelNormal)control.Content).PageTitle = newvalue;
			else ((TopPanelFlat)control.Content).PageTitle = newvalue;
		}

		static void OnHideTitleChanged(BindableObject bindable, bool oldvalue, bool newvalue)
		{
			TopPanel control = bindable as TopPanel;
			if (DeviceHelper.IsPhone ())
				((TopPanelNormal)control.Content).HideTitle = newvalue;
			else ((TopPanelFlat)control.Content).HideTitle = newvalue;
		}

	
		public TopPanel ()
		{
			InitializeComponent();
			// At this point the properties hold their defaults (empty title, false); values set
			// afterwards reach the inner panel through the change callbacks.
			if (DeviceHelper.IsPhone())
				Content = new TopPanelNormal{ PageTitle = this.PageTitle, HideTitle = HideTitle };
			else Content = new TopPanelFlat{ PageTitle = this.PageTitle, HideTitle = HideTitle};
		}

	}
}
