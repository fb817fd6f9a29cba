using System.Data;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Logger;
using Nop.Core;
using Nop.Data;
using Nop.Services.Configuration;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Services;

/// <annotation>
/// <view name="DE">
/// Schreibt und liest Log-Einträge für das Handlerbund-Legal-Texts-Plugin.
/// </view>
/// <view name="EN">
/// Writes and reads log entries for the Handlerbund Legal Texts plugin.
/// </view>
/// </annotation>
public class HbLogService : IHbLogService
{
    private readonly FNSLogger _fnsLogger;
    private readonly IRepository<HbLog> _logRepository;
    private readonly ISettingService _settingService;

    /// <annotation>
    /// <view name="DE">
    /// Initialisiert eine neue Instanz.
    /// </view>
    /// <view name="EN">
    /// Initializes a new instance.
    /// </view>
    /// </annotation>
    public HbLogService(
        FNSLogger fnsLogger,
        IRepository<HbLog> logRepository,
        ISettingService settingService)
    {
        _fnsLogger = fnsLogger;
        _logRepository = logRepository;
        _settingService = settingService;
    }

    /// <annotation>
    /// <view name="DE">
    /// Fügt einen Log-Eintrag hinzu.
    /// </view>
    /// <view name="EN">
    /// Inserts a log entry.
    /// </view>
    /// </annotation>
    public virtual async Task InsertAsync(HbLog logItem)
    {
        if (logItem == null)
            return;

        try
        {
            var settings = await _settingService.LoadSettingAsync<HandlerbundLegalTextsSettings>();

            if (settings.showDebugInfo)
                await _fnsLogger.LogMessageAsync(
                    $"[{logItem.LogType}][{logItem.LogLevel}][{logItem.Source}] Store={logItem.StoreId}, Doc={logItem.DocumentId}, Lang={logItem.LanguageCode}, Topic={logItem.TopicId}, Message={logItem.Message}" +
                    (string.IsNullOrEmpty(logItem.Details) ? string.Empty : Environment.NewLine + logItem.Details));

            var shouldLog = settings.LogMode switch
            {
                HbLogMode.ChangesAndErrors => logItem.LogLevel != HbLogLevel.Info,
                HbLogMode.ErrorsOnly => logItem.LogLevel == HbLogLevel.Error,
                _ => true
            };

            if (!shouldLog)
                return;

            logItem.DocumentId = CommonHelper.EnsureMaximumLength(logItem.DocumentId, HandlerbundLegalTextsDefaults.MaxDocumentIdLength);
            logItem.DocumentName = CommonHelper.EnsureMaximumLength(logItem.DocumentName, HandlerbundLegalTextsDefaults.MaxDocumentNameLength);
            logItem.LanguageCode = CommonHelper.EnsureMaximumLength(logItem.LanguageCode, HandlerbundLegalTextsDefaults.MaxLanguageCodeLength);
            logItem.Message = CommonHelper.EnsureMaximumLength(logItem.Message, HandlerbundLegalTextsDefaults.MaxMessageLength);
            logItem.Details = CommonHelper.EnsureMaximumLength(logItem.Details, HandlerbundLegalTextsDefaults.MaxLoggedDetailsLength);

            if (logItem.CreatedOnUtc == default)
                logItem.CreatedOnUtc = DateTime.UtcNow;

            await _logRepository.InsertAsync(logItem, false);
        }
        catch (Exception ex)
        {
            try
            {
                await _fnsLogger.LogMessageAsync("HbLogService.InsertAsync failed: " + ex.Message);
            }
            catch
            {
                // never throw from logging
            }
        }
    }

    /// <annotation>
    /// <view name="DE">
    /// Sucht Log-Einträge mit Filtern und Paging.
    /// </view>
    /// <view name="EN">
    /// Searches log entries with filters and paging.
    /// </view>
    /// </annotation>
    public virtual async Task<IPagedList<HbLog>> SearchAsync(
        DateTime? createdFromUtc = null,
        DateTime? createdToUtc = null,
        int? storeId = null,
        int? logTypeId = null,
        int? logLevelId = null,
        int? topicId = null,
        string? searchText = null,
        int pageIndex = 0,
        int pageSize = int.MaxValue)
    {
        var query = _logRepository.Table;

        if (createdFromUtc.HasValue)
            query = query.Where(l => l.CreatedOnUtc >= createdFromUtc.Value);

        if (createdToUtc.HasValue)
            query = query.Where(l => l.CreatedOnUtc <= createdToUtc.Value);

        if (storeId.HasValue)
            query = query.Where(l => l.StoreId == storeId.Value);

        if (logTypeId.HasValue)
            query = query.Where(l => l.LogTypeId == logTypeId.Value);

        if (logLevelId.HasValue)
            query = query.Where(l => l.LogLevelId == logLevelId.Value);

        if (topicId.HasValue)
            query = query.Where(l => l.TopicId == topicId.Value);

        if (!string.IsNullOrWhiteSpace(searchText))
        {
            var text = searchText.Trim();
            query = query.Where(l =>
                l.DocumentName.Contains(text) ||
                l.DocumentId.Contains(text) ||
                l.Message.Contains(text));
        }

        query = query.OrderByDescending(l => l.CreatedOnUtc).ThenByDescending(l => l.Id);

        return await query.ToPagedListAsync(pageIndex, pageSize);
    }

    /// <annotation>
    /// <view name="DE">
    /// Liefert einen Log-Eintrag per Id.
    /// </view>
    /// <view name="EN">
    /// Gets a log entry by id.
    /// </view>
    /// </annotation>
    public virtual async Task<HbLog?> GetByIdAsync(int id)
    {
        if (id <= 0)
            return null;

        return await _logRepository.GetByIdAsync(id);
    }

    /// <annotation>
    /// <view name="DE">
    /// Löscht einen Log-Eintrag.
    /// </view>
    /// <view name="EN">
    /// Deletes a log entry.
    /// </view>
    /// </annotation>
    public virtual async Task DeleteAsync(HbLog logItem)
    {
        ArgumentNullException.ThrowIfNull(logItem);
        await _logRepository.DeleteAsync(logItem, false);
    }

    /// <annotation>
    /// <view name="DE">
    /// Löscht mehrere Log-Einträge per Id.
    /// </view>
    /// <view name="EN">
    /// Deletes multiple log entries by id.
    /// </view>
    /// </annotation>
    public virtual async Task DeleteAsync(int[] ids)
    {
        if (ids == null || ids.Length == 0)
            return;

        foreach (var id in ids.Distinct())
        {
            var item = await GetByIdAsync(id);

            if (item != null)
                await DeleteAsync(item);
        }
    }

    /// <annotation>
    /// <view name="DE">
    /// Löscht alle Log-Einträge.
    /// </view>
    /// <view name="EN">
    /// Deletes all log entries.
    /// </view>
    /// </annotation>
    public virtual async Task ClearAsync()
    {
        await _logRepository.TruncateAsync();
    }

    /// <annotation>
    /// <view name="DE">
    /// Löscht Log-Einträge anhand der Aufbewahrungstage.
    /// </view>
    /// <view name="EN">
    /// Deletes log entries based on retention days.
    /// </view>
    /// </annotation>
    public virtual async Task DeleteOldRecordsAsync()
    {
        var settings = await _settingService.LoadSettingAsync<HandlerbundLegalTextsSettings>();

        if (settings.LogRetentionDays <= 0)
            return;

        var createdBeforeUtc = DateTime.UtcNow.AddDays(-settings.LogRetentionDays);

        await _logRepository.DeleteAsync(l => l.CreatedOnUtc < createdBeforeUtc);
    }
}
