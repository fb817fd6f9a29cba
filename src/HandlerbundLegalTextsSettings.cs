using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain;
using Nop.Core.Configuration;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts;

/// <summary>
/// Represents the plugin settings
/// </summary>
public class HandlerbundLegalTextsSettings : ISettings
{
    #region Connection

    /// <summary>Gets or sets a value indicating whether the texts of this scope are synchronized</summary>
    public bool Enabled { get; set; }

    /// <summary>Gets or sets the shop's access token of the Händlerbund interface</summary>
    public string AccessToken { get; set; }

    /// <summary>Gets or sets the API key of the Händlerbund interface</summary>
    public string ApiKey { get; set; }

    /// <summary>Gets or sets the URL of the Händlerbund interface</summary>
    public string ApiUrl { get; set; }

    #endregion

    #region Texts

    /// <summary>Gets or sets the text mode of the transferred documents</summary>
    public HbTextMode TextMode { get; set; }

    /// <summary>Gets or sets the storefront CSS of the classes text mode</summary>
    public string ClassesCss { get; set; }

    /// <summary>Gets or sets the language code of the topic's standard text</summary>
    public string PrimaryLanguageCode { get; set; }

    /// <summary>Gets or sets a value indicating whether replaced texts are kept in the history</summary>
    public bool CreateBackups { get; set; }

    /// <summary>Gets or sets the number of history versions kept per topic and language</summary>
    public int HistoryKeepVersions { get; set; }

    #endregion

    #region Log

    /// <summary>Gets or sets which events are written to the log</summary>
    public HbLogMode LogMode { get; set; }

    /// <summary>Gets or sets the days a log entry is kept; 0 keeps it</summary>
    public int LogRetentionDays { get; set; }

    /// <summary>Gets or sets a value indicating whether the debug log file is written</summary>
    public bool showDebugInfo { get; set; }

    #endregion

    #region License

    /// <summary>Gets or sets the serial number sent to the licence service</summary>
    public string SerialNumber { get; set; }

    #endregion
}
