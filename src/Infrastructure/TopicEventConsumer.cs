/*
 * Responds to the deletion of a nopCommerce topic by detaching every plugin document that was
 * linked to it. Each such document has its topic link cleared and is disabled. Its status is set
 * to TopicMissing with a localized message, it is saved, and an error-level transfer log entry is
 * written for it. Any exception is caught and sent to the nop logger, so it never reaches the
 * event publisher.
 */
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Services;
using Nop.Core;
using Nop.Core.Domain.Topics;
using Nop.Core.Events;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Logging;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Infrastructure;

/// <summary>
/// Reacts when a nop topic is deleted: documents pointing at it are disabled and marked TopicMissing.
/// </summary>
public class TopicEventConsumer : IConsumer<EntityDeletedEvent<Topic>>
{
    private readonly IHbDocumentService _documentService;
    private readonly IHbLogService _logService;
    private readonly ILocalizationService _localizationService;
    private readonly ILogger _logger;

    public TopicEventConsumer(IHbDocumentService documentService,
        IHbLogService logService,
        ILocalizationService localizationService,
        ILogger logger)
    {
        _documentService = documentService;
        _logService = logService;
        _localizationService = localizationService;
        _logger = logger;
    }

    public async Task HandleEventAsync(EntityDeletedEvent<Topic> eventMessage)
    {
        var topic = eventMessage?.Entity;
        // A missing entity, or one with Id 0, cannot match a stored document, so there is nothing
        // to do.
        if (topic is null || topic.Id == 0)
            return;

        try
        {
            var documents = await _documentService.GetByTopicIdAsync(topic.Id);
            // With no linked documents, the handler returns before fetching the localized message.
            if (documents.Count == 0)
                return;

            // The message is fetched once and reused for every document.
            var message = await _localizationService.GetResourceAsync(HandlerbundLegalTextsDefaults.LocaleKeys.LogMessageTopicMissing);

            foreach (var document in documents)
            {
                // Setting the link to 0 breaks it, so the document no longer points at the deleted
                // topic.
                document.TopicId = 0;
                document.Enabled = false;
                document.Status = HbDocumentStatus.TopicMissing;
                // The message is cut to the stored maximum length here, while the log entry below
                // keeps the full text.
                document.LastMessage = CommonHelper.EnsureMaximumLength(message, HandlerbundLegalTextsDefaults.MaxMessageLength);
                // Each document is saved one at a time, so a failure partway leaves the earlier
                // documents already updated and logged.
                await _documentService.UpdateAsync(document);

                await _logService.InsertAsync(new HbLog
                {
                    StoreId = document.StoreId,
                    LogType = HbLogType.TextTransfer,
                    LogLevel = HbLogLevel.Error,
                    Source = HbRunSource.Manual,
                    DocumentId = document.DocumentId,
                    DocumentName = document.DocumentName,
                    TopicId = topic.Id,
                    Message = message,
                    Details = $"Topic {topic.Id} was deleted, system name: {topic.SystemName}",
                    CreatedOnUtc = DateTime.UtcNow
                });
            }
        }
        catch (Exception exception)
        {
            await _logger.ErrorAsync("Handlerbund Legal Texts - topic deletion handling failed", exception);
        }
    }
}
