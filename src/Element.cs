/// <summary>
/// Elements numbered from zero; Nature through Water take 0 to 4, and Any is 5.
/// </summary>
public enum Element
{
    Nature,
    Fire,
    Moon,
    Sun,
    Water,
    Any,
    Empty,
    Heal,
    Origami,
    Attack,
    Ability,
    Gacha,
    Teal,
    Orange
}
