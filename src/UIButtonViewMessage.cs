/*
 * Turns one chosen NGUI input event on this object into a message sent to a named
 * sysEventController group. The message may carry extra fields. NGUI's event callbacks each check
 * the chosen trigger and call Send. SetArg overloads let code add the fields that travel with the
 * message.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/Button View Message")]
public class UIButtonViewMessage : MonoBehaviour
{
	public enum Trigger
	{
		OnClick,
		OnMouseOver,
		OnMouseOut,
		OnPress,
		OnRelease,
		OnDoubleClick,
	}

	public string eventGroup;
	public string eventType;
	/// <summary>
	/// Only the event that matches this trigger sends the message.
	/// </summary>
	public Trigger trigger = Trigger.OnClick;
	public sysValueList values = new sysValueList();

	/// <summary>
	/// mStarted keeps OnEnable from re-checking hover before Start has run. mHighlighted records
	/// the last hover state seen.
	/// </summary>
	bool mStarted = false;
	bool mHighlighted = false;

	void Start ()
	{
		mStarted = true;
	}

	void OnEnable ()
	{
		// When the object is re-enabled after being hovered, the hover state is checked again. A
		// mouse-out that happened while it was disabled is then still reported.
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
		// If the group name is not found, nothing is sent.
		sysEventController.Group group = sysEventController.GetGroup(eventGroup);
		if( group != null ){
			// Fields are only attached through a callback when values holds at least one entry.
			// Otherwise the bare event type is sent.
			if( values.list.Count > 0 ){
				group.Send( eventType, delegate( sysEventController.Message msg ){
					for( int i=0; i<values.list.Count; i++ ){
						msg.AddField( values.list[i] );
					}
				} );
			} else {
				group.Send( eventType );
			}
		}
	}

	/// <summary>
	/// Each overload passes its argument to values.AddField. The overloads without a key use a null
	/// key.
	/// </summary>
	public void SetArg( GameObject arg ){
		values.AddField( null, arg );
	}
	public void SetArg( string arg ){
		values.AddField( null, arg );
	}
	public void SetArg( string key, string arg ){
		values.AddField( key, arg );
	}
	public void SetArg( int arg ){
		values.AddField( null, arg );
	}
	public void SetArg( string key, int arg ){
		values.AddField( key, arg );
	}
	public void SetArg( float arg ){
		values.AddField( null, arg );
	}
	public void SetArg( string key, float arg ){
		values.AddField( key, arg );
	}
}
