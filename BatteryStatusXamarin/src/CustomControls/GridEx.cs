/*
 * A Grid that also carries a two-slot int Location array and an untyped ViewGroup object.
 */
using Xamarin.Forms;

namespace BatteryStatusXamarin.CustomControls
{
    public class GridEx : Grid
    {
        /// <summary>
        /// The constructor allocates this array with two zeroed elements, so it is never null on a
        /// new instance.
        /// </summary>
        public int[] Location;

        public object ViewGroup;

        public GridEx()
        {
            Location = new int[2];
        }
    }
}
