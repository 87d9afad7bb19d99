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
		BlockToMatch.Reset(blocksToMatch);
	}

	public Transform GetWispTarget(Element element)
	{
		return BlockToMatch.WispTarget(blocksToMatch, element);
	}

	public void BlockMatched(Element element)
	{
		BlockToMatch.Count(blocksToMatch, b => b.Is(element));
	}

	public void TrapRemoved(TrapBlocker.Type type)
	{
		BlockToMatch.Count(blocksToMatch, b => b.Is(type));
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
