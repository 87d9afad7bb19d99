/*
 * Puts a texture on the main material of the Renderer on this object, which is looked up and
 * registered on the first enable.
 */
using UnityEngine;

public class TextureField : UiHookup<TextureField.DataField, Renderer, Texture> {
  public enum DataField {
    MainMenuBoat,
    MainMenuBg,
    MainMenuWave,
    MainMenuWaveBg,
    ChapterMap1,
    ChapterMap2,
    ChapterMap3,
    ChapterMap4,
    ChapterMap5,
    ChapterMapBG,
    ChapterMapEdgeBG,
    ChapterMap6,
    ChapterMap7,
    ChapterMap8,
    ChapterMap9,
    ChapterMap10,
  }
  public DataField type;

  new Renderer renderer;

  void OnEnable() {
    if (!renderer) {
      renderer = GetComponent<Renderer>();
      RegisterDisplayField(this, renderer, type);
    }
  }

  public override void UpdateField(Texture texture) {
    // Reading material gives this renderer its own copy of the material, so the texture does not
    // reach other renderers that share the original.
    renderer.material.mainTexture = texture;
  }

  public override void HideField() {
    renderer.gameObject.SetActive(false);
  }

  public override void ShowField() {
    renderer.gameObject.SetActive(true);
  }
}
