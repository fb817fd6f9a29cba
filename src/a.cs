/// <summary>
/// Stands where the first commit's build resolved its hidden strings (see Controllers/*.decompiled.cs).
/// The strings are not decoded here: <see cref="auo"/> returns its first argument unchanged.
/// </summary>
internal static class a
{
    /// <summary>Returns <paramref name="s"/> unchanged; no hidden string is decoded.</summary>
    internal static string auo(string s, int n) => s;
}
