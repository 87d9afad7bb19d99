/// <summary>
/// Three relative strengths, Stronger, Weaker and Same, numbered 0 to 2.
/// </summary>
public enum ElementStrength
{
    Stronger,
    Weaker,
    Same
}
