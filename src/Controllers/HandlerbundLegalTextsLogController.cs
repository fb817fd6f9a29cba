/*
 * Admin MVC endpoints for the plug-in's log entries: a list page whose grid data comes by POST, a
 * detail view, single and bulk deletion, and clearing the whole log. All actions need the
 * manage-settings permission and work directly on the log service. Only the list page adds the
 * licence message.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Factories;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Models;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Controllers;

public class HandlerbundLegalTextsLogController : BaseAdminController
{
	private readonly IHandlerbundModelFactory _modelFactory;

	private readonly IHbLogService _logService;

	private readonly ILocalizationService _localizationService;

	private readonly INotificationService _notificationService;

	private readonly TestDataPlugin _plugin;

	public HandlerbundLegalTextsLogController(IHandlerbundModelFactory modelFactory, IHbLogService logService, ILocalizationService localizationService, INotificationService notificationService, TestDataPlugin plugin)
	{
		_modelFactory = modelFactory;
		_logService = logService;
		_localizationService = localizationService;
		_notificationService = notificationService;
		_plugin = plugin;
	}

	private static string GetViewPath(string viewName)
	{
		return global::a.auo("", 61957) + viewName + global::a.auo("", 63128);
	}

	private async Task DisplayLicenceMessageAsync()
	{
		string text = await _plugin.GetMessageAboutLicenceAsync();
		if (!string.IsNullOrEmpty(text))
		{
			_notificationService.ErrorNotification(text);
		}
	}

	[CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
	public async Task<IActionResult> List(int? topicId = null)
	{
		// Only a positive topicId is passed on; null, 0 and negative values all become null.
		HbLogSearchModel model = new HbLogSearchModel
		{
			TopicId = topicId > 0 ? topicId : null
		};
		await _modelFactory.PrepareLogSearchModelAsync(model);
		await DisplayLicenceMessageAsync();
		return View(GetViewPath(global::a.auo("", 59308)), model);
	}

	[HttpPost]
	[CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
	public async Task<IActionResult> LogList(HbLogSearchModel searchModel)
	{
		// Grid data endpoint; returns the prepared page as JSON.
		return Json(await _modelFactory.PrepareLogListModelAsync(searchModel));
	}

	[CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
	public async Task<IActionResult> View(int id)
	{
		HbLog hbLog = await _logService.GetByIdAsync(id);
		if (hbLog == null)
		{
			// An id with no entry leads to a redirect rather than an error page.
			return RedirectToAction(global::a.auo("", 59696));
		}
		HbLogModel model = await _modelFactory.PrepareLogModelAsync(hbLog);
		return View(GetViewPath(global::a.auo("", 62467)), model);
	}

	[HttpPost]
	[CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
	public async Task<IActionResult> Delete(int id)
	{
		// A missing entry is skipped without any message.
		HbLog hbLog = await _logService.GetByIdAsync(id);
		if (hbLog != null)
		{
			await _logService.DeleteAsync(hbLog);
			_notificationService.SuccessNotification(await _localizationService.GetResourceAsync(global::a.auo("", 61616)));
		}
		return RedirectToAction(global::a.auo("", 59463));
	}

	[HttpPost]
	[CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
	public async Task<IActionResult> DeleteSelected(ICollection<int> selectedIds)
	{
		// An empty selection gives 204 and deletes nothing; otherwise the ids are copied to an
		// array for a single service call.
		if (selectedIds == null || !selectedIds.Any())
		{
			return NoContent();
		}
		await _logService.DeleteAsync(selectedIds.ToArray());
		return Json(new
		{
			Result = true
		});
	}

	[HttpPost]
	[CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
	public async Task<IActionResult> ClearAll()
	{
		// Removes every log entry at once, with no filter; once ClearAsync completes, the caller
		// receives {Result: true}.
		await _logService.ClearAsync();
		return Json(new
		{
			Result = true
		});
	}
}
