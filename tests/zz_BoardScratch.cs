using System.Linq;
using UnityEngine;
using UnityStandIn;
using Xunit;
using Xunit.Abstractions;
public class ZzBoardScratch
{
	readonly ITestOutputHelper o; public ZzBoardScratch(ITestOutputHelper o) { this.o = o; }
	// Boots fresh at a story level (past L001's tutorial; it unlocks map nodes and special blocks)
	// and starts a level.
	static Tile[][] Start(int storyLevel = 1, string node = "Node00", bool cascades = true)
	{
		TestGame.Boot(TestGame.NewDir());
		SaveData.StoryLevel = storyLevel;
		TestGame.Run("call Map.SelectChapter 0", "call " + node + ".Selected", "call Game.StartRoundWithTransition", "wait 3");
		Level level = Levels.Inst.CurrentLevel;
		if (!cascades) level.cascadeChance = 0;
		Levels.LevelLookup[level.code] = level;
		return Board.Inst.Tiles;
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
		Vector3 o = Camera.main.ScreenToWorldPoint(Vector3.zero), u = Camera.main.ScreenToWorldPoint(Vector3.one) - o;
		Vector3 a = from.transform.position, b = a + (to.transform.position - a) * 1.5f;
		Engine.SetTouch(new Vector2((a.x - o.x) / u.x, (a.y - o.y) / u.y));
		from.TouchDown();
		Engine.RunSeconds(0.3f);
		Engine.SetTouch(new Vector2((b.x - o.x) / u.x, (b.y - o.y) / u.y));
		Engine.RunFrames(2);
		Engine.SetTouch(null);
	}


	string Holes() { return string.Join("", Board.Inst.Tiles.SelectMany(r => r).Select((x, i) => (i % 7 == 0 ? "/" : "") + (x.CurrentBlock ? (x.CurrentBlock.CurrentState != Block.State.Idle ? "m" : x.CurrentBlock.type == BlockType.Regular ? "o" : "S") : "-"))); }
	string Snap(string touch) { TestGame.Run(touch); string s = ""; string last = ""; for (int k = 0; k < 90; k++) { TestGame.Run("frames 1"); string h = Holes(); if (h != last) s += k + h + "\n"; last = h; } return s; }
	[Fact]
	public void Effects()
	{
		Tile[][] t = Start(3, cascades: false);
		Paint("", "", "", ".E", ".E", "E.E", ".E");
		TestGame.Run("touch 6 1 5 1", "wait 2");
		Paint();
		o.WriteLine("T\n" + Snap("touch 4 3 5 3"));
		TestGame.Run("wait 3");
		Paint("", "", "", "", "....M", "....M", ".....MM", "....M");
		Paint("", "", "", ".....", "....M", "....M", ".....MM", "....M");
		TestGame.Run("wait 1");
		Paint("", "", "", "....M", "....M", ".....MM", "....M");
		TestGame.Run("touch 6 4 5 4", "wait 2");
		Paint();
		o.WriteLine(TestGame.Run("show Board.Tiles"));
		// L at (5,4): fire it with row 5: L, (5,5)X, (5,6)X  base (5,5)=0 E,(5,6)=1 F ; paint (5,6)=E? then L E E ready-made. use (4,6)=E swap down
		o.WriteLine("L\n" + Snap("touch 4 5 5 5"));
	}
}
