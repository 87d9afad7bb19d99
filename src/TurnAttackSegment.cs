/// <summary>
/// Init sets MatchLimit from the serialized matchLimit, adding additionalRetryTurns only while
/// Game.BuffedRetry is set.
/// </summary>
public abstract class TurnAttackSegment : LevelSegment
{
	public int matchLimit;
	public int additionalRetryTurns;

	public int MatchLimit { get; set; }
	public int successfulMatches { get; set; }

    public override void Init()
    {
	    MatchLimit = matchLimit + (Game.BuffedRetry ? additionalRetryTurns : 0);
    }
}
