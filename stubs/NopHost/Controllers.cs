// Stand-in for the nopCommerce pages the plug-in's jobs need: plug-in list, topics, system warnings,
// schedule tasks, preferences (admin area), and the public topic page.
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Topics;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.ScheduleTasks;
using Nop.Services.Topics;
using Nop.Web.Areas.Admin.Models.Common;
using Nop.Web.Areas.Admin.Models.Topics;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Menu;

namespace NopHost;

/// <summary>Finds the view components of the installed widget plug-in for a widget zone.</summary>
public static class Widgets
{
    public static async Task<IList<Type>> GetAsync(IServiceProvider services, string widgetZone)
    {
        // Only the installed state is checked here; nopCommerce also requires the widget to be
        // marked active in its widget settings.
        if (services.GetRequiredService<PluginManager>().GetInstalledPlugin(services) is not IWidgetPlugin plugin
            || !(await plugin.GetWidgetZonesAsync()).Contains(widgetZone))
            return [];

        return [plugin.GetWidgetViewComponent(widgetZone)];
    }

    /// <summary>The admin menu: a root item that the consumers of <see cref="AdminMenuCreatedEvent"/> fill.</summary>
    public static async Task<AdminMenuItem> GetAdminMenuAsync(IServiceProvider services)
    {
        var root = new AdminMenuItem { SystemName = "Third party plugins", Title = "Plugins", Visible = true };
        await services.GetRequiredService<IEventPublisher>().PublishAsync(new AdminMenuCreatedEvent(root));
        return root;
    }
}

[Area("Admin")]
public class HomeController : Controller
{
    public IActionResult Index() => View();
}

[Area("Admin")]
public class PluginController(PluginManager pluginManager) : Controller
{
    public IActionResult List() => View(pluginManager);

    [HttpPost]
    public async Task<IActionResult> Install()
    {
        // The plug-in is installed at once here, while nopCommerce only marks it for install and
        // applies that when the application restarts.
        if (!pluginManager.Descriptor.Installed)
            await pluginManager.InstallAsync(HttpContext.RequestServices);
        return RedirectToAction(nameof(List));
    }

    [HttpPost]
    public async Task<IActionResult> Uninstall()
    {
        if (pluginManager.Descriptor.Installed)
            await pluginManager.UninstallAsync(HttpContext.RequestServices);
        return RedirectToAction(nameof(List));
    }
}

[Area("Admin")]
public class TopicController(ITopicService topicService) : Controller
{
    public async Task<IActionResult> List() => View(await topicService.GetAllTopicsAsync(0, true, true));

    public async Task<IActionResult> Edit(int id)
    {
        var topic = await topicService.GetTopicByIdAsync(id);
        if (topic is null)
            return RedirectToAction(nameof(List));

        return View(new TopicModel { Id = topic.Id, SystemName = topic.SystemName, Title = topic.Title, Body = topic.Body });
    }

    [HttpPost]
    public async Task<IActionResult> Delete(int id)
    {
        if (await topicService.GetTopicByIdAsync(id) is Topic topic)
            await topicService.DeleteTopicAsync(topic);
        return RedirectToAction(nameof(List));
    }
}

[Area("Admin")]
public class CommonController(IEventPublisher eventPublisher) : Controller
{
    public async Task<IActionResult> SystemWarnings()
    {
        // Only the warnings that consumers add appear here; nopCommerce's page also puts its own
        // checks in the list.
        var warnings = new SystemWarningCreatedEvent();
        await eventPublisher.PublishAsync(warnings);
        return View(warnings.SystemWarnings);
    }

    public IActionResult SetStoreScope(int storeid, string returnUrl = "")
    {
        // The scope is kept in a cookie here, while nopCommerce stores it as an attribute of the
        // current customer.
        Response.Cookies.Append(StoreContext.ScopeCookie, storeid.ToString());
        return Redirect(Url.IsLocalUrl(returnUrl) ? returnUrl : "/Admin");
    }
}

[Area("Admin")]
public class ScheduleTaskController(IScheduleTaskService scheduleTaskService) : Controller
{
    public async Task<IActionResult> List() => View(await scheduleTaskService.GetAllTasksAsync());

    /// <summary>Resolves the task by its stored type name and runs it.</summary>
    [HttpPost]
    public async Task<IActionResult> RunNow(int id)
    {
        var task = (await scheduleTaskService.GetAllTasksAsync()).FirstOrDefault(task => task.Id == id);
        var type = task is null ? null : PluginDatabase.Assembly.GetType(task.Type);
        if (type is not null)
        {
            await ((IScheduleTask)ActivatorUtilities.CreateInstance(HttpContext.RequestServices, type)).ExecuteAsync();
            task.LastSuccessUtc = DateTime.UtcNow;
        }

        return RedirectToAction(nameof(List));
    }
}

[Area("Admin")]
public class PreferencesController(IGenericAttributeService genericAttributeService, IWorkContext workContext) : Controller
{
    /// <summary>Saves a preference of the admin as a customer attribute.</summary>
    [HttpPost]
    public async Task<IActionResult> SavePreference(string name, bool value)
    {
        await genericAttributeService.SaveAttributeAsync(await workContext.GetCurrentCustomerAsync(), name, value);
        return Json(new { Result = true });
    }
}

public class StorefrontController(ITopicService topicService, ILanguageService languageService, ILocalizedEntityService localizedEntityService, HostData data) : Controller
{
    public async Task<IActionResult> Index() => View(await topicService.GetAllTopicsAsync(0));

    /// <summary>The public topic page at its slug, in the language of ?lang= when the topic has a text of it.</summary>
    public async Task<IActionResult> Topic(string seName, string lang = null)
    {
        if (!data.Slugs.TryGetValue(seName.ToLowerInvariant(), out var owner) || owner.EntityName != nameof(Nop.Core.Domain.Topics.Topic)
            || await topicService.GetTopicByIdAsync(owner.EntityId) is not Topic topic)
            return NotFound();

        // The language comes from ?lang= here, while nopCommerce uses the visitor's working
        // language.
        var language = (await languageService.GetAllLanguagesAsync()).FirstOrDefault(language => language.UniqueSeoCode == lang);
        var model = new TopicModel { Id = topic.Id, SystemName = topic.SystemName, Title = topic.Title, Body = topic.Body };
        if (language is not null)
        {
            var title = await localizedEntityService.GetLocalizedValueAsync(language.Id, topic.Id, nameof(Nop.Core.Domain.Topics.Topic), nameof(topic.Title));
            var body = await localizedEntityService.GetLocalizedValueAsync(language.Id, topic.Id, nameof(Nop.Core.Domain.Topics.Topic), nameof(topic.Body));
            model.Title = string.IsNullOrEmpty(title) ? model.Title : title;
            model.Body = string.IsNullOrEmpty(body) ? model.Body : body;
        }

        return View(model);
    }
}
