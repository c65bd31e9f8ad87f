/*
 * Exposes the whole battery log and its latest entries, and reloads it.
 */
using Shared.Model;
using System.Collections.Generic;

namespace Shared.Services
{
    public interface ILogService
    {
        List<LogItem> WholeLog { get; }
        List<LogItem> LogLastEntries { get; }
        void ReloadWholeLog();
    }
}
