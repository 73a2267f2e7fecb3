/*
 * Pages the horizontal UIGrid on this object through its parent UIScrollView. NextPage and
 * PreviousPage move by a number of cells, elementsPerPage, by starting a SpringPanel on the scroll
 * view's panel. Start records where the panel sits when scrolling has not begun. Targets are
 * measured as offsets from that position. If no spring is running, the current first cell is read
 * from the panel's position first. While a spring is moving, the stored index is used instead, so
 * quick repeated taps add up. MovePage is the signed entry point that UISlidePanelButton uses.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/ScrollViewPerPage")]
public class UIScrollViewPerPage : MonoBehaviour {
	
	public		float springStrength = 8.0f;
	/// <summary>
	/// -1 means Start sets it to the number of whole cells that fit in the panel's clip width.
	/// </summary>
	public		int elementsPerPage = -1;
	private		UIScrollView scrollView;
	private		int currentScrolledElements;
	private		Vector3 startingScrollPosition;
	private		Transform	mTrans;
	private		UIGrid		grid;
	private		SpringPanel	mSpring;
	private		int			pageNumPerClip = 1;
	public		GameObject	mPreviousButton;
	public		GameObject	mNextButton;
	
	void Start () {
		
		mTrans = transform;
		
		// scrollView is private and set only here, so this setup runs the first time Start runs.
		// If no scroll view is found, the component switches itself off.
		if (scrollView == null) {
			scrollView = NGUITools.FindInParents<UIScrollView> (gameObject);
			if (scrollView == null) {
				Debug.LogWarning (GetType () + " requires " + typeof(UIScrollView) + " object in order to work", this);
				enabled = false;
				return;
			}
			grid = GetComponent<UIGrid>();
			// A clip width of 640 with 200-wide cells gives 3, because the fraction is cut off.
			pageNumPerClip = (int)(scrollView.panel.baseClipRegion.z/grid.cellWidth);
			if (elementsPerPage == -1) {
				elementsPerPage = pageNumPerClip;
			}
			currentScrolledElements = 0;
			startingScrollPosition = scrollView.panel.cachedTransform.localPosition;
		}
	}
	
	void UpdateCurrentScrolledElements(){
		// Panel x -450, grid x 0 and cellWidth 200 give index 2, because the fraction is cut off.
		currentScrolledElements = (int)(Mathf.Abs (scrollView.panel.cachedTransform.localPosition.x + grid.transform.localPosition.x) / grid.cellWidth);
	}
	
	void Update () {
	}
	
	private void MoveBy (Vector3 target) {
		if (scrollView != null && scrollView.panel != null) {
			// The panel moves to the left of its starting position by the target offset.
			mSpring = SpringPanel.Begin (scrollView.panel.cachedGameObject, startingScrollPosition - target, springStrength);
		}
	}
	
	/// <summary>
	/// The sign picks the direction, and the size becomes the new elementsPerPage. That value stays
	/// for later calls. Zero does nothing.
	/// </summary>
	public void MovePage( int movePageNum ){
		if( movePageNum > 0 ){
			elementsPerPage = movePageNum;
			NextPage();
		} else if( movePageNum < 0 ){
			elementsPerPage = Mathf.Abs( movePageNum );
			PreviousPage();
		}
	}
	
	public void NextPage () {
		if (scrollView != null && scrollView.panel != null) {
			// 移動中ではない場合はここで移動開始の場所を取得すると
			if( mSpring == null || mSpring.enabled == false ){
				UpdateCurrentScrolledElements();
			}
			
			currentScrolledElements += elementsPerPage;
			// With 10 children and 3 per page, index 8 is clamped to 7, so the last full page is
			// shown. With fewer children than one page, the index is clamped to 0.
			if( currentScrolledElements > (mTrans.childCount - elementsPerPage) ){
				currentScrolledElements = Mathf.Max( 0, mTrans.childCount - elementsPerPage );
			}
			
			if( mPreviousButton != null ){
				mPreviousButton.SetActive(true);
			}
			// nextボタンの非アクティブ化はしない
			
			float target = (grid.cellWidth * currentScrolledElements + grid.transform.localPosition.x);
			Vector3 pos = new Vector3( target, 0f, 0f );
			MoveBy (pos);
		}
	}
	
	public void PreviousPage () {
		if (scrollView != null && scrollView.panel != null) {
			// 移動中ではない場合はここで移動開始の場所を取得すると
			if( mSpring == null || mSpring.enabled == false ){
				UpdateCurrentScrolledElements();
			}

			currentScrolledElements -= elementsPerPage;
			// The index cannot go below 0, the starting page.
			if( currentScrolledElements < 0 ){
				currentScrolledElements = 0;
			}
			// previousボタンの非アクティブ化はしない
			
			float target = (grid.cellWidth * currentScrolledElements + grid.transform.localPosition.x);
			Vector3 pos = new Vector3( target, 0f, 0f );
			MoveBy (pos);
		}
	}
}
