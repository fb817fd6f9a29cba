/*
 * Defines the error-code strings for the legal-texts API and classifies them. ApiCodes holds the
 * five codes that are recognised as a whole response body, and the remaining constants are not
 * part of that set. The Is* helpers group codes so callers can tell service answers, transport
 * failures and credential problems apart.
 */
namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Api;

public static class HaendlerbundErrorCodes
{
    /// <summary>
    /// Referencing the constants declared below works regardless of declaration order, because
    /// const values are compile-time literals.
    /// </summary>
    public static readonly string[] ApiCodes =
    [
        ShopNotFound,
        WrongApiKey,
        DocumentNotAvailable,
        LangNotAvailable,
        DocumentAvailable
    ];

    public const string ShopNotFound = "SHOP_NOT_FOUND";
    public const string WrongApiKey = "WRONG_API_KEY";
    public const string DocumentNotAvailable = "DOCUMENT_NOT_AVAILABLE";
    public const string LangNotAvailable = "LANG_NOT_AVAILABLE";
    public const string DocumentAvailable = "DOCUMENT_AVAILABLE";
    public const string HttpError = "HttpError";
    public const string Timeout = "Timeout";
    public const string NetworkError = "NetworkError";
    public const string InvalidResponse = "InvalidResponse";
    public const string ResponseTooShort = "ResponseTooShort";
    public const string NoAccessToken = "NoAccessToken";
    public const string LicenseExpired = "LicenseExpired";
    public const string MissingApiEndpoint = "MissingApiEndpoint";
    public const string NoDocumentsReturned = "NoDocumentsReturned";
    public const string LoginFailed = "LoginFailed";

    /// <summary>
    /// Matching is exact and case-sensitive, so a body with surrounding whitespace or a trailing
    /// newline is not recognised. A null or empty body is never an API code.
    /// </summary>
    public static bool IsApiCode(string? body)
        => !string.IsNullOrEmpty(body) && ApiCodes.Contains(body, StringComparer.Ordinal);

    /// <summary>
    /// Only these three codes count as transport errors, and IsCredentialError covers two others.
    /// All remaining codes fall into neither group.
    /// </summary>
    public static bool IsTransportError(string errorCode)
        => errorCode == HttpError || errorCode == Timeout || errorCode == NetworkError;

    public static bool IsCredentialError(string errorCode)
        => errorCode == NoAccessToken || errorCode == LicenseExpired;
}
