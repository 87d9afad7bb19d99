using System;

/// <summary>
/// Game-wide event hooks: whoever wants to hear of the event adds to its action.
/// </summary>
public static class EventHandler
{
    public static Action onPlayerDamageCausedGameOver;

    public static void PlayerDamageCausedGameOver()
    {
        if (onPlayerDamageCausedGameOver != null)
        {
            onPlayerDamageCausedGameOver();
        }
    }
}
