/*
 * Serves canned legal-text data when the demo access token is supplied: a fixed catalogue of six
 * documents, one supported language, and HTML texts assembled from heading, subheading and
 * paragraph helpers. IsDemoToken decides whether demo mode applies. The listing methods and JSON
 * builders all read the same Documents array. GetText renders markup whose class attributes depend
 * on the text mode.
 */
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Api;

public static class HaendlerbundDemoData
{
    /// <summary>
    /// Each entry is (id, display name, description). Ids are matched case-insensitively in every
    /// method below, and this order is the order that GetDocuments and GetDocumentsJson produce.
    /// </summary>
    private static readonly (string DocumentId, string Name, string Description)[] Documents =
    [
        ("impressum", "Impressum", "Pflichtangaben für Onlineshops"),
        ("widerruf", "Widerrufsbelehrung", "Widerrufsbelehrung für Verbraucher"),
        ("agb", "Allgemeine Geschäftsbedingungen", "AGB für den Shop"),
        ("datenschutz", "Datenschutzerklärung", "Datenschutzhinweise"),
        ("versand", "Versandinformationen", "Angaben zu Versandkosten und Lieferzeiten"),
        ("zahlung", "Zahlungsinformationen", "Verfügbare Zahlungsmethoden")
    ];

    private static readonly string[] Languages = [HandlerbundLegalTextsDefaults.GermanLanguageCode];

    /// <summary>
    /// Only HbTextMode.Classes adds an hb-* class attribute; every other mode emits the bare tag,
    /// and the two helpers below follow the same rule.
    /// </summary>
    private static string FormatHeading(string text, HbTextMode textMode)
        => textMode != HbTextMode.Classes
            ? "<h2>" + text + "</h2>"
            : "<h2 class=\"hb-heading\">" + text + "</h2>";

    private static string FormatSubheading(string text, HbTextMode textMode)
        => textMode != HbTextMode.Classes
            ? "<h3>" + text + "</h3>"
            : "<h3 class=\"hb-subheading\">" + text + "</h3>";

    private static string FormatParagraph(string text, HbTextMode textMode)
        => textMode != HbTextMode.Classes
            ? "<p>" + text + "</p>"
            : "<p class=\"hb-paragraph\">" + text + "</p>";

    /// <summary>
    /// Surrounding whitespace and letter case are ignored before comparing with the configured demo
    /// token.
    /// </summary>
    public static bool IsDemoToken(string? accessToken)
        => string.Equals(accessToken?.Trim(), HandlerbundLegalTextsDefaults.DemoToken, StringComparison.OrdinalIgnoreCase);

    public static IList<HaendlerbundDocumentInfo> GetDocuments()
        => Documents
            .Select(document => new HaendlerbundDocumentInfo
            {
                DocumentId = document.DocumentId,
                Name = document.Name
            })
            .ToList();

    /// <summary>
    /// Builds a flat object keyed by id, for example
    /// {"impressum":"Impressum","widerruf":"Widerrufsbelehrung",...}, with one pair per entry in
    /// Documents.
    /// </summary>
    public static string GetDocumentsJson()
        => "{" + string.Join(",", Documents.Select(document => $"\"{document.DocumentId}\":\"{document.Name}\"")) + "}";

    public static bool HasDocument(string documentId)
        => Documents.Any(document => document.DocumentId.Equals(documentId, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Yields an object with a single "languages" array holding each entry of Languages as a quoted
    /// string.
    /// </summary>
    public static string GetLanguagesJson()
        => "{\"languages\":[" + string.Join(",", Languages.Select(language => $"\"{language}\"")) + "]}";

    /// <summary>
    /// Null, empty or "automatic" count as available, matching the default branch in GetText; any
    /// other code must appear in Languages, ignoring case.
    /// </summary>
    public static bool HasLanguage(string languageCode)
        => string.IsNullOrEmpty(languageCode)
            || languageCode.Equals("automatic", StringComparison.OrdinalIgnoreCase)
            || Languages.Contains(languageCode, StringComparer.OrdinalIgnoreCase);

    public static string GetText(string documentId, string languageCode, HbTextMode textMode)
    {
        // An unknown id yields the default tuple, whose null Name and Description concatenate as
        // empty strings, so the heading becomes just " (Demo)".
        var document = Documents.FirstOrDefault(item => item.DocumentId.Equals(documentId, StringComparison.OrdinalIgnoreCase));

        // An explicit language heads the text with the document's description, while no language
        // or "automatic" heads it with the document's name. The language code itself is not
        // checked against Languages here.
        return !string.IsNullOrEmpty(languageCode)
            && !languageCode.Equals("automatic", StringComparison.OrdinalIgnoreCase)
            ? FormatHeading(document.Description + " (Demo)", textMode)
                + FormatParagraph("Dies ist ein Beispieltext in der gewählten Sprache.", textMode)
                + FormatSubheading("Abschnitt 1", textMode)
                + FormatParagraph("Inhalt des ersten Abschnitts.", textMode)
                + FormatSubheading("Abschnitt 2", textMode)
                + FormatParagraph("Inhalt des zweiten Abschnitts.", textMode)
            : FormatHeading(document.Name + " (Demo)", textMode)
                + FormatParagraph("Dies ist ein Beispieltext.", textMode)
                + FormatSubheading("Allgemeines", textMode)
                + FormatParagraph("Allgemeine Angaben zum Dokument.", textMode)
                + FormatSubheading("Weitere Hinweise", textMode)
                + FormatParagraph("Weitere Angaben zum Dokument.", textMode);
    }
}
