/*
 * Renders plugin output into two widget zones: the public page head and the admin topic details
 * block. InvokeAsync picks the path by a case-insensitive match on the zone name. The head path
 * loads settings for the current store, checks them and the license status, then renders the
 * PublicInfo view with the configured CSS. The topic path passes the topic id to the model factory
 * and renders TopicInfo. Any exception, or an unmatched zone, produces empty content.
 */
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Factories;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Logger;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Infrastructure;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Components;

[ViewComponent(Name = "HandlerbundLegalTexts")]
public class HandlerbundLegalTextsViewComponent : NopViewComponent
{
    private readonly FNSLogger _logger;
    private readonly IHandlerbundModelFactory _modelFactory;
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    private readonly TestDataPlugin _plugin;

    public HandlerbundLegalTextsViewComponent(
        FNSLogger fnsLogger,
        IHandlerbundModelFactory modelFactory,
        ISettingService settingService,
        IStoreContext storeContext,
        TestDataPlugin plugin)
    {
        _logger = fnsLogger;
        _modelFactory = modelFactory;
        _settingService = settingService;
        _storeContext = storeContext;
        _plugin = plugin;
    }

    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        try
        {
            if (PublicWidgetZones.HeadHtmlTag.Equals(widgetZone, StringComparison.InvariantCultureIgnoreCase))
                return await HeadInfo();

            if (AdminWidgetZones.TopicDetailsBlock.Equals(widgetZone, StringComparison.InvariantCultureIgnoreCase))
                return await PrepareTopicInfoAsync(additionalData);
        }
        catch (Exception exception)
        {
            // Logging has its own try so that a failure while loading settings or writing the log
            // still ends in empty content rather than escaping the component.
            try
            {
                var settings = await _settingService.LoadSettingAsync<HandlerbundLegalTextsSettings>();
                if (settings.showDebugInfo)
                    await _logger.LogMessageAsync(widgetZone + " ⇒ " + exception.Message);
            }
            catch
            {
                //ignore
            }
        }

        // Reached for any zone other than the two handled ones and after a caught exception.
        return Content(string.Empty);
    }

    private async Task<IViewComponentResult> HeadInfo()
    {
        var setting = await _settingService.LoadSettingAsync<HandlerbundLegalTextsSettings>((await _storeContext.GetCurrentStoreAsync()).Id);
        // All three must hold: plugin enabled, classes mode selected, and non-blank CSS; otherwise
        // nothing is written into the head.
        if (!setting.Enabled || setting.TextMode != HbTextMode.Classes || string.IsNullOrWhiteSpace(setting.ClassesCss))
            return Content(string.Empty);

        var status = await _plugin.GetLicenseStatusAsync();
        // Only an expired license or expired trial suppresses output; every other status renders.
        if (status == LicenseStatus.Expired || status == LicenseStatus.TrialExpired)
            return Content(string.Empty);

        var model = new Models.PublicInfoModel
        {
            Css = setting.ClassesCss
                .Replace("<style>", string.Empty)
                .Replace("</style>", string.Empty)
        };

        return await ViewAsync("~/Plugins/MelveVo.HandlerbundLegalTexts/Views/PublicInfo.cshtml", model);
    }

    private async Task<IViewComponentResult> PrepareTopicInfoAsync(object additionalData)
    {
        // Rejects additional data that is not a topic model, and topics with an id of zero or
        // less.
        if (additionalData is not Nop.Web.Areas.Admin.Models.Topics.TopicModel topicModel || topicModel.Id <= 0)
            return Content(string.Empty);

        var model = await _modelFactory.PrepareTopicInfoModelAsync(topicModel.Id);
        if (model == null)
            return Content(string.Empty);

        return await ViewAsync("~/Plugins/MelveVo.HandlerbundLegalTexts/Views/TopicInfo.cshtml", model);
    }
}
