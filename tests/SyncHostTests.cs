/*
 * Exercises the connection test, document loading, synchronization, history and restore against
 * the host's own legal-text API served from the data folder. It also covers a second store with
 * its own token and the demo token. Most tests call SetUpPrivacyAsync, which loads the documents
 * and maps the privacy document to topic 2 before syncing. One test edits a data file to force an
 * update; ReinstallAsync restores the file for later tests.
 */
using System.Net;
using System.Text.Json;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Services;
using Nop.Services.Topics;
using Xunit;

namespace HandlerbundLegalTexts.Tests;

/// <summary>Test connection, load documents, sync, history and restore, store scopes, demo token.</summary>
public class SyncHostTests(HostFixture host) : HostTest(host)
{
    private const string History = "/Admin/HandlerbundLegalTextsHistory/";

    [Fact]
    public async Task TestConnection_SucceedsWithTheStandIn_AndFailsWithTheCodeOfAWrongToken()
    {
        await ReinstallAsync();

        // Decoded because the page HTML-encodes the message.
        Assert.Contains("Connection successful: 4 documents", WebUtility.HtmlDecode(await ConfigureAsync("testconnection")));
        // A well-formed but unknown token makes the API answer with an error code, which the page
        // shows.
        var failed = await ConfigureAsync("testconnection", new Dictionary<string, string> { ["AccessToken"] = new string('a', 32) });
        Assert.Contains("Connection test failed: SHOP_NOT_FOUND", failed);
    }

    [Fact]
    public async Task LoadDocuments_ListsTheStandInsDocuments_AndLinksTheKnownTopic()
    {
        await ReinstallAsync();

        await ConfigureAsync("loaddocuments");

        var documents = await ServiceAsync<IHbDocumentService, IList<HbDocument>>(service => service.GetByScopeAsync(0));
        // Documents keep the order in which the API lists them; only the privacy document matches
        // an existing topic and is linked on load.
        Assert.Equal(["13382693040200", "13313015705400", Privacy, Imprint], documents.Select(d => d.DocumentId));
        Assert.Equal([0, 0, PrivacyTopicId, 0], documents.Select(d => d.TopicId));
        Assert.All(documents, document => Assert.Equal(HbDocumentStatus.New, document.Status));
    }

    [Fact]
    public async Task Sync_WritesTexts_KeepsReplacedOnes_AndRestoresThem()
    {
        await SetUpPrivacyAsync();

        await SyncAsync();
        Assert.StartsWith("<h2>Datenschutzerklärung</h2>", (await TopicAsync(PrivacyTopicId)).Body);
        // Language 2 holds the English text as a localized value of the same topic.
        Assert.StartsWith("<h2>Privacy policy</h2>", await LocalizedBodyAsync(PrivacyTopicId, 2));
        Assert.Contains("0 updated, 3 unchanged", (await SyncAsync()).GetProperty("message").GetString());

        var file = Path.Combine(Host.DataFolder, Privacy + ".de.html");
        var oldBody = (await TopicAsync(PrivacyTopicId)).Body;
        // Changing a word in the German file gives the next sync a new text, so the topic is
        // updated and the replaced body goes to history.
        await File.WriteAllTextAsync(file, (await File.ReadAllTextAsync(file)).Replace("nur", "ausschließlich"));
        Assert.Contains("2 updated", (await SyncAsync()).GetProperty("message").GetString());
        var newBody = (await TopicAsync(PrivacyTopicId)).Body;
        Assert.Contains("ausschließlich", newBody);

        var entries = (await PostJsonAsync(History + "HistoryList", new Dictionary<string, string> { ["TopicId"] = PrivacyTopicId.ToString() })).GetProperty("data");
        // The row with language id 0 is the backup of the topic's own body, not of a localized
        // value.
        var entry = entries.EnumerateArray().First(row => row.GetProperty("languageId").GetInt32() == 0);
        Assert.Equal(oldBody.Length, entry.GetProperty("length").GetInt32());

        // Restoring writes the old body back and keeps the body it replaces as a new history row,
        // which the test expects to come first in the search result.
        await PostAsync(History + $"Restore/{entry.GetProperty("id").GetInt32()}");
        Assert.Equal(oldBody, (await TopicAsync(PrivacyTopicId)).Body);
        var kept = await ServiceAsync<IHbHistoryService, Nop.Core.IPagedList<HbHistory>>(service => service.SearchAsync(topicId: PrivacyTopicId, languageId: 0));
        Assert.Equal(newBody, kept[0].OldBody);

        // Deletes every remaining row for the topic, so the search afterwards returns nothing.
        var ids = kept.Select(history => new KeyValuePair<string, string>("selectedIds", history.Id.ToString()));
        await Client.PostAsync(History + "DeleteSelected", new FormUrlEncodedContent(ids));
        Assert.Empty(await ServiceAsync<IHbHistoryService, Nop.Core.IPagedList<HbHistory>>(service => service.SearchAsync(topicId: PrivacyTopicId, languageId: 0)));
    }

    [Fact]
    public async Task SecondStore_WithItsOwnToken_SyncsItsOwnDocuments()
    {
        await ReinstallAsync();
        await ConfigureAsync();
        // Switches the admin to store 2. The override flags make the token and the Enabled switch
        // apply to that store only.
        await Client.GetAsync("/Admin/Common/SetStoreScope?storeid=2");
        var store = new Dictionary<string, string> { ["AccessToken"] = Shop2, ["AccessToken_OverrideForStore"] = "true", ["Enabled_OverrideForStore"] = "true" };

        await ConfigureAsync("loaddocuments", store);
        Assert.Equal(["13382693040200", Privacy], (await ServiceAsync<IHbDocumentService, IList<HbDocument>>(service => service.GetByScopeAsync(2))).Select(d => d.DocumentId));
        // Each post carries the whole form, so the store fields are sent again together with the
        // mapping. Their keys do not overlap, so the Dictionary constructor accepts the
        // concatenation.
        await ConfigureAsync(changes: new Dictionary<string, string>(store.Concat(await MappingAsync(2, ("13382693040200", -1)))));
        var sync = await SyncAsync();

        Assert.True(sync.GetProperty("success").GetBoolean(), sync.GetProperty("message").GetString());
        var topic = await TopicAsync((await DocumentAsync("13382693040200", 2)).TopicId);
        // A topic created at store scope is limited to stores.
        Assert.True(topic.LimitedToStores);
        Assert.StartsWith("<h2>Allgemeine Geschäftsbedingungen</h2>", topic.Body);
        // All stores have no documents, because the load ran only at store 2's scope after a fresh
        // install.
        Assert.Empty(await ServiceAsync<IHbDocumentService, IList<HbDocument>>(service => service.GetByScopeAsync(0)));
    }

    [Fact]
    public async Task DemoToken_SynchronizesWithoutTheStandIn()
    {
        await ReinstallAsync();
        // The API URL is not the host's, so a successful sync shows that the demo token needs no
        // API.
        var demo = new Dictionary<string, string> { ["AccessToken"] = "demo", ["ApiUrl"] = "http://127.0.0.1:9/" };

        await ConfigureAsync("loaddocuments", demo);
        // The demo token brings its own documents, one of them with the id "agb", which is mapped
        // to a new topic.
        await ConfigureAsync(changes: new Dictionary<string, string>(demo.Concat(await MappingAsync(0, ("agb", -1)))));
        var sync = await SyncAsync();

        Assert.True(sync.GetProperty("success").GetBoolean(), sync.GetProperty("message").GetString());
        Assert.Contains("AGB für den Shop (Demo)", (await TopicAsync((await DocumentAsync("agb")).TopicId)).Body);
    }
}
