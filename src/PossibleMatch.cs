using CustomUtils;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class PossibleMatch
{
    //Starting tile position
    public GridPos fromTile;

    //Final tile position
    public GridPos toTile;

    //Number of tiles that could participate in the match
    public int size;

    //List of tiles positions that need to be moved to cover the whole matching scenario
    public List<GridPos> fromTileMatchPositions;

    //List of tiles positions that need to be moved to cover the whole matching scenario
    public List<GridPos> toTileMatchPositions;

    //Board content that would be result in case the matching tiles are moved
    public Element[][] resultingBlockState;

    public PossibleMatch(GridPos fromTile, GridPos toTile, List<GridPos> fromTileMatchPositions, List<GridPos> toTileMatchPositions)
    {
        this.fromTile = fromTile;
        this.toTile = toTile;
        this.fromTileMatchPositions = fromTileMatchPositions;
        this.toTileMatchPositions = toTileMatchPositions;

        // Size counts only the two position lists, not fromTile or toTile themselves, so a plain
        // swap with empty lists has size zero.
        this.size = fromTileMatchPositions.Count + toTileMatchPositions.Count;
    }

    /// <summary>
    /// Extracts which suits comprise the fromTile matching positions.
    /// </summary>
    public HashSet<Element> FromTileSuits
    {
        get
        {
            HashSet<Element> suits = new HashSet<Element> ();
            // Any failure while reading the board, such as a position without a tile or block, is
            // swallowed and yields whatever suits were collected so far, possibly an empty set.
            try
            {
                // The anchor tile's suit is included only when it has at least one partner
                // position; otherwise the set stays empty.
                if (fromTileMatchPositions.Count > 0)
                {
                    //Add first element from this.fromTile
                    suits.Add (Board.Inst.Tiles.GetItem<Tile> (fromTile).CurrentBlock.element);

                    //Add elements from this.fromTileMatchPositions collection
                    foreach (GridPos pos in fromTileMatchPositions)
                        suits.Add (Board.Inst.Tiles.GetItem<Tile> (pos).CurrentBlock.element);
                }
            }
            catch
            {
            }
            return suits;
        }
    }

    /// <summary>
    /// Extracts which suits comprise the toTile matching positions.
    /// </summary>
    public HashSet<Element> ToTileSuits
    {
        get
        {
            HashSet<Element> suits = new HashSet<Element> ();
            try
            {
                if (toTileMatchPositions.Count > 0)
                {
                    //Add first element from this.toTile
                    suits.Add (Board.Inst.Tiles.GetItem<Tile> (toTile).CurrentBlock.element);

                    //Add elements from this.toTileMatchPositions collection
                    foreach (GridPos pos in toTileMatchPositions)
                        suits.Add (Board.Inst.Tiles.GetItem<Tile> (pos).CurrentBlock.element);
                }
            }
            catch
            {
            }
            return suits;
        }
    }

    /// <summary>
    /// Extracts all suits comprising the whole matching scenario.
    /// </summary>
    public HashSet<Element> Suits
    {
        get
        {
            // FromTileSuits builds a new set on every read, so the union below never alters shared
            // state.
            HashSet<Element> suits = FromTileSuits;

            suits.UnionWith (ToTileSuits);

            return suits;
        }
    }
}
