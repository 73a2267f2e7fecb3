/*
 * Shows queued cut-in banners, which are children of this object, one at a time. The Show* methods
 * may first fill a child's label from the "Common" UI messages, then enqueue that child's name.
 * While play is running, Update dequeues a name whenever nothing is on screen. Show plays a sound,
 * activates the matching child and asks GameManager to hide it after liveSeconds. When play stops,
 * the current banner is hidden but queued names wait; Reset hides every child and drops the queue.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Cutin : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake, so the last instance to wake is the one Instance returns; it is null
	/// before any Awake runs.
	/// </summary>
	private static Cutin _instance;
	public static Cutin Instance { get { return _instance; } }

	private GameObject mainAnchor;
	/// <summary>
	/// Holds child names in arrival order; it is created in Awake, so the Show* methods need Awake
	/// to have run first.
	/// </summary>
	private Queue<string> queue;

	/// <summary>
	/// Non-null while a banner is on screen, which stops Update from dequeuing, so at most one
	/// banner shows at a time.
	/// </summary>
	private GameObject currentCutinGO;
	/// <summary>
	/// Delay in seconds before Show's scheduled callback hides the banner.
	/// </summary>
	private float liveSeconds = 3f;

	void Awake(){
		_instance = this;
		queue = new Queue<string>();
	}
	
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		// If GameManager.Instance is null this check is skipped and queued banners keep showing.
		if(GameManager.Instance != null && !GameManager.Instance.isPlay){
			// リトライ時にはカットイン排除
			if(currentCutinGO != null){
				// Moves the banner back to its local origin before deactivating, as the timed hide
				// and Reset also do, so the next activation starts from there.
				currentCutinGO.transform.localPosition = Vector3.zero;
				currentCutinGO.SetActive(false);
				currentCutinGO = null;
			}
			return;
		}

		// Runs at most one Show per frame, and only once the previous banner has been cleared.
		if(currentCutinGO == null && queue.Count > 0){
			Show(queue.Dequeue());
		}
	}

	public void ShowGainPieceOfMap1(){
		queue.Enqueue("Cutin_piece_000");
	}

	public void ShowGainPieceOfMap2(){
		queue.Enqueue("Cutin_piece_001");
	}

	public void ShowGainPieceOfMap3(){
		queue.Enqueue("Cutin_piece_002");
	}

	public void ShowCompletePieceOfMap(){
		queue.Enqueue("Cutin_map");
	}

	/// <summary>
	/// The label text is set now, at enqueue time, not when the banner appears; the name is
	/// enqueued even if the child or its label is missing.
	/// </summary>
	public void ShowDistance50(){
		GameObject go = this.gameObject.FindChild("Cutin_distance50");
		if(go != null){
			appMessageParam.MessageArray ma = appMessageParam.GetMessageArray (appMessageParam.Category.UI, "Common");
			// Inactive labels are included because the banner is normally inactive while queued;
			// only the first label found is written.
			UILabel[] labels = go.GetComponentsInChildren<UILabel>(true);
			if(ma != null && labels.Length > 0){
				labels [0].text = ma.GetString ("GoalCondition", "distanceValue");
				// The message is a format string, so a {0} in it becomes 50.
				labels [0].text = string.Format (labels [0].text, 50);
			}
		}

		queue.Enqueue("Cutin_distance50");
	}

	public void ShowDistance100(){
		GameObject go = this.gameObject.FindChild("Cutin_distance100");
		if(go != null){
			appMessageParam.MessageArray ma = appMessageParam.GetMessageArray (appMessageParam.Category.UI, "Common");
			UILabel[] labels = go.GetComponentsInChildren<UILabel>(true);
			if(ma != null && labels.Length > 0){
				labels [0].text = ma.GetString ("GoalCondition", "distanceValue");
				labels [0].text = string.Format (labels [0].text, 100);
			}
		}

		queue.Enqueue("Cutin_distance100");
	}

	public void ShowItemCollect2(){
		GameObject go = this.gameObject.FindChild("Cutin_itemCollect2");
		// Here the label is taken from the first child's own UILabel rather than from a search
		// through all children.
		if(go != null && go.transform.childCount > 0){
			GameObject label = go.transform.GetChild(0).gameObject;
			appMessageParam.MessageArray ma = appMessageParam.GetMessageArray (appMessageParam.Category.UI, "Common");
			UILabel labelObj = label.GetComponent<UILabel>();
			if(ma != null && labelObj != null){
				labelObj.text = ma.GetString ("GoalCondition", "itemTelop");
				// Fills {0} with the item count, 2.
				labelObj.text = string.Format (labelObj.text, 2);
			}
		}
		
		queue.Enqueue("Cutin_itemCollect2");
	}

	public void ShowItemCollect1(){
		GameObject go = this.gameObject.FindChild("Cutin_itemCollect1");
		if(go != null && go.transform.childCount > 0){
			GameObject label = go.transform.GetChild(0).gameObject;
			appMessageParam.MessageArray ma = appMessageParam.GetMessageArray (appMessageParam.Category.UI, "Common");
			UILabel labelObj = label.GetComponent<UILabel>();
			if(ma != null && labelObj != null){
				labelObj.text = ma.GetString ("GoalCondition", "itemTelop");
				labelObj.text = string.Format (labelObj.text, 1);
			}
		}
		
		queue.Enqueue("Cutin_itemCollect1");
	}

	public void ShowItemCollectClear(){
		GameObject go = this.gameObject.FindChild("Cutin_itemCollectClear");
		if(go != null && go.transform.childCount > 0){
			GameObject label = go.transform.GetChild(0).gameObject;
			appMessageParam.MessageArray ma = appMessageParam.GetMessageArray (appMessageParam.Category.UI, "Common");
			UILabel labelObj = label.GetComponent<UILabel>();
			if(ma != null && labelObj != null){
				labelObj.text = ma.GetString ("GoalCondition", "itemClearTelop");
			}
		}
		
		queue.Enqueue("Cutin_itemCollectClear");
	}

	public void ShowEnemy2(){
		GameObject go = this.gameObject.FindChild("Cutin_enemy2");
		if(go != null){
			GameObject label = go.transform.GetChild(0).gameObject;
			appMessageParam.MessageArray ma = appMessageParam.GetMessageArray (appMessageParam.Category.UI, "Common");
			UILabel labelObj = label.GetComponent<UILabel>();
			if(ma != null && labelObj != null){
				labelObj.text = ma.GetString ("GoalCondition", "enemyTelop");
				labelObj.text = string.Format (labelObj.text, 2);
			}
		}

		queue.Enqueue("Cutin_enemy2");
	}

	public void ShowEnemy1(){
		GameObject go = this.gameObject.FindChild("Cutin_enemy1");
		if(go != null && go.transform.childCount > 0){
			GameObject label = go.transform.GetChild(0).gameObject;
			appMessageParam.MessageArray ma = appMessageParam.GetMessageArray (appMessageParam.Category.UI, "Common");
			UILabel labelObj = label.GetComponent<UILabel>();
			if(ma != null && labelObj != null){
				labelObj.text = ma.GetString ("GoalCondition", "enemyTelop");
				labelObj.text = string.Format (labelObj.text, 1);
			}
		}

		queue.Enqueue("Cutin_enemy1");
	}

	public void ShowEnemyClear(){
		GameObject go = this.gameObject.FindChild("Cutin_enemyClear");
		if(go != null && go.transform.childCount > 0){
			GameObject label = go.transform.GetChild(0).gameObject;
			appMessageParam.MessageArray ma = appMessageParam.GetMessageArray (appMessageParam.Category.UI, "Common");
			UILabel labelObj = label.GetComponent<UILabel>();
			if(ma != null && labelObj != null){
				labelObj.text = ma.GetString ("GoalCondition", "enemyClearTelop");
			}
		}
		
		queue.Enqueue("Cutin_enemyClear");
	}

	public void ShowHorn(){
		queue.Enqueue("Cutin_horn");
	}

	public void ShowKungfu(){
		queue.Enqueue("Cutin_kungfu");
	}

	public void ShowManyItem(){
		queue.Enqueue("Cutin_item");
	}

	public void ShowNewRecord(){
		queue.Enqueue("Cutin_newrecord");
	}

	/// <summary>
	/// Covers every child, so a banner that is on screen is hidden as well as the pending ones.
	/// </summary>
	public void Reset(){
		// 実行待ち中のカットインを消したものにする
		foreach(Transform t in this.transform) {
			t.localPosition = Vector3.zero;
			t.gameObject.SetActive(false);
		}
		queue.Clear();
		currentCutinGO = null;
	}

	private void Show(string goName){
		
		// The match is a case-sensitive substring test: "Cutin_map" and "Cutin_piece_001" play
		// se05, while "Cutin_horn" or "Cutin_enemy1" play se22.
		if(goName.Contains("piece") ||
			goName.Contains("map") ||
			goName.Contains("newrecord")){
			//SE再生
			AudioController.Play("se05");
		}else{
			// 応援系SE再生
			AudioController.Play("se22");

		}

		// Compares with exact names and keeps the last matching child if several share a name.
		foreach(Transform t in this.transform){
			if(t.name.Equals(goName)){
				currentCutinGO = t.gameObject;
			}
		}
		currentCutinGO.SetActive(true);

		// The callback reads the field when it fires rather than keeping the object shown here,
		// then nulls it so Update can dequeue the next name on a later frame.
		GameManager.Instance.ExecuteLater(liveSeconds,() => {
			if(currentCutinGO != null){
				currentCutinGO.transform.localPosition = Vector3.zero;
				currentCutinGO.SetActive(false);
				currentCutinGO = null;
			}
		});
	}



}
