using System.Threading.Tasks;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain;
using Nop.Core;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Services;

/// <summary>
/// Exposes database access for the HbHistory entity
/// </summary>
public interface IHbHistoryService
{
    /// <summary>
    /// Add a history entry and keep the given number of versions
    /// </summary>
    Task InsertAsync(HbHistory history, int keepVersions);

    /// <summary>
    /// Get the history entries matching the filter
    /// </summary>
    Task<IPagedList<HbHistory>> SearchAsync(int? storeId = default, int? topicId = default,
        int? languageId = default, string searchText = null, int pageIndex = 0, int pageSize = int.MaxValue);

    /// <summary>
    /// Get a history entry by identifier
    /// </summary>
    Task<HbHistory> GetByIdAsync(int id);

    /// <summary>
    /// Delete a history entry
    /// </summary>
    Task DeleteAsync(HbHistory history);

    /// <summary>
    /// Delete history entries by identifier
    /// </summary>
    Task DeleteAsync(int[] ids);
}
