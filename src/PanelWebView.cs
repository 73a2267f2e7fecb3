using UnityEngine;

public class PanelWebView : MonoBehaviour {
	private Transform mRange;

	private void Awake() {
	}

	// Use this for initialization
	void Start () {
		// The child must exist before Show is called, because GetMargin reads it, looking it up
		// itself if Start has not run yet.
		mRange = this.transform.Find("Range_WebView");
	}
	
	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// 指定したスプライトからマージンを算出する
	/// mRangeで任意の大きさにして、その範囲に合わせたマージンを返す
	/// </summary>
	/// <returns>The margin.</returns>
	private int GetMargin() {
		if (mRange == null) {
			mRange = this.transform.Find("Range_WebView");
		}
		UIWidget widget = mRange.GetComponent<UIWidget>();

		Bounds bounds = widget.CalculateBounds();

		Camera cam = GameObject.FindObjectOfType<Camera>();
		Matrix4x4 m = cam.projectionMatrix * mRange.localToWorldMatrix;

		Vector3[] points = new Vector3[] {
			m.MultiplyPoint (new Vector3 (bounds.min.x, bounds.min.y, 1.0f)),
			m.MultiplyPoint (new Vector3 (bounds.max.x, bounds.max.y, 1.0f))
		};

		float screen_w = Screen.width;
		float screen_h = Screen.height;

		// Halving after the int cast drops odd pixels, so 1081 gives 540.
		int half_width = (int)screen_w / 2;
		int half_height = (int)screen_h / 2;

		Rect rect = new Rect(
			half_width - half_width * -points[0].x,
			half_height - half_height * -points[0].y,
			half_width * (points[1].x - points[0].x),
			half_height * (points[1].y - points[0].y)
		);
			
		// Margin is the pixel distance from the top edge of the screen to the top of the projected
		// range, so the web view's bottom edge lands on the range.
		return (int)(screen_h - (rect.y + rect.height));
	}

	public void Show(string url) {
		// Only the third inset comes from the range, and the others stay at zero.
		CallAndroidPlugins.inlineWebViewShow(url, 0, 0, GetMargin(), 0);

		this.gameObject.SetActive(true);
	}

	public void Close() {
		CallAndroidPlugins.closeWebView();
	}
}
