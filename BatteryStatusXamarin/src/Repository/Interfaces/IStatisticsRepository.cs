/*
 * Storage contract for Statistics records: insert one, query them by a DateTime, or clear them.
 */
using Shared.Model;
using System;
using System.Collections.Generic;

namespace BatteryStatusXamarin.Repository.Interfaces
{
    public interface IStatisticsRepository
    {
        void InsertStat(Statistics stat);
        IEnumerable<Statistics> GetStats(DateTime time);
        void Clear();
    }
}
