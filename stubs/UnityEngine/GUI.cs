// Stand-in for Unity's engine: the immediate-mode GUI (GUI, GUILayout, GUISkin, GUIStyle). Nothing is drawn;
// OnGUI is never called; the calls return "not pressed" and the text they were given.
namespace UnityEngine
{
	public class GUIStyleState
	{
		public Color textColor { get; set; } = Color.white;
	}

	public class GUIStyle
	{
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		/// <summary>
		/// Fixed at 16 here, whereas Unity derives the line height from the style's font.
		/// </summary>
		public float lineHeight => 16;
	}

	public class GUISkin : Object
	{
		readonly System.Collections.Generic.Dictionary<string, GUIStyle> m_styles = new System.Collections.Generic.Dictionary<string, GUIStyle>();
		public GUIStyle GetStyle(string styleName)
		{
			if (!m_styles.TryGetValue(styleName, out GUIStyle s)) m_styles[styleName] = s = new GUIStyle();
			return s;
		}
	}

	public sealed class GUILayoutOption { }

	public static class GUI
	{
		static GUISkin s_skin;
		public static GUISkin skin { get => s_skin ??= new GUISkin(); set => s_skin = value; }
		public static bool Button(Rect position, string text) => false;
		public static void Box(Rect position, string text) { }
		public static void Label(Rect position, string text) { }
		public static string TextField(Rect position, string text) => text;
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) => scrollPosition;
		public static void EndScrollView() { }
	}

	public static class GUILayout
	{
		public static GUILayoutOption Width(float width) => new GUILayoutOption();
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static bool Button(string text, params GUILayoutOption[] options) => false;
		public static void Box(Texture image, params GUILayoutOption[] options) { }
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static string TextField(string text, params GUILayoutOption[] options) => text;
		public static string TextArea(string text, params GUILayoutOption[] options) => text;
	}
}
