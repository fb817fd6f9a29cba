/*
 * Drives the admin and storefront pages through HTTP and checks both what they render and what
 * they store. It covers the configuration form with its mapping fields, the token validation
 * error, the log grid with paging and deletion, and the debug log file. It also checks the CSS on
 * the storefront topic page and the collapsible block on the admin topic edit page. Each test
 * first brings the shared host to a known state with ReinstallAsync or SetUpPrivacyAsync.
 */
using System.Net;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts;
using Nop.Services.Configuration;
using Xunit;

namespace HandlerbundLegalTexts.Tests;

/// <summary>The configuration page and its log grid, the debug log file, the topic block and the storefront CSS.</summary>
public class PagesHostTests(HostFixture host) : HostTest(host)
{
    [Fact]
    public async Task ConfigurationPage_RendersTheDocuments_AndSavesValuesAndMappings()
    {
        await ReinstallAsync();
        // Loading the documents creates the four rows the page lists, so a field with index 3
        // exists.
        await ConfigureAsync("loaddocuments");

        var page = await Client.GetStringAsync(Settings + "Configure");
        foreach (var field in new[] { "name=\"AccessToken\"", "name=\"ApiUrl\"", "name=\"TextModeId\"", "name=\"Documents[3].TopicId\"", "name=\"save\"", "name=\"testconnection\"", "name=\"loaddocuments\"" })
            Assert.Contains(field, page);

        // Copies the mapping form and adds one plain setting to it, so a single post saves both
        // kinds of value.
        await ConfigureAsync(changes: new Dictionary<string, string>(await MappingAsync(0, (Privacy, 1))) { ["HistoryKeepVersions"] = "5" });

        Assert.Equal(5, (await ServiceAsync<ISettingService, HandlerbundLegalTextsSettings>(service => service.LoadSettingAsync<HandlerbundLegalTextsSettings>())).HistoryKeepVersions);
        Assert.Equal(1, (await DocumentAsync(Privacy)).TopicId);
    }

    [Fact]
    public async Task InvalidAccessToken_ReRendersThePageWithTheError()
    {
        await ReinstallAsync();

        // A malformed token re-renders the form with the error instead of saving. The token
        // therefore stays empty, as it is after a fresh install.
        var page = await ConfigureAsync(changes: new Dictionary<string, string> { ["AccessToken"] = "not-a-token" });

        Assert.Contains("The access token must consist of 32 hexadecimal characters.", page);
        Assert.Contains("name=\"save\"", page);
        Assert.Empty((await ServiceAsync<ISettingService, HandlerbundLegalTextsSettings>(service => service.LoadSettingAsync<HandlerbundLegalTextsSettings>())).AccessToken);
    }

    [Fact]
    public async Task LogGrid_ListsPagesDeletesAndClears()
    {
        await SetUpPrivacyAsync();
        await SyncAsync();
        var log = await LogAsync();
        // One sync writes more than three log rows; a request with Length 2 must return only two
        // of them.
        Assert.True(log.GetArrayLength() > 3);
        Assert.Equal(2, (await LogAsync(2)).GetArrayLength());

        var ids = log.EnumerateArray().Take(2).Select(row => row.GetProperty("id").GetInt32()).ToList();
        // Repeating the selectedIds key once per id binds to a list of ids on the server.
        await Client.PostAsync("/Admin/HandlerbundLegalTextsLog/DeleteSelected", new FormUrlEncodedContent(ids.Select(id => new KeyValuePair<string, string>("selectedIds", id.ToString()))));
        Assert.Equal(log.GetArrayLength() - 2, (await LogAsync()).GetArrayLength());

        await PostAsync("/Admin/HandlerbundLegalTextsLog/ClearAll");
        Assert.Equal(0, (await LogAsync()).GetArrayLength());
    }

    /// <summary>The debug log file's text; without a file the action leads back to the configuration page.</summary>
    private async Task<string> LogFileAsync()
    {
        var response = await Client.GetAsync(Settings + "GetLogFile");
        // When a log file exists the action returns text/xml. Otherwise the client follows the
        // redirect to the configuration HTML, which is read here as an empty string.
        return response.Content.Headers.ContentType!.MediaType == "text/xml" ? await response.Content.ReadAsStringAsync() : string.Empty;
    }

    [Fact]
    public async Task DebugLogFile_IsWrittenOnlyWithDebugInfo_DownloadedAndCleared()
    {
        await SetUpPrivacyAsync();
        // Clears a file an earlier test may have left, so the first check sees only this sync with
        // debug info off.
        await PostAsync(Settings + "ClearLogFile");
        await SyncAsync();
        Assert.Empty(await LogFileAsync());

        await ConfigureAsync(changes: new Dictionary<string, string> { ["showDebugInfo"] = "true" });
        await SyncAsync();
        var response = await Client.GetAsync(Settings + "GetLogFile");

        Assert.Equal("text/xml", response.Content.Headers.ContentType!.MediaType);
        // The download's file name is built from PluginLog.Folder.
        Assert.Equal(PluginLog.Folder + ".log.xml", response.Content.Headers.ContentDisposition!.FileName);
        Assert.Contains("<entry date=", await response.Content.ReadAsStringAsync());
        Assert.Contains("Synchronization finished", await response.Content.ReadAsStringAsync());
        await PostAsync(Settings + "ClearLogFile");
        Assert.Empty(await LogFileAsync());
    }

    [Fact]
    public async Task StorefrontTopicPage_CarriesTheCssOnlyInClassesMode()
    {
        await SetUpPrivacyAsync();
        // In the default text mode the storefront page has no style block.
        Assert.DoesNotContain("<style>", await Client.GetStringAsync("/datenschutz"));

        await ConfigureAsync(changes: new Dictionary<string, string> { ["TextModeId"] = "10" });
        // Syncing again rewrites the topic body in the new mode, with the title carrying the
        // classes the CSS styles.
        await SyncAsync();

        // The lang=en parameter selects the English localized body.
        var page = await Client.GetStringAsync("/datenschutz?lang=en");
        Assert.Contains("<style>" + HandlerbundLegalTextsDefaults.DefaultClassesCss + "</style>", page);
        Assert.Contains("class=\"Haendlerbund_Rechtstext_Titel\">Privacy policy", page);
    }

    [Fact]
    public async Task AdminTopicPage_ShowsTheBlockForAMappedEnabledDocumentOnly_AndKeepsItCollapsed()
    {
        await SetUpPrivacyAsync();

        // Razor encodes ä as &#xE4;, so the German document title appears in that form.
        Assert.Contains("Datenschutzerkl&#xE4;rung</span>", await Client.GetStringAsync($"/Admin/Topic/Edit/{PrivacyTopicId}"));
        Assert.DoesNotContain("hb-topic-info", await Client.GetStringAsync("/Admin/Topic/Edit/1"));

        // The hidden state is stored as a preference and shows up as display:none on the block
        // body. It is reset to false afterwards so the preference does not carry into other tests.
        await PostAsync("/Admin/Preferences/SavePreference", new Dictionary<string, string> { ["name"] = HandlerbundLegalTextsDefaults.HideTopicBlockAttribute, ["value"] = "true" });
        Assert.Contains("id=\"hb-topic-info-body\" style=\"display:none\"", await Client.GetStringAsync($"/Admin/Topic/Edit/{PrivacyTopicId}"));
        await PostAsync("/Admin/Preferences/SavePreference", new Dictionary<string, string> { ["name"] = HandlerbundLegalTextsDefaults.HideTopicBlockAttribute, ["value"] = "false" });

        // With a single mapping the form fields use index 0.
        var disabled = await MappingAsync(0, (Privacy, PrivacyTopicId));
        disabled["Documents[0].Enabled"] = "false";
        await ConfigureAsync(changes: disabled);
        Assert.DoesNotContain("hb-topic-info", await Client.GetStringAsync($"/Admin/Topic/Edit/{PrivacyTopicId}"));
    }
}
