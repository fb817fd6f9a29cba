/*
 * Defines the admin models for a history of topic body changes: a row model, a search filter whose
 * store and topic dropdowns start empty, and a paged list of rows. Display-name attributes point
 * field labels at localized resource keys, and several of those keys are shared with the log
 * screens.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Models;

public record HbHistoryModel : BaseNopEntityModel
{
    #region Properties

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.History.Fields.CreatedOn")]
    public DateTime CreatedOn { get; set; }

    /// <summary>
    /// The null! initializer only silences the nullable warning, so the string stays null until
    /// something assigns it; the same holds for the other null! properties.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Log.Fields.Store")]
    public string StoreName { get; set; } = null!;

    public string? DocumentId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.History.Fields.Document")]
    public string? DocumentName { get; set; }

    public int TopicId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.History.Fields.Topic")]
    public string TopicName { get; set; } = null!;

    public int LanguageId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.History.Fields.Language")]
    public string Language { get; set; } = null!;

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.History.Fields.Length")]
    public int Length { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Log.Fields.Source")]
    public string Source { get; set; } = null!;

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.History.Fields.OldBody")]
    public string OldBody { get; set; } = null!;

    /// <summary>
    /// Both hash properties are nullable, so rows may carry no hash for either body.
    /// </summary>
    public string? OldBodyHash { get; set; }

    public string? NewBodyHash { get; set; }

    public bool CanRestore { get; set; }

    #endregion
}

/// <summary>
/// Represents a history search model
/// </summary>
public record HbHistorySearchModel : BaseSearchModel
{
    #region Ctor

    /// <summary>
    /// Both dropdown lists begin empty rather than null, so they can be appended to directly.
    /// </summary>
    public HbHistorySearchModel()
    {
        AvailableStores = [];
        AvailableTopics = [];
    }

    #endregion

    #region Properties

    /// <summary>
    /// The label uses the log screen's store resource key, not a history-specific key.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Log.Fields.Store")]
    public int StoreId { get; set; }

    public IList<SelectListItem> AvailableStores { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.History.Fields.Topic")]
    public int TopicId { get; set; }

    public IList<SelectListItem> AvailableTopics { get; set; }

    /// <summary>
    /// SearchText is nullable, so an unset filter stays null rather than becoming an empty string.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.HandlerbundLegalTexts.Log.Search.SearchText")]
    public string? SearchText { get; set; }

    #endregion
}

/// <summary>
/// Represents a page list model
/// </summary>
public record HbHistoryListModel : BasePagedListModel<HbHistoryModel>;
