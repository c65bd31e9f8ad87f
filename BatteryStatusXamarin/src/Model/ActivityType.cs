/*
 * Activity kinds with explicit values 0 to 6, declared out of numeric order.
 */
namespace BatteryStatusXamarin.Model
{
	public enum ActivityType
	{
		Games2d = 4,
		Games3d = 5,
		GPS = 6,
		Internet = 2,
        Music = 1,
		Reading = 3,
		Video = 0
	}
}
