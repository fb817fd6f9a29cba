namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain;

/// <summary>
/// Represents the text mode of transferred documents
/// </summary>
public enum HbTextMode
{
    /// <summary>
    /// Default is 0, so an unset text mode reads as Default.
    /// </summary>
    Default = 0,
    Classes = 10
}
