/*
 * One navigation drawer entry. MenuType starts as MainPage, and ToString returns Name so lists
 * show the label.
 */
namespace BatteryStatusXamarin.Model
{
    public class NavigationDrawerItem
    {
        public NavigationDrawerItem()
        {
            MenuType = MenuType.MainPage;
        }

        public string Name { get; set; }
        public string Icon { get; set; }
        public MenuType MenuType { get; set; }
        public string StyleId { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
