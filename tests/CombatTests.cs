using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityStandIn;
using Xunit;
using CustomUtils;

public class CombatTests
{
	static void Play(string node, int storyLevel, params string[] allies)
	{
		PlayerPrefs.SetInt("StoryLevel", storyLevel);
		PlayerPrefs.SetInt("PrevStoryLevel", storyLevel);
		for (int i = 0; i < allies.Length; i++) SaveData.SetSelectedAlly(i, allies[i]);
		NUF.Inst.debugSkipNuf = true;
		TestGame.Run("call Map.SelectChapter 0", "wait 2", "call " + node + ".Selected", "wait 1");
		for (int i = 0; i < 8 && !Game.GameStarted; i++) TestGame.Run("call Story.Continue", "wait 1");
		TestGame.Run("wait 2");
	}

	static string State()
	{
		return "turn=" + Game.Turn + " E#" + Enemy.EnemyNum + " EH=" + Enemy.Health + "/" + Enemy.MaxHealth + " A#" + CharacterManager.Inst.AllyNum + " PH=" + Player.Health + "/" + Player.MaxHealth
			+ " enemyTurn=" + AttackQueue.EnemyTurn + " locked=" + Game.SelectionLocked + " q=" + AttackQueue.Queue.Count + " inProg=" + AttackQueue.AttackInProgress
			+ " state=" + Game.State + " trap=" + Game.TurnsTilTrap + " pbar=" + UI.Inst.playerAbilityBar.NormalisedValue + " ebar=" + UI.Inst.enemyAbilityBar.NormalisedValue
			+ " bombs=" + UnityEngine.Object.FindObjectsOfType<TrapBlocker>().Count(t => t.type == TrapBlocker.Type.Bomb) + " end=" + Game.Inst.EndOfRound + " cur=" + AttackQueue.CurrentAttack?.GetType().Name + " pd=" + UI.Inst.playerAbilityBar.PendingDamage + "/" + UI.Inst.enemyAbilityBar.PendingDamage + " ph=" + Player.PendingHealMatches + "/" + Enemy.PendingHealMatches;
	}

	static PossibleMatch Arrange(Element e)
	{
		PossibleMatch m = Simulator.Inst.possibleMatches[0];
		bool to = m.toTileMatchPositions.Count > 0;
		foreach (GridPos g in (to ? m.toTileMatchPositions : m.fromTileMatchPositions).Append(to ? m.toTile : m.fromTile))
			Board.Inst.Tiles[g.r][g.c].CurrentBlock.element = e;
		return m;
	}

	static bool Wait(Func<bool> done, float seconds = 20)
	{
		for (float t = 0; t < seconds && !done(); t += 0.1f) Engine.RunSeconds(0.1f);
		return done();
	}

	// A swap the board offers, its blocks turned into the given element first; then the round runs
	// until the player may move again.
	static void Move(Element e, bool settle = true)
	{
		PossibleMatch m = Arrange(e);
		TestGame.Run("touch " + m.fromTile.r + " " + m.fromTile.c + " " + m.toTile.r + " " + m.toTile.c);
		if (settle) Settle();
	}

	static void Settle()
	{
		Engine.RunSeconds(0.5f);
		Assert.True(Wait(() => Game.Inst.EndOfRound || (!Game.SelectionLocked && !AttackQueue.EnemyTurn && !AttackQueue.AttackInProgress && AttackQueue.Queue.Count == 0)));
	}

	static string Screen() { return PanelManager.Inst.GetPanel(PanelID.LevelComplete).anim.LastPlayed; }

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

		var healths = new System.Collections.Generic.List<int> { 30 };
		for (int i = 0; i < 12 && !Game.Inst.EndOfRound; i++)
		{
			Enemy.Health = Math.Min(Enemy.Health, 2);
			Move(Element.Attack);
			if (Enemy.EnemyNum > healths.Count) healths.Add(Enemy.MaxHealth);
		}
		Assert.Equal(new[] { 30, 35, 60 }, healths);
		Assert.Equal(GameState.GameOver, Game.State);
		Assert.True(Wait(() => Screen() == "Win"));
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
		Assert.True(Wait(() => Screen() == "Lose"));
		Assert.Equal(9, SaveData.StoryLevel);
	}

	[Fact]
	public void FullBarFiresTheAllysSpecial()
	{
		TestGame.Boot(TestGame.NewDir());
		Play("Node02", 3, "A01F");
		TestGame.Run("call UI/Bars/Player.Pressed");
		Assert.Equal(GameState.WaitingForInput, Game.State);

		// Ember Fox's bar is full after six ability blocks.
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
		Assert.True(Game.SelectionLocked);
		Assert.True(Wait(() => AttackQueue.EnemyTurn));
		Settle();
	}

	static TrapBlocker Bomb()
	{
		foreach (Tile[] row in Board.Inst.Tiles)
			foreach (Tile t in row)
				if (t.CurrentBlock && t.CurrentBlock.CurrentTrapBlocker && t.CurrentBlock.CurrentTrapBlocker.type == TrapBlocker.Type.Bomb) return t.CurrentBlock.CurrentTrapBlocker;
		return null;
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
	public void HealsAreCappedAndTheEnemyAnswersEveryMove()
	{
		TestGame.Boot(TestGame.NewDir());
		Play("Node02", 3, "A01F");
		// Heal: matches x 10% of 40, at most 50% of it and at most 10.
		Player.Health = 5;
		TestGame.Run("call Player.Heal 1", "wait 0.5");
		Assert.Equal(9, Player.Health);
		Move(Element.Heal, false);
		Assert.True(Wait(() => Player.Health != 9));
		Assert.Equal(19, Player.Health);
		Settle();
		// The enemy's heal is capped by its own heal cap (5).
		Enemy.Health = 10;
		TestGame.Run("call Enemy.Heal 3", "wait 0.5");
		Assert.Equal(15, Enemy.Health);

		// Order: the player's hit, then the enemy's move, then the turn comes back.
		int turn = Game.Turn, trap = Game.TurnsTilTrap, health = Enemy.Health;
		string order = "";
		Move(Element.Attack, false);
		for (int f = 0; f < 900 && !(order.EndsWith("E") && !AttackQueue.EnemyTurn && !Game.SelectionLocked); f++)
		{
			Engine.RunFrames(1);
			if (Enemy.Health < health && !order.Contains("H")) order += "H";
			if (AttackQueue.EnemyTurn && !order.Contains("E")) { order += "E"; Assert.True(Game.SelectionLocked); }
		}
		Assert.Equal("HE", order);
		Assert.Equal(new[] { turn + 1, trap - 1 }, new[] { Game.Turn, Game.TurnsTilTrap });
	}

	class Log { public void AppendLine(string s) { File.AppendAllText("/tmp/combat/scratch.txt", s + "\n"); } }
	static Log log;

	static void MoveS(Element e, int max = 40)
	{
		PossibleMatch m = Arrange(e);
		log.AppendLine("MOVE " + e + " " + m.fromTile.r + "," + m.fromTile.c + "->" + m.toTile.r + "," + m.toTile.c + " " + State());
		TestGame.Run("touch " + m.fromTile.r + " " + m.fromTile.c + " " + m.toTile.r + " " + m.toTile.c);
		Settle(max);
	}

	static void Settle(int max = 40)
	{
		string last = "";
		for (int k = 0; k < max; k++) { TestGame.Run("wait 0.25"); string st = State(); if (st != last) log.AppendLine("  t" + k + " " + st); last = st; if (k > 4 && !Game.SelectionLocked && !AttackQueue.EnemyTurn && !AttackQueue.AttackInProgress) break; }
	}

	[Fact]
	public void Scratch()
	{
		if (Environment.GetEnvironmentVariable("COMBAT_SCRATCH") == null) return;
		File.WriteAllText("/tmp/combat/scratch.txt", ""); log = new Log();
		GameHost.Echo = s => { if (s.StartsWith("TMP") || s.Contains("Exception") || s.StartsWith("   at") || s.StartsWith("error")) log.AppendLine(s); };
		TestGame.Boot(TestGame.NewDir());
		string sc = Environment.GetEnvironmentVariable("COMBAT_SCRATCH");
		if (sc == "1") {
		Play("Node09", 9, "A01F", "A02W");
		log.AppendLine("ALLIES " + PlayerPrefs.GetString("SelectedAlly0") + " " + PlayerPrefs.GetString("SelectedAlly1") + " " + Player.Character.Variant.name);
		for (int i = 0; i < 3 && !Game.Inst.EndOfRound; i++) { Player.Health = 1; UI.Inst.enemyAbilityBar.Fill(); MoveS(Element.Fire, 80); }
		} else {
		Play("Node02", 3, "A01F");
		log.AppendLine("START " + State());
		MoveS(Element.Ability); MoveS(Element.Ability);
		log.AppendLine("PRESS");
		TestGame.Run("call UI/Bars/Player.Pressed");
		Settle(60);
		log.AppendLine("LOSE PHASE");
		for (int i = 0; i < 2 && !Game.Inst.EndOfRound; i++) { Player.Health = 1; UI.Inst.enemyAbilityBar.Fill(); MoveS(Element.Fire, 80); }
		}
		log.AppendLine("END " + State() + " panel=" + PanelManager.Inst.GetPanel(PanelID.LevelComplete).anim.LastPlayed);
		GameHost.Echo = null;
	}
}
