/*
 * A Label subclass with no members of its own.
 */
using Xamarin.Forms;

namespace BatteryStatusXamarin.CustomControls
{
    public class LabelEx : Label
    {
    }
}
