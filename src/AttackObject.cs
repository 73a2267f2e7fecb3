using UnityEngine;

/// <summary>
/// 敵の飛び出し攻撃用オブジェクト.
/// </summary>
public class AttackObject : MonoBehaviour {

	public GameObject[] AttackObj;
	
	/// <summary>
	/// Attackオブジェクトの種類.
	/// </summary>
	public enum AttackType
	{
		Bomb = 0,
		Kiss,
		Slash,
		NULL
	}

	/// <summary>
	/// 付与されているTween系コンポーネントを破棄する.
	/// </summary>
	public void SetDeactive()
	{
		// Removes tween components left from a previous use before the object goes back to the
		// pool.
		var tweens = base.gameObject.GetComponents<UITweener>();
		foreach(var tween in tweens){
			Destroy(tween);
		}

		var animation = base.gameObject.GetComponents<iTween>();
		foreach(var anim in animation){
			Destroy(anim);
		}
	}

	/// <summary>
	/// 敵が発出するAttackタイプによって、Activeする.
	/// </summary>
	/// <param name="type">Type.</param>
	public void SetActive(AttackType type)
	{
		//一旦オフにしてから
		for (int i = 0; i < AttackObj.Length; i++) {
			// All are turned off first so only the requested attack shows; AttackType values index
			// AttackObj directly.
			AttackObj[i].SetActive(false);
		}

		// NULL leaves every attack object hidden.
		if(type == AttackType.NULL) {
			Debug.Log("敵遠距離攻撃の設定が不正");
			return;
		}

		AttackObj[(int)type].SetActive(true);

	}

	/// <summary>
	/// このオブジェクトをEnqueueする.
	/// </summary>
	public void Enqueue()
	{
		PoolManager.Instance.Enqueue(gameObject);
	}


	/// <summary>
	/// 終了時の処理.
	/// </summary>
	void FixedUpdate(){
		// ゲーム終了 or リセット時
		if(GameManager.Instance.isStart || GameManager.Instance.isReset){
			Enqueue();
		}
	}

	/// <summary>
	/// プレイヤーの-2m以上離れるとプーリング.
	/// </summary>
	void LateUpdate(){
		// Pooled once behind world Z -2, assuming the player stays near the origin.
		if(base.transform.position.z < -2.0f ){
			Enqueue();
		}		
	}
}
