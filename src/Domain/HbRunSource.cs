namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain;

/// <summary>
/// Represents what started a run
/// </summary>
public enum HbRunSource
{
    /// <summary>
    /// No member is 0, so a default-valued source matches no name.
    /// </summary>
    Manual = 10,
    Task = 20
}
