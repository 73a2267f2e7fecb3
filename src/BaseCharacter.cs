using UnityEngine;

public class BaseCharacter : MonoBehaviour {
	//--------------------
	//メンバ
	protected Transform m_transform = null;
	
	//--------------------
	// MonoBehaviour関数
	//========================================
	/// <summary>
	/// 初期化
	/// </summary>
	//========================================
	protected virtual void Awake(){
		// Subclasses that override Awake must call base.Awake, or m_transform stays null.
		m_transform = this.transform;
	}

	/// <summary>
	/// 開始処理
	/// </summary>
	void Start () {

	}
	
	/// <summary>
	/// フレーム毎の更新処理
	/// </summary>
	void Update () {
	
	}
}
