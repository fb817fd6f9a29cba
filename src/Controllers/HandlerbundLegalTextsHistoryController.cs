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

	public HandlerbundLegalTextsHistoryController(IHandlerbundModelFactory modelFactory, IHandlerbundSyncService syncService, IHbHistoryService historyService, ILocalizationService localizationService, INotificationService notificationService, TestDataPlugin vsn)
	{
		_modelFactory = modelFactory;
		_syncService = syncService;
		_historyService = historyService;
		_localizationService = localizationService;
		_notificationService = notificationService;
		_plugin = vsn;
	}

	private static string GetViewPath(string viewName)
	{
		return global::a.auo("", 59957) + viewName + global::a.auo("", 62912);
	}

	private async Task DisplayLicenceMessageAsync()
	{
		string text = await _plugin.GetMessageAboutLicenceAsync();
		if (!string.IsNullOrEmpty(text))
		{
			_notificationService.ErrorNotification(text, true, 0);
		}
	}

	[CheckPermission("Configuration.ManageSettings", CheckPermissionAttribute.CheckPermissionResultType.Default)]
	public async Task<IActionResult> List(int? topicId = null)
	{
		HbHistorySearchModel hbHistorySearchModel = new HbHistorySearchModel
		{
			TopicId = topicId.GetValueOrDefault()
		};
		HbHistorySearchModel model = hbHistorySearchModel;
		await _modelFactory.PrepareHistorySearchModelAsync(model);
		await DisplayLicenceMessageAsync();
		return View(GetViewPath(global::a.auo("", 62357)), model);
	}

	[HttpPost]
	[CheckPermission("Configuration.ManageSettings", CheckPermissionAttribute.CheckPermissionResultType.Default)]
	public async Task<IActionResult> HistoryList(HbHistorySearchModel searchModel)
	{
		HbHistoryListModel hbHistoryListModel = await _modelFactory.PrepareHistoryListModelAsync(searchModel);
		return Json(hbHistoryListModel);
	}

	[CheckPermission("Configuration.ManageSettings", CheckPermissionAttribute.CheckPermissionResultType.Default)]
	public async Task<IActionResult> View(int id)
	{
		HbHistory hbHistory = await _historyService.GetByIdAsync(id);
		if (hbHistory == null)
		{
			return RedirectToAction(global::a.auo("", 59695));
		}
		HbHistoryModel model = await _modelFactory.PrepareHistoryModelAsync(hbHistory, true);
		return View(GetViewPath(global::a.auo("", 60026)), model);
	}

	[HttpPost]
	[CheckPermission("Configuration.ManageSettings", CheckPermissionAttribute.CheckPermissionResultType.Default)]
	public async Task<IActionResult> Restore(int id)
	{
		var (success, message) = await _syncService.RestoreAsync(id);
		if (success)
		{
			_notificationService.SuccessNotification(message, true, 0);
		}
		else
		{
			_notificationService.ErrorNotification(message, true, 0);
		}
		return RedirectToAction(global::a.auo("", 58822), new
		{
			id = id
		});
	}

	[HttpPost]
	[CheckPermission("Configuration.ManageSettings", CheckPermissionAttribute.CheckPermissionResultType.Default)]
	public async Task<IActionResult> Delete(int id)
	{
		HbHistory hbHistory = await _historyService.GetByIdAsync(id);
		if (hbHistory != null)
		{
			await _historyService.DeleteAsync(hbHistory);
			_notificationService.SuccessNotification(await _localizationService.GetResourceAsync(global::a.auo("", 57495)), true, 0);
		}
		return RedirectToAction(global::a.auo("", 58135));
	}

	[HttpPost]
	[CheckPermission("Configuration.ManageSettings", CheckPermissionAttribute.CheckPermissionResultType.Default)]
	public async Task<IActionResult> DeleteSelected(ICollection<int> selectedIds)
	{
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
