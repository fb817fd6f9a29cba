/*
 * Checks the plug-in's lifecycle in the running host: what install creates, what uninstall
 * removes, the admin menu links, and the handling of a deleted mapped topic. It also runs the
 * schedule task once. Table names are read straight from the SQLite file in the fixture's folder,
 * while settings, resources and tasks are read through the host's DI services.
 */
using MelveVo.Plugin.Misc.HandlerbundLegalTexts;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.ScheduleTasks;
using Xunit;

namespace HandlerbundLegalTexts.Tests;

/// <summary>Install and uninstall, admin menu, topic deletion, schedule task.</summary>
public class PluginHostTests(HostFixture host) : HostTest(host)
{
    private async Task<List<string>> TablesAsync()
    {
        // A separate connection to the same database file that the host is using.
        await using var connection = new SqliteConnection($"Data Source={Path.Combine(Host.Folder, "nophost.db")}");
        await connection.OpenAsync();
        var command = connection.CreateCommand();
        // ORDER BY name gives a fixed order, so the result can be compared with a literal list.
        command.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table' AND name LIKE 'MelveVo_HandlerbundLegalTexts_%' ORDER BY name";
        var tables = new List<string>();
        await using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
            tables.Add(reader.GetString(0));
        return tables;
    }

    private Task<ScheduleTask> TaskAsync() =>
        ServiceAsync<IScheduleTaskService, ScheduleTask>(service => service.GetTaskByTypeAsync(HandlerbundLegalTextsDefaults.TaskType));

    [Fact]
    public async Task Install_MakesTablesSettingsResourcesAndTask_UninstallRemovesThem()
    {
        await ReinstallAsync();

        Assert.Equal(["MelveVo_HandlerbundLegalTexts_Document", "MelveVo_HandlerbundLegalTexts_History", "MelveVo_HandlerbundLegalTexts_Log"], await TablesAsync());
        var settings = await ServiceAsync<ISettingService, HandlerbundLegalTextsSettings>(service => service.LoadSettingAsync<HandlerbundLegalTextsSettings>());
        Assert.Equal(HandlerbundLegalTextsDefaults.DefaultApiUrl, settings.ApiUrl);
        Assert.True(settings.CreateBackups);
        Assert.Equal(HandlerbundLegalTextsDefaults.DefaultLogRetentionDays, settings.LogRetentionDays);
        var task = await TaskAsync();
        Assert.True(task.Enabled);
        var page = await Client.GetStringAsync(Settings + "Configure");
        // Decoded because the page HTML-encodes the check mark and the middle dot.
        Assert.Contains("Händlerbund Legal Texts (synchronize) · ✓ · Every 24 hours", System.Net.WebUtility.HtmlDecode(page));

        await PostAsync("/Admin/Plugin/Uninstall");

        Assert.Empty(await TablesAsync());
        Assert.Null(await TaskAsync());
        // The assertion expects the key itself back, which is what the lookup yields once the
        // resource is gone.
        var resourceKey = InstallLocaleResources.Prefix + "Config.Saved";
        Assert.Equal(resourceKey, await ServiceAsync<ILocalizationService, string>(service => service.GetResourceAsync(resourceKey)));
        Assert.Null((await ServiceAsync<ISettingService, HandlerbundLegalTextsSettings>(service => service.LoadSettingAsync<HandlerbundLegalTextsSettings>())).ApiUrl);
        // Installs again so the tests that follow find the plug-in in place.
        await PostAsync("/Admin/Plugin/Install");
    }

    [Fact]
    public async Task AdminMenu_LinksToThePluginControllers()
    {
        await ReinstallAsync();

        var menu = await Client.GetStringAsync("/Admin");

        foreach (var url in new[] { Settings + "Configure", "/Admin/HandlerbundLegalTextsLog/List", "/Admin/HandlerbundLegalTextsHistory/List" })
        {
            Assert.Contains($"href=\"{url}\"", menu);
            // The log and history pages reach their controllers, whose view paths are hidden strings (see README).
            Assert.NotEqual(System.Net.HttpStatusCode.NotFound, (await Client.GetAsync(url)).StatusCode);
        }

        Assert.Contains("name=\"testconnection\"", await Client.GetStringAsync(Settings + "Configure"));
    }

    [Fact]
    public async Task DeletingMappedTopic_MarksDocumentTopicMissing_AndLogsIt()
    {
        await ReinstallAsync();
        await ConfigureAsync("loaddocuments");
        // TopicId -1 makes the save create a topic, whose system name is "hb_" plus the document
        // id.
        await ConfigureAsync(changes: await MappingAsync(0, (Imprint, -1)));
        var topicId = (await DocumentAsync(Imprint)).TopicId;
        Assert.Equal("hb_15000000000001", (await TopicAsync(topicId)).SystemName);

        // Deleting the topic through the admin leaves the document disabled, its topic id reset to
        // 0 and its status TopicMissing, and writes a log row.
        await PostAsync($"/Admin/Topic/Delete/{topicId}");

        var document = await DocumentAsync(Imprint);
        Assert.Equal(HbDocumentStatus.TopicMissing, document.Status);
        Assert.False(document.Enabled);
        Assert.Equal(0, document.TopicId);
        Assert.Contains((await LogAsync()).EnumerateArray(), row => row.GetProperty("message").GetString() == "The mapped topic was deleted; the document was disabled.");
    }

    [Fact]
    public async Task RunNow_SynchronizesAllScopes_ThenDeletesOldLogRecords()
    {
        await SetUpPrivacyAsync();
        // Inserts a log row 91 days old, one day past the 90-day retention that the configuration
        // form posts, so the task should purge it.
        using (var scope = Host.Factory.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<IRepository<HbLog>>().InsertAsync(new HbLog
            {
                Message = "old", LogType = HbLogType.Task, LogLevel = HbLogLevel.Info, Source = HbRunSource.Task, CreatedOnUtc = DateTime.UtcNow.AddDays(-91)
            });

        // RunNow runs the task immediately; it must both synchronize and delete the old row.
        await PostAsync($"/Admin/ScheduleTask/RunNow/{(await TaskAsync()).Id}");

        var log = await LogAsync();
        Assert.DoesNotContain(log.EnumerateArray(), row => row.GetProperty("message").GetString() == "old");
        // The grid shows the source as display text ("Schedule task"), not as the enum name.
        Assert.Contains(log.EnumerateArray(), row => row.GetProperty("source").GetString() == "Schedule task" && row.GetProperty("logType").GetString() == "Task");
        Assert.NotNull((await DocumentAsync(Privacy)).LastCheckedOnUtc);
        Assert.Contains("Datenschutzerklärung", (await TopicAsync(PrivacyTopicId)).Body);
    }
}
