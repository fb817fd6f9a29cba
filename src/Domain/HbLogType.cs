namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain;

/// <summary>
/// Represents the type of a log entry
/// </summary>
public enum HbLogType
{
    /// <summary>
    /// No member is 0, so a default-valued log type matches no name.
    /// </summary>
    Connection = 10,
    DocumentList = 20,
    TextTransfer = 30,
    TopicCreated = 40,
    Restore = 50,
    Task = 60
}
