using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One goal of a target-block segment: clear amount blocks of an element or blockers of a trap type.
/// </summary>
[Serializable]
public class BlockToMatch
{
	public TargetBlock targetBlock;
	public int amount;

	public int Left { get; set; }

	bool IsTrap { get { return Enum.IsDefined(typeof(TrapBlocker.Type), targetBlock.ToString()); } }

	public bool Is(Element element)
	{
		return !IsTrap && this.ToElement() == element;
	}

	public bool Is(TrapBlocker.Type type)
	{
		return targetBlock.ToString() == type.ToString();
	}

	/// <summary>
	/// Sets every goal to its full amount at the start of the segment.
	/// </summary>
	public static void Reset(BlockToMatch[] blocks)
	{
		foreach (BlockToMatch b in blocks) b.Left = b.amount;
		Show(blocks);
	}

	/// <summary>
	/// Blocks of an element with an unfinished goal fly to the score holder.
	/// </summary>
	public static Transform WispTarget(BlockToMatch[] blocks, Element element)
	{
		return Array.Exists(blocks, b => b.Left > 0 && b.Is(element)) ? MonoSingleton<UI>.Inst.scoreHolder.transform : null;
	}

	/// <summary>
	/// Goals are shown on the MatchesRequiredA, B and C texts in array order.
	/// </summary>
	public static void Show(BlockToMatch[] blocks)
	{
		for (int i = 0; i < blocks.Length; i++)
			UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.MatchesRequiredA + i, blocks[i].Left.ToString());
	}

	/// <summary>
	/// Counts one hit against the first unfinished goal that fits; the hit that finishes the last
	/// goal starts the level-end bonus.
	/// </summary>
	public static void Count(BlockToMatch[] blocks, Func<BlockToMatch, bool> fits)
	{
		foreach (BlockToMatch b in blocks)
		{
			if (b.Left > 0 && fits(b))
			{
				b.Left--;
				Show(blocks);
				if (Array.TrueForAll(blocks, x => x.Left == 0)) MonoSingleton<Board>.Inst.LevelEndBonus();
				return;
			}
		}
	}
}
