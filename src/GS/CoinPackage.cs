/*
 * Coin packages whose underlying values equal the numbers in their names: 100, 250 and 800.
 */
namespace GS
{
    public enum CoinPackage
    {
        Hundred = 100,
        TwoFifty = 250,
        EightHundred = 800,
    }
}
