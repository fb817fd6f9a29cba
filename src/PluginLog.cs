namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts;

/// <summary>
/// Log information
/// </summary>
public static class PluginLog
{
    #region Constant

    /// <summary>
    /// Release version
    /// </summary>
    public const int ReleaseVersion = 100;

    #endregion

    #region Properties

    /// <summary>
    /// Get the system name
    /// </summary>
    public static string SystemName => "MelveVo.Plugin.Misc.HandlerbundLegalTexts";
    /// <summary>
    /// Get the system name
    /// </summary>
    public static string SystemName2 => "MelveVo-Plugin-Misc-HandlerbundLegalTexts";
    /// <summary>
    /// Get the system name
    /// </summary>
    public static string SystemName2All => "DormeFen.All.MelveVo.Plugin.Misc.HandlerbundLegalTexts";
    /// <summary>
    /// Get the system name
    /// </summary>
    public static string SystemName3 => "MelveVo.HandlerbundLegalTexts";
    /// <summary>
    /// Get the folder
    /// </summary>
    public static string Folder => "MelveVo-HandlerbundLegalTexts";
    /// <summary>
    /// Get the NopCommerce release date
    /// </summary>
    public static DateTime NopCommerceReleaseDate => new(2026, 10, 27);

    #endregion
}
