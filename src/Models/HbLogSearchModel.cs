using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Models;

/// <summary>
/// Represents a log search model
/// </summary>
public record HbLogSearchModel : BaseSearchModel
{
    #region Ctor

    /// <summary>
    /// Lists start empty rather than null, so the search view can enumerate them and preparation
    /// code can add options without null checks.
    /// </summary>
    public HbLogSearchModel()
    {
        // Each collection expression creates a new list for this instance, so filter options are
        // never shared between search models.
        AvailableStores = [];
        AvailableLogTypes = [];
        // Until options are added, the log level dropdown renders with no entries.
        AvailableLogLevels = [];
    }
    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the log creation from filter
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Log.Search.CreatedFrom")]
    [UIHint("DateNullable")]
    public DateTime? CreatedFrom { get; set; }

    /// <summary>
    /// Gets or sets the log creation date to filter
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Log.Search.CreatedTo")]
    [UIHint("DateNullable")]
    public DateTime? CreatedTo { get; set; }

    /// <summary>
    /// Gets or sets the store identifier
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Log.Fields.Store")]
    public int StoreId { get; set; }

    /// <summary>
    /// Gets or sets the available stores
    /// </summary>
    public IList<SelectListItem> AvailableStores { get; set; }

    /// <summary>
    /// Gets or sets the log type identifier
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Log.Fields.LogType")]
    public int LogTypeId { get; set; }

    /// <summary>
    /// Gets or sets the available log types
    /// </summary>
    public IList<SelectListItem> AvailableLogTypes { get; set; }

    /// <summary>
    /// Gets or sets the log level identifier
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Log.Fields.LogLevel")]
    public int LogLevelId { get; set; }

    /// <summary>
    /// Gets or sets the available log levels
    /// </summary>
    public IList<SelectListItem> AvailableLogLevels { get; set; }

    /// <summary>
    /// Gets or sets the topic identifier
    /// </summary>
    public int? TopicId { get; set; }

    /// <summary>
    /// Gets or sets the search text
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Log.Search.SearchText")]
    public string SearchText { get; set; }
    #endregion
}
