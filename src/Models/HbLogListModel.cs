using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Models;

/// <summary>
/// Represents an log list model
/// </summary>
public record HbLogListModel : BasePagedListModel<HbLogModel>
{
}
