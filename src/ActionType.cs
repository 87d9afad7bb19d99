/// <summary>
/// Declares five action kinds; None is the fourth, so its value is 3.
/// </summary>
public enum ActionType
{
	Walk,
	Jump,
	Attack,
	None,
	Chest
}
