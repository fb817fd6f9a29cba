/*
 * Listens for the system-warning event and, when the plugin returns a non-empty licence message,
 * appends that message to the event's warning list, prefixed with the plugin log's system name.
 */
using System.Threading.Tasks;
using Nop.Services.Events;
using Nop.Web.Areas.Admin.Models.Common;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts;

public class SystemWarningCreatedEventConsumer : IConsumer<SystemWarningCreatedEvent>
{
    #region Fields

    private readonly TestDataPlugin _plugin;

    #endregion

    #region Ctor

    public SystemWarningCreatedEventConsumer(TestDataPlugin plugin)
    {
        _plugin = plugin;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Handle system warning created event
    /// </summary>
    /// <param name="eventMessage">Event</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public async Task HandleEventAsync(SystemWarningCreatedEvent eventMessage)
    {
        var mess = await _plugin.GetMessageAboutLicenceAsync();
        // A null or empty message means there is nothing to report, so the warning list is left
        // unchanged.
        if (string.IsNullOrEmpty(mess))
        {
            return;
        }

        // The text takes the form name:message; for example, a message "abc" yields
        // PluginLog.SystemName followed by ":abc", and it is flagged not to be encoded.
        eventMessage.SystemWarnings.Add(new SystemWarningModel
        {
            Level = SystemWarningLevel.CopyrightRemovalKey, Text = PluginLog.SystemName + ":" + mess,
            DontEncode = true
        });
    }

    #endregion
}
