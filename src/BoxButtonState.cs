/// <summary>
/// The states are implicit ints from 0, so reordering changes any stored state.
/// </summary>
public enum BoxButtonState
{
    Locked, // Through level progression
    Ready, // Ready to be opened for the first time
    Timer, // Currently within the timer
    Open // Available to open
}
