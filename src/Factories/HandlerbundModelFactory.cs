/*
 * Builds the view models for the plugin's admin pages and the storefront topic info block: the
 * configuration page, the log and history grids, and their detail views.
 * PrepareConfigurationModelAsync loads the store-scoped and global (store 0) settings and asks the
 * sync service for the effective document scope. It then passes that scope to
 * PrepareDocumentModelsAsync, which builds each document's topic dropdown and copies that
 * document's warnings into the page-level list. The log and history lists turn filter values of 0
 * into null ("all") and convert the one-based Page to a zero-based index. They map rows through
 * PrepareToGridAsync using store-name and topic lookups loaded once per call. Store names come
 * from GetStoreScopesAsync, where id 0 maps to the localized "Standard" text.
 */
using System.Globalization;
using System.Linq.Expressions;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Models;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Services;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Domain.Topics;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Extensions;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.ScheduleTasks;
using Nop.Services.Stores;
using Nop.Services.Topics;
using Nop.Web.Framework.Models.Extensions;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Factories;

/// <summary>
/// Represents the Handlerbund data model factory.
/// </summary>
public class HandlerbundModelFactory : IHandlerbundModelFactory
{
    #region Constants

    /// <summary>
    /// Resource name prefix.
    /// </summary>
    private const string RESOURCE_NAME = InstallLocaleResources.Prefix;

    /// <summary>
    /// Schedule task type.
    /// </summary>
    private const string TASK_TYPE = HandlerbundLegalTextsDefaults.TaskType;

    /// <summary>
    /// Customer attribute for a hidden topic info block.
    /// </summary>
    private const string HIDE_BLOCK_ATTRIBUTE = HandlerbundLegalTextsDefaults.HideTopicBlockAttribute;

    #endregion Constants

    #region Fields

    /// <summary>
    /// DateTime helper.
    /// </summary>
    private readonly IDateTimeHelper _dateTimeHelper;

    /// <summary>
    /// Generic attribute service.
    /// </summary>
    private readonly IGenericAttributeService _genericAttributeService;

    /// <summary>
    /// Sync service.
    /// </summary>
    private readonly IHandlerbundSyncService _handlerbundSyncService;

    /// <summary>
    /// Document service.
    /// </summary>
    private readonly IHbDocumentService _hbDocumentService;

    /// <summary>
    /// History service.
    /// </summary>
    private readonly IHbHistoryService _hbHistoryService;

    /// <summary>
    /// Log service.
    /// </summary>
    private readonly IHbLogService _hbLogService;

    /// <summary>
    /// Language service.
    /// </summary>
    private readonly ILanguageService _languageService;

    /// <summary>
    /// Localization service.
    /// </summary>
    private readonly ILocalizationService _localizationService;

    /// <summary>
    /// Scheduler task service.
    /// </summary>
    private readonly IScheduleTaskService _scheduleTaskService;

    /// <summary>
    /// Setting service.
    /// </summary>
    private readonly ISettingService _settingService;

    /// <summary>
    /// Store service.
    /// </summary>
    private readonly IStoreService _storeService;

    /// <summary>
    /// Topic service.
    /// </summary>
    private readonly ITopicService _topicService;

    /// <summary>
    /// Work context.
    /// </summary>
    private readonly IWorkContext _workContext;

    #endregion Fields

    #region Ctor

    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    /// <param name="dateTimeHelper">DateTime helper.</param>
    /// <param name="genericAttributeService">Generic attribute service.</param>
    /// <param name="syncService">Sync service.</param>
    /// <param name="documentService">Document service.</param>
    /// <param name="historyService">History service.</param>
    /// <param name="logService">Log service.</param>
    /// <param name="languageService">Language service.</param>
    /// <param name="localizationService">Localization service.</param>
    /// <param name="scheduleTaskService">Scheduler task service.</param>
    /// <param name="settingService">Setting service.</param>
    /// <param name="storeService">Store service.</param>
    /// <param name="topicService">Topic service.</param>
    /// <param name="workContext">Work context.</param>
    public HandlerbundModelFactory(
        IDateTimeHelper dateTimeHelper,
        IGenericAttributeService genericAttributeService,
        IHandlerbundSyncService syncService,
        IHbDocumentService documentService,
        IHbHistoryService historyService,
        IHbLogService logService,
        ILanguageService languageService,
        ILocalizationService localizationService,
        IScheduleTaskService scheduleTaskService,
        ISettingService settingService,
        IStoreService storeService,
        ITopicService topicService,
        IWorkContext workContext)
    {
        _dateTimeHelper = dateTimeHelper;
        _genericAttributeService = genericAttributeService;
        _handlerbundSyncService = syncService;
        _hbDocumentService = documentService;
        _hbHistoryService = historyService;
        _hbLogService = logService;
        _languageService = languageService;
        _localizationService = localizationService;
        _scheduleTaskService = scheduleTaskService;
        _settingService = settingService;
        _storeService = storeService;
        _topicService = topicService;
        _workContext = workContext;
    }

    #endregion Ctor

    #region Helpers

    /// <summary>
    /// Normalize a language code to a lowercase two letter code.
    /// </summary>
    /// <param name="languageCode">Language code.</param>
    /// <returns>Cleaned language code.</returns>
    private static string CleanLanguageCode(string? languageCode)
    {
        // Trims the code and lowercases it with the invariant culture, so " DE " becomes "de". A
        // null input stays null through the null-conditional chain.
        var cleaned = languageCode?.Trim().ToLowerInvariant();

        // Returns null unless exactly two lowercase ASCII letters remain. So "de" passes, while
        // "de-DE" (length 5), "" and "d1" all give null. Callers rely on that null to drop invalid
        // codes or to fall back to a default.
        return string.IsNullOrEmpty(cleaned) || cleaned.Length != 2 || !cleaned.All(char.IsAsciiLetterLower) ? null : cleaned;
    }

    /// <summary>
    /// Localize the key.
    /// </summary>
    /// <param name="key">Resource key.</param>
    /// <param name="args">Extra arguments.</param>
    /// <returns>Format result.</returns>
    private async Task<string> Text(string key, params object[] args)
    {
        // Every key gets RESOURCE_NAME in front, so callers pass only the tail, such as
        // "Documents.NoTopic".
        var format = await _localizationService.GetResourceAsync(RESOURCE_NAME + key);

        // string.Format runs only when arguments are passed, so a resource with literal braces is
        // returned unchanged when no arguments are given. With arguments, the resource's {0} is
        // filled in, for example with the topic system name in the duplicate-name warning.
        return args.Length == 0 ? format : string.Format(format, args);
    }

    /// <summary>
    /// Get an enum list.
    /// </summary>
    /// <param name="value">Enum.</param>
    /// <typeparam name="TEnum">Enum type.</typeparam>
    /// <returns><![CDATA[IList<SelectListItem>]]></returns>
    private static async Task<IList<SelectListItem>> GetEnumSelectListAsync<TEnum>(TEnum value)
        where TEnum : struct, Enum
    {
        // The value argument mainly fixes TEnum, so callers can pass any member of the enum.
        var selectList = await value.ToSelectListAsync(false);

        // Each item is copied into a new SelectListItem holding only Text and Value, so Selected
        // comes out false on every entry. Returning a List lets callers insert an "All" entry at
        // index 0.
        return selectList
            .Select(item => new SelectListItem(item.Text, item.Value))
            .ToList();
    }

    /// <summary>
    /// Get the selectable store scopes.
    /// </summary>
    /// <returns>Store scope ids and names.</returns>
    private async Task<Dictionary<int, string>> GetStoreScopesAsync()
    {
        // One entry per store, keyed by store id. Callers look names up with GetValueOrDefault, so
        // an unknown id yields a null name rather than an exception.
        var stores = await _storeService.GetAllStoresAsync();
        var scopes = stores.ToDictionary(store => store.Id, store => store.Name);

        // Key 0 stands for the default scope (no specific store) and gets the localized "Standard"
        // text. This lets documentScope 0 and log or history rows with StoreId 0 show a readable
        // name.
        scopes[0] = await _localizationService.GetResourceAsync(RESOURCE_NAME + "Standard");

        return scopes;
    }

    /// <summary>
    /// Format a topic choice name and system name.
    /// </summary>
    /// <param name="topic">Topic.</param>
    /// <returns>Topic text.</returns>
    private static string ToTopicText(Topic topic)
    {
        // A null topic returns null, so callers can chain "?? $\"#{id}\"" to show a missing topic
        // by its id.
        if (topic is null)
            return null;

        // Shows only the system name when the title is blank or equal to it, otherwise "SystemName
        // - Title". For example, SystemName "Imprint" with Title "Legal notice" gives "Imprint -
        // Legal notice", while Title "Imprint" gives just "Imprint".
        return string.IsNullOrWhiteSpace(topic.Title) || topic.Title == topic.SystemName ?
            topic.SystemName :
            $"{topic.SystemName} - {topic.Title}";
    }

    /// <summary>
    /// Get a CSS class for a document state.
    /// </summary>
    /// <param name="status">Status.</param>
    /// <returns>CSS class.</returns>
    private static string ToDocumentStatusCss(HbDocumentStatus status)
    {
        // New and TopicMissing share the warning colour, Ok and Unchanged share the success
        // colour, and Error is red. Any other status value, including one added to the enum later,
        // falls back to muted.
        return status switch
        {
            HbDocumentStatus.New => "text-warning",
            HbDocumentStatus.Ok or HbDocumentStatus.Unchanged => "text-success",
            HbDocumentStatus.Error => "text-danger",
            HbDocumentStatus.TopicMissing => "text-warning",
            _ => "text-muted"
        };
    }

    /// <summary>
    /// Prepare the document models with their topic choices and warnings.
    /// </summary>
    /// <param name="model">Configuration model.</param>
    /// <param name="scope">Document scope.</param>
    /// <param name="globalSettings">Global settings.</param>
    private async Task PrepareDocumentModelsAsync(ConfigurationModel model, int scope, HandlerbundLegalTextsSettings globalSettings)
    {
        // Documents stored for the effective scope, which may differ from the store the admin
        // selected.
        var documents = await _hbDocumentService.GetByScopeAsync(scope);

        // With no documents, the method returns before loading topics or languages, leaving
        // model.Documents and model.Warnings unchanged.
        if (!documents.Any())
            return;

        // These topics feed every document's dropdown and the duplicate-name check, so they are
        // loaded once for the whole loop.
        var topics = await _topicService.GetAllTopicsAsync(scope, true, true);
        var languages = await _languageService.GetAllLanguagesAsync(true, scope);
        // Set of valid two-letter codes of the scope's languages. Entries whose UniqueSeoCode
        // fails CleanLanguageCode are dropped instead of being stored as null.
        var storeLanguageCodes = languages
            .Select(language => CleanLanguageCode(language.UniqueSeoCode))
            .Where(code => code != null)
            .ToHashSet();
        // A blank or malformed primary language setting falls back to the German default code, so
        // the unmatched-language filter always has a primary code to exclude.
        var primaryLanguage = CleanLanguageCode(globalSettings.PrimaryLanguageCode) ?? HandlerbundLegalTextsDefaults.GermanLanguageCode;
        // Both texts are resolved once outside the loop. createTopicText is a format string that
        // receives the suggested system name per document.
        var noTopicText = await Text("Documents.NoTopic");
        var createTopicText = await Text("Documents.CreateTopic");

        foreach (var row in documents)
        {
            // The suggested system name is derived from the document id and appears in the "create
            // topic" choice below.
            var suggestedSystemName = HandlerbundLegalTextsDefaults.GetSuggestedSystemName(row.DocumentId);
            // Null UTC check and change dates stay null after conversion to user time. The status
            // is shown both as localized text and as a CSS class.
            var documentModel = new HbDocumentModel
            {
                Id = row.Id,
                Enabled = row.Enabled,
                TopicId = row.TopicId,
                DocumentId = row.DocumentId,
                DocumentName = row.DocumentName,
                SuggestedSystemName = suggestedSystemName,
                AvailableLanguages = row.AvailableLanguages,
                StatusId = row.StatusId,
                Status = await _localizationService.GetLocalizedEnumAsync(row.Status),
                StatusCss = ToDocumentStatusCss(row.Status),
                LastMessage = row.LastMessage,
                LastCheckedOn = await ToUserDateTimeAsync(row.LastCheckedOnUtc),
                LastChangedOn = await ToUserDateTimeAsync(row.LastChangedOnUtc)
            };

            // Value "0" is the "no topic" choice and value "-1" the "create topic" choice. Neither
            // can collide with a real topic id, which is positive.
            documentModel.AvailableTopics.Add(new SelectListItem(noTopicText, "0"));
            documentModel.AvailableTopics.Add(new SelectListItem(string.Format(createTopicText, suggestedSystemName), "-1"));

            foreach (var topic in topics)
            {
                documentModel.AvailableTopics.Add(new SelectListItem(ToTopicText(topic), topic.Id.ToString()));
            }

            // Looks for the mapped topic among the scope's topics. A TopicId of 0 or below means
            // no mapping, so no lookup is done.
            var mappedTopic = row.TopicId > 0 ?
                topics.FirstOrDefault(topic => topic.Id == row.TopicId) :
                null;

            // The mapped topic is absent from the scope list, for example because it belongs to
            // another store scope or was deleted. It is loaded directly and appended as an extra
            // choice so the current mapping can still be selected. A deleted topic 17 appears as
            // "#17".
            if (row.TopicId > 0 && mappedTopic is null)
            {
                mappedTopic = await _topicService.GetTopicByIdAsync(row.TopicId);
                var topicText = mappedTopic is null ? $"#{row.TopicId}" : ToTopicText(mappedTopic);

                documentModel.AvailableTopics.Add(new SelectListItem(topicText, row.TopicId.ToString()));
            }

            // Selection compares string values, so TopicId 0 selects the "no topic" entry and a
            // positive id selects its topic entry. Since ids are unique, at most one item is
            // selected.
            foreach (var item in documentModel.AvailableTopics)
            {
                item.Selected = item.Value == row.TopicId.ToString();
            }

            // Lists the document's languages that no storefront language will receive: codes other
            // than German, the primary code and the scope's language codes. For example, "de, en,
            // fr" with primary "de" and store languages {de, en} gives ["fr"]. The comparison is
            // ordinal, so "EN" would not match "en".
            if (!string.IsNullOrEmpty(row.AvailableLanguages))
            {
                documentModel.UnmatchedLanguages = row.AvailableLanguages
                    .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    .Where(code => code != HandlerbundLegalTextsDefaults.GermanLanguageCode && code != primaryLanguage && !storeLanguageCodes.Contains(code))
                    .ToList();
            }

            if (row.Status == HbDocumentStatus.TopicMissing)
                documentModel.Warnings.Add(await Text("Documents.Warning.TopicMissing"));

            if (mappedTopic is not null)
            {
                // Counts only published topics with a lower id and the same system name (ignoring
                // case), so the check asks whether an earlier topic already uses that name. In the
                // all-stores scope (0), the pair only counts when at least one of the two topics
                // is not limited to stores. For example, topic 5 and topic 9 that are both
                // store-limited raise no warning there.
                var hasDuplicate = topics.Any(topic =>
                    topic.Id < mappedTopic.Id &&
                    topic.Published &&
                    string.Equals(topic.SystemName, mappedTopic.SystemName, StringComparison.OrdinalIgnoreCase) &&
                    (scope > 0 || !topic.LimitedToStores || !mappedTopic.LimitedToStores));

                if (hasDuplicate)
                    documentModel.Warnings.Add(await Text("Documents.Warning.DuplicateSystemName", mappedTopic.SystemName));

                // Checked only for enabled rows. It flags a topic that another enabled document
                // also maps to. This runs one query per mapped row.
                if (row.Enabled && (await _hbDocumentService.GetByTopicIdAsync(mappedTopic.Id))
                        .Any(other => other.Id != row.Id && other.Enabled))
                    documentModel.Warnings.Add(await Text("Documents.Warning.TopicShared"));
            }

            // Each warning is also copied to the page-level list with the document name in front,
            // for example "Imprint: ...", so warnings stay readable outside the document table.
            foreach (var warning in documentModel.Warnings)
            {
                model.Warnings.Add(string.Concat(row.DocumentName, ": ", warning));
            }

            model.Documents.Add(documentModel);
        }
    }

    #endregion Helpers

    #region Methods

    /// <summary>
    /// Prepare the configuration model with the load menu.
    /// </summary>
    /// <param name="storeScope">Store scope.</param>
    /// <returns>Configuration model.</returns>
    public virtual async Task<ConfigurationModel> PrepareConfigurationModelAsync(int storeScope)
    {
        // Store-scoped settings supply only Enabled and AccessToken below. Every other field comes
        // from globalSettings.
        var settings = await _settingService.LoadSettingAsync<HandlerbundLegalTextsSettings>(storeScope);
        // In the default scope (0 or below), the already-loaded settings serve as the global
        // settings, which avoids a second load of store 0.
        var globalSettings = storeScope <= 0 ?
            settings :
            await _settingService.LoadSettingAsync<HandlerbundLegalTextsSettings>(0);
        // Documents, their scope name and the log filter all use this effective scope, not
        // storeScope itself. A scope missing from documentScopes leaves DocumentScopeName null.
        var documentScope = await _handlerbundSyncService.GetEffectiveScopeAsync(storeScope);
        var documentScopes = await GetStoreScopesAsync();
        var model = new ConfigurationModel
        {
            // General
            ActiveStoreScopeConfiguration = storeScope,
            DocumentScope = documentScope,
            DocumentScopeName = documentScopes.GetValueOrDefault(documentScope),
            Enabled = settings.Enabled,
            AccessToken = settings.AccessToken,
            MemberAreaUrl = HandlerbundLegalTextsDefaults.MemberAreaUrl,

            // Templates
            TextModeId = (int)globalSettings.TextMode,
            ClassesCss = globalSettings.ClassesCss,

            // Storefront
            PrimaryLanguageCode = globalSettings.PrimaryLanguageCode,
            CreateBackups = globalSettings.CreateBackups,
            HistoryKeepVersions = globalSettings.HistoryKeepVersions,

            // Logging
            LogModeId = (int)globalSettings.LogMode,
            LogRetentionDays = globalSettings.LogRetentionDays,

            // System
            ApiUrl = globalSettings.ApiUrl,
            ApiKey = globalSettings.ApiKey,
            showDebugInfo = globalSettings.showDebugInfo,
            SerialNumber = globalSettings.SerialNumber
        };

        // Select lists
        model.AvailableTextModes = await GetEnumSelectListAsync(globalSettings.TextMode);
        // Items from GetEnumSelectListAsync carry no selection, so TextModeId and LogModeId hold
        // the current values for the view.
        model.AvailableLogModes = await GetEnumSelectListAsync(globalSettings.LogMode);

        // Overrides
        if (storeScope > 0)
        {
            // Override flags are read only for a specific store, and only for the two settings
            // taken from the store-scoped settings.
            model.Enabled_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.Enabled, storeScope);
            model.AccessToken_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.AccessToken, storeScope);
        }

        // Task
        var task = await _scheduleTaskService.GetTaskByTypeAsync(TASK_TYPE);

        // If the scheduled task does not exist, the task fields keep their defaults.
        if (task is not null)
        {
            model.TaskId = task.Id;
            model.TaskName = task.Name;
            model.TaskEnabled = task.Enabled;
            // Converts the interval from seconds to hours, rounded to two places. 5400 seconds
            // gives "1.5", 3600 gives "1", and 7000 gives 1.944…, rounded to "1.94". The current
            // culture may render the decimal separator as a comma.
            model.TaskHours = Math.Round(task.Seconds / 3600m, 2).ToString("0.##", CultureInfo.CurrentCulture);
            model.TaskLastSuccess = await ToUserDateTimeAsync(task.LastSuccessUtc);
        }

        // The embedded log grid is limited to the effective scope and shows 10 rows per page.
        await PrepareDocumentModelsAsync(model, documentScope, globalSettings);
        model.LogSearchModel.StoreId = documentScope;
        model.LogSearchModel.SetGridPageSize(10);

        return model;
    }

    /// <summary>
    /// Prepare the log search model.
    /// </summary>
    /// <param name="searchModel">Search model.</param>
    public virtual async Task PrepareLogSearchModelAsync(HbLogSearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        // The "All" entry uses value "0", which PrepareLogListModelAsync treats as "no filter" for
        // stores, log types and log levels.
        var allText = await _localizationService.GetResourceAsync(RESOURCE_NAME + "All");

        searchModel.SetGridPageSize();
        searchModel.AvailableStores.Add(new SelectListItem(allText, "0"));

        foreach (var store in await _storeService.GetAllStoresAsync())
        {
            searchModel.AvailableStores.Add(new SelectListItem(store.Name, store.Id.ToString()));
        }

        // The enum member passed here only selects the enum type. Insert puts "All" ahead of the
        // enum items.
        searchModel.AvailableLogTypes = await GetEnumSelectListAsync(HbLogType.TextTransfer);
        searchModel.AvailableLogTypes.Insert(0, new SelectListItem(allText, "0"));

        searchModel.AvailableLogLevels = await GetEnumSelectListAsync(HbLogLevel.Success);
        searchModel.AvailableLogLevels.Insert(0, new SelectListItem(allText, "0"));
    }

    /// <summary>
    /// Prepare the log list model.
    /// </summary>
    /// <param name="searchModel">Search model.</param>
    /// <returns>Log list model.</returns>
    public virtual async Task<HbLogListModel> PrepareLogListModelAsync(HbLogSearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        var timeZone = await _dateTimeHelper.GetCurrentTimeZoneAsync();
        // The From date is entered in the user's time zone and is converted to UTC for the search.
        var createdFromUtc = searchModel.CreatedFrom is null ? null : (DateTime?)_dateTimeHelper.ConvertToUtcTime(searchModel.CreatedFrom.Value, timeZone);
        // One day is added to the converted To date, so the upper bound moves to the start of the
        // following day and entries made during the chosen day fall inside the range.
        var createdToUtc = searchModel.CreatedTo is null ? null : (DateTime?)_dateTimeHelper.ConvertToUtcTime(searchModel.CreatedTo.Value, timeZone).AddDays(1);
        // Filter values of 0 or below become null, meaning no filter. Page is one-based, so page 1
        // becomes pageIndex 0.
        var logItems = await _hbLogService.SearchAsync(
            createdFromUtc: createdFromUtc,
            createdToUtc: createdToUtc,
            storeId: searchModel.StoreId > 0 ? searchModel.StoreId : null,
            logTypeId: searchModel.LogTypeId > 0 ? searchModel.LogTypeId : null,
            logLevelId: searchModel.LogLevelId > 0 ? searchModel.LogLevelId : null,
            topicId: searchModel.TopicId > 0 ? searchModel.TopicId : null,
            searchText: searchModel.SearchText,
            pageIndex: searchModel.Page - 1,
            pageSize: searchModel.PageSize);
        // Store names and all-store topics are loaded once, and the row mapping below uses them as
        // lookups.
        var storeNames = await GetStoreScopesAsync();
        var topics = (await _topicService.GetAllTopicsAsync(0, true, true))
            .ToDictionary(topic => topic.Id);

        // Rows are mapped only when the grid requests them. TopicName is null when the row has no
        // topic, and "#id" when the topic is not among the loaded topics.
        return await new HbLogListModel().PrepareToGridAsync(searchModel, logItems, () => logItems
            .SelectAwait(async logItem => new HbLogModel
            {
                Id = logItem.Id,
                CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(logItem.CreatedOnUtc, DateTimeKind.Utc),
                StoreName = storeNames.GetValueOrDefault(logItem.StoreId),
                LogTypeId = logItem.LogTypeId,
                LogType = await _localizationService.GetLocalizedEnumAsync(logItem.LogType),
                LogLevelId = logItem.LogLevelId,
                LogLevel = await _localizationService.GetLocalizedEnumAsync(logItem.LogLevel),
                Source = await _localizationService.GetLocalizedEnumAsync(logItem.Source),
                DocumentId = logItem.DocumentId,
                DocumentName = logItem.DocumentName,
                LanguageCode = logItem.LanguageCode,
                TopicId = logItem.TopicId,
                TopicName = logItem.TopicId <= 0 ?
                    null :
                    ToTopicText(topics.GetValueOrDefault(logItem.TopicId)) ?? $"#{logItem.TopicId}",
                Message = logItem.Message
            }));
    }

    /// <summary>
    /// Prepare the log model.
    /// </summary>
    /// <param name="logItem">Log.</param>
    /// <returns>Log model.</returns>
    public virtual async Task<HbLogModel> PrepareLogModelAsync(HbLog logItem)
    {
        ArgumentNullException.ThrowIfNull(logItem);

        // Only a positive TopicId triggers a lookup. If the topic can no longer be loaded, TopicId
        // becomes 0 while TopicName still shows "#id", unlike the list, which keeps the stored id.
        var topic = logItem.TopicId > 0 ?
            await _topicService.GetTopicByIdAsync(logItem.TopicId) :
            null;
        var storeNames = await GetStoreScopesAsync();

        // Unlike the list rows, this detail model also carries Details.
        return new HbLogModel
        {
            Id = logItem.Id,
            CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(logItem.CreatedOnUtc, DateTimeKind.Utc),
            StoreName = storeNames.GetValueOrDefault(logItem.StoreId),
            LogTypeId = logItem.LogTypeId,
            LogType = await _localizationService.GetLocalizedEnumAsync(logItem.LogType),
            LogLevelId = logItem.LogLevelId,
            LogLevel = await _localizationService.GetLocalizedEnumAsync(logItem.LogLevel),
            Source = await _localizationService.GetLocalizedEnumAsync(logItem.Source),
            DocumentId = logItem.DocumentId,
            DocumentName = logItem.DocumentName,
            LanguageCode = logItem.LanguageCode,
            TopicId = topic?.Id ?? 0,
            TopicName = logItem.TopicId <= 0 ?
                null :
                ToTopicText(topic) ?? $"#{logItem.TopicId}",
            Message = logItem.Message,
            Details = logItem.Details
        };
    }

    /// <summary>
    /// Prepare the history search model.
    /// </summary>
    /// <param name="searchModel">Search model.</param>
    public virtual async Task PrepareHistorySearchModelAsync(HbHistorySearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        // As in the log search model, "All" uses value "0", which the history list treats as "no
        // filter".
        var allText = await _localizationService.GetResourceAsync(RESOURCE_NAME + "All");

        searchModel.SetGridPageSize();
        searchModel.AvailableStores.Add(new SelectListItem(allText, "0"));

        foreach (var store in await _storeService.GetAllStoresAsync())
        {
            searchModel.AvailableStores.Add(new SelectListItem(store.Name, store.Id.ToString()));
        }

        searchModel.AvailableTopics.Add(new SelectListItem(allText, "0"));

        // The topic filter lists the topics of store 0, the same set the history list uses for its
        // name lookup.
        foreach (var topic in await _topicService.GetAllTopicsAsync(0, true, true))
        {
            searchModel.AvailableTopics.Add(new SelectListItem(ToTopicText(topic), topic.Id.ToString()));
        }
    }

    /// <summary>
    /// Prepare the history list model.
    /// </summary>
    /// <param name="searchModel">Search model.</param>
    /// <returns>History list model.</returns>
    public virtual async Task<HbHistoryListModel> PrepareHistoryListModelAsync(HbHistorySearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        // There is no language filter (languageId is always null). Store and topic values of 0 or
        // below become null, and the one-based Page becomes a zero-based index.
        var items = await _hbHistoryService.SearchAsync(
            storeId: searchModel.StoreId > 0 ? searchModel.StoreId : null,
            topicId: searchModel.TopicId > 0 ? searchModel.TopicId : null,
            languageId: null,
            searchText: searchModel.SearchText,
            pageIndex: searchModel.Page - 1,
            pageSize: searchModel.PageSize);
        var storeNames = await GetStoreScopesAsync();
        var topics = (await _topicService.GetAllTopicsAsync(0, true, true))
            .ToDictionary(topic => topic.Id);
        // Language names are keyed by id for the Language column. The true argument is passed so
        // hidden languages are included.
        var languages = (await _languageService.GetAllLanguagesAsync(true)).ToDictionary(language => language.Id, language => language.Name);
        var standardText = await Text("Standard");

        // Language 0 shows as "Standard (code)", and an id with no loaded language shows as "#id
        // (code)". Length is the old body's length, or 0 when it is null. Restore is offered only
        // when the topic appears in the loaded topic dictionary.
        return await new HbHistoryListModel().PrepareToGridAsync(searchModel, items, () => items
            .SelectAwait(async item => new HbHistoryModel
            {
                Id = item.Id,
                CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(item.CreatedOnUtc, DateTimeKind.Utc),
                StoreName = storeNames.GetValueOrDefault(item.StoreId),
                DocumentId = item.DocumentId,
                DocumentName = item.DocumentName,
                TopicId = item.TopicId,
                TopicName = ToTopicText(topics.GetValueOrDefault(item.TopicId)) ?? $"#{item.TopicId}",
                LanguageId = item.LanguageId,
                Language = item.LanguageId == 0 ?
                    $"{standardText} ({item.LanguageCode})" :
                    $"{languages.GetValueOrDefault(item.LanguageId) ?? $"#{item.LanguageId}"} ({item.LanguageCode})",
                Length = item.OldBody?.Length ?? 0,
                Source = await _localizationService.GetLocalizedEnumAsync(item.Source),
                CanRestore = topics.ContainsKey(item.TopicId)
            }));
    }

    /// <summary>
    /// Prepare the history model.
    /// </summary>
    /// <param name="history">History.</param>
    /// <param name="withBody">Include body.</param>
    /// <returns>History model.</returns>
    public virtual async Task<HbHistoryModel> PrepareHistoryModelAsync(HbHistory history, bool withBody)
    {
        // The language is loaded only for positive ids. Id 0 is rendered with the "Standard" text
        // instead.
        ArgumentNullException.ThrowIfNull(history);

        var topic = await _topicService.GetTopicByIdAsync(history.TopicId);
        var language = history.LanguageId <= 0 ? null : await _languageService.GetLanguageByIdAsync(history.LanguageId);
        var storeNames = await GetStoreScopesAsync();

        // OldBody is included only when withBody is set, while both hashes are always returned.
        // CanRestore depends on whether the topic still loads.
        return new HbHistoryModel
        {
            Id = history.Id,
            CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(history.CreatedOnUtc, DateTimeKind.Utc),
            StoreName = storeNames.GetValueOrDefault(history.StoreId),
            DocumentId = history.DocumentId,
            DocumentName = history.DocumentName,
            TopicId = history.TopicId,
            TopicName = ToTopicText(topic) ?? $"#{history.TopicId}",
            LanguageId = history.LanguageId,
            Language = history.LanguageId == 0 ?
                $"{await Text("Standard")} ({history.LanguageCode})" :
                $"{language?.Name ?? $"#{history.LanguageId}"} ({history.LanguageCode})",
            Length = history.OldBody?.Length ?? 0,
            Source = await _localizationService.GetLocalizedEnumAsync(history.Source),
            OldBody = withBody ? history.OldBody : null,
            OldBodyHash = history.OldBodyHash,
            NewBodyHash = history.NewBodyHash,
            CanRestore = topic is not null
        };
    }

    /// <summary>
    /// Prepare the topic block model.
    /// </summary>
    /// <param name="topicId">Topic id.</param>
    /// <returns>Topic info model; otherwise <c>null</c>.</returns>
    public virtual async Task<TopicInfoModel> PrepareTopicInfoModelAsync(int topicId)
    {
        // Ids of 0 or below return null without a query, so the caller gets no info block.
        if (topicId <= 0)
            return null;

        // Only enabled documents mapped to the topic count. With none, null is returned and no
        // block is built.
        var documents = (await _hbDocumentService.GetByTopicIdAsync(topicId))
            .Where(document => document.Enabled)
            .ToList();

        if (!documents.Any())
            return null;

        // Several documents can share a topic, so their names are joined with duplicates removed.
        // Max over the nullable dates skips nulls and yields null only when every date is null.
        // HideBlock is the current customer's attribute stored for store 0.
        return new TopicInfoModel
        {
            TopicId = topicId,
            DocumentNames = string.Join(", ", documents.Select(document => document.DocumentName).Distinct()),
            LastCheckedOn = await ToUserDateTimeAsync(documents.Max(document => document.LastCheckedOnUtc)),
            LastChangedOn = await ToUserDateTimeAsync(documents.Max(document => document.LastChangedOnUtc)),
            HideBlock = await _genericAttributeService.GetAttributeAsync<bool>(await _workContext.GetCurrentCustomerAsync(), HIDE_BLOCK_ATTRIBUTE, 0)
        };
    }

    /// <summary>
    /// Convert the UTC date to user time.
    /// </summary>
    /// <param name="utcDate">UTC date.</param>
    /// <returns>User time.</returns>
    private async Task<DateTime?> ToUserDateTimeAsync(DateTime? utcDate)
    {
        // A null UTC date stays null. Any other value is converted from UTC to the current user's
        // time.
        return utcDate is null ? null : await _dateTimeHelper.ConvertToUserTimeAsync(utcDate.Value, DateTimeKind.Utc);
    }

    #endregion Methods
}
