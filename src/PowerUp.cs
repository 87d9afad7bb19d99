/// <summary>
/// Power-up kinds, where Bomb is the only member, with value 0.
/// </summary>
public enum PowerUp
{
	Bomb,
}
