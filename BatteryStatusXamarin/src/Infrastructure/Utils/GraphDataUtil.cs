/*
 * Declares a public class with no members, fields or methods.
 */
namespace BatteryStatusXamarin.Infrastructure.Utils
{
    public class GraphDataUtil
    {
    }
}
