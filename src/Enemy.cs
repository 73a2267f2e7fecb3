/*
 * Drives one pooled enemy whose behaviour lives in an appEnemy subclass component, chosen from the
 * attack type of an injected EnemyModel. Awake adds all four script types, Initialize caches the
 * rigidbody, FSM and child objects once, InjectEnemyType picks the script, and SetEnemyParam loads
 * the enemy's data into it. Update, FixedUpdate and private hooks such as OnDamaged forward to
 * that script. Defeats add score and counters; flags allow score once per Reset and the defeat
 * count once per SetEnemyParam.
 */
using UnityEngine;

/// <summary>
/// 敵を制御する.
/// </summary>
public class Enemy : BaseCharacter
{
    [SerializeField]
    private GameObject[] EnemyMedelObjects;

    /// <summary>
    /// Distance below which Update counts this enemy as having appeared, measured with
    /// OP13Util.DiffPlayerPosition.
    /// </summary>
    private static float BECAME_VISIBLE_DISTANCE_FROM_CHOPPER = 7.0f;

    private Rigidbody mRigidbody = null;

    // 敵の情報
    private appEnemyParam.EnemyData m_Data;

    // ソースに使われているゲームオブジェクト
    [SerializeField]
    private GameObject sourceGO = null;
    // ソースに使われているゲームオブジェクトのAnimator
    [SerializeField]
    private Animator sourceAnimator = null;
    private EnemyFSM mEnemyFSM = null;
    private EnemyModel mEnemyModel = null;
    private PlayMakerFSM mPlayMakerFSM = null;

    private bool visibled = false;

    // 生きてるか?
    private bool mIsAlive = true;
	private bool mIsInitialized = false;

	// スコアを加算できるか
	private bool m_CanSendScore = false;

    public bool IsInitialized
    {
        get
        {
            return mIsInitialized;
        }
    }

    /// <summary>
    /// Valid only after InjectEnemyType has set the model; before that, mEnemyModel is null.
    /// </summary>
    public Animator EnemyAnimator
    {
        get
        {
            return mEnemyModel.EneAnimator;
        }
    }

    public EnemyMotionController EnemyMotionController
    {
        get
        {
            return mEnemyModel.GetComponent<EnemyMotionController>();
        }
    }

    /// <summary>
    /// Adds one to the appear count. Update calls it once per life, and Unity also sends this
    /// message when a renderer on this object becomes visible to a camera.
    /// </summary>
    private void OnBecameVisible()
    {
        GameManager.Instance.AppearEnemyCount++;
    }

	public bool IsInjected
	{
		get
		{
			// Becomes true at the first InjectEnemyType and stays true, because SetDeactive does
			// not clear mEnemyModel.
			return mEnemyModel != null;
		}
	}

    /// <summary>
    /// Runs once per object; Reset, ResetFSM and GoAway use the rigidbody and EnemyFSM cached here,
    /// so this must run before them.
    /// </summary>
    public void Initialize()
    {
		if (mIsInitialized)
        {  
            return;
        }

        mRigidbody = rigidbody;
        m_transform = transform;

        mEnemyFSM = GetComponent<EnemyFSM> ();


        int childCount = transform.childCount;
        EnemyMedelObjects = new GameObject[childCount];

        for (int i = 0; i < childCount; ++i)
        {
            EnemyMedelObjects[i] = m_transform.GetChild(i).gameObject;
        }
        mIsInitialized = true;
    }

    private appEnemy EnemyScript = null;

    protected override void Awake()
    {
        base.Awake();

        // Makes sure each of the four script components exists from the start, so InjectEnemyType
        // later finds them rather than adding them; the returned references are discarded.
        this.GetEnemyScript<appEnemyShort>();
        this.GetEnemyScript<appEnemyLong>();
        this.GetEnemyScript<appEnemyWind>();
        this.GetEnemyScript<appEnemyJump>();
    }

    private void Start()
    {
    }

    private void FixedUpdate()
    {
        if (!IsInjected)
        {
            return;
        }
        // EnemyScript is null until InjectEnemyType and again after SetDeactive, which stops the
        // forwarding.
        if (EnemyScript == null)
        {
            return;
        }
        EnemyScript.OnFixedUpdate();
    }

    private void Update()
    {
        if (!IsInjected)
        {
            return;
        }
        if (EnemyScript == null)
        {
            return;
        }
        EnemyScript.OnUpdate();        


		// Counts the appearance once, when the player comes within 7 units; visibled stays set
		// until Reset.
		if(OP13Util.DiffPlayerPosition(transform) < BECAME_VISIBLE_DISTANCE_FROM_CHOPPER && (!visibled))
		{
			visibled = true;
			OnBecameVisible();
		}
    }

    private void LateUpdate()
    {
		if(!IsInjected)
		{
			return;
		}
		// Below z = -5 and not yet in OutOfView, the event is sent each frame until the FSM enters
		// that state; this check also runs after SetDeactive, since it needs only IsInjected.
		if(!FsmComponent.ActiveStateName.Equals("OutOfView"))
		{
			if(m_transform.position.z < -5.0f)
			{                                   
				FsmComponent.SendRemoteFsmEvent("DO_OUT_OF_VIEW");
			}
		}
	}

    public EnemyFSM EnemyFSM
    {
        get
        {
            return mEnemyFSM;
        }
    }

    public void SendFsmEvent(string eventName)
    {
		mEnemyFSM.SendFsmEvent(eventName);
    }

    //--------------------------------------------
    // Hook
    //--------------------------------------------

    /// <summary>
    /// スタンド時.
    /// </summary>
    private void OnStand()
    {
        if (EnemyScript == null)
        {
            return;
        }
        EnemyScript.OnStand();
    }

    /// <summary>
    /// もともと「敵」の状態であったもの用(古い、こちらは利用されてない).
    /// </summary>
    private void OnAttack()
    {
        if (EnemyScript == null)
        {
            return;
        }
        EnemyScript.OnAttack();
    }

    /// <summary>
    /// 領域外.
    /// </summary>
    private void OnOutOfView()
    {
        if (EnemyScript == null)
        {
            return;
        }
        EnemyScript.OnOutOfView();
    }

    /// <summary>
    /// 「敵」用.
    /// </summary>
    private void OnDamaged()
    {
        if (EnemyScript == null)
        {
            return;
        }
        EnemyScript.OnDamaged();
        // The score factor is the current form's magnification plus the combo bonus; for example,
        // 1.0 plus 0.5 gives 1.5 times the enemy's base score.
        Player.TransformType type = Player.Instance.CurrentForm.TransformType;
        float enemyScoreMag = GameSetting.Instance.GetEnemyScoreMagnification(type) + 
			GameSetting.Instance.GetTransformComboBonusAdd(Player.Instance.TransformComboNum);
        SendScoreToPlayer(enemyScoreMag);
        // mIsAlive lets the defeat counters rise only once, even when OnDamaged, GoAway and
        // GoAway_Skill all run for the same enemy.
        if (mIsAlive)
        {
            AddDefeatEnemyCount();
            mIsAlive = false;
        }
    }

    /// <summary>
    /// 「敵」用.
    /// </summary>
    public void GoAway()
    {
        // スコアを加算
        Player.TransformType type = Player.Instance.CurrentForm.TransformType;
		float enemyScoreMag = GameSetting.Instance.GetEnemyScoreMagnification(type) + 
			GameSetting.Instance.GetTransformComboBonusAdd(Player.Instance.TransformComboNum);
        SendScoreToPlayer(enemyScoreMag);
        if (mIsAlive)
        {
            AddDefeatEnemyCount();
            mIsAlive = false;
        }
        // 敵AI動作を止める
        mRigidbody.isKinematic = false;
        mRigidbody.AddForce(new Vector3(0, 10.0f, 10), ForceMode.Impulse);

        // The object is captured so the delayed callback can check that it still exists before
        // returning it to the pool one second later.
        GameObject thisObj = this.gameObject;
        GameManager.Instance.ExecuteLater(1.0f, () => {
            if (thisObj != null && PoolManager.Instance != null)
            {
                PoolManager.Instance.Enqueue(thisObj);
            }
        });
    }

    /// <summary>
    /// 「敵」用.
    /// </summary>
    public void GoAway_Skill()
    {
        // スコアを加算
        Player.TransformType type = Player.Instance.CurrentForm.TransformType;
        float enemyScoreMag = GameSetting.Instance.GetEnemyScoreMagnification_Skill(type) + 
			GameSetting.Instance.GetTransformComboBonusAdd(Player.Instance.TransformComboNum);
        SendScoreToPlayer(enemyScoreMag);

        if (mIsAlive)
        {
            AddDefeatEnemyCount();
            mIsAlive = false;
        }
        // 敵AI動作を止める
        mRigidbody.isKinematic = false;
        mRigidbody.AddForce(new Vector3(0, 10.0f, 10), ForceMode.Impulse);

        GameObject thisObj = this.gameObject;
        GameManager.Instance.ExecuteLater(1.0f, () => {
            if (thisObj != null && PoolManager.Instance != null)
            {
                PoolManager.Instance.Enqueue(thisObj);
            }
        });
    }

    public void SetActiveAttackCol(bool v)
    {
        // EnemyScript is set only after mEnemyModel in InjectEnemyType, so this check also ensures
        // a model exists.
        if (EnemyScript == null)
        {
            return;
        }
        mEnemyModel.SetActiveAttackCol(v);
    }

    public void InjectEnemyType(GameObject enePrefab, string enemyId)
    {
        // The model component comes from the passed object; it is marked active, then placed at
        // local origin turned 180 degrees about Y.
        mEnemyModel = enePrefab.gameObject.GetComponent<EnemyModel>();
        mEnemyModel.Active = true;

        // An attack type outside these four cases leaves EnemyScript as it was, and SetEnemyParam
        // then initializes that earlier script.
        switch (mEnemyModel.attackType)
        {
            case EnemyModel.AttackType.SHORT:
                EnemyScript = this.GetEnemyScript<appEnemyShort>();
                break;
            case EnemyModel.AttackType.LONG:
                EnemyScript = this.GetEnemyScript<appEnemyLong>();
                break;
            case EnemyModel.AttackType.WIND:
                EnemyScript = this.GetEnemyScript<appEnemyWind>();
                break;
            case EnemyModel.AttackType.JUMP:
                EnemyScript = this.GetEnemyScript<appEnemyJump>();
                break;
        }

        this.SetEnemyParam(enemyId);
        mEnemyModel.transform.localEulerAngles = new Vector3(0, 180, 0);
        mEnemyModel.transform.localPosition = Vector3.zero;

    }

    /// <summary>
    /// GameObjectから指定のIEnemyScriptを返す.
    /// </summary>
    private appEnemy GetEnemyScript<T>() where T : appEnemy
    {
        // Returns the existing component of type T or adds one, so repeated calls never add a
        // second component of the same type.
        T comp = base.gameObject.GetComponent<T>();
        if (comp != null)
        {
            return comp;
        }

        comp = base.gameObject.AddComponent<T>();
		return comp;
    }

    public void SetEnemyParam(string enemyId)
    {
        // Setting mIsAlive here re-enables defeat counting for the new enemy; EnemyScript must
        // already be set, or the Initialize call below fails.
        m_Data = appEnemyParam.GetEnemyData(enemyId);
        mIsAlive = true;


        appEnemy.EnemyParam param = new appEnemy.EnemyParam();
        param.LongAttackObjSpeed = m_Data.Speed;
        param.JumpHeight = m_Data.Jump;
        param.HoroHoroMoveWidth = m_Data.MoveWidth;
        param.mTrans = this.transform;
        param.EnemyScript = this;
        param.enemyModel = mEnemyModel;

        EnemyScript.Initialize(param);
    }

    public void SetDeactive()
    {
        // Deactivates every active EnemyModel among the children and drops the script, so Update
        // and FixedUpdate stop forwarding.
        foreach(GameObject obj in EnemyMedelObjects)
        {
            EnemyModel comp = obj.GetComponent<EnemyModel>();
            if (comp != null && comp.Active)
            {
                comp.Active = false;
            }
        }
        if(EnemyScript != null)
        {
            EnemyScript = null;
        }

    }

	/// <summary>
	/// 次のステージに持ち越したときのリセット処理
	/// </summary>
	public void Reset()
	{
        // Score sending is enabled only here; m_CanSendScore starts false, so an enemy that was
        // never Reset adds no score.
        m_CanSendScore = true;

		ResetFSM ();
        // Every AttackObject found under this enemy is destroyed, so none carry over to the
        // object's next use.
        foreach (AttackObject atkObj in GameObjectExtension.FindChildren<AttackObject>(base.gameObject))
        {
            Destroy(atkObj.gameObject);
        }

		visibled = false;
        mRigidbody.isKinematic = true;
		transform.localPosition = Vector3.zero;
	}

	/// <summary>
	/// FSMのリセット処理
	/// </summary>
	private void ResetFSM()
	{
		mEnemyFSM.Standed = false;
		mEnemyFSM.Damaged = false;
		mEnemyFSM.Attacked = false;
	}

	public PlayMakerFSM FsmComponent
	{
		get
		{
			return GetComponent<PlayMakerFSM>();
		}
	}

    private void AddDefeatEnemyCount()
    {
		appStageParam.GoalCondition goalCond = Stage.Instance.GetGoalCondition();		
        // The target count rises only when the stage goal is defeating enemies; the mission update
        // and the total count always rise.
        if (goalCond.IsEnemyKill)
		{
			GameManager.Instance.DefeatEnemyTargetCount++;
		}

		// Mission data is keyed by the stage's area id (empty when there is no stage) and this
		// enemy's id, adding 1.
		string areaId = string.Empty;
		if (Stage.Instance != null)
		{
			areaId = Stage.Instance.areaId;
		}
		appUserParam.current.UpdateMissionDataEnemy (areaId, m_Data.GetId (), 1.0f);    

        GameManager.Instance.DefeatEnemyCount++;
    }

    public void SendScoreToPlayer(float ScoreBonus)
    {
		// Adds score at most once between Resets. For example, a base score of 100 with bonus 1.5
		// and final magnification 1.25 gives 187.5, which is cast down to 187 and added to the
		// static total.
		if (!m_CanSendScore)
		{
			return;
		}
		float finalMag = GameSetting.Instance.GetFinalScoreMag();		
        float score = (float)m_Data.Score * ScoreBonus * finalMag;
        int enemyScore = (int)score + GameManager.EnemyScore;

        GameManager.EnemyScore = enemyScore;
		GameManager.Instance.UpdateScore();

		m_CanSendScore = false;
    }

    /// <summary>
    /// Returns the first child whose name contains id as a substring, so an id that is part of a
    /// longer name also matches; returns null when none match.
    /// </summary>
    public GameObject GetEnemyModelObj(string id)
    {
        for (int i = 0; i < EnemyMedelObjects.Length; ++i)
        {
            if (EnemyMedelObjects[i].name.Contains(id))
            {
                return EnemyMedelObjects[i];
            }
        }

        return null;
    }
}
