/*
 * Holds the state and behaviour of one trap drawn over a board block. Init sets it up by its Type,
 * Damage counts hits down for the types that take damage, and a bomb counts completed turns
 * through TurnDown until it explodes. Traps creates these objects and links each one to a block,
 * and the block's CurrentTrapBlocker points back here. Remove takes the trap off the matching
 * Traps list where there is one, shows the block again and returns the object to the pool through
 * Destroy.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TrapBlocker : MonoBehaviour {
	public RectTransform RT { get; set; }
	public int Power { get; set; }
	public Block CurrentBlock { get; set; }
	public Tile CurrentTile { get; private set; }
	public Direction dir { get; set; }
	public int Health { get; private set; }
	public Type type;
	public Animator anim;
	public bool lockPosition;
	public float damageInterval;
	public int hitsToKill;
	public Image lanternBlock;
	public Image lanternOutline;
	/// <summary>
	/// Set only for Frozen, Chain, Urn and Grass in Init. While it is false, Damage ignores hits,
	/// and that includes the damageInterval pause after each hit that is not the last.
	/// </summary>
	bool damagable;
	public enum Type
	{
		None,
		Bomb = 10,
		Frozen = 20,
		Chain = 30,
		Urn = 40,
		Bramble = 50,
		Swamp = 55,
		Lantern = 60,
		Cloud = 70,
		Grass = 80,
		Navigation = 90
	}
	/// <summary>
	/// Turn countdown for a bomb. Only bombs subscribe TurnDown to turn completion.
	/// </summary>
	int turnsTilUse;
	bool turnSubscribed;
	public TrapBlocker Init(Tile tile, int health = 0) {
		RT = GetComponent<RectTransform>();
		switch (type) {
			case Type.Bomb:
				Power = ((EnemyVariant)Enemy.Character.Variant).trapPower;
				// Starts one above the setting because TurnDown decrements before it checks for
				// zero.
				turnsTilUse = Traps.Inst.turnsTilBombDetonation + 1;
				Game.Inst.turnComplete += TurnDown;
				turnSubscribed = true;
				AudioController.Play("Bomb_Fuse");
				break;
			case Type.Frozen:
			case Type.Chain:
			case Type.Urn:
			case Type.Grass:
				// Chains come in through Init(tile) with health 0. Their Health is 0, so the first
				// Damage call drops it to -1 and destroys the chain.
				Health = health;
				damagable = true;
				break;
		}
		if (type == Type.Frozen || type == Type.Grass) {
			// Health 3 and any value not listed, including the default 0, show the full state; 2
			// and 1 show the worn states.
			switch (health) {
				case 3:
				default:
					anim.SetTrigger("Full");
					break;
				case 2:
					anim.SetTrigger("Mid");
					break;
				case 1:
					anim.SetTrigger("Base");
					break;

			}

		}
		CurrentTile = tile;
		return this;
	}
	public void SpawnFinished() {
		Game.AnimatingBlocks.Remove(CurrentBlock);
		AttackQueue.PendingTrap = false;
	}
	public void TurnDown() {
		turnsTilUse--;
		switch (type) {
			case Type.Bomb:
				// The block is matched, used, dropped and removed before the explosion plays.
				// Selection stays locked and drop scoring is turned off before the board drops one
				// second later.
				if (turnsTilUse == 0) {
					CurrentBlock.Match(CurrentBlock.CurrentTile, MatchEffect.Regular, false, false);
					CurrentBlock.Use();
					CurrentBlock.Drop();
					CurrentBlock.Remove();
					Game.SelectionLocked = true;
					Board.DisregardScoringForDrop = true;
					anim.Play("Explosion", 0, 0);
					AudioController.Stop("Bomb_Fuse");
					StartCoroutine(CustomUtils.EdUtils.Delay(1f, () => {
						Board.Inst.DropBlocks(false);
					}));
					
				} else {
					// Example: with turnsTilBombDetonation 3, turnsTilUse goes from 4 to 3, 2 and
					// 1, which shows Idle1, Idle2 and Idle3, and the fourth completed turn
					// explodes.
					string idleStateName = "Idle" + (Traps.Inst.turnsTilBombDetonation - turnsTilUse + 1);
					anim.Play(idleStateName, 0, 0);
				}
				break;
		}
	}
	public void Damage() {
		if (damagable) {
			Health--;
			if (Health > 0) {
				anim.SetTrigger("Next");
				damagable = false;
				// The re-arm delay runs on Game's coroutine runner, not on this object's, so
				// deactivating this object does not stop it.
				Game.Inst.StartCoroutine(CustomUtils.EdUtils.Delay(damageInterval, () => {
					damagable = true;
				}));
				// A grass trap at one health shows the block underneath. This matches SpawnGrass,
				// which hides the block only when health is above 1.
				if(type == Type.Grass && Health <= 1) {
					CurrentBlock.anim.gameObject.SetActive(true);
				}
			} else {
				switch (type) {
					case Type.Frozen:
					case Type.Urn:
					case Type.Grass:
						anim.SetTrigger("Out");
						CurrentBlock.anim.gameObject.SetActive(true);
						CurrentBlock.RemoveTrapBlocker(true);
						Game.AnimatingBlocks.Remove(CurrentBlock);
						CurrentBlock.anim.SetBool("Inactive", false);
						break;
					case Type.Chain:
						anim.SetTrigger("Destroyed");
						AudioController.Play("Bomb_Explo");
						Traps.Inst.Chains.Remove(this);
						// Every block in the chain's row or column shares this one TrapBlocker, so
						// the whole board is scanned to clear each reference.
						foreach (Tile[] row in Board.Inst.Tiles) {
							foreach (Tile tile in row) {
								if(tile.CurrentBlock && tile.CurrentBlock.CurrentTrapBlocker && tile.CurrentBlock.CurrentTrapBlocker == this) {
									tile.CurrentBlock.CurrentTrapBlocker = null;
								}
							}
						}
						break;
				}
				
			}
		}
	}
	public void DamagePlayer() {
		// Sends a damage wisp worth Power from the trap's position to the player. Init sets Power
		// only for bombs.
		new Effects.DamageWisp(RT.position, Power, 1f, 1, CharacterSide.Player).FloatToCharacter();
	}
	public void Destroy() {
		// A swamp ignores Destroy except during Board.InitialDrop. Outside that phase, Remove
		// shows the block again but leaves the swamp object in place and in SwampTiles.
		if (type == Type.Swamp && !Board.InitialDrop) {
			return;
		}
		// Unsubscribing stops this pooled object from still counting turns after it goes back to
		// the pool.
		if (turnSubscribed) {
			Game.Inst.turnComplete -= TurnDown;
		}
		if(type == Type.Bomb) {
			CurrentBlock.gameObject.SetActive(true);
		}
		Pooling.Destroy(gameObject);
	}
	/// <summary>
	/// Only Lantern, Cloud and Navigation traps are taken off a Traps list here; every other type
	/// stays in its list.
	/// </summary>
	public void Remove() {
		CurrentBlock.anim.gameObject.SetActive(true);
		if(type == Type.Lantern) {
			Traps.Inst.Lanterns.Remove(this);
		}
		if(type == Type.Cloud) {
			Traps.Inst.Clouds.Remove(this);
		}
		if (type == Type.Navigation) {
			Traps.Inst.NavigaionBlocks.Remove(this);
		}
		Game.AnimatingBlocks.Remove(CurrentBlock);
		Destroy();
	}
	/// <summary>
	/// A chain covers a whole row (Horizontal) or column (Vertical), so its neighbours are the
	/// tiles in the lines on either side of its anchor block. For other types, a distance under 1.1
	/// tile spacings accepts the four orthogonal neighbours at 1.0 and the trap's own tile at 0,
	/// but not diagonals at about 1.41.
	/// </summary>
	public bool IsAdjacent(Tile tile) {
		if (type == Type.Chain ) {
			switch (dir) {
				case Direction.Horizontal:
				default:
					return tile.row == CurrentBlock.CurrentTile.row + 1 || tile.row == CurrentBlock.CurrentTile.row - 1;
				case Direction.Vertical:
					return tile.col == CurrentBlock.CurrentTile.col + 1 || tile.col == CurrentBlock.CurrentTile.col - 1;
			}
		} else {
			return (tile.RT.position - CurrentBlock.CurrentTile.RT.position).magnitude < 1.1f * Board.Inst.TileDistance;
		}
	}

	public void Use() {

	}

	public void Drop() {

	}
}
