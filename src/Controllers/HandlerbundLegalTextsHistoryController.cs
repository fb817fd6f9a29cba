/*
 * Admin MVC endpoints for the stored history of replaced texts: a list page whose grid loads its
 * rows by a separate POST, a detail page, restoring one version, and deleting one or several
 * entries. Every action requires the manage-settings permission. Reads and deletes go straight to
 * the history service, while Restore is left entirely to the sync service, which also supplies the
 * message to show.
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

public class HandlerbundLegalTextsHistoryController : BaseAdminController
{
	private readonly IHandlerbundModelFactory _modelFactory;

	private readonly IHandlerbundSyncService _syncService;

	private readonly IHbHistoryService _historyService;

	private readonly ILocalizationService _localizationService;

	private readonly INotificationService _notificationService;

	private readonly TestDataPlugin _plugin;

	public HandlerbundLegalTextsHistoryController(IHandlerbundModelFactory modelFactory, IHandlerbundSyncService syncService, IHbHistoryService historyService, ILocalizationService localizationService, INotificationService notificationService, TestDataPlugin plugin)
	{
		_modelFactory = modelFactory;
		_syncService = syncService;
		_historyService = historyService;
		_localizationService = localizationService;
		_notificationService = notificationService;
		_plugin = plugin;
	}

	/// <summary>
	/// Only viewName varies; the parts before and after it are the same for every view of this
	/// controller.
	/// </summary>
	private static string GetViewPath(string viewName)
	{
		return global::a.auo("", 59957) + viewName + global::a.auo("", 62912);
	}

	private async Task DisplayLicenceMessageAsync()
	{
		// A non-empty licence message is shown as an error notification; an empty or null one
		// shows nothing, and the page renders either way.
		string text = await _plugin.GetMessageAboutLicenceAsync();
		if (!string.IsNullOrEmpty(text))
		{
			_notificationService.ErrorNotification(text);
		}
	}

	[CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
	public async Task<IActionResult> List(int? topicId = null)
	{
		// A missing topicId becomes 0 here, whereas the log controller leaves it null.
		HbHistorySearchModel model = new HbHistorySearchModel
		{
			TopicId = topicId.GetValueOrDefault()
		};
		await _modelFactory.PrepareHistorySearchModelAsync(model);
		await DisplayLicenceMessageAsync();
		return View(GetViewPath(global::a.auo("", 62357)), model);
	}

	[HttpPost]
	[CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
	public async Task<IActionResult> HistoryList(HbHistorySearchModel searchModel)
	{
		// Called by the grid of the list page; it returns the page of rows as JSON rather than a
		// view.
		return Json(await _modelFactory.PrepareHistoryListModelAsync(searchModel));
	}

	[CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
	public async Task<IActionResult> View(int id)
	{
		HbHistory hbHistory = await _historyService.GetByIdAsync(id);
		if (hbHistory == null)
		{
			// An unknown id leads to a redirect rather than a 404.
			return RedirectToAction(global::a.auo("", 59695));
		}
		HbHistoryModel model = await _modelFactory.PrepareHistoryModelAsync(hbHistory, true);
		return View(GetViewPath(global::a.auo("", 60026)), model);
	}

	[HttpPost]
	[CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
	public async Task<IActionResult> Restore(int id)
	{
		// Both the outcome and its text come from RestoreAsync; the controller only picks the kind
		// of notification and redirects with the same id whether or not the restore worked.
		var (success, message) = await _syncService.RestoreAsync(id);
		if (success)
		{
			_notificationService.SuccessNotification(message);
		}
		else
		{
			_notificationService.ErrorNotification(message);
		}
		return RedirectToAction(global::a.auo("", 58822), new
		{
			id = id
		});
	}

	[HttpPost]
	[CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
	public async Task<IActionResult> Delete(int id)
	{
		HbHistory hbHistory = await _historyService.GetByIdAsync(id);
		// Deleting an id that no longer exists is silent: no notification, same redirect.
		if (hbHistory != null)
		{
			await _historyService.DeleteAsync(hbHistory);
			_notificationService.SuccessNotification(await _localizationService.GetResourceAsync(global::a.auo("", 57495)));
		}
		return RedirectToAction(global::a.auo("", 58135));
	}

	[HttpPost]
	[CheckPermission(StandardPermission.Configuration.MANAGE_SETTINGS)]
	public async Task<IActionResult> DeleteSelected(ICollection<int> selectedIds)
	{
		// An empty or null selection answers 204 without calling the service; otherwise all ids
		// are deleted in one call and the grid gets {Result: true}.
		if (selectedIds == null || !selectedIds.Any())
		{
			return NoContent();
		}
		await _historyService.DeleteAsync(selectedIds.ToArray());
		return Json(new
		{
			Result = true
		});
	}
}
