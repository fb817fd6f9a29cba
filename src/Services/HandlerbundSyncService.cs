/*
 * Pulls legal texts from a remote API into shop topics, one settings scope (store-wide 0 or a
 * single store) at a time. SynchronizeAsync checks the license and takes a process-wide semaphore
 * without waiting. It then resolves the scopes, refreshes each scope's document list with
 * RefreshDocumentsAsync, and passes every enabled, assigned and still offered document to
 * SynchronizeDocumentAsync. That method reads the document's languages, downloads one text per
 * distinct code, rejects bad responses, compares, backs up and writes the texts, and stores
 * per-language hashes. A single HbRunResult is passed down so that all documents and scopes add to
 * the same counters. CreateTopicAsync, RestoreAsync and TestConnectionAsync are separate manual
 * operations that reuse the same helpers and logging.
 */
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Api;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain;
using Nop.Core;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Topics;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Services.Topics;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Services;

/// <summary>
/// Implements the plugin workflow: document list, language text mapping
/// to topics, backups and logging.
/// </summary>
public class HandlerbundSyncService : IHandlerbundSyncService
{
    #region Fields

    /// <summary>
    /// Every key given to GetResourceAsync gets this prefix, so callers pass only the suffix, such
    /// as "TopicMissing" or "RunFinished".
    /// </summary>
    private const string RESOURCE_PREFIX = InstallLocaleResources.Prefix;

    /// <summary>
    /// Every request passes the API URL, key and token explicitly, taken from the settings of the
    /// scope being processed.
    /// </summary>
    private readonly HaendlerbundApiClient _apiClient;
    private readonly IHbDocumentService _documentService;
    private readonly IHbHistoryService _historyService;
    private readonly IHbLogService _logService;
    private readonly ILanguageService _languageService;
    private readonly ILocalizationService _localizationService;
    private readonly ILocalizedEntityService _localizedEntityService;
    private readonly ILogger _logger;
    private readonly ISettingService _settingService;
    private readonly IStoreMappingService _storeMappingService;
    private readonly IStoreService _storeService;
    private readonly ITopicService _topicService;
    private readonly ITopicTemplateService _topicTemplateService;
    private readonly IUrlRecordService _urlRecordService;
    /// <summary>
    /// Used only by CheckLicenseAsync, whose result gates SynchronizeAsync and RestoreAsync.
    /// </summary>
    private readonly TestDataPlugin _licenseService;

    /// <summary>Starts one synchronization at a time</summary>
    private static readonly SemaphoreSlim _lock = new(1, 1);
    #endregion

    #region Ctor

    public HandlerbundSyncService(HaendlerbundApiClient apiClient,
        IHbDocumentService documentService,
        IHbHistoryService historyService,
        IHbLogService logService,
        ILanguageService languageService,
        ILocalizationService localizationService,
        ILocalizedEntityService localizedEntityService,
        ILogger logger,
        ISettingService settingService,
        IStoreMappingService storeMappingService,
        IStoreService storeService,
        ITopicService topicService,
        ITopicTemplateService topicTemplateService,
        IUrlRecordService urlRecordService,
        TestDataPlugin licenseService)
    {
        _apiClient = apiClient;
        _documentService = documentService;
        _historyService = historyService;
        _logService = logService;
        _languageService = languageService;
        _localizationService = localizationService;
        _localizedEntityService = localizedEntityService;
        _logger = logger;
        _settingService = settingService;
        _storeMappingService = storeMappingService;
        _storeService = storeService;
        _topicService = topicService;
        _topicTemplateService = topicTemplateService;
        _urlRecordService = urlRecordService;
        _licenseService = licenseService;
    }

    #endregion

    #region Utilities

    /// <summary>Resolves a plugin resource string with string.Format arguments</summary>
    protected async Task<string> GetResourceAsync(string key, params object[] args)
    {
        // With no arguments the raw resource text is returned, so a resource containing literal
        // braces is never run through string.Format.
        var value = await _localizationService.GetResourceAsync(RESOURCE_PREFIX + key);
        // With arguments, a resource whose placeholders do not match the argument list makes
        // string.Format throw; "RunFinished" expects four values (checked, updated, unchanged,
        // failed).
        return args.Length > 0 ? string.Format(value, args) : value;
    }

    /// <summary>
    /// The configured API URL when it is valid, else the default endpoint
    /// </summary>
    protected static string GetApiUrl(HandlerbundLegalTextsSettings settings) =>
        HaendlerbundApiClient.IsValidApiUrl(settings.ApiUrl) ? settings.ApiUrl.Trim() : HandlerbundLegalTextsDefaults.DefaultApiUrl;

    /// <summary>The configured API key, else the default key</summary>
    protected static string GetApiKey(HandlerbundLegalTextsSettings settings) =>
        string.IsNullOrWhiteSpace(settings.ApiKey) ? HandlerbundLegalTextsDefaults.DefaultApiKey : settings.ApiKey.Trim();

    /// <summary>
    /// Returns the lower-case two-letter language code, or null when the code is not of that form.
    /// </summary>
    protected static string NormalizeLanguageCode(string code)
    {
        // Trimming and lower-casing come first, so " DE " becomes "de". "de-DE" has length 5 and
        // yields null, as do null and blank input. IsAsciiLetterLower also rejects digits and
        // non-ASCII letters.
        var value = code?.Trim().ToLowerInvariant();
        return !string.IsNullOrEmpty(value) && value.Length == 2 && value.All(char.IsAsciiLetterLower) ? value : null;
    }

    /// <summary>
    /// Transliterates German umlauts and the sharp s.
    /// </summary>
    protected static string TransliterateGerman(string text)
    {
        // Null and empty input come back unchanged instead of throwing.
        if (string.IsNullOrEmpty(text))
            return text;

        // Only these seven characters are replaced, so "Rücktritt" becomes "Ruecktritt" while
        // other accented letters pass through; CreateTopicAsync uses the result as slug input.
        return text
            .Replace("Ä", "Ae", StringComparison.Ordinal).Replace("Ö", "Oe", StringComparison.Ordinal)
            .Replace("Ü", "Ue", StringComparison.Ordinal).Replace("ä", "ae", StringComparison.Ordinal)
            .Replace("ö", "oe", StringComparison.Ordinal).Replace("ü", "ue", StringComparison.Ordinal)
            .Replace("ß", "ss", StringComparison.Ordinal);
    }

    /// <summary>
    /// Reads the stored text hashes, entries are languageId:sha256 separated by a semicolon.
    /// </summary>
    protected static Dictionary<int, string> ParseHashes(string value)
    {
        // Malformed entries are dropped rather than failing, so a damaged value only loses those
        // languages' baselines.
        var result = new Dictionary<int, string>();
        // Null becomes empty, so a document that was never synchronized yields an empty
        // dictionary; entries are trimmed, so "0:h1; 3:h2" parses both parts.
        foreach (var part in (value ?? string.Empty).Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var pair = part.Split(':');
            // An entry is kept only with exactly one colon, a numeric id and a hash of the
            // configured length; a later entry for the same id overwrites an earlier one.
            if (pair.Length == 2 && int.TryParse(pair[0], out var languageId) && pair[1].Length == HandlerbundLegalTextsDefaults.HashLength)
                result[languageId] = pair[1];
        }

        return result;
    }

    /// <summary>Serializes the text hashes to languageId:sha256 entries separated by a semicolon.</summary>
    protected static string FormatHashes(Dictionary<int, string> hashes) =>
        string.Join(';', hashes.OrderBy(pair => pair.Key).Select(pair => $"{pair.Key}:{pair.Value}"));

    /// <summary>Writes one line to the plugin's own log</summary>
    protected async Task LogAsync(int storeId, HbLogType logType, HbLogLevel logLevel, HbRunSource source,
        string message, string details = null, HbDocument document = null, string languageCode = null, int topicId = 0)
    {
        // The null-coalescing binds tighter than the conditional, so an explicit positive topicId
        // wins, else the document's topic, else 0.
        await _logService.InsertAsync(new HbLog
        {
            StoreId = storeId,
            LogType = logType,
            LogLevel = logLevel,
            Source = source,
            DocumentId = document?.DocumentId,
            DocumentName = document?.DocumentName,
            LanguageCode = languageCode,
            TopicId = topicId > 0 ? topicId : document?.TopicId ?? 0,
            Message = message,
            Details = details,
            CreatedOnUtc = DateTime.UtcNow
        });
    }

    /// <summary>
    /// Returns an error message when the license has expired, otherwise null.
    /// </summary>
    protected async Task<string> CheckLicenseAsync()
    {
        var licenseStatus = await _licenseService.GetLicenseStatusAsync();
        // Only these two statuses block; every other status returns null and lets the caller
        // continue.
        if (licenseStatus == LicenseStatus.Expired || licenseStatus == LicenseStatus.TrialExpired)
        {
            var message = await _licenseService.GetMessageAboutLicenceAsync();
            // A blank license message falls back to the plugin's own LicenseMissing resource.
            return string.IsNullOrWhiteSpace(message) ? await GetResourceAsync("LicenseMissing") : message;
        }

        return null;
    }

    /// <summary>The topic text of the standard language (0) or of a language variant</summary>
    protected async Task<string> GetTopicBodyAsync(Topic topic, int languageId) =>
        languageId == 0
            ? topic.Body
            : await _localizedEntityService.GetLocalizedValueAsync(languageId, topic.Id, nameof(Topic), nameof(Topic.Body));

    /// <summary>Saves the topic text, against the site language or a language variant</summary>
    protected async Task SetTopicBodyAsync(Topic topic, int languageId, string body)
    {
        // For the standard language this only changes the entity in memory, and the caller must
        // call UpdateTopicAsync to persist it. A language variant is written through the
        // localized-entity service straight away.
        if (languageId == 0)
            topic.Body = body;
        else
            await _localizedEntityService.SaveLocalizedValueAsync(topic, x => x.Body, body, languageId);
    }

    #endregion

    #region Core workflow

    /// <summary>
    /// One document with all its language variants.
    /// </summary>
    protected async Task SynchronizeDocumentAsync(HbDocument document, int scope, HandlerbundLegalTextsSettings settings,
        IList<Language> languages, HbRunSource source, HbRunResult result)
    {
        // One timestamp serves every date set in this call, so LastCheckedOnUtc and
        // LastChangedOnUtc match exactly after a write.
        var now = DateTime.UtcNow;

        // The topic that holds the texts is checked first.
        var topic = await _topicService.GetTopicByIdAsync(document.TopicId);
        // A deleted topic unlinks and disables the document; because SynchronizeAsync only picks
        // enabled rows with TopicId above 0, it stays skipped until someone reassigns it.
        if (topic == null)
        {
            result.Failed++;
            var missingMessage = await GetResourceAsync("TopicMissing");
            await LogAsync(scope, HbLogType.TextTransfer, HbLogLevel.Error, source, missingMessage, $"TopicId {document.TopicId}", document);
            document.TopicId = 0;
            document.Enabled = false;
            document.Status = HbDocumentStatus.TopicMissing;
            document.LastMessage = CommonHelper.EnsureMaximumLength(missingMessage, HandlerbundLegalTextsDefaults.MaxMessageLength);
            document.LastCheckedOnUtc = now;
            await _documentService.UpdateAsync(document);
            return;
        }

        var apiUrl = GetApiUrl(settings);
        var apiKey = GetApiKey(settings);
        // SynchronizeAsync skips scopes with a blank token before calling here, so Trim does not
        // meet null on that path.
        var token = settings.AccessToken.Trim();

        // The language set is checked with one call, as it can differ from one document to another.
        var languagesResult = await _apiClient.GetLanguagesAsync(apiUrl, apiKey, token, document.DocumentId);
        IList<string> available;
        // Transport, credential and invalid-response errors abort the whole document before any
        // download, since the text requests would fail the same way. Any other failure falls back
        // to German only and is logged as a warning.
        if (languagesResult.Success)
        {
            available = languagesResult.Languages;
        }
        else if (HaendlerbundErrorCodes.IsTransportError(languagesResult.ErrorCode)
            || HaendlerbundErrorCodes.IsCredentialError(languagesResult.ErrorCode)
            || languagesResult.ErrorCode == HaendlerbundErrorCodes.InvalidResponse)
        {
            // The document counts as one failure here, however many languages it would have had.
            result.Failed++;
            var languageMessage = await GetErrorMessageAsync(languagesResult.ErrorCode, languagesResult.HttpStatus);
            await LogAsync(scope, HbLogType.TextTransfer, HbLogLevel.Error, source, languageMessage, languagesResult.GetDetails(), document, topicId: topic.Id);
            document.Status = HbDocumentStatus.Error;
            document.LastMessage = CommonHelper.EnsureMaximumLength(languageMessage, HandlerbundLegalTextsDefaults.MaxMessageLength);
            document.LastCheckedOnUtc = now;
            await _documentService.UpdateAsync(document);
            return;
        }
        else
        {
            // The language set could not be read - the German text is still transferred.
            available = new List<string> { HandlerbundLegalTextsDefaults.GermanLanguageCode };
            await LogAsync(scope, HbLogType.TextTransfer, HbLogLevel.Warning, source,
                await GetErrorMessageAsync(languagesResult.ErrorCode, languagesResult.HttpStatus), languagesResult.GetDetails(), document, topicId: topic.Id);
        }

        // The offered codes are stored comma-joined and cut to the column limit; a truncated list
        // is display data only and is not read back here.
        document.AvailableLanguages = CommonHelper.EnsureMaximumLength(string.Join(',', available), HandlerbundLegalTextsDefaults.MaxLanguagesLength);

        // The configured primary language if the document offers it, else German.
        var primary = NormalizeLanguageCode(settings.PrimaryLanguageCode);
        // Example: PrimaryLanguageCode "EN" with available "de,en" gives "en"; "en-US" normalizes
        // to null and falls back to "de".
        if (primary == null || !available.Contains(primary))
            primary = HandlerbundLegalTextsDefaults.GermanLanguageCode;

        // The transfer targets: the primary language first (LanguageId 0), then the languages that both
        // the document and this shop offer.
        var targets = new List<(int LanguageId, string Code)> { (0, primary) };
        // Example: shop languages de (id 1), en (id 2) and fr (id 3), document offers de and en,
        // primary de. The targets are (0,de), (1,de) and (2,en), so the primary code can appear
        // twice: once for Topic.Body and once for its localized value.
        foreach (var language in languages)
        {
            var code = NormalizeLanguageCode(language.UniqueSeoCode);
            if (code != null && available.Contains(code))
                targets.Add((language.Id, code));
        }

        // One request per distinct code.
        var downloads = new Dictionary<string, HaendlerbundApiResult>();
        // Distinct turns that example into two requests, de and en, and both de targets share one
        // downloaded result.
        foreach (var code in targets.Select(target => target.Code).Distinct())
        {
            downloads[code] = await _apiClient.GetTextAsync(apiUrl, apiKey, token, document.DocumentId, code, settings.TextMode);
        }

        // These are the hashes of the texts last written or confirmed per language id; they are
        // compared with the topic's current text to detect edits made outside the plugin.
        var hashes = ParseHashes(document.LastTextHashes);
        var written = false;
        string lastError = null;
        foreach (var (languageId, code) in targets)
        {
            // Checked counts targets, not requests, so the example adds three.
            result.Checked++;

            // Always present, because the dictionary was filled with every target's code.
            var downloadResult = downloads[code];

            // API errors and error pages never replace the topic texts.
            string cleaned = string.Empty;
            string rejectionCode = null;
            if (!downloadResult.Success)
            {
                rejectionCode = downloadResult.ErrorCode;
            }
            else
            {
                // Cleaning comes before the checks, so the full-page test, the length test, the
                // comparison, the hash and the stored text all use the cleaned form.
                cleaned = HbHtmlCleaner.Clean(downloadResult.Body);
                if (HbHtmlCleaner.IsFullPage(cleaned))
                    rejectionCode = HaendlerbundErrorCodes.InvalidResponse;
                else if (HbHtmlCleaner.VisibleLength(cleaned) < HandlerbundLegalTextsDefaults.MinTextLength)
                    rejectionCode = HaendlerbundErrorCodes.ResponseTooShort;
            }

            // A rejected target counts as failed, and lastError keeps the last rejection message.
            // That later sets the document status to Error even when other languages were updated.
            if (rejectionCode != null)
            {
                result.Failed++;
                lastError = await GetErrorMessageAsync(rejectionCode, downloadResult.HttpStatus);
                await LogAsync(scope, HbLogType.TextTransfer, HbLogLevel.Error, source, lastError,
                    $"{downloadResult.GetDetails()}{Environment.NewLine}VisibleLength: {HbHtmlCleaner.VisibleLength(cleaned)}",
                    document, code, topicId: topic.Id);
                // Skipping here leaves this language's previous hash in place, so the
                // external-edit check still works on the next run.
                continue;
            }

            var current = await GetTopicBodyAsync(topic, languageId);
            var newHash = HbHtmlCleaner.Sha256(cleaned);
            var details = $"{downloadResult.GetDetails()}{Environment.NewLine}LanguageId: {languageId}, Source length: {cleaned.Length}, Hash: {newHash}";

            // Null is treated as empty and the comparison is ordinal, so whitespace or case
            // differences count as a change. A text that passed the minimum-length test is never
            // empty, so an empty topic is always written.
            if (string.Equals(current ?? string.Empty, cleaned, StringComparison.Ordinal))
            {
                result.Unchanged++;
                // The hash is refreshed even when nothing changed, which re-baselines a topic that
                // was edited by hand to exactly the current text.
                hashes[languageId] = newHash;
                await LogAsync(scope, HbLogType.TextTransfer, HbLogLevel.Info, source, await GetResourceAsync("Unchanged"), details, document, code, topicId: topic.Id);
                continue;
            }

            // Who replaced whom, kept even without the history backup so the change is traceable.
            var oldHash = string.IsNullOrEmpty(current) ? null : HbHtmlCleaner.Sha256(current);

            // A backup needs both the setting and a non-empty current text, so the first fill of
            // an empty topic leaves no history entry; HistoryKeepVersions goes to the history
            // service with it.
            if (settings.CreateBackups && !string.IsNullOrEmpty(current))
            {
                await _historyService.InsertAsync(new HbHistory
                {
                    StoreId = scope,
                    DocumentId = document.DocumentId,
                    DocumentName = document.DocumentName,
                    TopicId = topic.Id,
                    LanguageId = languageId,
                    LanguageCode = code,
                    OldBody = current,
                    OldBodyHash = oldHash,
                    NewBodyHash = newHash,
                    Source = source,
                    CreatedOnUtc = DateTime.UtcNow
                }, settings.HistoryKeepVersions);
            }

            // For language id 0 this only changes the entity in memory; the single
            // UpdateTopicAsync after the loop saves it.
            await SetTopicBodyAsync(topic, languageId, cleaned);
            written = true;
            result.Updated++;
            await LogAsync(scope, HbLogType.TextTransfer, HbLogLevel.Success, source, await GetResourceAsync("Updated"),
                $"{details}{Environment.NewLine}OldLength: {current?.Length ?? 0}, OldHash: {oldHash ?? "-"}", document, code, topicId: topic.Id);

            // The topic text was changed outside the plugin since the last transfer.
            if (oldHash != null && hashes.TryGetValue(languageId, out var lastHash) && !string.Equals(lastHash, oldHash, StringComparison.OrdinalIgnoreCase))
            {
                // Raised only when a stored hash exists and differs case-insensitively from the
                // hash of the text just replaced; a first run or an empty topic never warns. The
                // text has already been overwritten, so this records the event and nothing more.
                await LogAsync(scope, HbLogType.TextTransfer, HbLogLevel.Warning, source, await GetResourceAsync("VersionChanged"),
                    $"LanguageId {languageId}, last written hash {lastHash}, hash in the topic {oldHash}", document, code, topicId: topic.Id);
            }

            // The new baseline is set after the comparison above, which needed the old one.
            hashes[languageId] = newHash;
        }

        // The topic is saved once when any text was written.
        if (written)
            await _topicService.UpdateTopicAsync(topic);

        // Hashes of languages not targeted in this run stay as they were, because the dictionary
        // started from the stored value.
        document.LastTextHashes = FormatHashes(hashes);
        // An error takes precedence, then a write, else Unchanged. Example: de updated and en
        // rejected gives Error with en's message.
        document.Status = lastError != null ? HbDocumentStatus.Error : written ? HbDocumentStatus.Ok : HbDocumentStatus.Unchanged;
        document.LastMessage = CommonHelper.EnsureMaximumLength(lastError ?? await GetResourceAsync(written ? "Updated" : "Unchanged"), HandlerbundLegalTextsDefaults.MaxMessageLength);
        document.LastCheckedOnUtc = now;
        if (written)
            document.LastChangedOnUtc = now;

        // The document row is saved on every path that reaches the end, including when every
        // target was rejected.
        await _documentService.UpdateAsync(document);
    }

    #endregion

    #region IHandlerbundSyncService

    /// <summary>
    /// The store-wide scope 0 when it has an access token, and every store with its own access token.
    /// </summary>
    public virtual async Task<IList<int>> GetScopesAsync()
    {
        var scopes = new List<int>();
        // Store 0 loads the store-wide values, which also serve as the settings object for the
        // existence checks below.
        var settings = await _settingService.LoadSettingAsync<HandlerbundLegalTextsSettings>(0);
        if (!string.IsNullOrWhiteSpace(settings.AccessToken))
            scopes.Add(0);

        // The existence check requires the store to have its own AccessToken record. Without it,
        // LoadSettingAsync would return the inherited store-wide token and the store would be
        // listed as a duplicate of scope 0.
        foreach (var store in await _storeService.GetAllStoresAsync())
            if (await _settingService.SettingExistsAsync(settings, x => x.AccessToken, store.Id)
                && !string.IsNullOrWhiteSpace((await _settingService.LoadSettingAsync<HandlerbundLegalTextsSettings>(store.Id)).AccessToken))
                scopes.Add(store.Id);

        return scopes;
    }

    /// <summary>The scope to edit: its own record, else the store-wide fallback.</summary>
    public virtual async Task<int> GetEffectiveScopeAsync(int storeScope)
    {
        // Zero or negative means store-wide.
        if (storeScope <= 0)
            return 0;

        var settings = await _settingService.LoadSettingAsync<HandlerbundLegalTextsSettings>(storeScope);
        // Only the existence of a store-level AccessToken record decides, so a store with an
        // explicitly blank override still counts as its own scope.
        return await _settingService.SettingExistsAsync(settings, x => x.AccessToken, storeScope) ? storeScope : 0;
    }

    /// <summary>Requests the document list for one scope with the settings stored there.</summary>
    public virtual async Task<(bool Success, string Message, string Details)> TestConnectionAsync(int scope)
    {
        var settings = await _settingService.LoadSettingAsync<HandlerbundLegalTextsSettings>(scope);

        // A blank token returns without an API call or a log entry.
        if (string.IsNullOrWhiteSpace(settings.AccessToken))
        {
            var missingMessage = await GetErrorMessageAsync(HaendlerbundErrorCodes.NoAccessToken);
            return (false, missingMessage, null);
        }

        var result = await _apiClient.GetDocumentsAsync(GetApiUrl(settings), GetApiKey(settings), settings.AccessToken.Trim());
        if (result.Success)
        {
            // "TestSuccess" takes the document count and the comma-joined names as its two
            // arguments.
            var successMessage = await GetResourceAsync("TestSuccess", result.Documents.Count,
                string.Join(", ", result.Documents.Select(document => document.Name)));
            await LogAsync(scope, HbLogType.Connection, HbLogLevel.Success, HbRunSource.Manual, successMessage, result.GetDetails());
            // The raw response body goes back as details for display.
            return (true, successMessage, result.Body);
        }

        // The error details are appended unless the body itself is an API code.
        var answer = string.IsNullOrEmpty(result.ErrorDetails) || HaendlerbundErrorCodes.IsApiCode(result.Body)
            ? result.ErrorCode
            : $"{result.ErrorCode}{Environment.NewLine}{result.ErrorDetails}";
        // The HTTP status only affects the message for the HttpError code; see
        // GetErrorMessageAsync.
        var message = await GetErrorMessageAsync(result.ErrorCode, result.HttpStatus);
        var failedMessage = await GetResourceAsync("TestFailed", $"{answer}{Environment.NewLine}{message}");
        await LogAsync(scope, HbLogType.Connection, HbLogLevel.Error, HbRunSource.Manual, failedMessage, result.GetDetails());
        // The short answer, not the localized text, is returned as details, so the caller sees the
        // raw code and details.
        return (false, failedMessage, answer);
    }

    /// <summary>Reads the available documents and writes them into the document list of the scope.</summary>
    public virtual async Task<(bool Success, string Message, int Count, string ApiResponse)> RefreshDocumentsAsync(int scope, HbRunSource source)
    {
        var settings = await _settingService.LoadSettingAsync<HandlerbundLegalTextsSettings>(scope);

        // The error code itself is returned as ApiResponse so that SynchronizeAsync can classify
        // the failure the same way as an API error.
        if (string.IsNullOrWhiteSpace(settings.AccessToken))
        {
            var missingMessage = await GetErrorMessageAsync(HaendlerbundErrorCodes.NoAccessToken);
            return (false, missingMessage, 0, HaendlerbundErrorCodes.NoAccessToken);
        }

        var apiResult = await _apiClient.GetDocumentsAsync(GetApiUrl(settings), GetApiKey(settings), settings.AccessToken.Trim());
        // On failure no row is touched, so documents are never marked NotOffered after a list
        // request that did not succeed.
        if (!apiResult.Success)
        {
            var errorMessage = await GetErrorMessageAsync(apiResult.ErrorCode, apiResult.HttpStatus);
            await LogAsync(scope, HbLogType.DocumentList, HbLogLevel.Error, source, errorMessage, apiResult.GetDetails());
            return (false, errorMessage, 0, apiResult.ErrorCode);
        }

        var now = DateTime.UtcNow;
        // This list grows inside the loop, so an id that comes twice in the response, even in a
        // different case, matches the row just inserted instead of creating a second one.
        var rows = await _documentService.GetByScopeAsync(scope);
        // Topics are loaded lazily, at most once, and only when a new document appears.
        IList<Topic> topics = null;

        for (var index = 0; index < apiResult.Documents.Count; index++)
        {
            var item = apiResult.Documents[index];
            var row = rows.FirstOrDefault(document => document.DocumentId.Equals(item.DocumentId, StringComparison.OrdinalIgnoreCase));
            if (row == null)
            {
                // A new document is linked to an existing topic by its suggested system name so that
                // the texts of an already configured shop are used right away.
                topics ??= await _topicService.GetAllTopicsAsync(scope, ignoreAcl: true, showHidden: true);
                var systemName = HandlerbundLegalTextsDefaults.GetSuggestedSystemName(item.DocumentId);
                // For a store scope both store-limited and unlimited topics qualify, and
                // store-limited ones sort first (true before false when descending), then the
                // lowest id. The store-wide scope considers unlimited topics only.
                var topic = topics.Where(candidate => systemName.Equals(candidate.SystemName, StringComparison.OrdinalIgnoreCase)
                        && (scope > 0 || !candidate.LimitedToStores))
                    .OrderByDescending(candidate => candidate.LimitedToStores)
                    .ThenBy(candidate => candidate.Id).FirstOrDefault();

                // New rows start disabled with status New, so no text is transferred until someone
                // enables them, even when a topic was matched.
                row = new HbDocument
                {
                    StoreId = scope,
                    DocumentId = item.DocumentId,
                    DocumentName = item.Name,
                    TopicId = topic?.Id ?? 0,
                    Enabled = false,
                    Status = HbDocumentStatus.New,
                    DisplayOrder = index,
                    CreatedOnUtc = now,
                    UpdatedOnUtc = now
                };

                await _documentService.InsertAsync(row);
                rows.Add(row);
                await LogAsync(scope, HbLogType.DocumentList, HbLogLevel.Info, source, await GetResourceAsync("DocumentAdded", item.Name),
                    $"DocumentId: {item.DocumentId}, SystemName: {systemName}, TopicId: {topic?.Id.ToString() ?? "-"}", row);
            }
            else
            {
                // The display name is refreshed; the existing assignment and the enabled flag are kept.
                var changed = false;
                if (!string.Equals(row.DocumentName, item.Name, StringComparison.Ordinal))
                {
                    row.DocumentName = item.Name;
                    changed = true;
                }

                // DisplayOrder mirrors the item's position in the API response, so reordering
                // there reorders the list here.
                if (row.DisplayOrder != index)
                {
                    row.DisplayOrder = index;
                    changed = true;
                }

                // A document that is offered again is marked as new.
                if (row.Status == HbDocumentStatus.NotOffered)
                {
                    // Only NotOffered is reset; Error, Ok and the other statuses are left to the
                    // next transfer.
                    row.Status = HbDocumentStatus.New;
                    changed = true;
                }

                // The row is written only when a field actually changed.
                if (changed)
                    await _documentService.UpdateAsync(row);
            }
        }

        // Documents that disappeared from the offered list are kept but marked, the assignment stays.
        foreach (var row in rows.Where(document => document.Status != HbDocumentStatus.NotOffered
                     && !apiResult.Documents.Any(item => item.DocumentId.Equals(document.DocumentId, StringComparison.OrdinalIgnoreCase))).ToList())
        {
            // Rows already marked NotOffered are excluded above, so the warning is logged once per
            // disappearance; ToList fixes the set before the updates.
            var lostMessage = await GetResourceAsync("DocumentNotOffered");
            row.Status = HbDocumentStatus.NotOffered;
            row.LastMessage = lostMessage;
            await _documentService.UpdateAsync(row);
            await LogAsync(scope, HbLogType.DocumentList, HbLogLevel.Warning, source, lostMessage, $"DocumentId: {row.DocumentId}", row);
        }

        // The count is the API's document count, not the number of rows changed.
        var successMessage = await GetResourceAsync("DocumentListRefreshed", apiResult.Documents.Count);
        await LogAsync(scope, HbLogType.DocumentList, HbLogLevel.Success, source, successMessage,
            apiResult.GetDetails() + Environment.NewLine + "Documents: " + string.Join("; ", apiResult.Documents.Select(document => $"{document.DocumentId} / {document.Name}")));

        return (true, successMessage, apiResult.Documents.Count, null);
    }

    /// <summary>
    /// Transfers all configured documents of one scope; a null <paramref name="scope"/> covers all scopes
    /// with a configured access token.
    /// </summary>
    public virtual async Task<HbRunResult> SynchronizeAsync(int? scope, HbRunSource source)
    {
        var result = new HbRunResult();

        // The license check comes before the lock, so an expired license is reported as an error
        // even while another run holds the lock.
        var licenseError = await CheckLicenseAsync();
        if (!string.IsNullOrEmpty(licenseError))
        {
            result.Errors.Add(licenseError);
            // A run over all scopes (null) is logged under scope 0.
            await LogAsync(scope ?? 0, HbLogType.Task, HbLogLevel.Error, source, await GetErrorMessageAsync(HaendlerbundErrorCodes.LicenseExpired), licenseError);
            return result;
        }

        // WaitAsync(0) does not wait. The semaphore is static and shared by every instance, so a
        // concurrent call returns at once with IsBusy set and all counters at zero.
        if (!await _lock.WaitAsync(0))
        {
            result.IsBusy = true;
            return result;
        }

        // Set only when some scope had at least one eligible document; it feeds NothingToDo below.
        var worked = false;
        try
        {
            // An explicit scope is used even if GetScopesAsync would not list it; the Enabled and
            // token checks still apply.
            var scopes = scope.HasValue ? new List<int> { scope.Value } : await GetScopesAsync();

            foreach (var currentScope in scopes)
            {
                var settings = await _settingService.LoadSettingAsync<HandlerbundLegalTextsSettings>(currentScope);
                // Disabled or tokenless scopes are skipped without adding an error.
                if (!settings.Enabled || string.IsNullOrWhiteSpace(settings.AccessToken))
                    continue;

                // Document list first, so that new and removed documents are
                // taken into account before the texts are transferred.
                var refresh = await RefreshDocumentsAsync(currentScope, source);
                // Other refresh failures, such as no documents returned, still continue with the
                // rows already stored.
                if (!refresh.Success)
                {
                    result.Errors.Add(refresh.Message);

                    // On credential or transport errors the text requests would fail as well.
                    if (HaendlerbundErrorCodes.IsCredentialError(refresh.ApiResponse)
                        || HaendlerbundErrorCodes.IsTransportError(refresh.ApiResponse)
                        || refresh.ApiResponse == HaendlerbundErrorCodes.LoginFailed)
                        continue;
                }

                // Reloaded after the refresh so that newly inserted rows and changed statuses are
                // seen.
                var allRows = await _documentService.GetByScopeAsync(currentScope);
                var rows = allRows.Where(document => document.Enabled && document.TopicId > 0
                    && document.Status != HbDocumentStatus.NotOffered).ToList();
                if (!rows.Any())
                    continue;

                worked = true;
                // The languages are those of this store, hidden ones included, so each scope
                // writes the variants it offers.
                var languages = await _languageService.GetAllLanguagesAsync(showHidden: true, storeId: currentScope);

                foreach (var row in rows)
                {
                    // Each document has its own catch, so one exception does not stop the
                    // remaining documents or scopes.
                    try
                    {
                        await SynchronizeDocumentAsync(row, currentScope, settings, languages, source, result);
                    }
                    catch (Exception exception)
                    {
                        // Failed goes up once more for the document, in addition to any targets
                        // SynchronizeDocumentAsync counted before it threw.
                        result.Failed++;
                        await _logger.ErrorAsync($"Handlerbund synchronization of {row.DocumentId} / {row.DocumentName} failed", exception);
                        await LogAsync(currentScope, HbLogType.TextTransfer, HbLogLevel.Error, source, exception.Message, exception.ToString(), row);

                        // If saving the error status also fails, that second exception is
                        // swallowed so the loop continues.
                        try
                        {
                            row.Status = HbDocumentStatus.Error;
                            row.LastMessage = CommonHelper.EnsureMaximumLength(exception.Message, HandlerbundLegalTextsDefaults.MaxMessageLength);
                            row.LastCheckedOnUtc = DateTime.UtcNow;
                            await _documentService.UpdateAsync(row);
                        }
                        catch
                        {
                            // The status is additional information; the failure itself is in the log.
                        }
                    }
                }
            }
        }
        finally
        {
            // Released in finally, so an exception from GetScopesAsync, settings loading or
            // RefreshDocumentsAsync still frees the lock. Such an exception reaches the caller and
            // skips the summary log below.
            _lock.Release();
        }

        // "Nothing to be done" only takes a run with no scope, no document and no error;
        // an interface failure is a run that failed, not an idle one.
        result.NothingToDo = !worked && !result.Errors.Any();
        // Example: every scope disabled gives NothingToDo. A refresh that failed with a credential
        // error adds to Errors, so the run is reported as finished with errors, not as idle.
        var message = result.NothingToDo
            ? await GetResourceAsync("NothingToDo")
            : await GetResourceAsync("RunFinished", result.Checked, result.Updated, result.Unchanged, result.Failed);

        // Warning when anything failed, Success when something was written, otherwise Info.
        var level = result.Failed > 0 || result.Errors.Any() ? HbLogLevel.Warning :
            result.Updated > 0 ? HbLogLevel.Success : HbLogLevel.Info;

        await LogAsync(scope ?? 0, HbLogType.Task, level, source, message, result.Errors.Any() ? string.Join(Environment.NewLine, result.Errors) : null);

        return result;
    }

    /// <summary>
    /// Creates the topic for a document, or returns the existing topic of its system name.
    /// </summary>
    public virtual async Task<Topic> CreateTopicAsync(HbDocument document, int scope)
    {
        // A null document throws at once, before any topic lookup or insert.
        ArgumentNullException.ThrowIfNull(document);

        // A topic of the system name is used when one already exists with the same store limitation;
        // the lowest id wins so that repeated runs always find the same topic.
        var systemName = HandlerbundLegalTextsDefaults.GetSuggestedSystemName(document.DocumentId);
        var topics = await _topicService.GetAllTopicsAsync(scope, ignoreAcl: true, showHidden: true);
        // The store limitation must match exactly: a store scope needs LimitedToStores true and
        // the store-wide scope needs false. This is stricter than the match in
        // RefreshDocumentsAsync.
        var existing = topics.Where(topic => systemName.Equals(topic.SystemName, StringComparison.OrdinalIgnoreCase)
                && topic.LimitedToStores == scope > 0)
            .OrderBy(topic => topic.Id).FirstOrDefault();
        // An existing topic is returned unchanged, without a log entry, slug or titles.
        if (existing != null)
            return existing;

        var known = HandlerbundLegalTextsDefaults.GetKnownDocument(document.DocumentId);
        // The title is the trimmed document name, else the known German title, else the system
        // name.
        var title = !string.IsNullOrWhiteSpace(document.DocumentName) ? document.DocumentName.Trim() : known?.GermanTitle ?? systemName;

        var templates = await _topicTemplateService.GetAllTopicTemplatesAsync();
        // The first template is used, with id 1 when the service returns none.
        var template = templates.FirstOrDefault();

        var topic = new Topic
        {
            SystemName = systemName,
            Title = title,
            Body = string.Empty,
            Published = true,
            IncludeInSitemap = true,
            AccessibleWhenStoreClosed = true,
            DisplayOrder = 1,
            TopicTemplateId = template?.Id ?? 1
        };

        // Limited to the store when created for a store scope.
        topic.LimitedToStores = scope > 0;

        // Inserting first gives the topic its id, which the store mapping, the slug and the
        // localized titles below all need.
        await _topicService.InsertTopicAsync(topic);

        if (scope > 0)
            await _storeMappingService.InsertStoreMappingAsync(topic, scope);

        // Umlauts are spelled out before slug validation, so a German title yields a readable
        // ASCII slug; the true argument lets the name be validated even when it is empty.
        var seName = await _urlRecordService.ValidateSeNameAsync(topic, null, TransliterateGerman(topic.Title), true);
        // Language id 0 makes this the standard slug for all languages.
        await _urlRecordService.SaveSlugAsync(topic, seName, 0);

        // A known document gets the German title for German languages and the English title for all others.
        if (known != null)
        {
            // Store id 0 returns languages of all stores, so every language gets a title whatever
            // scope the topic was made for.
            var languages = await _languageService.GetAllLanguagesAsync(showHidden: true, storeId: 0);
            foreach (var language in languages)
            {
                // Only a code that normalizes to "de" gets the German title; "de-AT" fails
                // normalization and gets the English one.
                var languageTitle = NormalizeLanguageCode(language.UniqueSeoCode) == HandlerbundLegalTextsDefaults.GermanLanguageCode
                    ? known.GermanTitle
                    : known.EnglishTitle;

                await _localizedEntityService.SaveLocalizedValueAsync(topic, x => x.Title, languageTitle, language.Id);
            }
        }

        var createdMessage = await GetResourceAsync("TopicCreated", systemName);
        await LogAsync(scope, HbLogType.Task, HbLogLevel.Success, HbRunSource.Manual, createdMessage,
            $"TopicId {topic.Id}, Title {topic.Title}, SeName {seName}, Store {(scope > 0 ? scope.ToString() : "all")}", document, topicId: topic.Id);
        return topic;
    }

    /// <summary>
    /// Restores a text version; the version the topic holds at that moment becomes a new history entry.
    /// </summary>
    public virtual async Task<(bool Success, string Message)> RestoreAsync(int historyId)
    {
        var licenseError = await CheckLicenseAsync();
        if (!string.IsNullOrEmpty(licenseError))
            return (false, licenseError);

        var history = await _historyService.GetByIdAsync(historyId);
        if (history == null)
        {
            var errorMessage = await _localizationService.GetResourceAsync(RESOURCE_PREFIX + "HistoryNotFound");
            return (false, errorMessage);
        }

        var topic = await _topicService.GetTopicByIdAsync(history.TopicId);
        if (topic == null)
        {
            var errorMessage = await GetResourceAsync("TopicMissing");
            return (false, errorMessage);
        }

        // The number of versions to keep comes from the store-wide settings, whichever store the
        // history entry belongs to.
        var settings = await _settingService.LoadSettingAsync<HandlerbundLegalTextsSettings>(0);
        var current = await GetTopicBodyAsync(topic, history.LanguageId);
        var restoredHash = HbHtmlCleaner.Sha256(history.OldBody);

        // The current text is backed up only when it is non-empty and differs from the version
        // being restored, so restoring the version already in place adds no entry.
        if (!string.IsNullOrEmpty(current) && !string.Equals(current, history.OldBody, StringComparison.Ordinal))
        {
            await _historyService.InsertAsync(new HbHistory
            {
                StoreId = history.StoreId,
                DocumentId = history.DocumentId,
                DocumentName = history.DocumentName,
                TopicId = topic.Id,
                LanguageId = history.LanguageId,
                LanguageCode = history.LanguageCode,
                OldBody = current,
                OldBodyHash = HbHtmlCleaner.Sha256(current),
                NewBodyHash = restoredHash,
                Source = HbRunSource.Manual,
                CreatedOnUtc = DateTime.UtcNow
            }, settings.HistoryKeepVersions);
        }

        // The document's LastTextHashes is not touched here. The next transfer that replaces this
        // text therefore compares the stored hash with the restored text's hash and logs
        // VersionChanged.
        await SetTopicBodyAsync(topic, history.LanguageId, history.OldBody);
        // Called in every case, because for language id 0 the previous line only changed the
        // entity in memory.
        await _topicService.UpdateTopicAsync(topic);

        // The log holds the hashes of the restored text and of the replaced text.
        await _logService.InsertAsync(new HbLog
        {
            StoreId = history.StoreId,
            LogType = HbLogType.Restore,
            LogLevel = HbLogLevel.Success,
            Source = HbRunSource.Manual,
            DocumentId = history.DocumentId,
            DocumentName = history.DocumentName,
            LanguageCode = history.LanguageCode,
            TopicId = topic.Id,
            Message = await GetResourceAsync("Restored"),
            Details = $"HistoryId: {history.Id}, LanguageId: {history.LanguageId}, History length: {history.OldBody?.Length ?? 0}, "
                + $"History hash: {restoredHash}, Hash in the topic after the restore: {(string.IsNullOrEmpty(current) ? "-" : HbHtmlCleaner.Sha256(current))}",
            CreatedOnUtc = DateTime.UtcNow
        });

        return (true, await GetResourceAsync("RestoreSuccess"));
    }

    /// <summary>Resolves an API error code to its localized message.</summary>
    public virtual async Task<string> GetErrorMessageAsync(string errorCode, int httpStatus = 0)
    {
        // Codes without a case, such as InvalidResponse or ResponseTooShort, come back as the raw
        // code, and null comes back as null. The HTTP status is used only for HttpError.
        return errorCode switch
        {
            HaendlerbundErrorCodes.NoAccessToken => await GetResourceAsync("LicenseRequired"),
            HaendlerbundErrorCodes.MissingApiEndpoint => await GetResourceAsync("ApiUrlRequired"),
            HaendlerbundErrorCodes.HttpError => await GetResourceAsync("HttpError", httpStatus),
            HaendlerbundErrorCodes.Timeout => await GetResourceAsync("Timeout"),
            HaendlerbundErrorCodes.LoginFailed => await GetResourceAsync("LoginFailed"),
            HaendlerbundErrorCodes.LicenseExpired => await GetResourceAsync("LicenseMissing"),
            HaendlerbundErrorCodes.NoDocumentsReturned => await GetResourceAsync("NoDocuments"),
            _ => errorCode
        };
    }

    /// <summary>Summarizes one run.</summary>
    public virtual async Task<string> FormatRunResultAsync(HbRunResult result)
    {
        // Busy is checked first, then NothingToDo; only a run that did real work gets the
        // counters.
        if (result.IsBusy)
            return await GetResourceAsync("Busy");

        if (result.NothingToDo)
            return await GetResourceAsync("NothingToDo");

        var message = await GetResourceAsync("RunFinished", result.Checked, result.Updated, result.Unchanged, result.Failed);
        // Distinct makes a message repeated by several scopes or documents appear once.
        return result.Errors.Any() ? $"{message}{Environment.NewLine}{string.Join(Environment.NewLine, result.Errors.Distinct())}" : message;
    }

    #endregion
}
