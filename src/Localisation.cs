using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Translates UI strings through a table of tab-separated "key, translation" lines. A key with no
/// translation, or no table, gives the key back unchanged, "[X]" placeholders included.
/// </summary>
public class Localisation : MonoSingleton<Localisation>
{
    public TextAsset table;

    Dictionary<string, string> translations;

    public string GetLocalisedString(string key, string context)
    {
        if (!table)
        {
            return key;
        }
        if (translations == null)
        {
            translations = new Dictionary<string, string>();
            foreach (string line in table.text.Split('\n'))
            {
                string[] parts = line.TrimEnd('\r').Split('\t');
                if (parts.Length > 1)
                {
                    translations[parts[0]] = parts[1];
                }
            }
        }
        string translation;
        return translations.TryGetValue(key, out translation) ? translation : key;
    }
}
