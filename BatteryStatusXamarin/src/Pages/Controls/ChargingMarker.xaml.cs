/*
 * Marker view that shows an image loaded from a file and can open a tooltip over its grid, first
 * storing the grid's window position from the platform display service.
 */
using BatteryStatusXamarin.CustomControls;
using BatteryStatusXamarin.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BatteryStatusXamarin.Pages.Controls
{
    public partial class ChargingMarker : ContentView
    {
        Tooltip _tooltip;
        public ChargingMarker(string icon)
        {
            InitializeComponent();
            // The icon argument is a file name or path that ImageSource.FromFile resolves.
            Icon.Source = ImageSource.FromFile(icon);
        }


        public void ShowTooltip(string text)
        {
            var displayService = DependencyService.Get<IDisplay>();

            ChargingMarkerGridEx.Location = displayService.GetLocationInWindow(ChargingMarkerGridEx.ViewGroup);
            var density = displayService.Density;

            _tooltip = new Tooltip(ChargingMarkerGridEx, text, 1, 1);
            _tooltip.Open();
        }

        public void CloseTooltip()
        {
            // _tooltip stays null until ShowTooltip runs, so closing before any show does nothing.
            if (_tooltip != null)
                _tooltip.Close();
        }
    }
}
