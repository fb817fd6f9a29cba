/*
 * Stores and queries snapshot records of legal-text documents through a nopCommerce repository,
 * and caps how many snapshots are kept for each topic and language. Inserting cuts text fields to
 * length, stamps a creation time, saves the record, then deletes every record for the same topic
 * and language that is not among the newest retained ones. Searching applies optional filters and
 * pages results newest first.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain;
using Nop.Core;
using Nop.Data;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Services;

public class HbHistoryService : IHbHistoryService
{
    private readonly IRepository<HbHistory> _historyRepository;

    public HbHistoryService(IRepository<HbHistory> historyRepository)
    {
        _historyRepository = historyRepository;
    }

    public virtual async Task InsertAsync(HbHistory history, int keepVersions)
    {
        ArgumentNullException.ThrowIfNull(history);

        // Values longer than the configured maxima are cut before saving.
        history.DocumentId = CommonHelper.EnsureMaximumLength(history.DocumentId, HandlerbundLegalTextsDefaults.MaxDocumentIdLength);
        history.DocumentName = CommonHelper.EnsureMaximumLength(history.DocumentName, HandlerbundLegalTextsDefaults.MaxDocumentNameLength);
        history.LanguageCode = CommonHelper.EnsureMaximumLength(history.LanguageCode, HandlerbundLegalTextsDefaults.MaxLanguageCodeLength);
        // A timestamp set by the caller is kept, and it decides where this record falls in the
        // pruning order below.
        if (history.CreatedOnUtc == default)
        {
            history.CreatedOnUtc = DateTime.UtcNow;
        }

        // Insert the new snapshot.
        await _historyRepository.InsertAsync(history, publishEvent: false);

        // Prune beyond keepVersions (kept between 1 and 100).
        var keepCap = Math.Clamp(keepVersions, 1, 100);
        // Gets the ids of the newest keepCap records, with ties on CreatedOnUtc broken by the
        // higher Id. For example, a keepVersions of 0 becomes 1, so only the single newest record
        // survives.
        var keptIds = await _historyRepository.Table
            .Where(h => h.TopicId == history.TopicId
                     && h.LanguageId == history.LanguageId)
            .OrderByDescending(h => h.CreatedOnUtc)
            .ThenByDescending(h => h.Id)
            .Select(h => h.Id)
            .Take(keepCap)
            .ToListAsync();

        // Copied into locals so the delete predicate captures plain ints rather than the entity.
        var topicId = history.TopicId;
        var languageId = history.LanguageId;

        await _historyRepository.DeleteAsync(h =>
            h.TopicId == topicId
            && h.LanguageId == languageId
            && !keptIds.Contains(h.Id), publishEvent: false);
    }

    public virtual async Task<IPagedList<HbHistory>> SearchAsync(
        int? storeId = null,
        int? topicId = null,
        int? languageId = null,
        string searchText = null,
        int pageIndex = 0,
        int pageSize = int.MaxValue)
    {
        var query = _historyRepository.Table;

        if (storeId.HasValue)
        {
            query = query.Where(h => h.StoreId == storeId.Value);
        }

        if (topicId.HasValue)
        {
            query = query.Where(h => h.TopicId == topicId.Value);
        }

        if (languageId.HasValue)
        {
            query = query.Where(h => h.LanguageId == languageId.Value);
        }

        // Whitespace-only text adds no filter; otherwise the trimmed text must appear within the
        // name or the id.
        if (!string.IsNullOrWhiteSpace(searchText))
        {
            var text = searchText.Trim();
            query = query.Where(h => h.DocumentName.Contains(text)
                                  || h.DocumentId.Contains(text));
        }

        query = query
            .OrderByDescending(h => h.CreatedOnUtc)
            .ThenByDescending(h => h.Id);

        // With the default page size, every match comes back on one page.
        return await query.ToPagedListAsync(pageIndex, pageSize);
    }

    public virtual async Task<HbHistory> GetByIdAsync(int id)
    {
        // Non-positive ids return null without querying.
        if (id <= 0)
        {
            return null;
        }

        return await _historyRepository.GetByIdAsync(id);
    }

    public virtual async Task DeleteAsync(HbHistory history)
    {
        ArgumentNullException.ThrowIfNull(history);

        await _historyRepository.DeleteAsync(history, false);
    }

    public virtual Task DeleteAsync(int[] ids)
    {
        // A null or empty array leaves the repository untouched.
        if (ids is null || ids.Length == 0)
        {
            return Task.CompletedTask;
        }

        return _historyRepository.DeleteAsync(h => ids.Contains(h.Id));
    }
}
