/*
 * Holds the English default text of every resource key the plug-in reads, and writes them into
 * nopCommerce's localization store in one call. Keys are spelled out in full rather than built
 * from Prefix and EnumPrefix, so changing a constant does not change any key. Enum keys follow the
 * Enums.<full enum type name>.<member> pattern nopCommerce uses to localize enum values, so
 * renaming or moving an enum or one of its members needs the matching key here. Texts containing
 * {0}…{3} are format strings whose callers must supply that many arguments; RunFinished, for
 * example, takes four counts.
 */
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts;

/// <summary>
/// The default texts of the plug-in's locale resources
/// </summary>
public static class InstallLocaleResources
{
    #region Properties

    /// <summary>
    /// Resource key prefix of the plug-in's texts
    /// </summary>
    public const string Prefix = "Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.";

    /// <summary>
    /// Resource key prefix of the plug-in's enum names
    /// </summary>
    public const string EnumPrefix = "Enums.MelveVo.Plugin.Misc.HandlerbundLegalTexts.";

    /// <summary>
    /// Every resource key the plug-in uses, with its English text
    /// </summary>
    public static IDictionary<string, string> Resources => new Dictionary<string, string>
    {
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.All"] = "All",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Standard"] = "Standard",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.ApiUrlRequired"] = "No valid API URL is configured.",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Busy"] = "A synchronization is already running. Please try again later.",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.DocumentAdded"] = "Document \"{0}\" added to the document list.",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.DocumentListRefreshed"] = "Document list loaded: {0} documents.",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.DocumentNotOffered"] = "The document is no longer offered by the Händlerbund interface.",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.HttpError"] = "The Händlerbund interface answered with HTTP status {0}.",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.LicenseMissing"] = "The licence has expired; legal texts are not synchronized.",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.LicenseRequired"] = "No access token is configured.",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.LoginFailed"] = "The Händlerbund interface refused the API key or the access token.",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.NoDocuments"] = "The Händlerbund interface returned no documents.",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.NothingToDo"] = "Nothing to synchronize: no enabled document is mapped to a topic.",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.RestoreSuccess"] = "The text version was restored.",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Restored"] = "Text version restored from the history.",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.RunFinished"] = "Synchronization finished: {0} checked, {1} updated, {2} unchanged, {3} failed.",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.TestFailed"] = "Connection test failed: {0}",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.TestSuccess"] = "Connection successful: {0} documents ({1}).",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Timeout"] = "The Händlerbund interface did not answer in time.",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.TopicCreated"] = "Topic \"{0}\" created.",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.TopicMissing"] = "The topic of this document no longer exists.",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Unchanged"] = "The text is unchanged.",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Updated"] = "The text was updated.",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.VersionChanged"] = "The topic text was changed outside the plug-in since the last transfer.",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.HistoryNotFound"] = "The history entry was not found.",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Config.Saved"] = "The settings were saved.",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Config.AccessToken.Invalid"] = "The access token must consist of 32 hexadecimal characters.",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Config.ApiUrl.Invalid"] = "The API URL must be an absolute http or https URL.",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Config.ResourcesRestored"] = "The default texts of the plug-in were restored.",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Document.TopicCreated"] = "Topic \"{0}\" was created and mapped.",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Documents.CreateTopic"] = "Create topic \"{0}\"",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Documents.NoTopic"] = "No topic",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Documents.Warning.DuplicateSystemName"] = "Another published topic has the system name \"{0}\".",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Documents.Warning.TopicMissing"] = "The mapped topic was deleted; choose a topic and enable the document again.",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Documents.Warning.TopicShared"] = "Another enabled document writes into the same topic.",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.License.Trial"] = "Trial version: the trial period ends on {0}.",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.License.TrialExpired"] = "The trial period of the Händlerbund legal texts plug-in has expired.",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.License.BadSerialNumber"] = "The serial number was not confirmed by the licence service. The trial period ends on {0}.",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.License.Unconfirmed"] = "The licence service's answer carries no proof that this build can check.",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.License.Refused"] = "The licence service refused the request: {0}",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.License.Unreachable"] = "The licence service could not be reached: {0}",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Menu.Item"] = "Legal texts",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Menu.History"] = "Text history (HandlerbundLegalTextsHistory/List)",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Menu.Log"] = "Log (HandlerbundLegalTextsLog/List)",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Menu.Configure"] = "Configuration (HandlerbundLegalTextsSettings/Configure)",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Log.TopicMissing"] = "The mapped topic was deleted; the document was disabled.",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Fields.Enabled"] = "Enabled",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Fields.AccessToken"] = "Access token",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Fields.ApiUrl"] = "API URL",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Fields.ApiKey"] = "API key",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Fields.TextMode"] = "Text mode",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Fields.ClassesCss"] = "CSS for the classes mode",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Fields.PrimaryLanguageCode"] = "Primary language code",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Fields.CreateBackups"] = "Keep a history of replaced texts",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Fields.HistoryKeepVersions"] = "Versions to keep",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Fields.LogMode"] = "Log mode",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Fields.LogRetentionDays"] = "Keep log entries (days)",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Fields.showDebugInfo"] = "Write the debug log file",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Fields.SerialNumber"] = "Serial number",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Fields.StoreUrl"] = "Store URL",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Log.Fields.CreatedOn"] = "Created on",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Log.Fields.Details"] = "Details",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Log.Fields.Document"] = "Document",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Log.Fields.Language"] = "Language",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Log.Fields.LogLevel"] = "Level",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Log.Fields.LogType"] = "Type",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Log.Fields.Message"] = "Message",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Log.Fields.Source"] = "Source",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Log.Fields.Store"] = "Store",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Log.Fields.Topic"] = "Topic",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Log.Search.CreatedFrom"] = "Created from",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Log.Search.CreatedTo"] = "Created to",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Log.Search.SearchText"] = "Search text",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.History.Fields.CreatedOn"] = "Created on",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.History.Fields.Document"] = "Document",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.History.Fields.Language"] = "Language",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.History.Fields.Length"] = "Length",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.History.Fields.OldBody"] = "Replaced text",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.History.Fields.Topic"] = "Topic",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Config.Title"] = "Händlerbund legal texts",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Config.Save"] = "Save",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Config.TestConnection"] = "Test connection",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Config.LoadDocuments"] = "Load documents",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Config.SyncNow"] = "Sync now",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Config.RestoreResources"] = "Restore default texts",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Config.GetLogFile"] = "Download debug log file",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Config.ClearLogFile"] = "Clear debug log file",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Config.ExtendTrial"] = "Extend trial",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Config.Documents"] = "Documents",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Config.Task"] = "Schedule task",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Config.TaskHours"] = "Every {0} hours",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Config.TaskLastSuccess"] = "Last success",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Config.License"] = "Licence",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Config.LicenseStatus"] = "Licence status",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Config.TrialPeriodEnd"] = "Trial period ends",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Config.MemberArea"] = "Händlerbund member area",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Config.Log"] = "Log",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Config.DeleteSelected"] = "Delete selected",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Config.ClearAll"] = "Clear all",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Config.Override"] = "Override for this store",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Documents.Fields.Status"] = "Status",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Documents.Fields.Languages"] = "Languages",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Documents.Fields.UnmatchedLanguages"] = "Languages without a shop language",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Documents.Fields.LastChecked"] = "Last checked",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Documents.Fields.LastChanged"] = "Last changed",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Documents.Fields.LastMessage"] = "Last message",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.TopicInfo.Title"] = "Händlerbund legal texts",
        ["Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.TopicInfo.Documents"] = "Documents",
        ["Enums.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain.HbDocumentStatus.New"] = "New",
        ["Enums.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain.HbDocumentStatus.Ok"] = "Updated",
        ["Enums.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain.HbDocumentStatus.Unchanged"] = "Unchanged",
        ["Enums.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain.HbDocumentStatus.Error"] = "Error",
        ["Enums.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain.HbDocumentStatus.TopicMissing"] = "Topic missing",
        ["Enums.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain.HbDocumentStatus.NotOffered"] = "Not offered",
        ["Enums.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain.HbLogType.Connection"] = "Connection",
        ["Enums.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain.HbLogType.DocumentList"] = "Document list",
        ["Enums.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain.HbLogType.TextTransfer"] = "Text transfer",
        ["Enums.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain.HbLogType.TopicCreated"] = "Topic created",
        ["Enums.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain.HbLogType.Restore"] = "Restore",
        ["Enums.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain.HbLogType.Task"] = "Task",
        ["Enums.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain.HbLogLevel.Success"] = "Success",
        ["Enums.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain.HbLogLevel.Info"] = "Info",
        ["Enums.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain.HbLogLevel.Warning"] = "Warning",
        ["Enums.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain.HbLogLevel.Error"] = "Error",
        ["Enums.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain.HbRunSource.Manual"] = "Manual",
        ["Enums.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain.HbRunSource.Task"] = "Schedule task",
        ["Enums.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain.HbTextMode.Default"] = "Default HTML",
        ["Enums.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain.HbTextMode.Classes"] = "HTML with classes",
        ["Enums.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain.HbLogMode.All"] = "All events",
        ["Enums.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain.HbLogMode.ChangesAndErrors"] = "Changes and errors",
        ["Enums.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain.HbLogMode.ErrorsOnly"] = "Errors only",
    };

    #endregion

    #region Methods

    /// <summary>
    /// Adds the plug-in's resources, or sets them back to their default texts
    /// </summary>
    public static async Task InstallAsync()
    {
        // Resources is an expression-bodied property, so each read builds a fresh dictionary and
        // no caller can alter the defaults for later calls. The whole set is passed at once, and
        // as the summary states, keys that already exist get their default English text again, so
        // edits made in the admin area are overwritten on every run. The localization service is
        // resolved from the engine rather than injected, so this static method only works after
        // the nopCommerce engine has started.
        await EngineContext.Current.Resolve<ILocalizationService>().AddOrUpdateLocaleResourceAsync(Resources);
    }

    #endregion
}
