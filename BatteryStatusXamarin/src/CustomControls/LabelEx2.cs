/*
 * A Label subclass that declares no members of its own.
 */
using Xamarin.Forms;

namespace BatteryStatusXamarin.CustomControls
{
    public class LabelEx2 : Label
    {
       

    }
}
