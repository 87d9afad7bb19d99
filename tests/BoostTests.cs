// Issue 7: the helmet, blast and sword boosts, the legacy bomb power-up and the level blockers, on
// levels started from their map node; the damage rules of Block.Match and TrapBlocker.Damage.
using System.Linq;
using UnityEngine;
using UnityStandIn;
using Xunit;

public class BoostTests
{
	// Boots fresh with one of each boost past their story levels and starts a first-chapter level
	// (L001 moves, L002 time, L003 combat, L005 every blocker) with no cascade rolls.
	static Tile[][] Start(string node = "Node00")
	{
		TestGame.Boot(TestGame.NewDir());
		SaveData.StoryLevel = 7;
		SaveData.Helmets = SaveData.Swords = SaveData.Blasts = 1;
		return TestGame.StartLevel(node, false);
	}

	// Sets the element of every plain block, covered or not: a letter of a row (E F M S W), else
	// (row + col) % 5, which leaves no run and no move.
	static void Paint(params string[] rows)
	{
		Tile[][] t = Board.Inst.Tiles;
		for (int r = 0; r < 7; r++)
			for (int c = 0; c < 7; c++)
			{
				Block b = t[r][c].CurrentBlock;
				int i = r < rows.Length && c < rows[r].Length ? "EFMSW".IndexOf(rows[r][c]) : -1;
				if (b.type == BlockType.Regular) b.element = (Element)(i < 0 ? (r + c) % 5 : i);
				Simulator.Inst.SetBlock(r, c, b.element);
			}
	}


	static int Used() { return AudioController.played.Count(a => a == "Match_Explo"); }

	[Fact]
	public void HelmetAddsMovesOrTimeAndOpensTheRefillWhenNoneLeftOrLocked()
	{
		Start();
		SaveData.StoryLevel = 3;
		TestGame.Run("call Boosts.CandleTrigger");
		Assert.Equal("On", TestGame.Screen(PanelID.RefillBoosts));
		Assert.Equal(1, SaveData.Helmets);
		SaveData.StoryLevel = 7;
		TestGame.Run("call Boosts.CandleTrigger");
		Assert.Equal(0, PlayerPrefs.GetInt("Candles"));
		Assert.Equal("15", TextField.GetValue(TextField.DataField.LimitLeft));
		TestGame.Run("wait 7");
		Assert.Equal("20", TextField.GetValue(TextField.DataField.LimitLeft));
		TestGame.Run("call Boosts.CandleTrigger");
		Assert.Equal(Boosts.Type.Helmets, Boosts.Inst.CurrentStoreBoost);

		SaveData.Helmets = 1;
		TestGame.Run("call Game.ReturnToMap", "wait 3", "call Map.SelectChapter 0", "call Node01.Selected", "call Game.StartRoundWithTransition", "wait 3");
		float left = Board.Inst.TimeLeft;
		TestGame.Run("call Boosts.CandleTrigger", "wait 7");
		Assert.InRange(Board.Inst.TimeLeft, left + 14f, left + 15f);

		SaveData.Helmets = 1;
		TestGame.Run("call Game.ReturnToMap", "wait 3", "call Map.SelectChapter 0", "call Node02.Selected", "call Game.StartRoundWithTransition", "wait 3", "call Player.Hit 30", "wait 2");
		int health = Player.Health;
		TestGame.Run("call Boosts.CandleTrigger", "wait 6");
		Assert.Equal(health + Mathf.CeilToInt(0.25f * Player.MaxHealth), Player.Health);
		Assert.False(Boosts.Inst.HelmActive);
	}

	[Fact]
	public void BlastClearsItsPatternAndCountsTheMoveAndBackRefundsIt()
	{
		Tile[][] t = Start();
		Paint();
		TestGame.Run("call Boosts.BombBonus");
		Assert.Equal(0, PlayerPrefs.GetInt("Bombs"));
		TestGame.Run("call Boosts.BombBack", "wait 1");
		Assert.Equal(1, SaveData.Blasts);
		Assert.False(Controls.BombPowerUp || Boosts.Inst.BombBoost);
		TestGame.Run("call Boosts.BombBonus");
		AudioController.played.Clear();
		t[3][3].TouchDown();
		TestGame.Run("wait 3");
		// The bomb and the 12 cells of its pattern; with no cascade the move still counts.
		Assert.Equal(13, Used());
		Assert.Equal(2, Game.Turn);
		Assert.Equal("14", TextField.GetValue(TextField.DataField.LimitLeft));
		TestGame.Run("call Boosts.BombBonus");
		Assert.Equal("On", TestGame.Screen(PanelID.RefillBoosts));
		Assert.Equal(Boosts.Type.Armor, Boosts.Inst.CurrentStoreBoost);
	}

	[Fact]
	public void SwordMatchesEachTouchedBlockAndBackRefundsIt()
	{
		Tile[][] t = Start();
		Paint();
		TestGame.Run("call Boosts.SwordBonus");
		Assert.Equal(0, PlayerPrefs.GetInt("Swords"));
		Assert.Equal("3", TextField.GetValue(TextField.DataField.SlicesLeft));
		TestGame.Run("call Boosts.SwordBack", "wait 1");
		Assert.Equal(1, SaveData.Swords);
		TestGame.Run("call Boosts.SwordBonus");
		AudioController.played.Clear();
		foreach (Tile tile in new[] { t[0][0], t[3][3], t[6][6] })
		{
			tile.TouchDown();
			TestGame.Run("wait 2");
		}
		Assert.Equal(3, Used());
		Assert.Equal("0", TextField.GetValue(TextField.DataField.SlicesLeft));
		Assert.False(Controls.SwordPowerUp);
		Assert.Equal(1, Game.Turn);
		// One sword a move: the next press waits for a move.
		TestGame.Run("call Boosts.SwordBonus");
		Assert.False(Controls.SwordPowerUp);
		Assert.Equal("inactive", TestGame.Screen(PanelID.RefillBoosts));
	}

	[Fact]
	public void LegacyBombPowerUpTurnsTheNextTappedBlockIntoALineBlast()
	{
		Tile[][] t = Start();
		Paint();
		Engine.SetTouch(Vector2.zero);
		TestGame.Run("call PowerUpButton.Down", "frames 1");
		Engine.SetTouch(null);
		TestGame.Run("frames 2");
		Assert.True(Controls.BombPowerUp);
		AudioController.played.Clear();
		t[3][3].TouchDown();
		TestGame.Run("wait 3");
		Assert.Equal(7, Used());
		Assert.False(Controls.BombPowerUp);
		Assert.Equal(2, Game.Turn);
	}

	[Fact]
	public void EveryBlockerOfTheLevelSetupSpawnsAndUrnsAndGrassGoAfterTheirHits()
	{
		Tile[][] t = Start("Node04");
		Traps traps = Traps.Inst;
		Assert.Equal(new[] { 2, 1, 1, 1, 1, 1, 1, 1 }, new[] { traps.Urns, traps.GrassBlocks, traps.Brambles, traps.Clouds, traps.Lanterns, traps.SwampTiles, traps.NavigaionBlocks, traps.Chains }.Select(l => l.Count));
		Assert.Equal(BlockType.Stone, t[3][1].CurrentBlock.type);
		TrapBlocker grass = t[2][2].CurrentBlock.CurrentTrapBlocker;
		// A run in row 1 beside the urns (0,3) and (1,5) and the grass (2,2), twice.
		for (int i = 0; i < 2; i++)
		{
			Paint("....F", "..FFW");
			TestGame.Run("touch 0 4 1 4", "wait 3");
		}
		Assert.Empty(traps.Urns);
		Assert.Empty(traps.GrassBlocks);
		Assert.Equal(0, grass.Health);
		Assert.Null(t[1][5].CurrentBlock.CurrentTrapBlocker);
		Assert.Equal(3, Game.Turn);
	}

	[Fact]
	public void MatchesDamageCoversBesideOnceAnIntervalAndSweepsOnlyTheirOwn()
	{
		Tile[][] t = Start("Node04");
		Traps traps = Traps.Inst;
		TrapBlocker urn = t[1][5].CurrentBlock.CurrentTrapBlocker, urn1 = t[0][3].CurrentBlock.CurrentTrapBlocker, grass = t[2][2].CurrentBlock.CurrentTrapBlocker;
		// Two matches beside an urn in one frame take one hit; the next after the interval breaks it.
		t[1][4].CurrentBlock.Match(t[1][4]);
		t[1][6].CurrentBlock.Match(t[1][6]);
		Assert.Equal(1, urn.Health);
		TestGame.Run("wait 0.3");
		t[0][5].CurrentBlock.Match(t[0][5]);
		Assert.DoesNotContain(urn, traps.Urns);
		Assert.Equal(Block.State.Idle, t[1][5].CurrentBlock.CurrentState);
		// An urn ignores a match of its own block unless the sword is out.
		t[0][3].CurrentBlock.Match(t[0][3]);
		Assert.Equal(1, urn1.Health);
		Controls.SwordPowerUp = true;
		t[0][3].CurrentBlock.Match(t[0][3]);
		Controls.SwordPowerUp = false;
		Assert.DoesNotContain(urn1, traps.Urns);
		// A sweep hits the grass it lands on; at one health the block shows.
		t[2][2].CurrentBlock.Match(t[2][2], MatchEffect.Regular, false, true);
		Assert.Equal(1, grass.Health);
		Assert.True(t[2][2].CurrentBlock.anim.gameObject.activeSelf);
		// A bramble stays beside a match and goes with a match of its own block.
		t[0][0].CurrentBlock.Match(t[0][0]);
		Assert.Single(traps.Brambles);
		t[1][0].CurrentBlock.Match(t[1][0]);
		Assert.Empty(traps.Brambles);
		// A cloud goes with a match beside it.
		t[2][6].CurrentBlock.Match(t[2][6]);
		Assert.Empty(traps.Clouds);
		Assert.True(Traps.CloudDestroyed);
		// Lantern and navigation ignore sweeps; a match of their own block opens and matches it,
		// and that match beside the chained row breaks the chain once.
		t[4][0].CurrentBlock.Match(t[4][0], MatchEffect.Regular, false, true);
		t[4][6].CurrentBlock.Match(t[4][6], MatchEffect.Regular, false, true);
		Assert.Single(traps.Lanterns);
		Assert.Single(traps.NavigaionBlocks);
		Assert.Single(traps.Chains);
		AudioController.played.Clear();
		t[4][0].CurrentBlock.Match(t[4][0]);
		t[4][6].CurrentBlock.Match(t[4][6]);
		Assert.Empty(traps.Lanterns);
		Assert.Equal(Block.State.Matched, t[4][0].CurrentBlock.CurrentState);
		Assert.Empty(traps.Chains);
		Assert.Null(t[5][3].CurrentBlock.CurrentTrapBlocker);
		Assert.Single(AudioController.played, "Bomb_Explo");
		TestGame.Run("wait 0.5");
		Assert.Empty(traps.Lanterns);
		Assert.Empty(traps.NavigaionBlocks);
		// A column chain counts the columns beside it; ice breaks when its own block is matched.
		traps.SpawnChain(Direction.Vertical, 2);
		t[6][0].CurrentBlock.Match(t[6][0]);
		Assert.Single(traps.Chains);
		t[6][3].CurrentBlock.Match(t[6][3]);
		Assert.Empty(traps.Chains);
		traps.SpawnFreeze(t[6][5], 1);
		t[6][5].CurrentBlock.Match(t[6][5]);
		Assert.Empty(traps.IceBlocks);
	}

	[Fact]
	public void CloudsSpreadEachTurnUnlessOneWentAndTheSwampCapturesWhatFallsIn()
	{
		Tile[][] t = Start("Node04");
		Traps traps = Traps.Inst;
		// A run through the swamp's block, away from the cloud: the block that falls into the cell
		// is captured, and the cloud spreads.
		Block sunk = t[4][3].CurrentBlock;
		Paint("", "", "", "..M", ".MFM");
		TestGame.Run("touch 3 2 4 2", "wait 3");
		Assert.NotSame(sunk, t[4][3].CurrentBlock);
		Assert.Same(traps.SwampTiles[0], t[4][3].CurrentBlock.CurrentTrapBlocker);
		Assert.Equal(2, traps.Clouds.Count);
		// It spreads again at the end of the next move.
		Paint("", "", "", "", "", "", "EEFE");
		TestGame.Run("touch 6 2 6 3", "wait 3");
		Assert.Equal(3, traps.Clouds.Count);
		// A cloud swept away during a move: none spreads at its end.
		Paint("", "", "", "", "", "", "EEFE");
		t[2][5].CurrentBlock.Match(t[2][5], MatchEffect.Regular, false, true);
		TestGame.Run("touch 6 2 6 3", "wait 3");
		Assert.Equal(2, traps.Clouds.Count);
		Assert.Equal(4, Game.Turn);
	}
}
