/*
 * Adds this plugin's entries to the nopCommerce admin menu whenever that menu is built, but only
 * for users allowed to manage plugins. It finds a grouping node directly under the root by the
 * shared menu key, or creates it, and appends a plugin item beneath it. The grouping node's items
 * are then sorted by title. The plugin item gets three child links, to the history list, the log
 * list and the settings page, each titled from a localized resource.
 */
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Menu;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Infrastructure;

/// <summary>
/// Adds the plugin entries to the nopCommerce admin menu.
/// </summary>
public class AdminMenuCreatedEventConsumer : IConsumer<AdminMenuCreatedEvent>
{
    private readonly ILocalizationService _localizationService;
    private readonly IPermissionService _permissionService;

    public AdminMenuCreatedEventConsumer(ILocalizationService localizationService,
        IPermissionService permissionService)
    {
        _localizationService = localizationService;
        _permissionService = permissionService;
    }

    public async Task HandleEventAsync(AdminMenuCreatedEvent eventMessage)
    {
        // Nothing can be attached without a root, so the handler stops here instead of failing on
        // a null node.
        if (eventMessage.RootMenuItem == null)
            return;

        // Users without the manage-plugins permission see none of these entries, because the
        // handler returns before adding any node.
        if (!await _permissionService.AuthorizeAsync(StandardPermission.Configuration.MANAGE_PLUGINS))
            return;

        var pluginsNode = eventMessage.RootMenuItem;
        // The group is looked up by system name, so any other menu code using the same key reuses
        // this node instead of creating a second one.
        var companyNode = pluginsNode.ChildNodes.FirstOrDefault(x => x.SystemName == HandlerbundLegalTextsDefaults.MenuKey);
        if (companyNode == null)
        {
            // Create the Handlerbund menu entry
            companyNode = new AdminMenuItem
            {
                Visible = true,
                SystemName = HandlerbundLegalTextsDefaults.MenuKey,
                Title = HandlerbundLegalTextsDefaults.MenuKey,
                IconClass = "far fa-circle"
            };

            pluginsNode.ChildNodes.Add(companyNode);
        }

        var pluginMenuItem = new AdminMenuItem
        {
            Title = await _localizationService.GetResourceAsync(HandlerbundLegalTextsDefaults.LocaleKeys.AdminMenuItem),
            Visible = true,
            SystemName = "ZENDATRA.HandlerbundLegalTexts",
            IconClass = "far fa-dot-circle"
        };
        companyNode.ChildNodes.Add(pluginMenuItem);

        // The plugin item must be added before sorting so it takes its alphabetical place among
        // its siblings. The links added below are unaffected, because the sort only reorders the
        // group's direct children.
        companyNode.ChildNodes = companyNode.ChildNodes.OrderBy(p => p.Title).ToList();

        // These links are not sorted; they show in insertion order: history, log, settings.
        pluginMenuItem.ChildNodes.Add(new AdminMenuItem
        {
            Title = await _localizationService.GetResourceAsync(HandlerbundLegalTextsDefaults.LocaleKeys.AdminMenuHistory),
            Url = "/Admin/HandlerbundLegalTextsHistory/List",
            Visible = true,
            SystemName = "ZENDATRA.HaendlerbundActivity.SyncProducts",
            IconClass = "far fa-circle"
        });

        pluginMenuItem.ChildNodes.Add(new AdminMenuItem
        {
            Title = await _localizationService.GetResourceAsync(HandlerbundLegalTextsDefaults.LocaleKeys.AdminMenuLog),
            Url = "/Admin/HandlerbundLegalTextsLog/List",
            Visible = true,
            SystemName = "ZENDATRA.HaendlerbundActivity.Index",
            IconClass = "far fa-circle"
        });

        pluginMenuItem.ChildNodes.Add(new AdminMenuItem
        {
            Title = await _localizationService.GetResourceAsync(HandlerbundLegalTextsDefaults.LocaleKeys.AdminMenuSettings),
            Url = "/Admin/HandlerbundLegalTextsSettings/Configure",
            Visible = true,
            SystemName = "ZENDATRA.HaendlerbundActivity.Settings",
            IconClass = "far fa-circle"
        });
    }
}
