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
		foreach (BlockToMatch b in blocksToMatch) b.Left = b.amount;
		BlockToMatch.Show(blocksToMatch);
	}

	public Transform GetWispTarget(Element element)
	{
		return System.Array.Exists(blocksToMatch, b => b.Left > 0 && b.Is(element)) ? MonoSingleton<UI>.Inst.scoreHolder.transform : null;
	}

	public void BlockMatched(Element element)
	{
		if (BlockToMatch.Count(blocksToMatch, b => b.Is(element))) MonoSingleton<Board>.Inst.LevelEndBonus();
	}

	public void TrapRemoved(TrapBlocker.Type type)
	{
		if (BlockToMatch.Count(blocksToMatch, b => b.Is(type))) MonoSingleton<Board>.Inst.LevelEndBonus();
	}
}
