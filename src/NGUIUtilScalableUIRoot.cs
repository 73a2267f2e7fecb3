/*
 * Every frame, even in the editor, this sets the UIRoot on the same object so the manualWidth by
 * manualHeight design area fits the screen. When the screen is taller in proportion than the
 * design, the height grows with it.
 */
using UnityEngine;

[ExecuteInEditMode]
public class NGUIUtilScalableUIRoot : MonoBehaviour
{
	private UIRoot uiRoot_;
	public int manualWidth = 640;
	public int manualHeight = 960;
	
	void Awake()
	{
		uiRoot_ = GetComponent<UIRoot>();
	}
	
	void Update()
	{
		// A missing UIRoot or a non-positive design size stops any change, and also avoids a zero
		// divisor below.
		if ((!uiRoot_) || manualWidth <= 0 || manualHeight <= 0){
			return;
		}
		
		int sysVal = manualHeight;
		float screenRatio;
		
		// For a 640x960 design on a 1080x1920 screen the ratio is 1228800/1036800 ≈ 1.185, so the
		// height becomes 1137. Wider screens give a ratio of 1 or less and keep 960.
		screenRatio = (float)(Screen.height*manualWidth)/(float)(Screen.width*manualHeight);
		if( screenRatio > 1.0f ){
			sysVal = (int)(sysVal * screenRatio);
		}
		
		if( uiRoot_.manualHeight != sysVal ){
			uiRoot_.manualHeight = sysVal;
		}
		// The UIRoot limits are opened fully so they cannot clamp the computed height.
		if( uiRoot_.minimumHeight > 1 ){
			uiRoot_.minimumHeight = 1;
		}
		if( uiRoot_.maximumHeight < int.MaxValue ){
			uiRoot_.maximumHeight = int.MaxValue;
		}
	}
}
