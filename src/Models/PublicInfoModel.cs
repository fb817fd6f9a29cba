/*
 * Holds a single CSS string as a nopCommerce base model.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Models;

public record PublicInfoModel : BaseNopModel
{
    #region Properties

    public string Css { get; set; }

    #endregion
}
