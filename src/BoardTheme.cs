/// <summary>
/// Board themes numbered from zero, Normal through Swamp, in the declared order.
/// </summary>
public enum BoardTheme
{
    Normal,
    Snow,
    Plants,
    Nautical,
    Desert,
    Eclipse,
    Swamp,
}
