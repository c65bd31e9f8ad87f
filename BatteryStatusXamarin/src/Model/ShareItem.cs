/*
 * Data for one share button: destination, label, icon and background colour.
 */
using Xamarin.Forms;

namespace BatteryStatusXamarin.Model
{

    public class ShareItem
    {
        public ShareDestination Id { get; set; }
        public string Text { get; set; }
        public string Icon { get; set; }
        public Color BackgroundColor { get; set; }
    }
}
