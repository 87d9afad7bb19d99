/*
 * Keeps a static connectivity flag, read by ReadyForAd, and toggles the gem store UI only when it
 * changes.
 */
using UnityEngine;

public class ConnectionMonitor : MonoSingleton<ConnectionMonitor>
{
	public static bool Connected { get; private set; }

	public static void UpdateConnection(bool connected)
	{
		if (Connected != connected)
		{
			Connected = connected;
			UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.GemStore, Connected);
		}
	}
}
