/*
 * Wraps the Händlerbund legal-text HTTP interface behind three public calls (document list,
 * languages of a document, text of a document), all of which go through SendAsync and then Read.
 * SendAsync checks the token, answers the demo token from canned data without any network call,
 * checks the URL, builds the query string and retries timeouts, network errors and 5xx answers.
 * Read turns the body into an API error code, a parsed list or plain HTML. Every handled outcome
 * comes back as one HaendlerbundApiResult, whose Success depends only on whether ErrorCode was
 * set. The HttpClient passed in is configured once in the constructor and used by every call.
 */
using System.Net;
using System.Text.Json;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain;
using Microsoft.AspNetCore.WebUtilities;
using Nop.Core;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Api;

/// <summary>
/// A document offered by the Händlerbund interface
/// </summary>
public class HaendlerbundDocumentInfo
{
    public string DocumentId { get; set; }
    public string Name { get; set; }
}

/// <summary>
/// The answer of one call of the Händlerbund interface
/// </summary>
public class HaendlerbundApiResult
{
    /// <summary>
    /// Success is derived rather than stored: it turns false only when Fail has set ErrorCode, so a
    /// 200 answer that Read rejects (an API code or bad JSON) is still a failure.
    /// </summary>
    public bool Success => ErrorCode is null;
    /// <summary>
    /// Holds the action, document and language, and gets the API URL put in front once a real
    /// request is built; the query string carrying the key and token is never copied here, and this
    /// is the text GetDetails logs.
    /// </summary>
    public string Request { get; set; }
    public int HttpStatus { get; set; }
    /// <summary>
    /// Set only by Read, so only for a 2xx or demo answer; the bodies of failing HTTP answers go to
    /// ErrorDetails instead.
    /// </summary>
    public string Body { get; set; }
    public string ErrorCode { get; set; }
    public string ErrorDetails { get; set; }
    public IList<HaendlerbundDocumentInfo> Documents { get; } = new List<HaendlerbundDocumentInfo>();
    public IList<string> Languages { get; } = new List<string>();

    /// <summary>The request and a shortened answer, for the log</summary>
    public string GetDetails() =>
        $"Request: {Request}{Environment.NewLine}HTTP: {HttpStatus}{Environment.NewLine}Response: " +
        CommonHelper.EnsureMaximumLength(Body ?? ErrorDetails ?? string.Empty,
            Success ? HandlerbundLegalTextsDefaults.DebugResponseLength : HandlerbundLegalTextsDefaults.ErrorBodyLength, "…");
}

/// <summary>
/// Client of the Händlerbund legal-text interface: document list, languages of a document, texts
/// </summary>
public class HaendlerbundApiClient
{
    #region Fields

    public const string DefaultApiUrl = HandlerbundLegalTextsDefaults.DefaultApiUrl;

    private readonly HttpClient _httpClient;

    #endregion

    #region Ctor

    public HaendlerbundApiClient(HttpClient httpClient)
    {
        _httpClient = httpClient;
        // HttpClient rejects a Timeout change once it has sent a request, so the instance handed
        // in must be unused; the timeout applies to each attempt, not to the whole retry loop.
        _httpClient.Timeout = TimeSpan.FromSeconds(HandlerbundLegalTextsDefaults.RequestTimeoutSeconds);
        _httpClient.DefaultRequestHeaders.UserAgent.ParseAdd(HandlerbundLegalTextsDefaults.UserAgent);
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Sends one call, retrying what may pass on a second try (timeouts, network errors, 5xx),
    /// and reads the answer; the demo token is answered from <see cref="HaendlerbundDemoData"/>
    /// </summary>
    private async Task<HaendlerbundApiResult> SendAsync(string action, string apiUrl, string apiKey, string accessToken,
        string documentId, string languageCode, HbTextMode textMode, Func<string> demoAnswer)
    {
        // Trim drops the blanks left by null parts: the documents call, with no id and no
        // language, gives "documents", and a languages call for document 7 gives "languages 7".
        var result = new HaendlerbundApiResult { Request = $"{action} {documentId} {languageCode}".Trim() };

        // Checked first, so a missing token fails with NoAccessToken even for the demo and never
        // reaches the network.
        if (string.IsNullOrWhiteSpace(accessToken))
            return Fail(result, HaendlerbundErrorCodes.NoAccessToken);

        // The demo token is tested before the URL, so demo mode works with an empty or invalid API
        // URL; the canned answer still goes through Read and is parsed like a real one.
        if (HaendlerbundDemoData.IsDemoToken(accessToken))
        {
            result.HttpStatus = (int)HttpStatusCode.OK;
            return Read(action, result, demoAnswer());
        }

        if (!IsValidApiUrl(apiUrl))
            return Fail(result, HaendlerbundErrorCodes.MissingApiEndpoint);

        // AddQueryString encodes each value; a null key, id or language is sent as an empty
        // parameter rather than left out, and every text mode other than Classes is sent as
        // default.
        var url = QueryHelpers.AddQueryString(apiUrl.Trim(), new Dictionary<string, string>
        {
            ["action"] = action,
            ["APIkey"] = apiKey ?? string.Empty,
            ["AccessToken"] = accessToken.Trim(),
            ["did"] = documentId ?? string.Empty,
            ["lang"] = languageCode ?? string.Empty,
            ["mode"] = textMode == HbTextMode.Classes ? "classes" : "default"
        });
        result.Request = $"{apiUrl.Trim()} {result.Request}";

        // Makes at most MaxRetries + 1 attempts and leaves only through a return: with MaxRetries
        // 2, attempts 0, 1 and 2 are made and the failure of the third is returned.
        for (var attempt = 0; ; attempt++)
        {
            string errorCode;
            try
            {
                using var response = await _httpClient.GetAsync(url);
                result.HttpStatus = (int)response.StatusCode;
                var body = await response.Content.ReadAsStringAsync();
                // Any 2xx answer goes to Read and is never retried, even if Read then reports an
                // API error or invalid JSON.
                if (response.IsSuccessStatusCode)
                    return Read(action, result, body);

                result.ErrorDetails = body;
                // 401 and 403 count as a refused key or token; every other failing status is a
                // generic HTTP error, with the status kept in HttpStatus.
                errorCode = response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden
                    ? HaendlerbundErrorCodes.LoginFailed
                    : HaendlerbundErrorCodes.HttpError;
                // Answers below 500 fail at once; only 5xx answers fall through to the retry step.
                if (result.HttpStatus < 500)
                    return Fail(result, errorCode);
            }
            catch (TaskCanceledException exception)
            {
                // HttpClient reports its own timeout as a TaskCanceledException. HttpStatus is not
                // reset, so after a 503 followed by a timeout the result still shows 503.
                errorCode = HaendlerbundErrorCodes.Timeout;
                result.ErrorDetails = exception.Message;
            }
            catch (HttpRequestException exception)
            {
                errorCode = HaendlerbundErrorCodes.NetworkError;
                result.ErrorDetails = exception.Message;
            }

            // errorCode is always assigned here, because an answer below 500 has already returned
            // and each catch sets it.
            if (attempt >= HandlerbundLegalTextsDefaults.MaxRetries)
                return Fail(result, errorCode);

            // The delay index is capped at the last entry: with three delays, attempt 5 waits
            // RetryDelays[2].
            await Task.Delay(HandlerbundLegalTextsDefaults.RetryDelays[Math.Min(attempt, HandlerbundLegalTextsDefaults.RetryDelays.Length - 1)]);
        }
    }

    /// <summary>
    /// Returns the same instance so callers can end with return Fail(...); any Body and
    /// ErrorDetails already set are kept.
    /// </summary>
    private static HaendlerbundApiResult Fail(HaendlerbundApiResult result, string errorCode)
    {
        result.ErrorCode = errorCode;
        return result;
    }

    /// <summary>
    /// Reads an answer: an API code is that error (DOCUMENT_AVAILABLE is none), the document list is a
    /// JSON object of id → name, the languages are {"languages":[…]}, a text is HTML
    /// </summary>
    private static HaendlerbundApiResult Read(string action, HaendlerbundApiResult result, string body)
    {
        // The raw body is stored before any check, so GetDetails can log what came back even when
        // it is rejected.
        result.Body = body;
        var trimmed = body?.Trim();
        // A body that is just a known API code becomes that error code; DocumentAvailable is the
        // one code let through to the parsing below.
        if (HaendlerbundErrorCodes.IsApiCode(trimmed) && trimmed != HaendlerbundErrorCodes.DocumentAvailable)
            return Fail(result, trimmed);

        try
        {
            // The text action has no parsing: the HTML stays in Body and the result succeeds.
            if (action == "documents")
            {
                // The body must be a flat JSON object with string values. A number value or an
                // array throws JsonException, and a null body throws ArgumentNullException; both
                // become InvalidResponse below.
                foreach (var (id, name) in JsonSerializer.Deserialize<Dictionary<string, string>>(trimmed))
                    result.Documents.Add(new HaendlerbundDocumentInfo { DocumentId = id, Name = name });

                // An empty object {} parses but still fails, unlike an empty languages array,
                // which succeeds.
                if (result.Documents.Count == 0)
                    return Fail(result, HaendlerbundErrorCodes.NoDocumentsReturned);
            }
            else if (action == "languages")
            {
                using var json = JsonDocument.Parse(trimmed);
                // A missing languages property throws KeyNotFoundException, and a non-array or
                // non-string entry throws InvalidOperationException; entries are normalized, so "
                // DE " becomes "de".
                foreach (var language in json.RootElement.GetProperty("languages").EnumerateArray())
                    result.Languages.Add(language.GetString()!.Trim().ToLowerInvariant());
            }
        }
        catch (Exception exception) when (exception is JsonException or KeyNotFoundException or InvalidOperationException or ArgumentNullException)
        {
            // The exception message goes to ErrorDetails while Body keeps the raw answer, which
            // GetDetails prefers.
            result.ErrorDetails = exception.Message;
            return Fail(result, HaendlerbundErrorCodes.InvalidResponse);
        }

        return result;
    }

    #endregion

    #region Methods

    /// <summary>Whether the URL is an absolute http or https URL</summary>
    public static bool IsValidApiUrl(string apiUrl) =>
        Uri.TryCreate(apiUrl?.Trim(), UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

    /// <summary>Gets the documents offered to the shop</summary>
    public Task<HaendlerbundApiResult> GetDocumentsAsync(string apiUrl, string apiKey, string accessToken) =>
        SendAsync("documents", apiUrl, apiKey, accessToken, null, null, HbTextMode.Default,
            HaendlerbundDemoData.GetDocumentsJson);

    /// <summary>Gets the languages of a document</summary>
    public Task<HaendlerbundApiResult> GetLanguagesAsync(string apiUrl, string apiKey, string accessToken, string documentId) =>
        SendAsync("languages", apiUrl, apiKey, accessToken, documentId, null, HbTextMode.Default,
            () => HaendlerbundDemoData.HasDocument(documentId) ? HaendlerbundDemoData.GetLanguagesJson() : HaendlerbundErrorCodes.DocumentNotAvailable);

    /// <summary>Gets the text of a document in a language</summary>
    public Task<HaendlerbundApiResult> GetTextAsync(string apiUrl, string apiKey, string accessToken, string documentId,
        string languageCode, HbTextMode textMode) =>
        SendAsync("text", apiUrl, apiKey, accessToken, documentId, languageCode, textMode,
            () => !HaendlerbundDemoData.HasDocument(documentId) ? HaendlerbundErrorCodes.DocumentNotAvailable
                : !HaendlerbundDemoData.HasLanguage(languageCode) ? HaendlerbundErrorCodes.LangNotAvailable
                : HaendlerbundDemoData.GetText(documentId, languageCode, textMode));

    #endregion
}
