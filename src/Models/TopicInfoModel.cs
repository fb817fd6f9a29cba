/*
 * Carries a topic identifier, document names, two optional dates and a hide flag.
 */
using System;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Models;

public record TopicInfoModel : BaseNopModel
{
    #region Properties

    public int TopicId { get; set; }

    public string DocumentNames { get; set; }

    /// <summary>
    /// Either date may be null when unset.
    /// </summary>
    public DateTime? LastCheckedOn { get; set; }

    public DateTime? LastChangedOn { get; set; }

    public bool HideBlock { get; set; }
    #endregion
}
