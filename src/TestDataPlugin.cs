using System.Globalization;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Components;
using Microsoft.Extensions.Configuration;
using Nop.Core;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Web.Framework.Infrastructure;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts;

/// <summary>
/// The plugin: install and uninstall, the widgets, and the licence with its trial period
/// </summary>
public class TestDataPlugin : BasePlugin, IMiscPlugin, IWidgetPlugin
{
    #region Constants

    /// <summary>Days of the trial period, counted from the first install</summary>
    public const int TrialDays = 30;

    /// <summary>Setting key of the first install date; uninstall keeps it</summary>
    public const string FirstInstallDateKey = "handlerbundlegaltexts.firstinstalldateutc";

    /// <summary>Configuration key of the licence service's URL</summary>
    public const string LicenseServiceUrlKey = "HandlerbundLegalTexts:LicenseServiceUrl";

    #endregion

    #region Fields

    private readonly IConfiguration _configuration;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILocalizationService _localizationService;
    private readonly IScheduleTaskService _scheduleTaskService;
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    private readonly List<string> _errors = new();
    private LicenseStatus? _licenseStatus;

    #endregion

    #region Ctor

    public TestDataPlugin(IConfiguration configuration,
        IHttpClientFactory httpClientFactory,
        ILocalizationService localizationService,
        IScheduleTaskService scheduleTaskService,
        ISettingService settingService,
        IStoreContext storeContext)
    {
        _configuration = configuration;
        _httpClientFactory = httpClientFactory;
        _localizationService = localizationService;
        _scheduleTaskService = scheduleTaskService;
        _settingService = settingService;
        _storeContext = storeContext;
    }

    #endregion

    #region Utilities

    private async Task<string> GetResourceAsync(string key, params object[] args)
    {
        var value = await _localizationService.GetResourceAsync(InstallLocaleResources.Prefix + key);
        return args.Length == 0 ? value : string.Format(value, args);
    }

    private async Task<DateTime> GetTrialPeriodEndUtcAsync()
    {
        var firstInstall = await _settingService.GetSettingByKeyAsync<DateTime?>(FirstInstallDateKey);
        return (firstInstall ?? DateTime.UtcNow).AddDays(TrialDays);
    }

    /// <summary>
    /// Sends a request to the licence service. A confirmation would carry the vendor's signed proof,
    /// and this build ships no key to check one, so no answer is taken as a confirmation: the reasons
    /// are kept in <see cref="GetErrors"/> and false is returned.
    /// </summary>
    private async Task<bool> AskLicenseServiceAsync(string action)
    {
        var settings = await _settingService.LoadSettingAsync<HandlerbundLegalTextsSettings>();
        var serviceUrl = _configuration[LicenseServiceUrlKey];
        try
        {
            if (string.IsNullOrWhiteSpace(serviceUrl))
                throw new InvalidOperationException(LicenseServiceUrlKey + " is not set");

            using var response = await _httpClientFactory.CreateClient().PostAsync(serviceUrl.TrimEnd('/') + "/" + action,
                new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["systemName"] = PluginLog.SystemName,
                    ["serialNumber"] = settings.SerialNumber ?? string.Empty,
                    ["storeUrl"] = await GetStoreUrlAsync()
                }));
            var answer = await response.Content.ReadAsStringAsync();

            _errors.Add(response.IsSuccessStatusCode
                ? await GetResourceAsync("License.Unconfirmed")
                : await GetResourceAsync("License.Refused", answer));
        }
        catch (Exception exception)
        {
            _errors.Add(await GetResourceAsync("License.Unreachable", exception.Message));
        }

        return false;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Install the plugin: default settings, locale resources, schedule task, first install date
    /// </summary>
    public override async Task InstallAsync()
    {
        await _settingService.SaveSettingAsync(new HandlerbundLegalTextsSettings
        {
            ApiUrl = HandlerbundLegalTextsDefaults.DefaultApiUrl,
            ApiKey = HandlerbundLegalTextsDefaults.DefaultApiKey,
            ClassesCss = HandlerbundLegalTextsDefaults.DefaultClassesCss,
            PrimaryLanguageCode = HandlerbundLegalTextsDefaults.GermanLanguageCode,
            CreateBackups = true,
            HistoryKeepVersions = HandlerbundLegalTextsDefaults.DefaultHistoryKeepVersions,
            LogRetentionDays = HandlerbundLegalTextsDefaults.DefaultLogRetentionDays
        });

        await InstallLocaleResources.InstallAsync();

        if (await _scheduleTaskService.GetTaskByTypeAsync(HandlerbundLegalTextsDefaults.TaskType) is null)
            await _scheduleTaskService.InsertTaskAsync(new ScheduleTask
            {
                Name = HandlerbundLegalTextsDefaults.TaskName,
                Type = HandlerbundLegalTextsDefaults.TaskType,
                Seconds = HandlerbundLegalTextsDefaults.TaskSeconds,
                Enabled = true
            });

        if (await _settingService.GetSettingByKeyAsync<DateTime?>(FirstInstallDateKey) is null)
            await _settingService.SetSettingAsync(FirstInstallDateKey, DateTime.UtcNow);

        await base.InstallAsync();
    }

    /// <summary>
    /// Uninstall the plugin: settings, locale resources and schedule task; the first install date stays
    /// </summary>
    public override async Task UninstallAsync()
    {
        await _settingService.DeleteSettingAsync<HandlerbundLegalTextsSettings>();
        await _localizationService.DeleteLocaleResourcesAsync(InstallLocaleResources.Prefix);
        await _localizationService.DeleteLocaleResourcesAsync(InstallLocaleResources.EnumPrefix);

        var task = await _scheduleTaskService.GetTaskByTypeAsync(HandlerbundLegalTextsDefaults.TaskType);
        if (task is not null)
            await _scheduleTaskService.DeleteTaskAsync(task);

        await base.UninstallAsync();
    }

    public override string GetConfigurationPageUrl() => "/Admin/HandlerbundLegalTextsSettings/Configure";

    public bool HideInWidgetList => false;

    public Task<IList<string>> GetWidgetZonesAsync() =>
        Task.FromResult<IList<string>>(new List<string> { PublicWidgetZones.HeadHtmlTag, AdminWidgetZones.TopicDetailsBlock });

    public Type GetWidgetViewComponent(string widgetZone) => typeof(HandlerbundLegalTextsViewComponent);

    /// <summary>
    /// Gets the licence status: registered only on the licence service's confirmation, else the trial's state
    /// </summary>
    public async Task<LicenseStatus> GetLicenseStatusAsync()
    {
        if (_licenseStatus.HasValue)
            return _licenseStatus.Value;

        var settings = await _settingService.LoadSettingAsync<HandlerbundLegalTextsSettings>();
        var hasSerialNumber = !string.IsNullOrWhiteSpace(settings.SerialNumber);

        _licenseStatus = hasSerialNumber && await AskLicenseServiceAsync("register") ? LicenseStatus.Registered
            : DateTime.UtcNow > await GetTrialPeriodEndUtcAsync() ? LicenseStatus.TrialExpired
            : hasSerialNumber ? LicenseStatus.BadSerialNumber
            : LicenseStatus.Unregistered;

        return _licenseStatus.Value;
    }

    /// <summary>
    /// Gets the message about the licence, empty when registered
    /// </summary>
    public async Task<string> GetMessageAboutLicenceAsync()
    {
        return await GetLicenseStatusAsync() switch
        {
            LicenseStatus.Registered => string.Empty,
            LicenseStatus.Expired or LicenseStatus.TrialExpired => await GetResourceAsync("License.TrialExpired"),
            LicenseStatus.BadSerialNumber => await GetResourceAsync("License.BadSerialNumber", GetTrialPeriodEnd()),
            _ => await GetResourceAsync("License.Trial", GetTrialPeriodEnd())
        };
    }

    /// <summary>
    /// Gets the end of the trial period as text
    /// </summary>
    public string GetTrialPeriodEnd() =>
        GetTrialPeriodEndUtcAsync().GetAwaiter().GetResult().ToString("d", CultureInfo.CurrentCulture);

    /// <summary>
    /// Gets the URL of the current store
    /// </summary>
    public async Task<string> GetStoreUrlAsync() => (await _storeContext.GetCurrentStoreAsync()).Url;

    /// <summary>
    /// Asks the licence service again with the serial number and the store URL
    /// </summary>
    public async Task RefreshRegisterAsync()
    {
        _licenseStatus = null;
        await GetLicenseStatusAsync();
    }

    /// <summary>
    /// Asks the licence service to extend the trial period
    /// </summary>
    public Task<bool> RenewTrialPeriodAsync() => AskLicenseServiceAsync("extendtrial");

    public bool HasErrors() => _errors.Count > 0;

    public IList<string> GetErrors() => _errors;

    #endregion
}
