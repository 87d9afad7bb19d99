/*
 * Declares an empty class whose only behavior comes from its MonoSingleton base.
 */
using UnityEngine;

public class GameCenterJalrovex : MonoSingleton<GameCenterJalrovex> {
}
