/*
 * A button that, on its chosen NGUI input event, pages a scroll view through the
 * UIScrollViewPerPage under it. Send finds the parent scroll view and then the pager inside it,
 * keeps both, and calls MovePage with mScrollWeight.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/ScrollView Slide Button")]
public class UISlidePanelButton  : MonoBehaviour
{
	/// <summary>
	/// Sender type of the event.
	/// </summary>
	
	public enum Trigger
	{
		OnClick,
		OnMouseOver,
		OnMouseOut,
		OnPress,
		OnRelease,
		OnDoubleClick,
	}
	
	/// <summary>
	/// What kind of event will trigger the callback.
	/// </summary>
	
	public Trigger trigger = Trigger.OnClick;
	
	/// <summary>
	/// mStarted keeps OnEnable from re-checking hover before Start has run. mHighlighted holds the
	/// last hover state, so a mouse-out missed while disabled is still handled when the button is
	/// re-enabled.
	/// </summary>
	bool mStarted = false;
	bool mHighlighted = false;

	public UIScrollView mScrollView;
	private UIScrollViewPerPage mPerPage;
	/// <summary>
	/// Positive values move forward and negative values move back. The size sets the pager's
	/// elementsPerPage. For example, -2 steps back two cells and leaves elementsPerPage at 2.
	/// </summary>
	public int			mScrollWeight = 1;
	
	void Start ()
	{
		mStarted = true;
	}
	
	void OnEnable ()
	{
		if (mStarted && mHighlighted)
		{
			OnHover(UICamera.IsHighlighted(gameObject));
		}
	}
	
	void OnHover (bool isOver)
	{
		if (enabled)
		{
			if ((isOver && trigger == Trigger.OnMouseOver) ||
			    (!isOver && trigger == Trigger.OnMouseOut)) Send();
			
			mHighlighted = isOver;
		}
	}
	
	void OnPress (bool isPressed)
	{
		if (enabled)
			if ((isPressed && trigger == Trigger.OnPress) ||
			    (!isPressed && trigger == Trigger.OnRelease)) Send();
	}
	
	void OnClick ()
	{
		if (enabled && trigger == Trigger.OnClick) Send();
	}
	
	void OnDoubleClick ()
	{
		if (enabled && trigger == Trigger.OnDoubleClick) Send();
	}
	
	void Send ()
	{
		
		// Without a scroll view in the parents, the button switches itself off.
		if (mScrollView == null){
			mScrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
			if (mScrollView == null)
			{
				Debug.LogWarning(GetType() + " requires " + typeof(UIScrollView) + " on a parent object in order to work", this);
				enabled = false;
				return;
			}
		}
		
		if( mPerPage == null ){
			// The pager is searched for on the scroll view's object and its children. If none is
			// found, this press does nothing, and the search is tried again on the next press.
			mPerPage = mScrollView.GetComponentInChildren<UIScrollViewPerPage>();
			if (mPerPage == null)
			{
				Debug.LogWarning(GetType() + " requires " + typeof(UIScrollViewPerPage) + " on a parent object in order to work", this);
				return;
			}
		}
		mPerPage.MovePage( mScrollWeight );
	}
}
