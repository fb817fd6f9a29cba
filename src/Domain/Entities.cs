using Nop.Core;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Domain;

/// <summary>
/// Result of one import run which can be displayed by the admin UI.
/// </summary>
public class HbRunResult
{
    /// <summary>
    /// Gets or sets the number of checked language and topic-id combinations.
    /// </summary>
    public int Checked { get; set; }

    /// <summary>
    /// Gets or sets the number of updated language and topic-id combinations.
    /// </summary>
    public int Updated { get; set; }

    /// <summary>
    /// Gets or sets the number of already up-to-date language and topic-id combinations.
    /// </summary>
    public int Unchanged { get; set; }

    /// <summary>
    /// Gets or sets the number of failures.
    /// </summary>
    public int Failed { get; set; }

    /// <summary>
    /// Gets the error messages.
    /// </summary>
    public IList<string> Errors { get; } = new List<string>();

    /// <summary>
    /// Gets or sets a value indicating whether the run was skipped because another run was active.
    /// </summary>
    public bool IsBusy { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether there was nothing registered to check.
    /// </summary>
    public bool NothingToDo { get; set; }
}

/// <summary>
/// A Handlerbund document registered for checking and update.
/// </summary>
public class HbDocument : BaseEntity
{
    public int StoreId { get; set; }
    public string DocumentId { get; set; }
    public string DocumentName { get; set; }
    public int TopicId { get; set; }
    public bool Enabled { get; set; }
    public string AvailableLanguages { get; set; }
    public int StatusId { get; set; }
    public string LastMessage { get; set; }
    public DateTime? LastCheckedOnUtc { get; set; }
    public DateTime? LastChangedOnUtc { get; set; }
    public string LastTextHashes { get; set; }
    public int DisplayOrder { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public DateTime UpdatedOnUtc { get; set; }

    /// <summary>
    /// Gets or sets the persisted status.
    /// </summary>
    public HbDocumentStatus Status
    {
        get => (HbDocumentStatus)StatusId;
        set => StatusId = (int)value;
    }
}

/// <summary>
/// One archived text version of a topic for one language.
/// </summary>
public class HbHistory : BaseEntity
{
    public int StoreId { get; set; }
    public string DocumentId { get; set; }
    public string DocumentName { get; set; }
    public int TopicId { get; set; }
    public int LanguageId { get; set; }
    public string LanguageCode { get; set; }
    public string OldBody { get; set; }
    public string OldBodyHash { get; set; }
    public string NewBodyHash { get; set; }
    public int SourceId { get; set; }
    public DateTime CreatedOnUtc { get; set; }

    /// <summary>
    /// Gets or sets the run source.
    /// </summary>
    public HbRunSource Source
    {
        get => (HbRunSource)SourceId;
        set => SourceId = (int)value;
    }
}

/// <summary>
/// Basic import or delivery log entry surfaced to the store owner.
/// </summary>
public class HbLog : BaseEntity
{
    public int StoreId { get; set; }
    public int LogTypeId { get; set; }
    public int LogLevelId { get; set; }
    public int SourceId { get; set; }
    public string DocumentId { get; set; }
    public string DocumentName { get; set; }
    public string LanguageCode { get; set; }
    public int TopicId { get; set; }
    public string Message { get; set; }
    public string Details { get; set; }
    public DateTime CreatedOnUtc { get; set; }

    /// <summary>
    /// Gets or sets the log type.
    /// </summary>
    public HbLogType LogType
    {
        get => (HbLogType)LogTypeId;
        set => LogTypeId = (int)value;
    }

    /// <summary>
    /// Gets or sets the log level.
    /// </summary>
    public HbLogLevel LogLevel
    {
        get => (HbLogLevel)LogLevelId;
        set => LogLevelId = (int)value;
    }

    /// <summary>
    /// Gets or sets the log source.
    /// </summary>
    public HbRunSource Source
    {
        get => (HbRunSource)SourceId;
        set => SourceId = (int)value;
    }
}
