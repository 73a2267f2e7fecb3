// Stand-in for Unity's engine: Time, Debug, Application, Input, Screen, SystemInfo, Caching, LayerMask,
// TextAsset and the script attributes.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	// Simulated time: every frame advances it by EngineHost.FrameSeconds.
	public static class Time
	{
		internal const float FixedDelta = 0.02f;
		static float s_time, s_deltaTime, s_unscaled, s_realtime;
		public static float time => s_time;
		public static float deltaTime => EngineHost.s_inFixed ? FixedDelta : s_deltaTime;
		public static float unscaledDeltaTime => s_unscaled;
		public static float realtimeSinceStartup => s_realtime;
		public static int frameCount { get; private set; }
		public static float timeScale { get; set; } = 1;

		internal static void Advance(float dt)
		{
			frameCount++;
			s_unscaled = dt;
			s_realtime += dt;
			s_deltaTime = dt * timeScale;
			s_time += s_deltaTime;
		}
		internal static void Reset()
		{
			s_time = s_deltaTime = s_unscaled = s_realtime = 0;
			frameCount = 0;
			timeScale = 1;
		}
	}

	// Prints to the console. (Game scripts in the global namespace bind to src/Debug.cs instead.)
	public static class Debug
	{
		public static bool isDebugBuild => false;     // the shipped app is a release build
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
		public static void LogError(object message) => Console.WriteLine("Error: " + message);
		public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
	}

	public enum SystemLanguage { English = 10, Japanese = 22 }

	public static class Application
	{
		internal static string s_loadedLevelName = "";
		public static bool isPlaying => true;
		public static int targetFrameRate { get; set; } = -1;
		public static string loadedLevelName => s_loadedLevelName;
		public static string persistentDataPath
		{
			get { Directory.CreateDirectory(EngineHost.PersistentDataPath); return EngineHost.PersistentDataPath; }
		}
		// The level is built at the end of the frame by EngineHost.SceneLoader.
		public static void LoadLevel(string name) => EngineHost.RequestLevel(name);
		public static AsyncOperation LoadLevelAsync(string name) => EngineHost.RequestLevel(name);
		public static void Quit() => EngineHost.QuitRequested = true;
		public static void OpenURL(string url) => Console.WriteLine("[OpenURL] " + url);
	}

	public enum KeyCode { None = 0, Escape = 27, A = 97 }

	// Keys come from EngineHost.PressKey; there is no mouse or touch.
	public static class Input
	{
		public static bool GetKeyDown(KeyCode key) => EngineHost.KeyPressed(key);
		public static bool GetMouseButtonDown(int button) => false;
	}

	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

	public static class Screen
	{
		public static int width => 640;
		public static int height => 1136;
		public static int sleepTimeout { get; set; }
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
		public static bool autorotateToPortrait { get; set; }
		public static bool autorotateToPortraitUpsideDown { get; set; }
		public static bool autorotateToLandscapeLeft { get; set; }
		public static bool autorotateToLandscapeRight { get; set; }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class SystemInfo
	{
		public static int systemMemorySize => 2048;
	}

	public static class Caching
	{
		public static bool CleanCache() => true;
	}

	// Unity's built-in layers; any other name gets the next free user layer (8 and up) on first use.
	public struct LayerMask
	{
		static readonly List<string> s_names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
		public static int NameToLayer(string name)
		{
			if (string.IsNullOrEmpty(name)) return -1;
			int i = s_names.IndexOf(name);
			if (i < 0) { i = s_names.Count; s_names.Add(name); }
			return i < 32 ? i : -1;
		}
	}

	public class TextAsset : Object
	{
		internal byte[] m_bytes = new byte[0];
		public string text => System.Text.Encoding.UTF8.GetString(m_bytes);
	}

	// --- attributes (markers only) ---
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
	}
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)] public sealed class ContextMenu : Attribute
	{
		public ContextMenu(string itemName) { }
	}
	// AddComponent adds the required component first when it is missing.
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute
	{
		internal readonly Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}
}
