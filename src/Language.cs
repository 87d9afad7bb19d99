/// <summary>
/// This enumerator should follow the existing iOS / Android specification for what the language ID codes are
/// </summary>
public enum Language
{
    /// <summary>
    /// ENGLISH is 0, and inserting a language renumbers every later one.
    /// </summary>
    ENGLISH,
    FRENCH,
    ITALIAN,
    GERMAN,
    SPANISH,
    SIMPLIFIED_CHINESE,
    TRADITIONAL_CHINESE,
    JAPANESE,
    KOREAN,
    BRAZILIAN_PORTUGUESE,
    PORTUGUESE,
    RUSSIAN,
    THAI,
    INDONESIAN
}
