/// <summary>
/// Versioning categories Design, Art and MainBundles, numbered 0 to 2.
/// </summary>
public enum VersioningFields
{
    Design,
    Art,
    MainBundles
}
