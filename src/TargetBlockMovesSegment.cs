using System;
using UnityEngine;

/// <summary>
/// Move-limited mode won by clearing every goal in blocksToMatch.
/// </summary>
public class TargetBlockMovesSegment : TurnAttackSegment, TargetBlockSegment
{
	public BlockToMatch[] blocksToMatch;

	public bool IsWon { get { return Array.TrueForAll(blocksToMatch, b => b.Left == 0); } }

	public override void Init()
	{
		base.Init();
		PlayMusic();
		SpawnEnvironment();
		foreach (BlockToMatch b in blocksToMatch) b.Left = b.amount;
		BlockToMatch.Show(blocksToMatch);
	}

	public Transform GetWispTarget(Element element)
	{
		return Array.Exists(blocksToMatch, b => b.Left > 0 && b.Is(element)) ? MonoSingleton<UI>.Inst.scoreHolder.transform : null;
	}

	public void BlockMatched(Element element)
	{
		if (BlockToMatch.Count(blocksToMatch, b => b.Is(element))) MonoSingleton<Board>.Inst.LevelEndBonus();
	}

	public void TrapRemoved(TrapBlocker.Type type)
	{
		if (BlockToMatch.Count(blocksToMatch, b => b.Is(type))) MonoSingleton<Board>.Inst.LevelEndBonus();
	}

	/// <summary>
	/// A cloud that spreads adds one to an unfinished cloud goal.
	/// </summary>
	public void CloudSpawned()
	{
		foreach (BlockToMatch b in blocksToMatch)
			if (b.Left > 0 && b.Is(TrapBlocker.Type.Cloud)) b.Left++;
		BlockToMatch.Show(blocksToMatch);
	}
}
