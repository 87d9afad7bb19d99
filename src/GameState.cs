/// <summary>
/// Enum to represent the different states in a game.
/// </summary>
public enum GameState
{
	/// <summary>
	/// WaitingForInput is 0, so it is the default game state.
	/// </summary>
	WaitingForInput,
    PlayerAttack,
    EnemyAttack,
    GameOver,
    SpecialAttack,
    Healing,
    Gacha,
}
