using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Binds UI elements to keys: a field registers itself under its key, and UpdateUiElement pushes
/// a value to every field registered under that key. The last value per key is kept, so a field
/// that registers later shows it at once, and GetValue reads what the fields show.
/// </summary>
public abstract class UiHookup<TField, TElem, TValue> : MonoBehaviour
{
    static Dictionary<TField, List<UiHookup<TField, TElem, TValue>>> fields = new Dictionary<TField, List<UiHookup<TField, TElem, TValue>>>();
    static Dictionary<TField, TValue> values = new Dictionary<TField, TValue>();

    public abstract void UpdateField(TValue value);
    public abstract void HideField();
    public abstract void ShowField();

    public static void RegisterDisplayField(UiHookup<TField, TElem, TValue> field, TElem element, TField key)
    {
        List<UiHookup<TField, TElem, TValue>> list;
        if (!fields.TryGetValue(key, out list))
        {
            fields[key] = list = new List<UiHookup<TField, TElem, TValue>>();
        }
        if (list.Contains(field))
        {
            return;
        }
        list.Add(field);

        TValue value;
        if (values.TryGetValue(key, out value))
        {
            field.UpdateField(value);
        }
    }

    public static void UpdateUiElement(TField key, TValue value)
    {
        values[key] = value;
        ForEachField(key, field => field.UpdateField(value));
    }

    public static void HideUiElement(TField key)
    {
        ForEachField(key, field => field.HideField());
    }

    public static void ShowUiElement(TField key)
    {
        ForEachField(key, field => field.ShowField());
    }

    /// <summary>
    /// The last value pushed for the key, or the type's default when none was.
    /// </summary>
    public static TValue GetValue(TField key)
    {
        TValue value;
        values.TryGetValue(key, out value);
        return value;
    }

    static void ForEachField(TField key, Action<UiHookup<TField, TElem, TValue>> action)
    {
        List<UiHookup<TField, TElem, TValue>> list;
        if (!fields.TryGetValue(key, out list))
        {
            return;
        }
        // Fields are never unregistered, so the ones destroyed since are dropped here.
        list.RemoveAll(field => !field);
        foreach (var field in list.ToArray())
        {
            action(field);
        }
    }
}
