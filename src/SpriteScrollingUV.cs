/*
 * Scrolls the sprite material's _MainTex offset each physics step, advancing by scrollRate when
 * autoScroll is on and otherwise using scrollValue as set.
 */
using UnityEngine;

public class SpriteScrollingUV : MonoBehaviour
{

	public SpriteRenderer 	target;
	public bool			autoScroll = false;
	public Vector2		scrollValue;
	public Vector2		scrollRate;

	private Material	mat;


	private void Awake() {	
		mat = target.material;
	}

	private void FixedUpdate() {
		if ( autoScroll ) {
			scrollValue += scrollRate * Time.fixedDeltaTime;
		}

		mat.SetTextureOffset("_MainTex", scrollValue);
	}
}
