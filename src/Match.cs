/*
 * Records one match of blocks: its direction, tiles, size and special shape, a suit taken from the
 * first tile whose block element isn't Any, and a randomly picked tile for spawning a special
 * block. The constructor does all setup and flags the picked block.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the relevant data for a match of blocks
/// </summary>
[System.Serializable]
public class Match
{
    public Direction direction;
    public List<Tile> tiles;
    public SpecialType specialType;
    public Element suit;
    public Tile backupSpecialTileSpawn;

    public Match(Direction direction, List<Tile> tiles, int size)
    {
        this.direction = direction;
        this.tiles = tiles;
        this.size = size;

        specialType = SpecialType.None;

        // Suit stays Any when every block in the match is Any.
        suit = Element.Any;
        for (int i = 0; i < tiles.Count; i++)
        {
            if (tiles[i].CurrentBlock.element != Element.Any)
            {
                suit = tiles[i].CurrentBlock.element;
                break;
            }
        }

        int itr = 0;
        // Picks random tiles until one holds a non-Any block without a trap blocker; if the
        // attempt limit runs out, the last pick is kept anyway. Tiles must be non-empty.
        while (itr < Simulator.Inst.maxRandomAttempts)
        {
            backupSpecialTileSpawn = tiles[Random.Range(0, tiles.Count)];
            bool validTile = true;
            if (backupSpecialTileSpawn.CurrentBlock.element == Element.Any) validTile = false;
            if (backupSpecialTileSpawn.CurrentBlock.CurrentTrapBlocker) validTile = false;

            if (validTile)
                break;

            itr++;
        }

        backupSpecialTileSpawn.CurrentBlock.RandomBlockInMatch = true;
    }

    public enum SpecialType
    {
        None,
        TMatch,
        LMatch
    }

    public int size { get; set; }

    public BlockType Type
    {
        get
        {
            // Returns the first type that is neither Regular nor Egg, so tiles of Regular, Egg and
            // a third type yield that third type.
            for (int i = 0; i < tiles.Count; i++)
            {
                if (tiles[i].CurrentBlock.type != BlockType.Regular && tiles[i].CurrentBlock.type != BlockType.Egg) {
                    return tiles[i].CurrentBlock.type;
                }
            }
            return BlockType.Regular;
        }
    }

    public Vector3 CenterPosition
    {
        get;
        set;
    }
}
