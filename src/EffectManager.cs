/*
 * Spawns and removes visual effects for the player and the level through one instance that is
 * published in Awake. Most effects share one pattern: Create checks the prefab, destroys any
 * instance still in the field, and attaches a new one to the player at local origin with unit
 * scale; Destroy destroys it and clears the field. The running effect is different: it is made
 * once in Start and then only switched on and off. Pooled effects come from PoolManager, are
 * placed under the current scroll chunk by GenerateEffect, and go back to the pool after a delay.
 */
using UnityEngine;

public class EffectManager : MonoBehaviour {

	
	/// <summary>
	/// Set in Awake to the instance that woke most recently; it stays null until then.
	/// </summary>
	private static EffectManager _instance = null;
	public static EffectManager Instance {
		get {
			return _instance;
		}
	}


	/// <summary>
	/// Prefabs are assigned in the Inspector, and each paired private field holds the live instance
	/// of that effect, or null when there is none.
	/// </summary>
	public GameObject runningEffectPrefab;
	private GameObject runningEffectGO;

	public GameObject hornChopperLandEffectPrefab;
	private GameObject hornChopperLandEffectGO;

	public GameObject hornChopperSlidingEffectPrefab;
	private GameObject hornChopperSlidingEffectGO;

	public GameObject hornChopperJumpEffectPrefab;
	private GameObject hornChopperJumpEffectGO;

	public GameObject HeavyGongEffectPrefab;
	private GameObject HeavyGongEffectGO;

	public GameObject HeavyFallingEffectPrefab;
	private GameObject HeavyFallingEffectGO;
	/// <summary>
	/// Returns the current falling-effect instance, which is null before the first Create and after
	/// Destroy.
	/// </summary>
	public GameObject HeavyFallingEffGO {
		get {
			return HeavyFallingEffectGO;
		}
	}


	public GameObject WalkDashEffectPrefab;
	private GameObject WalkDashEffectGO;

	public GameObject BoostDashEffectPrefab;
	private GameObject BoostDashEffectGO;

	public GameObject ChopperCannonEffectPrefab;
	private GameObject ChopperCannonEffectGO;
	
	public GameObject GravitateEffectPrefab;
	private GameObject GravitateEffectGO;
	/// <summary>
	/// Returns the live gravitate instance, or null when there is none.
	/// </summary>
	public GameObject GravitateEffGO {
		get {
			return GravitateEffectGO;
		}
	}
	
	public GameObject MonsterDashEffectPrefab;
	private GameObject MonsterDashEffectGO;

	public GameObject ChopperBarrierEffectPrefab;
	private GameObject ChopperBarrierEffectGO;
	public GameObject ChopperBarrierEffGO {
		get {
			return ChopperBarrierEffectGO;
		}
	}


	/// <summary>
	/// Deactivates the running effect and destroys each of the other player-attached effects; the
	/// destroy steps do nothing for effects that don't exist, but the running effect's object must
	/// already exist from Start.
	/// </summary>
	public void DestroyAllChopperEffects() {
		DestroyRunningEffect();
		DestroyHornChopperLandEffect();
		DestroyHornChopperSlidingEffect();
		DestroyHornChopperJumpEffect();
		DestroyHeavyFallingEffect();
		DestroyHeavyGongEffect();
		DestroyWalkDashEffect();
		DestroyBoostDashEffect();
		DestroyChopperCannonEffect();
		DestroyGravitateEffect();
		DestroyMonsterDashEffect();
		DestroyChopperBarrierEffect();
	}
	

	private void Awake() {
		_instance = this;
	}
	

	private void Start () {
		// Places the running effect under the player once, so Player.Instance must exist by this
		// Start; Create/DestroyRunningEffect use runningEffectGO without a null check, so they
		// need Start to have run first.
		runningEffectGO = NGUITools.AddChild(Player.Instance.gameObject, runningEffectPrefab);
	}
	

	private void Update () {
		
	}


	public void CreateRunningEffect() {
		runningEffectGO.SetActive(true);
	}


	public void DestroyRunningEffect() {
		runningEffectGO.SetActive(false);
	}


	public void CreateHornChopperLandEffect() {
		if(hornChopperLandEffectGO != null) {
			Destroy(hornChopperLandEffectGO);
			hornChopperLandEffectGO = null;
		}
		hornChopperLandEffectGO = Instantiate(hornChopperLandEffectPrefab) as GameObject;
		hornChopperLandEffectGO.SetActive(true);
		hornChopperLandEffectGO.transform.parent = Player.Instance.transform;
		hornChopperLandEffectGO.transform.localPosition = Vector3.zero;
		hornChopperLandEffectGO.transform.localScale = Vector3.one;
	}


	public void DestroyHornChopperLandEffect() {
		if(hornChopperLandEffectGO != null) {
			Destroy(hornChopperLandEffectGO);
			hornChopperLandEffectGO = null;
		}
	}


	public void CreateHornChopperSlidingEffect() {
		// A missing prefab logs a warning and returns before the destroy call, so any existing
		// instance is kept.
		if(hornChopperSlidingEffectPrefab == null) {
			Debug.LogWarning("チョッパースライディングプレハブがない");
			return;
		}
		DestroyHornChopperSlidingEffect();
		hornChopperSlidingEffectGO = Instantiate(hornChopperSlidingEffectPrefab) as GameObject;
		hornChopperSlidingEffectGO.SetActive(true);
		// Parenting to the player, then zeroing local position and setting unit scale, makes the
		// effect follow the player from its origin; every Create here repeats these steps.
		hornChopperSlidingEffectGO.transform.parent = Player.Instance.transform;
		hornChopperSlidingEffectGO.transform.localPosition = Vector3.zero;
		hornChopperSlidingEffectGO.transform.localScale = Vector3.one;
	}


	public void DestroyHornChopperSlidingEffect() {
		if(hornChopperSlidingEffectGO != null) {
			Destroy(hornChopperSlidingEffectGO);
			hornChopperSlidingEffectGO = null;
		}
	}


	public void CreateHornChopperJumpEffect() {
		if(hornChopperJumpEffectPrefab == null) {
			Debug.LogWarning("ホーンチョッパー上昇プレハブがない");
			return;
		}
		DestroyHornChopperJumpEffect();
		hornChopperJumpEffectGO = Instantiate(hornChopperJumpEffectPrefab) as GameObject;
		hornChopperJumpEffectGO.SetActive(true);
		hornChopperJumpEffectGO.transform.parent = Player.Instance.transform;
		hornChopperJumpEffectGO.transform.localPosition = Vector3.zero;
		hornChopperJumpEffectGO.transform.localScale = Vector3.one;
	}


	public void DestroyHornChopperJumpEffect() {
		if(hornChopperJumpEffectGO != null) {
			Destroy(hornChopperJumpEffectGO);
			hornChopperJumpEffectGO = null;
		}
	}


	public void CreateHeavyFallingEffect() {
		if(HeavyFallingEffectPrefab == null) {
			Debug.LogWarning("ヘビー落下エフェクトプレハブがない");
			return;
		}
		DestroyHeavyFallingEffect();
		HeavyFallingEffectGO = Instantiate(HeavyFallingEffectPrefab) as GameObject;
		HeavyFallingEffectGO.SetActive(true);
		HeavyFallingEffectGO.transform.parent = Player.Instance.transform;
		HeavyFallingEffectGO.transform.localPosition = Vector3.zero;
		HeavyFallingEffectGO.transform.localScale = Vector3.one;

		// The prefab root needs an Effect component. After 3 seconds the timer destroys whatever
		// instance the field holds at that moment, which may be a newer one if Create was called
		// again in the meantime.
		HeavyFallingEffectGO.GetComponent<Effect> ().PlayAnimation ();
		GameManager.Instance.ExecuteLater (3.0f, () => {
			DestroyHeavyFallingEffect ();
		});
	}


	public void DestroyHeavyFallingEffect() {
		if(HeavyFallingEffectGO != null) {
			Destroy(HeavyFallingEffectGO);
			HeavyFallingEffectGO = null;
		}
	}


	public void CreateHeavyGongEffect() {
		if(HeavyGongEffectPrefab == null) {
			Debug.LogWarning("ヘビーゴングプレハブがない");
			return;
		}
		DestroyHeavyGongEffect();
		HeavyGongEffectGO = Instantiate(HeavyGongEffectPrefab) as GameObject;
		HeavyGongEffectGO.SetActive(true);
		HeavyGongEffectGO.transform.parent = Player.Instance.transform;
		HeavyGongEffectGO.transform.localPosition = Vector3.zero;
		HeavyGongEffectGO.transform.localScale = Vector3.one;

		HeavyGongEffectGO.GetComponent<Effect> ().PlayAnimation ();
		// Removed by the same kind of timer as the falling effect, here after 0.5 seconds.
		GameManager.Instance.ExecuteLater (0.5f, () => {
			DestroyHeavyGongEffect ();
		});
	}


	public void DestroyHeavyGongEffect() {
		if(HeavyGongEffectGO != null) {
			Destroy(HeavyGongEffectGO);
			HeavyGongEffectGO = null;
		}
	}


	public void CreateWalkDashEffect() {
		if(WalkDashEffectPrefab == null) {
			Debug.LogWarning("ウォークダッシュプレハブがない");
			return;
		}
		DestroyWalkDashEffect();
		WalkDashEffectGO = Instantiate(WalkDashEffectPrefab) as GameObject;
		WalkDashEffectGO.SetActive(true);
		WalkDashEffectGO.transform.parent = Player.Instance.transform;
		WalkDashEffectGO.transform.localPosition = Vector3.zero;
		WalkDashEffectGO.transform.localScale = Vector3.one;
	}


	public void DestroyWalkDashEffect() {
		if(WalkDashEffectGO != null) {
			Destroy(WalkDashEffectGO);
			WalkDashEffectGO = null;
		}
	}


	public void CreateBoostDashEffect() {
		if(BoostDashEffectPrefab == null) {
			Debug.LogWarning("ウォーク以外のダッシュプレハブがない");
			return;
		}
		DestroyBoostDashEffect();
		BoostDashEffectGO = Instantiate(BoostDashEffectPrefab) as GameObject;
		BoostDashEffectGO.SetActive(true);
		BoostDashEffectGO.transform.parent = Player.Instance.transform;
		BoostDashEffectGO.transform.localPosition = Vector3.zero;
		BoostDashEffectGO.transform.localScale = Vector3.one;
	}


	public void DestroyBoostDashEffect() {
		if(BoostDashEffectGO != null) {
			Destroy(BoostDashEffectGO);
			BoostDashEffectGO = null;
		}
	}


	/// <summary>
	/// delTime is the delay in seconds before DestroyChopperCannonEffect runs; with 1.5 it fires
	/// 1.5 seconds after this call and removes whichever cannon instance is current then.
	/// </summary>
	public void CreateChopperCannonEffect(float delTime) {
		if(ChopperCannonEffectPrefab == null) {
			Debug.LogWarning("チョッパーキャンノンプレハブがない");
			return;
		}
		DestroyChopperCannonEffect();
		ChopperCannonEffectGO = Instantiate(ChopperCannonEffectPrefab) as GameObject;
		ChopperCannonEffectGO.SetActive(true);
		ChopperCannonEffectGO.transform.parent = Player.Instance.transform;
		ChopperCannonEffectGO.transform.localPosition = Vector3.zero;
		ChopperCannonEffectGO.transform.localScale = Vector3.one;
		ChopperCannonEffectGO.GetComponent<Effect> ().PlayAnimation ();
		GameManager.Instance.ExecuteLater (delTime, () => {
			DestroyChopperCannonEffect ();
		});
	}


	public void DestroyChopperCannonEffect() {
		if(ChopperCannonEffectGO != null) {
			Destroy(ChopperCannonEffectGO);
			ChopperCannonEffectGO = null;
		}
	}


	public void CreateGravitateEffect() {
		if(GravitateEffectPrefab == null) {
			Debug.LogWarning("アイテム吸収エフェクトプレハブがない");
			return;
		}
		
		DestroyGravitateEffect();
		GravitateEffectGO = Instantiate(GravitateEffectPrefab) as GameObject;
		GravitateEffectGO.SetActive(true);
		GravitateEffectGO.transform.parent = Player.Instance.transform;
		GravitateEffectGO.transform.localPosition = Vector3.zero;
		GravitateEffectGO.transform.localScale = Vector3.one;
	}
	
	
	public void DestroyGravitateEffect() {
		if(GravitateEffectGO != null) {
			Destroy(GravitateEffectGO);
			GravitateEffectGO = null;
		}
	}


	public void CreateMonsterDashEffect() {
		if(MonsterDashEffectPrefab == null) {
			Debug.LogWarning("モンスターダッシュプレハブがない");
			return;
		}
		DestroyMonsterDashEffect();
		MonsterDashEffectGO = Instantiate(MonsterDashEffectPrefab) as GameObject;
		MonsterDashEffectGO.SetActive(true);
		MonsterDashEffectGO.transform.parent = Player.Instance.transform;
		MonsterDashEffectGO.transform.localPosition = Vector3.zero;
		MonsterDashEffectGO.transform.localScale = Vector3.one;
	}
	
	
	public void DestroyMonsterDashEffect() {
		if(MonsterDashEffectGO != null) {
			Destroy(MonsterDashEffectGO);
			MonsterDashEffectGO = null;
		}
	}


	public void CreateChopperBarrierEffect() {
		if(ChopperBarrierEffectPrefab == null) {
			Debug.LogWarning("チョッパーバリアエフェクトプレハブがない");
			return;
		}
		DestroyChopperBarrierEffect();
		ChopperBarrierEffectGO = Instantiate(ChopperBarrierEffectPrefab) as GameObject;
		ChopperBarrierEffectGO.SetActive(true);
		ChopperBarrierEffectGO.transform.parent = Player.Instance.transform;
		ChopperBarrierEffectGO.transform.localPosition = Vector3.zero;
		ChopperBarrierEffectGO.transform.localScale = Vector3.one;
	}
	
	
	public void DestroyChopperBarrierEffect() {
		if(ChopperBarrierEffectGO != null) {
			Destroy(ChopperBarrierEffectGO);
			ChopperBarrierEffectGO = null;
		}
	}

	//コインレイン格納エフェクト
	public void CreateGainItemEffect(Vector3 position) 
	{
		// The gain-item effect comes from the pool and goes back to it after one second.
		GenerateEffect (PoolManager.Instance.DequeueGainItemEffect (), position, 1f);
	}

	//コインレイン壊れるエフェクト
	public void CreateBrokenEffect(Vector3 position) 
	{
		GenerateEffect (PoolManager.Instance.DequeueBrokenEffect (), position, 1f);
	}

	//チョッパー変身エフェクト：終了
	public void CreateResetTransformEffect()
	{
		// Placed at the player's world position at this moment; because it is parented to the
		// chunk, it does not follow the player afterward.
		GenerateEffect (PoolManager.Instance.DequeueResetTransformEffect (), 
		                Player.Instance.transform.position,
		                2.0f);
	}

	//チョッパー変身エフェクト：開始
	public void CreateTransformEffect()
	{
		GenerateEffect (PoolManager.Instance.DequeueTransformEffect (), 
		                Player.Instance.transform.position,
		                2.0f);
	}

	//敵の集団に突撃した際の衝撃波エフェクト
	public void CreateCollisionEnemyEffect(Vector3 position)
	{
		GenerateEffect (PoolManager.Instance.DequeueCollisionEnemyEffect (), position, 1.0f);
	}

	/// <summary>
	/// go is an object taken from PoolManager and needs an Effect component; when there is no
	/// current chunk this returns before positioning or activating it.
	/// </summary>
	private void GenerateEffect(GameObject go, Vector3 position, float destroyTime)
	
	{

		if (ActiveScrollable.Instance.CurrentChunk == null) 
		{
			return;
		}

		// Parenting under the current chunk makes the effect move with the scrolling level; world
		// position is set after parenting, so the given point is kept.
		go.transform.parent = ActiveScrollable.Instance.CurrentChunk.transform;

		go.transform.position = position;
		go.transform.localScale = Vector3.one;
		go.SetActive(true);
		go.GetComponent<Effect>().PlayAnimation ();
	
		// A destroyTime of zero or less schedules no return to the pool, which leaves the object
		// active under the chunk; every caller in this class passes 1 or 2 seconds.
		if (destroyTime > 0.0f) 
		{
			GameManager.Instance.ExecuteLater(destroyTime, () => {

				PoolManager.Instance.Enqueue(go);
			});
		}
	}




}
