// Stand-in for Unity's engine: textures, materials, renderers and cameras. Nothing is drawn;
// they only keep the values the code sets.
namespace UnityEngine
{
	public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }

	public class Texture : Object
	{
		public int width { get; internal set; }
		public int height { get; internal set; }
	}

	// A blank placeholder image that only knows its size.
	public class Texture2D : Texture
	{
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width; this.height = height;
		}
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		// Takes the size from a PNG header; the pixels are not decoded.
		public bool LoadImage(byte[] data)
		{
			Texture2D t = Prefab.BlankTexture(data);
			width = t.width; height = t.height;
			return data != null && data.Length > 0;
		}
	}

	public class Material : Object
	{
		public Color color { get; set; } = Color.white;
		public Texture mainTexture { get; set; }
		public int renderQueue { get; set; } = 2000;
		public void SetColor(string propertyName, Color c) { if (propertyName == "_Color") color = c; }
	}

	public class Renderer : Component
	{
		Material[] m_materials = { new Material() };
		public bool enabled { get; set; } = true;
		public Material material { get => m_materials[0]; set => m_materials = new[] { value }; }
		public Material[] materials { get => m_materials; set => m_materials = value; }
	}
	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { }

	public class Camera : Behaviour
	{
		public static Camera current => null;     // no camera is rendering
		public int cullingMask { get; set; } = -1;
		public Color backgroundColor { get; set; }
		public Matrix4x4 projectionMatrix { get; set; } = Matrix4x4.identity;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5;
		public float fieldOfView { get; set; } = 60;

		// (0,0) bottom left to (1,1) top right of the screen; z = distance in front of the camera.
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfH = orthographic ? orthographicSize : p.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			float halfW = halfH * Screen.width / Screen.height;
			if (halfH == 0) return new Vector3(0.5f, 0.5f, p.z);
			return new Vector3(p.x / (2 * halfW) + 0.5f, p.y / (2 * halfH) + 0.5f, p.z);
		}
	}

	// No particles are drawn.
	public class ParticleSystem : Component
	{
		public void Play() { }
	}
}
