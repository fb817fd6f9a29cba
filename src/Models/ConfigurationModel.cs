/*
 * A view model record that carries the admin configuration page's data between the controller and
 * the view: connection settings, text rendering options, backup history, the sync task's schedule
 * and last success, log options with a nested log search model, API values and license state. The
 * constructor gives every collection and the log search model a starting instance, while the plain
 * values keep their defaults until the caller fills them in.
 */
using System;
using System.Collections.Generic;
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Models;

public record ConfigurationModel : BaseNopModel
{
    /// <summary>
    /// The four lists and the log search model start empty rather than null, so a view can
    /// enumerate them or bind to them at once. String properties and TaskLastSuccess are not set
    /// here and stay null.
    /// </summary>
    public ConfigurationModel()
    {
        AvailableTextModes = new List<SelectListItem>();
        AvailableLogModes = new List<SelectListItem>();
        Documents = new List<HbDocumentModel>();
        Warnings = new List<string>();
        LogSearchModel = new HbLogSearchModel();
    }

    #region Scope

    public int ActiveStoreScopeConfiguration { get; set; }

    public int DocumentScope { get; set; }

    public string DocumentScopeName { get; set; }

    #endregion

    #region Connection

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Fields.Enabled")]
    public bool Enabled { get; set; }

    /// <summary>
    /// Only Enabled and AccessToken have an _OverrideForStore companion. The other settings in this
    /// record have no per-store flag.
    /// </summary>
    public bool Enabled_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Fields.AccessToken")]
    public string AccessToken { get; set; }

    public bool AccessToken_OverrideForStore { get; set; }

    public string MemberAreaUrl { get; set; }

    #endregion

    #region System

    public IList<HbDocumentModel> Documents { get; set; }

    public IList<string> Warnings { get; set; }

    #endregion

    #region Rendering

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Fields.TextMode")]
    public int TextModeId { get; set; }

    public IList<SelectListItem> AvailableTextModes { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Fields.ClassesCss")]
    public string ClassesCss { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Fields.PrimaryLanguageCode")]
    public string PrimaryLanguageCode { get; set; }

    #endregion

    #region Versioning

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Fields.CreateBackups")]
    public bool CreateBackups { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Fields.HistoryKeepVersions")]
    public int HistoryKeepVersions { get; set; }

    #endregion

    #region Sync Task

    public int TaskId { get; set; }

    public string TaskName { get; set; }

    public bool TaskEnabled { get; set; }

    public string TaskHours { get; set; }

    /// <summary>
    /// Nullable, so the model can say that no success time is known instead of showing a made-up
    /// date.
    /// </summary>
    public DateTime? TaskLastSuccess { get; set; }

    #endregion

    #region Sync Log

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Fields.LogMode")]
    public int LogModeId { get; set; }

    public IList<SelectListItem> AvailableLogModes { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Fields.LogRetentionDays")]
    public int LogRetentionDays { get; set; }

    public HbLogSearchModel LogSearchModel { get; set; }

    #endregion
    
    #region Api

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Fields.ApiUrl")]
    public string ApiUrl { get; set; }
    
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Fields.ApiKey")]
    public string ApiKey { get; set; }
    
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Fields.showDebugInfo")]
    public bool showDebugInfo { get; set; }

    #endregion

    #region License

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Fields.SerialNumber")]
    public string SerialNumber { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Fields.StoreUrl")]
    public string StoreUrl { get; set; }

    public LicenseStatus LicenseStatus { get; set; }

    /// <summary>
    /// Kept as a string rather than a DateTime, so any date formatting must be done before this
    /// value is set.
    /// </summary>
    public string TrialPeriodEnd { get; set; }

    #endregion
}
