// Stand-in for the Unity player: the scenes. Scenes are not written as files; this builds each
// scene's root objects, the ones the game's code finds by name, tag or type.
using System;
using UnityEngine;

namespace UnityPlayer
{
	public static class Scenes
	{
		/// <summary>Called by the engine stand-in when the game loads a scene.</summary>
		public static void Build(string name)
		{
			// Kept across scenes by the game itself (DontDestroyOnLoad): made once.
			if (DebugOption.Instance == null)
			{
				new GameObject("DebugOption").AddComponent<DebugOption>();
			}
			if (Common.Instance == null)
			{
				GameObject common = new GameObject("Common");
				common.AddComponent<OP13PlayerPrefs>();
				common.AddComponent<CriAtom>();
				common.AddComponent<AudioController>();
				common.AddComponent<Common>();
			}
			if (GameDefines.Instance == null)
			{
				GameScene.BuildGameDefines();
			}

			GameObject root = new GameObject("UI Root");
			root.AddComponent<UIRoot>();
			root.AddComponent<UIPanel>();
			GameObject camera = new GameObject("Camera");
			camera.transform.parent = root.transform;
			camera.AddComponent<Camera>();
			camera.AddComponent<UICamera>();
			GameObject anchor = new GameObject("Anchor");
			anchor.tag = "MainAnchor";
			anchor.transform.parent = camera.transform;

			switch (name)
			{
				case "Title":
					new GameObject("TitleManager").AddComponent<TitleManager>();
					break;
				case "Home":
					HomeScene.Build();
					break;
				case "Game":
					GameScene.Build();
					break;
				default:
					Debug.LogError("Player: no scene named " + name);
					break;
			}
		}

		/// <summary>An object of a scene under its parent, with its components.</summary>
		internal static GameObject Obj(string name, Transform parent, params Type[] components)
		{
			GameObject go = new GameObject(name);
			go.transform.parent = parent;
			go.transform.localPosition = Vector3.zero;
			foreach (Type type in components)
			{
				go.AddComponent(type);
			}
			return go;
		}
	}
}
