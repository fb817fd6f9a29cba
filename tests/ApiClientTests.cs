/*
 * Checks HaendlerbundApiClient against a fake HTTP handler that returns canned answers in sequence
 * and records every request URI, so no real server is contacted. Each test builds a fresh client
 * through Create. The tests then assert on the parsed results, the error codes, how many requests
 * were made (which shows the retries), and the query string of the request that was sent.
 */
using System.Net;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Api;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain;
using Xunit;

namespace HandlerbundLegalTexts.Tests;

public class ApiClientTests
{
    private const string Url = "http://127.0.0.1:9/haendlerbund/";
    private const string Token = "0123456789abcdef0123456789abcdef";

    /// <summary>Answers each request with the next of the given answers and keeps the requests.</summary>
    private class Handler(params Func<HttpRequestMessage, HttpResponseMessage>[] answers) : HttpMessageHandler
    {
        public List<Uri> Requests { get; } = [];

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Requests.Add(request.RequestUri);
            // Requests.Count already includes this request, so the n-th request gets answer n, and
            // once the answers run out the last one repeats: with two answers, requests 1, 2 and 3
            // get answers 0, 1 and 1.
            return Task.FromResult(answers[Math.Min(Requests.Count, answers.Length) - 1](request));
        }
    }

    private static Func<HttpRequestMessage, HttpResponseMessage> Answer(string body, HttpStatusCode status = HttpStatusCode.OK) =>
        _ => new HttpResponseMessage(status) { Content = new StringContent(body) };

    private static (HaendlerbundApiClient Client, Handler Handler) Create(params Func<HttpRequestMessage, HttpResponseMessage>[] answers)
    {
        var handler = new Handler(answers);
        return (new HaendlerbundApiClient(new HttpClient(handler)), handler);
    }

    [Fact]
    public async Task ReadsDocumentsLanguagesAndTexts_WithOneRequestForm()
    {
        // The language list arrives as "DE" and "en", and the assertion below expects "de" and
        // "en", so the client must lower-case language codes.
        var (client, handler) = Create(Answer("{\"1\":\"AGB\",\"2\":\"Impressum\"}"), Answer("{\"languages\":[\"DE\",\"en\"]}"), Answer("<p class=\"x\">Text</p>"));

        var documents = await client.GetDocumentsAsync(Url, "key", Token);
        var languages = await client.GetLanguagesAsync(Url, "key", Token, "1");
        var text = await client.GetTextAsync(Url, "key", Token, "1", "en", HbTextMode.Classes);

        Assert.Equal(["1:AGB", "2:Impressum"], documents.Documents.Select(d => d.DocumentId + ":" + d.Name));
        Assert.Equal(["de", "en"], languages.Languages);
        Assert.True(text.Success);
        Assert.Equal("<p class=\"x\">Text</p>", text.Body);
        Assert.Contains("action=text", handler.Requests[2].Query);
        Assert.Contains("APIkey=key", handler.Requests[2].Query);
        Assert.Contains($"AccessToken={Token}", handler.Requests[2].Query);
        Assert.Contains("did=1", handler.Requests[2].Query);
        Assert.Contains("lang=en", handler.Requests[2].Query);
        Assert.Contains("mode=classes", handler.Requests[2].Query);
        // The text result's GetDetails output is expected to contain the response, which is
        // checked through the "Response:" marker.
        Assert.Contains("Response:", text.GetDetails());
    }

    [Fact]
    public async Task MapsAnswersToErrorCodes()
    {
        // Creates a new client and handler for each call, so the answers in one assertion never
        // affect another.
        async Task<string> Code(Func<HttpRequestMessage, HttpResponseMessage> answer, string url = Url, string token = Token) =>
            (await Create(answer).Client.GetDocumentsAsync(url, "key", token)).ErrorCode;

        Assert.Equal(HaendlerbundErrorCodes.WrongApiKey, await Code(Answer("WRONG_API_KEY")));
        // The code is surrounded by blanks and a line break, so the client is expected to trim the
        // body before matching error codes.
        Assert.Equal(HaendlerbundErrorCodes.ShopNotFound, await Code(Answer(" SHOP_NOT_FOUND\n")));
        Assert.Equal(HaendlerbundErrorCodes.LoginFailed, await Code(Answer("no", HttpStatusCode.Unauthorized)));
        Assert.Equal(HaendlerbundErrorCodes.HttpError, await Code(Answer("gone", HttpStatusCode.NotFound)));
        Assert.Equal(HaendlerbundErrorCodes.InvalidResponse, await Code(Answer("<html>error</html>")));
        Assert.Equal(HaendlerbundErrorCodes.NoDocumentsReturned, await Code(Answer("{}")));
        // An ftp address and a blank token fail before any answer matters, because the answer is
        // only "{}".
        Assert.Equal(HaendlerbundErrorCodes.MissingApiEndpoint, await Code(Answer("{}"), url: "ftp://host/"));
        Assert.Equal(HaendlerbundErrorCodes.NoAccessToken, await Code(Answer("{}"), token: " "));
        // DOCUMENT_AVAILABLE is an API answer that must count as success, not as an error code.
        Assert.True((await Create(Answer("DOCUMENT_AVAILABLE")).Client.GetTextAsync(Url, "key", Token, "1", "de", HbTextMode.Default)).Success);
    }

    [Fact]
    public async Task RetriesServerErrors_ButNotApiCodes()
    {
        // The first answer is a 503 and the second succeeds, so one retry is expected and the
        // handler should see two requests; WRONG_API_KEY, by contrast, must be sent only once.
        var (retried, retriedHandler) = Create(Answer("busy", HttpStatusCode.ServiceUnavailable), Answer("{\"1\":\"AGB\"}"));
        var (refused, refusedHandler) = Create(Answer("WRONG_API_KEY"));

        Assert.True((await retried.GetDocumentsAsync(Url, "key", Token)).Success);
        Assert.Equal(2, retriedHandler.Requests.Count);
        Assert.False((await refused.GetDocumentsAsync(Url, "key", Token)).Success);
        Assert.Single(refusedHandler.Requests);
    }

    [Fact]
    public async Task NetworkErrorsAndTimeouts_AreRetriedThenReported()
    {
        var (network, networkHandler) = Create(_ => throw new HttpRequestException("refused"));
        var (timeout, _) = Create(_ => throw new TaskCanceledException("timed out"));

        Assert.Equal(HaendlerbundErrorCodes.NetworkError, (await network.GetDocumentsAsync(Url, "key", Token)).ErrorCode);
        // The handler logs each request before it throws, so three entries mean the first attempt
        // plus two retries.
        Assert.Equal(3, networkHandler.Requests.Count);
        Assert.Equal(HaendlerbundErrorCodes.Timeout, (await timeout.GetDocumentsAsync(Url, "key", Token)).ErrorCode);
    }

    [Fact]
    public async Task DemoToken_AnswersFromDemoData_WithoutRequest()
    {
        var (client, handler) = Create(Answer("{}"));

        var documents = await client.GetDocumentsAsync(null, null, "demo");
        // The token is matched without regard to case ("demo" and "Demo"), and the URL and key may
        // be null because demo data never goes over the network.
        var text = await client.GetTextAsync(null, null, "Demo", "agb", "de", HbTextMode.Default);

        Assert.Equal(HaendlerbundDemoData.GetDocuments().Count, documents.Documents.Count);
        Assert.Contains("(Demo)", text.Body);
        Assert.Equal(HaendlerbundErrorCodes.LangNotAvailable, (await client.GetTextAsync(null, null, "demo", "agb", "en", HbTextMode.Default)).ErrorCode);
        Assert.Equal(HaendlerbundErrorCodes.DocumentNotAvailable, (await client.GetLanguagesAsync(null, null, "demo", "nope")).ErrorCode);
        Assert.Empty(handler.Requests);
    }
}
