/*
 * Extension helpers that read currency and element properties from the Game singleton, map enums
 * to other enums, average tile positions and flatten strings.
 */
using UnityEngine;
using System.Collections.Generic;
using CustomUtils;

public static class JalrovexUtils
{
    public static CurrencyProperties Properties(this Currency c)
    {
        return MonoSingleton<Game>.Inst.GetCurrencyProperties(c);
    }

    public static ElementProperties Properties(this Element e)
    {
        return MonoSingleton<Game>.Inst.GetElementProperties(e);
    }

    /// <summary>
    /// Only Nature, Fire, Moon, Sun and Water count; Teal, Orange, Any or Attack give false.
    /// </summary>
    public static bool IsElement(this Element e)
    {
        return e == Element.Nature || e == Element.Fire || e == Element.Moon || e == Element.Sun || e == Element.Water;
    }

    /// <summary>
    /// Averages the tiles' world positions, so the list must hold at least one tile.
    /// </summary>
    public static Vector3 AveragePosition(this List<Tile> l)
    {
        Vector3 center = Vector3.zero;
        for (int i = 0; i < l.Count; i++)
        {
            center += l[i].RT.position;
        }
        return center / l.Count;
    }

    /// <summary>
    /// The mean row goes into x and the mean column into y, and both are truncated before indexing
    /// Tiles[y][x]. Example: (row 1, col 2) and (row 2, col 3) average to (1.5, 2.5), which selects
    /// Tiles[2][1].
    /// </summary>
    public static Tile AveragePositionTile(this List<Tile> l)
    {
        Vector2 center = Vector3.zero;
        for (int i = 0; i < l.Count; i++)
        {
            center += new Vector2(l[i].row, l[i].col);
        }
        center /= l.Count;
        return MonoSingleton<Board>.Inst.Tiles[(int)center.y][(int)center.x];
    }

    public static UpsightJalrovex.ResourceType ToUpsightCurrency(this Currency c)
    {
        switch (c)
        {
            // Coins and any unlisted currency map to Coins.
            case Currency.Coins: default:
                return global::UpsightJalrovex.ResourceType.Coins;
            case Currency.Gems:
                return global::UpsightJalrovex.ResourceType.Gems;
            case Currency.Paper:
                return global::UpsightJalrovex.ResourceType.Paper;
        }
    }

    public static string LocConvert(this string s)
    {
        // Uppercases, turns newlines, tabs and quotes into spaces, then strips every space.
        // Example: "Hi\nthere" becomes "HITHERE".
        return s.ToUpper().Replace("\n", " ").Replace("\t", " ").Replace("\"", " ").Replace(" ", string.Empty);
    }

    public static bool Contains(this GridPos[] gps, GridPos gp)
    {
        for (int i = 0; i < gps.Length; i++)
		{
            // Matches on the r and c fields only.
            if (gps[i].r == gp.r && gps[i].c == gp.c)
                return true;
		}
        return false;
    }

    public static Element ToElement(this BlockToMatch b)
    {
        switch (b.targetBlock)
        {
            // Earth and any unlisted target map to Nature.
            case TargetBlock.Earth: default:
                return Element.Nature;
            case TargetBlock.Fire:
                return Element.Fire;
            case TargetBlock.Moon:
                return Element.Moon;
            case TargetBlock.Sun:
                return Element.Sun;
            case TargetBlock.Water:
                return Element.Water;
            case TargetBlock.Teal:
                return Element.Teal;
            case TargetBlock.Orange:
                return Element.Orange;
        }
    }
}
