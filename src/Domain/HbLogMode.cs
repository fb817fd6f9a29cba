namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain;

/// <summary>
/// Represents which events are written to the log
/// </summary>
public enum HbLogMode
{
    /// <summary>
    /// All is 0, so an unset mode logs every event.
    /// </summary>
    All = 0,
    ChangesAndErrors = 10,
    ErrorsOnly = 20
}
