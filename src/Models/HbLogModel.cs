using System;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Models;

/// <summary>
/// Represents a log item model
/// </summary>
public record HbLogModel : BaseNopEntityModel
{
    #region Properties

    /// <summary>
    /// Gets or sets the log creation date
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Log.Fields.CreatedOn")]
    public DateTime CreatedOn { get; set; }

    /// <summary>
    /// Gets or sets the store name
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Log.Fields.Store")]
    public string StoreName { get; set; }

    /// <summary>
    /// Gets or sets the log type code
    /// </summary>
    public int LogTypeId { get; set; }

    /// <summary>
    /// Gets or sets the log type name
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Log.Fields.LogType")]
    public string LogType { get; set; }

    /// <summary>
    /// Gets or sets the log level code
    /// </summary>
    public int LogLevelId { get; set; }

    /// <summary>
    /// Gets or sets the log level name
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Log.Fields.LogLevel")]
    public string LogLevel { get; set; }

    /// <summary>
    /// Gets or sets the source of the log
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Log.Fields.Source")]
    public string Source { get; set; }

    /// <summary>
    /// Gets or sets the document id of the log if it exists
    /// </summary>
    public string DocumentId { get; set; }

    /// <summary>
    /// Gets or sets the document name of the log if it exists
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Log.Fields.Document")]
    public string DocumentName { get; set; }

    /// <summary>
    /// Gets or sets the language code of the log if it exists
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Log.Fields.Language")]
    public string LanguageCode { get; set; }

    /// <summary>
    /// Gets or sets the topic id of the log if it exists
    /// </summary>
    public int TopicId { get; set; }

    /// <summary>
    /// Gets or sets the topic system name of the log if it exists
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Log.Fields.Topic")]
    public string TopicName { get; set; }

    /// <summary>
    /// Gets or sets the message
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Log.Fields.Message")]
    public string Message { get; set; }

    /// <summary>
    /// Gets or sets the details
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Log.Fields.Details")]
    public string Details { get; set; }
    #endregion
}
