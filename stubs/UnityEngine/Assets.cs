// Stand-in for the Unity engine (Unity 5): asset types. Sprites, textures and shaders are blank
// placeholders carrying a name; materials keep the values set on them; TextAsset holds file text.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class Texture : Object
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public class Texture2D : Texture { }

	public class Sprite : Object
	{
		public Texture2D texture { get; set; }
		public Rect rect { get; set; }

		/// <summary>
		/// Unity's Sprite has no public constructor, so sprites come from Sprite.Create or from
		/// assets; here this one leaves texture null.
		/// </summary>
		public Sprite() { }
		public Sprite(string name) { this.name = name; texture = new Texture2D { name = name }; }
	}

	public class Shader : Object
	{
		public Shader() { }
		internal Shader(string name) { this.name = name; }

		/// <summary>
		/// Unity gives null for a shader name it cannot find. Here any name returns a new
		/// placeholder shader with that name, and each call makes a different instance.
		/// </summary>
		public static Shader Find(string name) { return new Shader(name); }
	}

	public class Material : Object
	{
		Dictionary<string, Color> colors = new Dictionary<string, Color>();
		Dictionary<string, float> floats = new Dictionary<string, float>();
		Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

		public Shader shader { get; set; }
		public int renderQueue { get; set; }

		public Material() { renderQueue = 2000; }
		public Material(Shader shader) : this() { this.shader = shader; name = shader != null ? shader.name : ""; }
		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			renderQueue = source.renderQueue;
			colors = new Dictionary<string, Color>(source.colors);
			floats = new Dictionary<string, float>(source.floats);
			textures = new Dictionary<string, Texture>(source.textures);
			offsets = new Dictionary<string, Vector2>(source.offsets);
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }

		public Color GetColor(string name) { Color c; return colors.TryGetValue(name, out c) ? c : new Color(1, 1, 1, 1); }
		public void SetColor(string name, Color value) { colors[name] = value; }
		public float GetFloat(string name) { float f; floats.TryGetValue(name, out f); return f; }
		public void SetFloat(string name, float value) { floats[name] = value; }
		public Texture GetTexture(string name) { Texture t; textures.TryGetValue(name, out t); return t; }
		public void SetTexture(string name, Texture value) { textures[name] = value; }
		public Vector2 GetTextureOffset(string name) { Vector2 v; offsets.TryGetValue(name, out v); return v; }
		public void SetTextureOffset(string name, Vector2 value) { offsets[name] = value; }
	}

	public class TextAsset : Object
	{
		byte[] data;

		public TextAsset() : this("") { }
		public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
		internal TextAsset(byte[] bytes) { data = bytes; }

		public string text { get { return Encoding.UTF8.GetString(data); } }
		public byte[] bytes { get { return data; } }
	}
}
