/*
 * Runs queued attacks one at a time as coroutines. Init must be called first: it creates the queue
 * and wisp lists, then starts MonitorQueue. The monitor polls each frame and starts a
 * StartAttackQueue runner when none is counted and attacks are waiting. The runner dequeues each
 * attack, starts its Trigger coroutine and waits until AttackInProgress becomes false before
 * taking the next. ClearQueue and StopAttackQueue stop runners and empty the queue.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using MovementRecords;
using CustomUtils;

public class AttackQueue : MonoSingleton<AttackQueue> {
	public float characterAttackInterval;
	public float wispAttackInterval;
	public float enemyAttackInterval; 

	private IEnumerator queueCoroutine;
    private IEnumerator attackCoroutine;
    private IEnumerator monitorCoroutine;

    private MonoBehaviour d_mb;
    public Coroutine d_cr;
    /// <summary>
    /// Counts queue runners under way; the monitor starts a new runner only while this is zero.
    /// </summary>
    private int d_queues = 0;

	public bool OnlyContainsEnemyAttack {
		get {
			return Queue.Count == 1 && (Queue.First () is EnemyAttack);
		}
	}

	public bool ContainsEnemyAttack {
		get {
			foreach (var a in Queue) {
				if (a is EnemyAttack) {
					return true;
				}
			}
			return false;
		}
	}

	public bool ContainsEnemySpecialAttack {
		get {
			foreach (var a in Queue) {
				if (a is EnemySpecialAttack) {
					return true;
				}
			}
			return false;
		}
	}

    public bool StunLocked {
        get {
            // True only when no runner is counted, the player has stunned turns left, blocks are
            // settled and no wisps are active.
            return d_queues == 0 && (Queue != null) && Player.StunnedTurnsLeft > 0 && Game.BlocksSettled && MonoSingleton<Effects>.Inst.AllActiveWisps.Count == 0;
        }
    }

	//Queue
	public static bool QueueActive {get; private set;}
	public static bool AttackInProgress {get; set;}
	public static IAttack CurrentAttack{get;set;}
	public static List<Effects.ChargeWisp> CurrentChargeWisps {get;set;}
	public static List<Effects.DamageWisp> CurrentDamageWisps {get;set;}
	public static int AttackingDamageWisps {get;set;}
    public static Queue<IAttack> Queue {get; private set;}
	public static int CumulativeInactiveElementDamage {get;set;}
    public static bool EnemyTurn { get; set; }
    public static bool EnemyTurnSkipped { get; set; }

	//wisps
	public float LastAttackWistTime { get; set;}

    //Other Attacks
    public static bool PendingTrap { get; internal set; }
    // The enemy's move is queued or under way: its own round end hands input back.
    public static bool PendingEnemyAttack { get { return Queue != null && Inst.ContainsEnemyAttack || AttackInProgress && CurrentAttack is EnemyAttack; } }

	void Start (){
		AttackInProgress = false;
	}

    public void Init() {
        Queue = new Queue<IAttack>();
        CurrentChargeWisps = new List<Effects.ChargeWisp>();
        CurrentDamageWisps = new List<Effects.DamageWisp>();
        d_mb = this; 
        EnemyTurn = false;
        AttackInProgress = false;
        Enemy.SpecialAttacking = false; 

        StartCoroutine(monitorCoroutine = MonitorQueue());
    }

    IEnumerator MonitorQueue() {
        while (true) {
            if (d_queues == 0 && Queue != null && Queue.Count > 0) {
                StartCoroutine(queueCoroutine = StartAttackQueue());
            }

            if (StunLocked) {
                // While stun locked, the monitor waits on a two-second timer loop that ends once
                // StunLocked turns false, with a callback that calls Board.UpdateMatches.
                yield return StartCoroutine(EdUtils.TimerLoopWithCondition(2f, () => !StunLocked, null, () => {
                    MonoSingleton<Board>.Inst.UpdateMatches(delayOverride: false);
                }, false));
            } 

            yield return null; 
        }
    }

	public void ClearQueue (){
        if (queueCoroutine != null) {
            // Flags and the count are reset only if a runner is referenced, but the queue is
            // emptied either way; the guard keeps the count from going below zero.
            AttackInProgress = false;
            QueueActive = false;
            StopCoroutine(queueCoroutine);

            if (d_queues > 0) {
                d_queues--;
            }
        }
		Queue.Clear ();
	}

	public void EnqueueAttack (IAttack attack){
		Queue.Enqueue (attack);
	}

	IEnumerator StartAttackQueue (){
        d_queues++;

        // The count is checked again after each attack, so attacks enqueued while one runs are
        // handled by the same runner.
        while (Queue.Count > 0) {
			CurrentAttack = Queue.Dequeue ();
			QueueActive = true;
			AttackInProgress = true;

			StartCoroutine (attackCoroutine = CurrentAttack.Trigger ());

			// The next attack starts only once AttackInProgress is false.
			while (AttackInProgress) {
				yield return null;
			}
		} 

        // The runner stays counted for one more frame after the queue empties, so the monitor
        // can't start another runner in that frame.
        yield return null;

        d_queues--;
		QueueActive = false;
        queueCoroutine = null;
    }

	/// <summary>
	/// With final false, only the current attack and runner stop; the monitor keeps polling and
	/// will start a runner for later attacks.
	/// </summary>
	public void StopAttackQueue (bool final = true) {
        if (monitorCoroutine != null && final) {
            StopCoroutine (monitorCoroutine);
        }

        if (attackCoroutine != null) {
			StopCoroutine (attackCoroutine);
		}

        if (queueCoroutine != null) {
            StopCoroutine(queueCoroutine);
        }

        Queue.Clear ();
		
        // No runner is left processing, whether or not the monitor goes on.
        QueueActive = false;
        // Resetting to zero lets the monitor start a fresh runner for the next enqueued attack.
        d_queues = 0;
    }
}
