/// <summary>
/// Three character sides, Player, Enemy and Action, numbered 0 to 2.
/// </summary>
public enum CharacterSide
{
    Player,
    Enemy,
    Action
}
