/*
 * Spins this object around its local Y axis. Each frame it turns by a drag speed that fades out
 * plus a constant auto-rotate amount. Dragging sets the speed and also keeps the drag from
 * counting as a click.
 */
using UnityEngine;

public class SpinWithDrag : MonoBehaviour {
	public Transform target;
	public float m_autoRotate = 0;
	public float speed = 0f;

	private Transform mTrans;

	public void SetAutoRotate( float rot ) {
		m_autoRotate = rot;
	}

	void Awake() {
		mTrans = transform;
	}

	void Update(){
		// The speed fades by 20% each frame. A drag speed of -10 turns -10, then -8, then -6.4
		// degrees per frame, on top of m_autoRotate.
		speed *= 0.8f;
		mTrans.localRotation = Quaternion.Euler( 0f, speed + m_autoRotate, 0f ) * mTrans.localRotation;
		if( mTrans == null ){
			return;
		}
		// A child named "body" has its scale reset to one every frame.
		Transform trs = mTrans.Find("body");
		if( trs != null ){
			trs.transform.localScale = Vector3.one;
		}
	}
	
	void OnDrag (Vector2 delta)
	{
		// This clears the pending click, so releasing after a drag does not also fire a click.
		UICamera.currentTouch.clickNotification = UICamera.ClickNotification.None;

		if (target != null){
			// Both branches give the speed as -delta.x degrees per frame.
			speed = delta.x * -0.5f * 2f;
		} else {
			speed = delta.x * -0.5f * 2f;
		}
	}

}
