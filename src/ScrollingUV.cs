/*
 * Scrolls texture offsets on a per-object copy of the renderer's material, using _MainTex when no
 * properties are listed, and writes one shared offset to every listed property on each physics
 * step.
 */
using UnityEngine;

public class ScrollingUV : MonoBehaviour
{

	public Renderer 	target;
	public string[]		targetProperties;
		
	public bool			autoScroll = false;
	public Vector2		scrollValue;
	public Vector2		scrollRate;

	private Material	mat;


	private void Awake() {
		if ( targetProperties.Length == 0 ) {
			targetProperties = new string[1];
			targetProperties[0] = "_MainTex";
		}

		// Copying the shared material keeps the scrolling from affecting other renderers;
		// OnDestroy frees the copy.
		mat = Instantiate( target.sharedMaterial );
		target.material = mat;

		for ( int i = 0; i < targetProperties.Length; i++ ) {
			scrollValue = mat.GetTextureOffset( targetProperties[i] );
		}
	}

	private void OnDestroy() {
		Destroy( mat );
	}

	private void FixedUpdate() {
		if ( autoScroll ) {
			scrollValue += scrollRate * Time.fixedDeltaTime;
		}

		for ( int i = 0; i < targetProperties.Length; i++ ) {
			mat.SetTextureOffset(targetProperties[i], scrollValue);
		}
	}
}
