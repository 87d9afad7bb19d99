/// <summary>
/// Sections for the nav menu
/// </summary>
public enum NavMenuPanel
{
    /// <summary>
    /// Allies is 0, and reordering changes any stored or indexed panel value.
    /// </summary>
    Allies,
    Store,
    Map,
    Settings,
    More
}
