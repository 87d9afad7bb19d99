using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Chase mode: the character runs through the environment and stops at each obstacle, which is
/// passed by matching its element matchesRequired times before the timer runs out; the time left
/// carries on to the next obstacle. The pursuers and the fog are children of the environment named
/// Washi, Karasu and Fog, the pursuers' spots WashiLoc and KarasuLoc ride on the fog; obstacle i is
/// child i of the environment's obstacles.
/// </summary>
public class ExplorationSegment : TimeAttackSegment
{
	public Obstacle[] obstacles;
	public float walkScrollSpeed;
	public float jumpScrollSpeed;
	public float fallBackSpeed;
	public float environmentEndDistance;
	public float intenseMusicTime;
	public float timerFlashTime;

	public ExplorationEnvironment ExpEnv { get; set; }
	public Transform FogT { get; set; }
	public Transform WashiT { get; set; }
	public Transform KarasuT { get; set; }
	public Transform WashiLoc { get; set; }
	public Transform KarasuLoc { get; set; }
	public Animator WashiAnim { get; set; }
	public Animator KarasuAnim { get; set; }
	public Obstacle CurrentObstacle { get; set; }
	public int CurrentObstacleNum { get; set; }
	public float TimeLeftAtNextObstacle { get; set; }
	public ActionType State { get; set; }
	public bool ReadyForMatch { get; set; }
	int matchesMade;

	public override void Init()
	{
		base.Init();
		PlayMusic();
		SpawnEnvironment();
		ExpEnv = EnvT.GetComponent<ExplorationEnvironment>();
		ExpEnv.Segment = this;
		FogT = EnvT.Find("Fog");
		WashiT = EnvT.Find("Washi");
		KarasuT = EnvT.Find("Karasu");
		WashiLoc = FogT.Find("WashiLoc");
		KarasuLoc = FogT.Find("KarasuLoc");
		WashiAnim = WashiT.GetComponent<Animator>();
		KarasuAnim = KarasuT.GetComponent<Animator>();
		for (int i = 0; i < obstacles.Length; i++)
			obstacles[i].instance = ExpEnv.obstacles.GetChild(i);
		TimeLeftAtNextObstacle = timeLimit;
		CurrentObstacleNum = matchesMade = 0;
		CurrentObstacle = obstacles.Length > 0 ? obstacles[0] : null;
		ReadyForMatch = false;
		State = ActionType.Walk;
	}

	public override void PlayMusic()
	{
		AudioController.Play("Music_Time");
	}

	public void MatchMade()
	{
		if (!ReadyForMatch) return;
		matchesMade++;
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.MatchesForAction, Mathf.Max(CurrentObstacle.matchesRequired - matchesMade, 0).ToString());
		if (matchesMade >= CurrentObstacle.matchesRequired) PassObstacle();
	}

	/// <summary>
	/// Stops the obstacle's timer and fog, and attacks the obstacle; the attack's animation events
	/// carry the chase on.
	/// </summary>
	public void PassObstacle()
	{
		ReadyForMatch = false;
		TimeLeftAtNextObstacle = MonoSingleton<Board>.Inst.TimeLeft;
		Game.Inst.StopTimers();
		if (ExpEnv.MovementCoroutine != null) ExpEnv.StopMovement();
		State = ActionType.Attack;
		Player.Character.characterAnim.SetTrigger("Attack");
	}

	public void AttackConnect()
	{
		var look = CurrentObstacle.instance.GetComponent<FunctionalityLookup>();
		if (look && look.anim) look.anim.SetTrigger("Out");
	}

	public void AttackEnd()
	{
		CurrentObstacle.instance.gameObject.SetActive(false);
		matchesMade = 0;
		CurrentObstacleNum++;
		CurrentObstacle = CurrentObstacleNum < obstacles.Length ? obstacles[CurrentObstacleNum] : null;
		UiHookup<AnimationField.DataField, Animator, string>.UpdateUiElement(AnimationField.DataField.TargetBlockA, "Off");
		State = ActionType.Jump;
		Player.Character.characterAnim.SetTrigger("Jump");
	}

	public void JumpLanded()
	{
		State = ActionType.Walk;
	}

	public void JumpFinished()
	{
		Player.Character.characterAnim.SetTrigger("Run");
	}

	/// <summary>
	/// The character has left the far end of the environment with every obstacle passed.
	/// </summary>
	public void Exit()
	{
		MonoSingleton<Board>.Inst.LevelEndBonus();
	}
}
