/*
 * Represents one board cell at row and col. It forwards touch events to Controls and animates the
 * block it holds into place. LerpBlock slides a swapped block, and DropBlock drops a block with
 * growing speed before handing it to BounceBlock. Each adds the block to Game.MovingBlocks, and
 * the finishing steps of LerpBlock and BounceBlock remove it. A bounce is tracked in the block's
 * MovementCoroutine so that LerpBlock or DisconnectBlock can stop it. DisconnectBlock detaches,
 * destroys or replaces the block, and ClearCurrentMatches empties match state and unsubscribes
 * from Board.clearMatches.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CustomUtils;

public class Tile : MonoBehaviour
{
	public int row, col;
	public Block CurrentBlock { get { return _currentBlock; } set { _currentBlock = value; } }
	public RectTransform RT { get; private set; }

	public int DropHeight { get; set; }

	public List<Match> CurrentMatches { get; set; }
	public bool ClearCurrentMatchesRegistered { get; set; }

	private Block _currentBlock;

	Vector2 prevPos;

	void Awake()
	{
		RT = transform as RectTransform;
	}

	public void TouchDown()
	{
		if (Settings.Inst.showDebug) Debug.Log("Down: " + row + ", " + col);
		Controls.Inst.TileTouched(this);
	}

	public void TouchUp()
	{
		if (Settings.Inst.showDebug) Debug.Log("Up: " + row + ", " + col);
		Controls.Inst.TileReleased();
	}

	public void TouchEnter()
	{
		if (Settings.Inst.showDebug) Debug.Log("Enter: " + row + ", " + col);
		Controls.Inst.TileEntered(this);
	}

	public void LerpBlock()
	{
		// Stops the block's tracked movement so two coroutines do not write its position at once.
		if (CurrentBlock.MovementCoroutine != null) StopCoroutine(CurrentBlock.MovementCoroutine);

		prevPos = CurrentBlock.RT.anchoredPosition;
		Game.MovingBlocks.Add(CurrentBlock);
		// d is the curve's duration; t is multiplied by it before the curve is evaluated, and the
		// end callback snaps the block exactly onto the tile.
		float d = EdUtils.Duration(Game.Inst.swapTileCurve);
		StartCoroutine(EdUtils.TimerLoop(d, (float t) =>
		{
			CurrentBlock.RT.anchoredPosition = Vector2.Lerp(prevPos, RT.anchoredPosition, Game.Inst.swapTileCurve.Evaluate(t * d));
		}, () => { CurrentBlock.RT.anchoredPosition = RT.anchoredPosition; Game.MovingBlocks.Remove(CurrentBlock); }));
	}

	public void DropBlock()
	{
		// Stone blocks stay where they are.
		if (CurrentBlock && CurrentBlock.type == BlockType.Stone) return;

		float speed = Board.Inst.blockInitialSpeed;
		if (Board.Inst.BonusesSpawned) speed *= Board.Inst.bonusBlockSpeedMultiplier;

		AudioController.Play("Spawn");
		Game.MovingBlocks.Add(CurrentBlock);
		// Stops before the step that would reach or pass the tile, or when the block is gone.
		// Example: a block 15 above the tile, at speed 1000 with deltaTime 0.02, has a step of 20.
		// Since 15 − 20 ≤ 0, the loop ends and the block snaps onto the tile instead of
		// overshooting.
		StartCoroutine(EdUtils.RepeatTilCondition(() => !CurrentBlock || CurrentBlock.RT.anchoredPosition.y - speed * Time.deltaTime <= RT.anchoredPosition.y, () =>
		{
			// Gravity is scaled by the same bonus multiplier as the starting speed.
			speed += Board.Inst.blockGravity * (Board.Inst.BonusesSpawned ? Board.Inst.bonusBlockSpeedMultiplier : 1) * Time.deltaTime;
			CurrentBlock.RT.anchoredPosition += new Vector2(0, -speed * Time.deltaTime);
		}, () =>
		{
			if (CurrentBlock) CurrentBlock.RT.anchoredPosition = RT.anchoredPosition;
			BounceBlock();
		}));
	}

	public void BounceBlock()
	{
		// Used blocks do not bounce.
		if (!CurrentBlock || Block.State.Used == CurrentBlock.CurrentState) return;

		AnimationCurve bc = new AnimationCurve();
		// Squish mode uses the first bounce curve plus the block's Bounce animation; otherwise the
		// second curve is used.
		if (Settings.Inst.squishOn)
		{
			bc = Board.Inst.bounceCurves[0];
			if (Settings.Inst.squishOn && CurrentBlock && CurrentBlock.anim) CurrentBlock.anim.SetTrigger("Bounce");
		}
		else bc = Board.Inst.bounceCurves[1];
		float bounceTime = EdUtils.Duration(bc);

		AudioController.Play("Spawn_Bounce");

		IEnumerator cr = EdUtils.TimerLoop(bounceTime, (f) =>
		{
			// Curve values are multiplied by TileDistance × Screen.height to give the upward
			// offset above the tile.
			CurrentBlock.RT.anchoredPosition = RT.anchoredPosition + Vector2.up * bc.Evaluate(f * bounceTime) * (Board.Inst.TileDistance * Screen.height);
		}, () =>
		{
			CurrentBlock.RT.anchoredPosition = RT.anchoredPosition;
			CurrentBlock.MovementCoroutine = null;
			Game.MovingBlocks.Remove(CurrentBlock);
		});
		// Stored so that LerpBlock or DisconnectBlock can stop the bounce; the end callback clears
		// it.
		CurrentBlock.MovementCoroutine = cr;
		StartCoroutine(cr);
	}

	public void DisconnectBlock(bool isAnimating = true)
	{
		if (isAnimating) Game.AnimatingBlocks.Remove(CurrentBlock);
		if (!CurrentBlock) return;

		// Stopping a running movement also removes the block from MovingBlocks, since that
		// movement's end callback will not run.
		if (CurrentBlock.MovementCoroutine != null)
		{
			StopCoroutine(CurrentBlock.MovementCoroutine);
			Game.MovingBlocks.Remove(CurrentBlock);
		}

		CurrentBlock.RemoveTrapBlocker(false);

		// Blocks with a SpawnOnRemove replacement, except Origami, are swapped in place and stay
		// on this tile. Line blocks take the orientation of the match that removed them.
		if (CurrentBlock.SpawnOnRemove && CurrentBlock.type != BlockType.Origami)
		{
			Direction dir = CurrentBlock.MatchDir;
			CurrentBlock = Pooling.Swap(CurrentBlock.gameObject, CurrentBlock.SpawnOnRemove).GetComponent<Block>();
			CurrentBlock.CurrentTile = this;
			if (CurrentBlock.type == BlockType.Horizontal || CurrentBlock.type == BlockType.Vertical)
			{
				switch (dir)
				{
					case Direction.Horizontal:
						CurrentBlock.type = BlockType.Horizontal;
						CurrentBlock.verticalContainer.SetActive(false);
						CurrentBlock.horizontalContainer.SetActive(true);
						break;
					case Direction.Vertical:
						CurrentBlock.type = BlockType.Vertical;
						CurrentBlock.verticalContainer.SetActive(true);
						CurrentBlock.horizontalContainer.SetActive(false);
						break;
				}
			}
		}
		else
		{
			// An animating removal keeps the block alive under the effects holder; otherwise the
			// block goes back to the pool. Either way the tile is left empty.
			if (isAnimating) CurrentBlock.RT.SetParent(UI.Inst.effectsHolder);
			else Pooling.Destroy(CurrentBlock.gameObject);
			CurrentBlock = null;
		}

		ClearCurrentMatches();
	}

	public bool IsSpecialBlockMatchable
	{
		// False only when the block has a swamp trap blocker; an empty tile counts as matchable.
		get { return !CurrentBlock || !CurrentBlock.CurrentTrapBlocker || CurrentBlock.CurrentTrapBlocker.type != TrapBlocker.Type.Swamp; }
	}

	public void ClearCurrentMatches()
	{
		if (CurrentMatches != null) CurrentMatches.Clear();

		// The registered flag pairs the unsubscribe with one earlier subscription, so repeated
		// calls do not unsubscribe twice.
		if (ClearCurrentMatchesRegistered)
		{
			Board.Inst.clearMatches -= ClearCurrentMatches;
			ClearCurrentMatchesRegistered = false;
		}
	}
}
