/// <summary>
/// List of UI states.
/// </summary>
public enum UIState
{
	/// <summary>
	/// Map is 0, so it is the default UI state.
	/// </summary>
	Map,
	LevelSelect,
	TeamSelect,
	AlliesPanel,
	Equipment,
	MainGame,
	EORWin,
	EORLoss,
	MiniPreGame,
	MiniGame,
	MiniGameWin,
	MiniGameLoss,
    Store,
}
