// Issue 3: the board. A move from the tile touch to the settled board, special blocks, score and
// the reshuffle, on levels started from their map node as the game does.
using System.Linq;
using UnityEngine;
using UnityStandIn;
using Xunit;

public class BoardTests
{
	// Boots fresh at a story level (past L001's tutorial; it unlocks map nodes and special blocks)
	// and starts a level.
	static Tile[][] Start(int storyLevel = 1, string node = "Node00", bool cascades = true)
	{
		TestGame.Boot(TestGame.NewDir());
		SaveData.StoryLevel = storyLevel;
		return TestGame.StartLevel(node, cascades);
	}

	// Lays plain blocks out as (row + col) % 5, which has no run and no move; a letter of a row
	// (E F M S W, * for a bomb) puts that block on its cell. Other special blocks stay.
	static void Paint(params string[] rows)
	{
		Tile[][] t = Board.Inst.Tiles;
		for (int r = 0; r < 7; r++)
			for (int c = 0; c < 7; c++)
			{
				char ch = r < rows.Length && c < rows[r].Length ? rows[r][c] : '.';
				int i = "EFMSW".IndexOf(ch);
				if (ch != '.' || t[r][c].CurrentBlock.type == BlockType.Regular)
				{
					GameObject prefab = ch == '*' ? Board.Inst.bombBlock : Board.BlockGroups[(Element)(i < 0 ? (r + c) % 5 : i)].regular;
					t[r][c].CurrentBlock = Pooling.Swap(t[r][c].CurrentBlock.gameObject, prefab).GetComponent<Block>();
					t[r][c].CurrentBlock.CurrentTile = t[r][c];
				}
				Simulator.Inst.SetBlock(r, c, t[r][c].CurrentBlock.element);
			}
	}

	static string Elements() { return string.Join(",", Board.Inst.Tiles.SelectMany(row => row).Select(t => t.CurrentBlock ? t.CurrentBlock.element.ToString() : "-")); }

	static bool HasRun(Tile[][] t)
	{
		for (int a = 0; a < 7; a++)
			for (int b = 2; b < 7; b++)
				if (Same(t[a][b], t[a][b - 1], t[a][b - 2]) || Same(t[b][a], t[b - 1][a], t[b - 2][a])) return true;
		return false;
	}

	static bool Same(Tile x, Tile y, Tile z) { return x.CurrentBlock.element == y.CurrentBlock.element && y.CurrentBlock.element == z.CurrentBlock.element; }

	// A fast drag: the finger passes the neighbour, so Controls.Update swaps before a tile is entered.
	static void Flick(Tile from, Tile to)
	{
		Vector3 a = from.transform.position, b = a + (to.transform.position - a) * 1.5f;
		Engine.SetTouch(GameHost.ToScreen(a));
		from.TouchDown();
		Engine.RunSeconds(0.3f);
		Engine.SetTouch(GameHost.ToScreen(b));
		Engine.RunFrames(2);
		Engine.SetTouch(null);
	}

	// A finger down on a tile, moved to a world point and lifted there on the tile.
	static void Lift(Tile from, Vector3 at)
	{
		Engine.SetTouch(GameHost.ToScreen(from.transform.position));
		from.TouchDown();
		Engine.RunSeconds(0.3f);
		Engine.SetTouch(GameHost.ToScreen(at));
		Engine.RunFrames(1);
		from.TouchUp();
		Engine.SetTouch(null);
		Engine.RunFrames(1);
	}

	[Fact]
	public void ATapOrADragOffTheEdgeSwapsNothingAndTheNextTouchPicksATile()
	{
		Tile[][] t = Start();
		string board = Elements();
		Lift(t[3][3], t[3][3].transform.position);
		Assert.Equal(board, Elements());
		Vector3 left = t[3][0].transform.position - t[3][1].transform.position;
		Lift(t[3][0], t[3][0].transform.position + left * 0.2f);
		Assert.Equal(board, Elements());
		Assert.False(Controls.SelectionInProgress);
		Assert.False(Game.SelectionLocked);
		PossibleMatch move = Simulator.Inst.possibleMatches[0];
		TestGame.Run($"touch {move.fromTile.r} {move.fromTile.c} {move.toTile.r} {move.toTile.c}", "wait 3");
		Assert.Equal(2, Game.Turn);
	}

	[Fact]
	public void AMatchingSwapClearsCascadesRefillsAndClosesTheTurn()
	{
		Tile[][] t = Start();
		Assert.False(HasRun(t));
		PossibleMatch move = Simulator.Inst.possibleMatches[0];
		TestGame.Run($"touch {move.fromTile.r} {move.fromTile.c} {move.toTile.r} {move.toTile.c}", "wait 3");
		Assert.True(Game.BlocksSettled);
		Assert.False(HasRun(t));
		Assert.Equal(2, Game.Turn);
		Assert.Equal("14", UiHookup<TextField.DataField, UnityEngine.UI.Text, string>.GetValue(TextField.DataField.LimitLeft));
		Assert.True(Game.Score > 0);
		Assert.False(Game.SelectionLocked);
		Assert.NotEmpty(Simulator.Inst.possibleMatches);
		Assert.Contains("fromTile", TestGame.Run("wait 5", "show Game.hint"));
	}

	[Fact]
	public void ASwapWithoutMatchGoesBackAndStonesAndTrappedBlocksStay()
	{
		Tile[][] t = Start(4, "Node04");
		string board = Elements();
		TestGame.Run("touch 3 1 3 2", "wait 1", "touch 0 2 0 3", "wait 1");
		Assert.Equal(BlockType.Stone, t[3][1].CurrentBlock.type);
		Assert.Equal(TrapBlocker.Type.Urn, t[0][3].CurrentBlock.CurrentTrapBlocker.type);
		Assert.Equal(board, Elements());
		var matching = Simulator.Inst.possibleMatches.Select(p => (p.fromTile.r, p.fromTile.c, p.toTile.r, p.toTile.c));
		int c = Enumerable.Range(0, 6).First(i => t[6][i].CurrentBlock.element != t[6][i + 1].CurrentBlock.element && !matching.Contains((6, i, 6, i + 1)));
		TestGame.Run($"touch 6 {c} 6 {c + 1}");
		Assert.NotEqual(board, Elements());
		TestGame.Run("wait 1");
		Assert.Equal(board, Elements());
		Assert.Equal(1, Game.Turn);
		Assert.False(Game.SelectionLocked);
	}

	[Fact]
	public void AMatchOfFourMakesALineBlockOnTheSwappedTileThatClearsItsRow()
	{
		Tile[][] t = Start(3, cascades: false);
		Paint("", "", "..F", "FF.F");
		Flick(t[2][2], t[3][2]);
		TestGame.Run("wait 2");
		Assert.Equal(BlockType.Horizontal, t[3][2].CurrentBlock.type);
		Paint();
		Block[] row3 = t[3].Select(x => x.CurrentBlock).ToArray(), row6 = t[6].Select(x => x.CurrentBlock).ToArray();
		TestGame.Run("touch 5 1 5 2", "wait 2");
		Assert.All(Enumerable.Range(0, 7), i => Assert.NotSame(row3[i], t[3][i].CurrentBlock));
		Assert.Equal(row6, t[6].Select(x => x.CurrentBlock));
	}

	[Fact]
	public void CrossingRunsMergeIntoTAndLBlocksAndFiveInARowMakeABomb()
	{
		Tile[][] t = Start(3, cascades: false);
		Paint("", "", "", ".E", ".E", "E.E", ".E");
		TestGame.Run("touch 6 1 5 1", "wait 2");
		Assert.Equal(BlockType.MatchT, t[5][1].CurrentBlock.type);
		Paint("", "", "", "....M", "....M", ".....MM", "....M");
		TestGame.Run("touch 6 4 5 4", "wait 2");
		Assert.Equal(BlockType.MatchL, t[5][4].CurrentBlock.type);
		Paint("", "", "..F", "FF.FF");
		TestGame.Run("touch 2 2 3 2", "wait 2");
		Assert.Equal(BlockType.Bomb, t[3][2].CurrentBlock.type);
	}

	[Fact]
	public void PointsGrowWithMatchSizeAndSameElementStreak()
	{
		Start(cascades: false);
		Game.Inst.disableFurtherBonusBlocks = true;
		GameObject[] combos = UI.Inst.comboPopups;
		Paint("", "", "..F", "FF.F");
		TestGame.Run("touch 2 2 3 2", "wait 2");
		Assert.Equal(120, Game.Score); // 4 x 10 x1.5, credited on the match and again when its wisp lands
		Assert.True(combos[0].activeSelf && !combos[1].activeSelf);
		Paint("", "", "..F", "FF.W");
		TestGame.Run("touch 2 2 3 2", "wait 2");
		Assert.Equal(120 + 72, Game.Score); // second Fire match in a row: 3 x 10 x1.2
		Paint("", "", "..F", "FF.FF");
		TestGame.Run("touch 2 2 3 2", "wait 2");
		Assert.Equal(192 + 300, Game.Score); // third: 5 x 10 x1.5 x2
		Assert.True(combos[1].activeSelf && !combos[2].activeSelf);
	}

	[Fact]
	public void ABoardWithoutMovesIsReshuffled()
	{
		Tile[][] t = Start(cascades: false);
		PossibleMatch move = Simulator.Inst.possibleMatches[0];
		TestGame.Run($"touch {move.fromTile.r} {move.fromTile.c} {move.toTile.r} {move.toTile.c}", "wait 3");
		Paint("", "", "", "..W", "*");
		Simulator.Inst.UpdatePossibleMatches();
		// An Any moved to the edge joins the two blocks beside it.
		Assert.Contains(Simulator.Inst.possibleMatches, p => p.fromTile.r == 3 && p.fromTile.c == 0 && p.toTile.r == 4 && p.toTile.c == 0);
		Paint("", "", "", "", "W");
		Simulator.Inst.UpdatePossibleMatches();
		Assert.Empty(Simulator.Inst.possibleMatches);
		string board = Elements();
		TestGame.Run("call Board.UpdateMatches", "wait 3");
		Assert.NotEqual(board, Elements());
		Assert.False(HasRun(t));
		Assert.NotEmpty(Simulator.Inst.possibleMatches);
		Assert.Equal(2, Game.Turn);
	}
}
