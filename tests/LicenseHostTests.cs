/*
 * Tests the trial period and licence status through the configuration page, the licence actions
 * and the system warnings. The fixture's licence URL points at the host's own /license path, which
 * refuses every request. One test moves the first install date back past the trial period and
 * checks that sync stops and that reinstalling keeps that date. Its finally block restores the
 * date so the other tests in the shared host are not left expired.
 */
using System.Net;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts;
using Nop.Core.Domain.Topics;
using Nop.Services.Configuration;
using Nop.Services.Topics;
using Xunit;

namespace HandlerbundLegalTexts.Tests;

/// <summary>Trial period, licence status and message, the refusing licence service.</summary>
public class LicenseHostTests(HostFixture host) : HostTest(host)
{
    private Task<DateTime?> FirstInstallAsync() =>
        ServiceAsync<ISettingService, DateTime?>(service => service.GetSettingByKeyAsync<DateTime?>(TestDataPlugin.FirstInstallDateKey));

    private Task SetFirstInstallAsync(DateTime date) =>
        ServiceAsync<ISettingService, bool>(async service => { await service.SetSettingAsync(TestDataPlugin.FirstInstallDateKey, date); return true; });

    [Fact]
    public async Task ConfigurationPage_ShowsTrial_ExtendTrialAndSerialNumberAreRefused()
    {
        await ReinstallAsync();
        // The trial end is the first install date plus TrialDays, formatted with "d" as the page
        // shows it.
        var trialEnd = (await FirstInstallAsync())!.Value.AddDays(TestDataPlugin.TrialDays).ToString("d");

        var page = await Client.GetStringAsync(Settings + "Configure");
        Assert.Contains("<span id=\"hb-license-status\">Unregistered</span>", page);
        Assert.Contains($"<span id=\"hb-trial-end\">{trialEnd}</span>", page);
        Assert.Contains("The licence service refused the request: The licence stand-in confirms nothing.", await PostAsync(Settings + "ExtendTrial"));
        Assert.Contains($"Trial version: the trial period ends on {trialEnd}.", await Client.GetStringAsync("/Admin/Common/SystemWarnings"));

        // Saving any serial number sends it to the refusing licence service, and the status then
        // reads BadSerialNumber.
        await ConfigureAsync(changes: new Dictionary<string, string> { ["SerialNumber"] = "ABC-123" });
        Assert.Contains("<span id=\"hb-license-status\">BadSerialNumber</span>", await Client.GetStringAsync(Settings + "Configure"));
    }

    [Fact]
    public async Task ExpiredTrial_StopsSyncRestoreAndCss_AndReinstallKeepsFirstInstallDate()
    {
        await SetUpPrivacyAsync();
        // This text mode makes the storefront page carry a style block, which lets the expired
        // trial be checked against the CSS as well.
        await ConfigureAsync(changes: new Dictionary<string, string> { ["TextModeId"] = "10" });
        // One day further back than the whole trial period, so the trial counts as expired.
        var expired = DateTime.UtcNow.AddDays(-TestDataPlugin.TrialDays - 1);
        await SetFirstInstallAsync(expired);
        try
        {
            var topic = await TopicAsync(PrivacyTopicId);
            topic.Body = "<p>kept</p>";

            var sync = await SyncAsync();
            Assert.False(sync.GetProperty("success").GetBoolean());
            Assert.Contains("has expired", sync.GetProperty("message").GetString());
            Assert.Equal("<p>kept</p>", (await TopicAsync(PrivacyTopicId)).Body);
            Assert.DoesNotContain("<style>", await Client.GetStringAsync("/datenschutz"));

            // Reinstalling must not restart the trial: the stored first install date stays within
            // a second of the moved-back value.
            await ReinstallAsync();
            Assert.Equal(expired, (await FirstInstallAsync())!.Value, TimeSpan.FromSeconds(1));
            Assert.Contains("<span id=\"hb-license-status\">TrialExpired</span>", await Client.GetStringAsync(Settings + "Configure"));
            // Decoded first because the warnings page HTML-encodes the message.
            Assert.Contains("has expired", WebUtility.HtmlDecode(await Client.GetStringAsync("/Admin/Common/SystemWarnings")));
        }
        finally
        {
            // Runs even when an assertion fails, because later tests share this host and would
            // otherwise see an expired trial.
            await SetFirstInstallAsync(DateTime.UtcNow);
        }
    }
}
