// Stand-in for NGUI (Tasharen's UI library): only the members the game calls; plain, no rendering or layout.
// This file: UICamera (the touch stand-in), buttons, input, sliders, scroll views, grid, springs.
using System.Collections.Generic;
using UnityEngine;

// Delivers touches. There is no screen: UICamera.Tap / Press name the touched object, and the object
// gets OnPress(true), OnPress(false) and OnClick through SendMessage, as NGUI sends them.
public class UICamera : MonoBehaviour
{
	public enum ClickNotification { None, Always, BasedOnDelta }

	public class MouseOrTouch
	{
		public GameObject current;
		public GameObject pressed;
		public ClickNotification clickNotification = ClickNotification.Always;
	}

	// Receives the touches that hit no object with a collider (Tap(null) / Press(null, ...)).
	public static GameObject fallThrough;
	// The last object touched.
	public static GameObject hoveredObject;
	// The touch in progress (from press to release), else null.
	public static MouseOrTouch currentTouch;
	public static Vector3 lastWorldPosition;

	public static bool IsHighlighted(GameObject go)
	{
		return go != null && hoveredObject == go;
	}

	// Whether a touch can reach the object: active, with an enabled collider.
	public static bool IsTouchable(GameObject go)
	{
		if (go == null || !go.activeInHierarchy) return false;
		foreach (Collider c in go.GetComponents<Collider>())
			if (c.enabled) return true;
		return false;
	}

	// Press then release on one object: OnPress(true), OnPress(false), OnClick.
	// go null = the screen outside any collider (the fallThrough object). Returns false when nothing
	// could be touched.
	public static bool Tap(GameObject go)
	{
		return Press(go, true) && Press(go, false);
	}

	// One half of a touch. The release sends OnClick when the press was on the same object and no
	// handler turned the click off (currentTouch.clickNotification = None).
	public static bool Press(GameObject go, bool pressed)
	{
		if (go == null) go = fallThrough;
		if (go == null) return false;
		if (go != fallThrough && !IsTouchable(go)) return false;

		hoveredObject = go;
		lastWorldPosition = go.transform.position;
		if (pressed)
		{
			currentTouch = new MouseOrTouch();
			currentTouch.pressed = go;
			currentTouch.current = go;
			go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
			return true;
		}

		MouseOrTouch touch = currentTouch ?? new MouseOrTouch();
		currentTouch = touch;
		touch.current = go;
		go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		if (touch.pressed == go && touch.clickNotification != ClickNotification.None)
			go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		currentTouch = null;
		return true;
	}
}

public class UIButtonColor : MonoBehaviour
{
	public enum State { Normal, Hover, Pressed, Disabled }

	public GameObject tweenTarget;
	public Color hover = new Color(0.88f, 0.88f, 0.88f, 1f);
	public Color pressed = new Color(0.7f, 0.7f, 0.7f, 1f);
	public Color disabledColor = Color.grey;

	[SerializeField] State mState = State.Normal;
	bool mDefaultSet;
	Color mDefaultColor;

	UIWidget targetWidget
	{
		get
		{
			GameObject go = tweenTarget != null ? tweenTarget : gameObject;
			return go.GetComponent<UIWidget>();
		}
	}

	// The widget's colour when the button is in its normal state (read from the widget the first time).
	public Color defaultColor
	{
		get
		{
			if (!mDefaultSet)
			{
				UIWidget w = targetWidget;
				mDefaultColor = w != null ? w.color : Color.white;
				mDefaultSet = true;
			}
			return mDefaultColor;
		}
		set { mDefaultColor = value; mDefaultSet = true; }
	}

	public virtual void SetState(State state, bool instant)
	{
		Color unused = defaultColor;
		mState = state;
		UpdateColor(instant);
	}

	// Puts the state's colour on the target widget (at once: there is no colour tween).
	public void UpdateColor(bool instant)
	{
		UIWidget w = targetWidget;
		if (w == null) return;
		switch (mState)
		{
			case State.Hover: w.color = hover; break;
			case State.Pressed: w.color = pressed; break;
			case State.Disabled: w.color = disabledColor; break;
			default: w.color = defaultColor; break;
		}
	}
}

public class UIButton : UIButtonColor
{
	public List<EventDelegate> onClick = new List<EventDelegate>();

	// Enabled when the component is and its collider (if any) is; setting it turns the collider on or off.
	public bool isEnabled
	{
		get
		{
			if (!enabled) return false;
			Collider c = GetComponent<Collider>();
			return c == null || c.enabled;
		}
		set
		{
			if (isEnabled == value) return;
			Collider c = GetComponent<Collider>();
			if (c != null) c.enabled = value;
			else enabled = value;
			SetState(value ? State.Normal : State.Disabled, false);
		}
	}

	void OnClick()
	{
		if (isEnabled) EventDelegate.Execute(onClick);
	}
}

public class UIInput : MonoBehaviour
{
	public delegate char OnValidate(string text, int charIndex, char addedChar);

	public UILabel label;
	public OnValidate onValidate;
	[SerializeField] string mValue = "";

	// The text; the label shows it.
	public string value
	{
		get { return mValue; }
		set
		{
			mValue = value ?? "";
			if (label != null) label.text = mValue;
		}
	}

	// No keyboard focus exists here.
	public void RemoveFocus() { }
}

public class UIProgressBar : UIWidgetContainer
{
	[SerializeField] float mValue = 1f;

	public float value
	{
		get { return mValue; }
		set { mValue = Mathf.Clamp01(value); }
	}
}

public class UIWidgetContainer : MonoBehaviour { }

public class UISlider : UIProgressBar { }

public class UIScrollBar : UIProgressBar
{
	public float barSize = 1f;
}

public class UIScrollView : MonoBehaviour
{
	public enum Movement { Horizontal, Vertical, Unrestricted, Custom }

	public Movement movement = Movement.Horizontal;
	public UIProgressBar verticalScrollBar;
	public Vector3 currentMomentum = Vector3.zero;

	bool mStartSaved;
	Vector3 mStartPosition;
	Vector2 mStartClipOffset;

	public UIPanel panel { get { return GetComponent<UIPanel>(); } }

	// Nothing drags here.
	public bool isDragging { get { return false; } }

	void Awake()
	{
		SaveStart();
	}

	void SaveStart()
	{
		if (mStartSaved) return;
		mStartSaved = true;
		mStartPosition = transform.localPosition;
		UIPanel p = panel;
		if (p != null) mStartClipOffset = p.clipOffset;
	}

	// Back to where the view started (its position and clip offset when it woke).
	public void ResetPosition()
	{
		SaveStart();
		DisableSpring();
		currentMomentum = Vector3.zero;
		transform.localPosition = mStartPosition;
		UIPanel p = panel;
		if (p != null) p.clipOffset = mStartClipOffset;
	}

	public void DisableSpring()
	{
		SpringPanel sp = GetComponent<SpringPanel>();
		if (sp != null) sp.enabled = false;
	}

	// Scroll bars are not drawn: nothing to update.
	public void UpdateScrollbars() { }
	public void OnScrollBar() { }
}

public class UIDragScrollView : MonoBehaviour
{
}

// Lays its children out in cells (hierarchy order), on Start, on Reposition, and when repositionNow is set.
public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool animateSmoothly = false;
	public bool hideInactive = true;
	public bool repositionNow = false;

	void Start()
	{
		Reposition();
	}

	void Update()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	public void AddChild(Transform trans)
	{
		if (trans == null) return;
		trans.parent = transform;
		repositionNow = true;
	}

	public bool RemoveChild(Transform trans)
	{
		if (trans == null || trans.parent != transform) return false;
		trans.parent = null;
		repositionNow = true;
		return true;
	}

	public void Reposition()
	{
		repositionNow = false;
		int x = 0, y = 0;
		Transform myTrans = transform;
		for (int i = 0; i < myTrans.childCount; i++)
		{
			Transform t = myTrans.GetChild(i);
			if (hideInactive && !t.gameObject.activeSelf) continue;

			float depth = t.localPosition.z;
			Vector3 pos = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * x, 0f - cellHeight * y, depth)
				: new Vector3(cellWidth * y, 0f - cellHeight * x, depth);
			if (animateSmoothly) SpringPosition.Begin(t.gameObject, pos, 15f);
			else t.localPosition = pos;

			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
	}
}

// Moves a scroll view's panel to a target (easing each frame), keeping the clipped area in place by moving
// clipOffset the other way; then turns itself off and calls onFinished.
public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished();

	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public OnFinished onFinished;

	void Update()
	{
		Transform t = transform;
		Vector3 before = t.localPosition;
		Vector3 after = Vector3.Lerp(before, target, strength * Time.deltaTime);
		bool done = (after - target).sqrMagnitude < 0.01f;
		if (done) after = target;
		t.localPosition = after;

		UIPanel p = GetComponent<UIPanel>();
		if (p != null)
		{
			Vector3 offset = after - before;
			p.clipOffset = new Vector2(p.clipOffset.x - offset.x, p.clipOffset.y - offset.y);
		}

		if (done)
		{
			enabled = false;
			if (onFinished != null) onFinished();
		}
	}

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		sp.enabled = true;
		return sp;
	}
}

// Moves its object to a target (easing each frame), then turns itself off and calls onFinished.
public class SpringPosition : MonoBehaviour
{
	public delegate void OnFinished();

	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public bool worldSpace = false;
	public OnFinished onFinished;

	void Update()
	{
		Transform t = transform;
		Vector3 before = worldSpace ? t.position : t.localPosition;
		Vector3 after = Vector3.Lerp(before, target, strength * Time.deltaTime);
		bool done = (after - target).sqrMagnitude < 0.01f;
		if (done) after = target;
		if (worldSpace) t.position = after;
		else t.localPosition = after;

		if (done)
		{
			enabled = false;
			if (onFinished != null) onFinished();
		}
	}

	public static SpringPosition Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPosition sp = go.GetComponent<SpringPosition>();
		if (sp == null) sp = go.AddComponent<SpringPosition>();
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		sp.enabled = true;
		return sp;
	}
}

// Springs the scroll view's panel so that a child sits at the centre of the panel's clip area.
public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnCenterCallback(GameObject centeredObject);

	public float springStrength = 8f;
	public SpringPanel.OnFinished onFinished;
	public OnCenterCallback onCenter;

	GameObject mCenteredObject;

	public void CenterOn(Transform target)
	{
		if (target == null) return;
		UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);
		if (panel == null) return;

		Transform panelTrans = panel.cachedTransform;
		mCenteredObject = target.gameObject;

		// Where the child is, in the panel's space, against the middle of the clipped area.
		Vector3 cp = panelTrans.InverseTransformPoint(target.position);
		Vector3 centre = new Vector3(panel.baseClipRegion.x + panel.clipOffset.x, panel.baseClipRegion.y + panel.clipOffset.y, 0f);
		Vector3 offset = cp - centre;

		UIScrollView sv = panel.GetComponent<UIScrollView>();
		if (sv != null)
		{
			if (sv.movement == UIScrollView.Movement.Horizontal) offset.y = 0f;
			if (sv.movement == UIScrollView.Movement.Vertical) offset.x = 0f;
		}
		offset.z = 0f;

		SpringPanel.Begin(panel.cachedGameObject, panelTrans.localPosition - offset, springStrength).onFinished = onFinished;

		if (onCenter != null) onCenter(mCenteredObject);
	}
}
