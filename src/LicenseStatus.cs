namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts;

/// <summary>
/// Represents the license status of the plugin
/// </summary>
public enum LicenseStatus
{
    Unregistered = 0,
    Registered = 1,
    /// <summary>
    /// No member has value 2, so casting 2 gives an unnamed status.
    /// </summary>
    Expired = 3,
    BadProof = 4,
    BadSerialNumber = 5,
    Development = 6,
    ContactToSupport = 7,
    TrialExpired = 8
}
