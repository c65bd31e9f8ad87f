/*
 * Repository for ReportHistory entries that adds no members to its generic base.
 */
using Shared.Model;

namespace BatteryStatusXamarin.Repository.Interfaces
{
    public interface IReport_HistoryRepository : IBatteryLogHistoryEntryBaseRepository<ReportHistory>
    {
    }
}
