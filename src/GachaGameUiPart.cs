/*
 * Drives one spawned tap or swipe target: Trigger shrinks outerT from size down to 1 while
 * TimeLeft counts down to 0, then Out counts TimeLeft negative and reports a miss to
 * GachaGame.Fail unless the coroutines are stopped first.
 */
using UnityEngine;

public class GachaGameUiPart : MonoBehaviour {
	public GachaPart.Type type;
	public float TimeLeft {get; private set;}
	public bool Active {get; private set;}
	public Transform outerT, rotateT;
	public Animator anim;
	public Transform touchStartPoint, touchEndPoint;
	public float touchDist;
	
	public GachaGameUiPart Trigger(float time, float size)
	{
		Active = true;
		outerT.localScale = Vector3.one * size;
		
		// The Zone cue fires when thresholdForPerfect remains, at the start of the early perfect
		// window.
		StartCoroutine(CustomUtils.EdUtils.PausableTimerLoop(time - MonoSingleton<GachaGame>.Inst.thresholdForPerfect, null, () => {
			anim.SetTrigger("Zone");
		}, () => Game.Paused, false));
		
		StartCoroutine(CustomUtils.EdUtils.PausableTimerLoop(time, f =>
		{
			outerT.localScale = Vector3.one * Mathf.Lerp(1, size, f);
			// The loop runs reversed (f goes from 1 to 0), so TimeLeft counts down from time to 0.
			TimeLeft = time * f;
		}, () => {
			Active = false;
			Out(MonoSingleton<GachaGame>.Inst.thresholdForPerfect);
			TimeLeft = 0;
		}, () => Game.Paused, true));
		
		return this;
	}
	
	public void Out(float time)
	{
		// This is the late window: TimeLeft runs from 0 to -time before the miss is reported.
		StartCoroutine(CustomUtils.EdUtils.PausableTimerLoop(time, f =>
		{
			outerT.localScale = Vector3.one * Mathf.Lerp(1, 0.75f, f);
			TimeLeft = -time * f;
		}, () =>
		{
			anim.SetTrigger("Fail");
			MonoSingleton<GachaGame>.Inst.Fail(this);
		}, () => Game.Paused, false));
	}
	
	public void Complete()
	{
		Active = false;
	}
	
	
	public void Destroy()
	{
		Pooling.Destroy(gameObject);
	}
}
