/*
 * Keeps reusable GameObjects so items, enemies, enemy attack objects and effects are recycled
 * instead of created and destroyed each time. Pooled objects are parented under this object and
 * held in queues: one per effect kind, one for enemies, one for attack objects, and one per item
 * prefab name. Enqueue sorts an object into its queue by component or name. The Dequeue methods
 * hand one out and create more when a queue is empty, and a list tracks attack objects currently
 * handed out. Start pre-fills the item pools; Reset clears all queues and destroys every child.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PoolManager : MonoBehaviour {
	// プロパティ
	//-----------------------------------
	public Dictionary<string, Queue<GameObject>> m_ItemDict;
	/// <summary>
	/// Attack objects handed out by DequeueAttackObject and not yet returned through Enqueue.
	/// </summary>
	private List<GameObject> mActiveAttackObjectList = new List<GameObject>();
	private Transform m_transform;

	//----------------------------------
	// アイテムプール増加量
	private int mCandyPoolUnit = 2;
	/// <summary>
	/// Batch sizes used when an item queue runs dry in DequeueItem; each doubles after use up to
	/// 16, and Reset sets them back to 2.
	/// </summary>
	private int mCottonPoolUnit = 2;
	private int mCandySpPoolUnit = 2;
	private int mCottonSpPoolUnit = 2;

	//----------------------------------

	public GameObject enemyPrefab;
	public GameObject enemyAttackPrefab;
	public GameObject gainItemEffectPrefab;
	public GameObject collisionEnemyEffectPrefab;
	public GameObject brokenEffectPrefab;
	public GameObject transformEffectPrefab;
	public GameObject resetTransformEffectPrefab;
	public GameObject gimmickPrefab;

	public Queue<GameObject> mGainItemEffectGOQueue;
	public Queue<GameObject> mCollisionEnemyEffectGOQueue;
	public Queue<GameObject> mBrokenEffectGOQueue;
	public Queue<GameObject> mTransformEffectGOQueue;
	public Queue<GameObject> mResetTransformEffectGOQueue;
	public Queue<GameObject> mAttackObjectGOQueue;
	public Queue<GameObject> mEnemyGOQueue;

	
	// 静的プロパティ
	//-----------------------------------
	private static PoolManager _instance = null;
	
	
	// プロパティ
	//-----------------------------------
	public static PoolManager Instance {
		get {
			return _instance;
		}
	}
	
	
	// Unity
	//-----------------------------------
	private void Awake() {
		m_transform = transform;
		_instance = this ;
		
		// The queues are created here, so Enqueue, EnqueueItem and the Dequeue methods must not
		// run before this Awake.
		m_ItemDict = new Dictionary<string, Queue<GameObject>>();
		mGainItemEffectGOQueue = new Queue<GameObject>();
		mCollisionEnemyEffectGOQueue = new Queue<GameObject>();
		mBrokenEffectGOQueue = new Queue<GameObject>();
		mEnemyGOQueue = new Queue<GameObject>();
		mAttackObjectGOQueue = new Queue<GameObject>();
		mResetTransformEffectGOQueue = new Queue<GameObject>();
		mTransformEffectGOQueue = new Queue<GameObject>();
	}
	public void Reset() {
		// プール持ってるキューをクリア
		m_ItemDict.Clear();
		// 各エフェクトのキューをクリア
		mGainItemEffectGOQueue.Clear();		
		mCollisionEnemyEffectGOQueue.Clear();
		mBrokenEffectGOQueue.Clear();		
		//敵のキューをクリア
		mEnemyGOQueue.Clear();
		//攻撃オブジェクトのキューをクリア
		mAttackObjectGOQueue.Clear();
		//生存中の攻撃オブジェクトリストをクリア
		mActiveAttackObjectList.Clear();
		//リセットトランスフォーム用エフェクトをクリア		
		mResetTransformEffectGOQueue.Clear();
		//トランスフォーム用エフェクトをクリア
		mTransformEffectGOQueue.Clear();
		
		// 各アイテムを破棄する
		GameObject[] pool = new GameObject[m_transform.childCount];	
		// Children are collected first and destroyed in a second pass; Unity defers Destroy to the
		// end of the frame, so the objects remain in the hierarchy until then.
		for(int i = 0; i < m_transform.childCount; i++) {
			pool[i] = m_transform.GetChild(i).gameObject;
		}
		
		for (int i = 0; i < pool.Length; i++) {
			if (pool[i] != null) {
				Destroy(pool[i]);
				pool[i] = null;
			}
		}
		
		pool = null;

		mCandyPoolUnit = 2;
		mCottonPoolUnit = 2;
		mCandySpPoolUnit = 2;
		mCottonSpPoolUnit = 2;
	}
	// スタート
	IEnumerator Start() {
		// Polls once per frame until item parameters are loaded and a Stage exists, so pre-filling
		// does not run before that data is available.
		while(!appItemParam.isValid) {
			yield return 0;
		}
		while( Stage.Instance == null ) {
			yield return 0;
		}

		yield return StartCoroutine(StartImpl());

	}
	private IEnumerator StartImpl() {
		appItemParam.ItemData itemData;
		for (int i = 0; i < appItemParam.GetItemCmnNum(); i++) {
			itemData = appItemParam.GetItemCmnData(i);
			if (itemData != null) {
				// Items other than the four listed ids get 3 pooled copies.
				int num = 3;
				if (itemData.GetId() == "Item_000") {
					num = GameDefines.Instance.APPLE_CANDY_POOL_COUNT;
				}
				else if (itemData.GetId() == "Item_001") {
					num = GameDefines.Instance.SPECIAL_APPLE_CANDY_POOL_COUNT;
				}
				else if (itemData.GetId() == "Item_002") {
					num = GameDefines.Instance.COTTON_CANDY_POOL_COUNT;
				}
				else if (itemData.GetId() == "Item_003") {
					num = GameDefines.Instance.SPECIAL_COTTON_CANDY_POOL_COUNT;
				}
				DuplicateItem(itemData.GetId(), num);
			}
			// Yields after each item type, spreading the instantiation over one frame per item
			// type.
			yield return 0;
		}
	}

	// 敵用オブジェクトプール初期化
	public void EnemyObjectInitialize() {
		// 敵のプール数
		if (mEnemyGOQueue.Count < GameDefines.Instance.ENEMY_POOL_COUNT) {
			// This is not a top-up: if the queue holds fewer than ENEMY_POOL_COUNT, a full
			// ENEMY_POOL_COUNT more are added, e.g. 3 queued with a target of 10 gives 13.
			for (int i = 0; i < GameDefines.Instance.ENEMY_POOL_COUNT; i++) {
				Enqueue(Instantiate(enemyPrefab) as GameObject);
			}
		}
		// 攻撃オブジェクトのプール数
		if (mAttackObjectGOQueue.Count < GameDefines.Instance.ATTACK_OBJECT_POOL_COUNT) {
			for (int i = 0; i < GameDefines.Instance.ATTACK_OBJECT_POOL_COUNT; i++) {
				Enqueue(Instantiate(enemyAttackPrefab) as GameObject);
			}
		}
	}

	// オブジェクトのコピー
	private void DuplicateItem(appItemParam.ItemData itemData, Object obj, int max) {
		// A prefab that failed to load arrives here as null, and nothing is created.
		if (obj != null) {
			for(int i = 0; i < max; i++) {
				EnqueueItem(itemData, Instantiate(obj) as GameObject);
			}
		}
	}
	private void DuplicateItem(appItemParam.ItemData itemData, int max) {
		if (itemData != null) {
			DuplicateItem(itemData
				, Resources.Load("FilesBuiltin/Prefabs/3DModel/" + itemData.GetPrefab())
				, max);
		}
	}
	// オブジェクトのコピー
	private void DuplicateItem(string id, int max) {
		DuplicateItem( appItemParam.GetItemData( id ), max );
	}

	// Update is called once per frame
	private void Update () {
	}

	// 破棄してキューに格納
	public void Enqueue(GameObject go) {
		if (go == null) {
			return;
		}
		//すでにキューに入っている場合は無視
		if (mEnemyGOQueue != null && mEnemyGOQueue.Contains(go))
			return;
		// Only the enemy queue was checked for an object already queued; an effect or attack
		// object returned twice is queued twice.
		go.transform.parent = transform;

		// 敵の場合
		Enemy en = go.GetComponent<Enemy>();
		// Enemies take their own deactivation path and are not passed to SetActive(false) here.
		if (en != null) {
			if (!en.IsInitialized) {
				en.Initialize();
			}
			en.SetDeactive();
			mEnemyGOQueue.Enqueue(go);
			return;
		}
		// エフェクトの場合
		Effect eff = go.GetComponent<Effect>();
		if (eff != null) {
			eff.PlayReverseAnimation();
		}
		go.SetActive(false);
		// Routed by name substring; Instantiate names a clone after its prefab with "(Clone)"
		// appended, so the prefab name still matches. An object matching no name is deactivated
		// and reparented but kept in no queue.
		if (go.name.Contains("eff_000")) {
			// お菓子取った時のエフェクトの場合
			mGainItemEffectGOQueue.Enqueue(go);
			return;
		}
		else if (go.name.Contains("eff_002")) {
			// 敵衝突時のエフェクトの場合
			mCollisionEnemyEffectGOQueue.Enqueue(go);
			return;
		}
		else if (go.name.Contains("eff_003")) {
			// 壊した時のエフェクトの場合
			mBrokenEffectGOQueue.Enqueue(go);
			return;
		}
		else if (go.name.Contains("eff_trans_000")) {
			// 変身エフェクトの場合
			mTransformEffectGOQueue.Enqueue(go);
			return;
		}
		else if (go.name.Contains("eff_trans_001")) {
			// 変身解除時に出るエフェクトの場合
			mResetTransformEffectGOQueue.Enqueue(go);
			return;
		}
		// 攻撃オブジェクトの場合
		else if (go.name.Contains("EnemyAttackObject")) {
			// 生存中の攻撃オブジェクトリストから削除
			mActiveAttackObjectList.Remove(go);
			
			// 初期化して格納
			AttackObject ao = go.GetComponent<AttackObject>();
			ao.SetDeactive();
			mAttackObjectGOQueue.Enqueue(go);
			return;
		}
	}
	// 破棄してキューに格納
	public void EnqueueItem(appItemParam.ItemData itemData, GameObject go) {
		// go must not be null; only objects carrying an Item component are stored, others are just
		// reparented.
		go.transform.parent = transform;
		Item item = go.GetComponent<Item>();
		if (item != null) {
			// Setup runs once per object; later returns keep the first item data and only call
			// Reset.
			if (item.itemData == null) {
				item.Setup(itemData);
			}
			item.Reset();
			
			// プールに入ってるキューがまだなければ作成
			if (!m_ItemDict.ContainsKey(itemData.GetPrefab())) {
				// Queues are keyed by prefab name, so items that share a prefab share one queue.
				m_ItemDict.Add(itemData.GetPrefab(), new Queue<GameObject>());
			}
			Queue<GameObject> queue = m_ItemDict[itemData.GetPrefab()];
			queue.Enqueue(go);
		}
	}
	
	
	// 格納されているキューから取り出し
	public GameObject DequeueItem(appItemParam.ItemData itemData) {
		// プールに入ってるキューがまだなければ作成
		if (!m_ItemDict.ContainsKey(itemData.GetPrefab())) {
			// The first request for a prefab with no queue makes one copy, and EnqueueItem creates
			// the queue for it.
			DuplicateItem(itemData, 1);
		}
		
		// Still no queue means the copy could not be made (prefab not loaded or no Item
		// component), so null is returned.
		if ( m_ItemDict.ContainsKey( itemData.GetPrefab() ) )
		{
			Queue<GameObject> queue = m_ItemDict[itemData.GetPrefab()];
			if( queue.Count == 0 )
			{
				// Candy queues grow in doubling batches: the first empty queue gets 2 copies and
				// the unit becomes 4, then 8, then 16, where it stays. Other items grow one at a
				// time.
				if( itemData.isAppleCandy )
				{
					if (itemData.isSp) {
						DuplicateItem(itemData, mCandySpPoolUnit);
						mCandySpPoolUnit = Mathf.Min(16, mCandySpPoolUnit*2);
					} else {
						DuplicateItem(itemData, mCandyPoolUnit);
						mCandyPoolUnit = Mathf.Min(16, mCandyPoolUnit*2);
					}
				}
				else if( itemData.isCottonCandy )
				{
					if (itemData.isSp) {
						DuplicateItem(itemData, mCottonSpPoolUnit);
						mCottonSpPoolUnit = Mathf.Min(16, mCottonSpPoolUnit*2);
					} else {
						DuplicateItem(itemData, mCottonPoolUnit);
						mCottonPoolUnit = Mathf.Min(16, mCottonPoolUnit*2);
					}
				}
				else {
					DuplicateItem(itemData, 1);
				}
			}
			return queue.Dequeue();
		}

		return null;
	}
	
	// アイテム取得時のエフェクトを取り出し
	public GameObject DequeueGainItemEffect() {
		// 格納してるエフェクトが0の場合は作成
		if (mGainItemEffectGOQueue.Count == 0) {
			// Creating through Enqueue runs SetActive(false) on the new object, so every non-enemy
			// object handed out here is inactive and the caller must activate it.
			Enqueue(Instantiate(gainItemEffectPrefab) as GameObject);
		}
		return mGainItemEffectGOQueue.Dequeue();
	}
	
	// 敵衝突時のエフェクトを取り出し
	public GameObject DequeueCollisionEnemyEffect() {
		// 格納してるエフェクトが0の場合は作成
		if (mCollisionEnemyEffectGOQueue.Count == 0) {
			Enqueue(Instantiate(collisionEnemyEffectPrefab) as GameObject);
		}
		return mCollisionEnemyEffectGOQueue.Dequeue();
	}
	
	// 壊した時のエフェクトを取り出し
	public GameObject DequeueBrokenEffect() {
		// 格納してるエフェクトが0の場合は作成
		if (mBrokenEffectGOQueue.Count == 0) {
			Enqueue(Instantiate(brokenEffectPrefab) as GameObject);
		}
		return mBrokenEffectGOQueue.Dequeue();
	}


	// 攻撃オブジェクトを取り出し
	public GameObject DequeueAttackObject() {
		// 格納してるオブジェクトが0の場合は作成
		if (mAttackObjectGOQueue.Count == 0) {
			Enqueue(Instantiate(enemyAttackPrefab) as GameObject);
		}
		// キューから取り出す
		GameObject attackObject = mAttackObjectGOQueue.Dequeue();
		// 生存中リストに追加
		mActiveAttackObjectList.Add(attackObject);
		// The object stays in the active list until it comes back through Enqueue, which removes
		// it.
		return attackObject;
	}

	// 生存中アタックオブジェクトリストを取得
	public List<GameObject> GetActiveAttackObjectList() {
		// Returns the live list, not a copy, so the caller's changes alter the pool's tracking.
		return mActiveAttackObjectList;
	}

	

	// 敵を取り出し
	public GameObject DequeueEnemy() {
		// 格納してる敵が0の場合は作成
		if (mEnemyGOQueue.Count == 0) {
			Enqueue(Instantiate(enemyPrefab) as GameObject);
		}
		return mEnemyGOQueue.Dequeue();
	}

	// トランスフォーム時のエフェクトを取り出し
	public GameObject DequeueTransformEffect() {
		// 格納してるエフェクトが0の場合は作成
		if (mTransformEffectGOQueue.Count == 0) {
			Enqueue(Instantiate(transformEffectPrefab) as GameObject);
		}
		return mTransformEffectGOQueue.Dequeue();
	}
	// リセットトランスフォーム時のエフェクトを取り出し
	public GameObject DequeueResetTransformEffect() {
		// 格納してるエフェクトが0の場合は作成
		if (mResetTransformEffectGOQueue.Count == 0) {
			Enqueue(Instantiate(resetTransformEffectPrefab) as GameObject);
		}
		return mResetTransformEffectGOQueue.Dequeue();
	}
}
