/// <summary>
/// Five currencies numbered from zero, Coins through Eggs, in the declared order.
/// </summary>
public enum Currency
{
    Coins,
    Gems,
    Notes,
    Paper,
    Eggs
}
