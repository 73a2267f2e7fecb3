/*
 * Plays a short cut-in animation with a sound effect for the rumble and scope items. Each public
 * method first checks that its template is assigned. It then plays the sound and hands the
 * template to PlayCutin. PlayCutin instantiates a copy, restarts its tweens and destroys the copy
 * after two seconds.
 */
using UnityEngine;

/*
 * ゲーム獲得するアイテムにより、カットインさせる
 */
public class GameItemCutin : MonoBehaviour {
	//========================
	// アタッチ情報
	//========================
	[SerializeField]
	private	GameObject	m_RumbleCutin;
	[SerializeField]
	private	GameObject	m_ScopeCutin;

	//========================
	// 変数
	//========================
	private	string	RUMBLE_SE	= "se09";
	private	string	SCOPE_SE	= "se27";

	//========================
	// Singleton
	//========================
	private	static GameItemCutin	_instance	= null;
	public	static GameItemCutin	Instance	{ get{ return _instance; } }

	//========================
	// Unity標準
	//========================
	// 初期化
	void Awake(){
		_instance	= this;
	}//Awake
	
	//========================
	// 公開関数
	//========================
	// 充填再発動カットイン
	public void PlayRumbleCutin(){
		if( m_RumbleCutin == null ){ return; }//if
		AudioController.Play( RUMBLE_SE );
		PlayCutin( m_RumbleCutin, 2.0f );
	}//PlayRumbleCutin

	// 照準カットイン
	public void PlayScopeCutin(){
		if( m_ScopeCutin == null ){ return; }//if
		AudioController.Play( SCOPE_SE );
		PlayCutin( m_ScopeCutin, 2.0f );
	}//PlayScopeCutin

	//========================
	// 非公開関数
	//========================

	// 生成させる
	private void PlayCutin( GameObject prefab, float time ){
		GameObject	obj	= Instantiate( prefab ) as GameObject;
		// Every copy takes its parent, position and scale from m_RumbleCutin, so the scope cut-in
		// also needs m_RumbleCutin assigned.
		obj.transform.parent		= m_RumbleCutin.transform.parent;
		obj.transform.localPosition	= m_RumbleCutin.transform.localPosition;
		obj.transform.localScale	= m_RumbleCutin.transform.localScale;

		// アクティブ化
		obj.SetActive( true );

		// アニメーション再生
		var	tweens	= obj.GetComponentsInChildren<UITweener>( true );
		if( tweens != null ){
			foreach( UITweener research in tweens ){
				// Only tweens in group 100 are reset and played forward, and inactive children are
				// included in the search.
				if( research.tweenGroup != 100 )
				{
					continue;
				}//if

				research.enabled	= true;
				research.ResetToBeginning();
				research.PlayForward();
			}//foreach

		}//if

		// The copy is destroyed after time seconds, which is 2 for both cut-ins.
		Destroy( obj, time );
	}//PlayCutin

}//GameItemCutin
