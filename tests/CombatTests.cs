using System;
using System.IO;
using System.Linq;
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
			+ " bombs=" + UnityEngine.Object.FindObjectsOfType<TrapBlocker>().Count(t => t.type == TrapBlocker.Type.Bomb) + " end=" + Game.Inst.EndOfRound;
	}

	[Fact]
	public void Scratch()
	{
		var log = new System.Text.StringBuilder();
		GameHost.Echo = s => log.AppendLine(s);
		TestGame.Boot(TestGame.NewDir());
		Play("Node02", 3, "A01F");
		log.AppendLine("START " + State());
		for (int i = 0; i < 30 && !Game.Inst.EndOfRound; i++)
		{
			if (Simulator.Inst.possibleMatches.Count == 0) { TestGame.Run("wait 1"); continue; }
			PossibleMatch m = Simulator.Inst.possibleMatches.FirstOrDefault(p => p.fromTileMatchPositions.Concat(p.toTileMatchPositions).Any(g => Board.Inst.Tiles[g.r][g.c].CurrentBlock && Board.Inst.Tiles[g.r][g.c].CurrentBlock.element == Element.Attack)) ?? Simulator.Inst.possibleMatches[0];
			log.AppendLine("MOVE " + m.fromTile.r + "," + m.fromTile.c + "->" + m.toTile.r + "," + m.toTile.c + " " + State());
			TestGame.Run("touch " + m.fromTile.r + " " + m.fromTile.c + " " + m.toTile.r + " " + m.toTile.c);
			for (int k = 0; k < 10; k++) { TestGame.Run("wait 1"); log.AppendLine("  " + State()); if (!Game.SelectionLocked && !AttackQueue.EnemyTurn) break; }
		}
		log.AppendLine("END " + State() + " panel=" + PanelManager.Inst.GetPanel(PanelID.LevelComplete).anim.LastPlayed);
		GameHost.Echo = null;
		File.WriteAllText("/tmp/combat-scratch.txt", log.ToString());
	}
}
