// Stand-in for the Unity player: one run of the game. It starts the server stand-in (or uses
// another server), points the game at it through the game's own settings, loads scene "Title"
// and carries out the typed commands that stand in for the touch screen:
//   tap PATH (`tap` alone touches the screen outside any button for one frame, as the runner's
//   jump needs), type PATH TEXT (a UIInput; on a UISlider TEXT is the value 0 to 1 it is dragged to),
//   wait SECONDS, key NAME (e.g. key Escape: the Android back key), pause (the app goes to the
//   background for a frame and comes back), show, quit.
// A PATH is matched against the end of an active object's path; PATH#N is the N-th such object in
// hierarchy order (rows cloned under one name). Time passes only in frames:
// `wait` runs them, and each other command runs one after it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace UnityPlayer
{
	public sealed class Session : IDisposable
	{
		private readonly string m_Root;
		private readonly string m_ServerUrl;
		private bool m_Quit;

		public GameServer.Server Server { get; private set; }
		public bool Quit { get { return m_Quit || EngineHost.QuitRequested; } }

		/// <param name="root">the repository root (data/ and stubs/ under it)</param>
		/// <param name="serverUrl">another server; null starts the stand-in on 127.0.0.1</param>
		/// <param name="saveDir">the save folder; null is save/ under the root</param>
		public Session(string root, string serverUrl = null, string saveDir = null)
		{
			m_Root = root;
			m_ServerUrl = serverUrl;
			EngineHost.ResourcesPath = Path.Combine(root, "data", "Resources");
			EngineHost.PersistentDataPath = saveDir ?? Path.Combine(root, "save");
		}

		/// <summary>The folder holding Game.sln, from the working folder, the program's or the calling
		/// source file's (a test built to an artifacts folder outside the repository runs elsewhere).</summary>
		public static string FindRoot([System.Runtime.CompilerServices.CallerFilePath] string source = "")
		{
			foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory, Path.GetDirectoryName(source) ?? "." })
			{
				for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
				{
					if (File.Exists(Path.Combine(dir.FullName, "Game.sln"))) return dir.FullName;
				}
			}
			return Directory.GetCurrentDirectory();
		}

		public void Start()
		{
			string url = m_ServerUrl;
			if (url == null)
			{
				Server = new GameServer.Server(Path.Combine(m_Root, "data", "storage"), Path.Combine(m_Root, "stubs", "GameServer", "api"));
				Server.Start();
				url = Server.BaseUrl;
			}
			url = url.TrimEnd('/');
			appNetwork.ChangeServerUrlApi(url);
			appNetwork.ChangeServerUrlStorage(url + "/Resources/");
			sysResources.SetDownloadUrl(url + "/Resources/");
			// The Graph address the game reads through WWW is answered by the sign-in stand-in.
			WWW.LocalAnswer = FB.AnswerUrl;

			EngineHost.SceneLoader = Scenes.Build;
			Application.LoadLevel("Title");
			EngineHost.Step();
		}

		/// <summary>Carries out one typed command and returns what it prints.</summary>
		public string Execute(string line)
		{
			string[] words = (line ?? "").Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) return "";
			switch (words[0])
			{
				case "tap":
					return Tap(string.Join(" ", words.Skip(1)));
				case "type":
					return words.Length < 3 ? "usage: type PATH TEXT" : Type(words[1], words[2]);
				case "wait":
					float seconds;
					if (words.Length < 2 || !float.TryParse(words[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds)) return "usage: wait SECONDS";
					Wait(seconds);
					return "";
				case "key":
					KeyCode key;
					if (words.Length < 2 || !Enum.TryParse(words[1], true, out key)) return "usage: key NAME";
					EngineHost.PressKey(key);
					EngineHost.Step();
					return "";
				case "pause":
					EngineHost.SendApplicationPause(true);
					EngineHost.Step();
					EngineHost.SendApplicationPause(false);
					EngineHost.Step();
					return "";
				case "show":
					return Show();
				case "quit":
					m_Quit = true;
					return "";
				default:
					return "commands: tap PATH, type PATH TEXT, wait SECONDS, key NAME, pause, show, quit";
			}
		}

		public void Wait(float seconds)
		{
			EngineHost.Run(seconds);
		}

		public string Tap(string path)
		{
			if (path.Length == 0)
			{
				if (!UICamera.Press(null, true)) return "nothing to touch";
				EngineHost.Step();
				UICamera.Press(null, false);
				EngineHost.Step();
				return "";
			}
			GameObject go = Find(path);
			if (go == null) return "no active object at " + path;
			UICamera.Tap(go);
			EngineHost.Step();
			return "";
		}

		public string Type(string path, string text)
		{
			GameObject go = Find(path);
			UIInput input = go != null ? go.GetComponentInChildren<UIInput>() : null;
			UISlider slider = go != null ? go.GetComponent<UISlider>() : null;
			float value;
			if (input == null && slider != null && float.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
			{
				// A slider: pressed, dragged to the value (0 to 1) and let go.
				UICamera.Press(go, true);
				slider.value = value;
				UICamera.Press(go, false);
				EngineHost.Step();
				return "";
			}
			if (input == null) return "no input at " + path;
			input.value = text;
			EngineHost.Step();
			return "";
		}

		/// <summary>The active object whose path ends with the given one (the shortest such path); with
		/// "#N" at the end, the N-th such object in hierarchy order.</summary>
		public GameObject Find(string path)
		{
			int hash = path.LastIndexOf('#'), n;
			if (hash >= 0 && int.TryParse(path.Substring(hash + 1), out n) && n > 0)
			{
				string head = path.Substring(0, hash).Trim('/');
				return Active().Where(go => Ends(PathOf(go), head)).Skip(n - 1).FirstOrDefault();
			}
			path = path.Trim('/');
			return Active().Where(go => Ends(PathOf(go), path)).OrderBy(go => PathOf(go).Length).FirstOrDefault();
		}

		/// <summary>The scene, the view stack, the active labels' text and the active buttons' paths.</summary>
		public string Show()
		{
			StringBuilder sb = new StringBuilder();
			// A path standing more than once gets "#N", N counted in hierarchy order as Find counts.
			Dictionary<GameObject, string> number = new Dictionary<GameObject, string>();
			foreach (IGrouping<string, GameObject> same in Active().GroupBy(PathOf).Where(g => g.Count() > 1))
			{
				int n = 0;
				foreach (GameObject go in same) number[go] = "#" + ++n;
			}
			Func<GameObject, string> name = go => PathOf(go) + (number.TryGetValue(go, out string hash) ? hash : "");
			sb.AppendLine("scene: " + Application.loadedLevelName);
			sb.AppendLine("views: " + string.Join(" > ", ViewStack()));
			sb.AppendLine("labels:");
			foreach (GameObject go in Active())
			{
				UILabel label = go.GetComponent<UILabel>();
				if (label != null && label.enabled && !string.IsNullOrEmpty(label.text)) sb.AppendLine("  " + name(go) + ": " + label.text.Replace("\n", "\\n"));
			}
			sb.AppendLine("buttons:");
			foreach (GameObject go in Active())
			{
				if (go.GetComponent<UIButtonViewMessage>() != null || go.GetComponent<UIButton>() != null) sb.AppendLine("  " + name(go));
			}
			return sb.ToString().TrimEnd();
		}

		/// <summary>The layers of the current manager's view controller, bottom first: "layer(view, ...)".</summary>
		public static List<string> ViewStack()
		{
			List<string> list = new List<string>();
			if (ManagerBase.current == null || ManagerBase.current.viewController == null) return list;
			FieldInfo field = typeof(sysViewController).GetField("m_Layers", BindingFlags.Instance | BindingFlags.NonPublic);
			foreach (sysViewLayer layer in (List<sysViewLayer>)field.GetValue(ManagerBase.current.viewController))
			{
				list.Add(layer.GetId());
			}
			return list;
		}

		public static string PathOf(GameObject go)
		{
			string path = go.name;
			for (Transform t = go.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
			return path;
		}

		private static bool Ends(string full, string path)
		{
			return full == path || full.EndsWith("/" + path, StringComparison.Ordinal);
		}

		private static IEnumerable<GameObject> Active()
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject root in EngineHost.Roots) Collect(root, list);
			return list;
		}

		private static void Collect(GameObject go, List<GameObject> list)
		{
			if (!go.activeSelf) return;
			list.Add(go);
			foreach (Transform child in go.transform) Collect(child.gameObject, list);
		}

		public void Dispose()
		{
			EngineHost.SceneLoader = null;
			if (Server != null) Server.Dispose();
		}
	}
}
