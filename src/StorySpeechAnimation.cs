/// <summary>
/// Speech animations Bump, In, Out and Shake, numbered 0 to 3.
/// </summary>
public enum StorySpeechAnimation
{
    Bump,
    In,
    Out,
    Shake
}
