namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain;

/// <summary>
/// Represents the level of a log entry
/// </summary>
public enum HbLogLevel
{
    /// <summary>
    /// No member is 0, so a default-valued level matches no name.
    /// </summary>
    Success = 10,
    Info = 20,
    Warning = 30,
    Error = 40
}
