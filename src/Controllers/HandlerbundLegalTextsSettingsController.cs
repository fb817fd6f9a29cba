/*
 * Admin controller that renders the plugin's configuration page, saves its settings and
 * document-to-topic mappings, and runs its manual actions. The POST actions that take a
 * ConfigurationModel first run ValidateModelAsync and, on errors, re-render the GET Configure
 * view; otherwise they persist the form through ApplyStoreSettingsAsync. TestConnection and
 * LoadDocuments then call the sync service with the scope that GetEffectiveScopeAsync derives from
 * the active store scope. Both share the "Configure" action name and are chosen by
 * FormValueRequired, according to which submit button was posted. SyncNow answers AJAX calls with
 * JSON, and most other actions end by redirecting back to Configure.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Api;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Factories;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Logger;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Models;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Services.Topics;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Web.Areas.Admin.Controllers;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Controllers
{
    /// <summary>
    /// Controller zur Konfiguration und Bedienung des Plugins (Admin UI).
    /// </summary>
    public class HandlerbundLegalTextsSettingsController : BaseAdminController
    {
        #region Private Fields

        /// <summary>
        /// Prepended to every resource key looked up here, so GetResourceFormatAsync callers pass
        /// keys without it.
        /// </summary>
        private const string SETTINGSPREFIX =
            InstallLocaleResources.Prefix;

        private readonly FNSLogger _logger;
        private readonly IHandlerbundModelFactory _modelFactory;
        private readonly IHandlerbundSyncService _syncService;
        private readonly IHbDocumentService _documentService;
        private readonly ILocalizationService _localizationService;
        private readonly INopFileProvider _fileProvider;
        private readonly INotificationService _notificationService;
        private readonly ISettingService _settingService;
        private readonly IStaticCacheManager _staticCacheManager;
        private readonly IStoreContext _storeContext;
        private readonly ITopicService _topicService;
        /// <summary>
        /// Supplies licence status, trial period end and store URL for the page, and is asked to
        /// refresh its registration after settings are saved.
        /// </summary>
        private readonly TestDataPlugin _plugin;

        #endregion

        #region Ctor

        public HandlerbundLegalTextsSettingsController(
            FNSLogger fnsLogger,
            IHandlerbundModelFactory modelFactory,
            IHandlerbundSyncService syncService,
            IHbDocumentService documentService,
            ILocalizationService localizationService,
            INopFileProvider fileProvider,
            INotificationService notificationService,
            ISettingService settingService,
            IStaticCacheManager staticCacheManager,
            IStoreContext storeContext,
            ITopicService topicService,
            TestDataPlugin plugin)
        {
            //@formatter:off
            _logger               = fnsLogger;
            _modelFactory         = modelFactory;
            _syncService          = syncService;
            _documentService      = documentService;
            _localizationService  = localizationService;
            _fileProvider         = fileProvider;
            _notificationService  = notificationService;
            _settingService       = settingService;
            _staticCacheManager   = staticCacheManager;
            _storeContext         = storeContext;
            _topicService         = topicService;
            _plugin               = plugin;
            //@formatter:on
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Builds the virtual path of a plugin view; for example "Configure" yields
        /// ~/Plugins/MelveVo.HandlerbundLegalTexts/Views/Configure.cshtml.
        /// </summary>
        private static string ViewPath(string viewName) =>
            "~/Plugins/MelveVo.HandlerbundLegalTexts/Views/" + viewName + ".cshtml";


        /// <summary>
        /// Redirect target used after POST actions, so notifications appear on a fresh GET of the
        /// page; the admin area value is needed for the route to resolve.
        /// </summary>
        private IActionResult ConfigureRedirect() =>
            RedirectToAction("Configure", "HandlerbundLegalTextsSettings", new { area = AreaNames.ADMIN });


        /// <summary>
        /// Übersetzt einen Ressourcen-Schlüssel des Plugins (ohne Präfix).
        /// </summary>
        private async Task<string> GetResourceFormatAsync(string key, params object[] args)
        {
            var value = await _localizationService.GetResourceAsync(SETTINGSPREFIX + key);

            // Without arguments the resource text is returned unformatted, so braces in it are not
            // parsed; with arguments a text such as "{0} created" and the argument "x" gives "x
            // created".
            return args.Length == 0 ? value : string.Format(value, args);
        }


        /// <summary>
        /// Zeigt einen Lizenzhinweis als Fehlermeldung an, falls vorhanden.
        /// </summary>
        private async Task DisplayLicenceMessageAsync()
        {
            // A null or empty message means there is nothing to report.
            var errorMessage = await _plugin.GetMessageAboutLicenceAsync();

            if (!string.IsNullOrEmpty(errorMessage))
            {
                _notificationService.ErrorNotification(errorMessage);
            }
        }

        /// <summary>
        /// Accepts exactly 32 lowercase hexadecimal characters; uppercase letters or surrounding
        /// spaces do not match, which is why ValidateModelAsync trims the token before testing it.
        /// </summary>
        private static readonly Regex AccessTokenPattern =
            new Regex(@"^[0-9a-f]{32}$", RegexOptions.Compiled);

        /// <summary>
        /// Speichert die Konfigurationsparameter und die Dokumentzuordnungen.
        /// Aktivierung und Zugangstoken werden pro Store überschreibbar gespeichert.
        /// </summary>
        private async Task ApplyStoreSettingsAsync(ConfigurationModel model, int storeScope)
        {
            // Loads the settings object for the given scope; the values below are normalised
            // before saving, so bad input is corrected rather than rejected.
            var settings = await _settingService.LoadSettingAsync<HandlerbundLegalTextsSettings>(storeScope);
            settings.Enabled = model.Enabled;
            // A null input becomes an empty string, so the stored token is never null.
            settings.AccessToken = model.AccessToken?.Trim() ?? string.Empty;
            settings.ApiKey = (model.ApiKey?.Trim()) ?? string.Empty;

            var apiUrl = model.ApiUrl?.Trim();
            // A URL that IsValidApiUrl rejects is replaced by DefaultApiUrl instead of being
            // stored.
            settings.ApiUrl = HaendlerbundApiClient.IsValidApiUrl(apiUrl)
                              ? apiUrl
                              : HaendlerbundApiClient.DefaultApiUrl;

            // Form ids that are not defined members of the enum fall back to the given default
            // instead of storing an undefined value.
            settings.TextMode            = ToEnumOrDefault<HbTextMode>(model.TextModeId, HbTextMode.Default);
            // Removes only the exact lowercase <style> and </style> tags, so the stored text is
            // bare CSS; tags with attributes or other casing are kept.
            settings.ClassesCss          = (model.ClassesCss ?? string.Empty)
                                            .Replace("<style>", string.Empty)
                                            .Replace("</style>", string.Empty)
                                            .Trim();
            // For example " DE " becomes "de" and is kept, while "deu", "d1", "é" or an empty
            // field fall back to the German language code.
            var languageCode = model.PrimaryLanguageCode?.Trim().ToLowerInvariant();
            settings.PrimaryLanguageCode = string.IsNullOrEmpty(languageCode)
                                           || languageCode.Length != 2
                                           || !languageCode.All(char.IsAsciiLetterLower)
                                               ? HandlerbundLegalTextsDefaults.GermanLanguageCode
                                               : languageCode;
            settings.CreateBackups          = model.CreateBackups;
            // Limits the number of kept versions to 1–100; for example 0 becomes 1 and 250 becomes
            // 100.
            settings.HistoryKeepVersions    = Math.Clamp(model.HistoryKeepVersions, 1, 100);

            settings.LogMode                = ToEnumOrDefault<HbLogMode>(model.LogModeId, HbLogMode.All);
            // Negative values become 0.
            settings.LogRetentionDays       = Math.Max(0, model.LogRetentionDays);
            settings.showDebugInfo          = model.showDebugInfo;
            settings.SerialNumber           = (model.SerialNumber?.Trim()) ?? string.Empty;


            // No store id is passed, so these values are written with SaveSettingAsync's default
            // store id regardless of storeScope; clearCache is false so the cache is cleared once
            // after all writes.
            await _settingService.SaveSettingAsync(settings, setting => setting.ApiKey, clearCache: false);
            await _settingService.SaveSettingAsync(settings, setting => setting.ApiUrl, clearCache: false);
            await _settingService.SaveSettingAsync(settings, setting => setting.TextMode, clearCache: false);
            await _settingService.SaveSettingAsync(settings, setting => setting.ClassesCss, clearCache: false);
            await _settingService.SaveSettingAsync(settings, setting => setting.PrimaryLanguageCode, clearCache: false);
            await _settingService.SaveSettingAsync(settings, setting => setting.CreateBackups, clearCache: false);
            await _settingService.SaveSettingAsync(settings, setting => setting.HistoryKeepVersions, clearCache: false);
            await _settingService.SaveSettingAsync(settings, setting => setting.LogMode, clearCache: false);
            await _settingService.SaveSettingAsync(settings, setting => setting.LogRetentionDays, clearCache: false);
            await _settingService.SaveSettingAsync(settings, setting => setting.showDebugInfo, clearCache: false);
            await _settingService.SaveSettingAsync(settings, setting => setting.SerialNumber, clearCache: false);
            // Enabled and AccessToken follow the overridable pattern: with the override box ticked
            // (or in the all-stores scope) the value is saved for storeScope, otherwise the
            // store-specific entry is removed so the shared value applies.
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, setting => setting.Enabled, model.Enabled_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, setting => setting.AccessToken, model.AccessToken_OverrideForStore, storeScope, false);

            // Cache is cleared once after all writes, and the cached dictionary of all settings is
            // removed as well, so the next read sees the new values.
            await _settingService.ClearCacheAsync();
            await _staticCacheManager.RemoveAsync(NopSettingsDefaults.SettingsAllAsDictionaryCacheKey);

            // A null document list is treated as empty; each submitted row updates the stored
            // document with the same id.
            foreach (var docModel in model.Documents ?? Enumerable.Empty<HbDocumentModel>())
            {
                var document = await _documentService.GetByIdAsync(docModel.Id);
                // Ids with no stored document are skipped without a message.
                if (document is null)
                {
                    continue;
                }

                var menuTopicId = docModel.TopicId;
                // A topic id of -1 asks for a new topic in the document's own store; if creation
                // throws, the error is shown and the previous topic id is kept, so the mapping is
                // unchanged.
                if (menuTopicId == -1)
                {
                    try
                    {
                        var topic = await _syncService.CreateTopicAsync(document, document.StoreId);

                        menuTopicId = topic.Id;
                        _notificationService.SuccessNotification(
                            await GetResourceFormatAsync("Document.TopicCreated", topic.SystemName));
                    }
                    catch (Exception ex)
                    {
                        await _notificationService.ErrorNotificationAsync(ex);
                        menuTopicId = document.TopicId;
                    }
                }
                else
                {
                    // A positive id that points to no existing topic, and any other negative
                    // value, are both reset to 0, meaning no topic is assigned.
                    if (menuTopicId > 0 && await _topicService.GetTopicByIdAsync(menuTopicId) is null)
                    {
                        menuTopicId = 0;
                    }
                    else if (menuTopicId < 0)
                    {
                        menuTopicId = 0;
                    }
                }

                // Rows whose enabled flag and topic are unchanged skip the database update.
                if (document.Enabled == docModel.Enabled && document.TopicId == menuTopicId)
                {
                    continue;
                }

                // Changing the topic clears the stored text hashes; a document in TopicMissing
                // status goes back to New once a real topic (id above 0) is assigned.
                if (document.TopicId != menuTopicId)
                {
                    document.LastTextHashes = null;
                    if (menuTopicId > 0 && document.Status == HbDocumentStatus.TopicMissing)
                    {
                        document.Status = HbDocumentStatus.New;
                    }
                }

                document.Enabled = docModel.Enabled;
                document.TopicId = menuTopicId;
                await _documentService.UpdateAsync(document);
            }
        }


        /// <summary>
        /// Trims AccessToken and ApiUrl on the model itself, so ApplyStoreSettingsAsync later works
        /// with the trimmed values; empty fields pass, and errors are keyed by property name so
        /// they appear next to the fields.
        /// </summary>
        private async Task ValidateModelAsync(ConfigurationModel model)
        {
            model.AccessToken = model.AccessToken?.Trim() ?? string.Empty;
            // A token is accepted when it is empty, when IsDemoToken accepts it, or when it
            // matches the 32-character hex pattern.
            if (model.AccessToken.Length > 0 && !HaendlerbundDemoData.IsDemoToken(model.AccessToken) && !AccessTokenPattern.IsMatch(model.AccessToken))
            {
                ModelState.AddModelError("AccessToken", await GetResourceFormatAsync("Config.AccessToken.Invalid"));
            }

            model.ApiUrl = model.ApiUrl?.Trim() ?? string.Empty;
            if (model.ApiUrl.Length > 0 && !HaendlerbundApiClient.IsValidApiUrl(model.ApiUrl))
            {
                ModelState.AddModelError("ApiUrl", await GetResourceFormatAsync("Config.ApiUrl.Invalid"));
            }
        }
        /// <summary>
        /// Converts a form id to an enum member, requiring TEnum to have int as its underlying type
        /// for Enum.IsDefined; for example 99 with no such member returns defaultValue. The cast
        /// goes through object because an int cannot be cast directly to a generic enum type.
        /// </summary>
        private static TEnum ToEnumOrDefault<TEnum>(int value, TEnum defaultValue) where TEnum : struct, Enum
        {
            if (!Enum.IsDefined(typeof(TEnum), value))
            {
                return defaultValue;
            }

            return (TEnum)(object)value;
        }
        #endregion

        #region Configuration


        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        public async Task<IActionResult> Configure()
        {
            // The model is built for the store scope currently selected in the admin area.
            var activeStoreScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();

            var model = await PrepareConfigurationModelAsync(activeStoreScope);
            // The licence message is queued as an error notification so it appears on the rendered
            // page.
            await DisplayLicenceMessageAsync();

            return View(ViewPath("Configure"), model);
        }




        /// <summary>
        /// Takes the factory-built model and adds the licence status, store URL and trial end from
        /// the plugin.
        /// </summary>
        private async Task<ConfigurationModel> PrepareConfigurationModelAsync(int storeScope)
        {
            var model = await _modelFactory.PrepareConfigurationModelAsync(storeScope);

            model.LicenseStatus = await _plugin.GetLicenseStatusAsync();
            model.StoreUrl = await _plugin.GetStoreUrlAsync();
            model.TrialPeriodEnd = _plugin.GetTrialPeriodEnd();

            return model;
        }


        /// <summary>
        /// Speichert die Konfiguration und kehrt zur Konfigurationsseite zurück.
        /// </summary>
        [HttpPost]
        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        public async Task<IActionResult> Configure(ConfigurationModel model)
        {
            // On validation errors the page is rendered directly instead of redirecting, because a
            // redirect would drop the ModelState errors.
            await ValidateModelAsync(model);

            if (!ModelState.IsValid)
            {
                return await Configure();
            }

            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();

            await ApplyStoreSettingsAsync(model, storeScope);

            // Runs after the settings are saved, so the registration refresh sees the new values.
            await _plugin.RefreshRegisterAsync();
            _notificationService.SuccessNotification(
                await _localizationService.GetResourceAsync(SETTINGSPREFIX + "Config.Saved"));

            return ConfigureRedirect();
        }


        /// <summary>
        /// Speichert die gerade erfassten Werte und prüft damit die Verbindung.
        /// </summary>
        [HttpPost, ActionName("Configure"), FormValueRequired("testconnection")]
        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        public async Task<IActionResult> TestConnection(ConfigurationModel model)
        {
            // Runs the same validation and save as Configure, then tests against the effective
            // scope; any exception, including one raised while saving, becomes an error
            // notification and the page is redirected.
            await ValidateModelAsync(model);

            if (!ModelState.IsValid)
            {
                return await Configure();
            }

            try
            {
                var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
                await ApplyStoreSettingsAsync(model, storeScope);

                var effectiveScope = await _syncService.GetEffectiveScopeAsync(storeScope);

                // The third element of the result tuple is not used here.
                var (success, message, _) = await _syncService.TestConnectionAsync(effectiveScope);
                if (success)
                {
                    _notificationService.SuccessNotification(message);
                }
                else
                {
                    _notificationService.ErrorNotification(message);
                }
            }
            catch (Exception ex)
            {
                await _notificationService.ErrorNotificationAsync(ex);
            }

            return ConfigureRedirect();
        }


        /// <summary>
        /// Fragt den Handlerbund nach den aktuellen Dokumenten ab.
        /// </summary>
        [HttpPost, ActionName("Configure"), FormValueRequired("loaddocuments")]
        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        public async Task<IActionResult> LoadDocuments(ConfigurationModel model)
        {
            await ValidateModelAsync(model);

            if (!ModelState.IsValid)
            {
                return await Configure();
            }

            try
            {
                var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
                await ApplyStoreSettingsAsync(model, storeScope);

                var effectiveScope = await _syncService.GetEffectiveScopeAsync(storeScope);

                // The run is marked as manual; the last two tuple elements are not used here.
                var (success, message, _, _) = await _syncService.RefreshDocumentsAsync(effectiveScope, HbRunSource.Manual);
                if (success)
                {
                    _notificationService.SuccessNotification(message);
                }
                else
                {
                    _notificationService.ErrorNotification(message);
                }
            }
            catch (Exception ex)
            {
                await _notificationService.ErrorNotificationAsync(ex);
            }

            return ConfigureRedirect();
        }


        /// <summary>
        /// Startet eine manuelle Synchronisation (AJAX).
        /// </summary>
        [HttpPost]
        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        public async Task<IActionResult> SyncNow()
        {
            // Takes no model, so the run uses the settings already stored for the active scope.
            try
            {
                var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();

                var effectiveScope = await _syncService.GetEffectiveScopeAsync(storeScope);

                var result = await _syncService.SynchronizeAsync(effectiveScope, HbRunSource.Manual);
                var message = await _syncService.FormatRunResultAsync(result);

                // Success is reported only when the run was not busy, had something to do, and had
                // no failures or errors; for example a NothingToDo run reports false but still
                // returns its formatted message.
                return Json(new
                {
                    success = !result.IsBusy && !result.NothingToDo && result.Failed == 0 && !result.Errors.Any(),
                    message
                });
            }
            catch (Exception ex)
            {
                // Exceptions are returned in the JSON reply with a fixed German prefix and the
                // exception message, for the AJAX caller to display.
                return Json(new { success = false, message = "Synchronisation fehlgeschlagen: " + ex.Message });
            }
        }


        /// <summary>
        /// Setzt die Sprachressourcen des Plugins auf die Standardtexte zurück.
        /// </summary>
        [HttpPost]
        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        public async Task<IActionResult> RestoreDefaultResources()
        {
            try
            {
                // Writes the plugin's default locale resources again.
                await InstallLocaleResources.InstallAsync();
                _notificationService.SuccessNotification(
                    await GetResourceFormatAsync("Config.ResourcesRestored"));
            }
            catch (Exception ex)
            {
                await _notificationService.ErrorNotificationAsync(ex);
            }

            return ConfigureRedirect();
        }

        #endregion


        #region Log

        [HttpPost]
        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        public IActionResult ClearLogFile()
        {
            // Clears the log file, then returns to the configuration page.
            _logger.ClearLogFile();

            return ConfigureRedirect();
        }


        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        public async Task<IActionResult> GetLogFile()
        {
            // A null result means there is nothing to download, so the page is shown again
            // instead; the download name is taken from the log file path.
            var bytes = await _logger.ReadAllBytesAsync();
            if (bytes is not null)
            {
                return File(bytes, "text/xml", _fileProvider.GetFileName(_logger.GetLogFilePath()));
            }

            return ConfigureRedirect();
        }

        #endregion

        #region License


        /// <summary>
        /// Verlängert den Testzeitraum.
        /// </summary>
        [HttpPost]
        [CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
        public async Task<IActionResult> ExtendTrial()
        {
            // On failure each error the plugin collected is shown; a failure without recorded
            // errors produces no message.
            if (!await _plugin.RenewTrialPeriodAsync())
            {
                if (_plugin.HasErrors())
                {
                    foreach (var error in _plugin.GetErrors())
                    {
                        _notificationService.ErrorNotification(error);
                    }
                }
            }
            else
            {
                _notificationService.SuccessNotification("Buildet.License.Done");
            }

            return ConfigureRedirect();
        }


        #endregion
    }
}
