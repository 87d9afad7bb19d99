using System.Collections.Generic;

/// <summary>
/// Names met while loading the game data, collected for the translation table.
/// </summary>
public static class LocalisationStrings
{
    public static List<string> list;
}
