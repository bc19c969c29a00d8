// Stand-in for the Unity engine: cameras, renderers, materials, sprites, textures, Resources, TextAsset and Gizmos; they keep their state and draw nothing.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public bool orthographic;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public Rect rect = new Rect(0, 0, 1, 1);
		public Color backgroundColor = new Color(0.192f, 0.302f, 0.475f, 0f);
		public RenderTexture targetTexture;

		static Camera _main;
		static int _mainFrame = -1;

		public static Camera main
		{
			get
			{
				if (_mainFrame == Time.frameCount && IsMain(_main))
				{
					return _main;
				}
				_mainFrame = Time.frameCount;
				_main = Array.Find((Camera[])FindObjectsOfType(typeof(Camera)), IsMain);
				return _main;
			}
		}

		static bool IsMain(Camera c)
		{
			return c != null && c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera";
		}

		public int pixelWidth { get { return (int)((targetTexture != null ? targetTexture.width : Screen.width) * rect.width); } }
		public int pixelHeight { get { return (int)((targetTexture != null ? targetTexture.height : Screen.height) * rect.height); } }
		public float aspect { get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; } }

		float HalfHeight(float depth)
		{
			return orthographic ? orthographicSize : depth * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
		}

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			float x0 = rect.x * (targetTexture != null ? targetTexture.width : Screen.width);
			float y0 = rect.y * (targetTexture != null ? targetTexture.height : Screen.height);
			float u = (p.x - x0) / pixelWidth * 2f - 1f, v = (p.y - y0) / pixelHeight * 2f - 1f, h = HalfHeight(p.z);
			return transform.position + transform.rotation * new Vector3(u * h * aspect, v * h, p.z);
		}

		internal bool Sees(Bounds b)
		{
			Quaternion inv = Quaternion.Inverse(transform.rotation);
			Vector3 c = inv * (b.center - transform.position);
			Vector3 ex = inv * new Vector3(b.extents.x, 0, 0), ey = inv * new Vector3(0, b.extents.y, 0), ez = inv * new Vector3(0, 0, b.extents.z);
			Vector3 e = new Vector3(Math.Abs(ex.x) + Math.Abs(ey.x) + Math.Abs(ez.x), Math.Abs(ex.y) + Math.Abs(ey.y) + Math.Abs(ez.y), Math.Abs(ex.z) + Math.Abs(ey.z) + Math.Abs(ez.z));
			if (c.z + e.z < nearClipPlane || c.z - e.z > farClipPlane)
			{
				return false;
			}
			float h = HalfHeight(c.z + e.z);
			return Math.Abs(c.x) - e.x <= h * aspect && Math.Abs(c.y) - e.y <= h;
		}

		/// <summary>
		/// Draws no scene, unlike Unity: it only fills the target texture, if there is one, with
		/// the background color.
		/// </summary>
		public void Render()
		{
			if (targetTexture != null)
			{
				targetTexture.Fill(backgroundColor);
			}
		}
	}

	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] Material m_Material;
		public int sortingOrder;
		public string sortingLayerName = "Default";
		bool _instanced;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public Material sharedMaterial { get { return m_Material; } set { m_Material = value; _instanced = false; } }

		public Material material
		{
			get
			{
				if (!_instanced)
				{
					m_Material = m_Material != null ? new Material(m_Material) : new Material(Shader.Find("Default-Material"));
					m_Material.name += " (Instance)";
					_instanced = true;
				}
				return m_Material;
			}
			set
			{
				sharedMaterial = value;
			}
		}

		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		/// <summary>
		/// Unity counts any camera, including the editor's scene view. This stub checks only
		/// Camera.main, with its own rough frustum test.
		/// </summary>
		public bool isVisible
		{
			get
			{
				Camera cam = Camera.main;
				return enabled && gameObject.activeInHierarchy && cam != null && cam.Sees(bounds);
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;

		public override Bounds bounds
		{
			get
			{
				if (sprite == null)
				{
					return base.bounds;
				}
				Bounds s = sprite.bounds;
				Bounds b = new Bounds(transform.TransformPoint(s.min), Vector3.zero);
				for (int i = 1; i < 8; i++)
				{
					b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) == 0 ? s.min.x : s.max.x, (i & 2) == 0 ? s.min.y : s.max.y, (i & 4) == 0 ? s.min.z : s.max.z)));
				}
				return b;
			}
		}
	}

	public class LineRenderer : Renderer
	{
		[SerializeField] Vector3[] m_Positions = new Vector3[0];
		public float startWidth = 1f;
		public float endWidth = 1f;
		public Color startColor = Color.white;
		public Color endColor = Color.white;
		public bool useWorldSpace = true;
		bool _own;

		public void SetWidth(float start, float end)
		{
			startWidth = start;
			endWidth = end;
		}

		public void SetColors(Color start, Color end)
		{
			startColor = start;
			endColor = end;
		}

		public void SetVertexCount(int count)
		{
			Vector3[] p = new Vector3[count];
			Array.Copy(m_Positions, p, Math.Min(count, m_Positions.Length));
			m_Positions = p;
			_own = true;
		}

		public void SetPosition(int index, Vector3 position)
		{
			if (!_own)
			{
				SetVertexCount(m_Positions.Length);
			}
			m_Positions[index] = position;
		}

		public override Bounds bounds
		{
			get
			{
				if (m_Positions.Length == 0)
				{
					return base.bounds;
				}
				Bounds b = new Bounds(Point(0), Vector3.zero);
				for (int i = 1; i < m_Positions.Length; i++)
				{
					b.Encapsulate(Point(i));
				}
				return b;
			}
		}

		Vector3 Point(int i)
		{
			return useWorldSpace ? m_Positions[i] : transform.TransformPoint(m_Positions[i]);
		}
	}

	public class TextMesh : Component
	{
		public string text = "";
		public Color color = Color.white;
	}

	public class ParticleSystem : Component
	{
		public bool playOnAwake = true;
		public Color startColor = Color.white;
		bool _playing;
		int _emitted;

		public bool isPlaying { get { return _playing; } }
		public int particleCount { get { return _emitted; } }

		private void Awake()
		{
			_playing = playOnAwake;
		}

		public void Play()
		{
			_playing = true;
		}

		public void Stop()
		{
			_playing = false;
		}

		public void Pause()
		{
			_playing = false;
		}

		/// <summary>
		/// Particles here are only counted and never move or expire, so particleCount grows until
		/// Clear. In Unity it falls as particles reach the end of their lifetime.
		/// </summary>
		public void Emit(int count)
		{
			_emitted += count;
		}

		public void Clear()
		{
			_emitted = 0;
		}
	}

	public class Shader : Object
	{
		/// <summary>
		/// Any name gives a new shader here, whereas Unity returns null for a shader it cannot
		/// find.
		/// </summary>
		public static Shader Find(string name)
		{
			Shader s = new Shader();
			s.name = name;
			return s;
		}
	}

	public class Material : Object
	{
		public Shader shader;
		public Vector2 mainTextureOffset;
		Dictionary<string, Color> _colors = new Dictionary<string, Color>();

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader != null ? shader.name : "";
			_colors["_Color"] = Color.white;
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			mainTextureOffset = source.mainTextureOffset;
			_colors = new Dictionary<string, Color>(source._colors);
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

		public Color GetColor(string property)
		{
			Color c;
			_colors.TryGetValue(property, out c);
			return c;
		}

		public void SetColor(string property, Color c)
		{
			_colors[property] = c;
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture;
		public Rect rect;
		public Vector2 pivot;
		public float pixelsPerUnit;

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			Sprite s = new Sprite();
			s.name = texture != null ? texture.name : "";
			s.texture = texture;
			s.rect = rect;
			s.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			s.pixelsPerUnit = pixelsPerUnit;
			return s;
		}

		public Bounds bounds
		{
			get
			{
				Vector3 size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0.2f);
				return new Bounds(new Vector3(rect.width / 2f - pivot.x, rect.height / 2f - pivot.y, 0) / pixelsPerUnit, size);
			}
		}
	}

	public enum TextureFormat
	{
		RGB24 = 3,
		RGBA32 = 4
	}

	public class Texture : Object
	{
		protected int _width;
		protected int _height;
		protected Color[] _pixels;

		public int width { get { return _width; } }
		public int height { get { return _height; } }

		protected Texture(int w, int h)
		{
			_width = w;
			_height = h;
			_pixels = new Color[w * h];
		}
	}

	public class Texture2D : Texture
	{
		TextureFormat _format;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : base(width, height)
		{
			_format = format;
		}

		/// <summary>
		/// With no active RenderTexture this returns without reading anything, while Unity then
		/// reads from the screen.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			RenderTexture from = RenderTexture.active;
			if (from == null)
			{
				return;
			}
			for (int y = 0; y < (int)source.height; y++)
			{
				for (int x = 0; x < (int)source.width; x++)
				{
					int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
					if (sx >= 0 && sy >= 0 && sx < from.width && sy < from.height && dx >= 0 && dy >= 0 && dx < _width && dy < _height)
					{
						_pixels[dy * _width + dx] = from.Pixel(sx, sy);
					}
				}
			}
		}

		public void Apply()
		{
		}

		public byte[] EncodeToPNG()
		{
			int n = _format == TextureFormat.RGB24 ? 3 : 4;
			byte[] data = new byte[_width * _height * n];
			for (int y = 0; y < _height; y++)
			{
				for (int x = 0; x < _width; x++)
				{
					Color c = _pixels[(_height - 1 - y) * _width + x];
					int i = (y * _width + x) * n;
					data[i] = Byte(c.r);
					data[i + 1] = Byte(c.g);
					data[i + 2] = Byte(c.b);
					if (n == 4)
					{
						data[i + 3] = Byte(c.a);
					}
				}
			}
			using (MemoryStream stream = new MemoryStream())
			{
				StbImageWriteSharp.ColorComponents comps = n == 3 ? StbImageWriteSharp.ColorComponents.RedGreenBlue : StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha;
				new StbImageWriteSharp.ImageWriter().WritePng(data, _width, _height, comps, stream);
				return stream.ToArray();
			}
		}

		static byte Byte(float f)
		{
			return (byte)Math.Round(Mathf.Clamp01(f) * 255f);
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;

		public RenderTexture(int width, int height, int depth) : base(width, height)
		{
		}

		internal void Fill(Color c)
		{
			for (int i = 0; i < _pixels.Length; i++)
			{
				_pixels[i] = c;
			}
		}

		internal Color Pixel(int x, int y)
		{
			return _pixels[y * _width + x];
		}
	}

	public static class Resources
	{
		/// <summary>
		/// Only sprites load here, from png files under folders named Resources in
		/// Application.dataPath. Only the image size is read, so the texture's pixels are never
		/// filled. Unity loads any asset type from its built Resources data.
		/// </summary>
		public static Object Load(string path, Type type)
		{
			if (type != typeof(Sprite) || !Directory.Exists(Application.dataPath))
			{
				return null;
			}
			foreach (string dir in Directory.GetDirectories(Application.dataPath, "Resources", SearchOption.AllDirectories))
			{
				string file = Path.Combine(dir, path + ".png");
				if (!File.Exists(file))
				{
					continue;
				}
				StbImageSharp.ImageInfo? info;
				using (FileStream stream = File.OpenRead(file))
				{
					info = StbImageSharp.ImageInfo.FromStream(stream);
				}
				if (info == null)
				{
					continue;
				}
				Texture2D texture = new Texture2D(info.Value.Width, info.Value.Height);
				texture.name = Path.GetFileName(path);
				return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
			}
			return null;
		}
	}

	public class TextAsset : Object
	{
		string _text;

		public TextAsset(string text)
		{
			_text = text;
		}

		public override string ToString()
		{
			return _text;
		}
	}

	public static class Gizmos
	{
		public static Color color = Color.white;
		public static Matrix4x4 matrix = Matrix4x4.identity;

		/// <summary>
		/// The Gizmos draw calls do nothing here, while Unity draws them in the editor's scene
		/// view.
		/// </summary>
		public static void DrawWireSphere(Vector3 center, float radius)
		{
		}

		public static void DrawWireCube(Vector3 center, Vector3 size)
		{
		}

		public static void DrawFrustum(Vector3 center, float fov, float maxRange, float minRange, float aspect)
		{
		}
	}
}
