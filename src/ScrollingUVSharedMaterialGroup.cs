/*
 * Scrolls one texture offset on a material held by a ShareMaterial component, so every object
 * using that material moves together; the script disables itself when none is assigned.
 */
using UnityEngine;

public class ScrollingUVSharedMaterialGroup : MonoBehaviour
{

	[SerializeField] private ShareMaterial	shareMaterial;
	[SerializeField] private string			uvName = "_MainTex";
	[SerializeField] private Vector2		speed = Vector2.zero;

	private Vector2 offset;
	private bool uvSpecified;


	private void Awake() {
		if ( shareMaterial == null ) {
			Debug.LogError( "Could not find renderer for GameObject '" + name + "' (parent '" + (transform.parent ? transform.parent.name : "none") + "')" );
			enabled = false;
			return;
		}
	}

	private void Update() {

		offset += speed * Time.deltaTime;
		
		if ( speed.x != 0 ) {
			// Drops the integer part so the offset stays within (-1, 1); for example, 2.3 becomes
			// 0.3.
			offset.x -= (int)offset.x;
		}
		
		if ( speed.y != 0 ) {
			offset.y -= (int)offset.y;
		}

		if ( uvSpecified ) {
			shareMaterial.SharedMat.mainTextureOffset = offset;
		} else {
			shareMaterial.SharedMat.SetTextureOffset(uvName, offset);
		}
	}
}
