using System.Security;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Logger;

/// <summary>
/// Writes the plugin's debug log file (App_Data), one XML element per entry
/// </summary>
public class FNSLogger
{
    #region Fields

    /// <summary>One writer at a time, across all instances</summary>
    private static readonly SemaphoreSlim _lock = new(1, 1);

    private readonly bool _useUtcTime;

    #endregion

    #region Ctor

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="useUtcTime">Date the entries in UTC; otherwise in the server's local time</param>
    public FNSLogger(bool useUtcTime)
    {
        _useUtcTime = useUtcTime;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets the path of the log file
    /// </summary>
    public string GetLogFilePath() =>
        EngineContext.Current.Resolve<INopFileProvider>().MapPath($"~/App_Data/{PluginLog.Folder}.log.xml");

    /// <summary>
    /// Appends a dated entry to the log file
    /// </summary>
    /// <param name="message">Message</param>
    public async Task LogMessageAsync(string message)
    {
        var date = _useUtcTime ? DateTime.UtcNow.ToString("O") : DateTime.Now.ToString("O");
        var entry = $"<entry date=\"{date}\">{SecurityElement.Escape(message)}</entry>{Environment.NewLine}";
        var path = GetLogFilePath();

        await _lock.WaitAsync();
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            await File.AppendAllTextAsync(path, entry);
        }
        finally
        {
            _lock.Release();
        }
    }

    /// <summary>
    /// Gets the bytes of the log file, or null when there is no file
    /// </summary>
    public async Task<byte[]> ReadAllBytesAsync()
    {
        var path = GetLogFilePath();

        await _lock.WaitAsync();
        try
        {
            return File.Exists(path) ? await File.ReadAllBytesAsync(path) : null;
        }
        finally
        {
            _lock.Release();
        }
    }

    /// <summary>
    /// Empties the log file
    /// </summary>
    public void ClearLogFile()
    {
        var path = GetLogFilePath();

        _lock.Wait();
        try
        {
            if (File.Exists(path))
                File.WriteAllText(path, string.Empty);
        }
        finally
        {
            _lock.Release();
        }
    }

    #endregion
}
