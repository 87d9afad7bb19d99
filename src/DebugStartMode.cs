/// <summary>
/// Debug start options: normal start, skip to first level, or quick map.
/// </summary>
public enum DebugStartMode {
    Normal,
    SkipToFirstLevel,
    QuickMap
}
