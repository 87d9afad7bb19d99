/// <summary>
/// Story stage positions Left, Center and Right, numbered 0 to 2.
/// </summary>
public enum StoryStageSide
{
    Left,
    Center,
    Right
}
