/// <summary>
/// 描画時にActionを呼び出すコンポーネント
/// </summary>
using UnityEngine;

public class RenderAction : MonoBehaviour {

	public System.Action<bool> OnChanged;

	private bool mPrev = false;
	private bool mRender = true;

	/// <summary>
	/// mRender is cleared here and set again by the next render, so OnChanged fires only when
	/// visibility to the main camera changes; the first Update reports true.
	/// </summary>
	void Update() {
		if(mPrev != mRender && OnChanged != null) {
			OnChanged(mRender);
		}
		mPrev = mRender;
		mRender = false;
	}
	void OnWillRenderObject() {
		if(CameraController.Instance.camera == Camera.current) {
			mRender = true;
		}
	}
}
