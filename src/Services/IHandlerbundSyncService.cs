using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain;
using Nop.Core.Domain.Topics;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Services;

/// <summary>
/// Exposes methods for the synchronization process and the related service operations
/// </summary>
public interface IHandlerbundSyncService
{
    /// <summary>
    /// Get the store scopes
    /// </summary>
    Task<IList<int>> GetScopesAsync();

    /// <summary>
    /// Get the effective scope for a store scope
    /// </summary>
    Task<int> GetEffectiveScopeAsync(int storeScope);

    /// <summary>
    /// Test the connection to the service and report the details of its answer
    /// </summary>
    Task<(bool Success, string Message, string Details)> TestConnectionAsync(int scope);

    /// <summary>
    /// Refresh the offered document list
    /// </summary>
    Task<(bool Success, string Message, int Count, string ApiResponse)> RefreshDocumentsAsync(int scope, HbRunSource source);

    /// <summary>
    /// Perform the synchronization for one scope or for every scope
    /// </summary>
    Task<HbRunResult> SynchronizeAsync(int? scope, HbRunSource source);

    /// <summary>
    /// Create a new topic from a document for the given store
    /// </summary>
    Task<Topic> CreateTopicAsync(HbDocument document, int scope);

    /// <summary>
    /// Restore a topic from its history entry
    /// </summary>
    Task<(bool Success, string Message)> RestoreAsync(int historyId);

    /// <summary>
    /// Get the message for an error code
    /// </summary>
    Task<string> GetErrorMessageAsync(string errorCode, int httpStatus = 0);

    /// <summary>
    /// Format a run result
    /// </summary>
    Task<string> FormatRunResultAsync(HbRunResult result);
}
