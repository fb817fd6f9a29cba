using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Services;
using Nop.Services.Logging;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts;

/// <summary>
/// Scheduled task implementation for the Handlerbund Legal Texts plugin
/// </summary>
public class HandlerbundLegalTextsTask : IScheduleTask
{
    #region Fields

    private readonly IPluginService _pluginService;
    private readonly IHandlerbundSyncService _syncService;
    private readonly IHbLogService _logService;
    private readonly ILogger _logger;

    #endregion

    #region Ctor

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="pluginService">Plugin service</param>
    /// <param name="syncService">Handlerbund sync service</param>
    /// <param name="logService">Log service</param>
    /// <param name="logger">Nop logger</param>
    public HandlerbundLegalTextsTask(IPluginService pluginService, IHandlerbundSyncService syncService, IHbLogService logService,
        ILogger logger)
    {
        _pluginService = pluginService;
        _syncService = syncService;
        _logService = logService;
        _logger = logger;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Checks whether the plugin is installed
    /// </summary>
    /// <returns>Task of boolean result</returns>
    private async Task<bool> IsPluginInstalledAsync()
    {
        var pluginDescriptor = await _pluginService.GetPluginDescriptorBySystemNameAsync<IPlugin>(PluginLog.SystemName, LoadPluginsMode.All);
        return pluginDescriptor is { Installed: true };
    }

    /// <summary>
    /// Logs the internal exception
    /// </summary>
    /// <param name="ex">Main exception</param>
    private async Task LogInternalExceptionAsync(Exception ex)
    {
        await _logger.ErrorAsync(PluginLog.SystemName + ": InternalExceptionAsync", ex);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Executes a task
    /// </summary>
    public async Task ExecuteAsync()
    {
        try
        {
            if (!await IsPluginInstalledAsync())
                return;
        }
        catch (Exception ex)
        {
            await LogInternalExceptionAsync(ex);
            return;
        }

        try
        {
            await _syncService.SynchronizeAsync(scope: null, source: HbRunSource.Task);
        }
        catch (Exception ex)
        {
            await LogInternalExceptionAsync(ex);
        }

        try
        {
            await _logService.DeleteOldRecordsAsync();
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync(PluginLog.SystemName + ": ExecuteAsync (Log-Cleanup)", ex);
        }
    }

    #endregion
}
