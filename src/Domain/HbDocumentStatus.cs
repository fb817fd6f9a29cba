namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain;

/// <summary>
/// Represents the synchronization status of a document
/// </summary>
public enum HbDocumentStatus
{
    /// <summary>
    /// New is 0, so an unset status field reads as New.
    /// </summary>
    New = 0,
    Ok = 10,
    Unchanged = 20,
    Error = 30,
    TopicMissing = 40,
    NotOffered = 50
}
