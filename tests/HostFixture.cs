/*
 * Starts one real copy of the host project under stubs/NopHost for the integration tests. The host
 * runs on Kestrel on a free loopback port, with its own SQLite file and its own copy of the
 * legal-text data in a temporary folder. Environment variables set before the factory is built
 * point the host's database, data folder and licence URL at that folder and that port.
 * HostCollection shares the single fixture across every test class in the "host" collection.
 * HostTest wraps what a user would do over HTTP (install, post the configuration form, read grids)
 * and reads results through the host's own DI services.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Services;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Topics;
using Nop.Services.Localization;
using Nop.Services.Topics;
using Xunit;

namespace HandlerbundLegalTexts.Tests;

/// <summary>The host example on Kestrel (127.0.0.1), with its own database and a copy of the Händlerbund stand-in's data.</summary>
public class HostFixture : IDisposable
{
    public HostFixture()
    {
        // Walks up from the test output folder until an ancestor contains stubs/NopHost. If no
        // ancestor has it, GetDirectoryName returns null at the root and Path.Combine throws.
        var root = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(root, "stubs", "NopHost")))
            root = Path.GetDirectoryName(root)!;
        var hostFolder = HostFolder = Path.Combine(root, "stubs", "NopHost");

        // A fresh temporary folder holds the database file and the data copy, and Dispose deletes
        // it again.
        Folder = Directory.CreateTempSubdirectory("nophost-tests").FullName;
        DataFolder = Path.Combine(Folder, "HaendlerbundData");
        Directory.CreateDirectory(DataFolder);
        // The tests edit these files, so they work on a copy; ReinstallAsync copies the shipped
        // files back over them.
        foreach (var file in Directory.GetFiles(Path.Combine(hostFolder, "HaendlerbundData")))
            File.Copy(file, Path.Combine(DataFolder, Path.GetFileName(file)));

        // Port 0 makes the OS choose a free port. The listener is stopped right away so that
        // Kestrel can bind the same port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        BaseUrl = $"http://127.0.0.1:{port}";

        // These must be set before the factory builds the host so that its configuration picks
        // them up; "__" is the configuration section separator. The licence URL points back into
        // the host itself.
        Environment.SetEnvironmentVariable("ASPNETCORE_URLS", BaseUrl);
        Environment.SetEnvironmentVariable("ConnectionStrings__NopHost", $"Data Source={Path.Combine(Folder, "nophost.db")}");
        Environment.SetEnvironmentVariable("Haendlerbund__DataFolder", DataFolder);
        Environment.SetEnvironmentVariable("HandlerbundLegalTexts__LicenseServiceUrl", BaseUrl + "/license");

        // UseKestrel has to come before StartServer so the host listens on a real socket at
        // BaseUrl. The plug-in's own outgoing calls to the API URL and the licence URL then reach
        // the host.
        Factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder => builder.UseContentRoot(hostFolder));
        Factory.UseKestrel();
        Factory.StartServer();
    }

    public WebApplicationFactory<Program> Factory { get; }
    public string HostFolder { get; }
    public string Folder { get; }
    public string DataFolder { get; }
    public string BaseUrl { get; }

    public void Dispose()
    {
        // The host goes down first because its database file lives in the folder that is deleted
        // next.
        Factory.Dispose();
        Directory.Delete(Folder, true);
    }
}

/// <summary>
/// Every class marked [Collection("host")] shares one fixture, and xUnit runs that collection's
/// tests one after another. Installed state, settings, store scope and files carry over between
/// tests, which is why most tests start with ReinstallAsync.
/// </summary>
[CollectionDefinition("host")]
public class HostCollection : ICollectionFixture<HostFixture>;

/// <summary>Steps of a user of the host: install, post the configuration form, read pages and grids.</summary>
[Collection("host")]
public abstract class HostTest
{
    /// <summary>
    /// Both shop tokens are 32 hexadecimal characters, the format the configuration form accepts.
    /// </summary>
    public const string Shop1 = "0123456789abcdef0123456789abcdef";
    public const string Shop2 = "fedcba9876543210fedcba9876543210";
    public const string Privacy = "13313503108000";
    public const string Imprint = "15000000000001";
    public const int PrivacyTopicId = 2;
    protected const string Settings = "/Admin/HandlerbundLegalTextsSettings/";

    protected HostTest(HostFixture host)
    {
        Host = host;
        Client = host.Factory.CreateClient();
    }

    protected HostFixture Host { get; }
    protected HttpClient Client { get; }

    /// <summary>A new install of the plug-in, in the scope of all stores, with the stand-in's data as shipped.</summary>
    protected async Task ReinstallAsync()
    {
        // Uninstalling first makes Install start from empty tables and default settings. The store
        // scope is then reset to all stores, since another test may have left it on store 2.
        // Finally the data files are overwritten to undo edits made by earlier tests.
        await PostAsync("/Admin/Plugin/Uninstall");
        await PostAsync("/Admin/Plugin/Install");
        await Client.GetAsync("/Admin/Common/SetStoreScope?storeid=0");
        foreach (var file in Directory.GetFiles(Path.Combine(Host.HostFolder, "HaendlerbundData")))
            File.Copy(file, Path.Combine(Host.DataFolder, Path.GetFileName(file)), true);
    }

    protected async Task<string> PostAsync(string url, IDictionary<string, string> form = null)
    {
        // A null form is sent as an empty form body. The body is returned whatever the status
        // code.
        var response = await Client.PostAsync(url, new FormUrlEncodedContent(form ?? new Dictionary<string, string>()));
        return await response.Content.ReadAsStringAsync();
    }

    /// <summary>
    /// JsonDocument.Parse throws if the action answers with something other than JSON.
    /// </summary>
    protected async Task<JsonElement> PostJsonAsync(string url, IDictionary<string, string> form = null) =>
        JsonDocument.Parse(await PostAsync(url, form)).RootElement;

    /// <summary>Posts the configuration form with the stand-in's connection, the given changes and the given button.</summary>
    protected Task<string> ConfigureAsync(string button = "save", IDictionary<string, string> changes = null)
    {
        // Every field is sent, so each post sets the whole configuration and not just the changed
        // values. The button's name, sent with an empty value, selects which action the controller
        // runs.
        var form = new Dictionary<string, string>
        {
            ["Enabled"] = "true",
            ["AccessToken"] = Shop1,
            ["ApiUrl"] = Host.BaseUrl + "/haendlerbund/",
            ["ApiKey"] = "hb-standin-key",
            ["TextModeId"] = "0",
            ["ClassesCss"] = HandlerbundLegalTextsDefaults.DefaultClassesCss,
            ["PrimaryLanguageCode"] = "de",
            ["CreateBackups"] = "true",
            ["HistoryKeepVersions"] = "10",
            ["LogModeId"] = "0",
            ["LogRetentionDays"] = "90",
            ["showDebugInfo"] = "false",
            [button] = ""
        };
        // Changes override the defaults and can add keys the defaults lack, such as the
        // Documents[i] mapping fields.
        foreach (var (key, value) in changes ?? new Dictionary<string, string>())
            form[key] = value;
        return PostAsync(Settings + "Configure", form);
    }

    /// <summary>Maps documents (document id → topic id, enabled) in the form of the configuration page.</summary>
    protected async Task<Dictionary<string, string>> MappingAsync(int scope, params (string DocumentId, int TopicId)[] mappings)
    {
        // Looks up the row id that the form needs for each document id; Single throws if the
        // document has not been loaded in that scope. A TopicId of -1 ends up with a newly created
        // topic, as the imprint test in PluginHostTests shows.
        var documents = await ServiceAsync<IHbDocumentService, IList<HbDocument>>(service => service.GetByScopeAsync(scope));
        var form = new Dictionary<string, string>();
        for (var i = 0; i < mappings.Length; i++)
        {
            // The index i yields model-binding names such as Documents[0].Id, so the mappings must
            // fill consecutive indexes from 0.
            form[$"Documents[{i}].Id"] = documents.Single(d => d.DocumentId == mappings[i].DocumentId).Id.ToString();
            form[$"Documents[{i}].Enabled"] = "true";
            form[$"Documents[{i}].TopicId"] = mappings[i].TopicId.ToString();
        }

        return form;
    }

    protected async Task<TResult> ServiceAsync<TService, TResult>(Func<TService, Task<TResult>> call)
    {
        // A new DI scope per call gives scoped services a fresh context, and the scope is disposed
        // once the awaited call completes.
        using var scope = Host.Factory.Services.CreateScope();
        return await call(scope.ServiceProvider.GetRequiredService<TService>());
    }

    protected Task<HbDocument> DocumentAsync(string documentId, int scope = 0) =>
        ServiceAsync<IHbDocumentService, HbDocument>(async service => (await service.GetByScopeAsync(scope)).Single(d => d.DocumentId == documentId));

    protected Task<Topic> TopicAsync(int topicId) => ServiceAsync<ITopicService, Topic>(service => service.GetTopicByIdAsync(topicId));

    /// <summary>
    /// Reads the body stored for a language other than the topic's own, for example language 2 in
    /// the sync test.
    /// </summary>
    protected Task<string> LocalizedBodyAsync(int topicId, int languageId) =>
        ServiceAsync<ILocalizedEntityService, string>(service => service.GetLocalizedValueAsync(languageId, topicId, nameof(Topic), nameof(Topic.Body)));

    /// <summary>Loads the documents and maps the privacy document to its topic hb_ds, enabled.</summary>
    protected async Task SetUpPrivacyAsync()
    {
        // The order matters: loading creates the document rows, and only then can MappingAsync
        // find their ids.
        await ReinstallAsync();
        await ConfigureAsync("loaddocuments");
        await ConfigureAsync(changes: await MappingAsync(0, (Privacy, PrivacyTopicId)));
    }

    protected async Task<JsonElement> SyncAsync() => await PostJsonAsync(Settings + "SyncNow");

    protected async Task<JsonElement> LogAsync(int length = 100) =>
        (await PostJsonAsync("/Admin/HandlerbundLegalTextsLog/LogList", new Dictionary<string, string> { ["Start"] = "0", ["Length"] = length.ToString() })).GetProperty("data");
}
