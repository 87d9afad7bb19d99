// Stand-in for the Unity engine (Unity 5): UnityEngine.UI graphics. Nothing is drawn; the values
// the game sets are kept.
namespace UnityEngine.UI
{
	public abstract class UIBehaviour : MonoBehaviour { }

	public abstract class Graphic : UIBehaviour
	{
		static Material defaultGraphicMaterial;

		[SerializeField] Color m_Color = new Color(1, 1, 1, 1);
		[SerializeField] Material m_Material;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }

		public virtual Material material
		{
			get
			{
				if (m_Material != null) return m_Material;
				// Unity takes this fallback from Canvas.GetDefaultCanvasMaterial; this stub builds
				// a bare Material with that name and render queue instead.
				if (defaultGraphicMaterial == null) defaultGraphicMaterial = new Material { name = "Default UI Material", renderQueue = 3000 };
				return defaultGraphicMaterial;
			}
			set { m_Material = value; }
		}
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		[SerializeField] Sprite m_Sprite;
		[SerializeField] float m_FillAmount = 1f;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
	}

	public class Text : MaskableGraphic
	{
		[SerializeField] string m_Text = "";

		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
	}
}
