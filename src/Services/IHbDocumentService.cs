using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Services;

/// <summary>
/// Exposes database access for the HbDocument entity
/// </summary>
public interface IHbDocumentService
{
    /// <summary>
    /// Get the documents of a given scope
    /// </summary>
    Task<IList<HbDocument>> GetByScopeAsync(int storeId);

    /// <summary>
    /// Get the documents of a topic
    /// </summary>
    Task<IList<HbDocument>> GetByTopicIdAsync(int topicId);

    /// <summary>
    /// Get a document by identifier
    /// </summary>
    Task<HbDocument> GetByIdAsync(int id);

    /// <summary>
    /// Add a document
    /// </summary>
    Task InsertAsync(HbDocument document);

    /// <summary>
    /// Update a document
    /// </summary>
    Task UpdateAsync(HbDocument document);

    /// <summary>
    /// Delete a document
    /// </summary>
    Task DeleteAsync(HbDocument document);
}
