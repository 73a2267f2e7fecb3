using UnityEngine;

/// <summary>
/// Holds the single server dialog FSM; the last one to wake becomes the instance.
/// </summary>
public class ServerDialogFSM : BaseFSM {

	// 静的プロパティ
	//-----------------------------------
	private static ServerDialogFSM _instance = null;

	// プロパティ
	//-----------------------------------
	public static ServerDialogFSM Instance {
		get {
			return _instance;
		}
	}


	private void Awake() {
		_instance = this;
	}

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
