/*
 * Holds the shared settings of a Händlerbund legal-text sync plugin: the identity and interval of
 * its scheduled task, service endpoints, request and retry limits, field length caps, admin page
 * attribute keys, locale keys, and a fixed catalog of known legal documents. GetKnownDocument
 * finds a catalog entry by id, and GetSuggestedSystemName uses that lookup to pick a system name,
 * building one from the id when the catalog has no match. Apart from type initialization, no
 * member changes any state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts;

public static class HandlerbundLegalTextsDefaults
{
    public const string TaskType = "MelveVo.Plugin.Misc.HandlerbundLegalTexts.HandlerbundLegalTextsTask";
    public const string TaskName = "Händlerbund Legal Texts (synchronize)";
    /// <summary>
    /// 86400 seconds is 24 hours, so the task interval is one day.
    /// </summary>
    public const int TaskSeconds = 86400;

    public const string DefaultApiUrl = "https://legaltext-cache.haendlerbund.de/cache/";
    public const string LegacyApiUrl = "https://www.hb-intern.de/www/hbm/api/live_rechtstexte.htm";
    public const string DefaultApiKey = "YOUR_API_KEY";
    public const string MemberAreaUrl = "https://connect.haendlerbund.de/recht/rechtstexte";
    public const string UserAgent = "MelveVo-nopCommerce-HandlerbundLegalTexts/1.00";
    public const string DemoToken = "demo";
    public const string GermanLanguageCode = "de";
    public const string MenuKey = "Handlerbund";

    /// <summary>
    /// The three parts are joined into one stylesheet string of class rules at 18, 16 and 14 px.
    /// </summary>
    public const string DefaultClassesCss =
        ".Haendlerbund_Rechtstext_Titel{font-size:18px}" +
        ".Haendlerbund_Rechtstext_Paragraph{font-size:16px}" +
        ".Haendlerbund_Rechtstext_Absatz{font-size:14px}";

    public const string ProductUrl = "https://www.vendor.example/nophandlerbundlegaltexts";
    public const string DocumentationUrl = "https://www.vendor.example/documentation-nophandlerbundlegaltexts";
    public const int RequestTimeoutSeconds = 30;
    /// <summary>
    /// Two retries, which matches the two entries in RetryDelays.
    /// </summary>
    public const int MaxRetries = 2;
    public const int MinTextLength = 100;
    public const int DebugResponseLength = 500;
    public const int ErrorBodyLength = 300;
    public const int MaxDocumentIdLength = 50;
    public const int MaxDocumentNameLength = 400;
    public const int MaxLanguagesLength = 200;
    public const int MaxMessageLength = 1000;
    public const int MaxLanguageCodeLength = 10;
    public const int HashLength = 64;
    public const int MaxLoggedDetailsLength = 20000;
    public const int DefaultHistoryKeepVersions = 10;
    public const int DefaultLogRetentionDays = 90;

    /// <summary>
    /// Each of the three attribute names below starts with this prefix.
    /// </summary>
    public const string AdminPageAttributePrefix = "MelveVo.HandlerbundLegalTexts.";
    public const string HideLogSearchBlockAttribute = "MelveVo.HandlerbundLegalTexts.Log.HideSearchBlock";
    public const string HideHistorySearchBlockAttribute = "MelveVo.HandlerbundLegalTexts.History.HideSearchBlock";
    public const string HideTopicBlockAttribute = "MelveVo.HandlerbundLegalTexts.Topic.HideBlock";

    public static class LocaleKeys
    {
        public const string AdminMenuItem = "Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Menu.Item";
        public const string AdminMenuHistory = "Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Menu.History";
        public const string AdminMenuLog = "Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Menu.Log";
        public const string AdminMenuSettings = "Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Menu.Configure";
        public const string LogMessageTopicMissing = "Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Log.TopicMissing";
    }

    /// <summary>
    /// Two waits, 2 seconds and then 5 seconds. The array is static readonly, but its elements can
    /// still be reassigned.
    /// </summary>
    public static readonly TimeSpan[] RetryDelays = { TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(5) };

    /// <summary>
    /// The catalog is looked up by DocumentId. System names are not unique: two entries with
    /// different ids both map to hb_wd, so the same system name can come from either id.
    /// </summary>
    public static IReadOnlyList<KnownDocument> KnownDocuments { get; } = new List<KnownDocument>
    {
        new KnownDocument("13382693040200", "hb_at", "Allgemeine Geschäftsbedingungen FoxtrotShop", "General Terms and Conditions FoxtrotShop"),
        new KnownDocument("13313015705400", "hb_wp", "Widerrufsbelehrung Vertrag über Waren", "Customer information on cancellation for contracts for the sale of goods"),
        new KnownDocument("13382331506600", "hb_wm", "Muster-Widerrufsformular Vertrag über Waren", "Model cancellation form contract for the sale of goods"),
        new KnownDocument("13313326934000", "hb_wd", "Widerrufsbelehrung digitale Leistungen", "Customer information on cancellation for digital services"),
        new KnownDocument("13333540355200", "hb_wd", "Widerrufsbelehrung digitale Leistungen", "Customer information on cancellation for digital services"),
        new KnownDocument("13382372589800", "hb_wm_d", "Muster-Widerrufsformular digitale Leistungen", "hb_wm_d"),
        new KnownDocument("13313054000400", "hb_wp_d", "Widerrufsbelehrung ANR digitale Leistungen", "Customer information on cancellation ANR for digital services"),
        new KnownDocument("13313503108000", "hb_ds", "Datenschutzerklärung für OnlineShop deutsch", "Data protection for OnlineShop german"),
        new KnownDocument("13313225482600", "hb_wr", "Widerrufsbelehrung ANR Vertrag über Warenlieferung", "Customer information on cancellation ANR for contracts for the supply of goods"),
        new KnownDocument("13313513009400", "hb_wa", "Muster-Widerrufsformular ANR Vertrag über Warenlieferung", "Model cancellation form EA contract for the supply of goods")
    };

    public static KnownDocument? GetKnownDocument(string? documentId)
    {
        // Null, empty or whitespace ids return null without scanning the catalog.
        if (string.IsNullOrWhiteSpace(documentId))
            return null;

        // Only the input is trimmed, and the comparison is ordinal and case-insensitive. The first
        // matching entry wins, and no match gives null.
        return KnownDocuments.FirstOrDefault(document =>
            string.Equals(document.DocumentId, documentId.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    public static string GetSuggestedSystemName(string? documentId)
    {
        // A listed id returns its catalog name, so "13382693040200" gives "hb_at". An unlisted "
        // 123 " is trimmed to "hb_123". Null, empty or whitespace ids all give just "hb_", because
        // concatenating null adds nothing.
        return GetKnownDocument(documentId)?.SystemName ?? "hb_" + documentId?.Trim();
    }

    /// <summary>
    /// One immutable catalog entry. The ids, the system name and the German and English titles are
    /// set once by the constructor and exposed only through getters.
    /// </summary>
    public class KnownDocument
    {
        public KnownDocument(string documentId, string systemName, string germanTitle, string englishTitle)
        {
            DocumentId = documentId;
            SystemName = systemName;
            GermanTitle = germanTitle;
            EnglishTitle = englishTitle;
        }

        public string DocumentId { get; }
        public string SystemName { get; }
        public string GermanTitle { get; }
        public string EnglishTitle { get; }
    }
}
