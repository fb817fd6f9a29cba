using System;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain;
using Nop.Core;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Services;

/// <summary>
/// Exposes database access for the HbLog entity
/// </summary>
public interface IHbLogService
{
    /// <summary>
    /// Add a log entry
    /// </summary>
    Task InsertAsync(HbLog logItem);

    /// <summary>
    /// Get the log entries matching the filter
    /// </summary>
    Task<IPagedList<HbLog>> SearchAsync(DateTime? createdFromUtc = default, DateTime? createdToUtc = default,
        int? storeId = default, int? logTypeId = default, int? logLevelId = default, int? topicId = default,
        string searchText = null, int pageIndex = 0, int pageSize = int.MaxValue);

    /// <summary>
    /// Get a log entry by identifier
    /// </summary>
    Task<HbLog> GetByIdAsync(int id);

    /// <summary>
    /// Delete a log entry
    /// </summary>
    Task DeleteAsync(HbLog logItem);

    /// <summary>
    /// Delete log entries by identifier
    /// </summary>
    Task DeleteAsync(int[] ids);

    /// <summary>
    /// Clear the whole log
    /// </summary>
    Task ClearAsync();

    /// <summary>
    /// Delete old log entries
    /// </summary>
    Task DeleteOldRecordsAsync();
}
