/// <summary>
/// Block kinds in which None is value 5, so Origami through Egg come after it numerically.
/// </summary>
public enum BlockType
{
    Regular,
    Horizontal,
    Vertical,
    Bomb,
    Stone,
    None,
    Origami,
    MatchT,
    MatchL,
    Egg
}
