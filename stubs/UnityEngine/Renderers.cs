// Stand-in for UnityEngine (Unity 5): Renderer, SpriteRenderer, MeshRenderer, TrailRenderer, ParticleSystem, CanvasGroup,
// Gizmos - components that hold their values (nothing is drawn).
using System;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		public string sortingLayerName = "Default";
		[SerializeField] Material[] m_Materials = new Material[0];
		[NonSerialized] bool instanced;

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
		}
		public Material[] sharedMaterials { get { return (Material[])m_Materials.Clone(); } set { m_Materials = (Material[])value.Clone(); instanced = false; } }

		// As in Unity, material(s) give this renderer its own copies of the shared materials on first use.
		public Material[] materials
		{
			get
			{
				if (!instanced)
				{
					instanced = true;
					for (int i = 0; i < m_Materials.Length; i++)
						if (m_Materials[i] != null) m_Materials[i] = Object.Instantiate(m_Materials[i]);
				}
				return (Material[])m_Materials.Clone();
			}
			set { m_Materials = (Material[])value.Clone(); instanced = true; }
		}
		public Material material
		{
			get { Material[] m = materials; return m.Length > 0 ? m[0] : null; }
			set { sharedMaterial = value; instanced = true; }
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class MeshRenderer : Renderer { }

	public class TrailRenderer : Renderer
	{
		public float startWidth = 1;
		public float time = 5;
	}

	public class ParticleSystem : Component
	{
		public Color startColor = Color.white;
		public float startSize = 1;
		public float startSpeed = 5;
		public float gravityModifier;
		[NonSerialized] bool playing;

		public void Play() { playing = true; }
		public void Stop() { playing = false; }
		/// <summary>
		/// Clear does nothing here; Unity removes all live particles, and this stub emits none.
		/// </summary>
		public void Clear() { }
	}

	public class CanvasGroup : Component
	{
		public float alpha = 1;
	}

	public static class Gizmos
	{
		public static Color color = Color.white;
		public static void DrawLine(Vector3 from, Vector3 to) { }
	}
}
