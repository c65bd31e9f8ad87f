/*
 * Declares a generic interface over type T that has no members.
 */
namespace BatteryStatusXamarin.Repository.Interfaces
{
    public interface IBatteryLogHistoryEntryBaseRepository<T>
    {
    }
}
