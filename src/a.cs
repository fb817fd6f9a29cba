/// <summary>
/// Stands where the build resolved the code's hidden strings (see the log and history controllers).
/// The strings are not decoded here: <see cref="auo"/> returns its first argument unchanged.
/// </summary>
internal static class a
{
    /// <summary>Returns <paramref name="s"/> unchanged; no hidden string is decoded.</summary>
    internal static string auo(string s, int n) => s;
}
