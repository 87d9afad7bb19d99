/*
 * Passes a press to Controls when the button's type is Bomb; any other type does nothing.
 */
using UnityEngine;

public class PowerUpButton : MonoBehaviour {

	public PowerUp type;

	public void Down()
	{
		switch(type) 
		{
		case PowerUp.Bomb:
			Controls.Inst.BombPowerUpPressed ();
			break;
		}
	}
}
