// Stand-in for the Unity player: the objects of scene "Home" (Scenes.Build calls Build). A Unity
// scene holds these objects with their inspector fields set; here they are made in code, every
// field set before the objects wake, as a scene load does. Only what the Home code finds by name
// or reads from a serialized field: HomeManager and its HUD (m_HomeUIRoot, whose parts
// HomeManager.InitializeUI finds by name: the back button, the stamina window, the add-stamina,
// inbox and daily mission buttons, the name, level, candy and star labels).
using System;
using System.Reflection;
using UnityEngine;
using static UnityPlayer.Scenes;

namespace UnityPlayer
{
	public static class HomeScene
	{
		public static void Build()
		{
			Transform anchor = GameObject.FindWithTag("MainAnchor").transform;

			GameObject hud = Obj("Panel_HomeUI", anchor, typeof(UIPanel));
			hud.SetActive(false);
			Obj("Label", Obj("ButtonBack", hud.transform, typeof(BoxCollider), typeof(UIButton)).transform, typeof(UILabel));

			GameObject stamina = Obj("StaminaWindow", hud.transform);
			GameObject icons = Obj("Contents", stamina.transform);
			for (int i = 1; i <= 5; i++)
			{
				Obj(i.ToString(), icons.transform, typeof(UISprite));
			}
			Obj("Max", stamina.transform, typeof(UISprite));
			Obj("Label", stamina.transform, typeof(UILabel));
			Obj("Button_Add", stamina.transform, typeof(BoxCollider), typeof(UIButton));

			Obj("new_icon", Obj("Button_inbox", hud.transform, typeof(BoxCollider), typeof(UIButton)).transform, typeof(UISprite));
			Obj("IDname", hud.transform, typeof(UILabel));
			Obj("Label", Obj("Ch_Lv", hud.transform).transform, typeof(UILabel));
			Obj("AppleCandyNumber", hud.transform, typeof(UILabel));
			Obj("StarNumber", hud.transform, typeof(UILabel));
			Obj("clear_icon", Obj("Button_dailymisson", hud.transform, typeof(BoxCollider), typeof(UIButton)).transform, typeof(UISprite));

			GameObject go = new GameObject("HomeManager");
			go.SetActive(false);
			HomeManager manager = go.AddComponent<HomeManager>();
			typeof(HomeManager).GetField("m_HomeUIRoot", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(manager, hud);

			// The scene wakes: every object at once, its fields set.
			hud.SetActive(true);
			go.SetActive(true);
		}
	}
}
