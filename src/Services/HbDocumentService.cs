/*
 * Reads HbDocument rows by store, topic or id through one injected repository, and passes
 * single-row inserts, updates and deletes straight to it, with only updates stamping a change
 * time.
 */
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain;
using Nop.Data;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Services;

/// <summary>
/// hb_Document CRUD. Kein Cache.
/// </summary>
public class HbDocumentService : IHbDocumentService
{
    private readonly IRepository<HbDocument> _documentRepository;

    public HbDocumentService(IRepository<HbDocument> documentRepository)
    {
        _documentRepository = documentRepository;
    }

    /// <summary>
    /// Matches StoreId exactly and sorts by DisplayOrder, then Id, so documents with equal
    /// DisplayOrder still come back in a fixed order.
    /// </summary>
    public virtual async Task<IList<HbDocument>> GetByScopeAsync(int storeId)
    {
        return await _documentRepository.Table
            .Where(d => d.StoreId == storeId)
            .OrderBy(d => d.DisplayOrder)
            .ThenBy(d => d.Id)
            .ToListAsync();
    }

    public virtual async Task<IList<HbDocument>> GetByTopicIdAsync(int topicId)
    {
        // A topic id of zero or below returns an empty list without querying the table.
        if (topicId <= 0)
            return new List<HbDocument>();

        return await _documentRepository.Table
            .Where(d => d.TopicId == topicId)
            .OrderBy(d => d.StoreId)
            .ThenBy(d => d.DisplayOrder)
            .ToListAsync();
    }

    public virtual async Task<HbDocument?> GetByIdAsync(int id)
    {
        // An id of zero or below returns null without a lookup.
        if (id <= 0)
            return null;

        return await _documentRepository.GetByIdAsync(id);
    }

    public virtual async Task InsertAsync(HbDocument document)
    {
        ArgumentNullException.ThrowIfNull(document);

        // The false argument turns off the repository's event publishing for this insert.
        await _documentRepository.InsertAsync(document, false);
    }

    public virtual async Task UpdateAsync(HbDocument document)
    {
        ArgumentNullException.ThrowIfNull(document);

        // UpdatedOnUtc is set on the passed entity before it is saved; inserts leave it as given.
        document.UpdatedOnUtc = DateTime.UtcNow;
        await _documentRepository.UpdateAsync(document, false);
    }

    public virtual async Task DeleteAsync(HbDocument document)
    {
        ArgumentNullException.ThrowIfNull(document);

        await _documentRepository.DeleteAsync(document, false);
    }
}
