using UnityEngine;

public class StartEffect : MonoBehaviour {

	// エリア部分のラベル
	public GameObject areaNameGO = null;

	// Use this for initialization
	void Awake () {
	}

	// Use this for initialization
	void Start () {
		if( areaNameGO != null )
		{
			//シーンパラメータから現在いるエリアを指定して名前を取得
			string scene_areaId = Common.Instance.valueList.GetFieldString("area");
			appStageParam.AreaData areaData = appStageParam.GetAreaData(scene_areaId);
			if (areaData != null) {
				//ラベルに指定
				UILabel label = areaNameGO.GetComponent<UILabel>();
				if( label != null ) {
					label.text = areaData.GetName() ;
				}
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
