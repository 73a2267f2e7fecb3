/*
 * A UITweener that animates the fill amount of a UITexture or UISprite from 'from' to 'to'. The
 * shared tween machinery calls OnUpdate with a factor from 0 to 1, and the value is interpolated
 * linearly. For example, factor 0.25 from 1 to 0 gives 0.75. Begin makes or reuses the tween on a
 * widget's object and starts it from the widget's current fill amount.
 */
using UnityEngine;

/// <summary>
/// Tween the fillAmount.
/// </summary>

[RequireComponent(typeof(UIWidget))]
[AddComponentMenu("NGUI/Tween/Tween Fill Amount")]
public class TweenFillAmount : UITweener
{
	/// <summary>
	/// Filled in lazily by cachedWidget.
	/// </summary>
	UIWidget mWidget;

	public float from = 1f;
	public float to = 1f;

	public UIWidget cachedWidget
	{
		get
		{
			if (mWidget == null) mWidget = GetComponent<UIWidget>();
			return mWidget;
		}
	}

	/// <summary>
	/// Fill amount assigned to the widget.
	/// </summary>
	public float value
	{
		// Widgets that are neither UITexture nor UISprite report 1.
		get
		{
			if (cachedWidget is UITexture)
			{
				return ((UITexture)cachedWidget).fillAmount;
			}
			else if (cachedWidget is UISprite)
			{
				return ((UISprite)cachedWidget).fillAmount;
			}
			return 1f;
		}
		// Writes to other widget types are ignored.
		set
		{
			if (cachedWidget is UITexture)
			{
				((UITexture)cachedWidget).fillAmount = value;
			}
			else if (cachedWidget is UISprite)
			{
				((UISprite)cachedWidget).fillAmount = value;
			}
		}
	}

	/// <summary>
	/// Tween the value.
	/// </summary>

	protected override void OnUpdate (float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }

	/// <summary>
	/// Start the tweening operation.
	/// </summary>

	static public TweenFillAmount Begin (UIWidget widget, float duration, float fillAmount)
	{
		TweenFillAmount comp = UITweener.Begin<TweenFillAmount>(widget.gameObject, duration);
		// Starting from the current fill amount makes the tween continue from where the widget is
		// now, with no jump.
		comp.from = comp.value;
		comp.to = fillAmount;

		// With a zero or negative duration, the end value is applied at once and the tween is
		// switched off.
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}

	/// <summary>
	/// These context-menu entries copy between the widget and the from/to fields while editing.
	/// </summary>
	[ContextMenu("Set 'From' to current value")]
	public override void SetStartToCurrentValue () { from = value; }

	[ContextMenu("Set 'To' to current value")]
	public override void SetEndToCurrentValue () { to = value; }

	[ContextMenu("Assume value of 'From'")]
	void SetCurrentValueToStart () { value = from; }

	[ContextMenu("Assume value of 'To'")]
	void SetCurrentValueToEnd () { value = to; }
}
