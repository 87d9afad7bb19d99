#if UNITY_EDITOR
/// <summary>
/// Editor-only development switches.
/// </summary>
public static class Dev
{
    /// <summary>
    /// When set, tutorials are never marked as shown, so they play every time.
    /// </summary>
    public static bool ShowTutorials;
}
#endif
