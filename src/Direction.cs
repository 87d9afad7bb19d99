/// <summary>
/// Directions Horizontal and Vertical, with None last as value 2.
/// </summary>
public enum Direction
{
    Horizontal,
    Vertical,
    None
}
