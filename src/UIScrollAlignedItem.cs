/*
 * After the user drags a horizontal UIGrid's scroll view and lets go, this starts a SpringPanel
 * that moves the panel to the nearest whole cell. Update watches the drag state. While dragging,
 * it stops any running spring and marks that a snap is due. On the first frame after the drag, it
 * snaps once.
 */
using UnityEngine;

/// <summary>
/// Aligns a widget inside a Scroll View to specified  position.
/// </summary>

[AddComponentMenu("NGUI/Interaction/ScrollAlignedItem")]
[RequireComponent(typeof(SpringPanel))]
public class UIScrollAlignedItem : MonoBehaviour
{
	public Transform mCachedTransform;
	public UIScrollView mCachedScrollView;
	public UIGrid mCachedGrid;
	public SpringPanel mSpring;
	public bool mStarted = false;
	
	void Start()
	{
		mCachedTransform = transform;
		mCachedScrollView = GetComponent<UIScrollView>();
		mCachedGrid = GetComponentInChildren<UIGrid>();
	}
	
	void Update()
	{
		// Without a scroll view on this object, a child grid and a transform, the component
		// switches itself off for good.
		if( mCachedScrollView == null || mCachedGrid == null || mCachedTransform == null ){
			enabled = false;
			return;
		}
		
		if( mCachedScrollView.isDragging ){
			// The spring is stopped so it does not fight the finger during a drag.
			if( mSpring != null && mSpring.enabled ){
				mSpring.enabled = false;
			}
			mStarted = true;
			return;
		}
		
		// Snapping happens only once per drag, not on every idle frame.
		if( mStarted == false ){
			return;
		}

		switch( mCachedGrid.arrangement ){
		case UIGrid.Arrangement.Horizontal:
			{
				// 横移動のみ対応
				float center = Mathf.Abs(mCachedTransform.localPosition.x % mCachedGrid.cellWidth);
				Vector3 pos = mCachedTransform.localPosition;
				
				// With cellWidth 100, x -270 gives a remainder of 70, which is past half, so x
				// moves 30 to -300. x -250 gives 50, so x moves 50 to -200.
				if (center > mCachedGrid.cellWidth * 0.5f){
					pos.x -= mCachedGrid.cellWidth - center;
				}else {
					pos.x += center;
				}
				
				// The returned spring is kept so the next drag can stop it.
				mSpring = SpringPanel.Begin(mCachedTransform.gameObject, pos, 8.0f);
			}
			break;
		// Arrangements other than horizontal only log a warning and never snap.
		default:
			{
				Debug.LogWarning( "未対応" );
			}
			break;
		}
		
		mStarted = false;
	}
}
