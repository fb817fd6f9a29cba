/*
 * Holds the admin view data for one document linked to a topic, including its identifiers, enabled
 * flag, topic choices, language matching, status display and check times.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Models;

public record HbDocumentModel : BaseNopEntityModel
{
    #region Ctor

    /// <summary>
    /// Starts the three list properties as empty collections, so a new model can be enumerated or
    /// appended to without null checks.
    /// </summary>
    public HbDocumentModel()
    {
        AvailableTopics = [];
        UnmatchedLanguages = [];
        Warnings = [];
    }

    #endregion

    #region Properties

    public bool Enabled { get; set; }

    public int TopicId { get; set; }

    public string? DocumentId { get; set; }

    public string? DocumentName { get; set; }

    public string? SuggestedSystemName { get; set; }

    public IList<SelectListItem> AvailableTopics { get; set; }

    public string? AvailableLanguages { get; set; }

    public IList<string> UnmatchedLanguages { get; set; }

    public int StatusId { get; set; }

    public string? Status { get; set; }

    public string? StatusCss { get; set; }

    public string? LastMessage { get; set; }

    public DateTime? LastCheckedOn { get; set; }

    public DateTime? LastChangedOn { get; set; }

    public IList<string> Warnings { get; set; }

    #endregion
}
