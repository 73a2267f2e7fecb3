// Stand-in for NGUI (Tasharen's UI library): only the members the game calls; plain, no rendering or layout.
// This file: widgets (UIRect, UIWidget, UILabel, UISprite, UITexture), UIPanel, UIRoot, EventDelegate, NGUITools.
// Widgets and panels keep the values set on them; nothing is drawn.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

// What a widget and a panel share: an alpha and cached transform access.
public abstract class UIRect : MonoBehaviour
{
	public abstract float alpha { get; set; }
	public Transform cachedTransform { get { return transform; } }
	public GameObject cachedGameObject { get { return gameObject; } }
}

public class UIWidget : UIRect
{
	public Color color = Color.white;
	public int width = 100;
	public int height = 100;

	public override float alpha
	{
		get { return color.a; }
		set { Color c = color; c.a = value; color = c; }
	}

	// Sizes come from the art, which the stand-in has none of: nothing changes.
	public virtual void MakePixelPerfect() { }

	// Bounds of the widget's rectangle in its own space, centred on its origin.
	public Bounds CalculateBounds()
	{
		return new Bounds(Vector3.zero, new Vector3(width, height, 0f));
	}
}

public class UILabel : UIWidget
{
	public enum Effect { None, Shadow, Outline, Outline8 }

	[SerializeField] string mText = "";
	public int fontSize = 16;
	public Effect effectStyle = Effect.None;

	public string text
	{
		get { return mText; }
		set { mText = value ?? ""; }
	}

	// A rough measure without a font: a full-width character is fontSize wide, an ASCII one half that;
	// one line is fontSize high. No wrapping.
	public Vector2 printedSize
	{
		get
		{
			string[] lines = mText.Split('\n');
			float w = 0f;
			foreach (string line in lines)
			{
				float lw = 0f;
				foreach (char ch in line) lw += ch < 0x80 ? fontSize * 0.5f : fontSize;
				if (lw > w) w = lw;
			}
			return new Vector2(w, lines.Length * fontSize);
		}
	}

	// No font to measure with: the text comes back as it is.
	public bool Wrap(string text, out string final)
	{
		final = text ?? "";
		return true;
	}

	// Without glyph positions the first [url=...] of the text is the one hit.
	public string GetUrlAtPosition(Vector3 worldPos)
	{
		Match m = Regex.Match(mText, @"\[url=([^\]]*)\]");
		return m.Success ? m.Groups[1].Value : null;
	}
}

public class UISprite : UIWidget
{
	public string spriteName;
	public float fillAmount = 1f;
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
	public float fillAmount = 1f;
}

public class UIPanel : UIRect
{
	[SerializeField] float mAlpha = 1f;
	public int depth = 0;
	public Vector2 clipOffset;
	public Vector4 baseClipRegion;
	public int startingRenderQueue = 3000;

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}
}

public class UIRoot : MonoBehaviour
{
	public int manualHeight = 720;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;
}

// A call to make later, held in the lists NGUI components expose (onClick, onFinished ...): a callback
// given in code, or (set in a prefab, as the inspector does) a method of a target called by name.
[System.Serializable]
public class EventDelegate
{
	public delegate void Callback();

	Callback mCallback;
	public bool oneShot;
	public MonoBehaviour target;
	public string methodName;

	public EventDelegate() { }
	public EventDelegate(Callback call) { mCallback = call; }
	public EventDelegate(MonoBehaviour target, string methodName) { this.target = target; this.methodName = methodName; }

	public bool Execute()
	{
		if (mCallback == null && target != null && !string.IsNullOrEmpty(methodName))
		{
			target.GetType().GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, System.Type.EmptyTypes, null).Invoke(target, null);
			return true;
		}
		if (mCallback == null) return false;
		mCallback();
		return true;
	}

	// Runs every delegate of the list (a copy, so callbacks may change the list); one-shot ones are removed.
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		foreach (EventDelegate del in list.ToArray())
		{
			if (del == null) continue;
			if (del.oneShot) list.Remove(del);
			del.Execute();
		}
	}

	public static void Add(List<EventDelegate> list, EventDelegate ev)
	{
		if (list != null && ev != null && !list.Contains(ev)) list.Add(ev);
	}
}

public static class NGUITools
{
	// A copy of the prefab as a child of parent, at its origin, on its layer.
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = (GameObject)Object.Instantiate(prefab);
		if (parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	// The first T on the object or one of its parents.
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null) return null;
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}
}
