/// <summary>
/// Story character animations Shake, Bump, Out and In, with None last as value 4.
/// </summary>
public enum StoryCharacterAnimation
{
    Shake,
    Bump,
    Out,
    In,
    None
}
