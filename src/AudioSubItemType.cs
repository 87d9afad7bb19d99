/// <summary>
/// Tags a sub-item as either Clip (0) or Item (1).
/// </summary>
public enum AudioSubItemType
{
	Clip,
	Item
}
