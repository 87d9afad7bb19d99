// Issue 6: combat. Allies against a line of enemies: attacks, heals, specials, enemy traps; a fight
// won and one lost, and the heal cap and turn order they rest on.
using System;
using System.Collections.Generic;
using System.Linq;
using CustomUtils;
using UnityEngine;
using UnityStandIn;
using Xunit;

public class CombatTests
{
	static void Play(string node, int storyLevel, params string[] allies)
	{
		PlayerPrefs.SetInt("StoryLevel", storyLevel);
		PlayerPrefs.SetInt("PrevStoryLevel", storyLevel);
		for (int i = 0; i < allies.Length; i++) SaveData.SetSelectedAlly(i, allies[i]);
		TestGame.PlayThroughStory(node);
		TestGame.Run("wait 2");
	}

	// A swap the board offers (away from traps), its blocks turned into the given element, made
	// through the tiles' touch handlers; then the round runs until the player may move again.
	static void Move(Element e, bool settle = true)
	{
		Func<GridPos, bool> free = g => !Board.Inst.Tiles[g.r][g.c].CurrentBlock.CurrentTrapBlocker;
		PossibleMatch m = Simulator.Inst.possibleMatches.First(p => free(p.fromTile) && free(p.toTile) && p.fromTileMatchPositions.Concat(p.toTileMatchPositions).All(free));
		bool to = m.toTileMatchPositions.Count > 0;
		foreach (GridPos g in (to ? m.toTileMatchPositions : m.fromTileMatchPositions).Append(to ? m.toTile : m.fromTile))
			Board.Inst.Tiles[g.r][g.c].CurrentBlock.element = e;
		TestGame.Run("touch " + m.fromTile.r + " " + m.fromTile.c + " " + m.toTile.r + " " + m.toTile.c);
		if (settle) Settle();
	}

	static void Settle()
	{
		Engine.RunSeconds(0.5f);
		Assert.True(Wait(() => Game.Inst.EndOfRound || (!Game.SelectionLocked && !AttackQueue.EnemyTurn && !AttackQueue.AttackInProgress && AttackQueue.Queue.Count == 0)));
	}

	static bool Wait(Func<bool> done, float seconds = 20)
	{
		for (float t = 0; t < seconds && !done(); t += 0.1f) Engine.RunSeconds(0.1f);
		return done();
	}

	static TrapBlocker Bomb()
	{
		foreach (Tile[] row in Board.Inst.Tiles)
			foreach (Tile t in row)
				if (t.CurrentBlock && t.CurrentBlock.CurrentTrapBlocker && t.CurrentBlock.CurrentTrapBlocker.type == TrapBlocker.Type.Bomb) return t.CurrentBlock.CurrentTrapBlocker;
		return null;
	}

	[Fact]
	public void FightWonAgainstTheEnemyLine()
	{
		TestGame.Boot(TestGame.NewDir());
		Play("Node09", 9, "A01F", "A02W");
		Assert.Equal(new[] { 1, 30, 30, 1, 60 }, new[] { Enemy.EnemyNum, Enemy.Health, Enemy.MaxHealth, CharacterManager.Inst.AllyNum, Player.Health });
		Assert.Equal("Oni Grunt", TextField.GetValue(TextField.DataField.EnemyName));

		// Three attack blocks or more, each worth the ally's attack power (2), land before the enemy moves.
		Move(Element.Attack, false);
		Assert.True(Wait(() => Enemy.Health < 30));
		Assert.True(30 - Enemy.Health >= 6 && (30 - Enemy.Health) % 2 == 0);
		Settle();

		var healths = new List<int> { 30 };
		for (int i = 0; i < 12 && !Game.Inst.EndOfRound; i++)
		{
			Enemy.Health = Math.Min(Enemy.Health, 2);
			Move(Element.Attack);
			if (Enemy.EnemyNum > healths.Count) healths.Add(Enemy.MaxHealth);
		}
		Assert.Equal(new[] { 30, 35, 60 }, healths);
		Assert.Equal(GameState.GameOver, Game.State);
		Assert.True(Wait(() => TestGame.Screen(PanelID.LevelComplete) == "Win"));
		Assert.Equal(10, SaveData.StoryLevel);
	}

	[Fact]
	public void FightLostWhenTheLastAllyFalls()
	{
		TestGame.Boot(TestGame.NewDir());
		Play("Node09", 9, "A01F", "A02W");
		// The enemy's full bar fires its special (6 damage) in place of its move.
		Player.Health = 1;
		UI.Inst.enemyAbilityBar.Fill();
		Move(Element.Fire);
		Assert.Equal(2, CharacterManager.Inst.AllyNum);
		Assert.Equal("Ember Fox", Player.Character.Variant.name);
		Assert.Equal(new[] { 40, 40 }, new[] { Player.Health, Player.MaxHealth });
		Assert.Equal(GameState.WaitingForInput, Game.State);

		Player.Health = 1;
		UI.Inst.enemyAbilityBar.Fill();
		Move(Element.Fire);
		Assert.Equal(GameState.GameOver, Game.State);
		Assert.True(Wait(() => TestGame.Screen(PanelID.LevelComplete) == "Lose"));
		Assert.Equal(9, SaveData.StoryLevel);
	}

	[Fact]
	public void InputStaysClosedUntilTheEnemyHasAnsweredTheMoveWhenAnAllyFallsOrTheBoardIsWiped()
	{
		Func<bool> answered = () =>
		{
			for (int f = 0; f < 1200 && Game.SelectionLocked && !AttackQueue.EnemyTurn; f++) Engine.RunFrames(1);
			return AttackQueue.EnemyTurn;
		};
		// The enemy's last hit is still on its way when the player moves, and it fells the ally; the
		// next one comes in after the move has played out (1 s) or while it still runs (0.6 s).
		foreach (float delay in new[] { 1f, 0.6f })
		{
			TestGame.Boot(TestGame.NewDir());
			Play("Node09", 9, "A01F", "A02W");
			UI.Inst.EorDelay = delay;
			Player.Health = 1;
			UI.Inst.enemyAbilityBar.PendingDamage = 1;
			Game.Inst.EnemyAttack();
			Move(Element.Fire, false);
			Assert.True(answered());
			Assert.True(Wait(() => !Game.SelectionLocked));
			Assert.Equal("Ember Fox", Player.Character.Variant.name);
		}

		// A board left with no move is wiped while the enemy's move waits: the wipe's end does not
		// open input either. A swap made as soon as input opens plays out.
		Move(Element.Fire, false);
		Assert.True(Wait(() => AttackQueue.AttackInProgress && AttackQueue.CurrentAttack is EnemyAttack));
		Board.Inst.Wipe(false, true);
		Assert.True(answered());
		Settle();
		Move(Element.Fire);

		// A stunned enemy skips its move and hands input straight back.
		Enemy.StunnedTurnsLeft = 1;
		Move(Element.Fire);
		Assert.True(AttackQueue.EnemyTurnSkipped);
	}

	[Fact]
	public void FullBarFiresTheAllysSpecial()
	{
		TestGame.Boot(TestGame.NewDir());
		Play("Node02", 3, "A01F");
		TestGame.Run("call UI/Bars/Player.Pressed");
		Assert.Equal(GameState.WaitingForInput, Game.State);

		// Ember Fox's bar is full after six ability blocks; its special deals 8.
		Move(Element.Ability);
		Assert.Equal(0.5f, UI.Inst.playerAbilityBar.NormalisedValue);
		Move(Element.Ability);
		Assert.Equal(1f, UI.Inst.playerAbilityBar.NormalisedValue);
		int health = Enemy.Health;
		TestGame.Run("call UI/Bars/Player.Pressed");
		Assert.Equal(GameState.SpecialAttack, Game.State);
		Assert.Equal(0f, UI.Inst.playerAbilityBar.NormalisedValue);
		Assert.True(Wait(() => Enemy.Health < health));
		Assert.Equal(health - 8, Enemy.Health);
		// It takes the place of the player's move: the enemy answers before the player moves again.
		Assert.True(Game.SelectionLocked);
		Assert.True(Wait(() => AttackQueue.EnemyTurn));
		Settle();
	}

	[Fact]
	public void EnemyTwoStageSpecialStrikesNextTurnUnlessItsUserFalls()
	{
		TestGame.Boot(TestGame.NewDir());
		Play("Node09", 9, "A01F", "A02W");
		Enemy.Character.abilityCode = "Blizzard";
		UI.Inst.enemyAbilityBar.Fill();
		Move(Element.Fire);
		Assert.True(Enemy.MultiStageSpecialAttacking);
		Assert.Equal(60, Player.Health);
		Move(Element.Fire);
		Assert.False(Enemy.MultiStageSpecialAttacking);
		Assert.Equal(54, Player.Health);

		// Charging again, then killed: the next enemy does not release a storm it never gathered.
		UI.Inst.enemyAbilityBar.Fill();
		Move(Element.Fire);
		Assert.True(Enemy.MultiStageSpecialAttacking);
		Enemy.Health = 1;
		Move(Element.Attack);
		Assert.Equal(2, Enemy.EnemyNum);
		Assert.False(Enemy.MultiStageSpecialAttacking);
	}

	[Fact]
	public void EnemyBombTrapExplodesAfterItsFuse()
	{
		TestGame.Boot(TestGame.NewDir());
		Play("Node02", 3, "A01F");
		// Oni Grunt lays a bomb every third turn, ahead of its move.
		for (int i = 0; i < 3; i++) { Assert.Null(Bomb()); Move(Element.Fire); }
		TrapBlocker bomb = Bomb();
		Assert.NotNull(bomb);
		Assert.Equal(3, Game.TurnsTilTrap);
		Tile tile = bomb.CurrentBlock.CurrentTile;
		int turn = Game.Turn;

		// It goes off at the end of the third enemy turn after it was laid, for its trap power (2).
		Move(Element.Fire); Move(Element.Fire); Move(Element.Fire, false);
		Assert.True(Wait(() => bomb.anim.LastPlayed == "Explosion"));
		Assert.Equal(turn + 3, Game.Turn);
		int health = Player.Health;
		Assert.True(Wait(() => Player.Health <= health - 2));
		Settle();
		Assert.False(bomb.gameObject.activeInHierarchy);
		Assert.NotEqual(bomb, Bomb());
		Assert.True(tile.CurrentBlock && tile.CurrentBlock.gameObject.activeInHierarchy);
	}

	[Fact]
	public void IceThatLeavesNoMoveWipesTheBoard()
	{
		TestGame.Boot(TestGame.NewDir());
		Play("Node09", 9, "A01F", "A02W");
		// Ice lands, as the enemy's wisps bring it, on a block of each move left until none is left.
		int turn = Game.Turn;
		for (Tile tile; Game.Turn == turn && (tile = Simulator.Inst.possibleMatches.SelectMany(p => p.fromTileMatchPositions.Concat(p.toTileMatchPositions).Append(p.fromTile))
			.Select(g => Board.Inst.Tiles[g.r][g.c]).FirstOrDefault(Board.IsValidFreezeTile)) != null; Engine.RunFrames(2))
			Traps.Inst.SpawnFreeze(tile);
		// The board is wiped, which counts a turn, and refilled with a move.
		Assert.Equal(turn + 1, Game.Turn);
		Assert.True(Wait(() => !Board.Wiping));
		Assert.NotEmpty(Simulator.Inst.possibleMatches);
	}

	[Fact]
	public void HealsAreCappedAndTheEnemyAnswersEveryMove()
	{
		TestGame.Boot(TestGame.NewDir());
		Play("Node02", 3, "A01F");
		// A heal is matches x 10% of the ally's 40 health, at most half of it and at most 10.
		Player.Health = 5;
		TestGame.Run("call Player.Heal 1", "wait 0.5");
		Assert.Equal(9, Player.Health);
		Move(Element.Heal, false);
		Assert.True(Wait(() => Player.Health != 9));
		Assert.Equal(19, Player.Health);
		Settle();
		// The enemy's heal stops at its own heal cap (5).
		Enemy.Health = 10;
		TestGame.Run("call Enemy.Heal 3", "wait 0.5");
		Assert.Equal(15, Enemy.Health);

		// The enemy's last attack may still be on its way when the player moves; then come the
		// player's hit and the enemy's move, and the turn comes back.
		int turn = Game.Turn, trap = Game.TurnsTilTrap, health = Enemy.Health, playerHealth = Player.Health;
		string order = "";
		UI.Inst.enemyAbilityBar.PendingDamage = 1;
		Game.Inst.EnemyAttack();
		Move(Element.Attack, false);
		for (int f = 0; f < 900 && !(order.EndsWith("E") && !AttackQueue.EnemyTurn && !Game.SelectionLocked); f++)
		{
			Engine.RunFrames(1);
			if (Player.Health < playerHealth && !order.Contains("P")) order += "P";
			if (Enemy.Health < health && !order.Contains("H")) order += "H";
			if (AttackQueue.EnemyTurn && !order.Contains("E")) { order += "E"; Assert.True(Game.SelectionLocked); }
		}
		Assert.Equal("PHE", order);
		Assert.Equal(new[] { turn + 1, trap - 1 }, new[] { Game.Turn, Game.TurnsTilTrap });
	}
}
