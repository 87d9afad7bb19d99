/*
 * Runs the time-limited goal mode. Init does the base setup, music and environment before
 * resetting blocksToMatch, and each matched block or removed trap counts against the goals it fits
 * through BlockToMatch.Count.
 */
using UnityEngine;

/// <summary>
/// Time-limited variant of TargetBlockMovesSegment.
/// </summary>
public class TargetBlockTimeSegment : TimeAttackSegment, TargetBlockSegment
{
	public BlockToMatch[] blocksToMatch;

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
}
