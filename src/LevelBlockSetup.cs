/*
 * Stores per-level blocker layouts: TrapSpec pairs a health value with a grid cell, and
 * LevelBlockSetup, which also runs in edit mode, lists blocker cells by type plus chain rows and
 * columns.
 */
using System.Collections.Generic;
using CustomUtils;
using UnityEngine;

[System.Serializable]
public struct TrapSpec
{
    public TrapSpec(int health, GridPos pos)
    {
        this.health = health;
        this.pos = pos;
    }
    /// <summary>
    /// Same result as the GridPos overload, built from row and column.
    /// </summary>
    public TrapSpec(int health, int row, int col)
    {
        this.health = health;
        this.pos = new GridPos(row, col);
    }
        
    public int health;
    public GridPos pos;
}

[ExecuteInEditMode]
public class LevelBlockSetup : MonoBehaviour
{
    public GridPos[] stoneTiles;
    public TrapSpec[] frozenTiles;
    public TrapSpec[] grassTiles;
    public TrapSpec[] urnTiles;
    public GridPos[] brambleTiles;
    public GridPos[] swampTiles;
    public int[] chainRows;
    public int[] chainCols;
    public GridPos[] lanternTiles; 
    public GridPos[] cloudTiles;
    
    public List<GridPos> navigationTiles;
}
