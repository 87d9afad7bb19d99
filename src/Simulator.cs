/*
 * Keeps a grid of Element values that mirrors the board and uses it to find swaps that would form
 * a line and to generate refill layouts. GetPossibleMatches tries every horizontal and vertical
 * neighbour pair: it swaps the pair in the grid, asks CheckMatchesForTile which run each moved
 * element would join, then swaps back. RevisePossibleMatches then drops candidates blocked by trap
 * blockers, read either from the live tiles or from the level's blocker lists. CrunchBlockSet
 * rerolls weighted random elements until BlockSetHasMatches finds no finished line and
 * BlockSetHasPossibleMatches finds a swap. Fields such as fullTileAbove, t, the position lists,
 * mainSwapPositions and allSwapPositions are scratch state that each call overwrites, so read
 * results before the next call.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using CustomUtils;
using System;

public class Simulator : MonoSingleton<Simulator>
{
    /// <summary>
    /// Caps the retry loops in CrunchBlockSet (unless Board.InitialDrop is set), GetCascadeBlockSet
    /// and GetRandomOrigamiBlockPosition. In the tutorial recolouring it also marks when picks
    /// widen from run end cells to every run cell.
    /// </summary>
    public int maxRandomAttempts;

    public bool gizmos;

    /// <summary>
    /// Colours each candidate's line in OnDrawGizmos, sampled from 0 for the first candidate to 1
    /// for the last.
    /// </summary>
    public Gradient gizmoGradient;

    /// <summary>
    /// Result of the last UpdatePossibleMatches or RevisePossibleMatches call; OnDrawGizmos reads
    /// it.
    /// </summary>
    public List<PossibleMatch> possibleMatches;

    /// <summary>
    /// Cached board elements indexed [row][col]. Allocated on the first SetBlock, read by
    /// UpdatePossibleMatches and written in place by GetRandomOrigamiBlockPosition.
    /// </summary>
    private Element[][] blocks;

    /// <summary>
    /// Out value of FindFullTileAboveInCache, valid only right after it returns true.
    /// </summary>
    private GridPos fullTileAbove;

    /// <summary>
    /// CheckMatchesForTile reallocates the four directional lists and possibleMatchPositions on
    /// each call. CheckPossibleMatch keeps its two results in the FromTile and ToTile fields until
    /// the next pair.
    /// </summary>
    private List<GridPos> matchPositions, possibleMatchPositions, possibleMatchPositionsRight, possibleMatchPositionsLeft, possibleMatchPositionsUp, possibleMatchPositionsDown, possibleMatchPositionsFromTile, possibleMatchPositionsToTile, newBlockPositions;

    private Tile t, t1, t2;

    /// <summary>
    /// Layout from the most recent CrunchBlockSet, which HasMatches re-tests; null until that runs.
    /// </summary>
    private Element[][] newBlocks;

    /// <summary>
    /// Filled by BlockSetHasMatches: the first list holds the last cell of each line found, the
    /// second holds every cell of each line.
    /// </summary>
    private List<GridPos> mainSwapPositions, allSwapPositions;

    private List<List<int>> combos;

    public void Awake()
    {
        matchPositions = new List<GridPos>();
    }

    public void SetBlock(int row, int col, Element type)
    {
        // Rows and columns are read from Settings only on the first call; later size changes there
        // do not resize the grid.
        if (blocks == null)
        {
            blocks = new Element[Settings.Inst.rows][];
            for (int i = 0; i < Settings.Inst.rows; i++)
                blocks[i] = new Element[Settings.Inst.cols];
        }

        blocks[row][col] = type;
    }

    public void UpdatePossibleMatches()
    {
        possibleMatches = GetPossibleMatches(blocks);
        // Passing Board.InitialDrop makes the revision test the level's blocker lists instead of
        // the blocks on the tiles.
        possibleMatches = RevisePossibleMatches(possibleMatches, Board.InitialDrop);
    }

    /// <summary>
    /// Re-filters the stored candidates against the live tiles without rescanning the grid, so
    /// candidates can only be removed here, never added.
    /// </summary>
    public void RevisePossibleMatches()
    {
        possibleMatches = RevisePossibleMatches(possibleMatches, false);
    }

    /// <summary>
    /// Returns a filtered copy and leaves the argument list unchanged. Three passes run back to
    /// front so RemoveAt does not shift entries still to be visited: first the cells in
    /// toTileMatchPositions, then those in fromTileMatchPositions, then the two swapped cells.
    /// </summary>
    public List<PossibleMatch> RevisePossibleMatches(List<PossibleMatch> possMatches, bool checkAgainstLevelBlockers = false)
    {
        var r = new List<PossibleMatch>(possMatches);

        for (int i = r.Count - 1; i >= 0; i--)
            for (int j = 0; j < r[i].toTileMatchPositions.Count; j++)
            {
                t = Board.Inst.Tiles.GetItem(r[i].toTileMatchPositions[j]);

                // With level blockers, a run cell on a matchable blocker (such as grass at health
                // 1) is allowed. On the live board, CheckIfTrapped also rejects an empty tile.
                if (checkAgainstLevelBlockers ? CheckIfInitiallyTrapped(r[i].toTileMatchPositions[j], true) : CheckIfTrapped(t))
                {
                    r.RemoveAt(i);
                    // Leaves the inner loop at once, because r[i] is gone and its index now points
                    // at another entry or past the end.
                    break;
                }
            }
        for (int i = r.Count - 1; i >= 0; i--)
            for (int j = 0; j < r[i].fromTileMatchPositions.Count; j++)
            {
                t = Board.Inst.Tiles.GetItem(r[i].fromTileMatchPositions[j]);
                if (checkAgainstLevelBlockers ? CheckIfInitiallyTrapped(r[i].fromTileMatchPositions[j], true) : CheckIfTrapped(t))
                {
                    r.RemoveAt(i);
                    break;
                }
            }

        for (int i = r.Count - 1; i >= 0; i--)
        {
            if (checkAgainstLevelBlockers)
            {
                // Here unlessMatchable is false, so a swapped cell on any listed blocker,
                // matchable or not, removes the candidate.
                if (CheckIfInitiallyTrapped(r[i].fromTile) || CheckIfInitiallyTrapped(r[i].toTile))
                {
                    r.RemoveAt(i);
                    // Skips the live-board test, which would otherwise read r[i] after it was
                    // removed.
                    continue;
                }
            }

            // Runs only when both tiles hold blocks: a trap blocker or Stone on either side
            // removes the candidate. If either tile is empty, this test is skipped and the
            // candidate stays.
            if (Board.Inst.Tiles.GetItem(r[i].fromTile).CurrentBlock)
                if (Board.Inst.Tiles.GetItem(r[i].toTile).CurrentBlock)
                    if (Board.Inst.Tiles.GetItem(r[i].fromTile).CurrentBlock.CurrentTrapBlocker ||
                        Board.Inst.Tiles.GetItem(r[i].toTile).CurrentBlock.CurrentTrapBlocker ||
                        Board.Inst.Tiles.GetItem(r[i].fromTile).CurrentBlock.type == BlockType.Stone ||
                        Board.Inst.Tiles.GetItem(r[i].toTile).CurrentBlock.type == BlockType.Stone)
                        r.RemoveAt(i);
        }

        return r;
    }

    /// <summary>
    /// Reads the level's starting blocker lists rather than the board. Frozen, urn and stone cells
    /// are always trapped. Grass is trapped unless unlessMatchable is set and its health is 1 or
    /// less. Bramble, swamp, lantern and navigation cells are trapped only when unlessMatchable is
    /// false. Example: grass at health 1 gives false with unlessMatchable and true without it.
    /// </summary>
    private bool CheckIfInitiallyTrapped(GridPos gp, bool unlessMatchable = false)
    {
        var lbs = Levels.Inst.CurrentLevel.levelBlockers;

        // Lists are checked in order and the first entry at gp decides, so a cell in both
        // frozenTiles and grassTiles counts as frozen.
        if (lbs.frozenTiles != null)
            foreach (var ts in lbs.frozenTiles)
                if (ts.pos == gp)
                    return true;

        if (lbs.grassTiles != null)
            foreach (var ts in lbs.grassTiles)
                if (ts.pos == gp)
                    return !unlessMatchable || ts.health > 1;

        if (lbs.urnTiles != null)
            foreach (var ts in lbs.urnTiles)
                if (ts.pos == gp)
                    return true;

        return (lbs.stoneTiles != null && lbs.stoneTiles.Contains(gp)) ||
               (lbs.brambleTiles != null && lbs.brambleTiles.Contains(gp) && !unlessMatchable) ||
               (lbs.swampTiles != null && lbs.swampTiles.Contains(gp) && !unlessMatchable) ||
               (lbs.lanternTiles != null && lbs.lanternTiles.Contains(gp) && !unlessMatchable) ||
               (lbs.navigationTiles != null && lbs.navigationTiles.Contains(gp) && !unlessMatchable);
    }

    /// <summary>
    /// Judges a live tile. No block counts as trapped, and a block without a trap blocker does not.
    /// A blocker traps unless it is bramble, swamp, lantern, navigation, cloud, or grass at exactly
    /// health 1.
    /// </summary>
    private bool CheckIfTrapped(Tile tile)
    {
        if (!tile.CurrentBlock)
            return true;

        if (!tile.CurrentBlock.CurrentTrapBlocker)
            return false;

        var type = tile.CurrentBlock.CurrentTrapBlocker.type;

        return !(type == TrapBlocker.Type.Bramble ||
            type == TrapBlocker.Type.Swamp ||
            type == TrapBlocker.Type.Lantern ||
            type == TrapBlocker.Type.Navigation ||
            type == TrapBlocker.Type.Cloud ||
            (type == TrapBlocker.Type.Grass && tile.CurrentBlock.CurrentTrapBlocker.Health == 1));
    }

    /// <summary>
    /// Visits each unordered neighbour pair once: rows*(cols-1) horizontal pairs, then
    /// cols*(rows-1) vertical ones, 12 in all on a 3x3 grid. All swaps happen in c, the MakeCopy
    /// result.
    /// </summary>
    public List<PossibleMatch> GetPossibleMatches(Element[][] blockState)
    {
        var r = new List<PossibleMatch>();

        var c = blockState.MakeCopy();
        for (int i = 0; i < Settings.Inst.rows; i++) for (int j = 1; j < Settings.Inst.cols; j++)
                CheckPossibleMatch(new GridPos(i, j - 1), new GridPos(i, j), r, c); //Row stuff
        for (int i = 0; i < Settings.Inst.cols; i++) for (int j = 1; j < Settings.Inst.rows; j++)
                CheckPossibleMatch(new GridPos(j - 1, i), new GridPos(j, i), r, c); //Col stuff

        return r;
    }

    public void CheckPossibleMatch(GridPos fromTile, GridPos toTile, List<PossibleMatch> possibleMatches, Element[][] blockState)
    {
        // Pairs where either tile's block carries any trap blocker are not tried; a tile without a
        // block passes this test.
        if (!IsTrap(Board.Inst.Tiles.GetItem(fromTile)) && !IsTrap(Board.Inst.Tiles.GetItem(toTile)))
        {
            // After this swap the fromTile element sits at toTile, so the run found at toTile is
            // the one the fromTile element would join, and vice versa.
            SwapBlocksInCache(fromTile, toTile, blockState);

            possibleMatchPositionsFromTile = CheckMatchesForTile(toTile, blockState);
            possibleMatchPositionsToTile = CheckMatchesForTile(fromTile, blockState);

            // Swapping back restores blockState, which every later pair relies on; without it,
            // each test would see the previous swap.
            SwapBlocksInCache(fromTile, toTile, blockState);

            // The returned lists exclude the moved cell, so one fewer cell is needed. With
            // minTilesForMatch 3, two matching neighbours plus the moved element make a line.
            if (possibleMatchPositionsFromTile.Count >= Settings.Inst.minTilesForMatch - 1 ||
                possibleMatchPositionsToTile.Count >= Settings.Inst.minTilesForMatch - 1)
                possibleMatches.Add(new PossibleMatch(fromTile, toTile, possibleMatchPositionsFromTile, possibleMatchPositionsToTile));
        }
    }

    public void SwapBlocksInCache(GridPos fromTile, GridPos toTile, Element[][] blockState)
    {
        var oldElement = blockState.GetItem(fromTile);

        blockState.SetItem(fromTile, blockState.GetItem(toTile));
        blockState.SetItem(toTile, oldElement);
    }

    /// <summary>
    /// Collects the cells that would line up with the element at pos. Each axis is walked outward
    /// in both directions while IsMatchable accepts the next cell against the cell one step nearer
    /// pos. A side joins the result when it alone has two or more cells, or when both sides
    /// together have at least two and pos is not Element.Any.
    /// </summary>
    private List<GridPos> CheckMatchesForTile(GridPos pos, Element[][] blockState)
    {
        possibleMatchPositions = new List<GridPos>();

        possibleMatchPositionsLeft = new List<GridPos>();
        possibleMatchPositionsRight = new List<GridPos>();
        possibleMatchPositionsUp = new List<GridPos>();
        possibleMatchPositionsDown = new List<GridPos>();

        const int offset = 1;

        // An Any at pos bridges the two sides only when their first cells hold the same element.
        // Red, Any, Red adds both sides; Red, Any, Blue adds nothing on that axis.
        var isAny = blockState.GetItem(pos) == Element.Any;

        for (int i = pos.c + offset; i < Settings.Inst.cols && IsMatchable(blockState, new GridPos(pos.r, i), new Vector2(-1, 0)); i++)
            possibleMatchPositionsRight.Add(new GridPos(pos.r, i));

        for (int i = pos.c - offset; i >= 0 && IsMatchable(blockState, new GridPos(pos.r, i), new Vector2(+1, 0)); i--)
            possibleMatchPositionsLeft.Add(new GridPos(pos.r, i));

        if (possibleMatchPositionsRight.Count > 1 || (isAny && possibleMatchPositionsRight.Count == 1 && possibleMatchPositionsLeft.Count > 0 && blockState.GetItem(possibleMatchPositionsRight[0]) == blockState.GetItem(possibleMatchPositionsLeft[0])))
            possibleMatchPositions.UnionWith(possibleMatchPositionsRight);

        if (possibleMatchPositionsLeft.Count > 1 || (isAny && possibleMatchPositionsLeft.Count == 1 && possibleMatchPositionsRight.Count > 0 && blockState.GetItem(possibleMatchPositionsRight[0]) == blockState.GetItem(possibleMatchPositionsLeft[0])))
            possibleMatchPositions.UnionWith(possibleMatchPositionsLeft);

        // For a plain element the two sides combine: Red at pos with one Red on the left and one
        // on the right gives 1 + 1 = 2, and both cells are added.
        if (possibleMatchPositionsRight.Count + possibleMatchPositionsLeft.Count >= 2 && !isAny)
        {
            possibleMatchPositions.UnionWith(possibleMatchPositionsRight);
            possibleMatchPositions.UnionWith(possibleMatchPositionsLeft);
        }

        //**************//

        for (int i = pos.r + offset; i < Settings.Inst.rows && IsMatchable(blockState, new GridPos(i, pos.c), new Vector2(0, -1)); i++)
            possibleMatchPositionsUp.Add(new GridPos(i, pos.c));

        // Mirrors the horizontal pass along the column: the Up list collects cells at increasing
        // row indices and this loop collects decreasing ones, each compared with the cell one step
        // nearer pos.
        for (int i = pos.r - offset; i >= 0 && IsMatchable(blockState, new GridPos(i, pos.c), new Vector2(0, +1)); i--)
            possibleMatchPositionsDown.Add(new GridPos(i, pos.c));

        if (possibleMatchPositionsUp.Count > 1 || (isAny && possibleMatchPositionsUp.Count == 1 && possibleMatchPositionsDown.Count > 0 && blockState.GetItem(possibleMatchPositionsUp[0]) == blockState.GetItem(possibleMatchPositionsDown[0])))
            possibleMatchPositions.UnionWith(possibleMatchPositionsUp);

        if (possibleMatchPositionsDown.Count > 1 || (isAny && possibleMatchPositionsDown.Count == 1 && possibleMatchPositionsUp.Count > 0 && blockState.GetItem(possibleMatchPositionsUp[0]) == blockState.GetItem(possibleMatchPositionsDown[0])))
            possibleMatchPositions.UnionWith(possibleMatchPositionsDown);

        if (possibleMatchPositionsUp.Count + possibleMatchPositionsDown.Count >= 2 && !isAny)
        {
            possibleMatchPositions.UnionWith(possibleMatchPositionsUp);
            possibleMatchPositions.UnionWith(possibleMatchPositionsDown);
        }

        return possibleMatchPositions;
    }

    /// <summary>
    /// Treats Element.Any as matching every element.
    /// </summary>
    private bool CanBlocksMatch(Element[][] blockState, GridPos a, GridPos b)
    {
        var X = blockState.GetItem(a);
        var Y = blockState.GetItem(b);

        return X == Y || X == Element.Any || Y == Element.Any;
    }

    /// <summary>
    /// True only when the tile holds a block that carries a trap blocker of any type.
    /// </summary>
    private bool IsTrap(Tile tile)
    {
        return tile.CurrentBlock && tile.CurrentBlock.CurrentTrapBlocker;
    }

    private bool IsMatchableTrap(GridPos g)
    {
        return IsMatchableTrap(Board.Inst.Tiles.GetItem(g));
    }

    /// <summary>
    /// During Board.InitialDrop the level's blocker lists decide, with matchable blockers allowed.
    /// Otherwise an empty tile or a block without a blocker is matchable. A blocker is matchable
    /// only if it is bramble, swamp, lantern, navigation, or grass at health 1 or less.
    /// </summary>
    private bool IsMatchableTrap(Tile tile)
    {
        if (Board.InitialDrop)
            return !CheckIfInitiallyTrapped(new GridPos(tile.row, tile.col), true);

        if (!tile.CurrentBlock)
            return true;

        var trapBlocker = tile.CurrentBlock.CurrentTrapBlocker;

        if (!trapBlocker)
            return true;

        return
            trapBlocker.type == TrapBlocker.Type.Bramble ||
            trapBlocker.type == TrapBlocker.Type.Swamp ||
            (trapBlocker.type == TrapBlocker.Type.Grass && trapBlocker.Health <= 1) ||
            trapBlocker.type == TrapBlocker.Type.Lantern ||
            trapBlocker.type == TrapBlocker.Type.Navigation;
    }

    /// <summary>
    /// backDir points from pos back toward the starting cell, so pos + backDir is the cell already
    /// accepted; both it and pos must sit on matchable tiles.
    /// </summary>
    private bool IsMatchable(Element[][] blockState, GridPos pos, Vector2 backDir)
    {
        return MatchContinued(blockState, pos, backDir) && IsMatchableTrap(pos) && IsMatchableTrap(pos + backDir);
    }

    /// <summary>
    /// Continues a run when this cell equals the previous one or is Any, when the previous cell is
    /// Any at the grid edge, or when the previous is Any and the cell two steps back equals this
    /// one. Example: in Red, Any, Red the third Red continues through the Any.
    /// </summary>
    private bool MatchContinued(Element[][] blockState, GridPos pos, Vector2 backDir)
    {
        var itemA = blockState.GetItem(pos);
        var itemB = blockState.GetItem(pos + backDir);

        var worked = true;
        var itemC = Element.Empty;
        var gridPos = pos + backDir * 2;

        // If reading the cell two steps back throws IndexOutOfRangeException, worked becomes false
        // and the final clause cannot pass.
        try { itemC = blockState.GetItem(gridPos); }
        catch (IndexOutOfRangeException) { worked = false; }

        return itemA == itemB || (itemB == Element.Any && EdgeHit(pos, backDir)) || itemA == Element.Any || (itemB == Element.Any && worked && itemC == itemA);
    }

    /// <summary>
    /// True when the previous cell lies on the border in the backDir direction, where no further
    /// cell exists to bridge through an Any.
    /// </summary>
    private bool EdgeHit(GridPos pos, Vector2 backDir)
    {
        var p = pos + backDir;

        return (backDir.x < 0 && p.X == 0) || (backDir.x > 0 && p.X == Settings.Inst.cols - 1) || (backDir.y < 0 && p.Y == 0) || (backDir.y > 0 && p.Y == Settings.Inst.rows - 1);
    }

    /// <summary>
    /// Moves elements toward higher row indices in place and returns the same array. Scanning from
    /// the last row up, each empty cell takes the nearest element above it in its column. Example:
    /// a column A, Empty, B, Empty (rows 0 to 3) becomes Empty, Empty, A, B, as row 3 takes B and
    /// then row 2 takes A.
    /// </summary>
    public Element[][] DropBlocksInCache(Element[][] blockSet)
    {
        for (int i = Settings.Inst.rows - 1; i >= 0; i--)
            for (int j = Settings.Inst.cols - 1; j >= 0; j--)
                if (blockSet[i][j] == Element.Empty && FindFullTileAboveInCache(i, j, blockSet))
                {
                    blockSet[i][j] = blockSet.GetItem(fullTileAbove);
                    // Clearing the source leaves a gap that rows later in the scan, at lower
                    // indices, fill in turn.
                    blockSet[fullTileAbove.r][fullTileAbove.c] = Element.Empty;
                }

        return blockSet;
    }

    /// <summary>
    /// Returns the found cell through fullTileAbove rather than as a return value.
    /// </summary>
    private bool FindFullTileAboveInCache(int row, int col, Element[][] blockState)
    {
        for (int i = row - 1; i >= 0; i--)
            if (blockState[i][col] != Element.Empty)
            {
                fullTileAbove = new GridPos(i, col);
                return true;
            }

        return false;
    }

    public Element[][] GetCrunchedBlockSet(List<GridPos> navigationTiles = null, Element[][] specifiedBlocks = null)
    {
        return CrunchBlockSet(navigationTiles, specifiedBlocks);
    }

    /// <summary>
    /// Always revises against the level's blocker lists, whatever Board.InitialDrop is.
    /// </summary>
    public bool BlockSetHasPossibleMatches(Element[][] newBlocks)
    {
        var matches = GetPossibleMatches(newBlocks);
        matches = RevisePossibleMatches(matches, true);

        return matches.Count > 0;
    }

    /// <summary>
    /// Builds a full layout, rebuilding the whole grid on each attempt. A cell keeps the board
    /// block's element unless that block is Any or Board.Wiping is set. Otherwise it becomes Sun on
    /// a navigation tile, then takes a non-Empty specifiedBlocks entry, and failing those gets a
    /// weighted random element.
    /// </summary>
    public Element[][] CrunchBlockSet(List<GridPos> navigationTiles = null, Element[][] specifiedBlocks = null)
    {
        var hasNavigationTiles = navigationTiles != null;
        var hasSpecifiedBlocks = specifiedBlocks != null;

        newBlockPositions = new List<GridPos>();

        // Only logs errors; generation goes ahead even with bad chances.
        CheckElementChances();

        int watchdog = 0;
        bool matchChecker;

        do
        {
            newBlocks = new Element[Settings.Inst.rows][];

            for (int i = 0; i < Settings.Inst.rows; i++)
            {
                newBlocks[i] = new Element[Settings.Inst.cols];

                for (int j = 0; j < Settings.Inst.cols; j++)
                {
                    if (Board.Inst.Tiles[i][j].CurrentBlock && !Board.Wiping && Board.Inst.Tiles[i][j].CurrentBlock.element != Element.Any)
                        newBlocks[i][j] = Board.Inst.Tiles[i][j].CurrentBlock.element;
                    else if (hasNavigationTiles && navigationTiles.Contains(new GridPos(i, j)))
                        newBlocks[i][j] = Element.Sun;
                    else if (hasSpecifiedBlocks && specifiedBlocks[i][j] != Element.Empty)
                        newBlocks[i][j] = specifiedBlocks[i][j];
                    else
                    {
                        newBlocks[i][j] = GetRandomElement();
                        newBlockPositions.Add(new GridPos(i, j));
                    }
                }
            }

            // Counts attempts. The cap is ignored during Board.InitialDrop, which retries until a
            // layout passes.
            watchdog++;
            // Retries while a finished line already exists or no valid swap does.
            // BlockSetHasMatches runs first, so mainSwapPositions describes the final layout when
            // the loop stops.
            matchChecker = BlockSetHasMatches(newBlocks) || !BlockSetHasPossibleMatches(newBlocks);
        }
        while (matchChecker && (watchdog < maxRandomAttempts || Board.InitialDrop));

        // Before the tutorial is finished, a layout that still has lines is repaired by
        // recolouring. If the capped loop stopped with no lines but also no swap,
        // mainSwapPositions is empty and this block is skipped.
        if (!NUF.Inst.TutorialFinished && mainSwapPositions.Count > 0)
        {
            var recolouredCells = new Dictionary<GridPos, Element>();

            // Snapshots of the pools. The while test below refills mainSwapPositions and
            // allSwapPositions each time, but picks keep coming from these copies.
            var ls = new List<GridPos>(mainSwapPositions);
            var ls2 = new List<GridPos>(allSwapPositions);

            watchdog = 0;
            // This loop has no attempt cap; it ends only when the layout has no line and at least
            // one swap.
            while (BlockSetHasMatches(newBlocks) || !BlockSetHasPossibleMatches(newBlocks))
            {
                // The first maxRandomAttempts picks come from run end cells, later ones from any
                // cell of the original runs.
                var cp = (watchdog < maxRandomAttempts ? ls : ls2).GetRandom();
                var el = Levels.Inst.CurrentSegment.elementChances.GetRandom().element;

                // Only the last element written to a cell is kept, matching newBlocks.
                if (recolouredCells.ContainsKey(cp))
                    recolouredCells[cp] = el;
                else
                    recolouredCells.Add(cp, el);

                newBlocks[cp.r][cp.c] = el;
                watchdog++;
            }

            foreach (var key in recolouredCells.Keys)
                Debug.Log("Swapping " + key + " to " + recolouredCells[key]);

            // Brings the board in line with newBlocks. Each recoloured cell gets a new block from
            // that element's prefab, or has its current block swapped for it, and the tile link is
            // restored.
            foreach (var key in recolouredCells.Keys)
            {
                var tile = Board.Inst.Tiles[key.r][key.c];
                try
                {
                    if (!tile.CurrentBlock)
                        tile.CurrentBlock = UI.Inst.blockHolder.Instantiate(Board.Inst.blockObjects[(int)recolouredCells[key]].regular, tile.RT.position).GetComponent<Block>();
                    else
                        tile.CurrentBlock = tile.CurrentBlock.gameObject.Swap(Board.Inst.blockObjects[(int)recolouredCells[key]].regular).GetComponent<Block>();

                    tile.CurrentBlock.CurrentTile = tile;
                }
                catch
                {
                    // Pauses the editor player when replacing a block throws.
                    Debug.Break();
                }
            }

            Board.checkForDeadBlocks = true;
        }

        return newBlocks;
    }

    /// <summary>
    /// Enumerates every ordered sequence of subsetLength indices in 0..setLength-1, repeats
    /// allowed, giving setLength^subsetLength lists. For example, 3 and 2 give 9 lists, from [0,0]
    /// to [2,2]. Logs the count and elapsed seconds.
    /// </summary>
    private void GenerateSubsetCombinations(int setLength, int subsetLength)
    {
        var b4 = DateTime.Now;
        combos = new List<List<int>>();

        int[] subset = new int[subsetLength];
        FillSubset(subset, setLength, 0);

        Debug.Log("GenerateSubsetCombinations: " + setLength + ", " + subsetLength + " -> " + combos.Count + " : " + (DateTime.Now - b4).TotalSeconds);
    }

    /// <summary>
    /// Sets position fromIndex to each value in turn and recurses. At full depth the shared array
    /// is copied into a new list, since the next branch overwrites it.
    /// </summary>
    private void FillSubset(int[] subset, int setLength, int fromIndex)
    {
        if (fromIndex < subset.Length)
        {
            for (int i = 0; i < setLength; i++)
            {
                subset[fromIndex] = i;
                FillSubset(subset, setLength, fromIndex + 1);
            }
        }
        else
            combos.Add(new List<int>(subset));
    }

    /// <summary>
    /// Snapshots the board (Empty where a tile has no block), drops the elements, then fills the
    /// gaps randomly. It retries until the result contains a line or the cap is hit, the reverse of
    /// CrunchBlockSet's goal.
    /// </summary>
    public Element[][] GetCascadeBlockSet()
    {
        Element[][] set = new Element[Settings.Inst.rows][];

        for (int i = 0; i < Settings.Inst.rows; i++)
        {
            set[i] = new Element[Settings.Inst.cols];

            for (int j = 0; j < Settings.Inst.cols; j++)
                set[i][j] = Board.Inst.Tiles[i][j].CurrentBlock ? Board.Inst.Tiles[i][j].CurrentBlock.element : Element.Empty;
        }

        set = DropBlocksInCache(set);

        Element[][] setCs = set.MakeCopy();

        int watchdog = 0;
        do
        {
            // Each attempt restarts from the dropped snapshot, so earlier random fills do not
            // carry over.
            set = setCs.MakeCopy();

            for (int i = 0; i < Settings.Inst.rows; i++)
                for (int j = 0; j < Settings.Inst.cols; j++)
                    if (set[i][j] == Element.Empty)
                        set[i][j] = GetRandomElement();

            watchdog++;
        }
        while (!BlockSetHasMatches(set) && watchdog < maxRandomAttempts);

        return set;
    }

    /// <summary>
    /// Also overwrites mainSwapPositions and allSwapPositions.
    /// </summary>
    public bool HasMatches()
    {
        return BlockSetHasMatches(newBlocks);
    }

    /// <summary>
    /// Counts runs along each row, then each column. A cell extends the run when it equals the
    /// previous cell, is Any, follows an Any in the first position, or follows an Any whose own
    /// predecessor equals it. During Board.InitialDrop, a pair touching a non-matchable starting
    /// blocker breaks the run.
    /// </summary>
    public bool BlockSetHasMatches(Element[][] blockSet)
    {
        mainSwapPositions = new List<GridPos>();
        allSwapPositions = new List<GridPos>();

        int count;

        for (int row = 0; row < Settings.Inst.rows; row++)
        {
            count = 1;

            for (int col = 1; col < Settings.Inst.cols; col++)
            {
                // The col == 1 clause guards the col - 2 read. When the previous cell is Any at
                // col 1, the second clause already passes; otherwise the fourth clause fails on
                // its first test, so index -1 is never read.
                if (blockSet[row][col] == blockSet[row][col - 1] || //Normal match
                    (blockSet[row][col - 1] == Element.Any && col == 1) || //Two letter match
                    blockSet[row][col] == Element.Any || (blockSet[row][col - 1] == Element.Any && blockSet[row][col - 2] == blockSet[row][col])) //Three letter match
                    if (!Board.InitialDrop ||
                        !CheckIfInitiallyTrapped(new GridPos(row, col), true) &&
                        !CheckIfInitiallyTrapped(new GridPos(row, col - 1), true))
                    {
                        count++;
                        continue;
                    }

                if (count >= Settings.Inst.minTilesForMatch)
                    StoreMatches(count, new GridPos(row, col - 1), true);

                // An Any that ended a run also starts the next one. Example with minTilesForMatch
                // 3: in R, Any, B, B, the B at col 2 breaks R-Any at count 2. The count restarts
                // at 2 because col 1 is Any, and col 3 raises it to 3, storing Any, B, B.
                count = 1;

                if (blockSet[row][col - 1] == Element.Any)
                    count = 2;
            }

            // A run reaching the end of the row has no breaking cell, so it is stored here.
            if (count >= Settings.Inst.minTilesForMatch)
                StoreMatches(count, new GridPos(row, Settings.Inst.cols - 1), true);
        }
        // Same scan per column, with row taking the place of col.
        for (int col = 0; col < Settings.Inst.cols; col++)
        {
            count = 1;

            for (int row = 1; row < Settings.Inst.rows; row++)
            {
                if (blockSet[row][col] == blockSet[row - 1][col] || //Normal match
                    (blockSet[row - 1][col] == Element.Any && row == 1) || //Two letter match
                    blockSet[row][col] == Element.Any || (blockSet[row - 1][col] == Element.Any && blockSet[row - 2][col] == blockSet[row][col])) //Three letter match
                    if (!Board.InitialDrop ||
                        !CheckIfInitiallyTrapped(new GridPos(row, col), true) &&
                        !CheckIfInitiallyTrapped(new GridPos(row - 1, col), true))
                    {
                        count++;
                        continue;
                    }

                if (count >= Settings.Inst.minTilesForMatch)
                    StoreMatches(count, new GridPos(row - 1, col), false);

                count = 1;

                if (blockSet[row - 1][col] == Element.Any)
                    count = 2;
            }

            if (count >= Settings.Inst.minTilesForMatch)
                StoreMatches(count, new GridPos(Settings.Inst.rows - 1, col), false);
        }

        return mainSwapPositions.Count > 0;
    }

    /// <summary>
    /// last is the run's final cell, and the run is rebuilt backward from it. Example: len 3, last
    /// (2,5), horizontal gives (2,5), (2,4), (2,3).
    /// </summary>
    private void StoreMatches(int len, GridPos last, bool horiz)
    {
        mainSwapPositions.Add(last);

        for (int i = 0; i < len; i++)
            allSwapPositions.Add(new GridPos(horiz ? last.r : last.r - i, horiz ? last.c - i : last.c));
    }

    /// <summary>
    /// Only logs when there are fewer than two entries or the chances do not sum to about 1;
    /// GetRandomElement divides by the actual sum either way.
    /// </summary>
    private void CheckElementChances()
    {
        if (Levels.Inst.CurrentSegment.elementChances.Length < 2)
            Debug.LogError("Current segment element chances needs at least 2 entries");

        var value = 0f;

        foreach (var e in Levels.Inst.CurrentSegment.elementChances)
            value += e.chance;

        if (!Mathf.Approximately(value, 1))
            Debug.LogError("Current segment element probabilities add up to " + value + ", not 1! They will not work properly");
    }

    /// <summary>
    /// Weighted pick: a uniform value in [0, sum of chances] is compared with running totals.
    /// Example with chances 0.5, 0.3 and 0.2: a value of 0.65 passes 0.5 but is below 0.8, giving
    /// the second element.
    /// </summary>
    private Element GetRandomElement()
    {
        float v = 0, rv = 0;

        for (int i = 0; i < Levels.Inst.CurrentSegment.elementChances.Length; i++)
            v += Levels.Inst.CurrentSegment.elementChances[i].chance;

        var rand = UnityEngine.Random.Range(0, v);

        for (int i = 0; i < Levels.Inst.CurrentSegment.elementChances.Length; i++)
        {
            rv += Levels.Inst.CurrentSegment.elementChances[i].chance;

            if (rand < rv)
                return Levels.Inst.CurrentSegment.elementChances[i].element;
        }

        // Reached when the random value equals the full sum, since float Random.Range can return
        // its maximum.
        return Levels.Inst.CurrentSegment.elementChances.Last().element;
    }

    /// <summary>
    /// Cyclic successor in elementChances order, so the last entry wraps to the first; returns
    /// Element.Empty when e is not listed.
    /// </summary>
    private Element GetNextElement(Element e)
    {
        for (int i = 0; i < Levels.Inst.CurrentSegment.elementChances.Length; i++)
            if (Levels.Inst.CurrentSegment.elementChances[i].element == e)
                return Levels.Inst.CurrentSegment.elementChances[(i + 1) % Levels.Inst.CurrentSegment.elementChances.Length].element;

        return Element.Empty;
    }

    /// <summary>
    /// Picks a random cell where an Any would not complete a line and whose block is not Stone, and
    /// writes Any into blocks there. A rejected cell gets its old element back. If every attempt
    /// fails, the last tried position is still returned, holding its old element.
    /// </summary>
    public GridPos GetRandomOrigamiBlockPosition()
    {
        // blockState refers to the same array as blocks, so the Any written here stays in the
        // cache.
        var blockState = blocks;

        GridPos r = new GridPos();

        for (int i = 0; i < maxRandomAttempts; i++)
        {
            r = new GridPos(UnityEngine.Random.Range(0, Settings.Inst.rows), UnityEngine.Random.Range(0, Settings.Inst.cols));
            var oldBlock = blockState.GetItem(r);
            blockState[r.r][r.c] = Element.Any;

            if (CheckMatchesForTile(r, blockState).Count > 0 || Board.Inst.Tiles.GetItem(r).CurrentBlock.type == BlockType.Stone)
                blockState[r.r][r.c] = oldBlock;
            else
                break;
        }

        return r;
    }

    private void OnDrawGizmos()
    {
        if (!gizmos)
            return;

        // Draws one line per candidate between the two swapped blocks.
        for (int i = 0; i < possibleMatches.Count; i++)
        {
            var p = possibleMatches[i];

            // A single match takes the start of the gradient.
            var iLerp = i / Mathf.Max(possibleMatches.Count - 1.0f, 1f);
            var d = Board.Inst.TileDistance / 5;

            // The offset slides diagonally from (-d, d) to (d, -d) with iLerp, so lines for
            // overlapping pairs do not cover each other. With 5 candidates, i = 2 gives iLerp 0.5
            // and no offset.
            var lineOffset = Vector2.Lerp(new Vector2(-d, d), new Vector2(d, -d), iLerp);

            Gizmos.color = gizmoGradient.Evaluate(iLerp);

            var bf = Board.Inst.Tiles.GetItem(p.fromTile).CurrentBlock;
            var bt = Board.Inst.Tiles.GetItem(p.toTile).CurrentBlock;

            // Skipped when either tile has no block.
            if (bf && bt)
                Gizmos.DrawLine(bf.transform.position + (Vector3)lineOffset, bt.transform.position + (Vector3)lineOffset);
        }
    }
}
