/// <summary>
/// Four darkenator types, Board, Stage, Enviro and Full, numbered 0 to 3.
/// </summary>
public enum DarkenatorType
{
    Board,
    Stage,
    Enviro,
    Full,
}
