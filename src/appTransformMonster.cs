/*
 * Runs the player's MONSTER transform on top of appTransformBase. Initialize makes the collider a
 * trigger, clears the jump flags, sets the item-pull radius and loads the transform time. OnUpdate
 * does nothing until that has finished; afterwards it counts the time down while play is active
 * and sends DO_RESET_TRANSFORM once it drops below zero. OnChangeTransform leaves the form: it
 * restores the collider and hands item pulling back to the normal range. Enemy contacts knock
 * enemies away and damage them, long-range attacks are enqueued, and gimmick balls and objects are
 * broken.
 */
using UnityEngine;

public class appTransformMonster : appTransformBase{

    #region メンバー変数

    /// <summary>
	/// 変身時間
	/// </summary>
	private float m_TransTime = 0f;
    /// <summary>
    /// Remaining transform time in seconds; Initialize zeroes and refills it, and OnUpdate counts
    /// it down.
    /// </summary>
    public float TransTime
    {
        get
        {
            return m_TransTime;
        }
    }

    // 初期化されたか
    private bool mInitialized = false;

    // アイテム回収距離
    private float m_ItemCollectDist = 5.0f;

    // カメラをリセットするか
    private bool mCameraReset = true;

	/// <summary>
	/// 無敵か
	/// </summary>
	protected override bool IsInvincible {
        get {
            // 常に無敵
            return true;    
        }
    }

    //----------------------------------------------------------------------
    /// <summary>
    /// Colliderの接触判定をTriggerで処理するかの設定
    /// </summary>
    //----------------------------------------------------------------------
    private bool IsTriger{
        // Setter only: it writes isTrigger on the Collider of m_transform. It is true while this
        // form is active and set back to false in OnChangeTransform.
        set{
            if(value==true){
                m_transform.GetComponent<Collider>().isTrigger = true;
            }else{
                m_transform.GetComponent<Collider>().isTrigger = false;
            }
        }
    }
    #endregion メンバー変数

    #region メンバーメソッド

    //----------------------------------------------------------------------
    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="player">Player本体</param>
    //----------------------------------------------------------------------
    public override void Initialize(GameObject player)
    {
        // Everything below is assigned after the base call, so these values are the ones in effect
        // once Initialize returns.
        base.Initialize(player);

        // マップスクロールの速度変更
        mMapSpeedUp = GameDefines.Instance.MONSTER_CHOPPER_MAP_SCROLL_ADD;

        // タイプ別変数初期化
        m_type = Player.TransformType.MONSTER;
        // Tells the button controller which transform type is now active.
        appTransformButtonController.Instance.NowType = m_type;
        this.IsTriger = true;
        // Clears the same four jump flags that OnLand clears, so this form starts with no jump in
        // progress.
        this.isJumpLoop = false;
        this.isWaitLand = false;
        this.doneFirstJump = false;
        this.doneSecondJump = false;

        // アイテム回収距離
        m_ItemCollectDist = GameDefines.Instance.MONSTER_CHOPPER_ITEMGRAV_RADIUS;

        // 変身独自の変数初期化
        m_TransTime = 0;
        // AddTransformTime adds to m_TransTime rather than assigning it, so the zeroing above
        // keeps leftover time from counting twice.
        this.AddTransformTime();

        // エフェクト
        EffectManager.Instance.DestroyBoostDashEffect();

		// エフェクト削除
		EffectManager.Instance.DestroyWalkDashEffect();

        // 前の音止める
        AudioController.Stop("se54");

        // 引き寄せエフェクト削除
        EffectManager.Instance.DestroyGravitateEffect();

        // カメラ
        CameraController.Instance.SetDefaultPosition();

        // 音声
        AudioController.Play("se59");

        // 初期化された
        mInitialized = true;
    }

    //----------------------------------------------------------------------
    /// <summary>
    /// FixedUpdateの切り替え
    /// </summary>
    //----------------------------------------------------------------------
    public override void OnFixedUpdate(){
        // Forced again on every fixed step so the collider stays a trigger.
        this.IsTriger = true;

        // When physics is live, local position and velocity are zeroed every fixed step, so the
        // body cannot drift away from its parent.
        if(m_rigidBody.isKinematic==false){
            // 影響を受けないように初期化
            m_transform.localPosition = Vector3.zero;
            m_rigidBody.velocity = Vector3.zero;
        }
    }

    //----------------------------------------------------------------------
    /// <summary>
    /// Updateの切り替え
    /// </summary>
    //----------------------------------------------------------------------
    public override void OnUpdate(){
        // まだ初期化されてない
        if(this.mInitialized == false)
        {
            // mInitialized is set only at the very end of Initialize, so nothing runs until
            // Initialize has completed.
            return;
        }

        if (PlayerFSM.Instance.IsTransform) {
            return;
        }

        base.OnUpdate();

        // BGM再生
        if (GameManager.Instance.isPlay)
        {
            // bgm06 is started only when it is not already playing, so it is not restarted every
            // frame.
            if (AudioController.IsPlaying("bgm06") == false)
            {
                AudioController.PlayMusic("bgm06");
            }
        }

        // ランエフェクト
        EffectManager.Instance.DestroyRunningEffect();

        if (PlayerFSM.Instance.IsTransform == false)
        {
            // 初期距離設定
            if (Player.Instance.IsItemGravitate == false)
            {
                // If no pull is active, one starts with a 9999-second limit and the monster
                // radius. OnChangeTransform recognises that long limit through its 1000-second
                // test.
                Player.Instance.AddItemGravitate(9999f, m_ItemCollectDist);
            }

            // 引き寄せ継続
            if (Player.Instance.ItemGravitateDist < m_ItemCollectDist)
            {
                // If a weaker pull is active, it keeps its remaining time but gets the monster
                // radius. Example: a limit of 10 with 4 elapsed gives restTime 6 at
                // m_ItemCollectDist.
                float restTime = Player.Instance.ItemGravitateLimitTime - Player.Instance.ItemGravitateTime;
                Player.Instance.AddItemGravitate(restTime, m_ItemCollectDist);
            }
        }

        // 時間経過
        if (GameManager.Instance.isPlay)
        {
            // Counts down only while GameManager.isPlay is set, so paused time is not spent.
            // Example: with 12 seconds loaded, about 12 seconds of play drive it negative.
            m_TransTime -= sysTimerManager.DeltaTime;

            // チョッパー変身リセット
            if (m_TransTime < 0)
            {
                // The event is sent again on every update while the time stays below zero, until
                // the FSM leaves this form.
                PlayerFSM.Instance.SendFsmEvent("DO_RESET_TRANSFORM");
            }
        }

        // カメラリセット管理
        if (mCameraReset)
        {
            if (PlayerFSM.Instance.IsTransform == false)
            {
                // mCameraReset starts true and nothing in this class changes it, so the camera is
                // put back to its default position on every update that reaches here.
                CameraController.Instance.SetDefaultPosition();
            }
        }
    }

    //----------------------------------------------------------------------
    /// <summary>
    /// LateUpdateの切り替え
    /// </summary>
    //----------------------------------------------------------------------
    public override void OnLateUpdate(){
        base.OnLateUpdate();
    }

    //----------------------------------------------------------------------
    /// <summary>
    /// ジャンプ状態の切り替え
    /// </summary>
    //----------------------------------------------------------------------
    public override void OnPressScreen(){
        base.OnPressScreen();
    }

    //----------------------------------------------------------------------
    /// <summary>
    /// 走り状態の切り替え
    /// </summary>
    //----------------------------------------------------------------------
    public override void OnRun(){
        base.OnRun();
        // The Run animation starts before the landing check below.
        this.PlayAnimation("Run");

        // エフェクト
        EffectManager.Instance.CreateMonsterDashEffect();

        // If a first jump was recorded, reaching Run goes through DO_LAND so that OnLand clears
        // the jump flags; otherwise the run sounds play.
        if (doneFirstJump == true)
        {
            PlayerFSM.Instance.SendFsmEvent("DO_LAND");
        }
        else
        {
            PlayRunSE();
        }
    }

	public override void OnFalling(){
		base.OnFalling();
		// Falling is sent straight on to landing.
		PlayerFSM.Instance.SendFsmEvent("DO_LAND");
	}

    //----------------------------------------------------------------------
    /// <summary>
    /// 着地状態の切り替え
    /// </summary>
    //----------------------------------------------------------------------
    public override void OnLand(){
        base.OnLand();
        // Clears the animator's Land flag and the jump flags before FINISHED_LAND moves the FSM
        // on.
        Player.Instance.CurrentAnimator.SetBool("Land", false);
        this.isJumpLoop = false;
        this.isWaitLand = false;
        this.doneFirstJump = false;
        this.doneSecondJump = false;

        PlayerFSM.Instance.SendFsmEvent("FINISHED_LAND");
    }

    //----------------------------------------------------------------------
    /// <summary>
    /// 変身状態の切り替え
    /// </summary>
    //----------------------------------------------------------------------
    public override void OnChangeTransform(){
        base.OnChangeTransform();
        // Leaving the form makes the collider solid again and stops the run sounds and the dash
        // effect.
        this.IsTriger = false;
        Player.Instance.StopRunSE();

        // エフェクト
        EffectManager.Instance.DestroyMonsterDashEffect();

        // アイテム回収エフェクトを元に戻す
        if (1000f < Player.Instance.ItemGravitateLimitTime)
        {
            Player.Instance.EndItemGravitate();
        }
        else
        {
            float restTime = Player.Instance.ItemGravitateLimitTime - Player.Instance.ItemGravitateTime;
            float range = GameDefines.Instance.GRAVITATE_RANGE;
            Player.Instance.AddItemGravitate(restTime, range);
        }
    }

    //----------------------------------------------------------------------
    /// <summary>
    /// ファストダッシュ状態の切り替え
    /// </summary>
    //----------------------------------------------------------------------
    public override void OnFirstDash(){
    }

    //----------------------------------------------------------------------
    /// <summary>
    /// ポカ回避攻撃処理
    /// </summary>
    /// <param name="col">接触対象のコライダー</param>
    //----------------------------------------------------------------------
    protected override void HitEnemyPoka(Collider col){
        // Dodge-type enemy hits are handled exactly like normal enemy hits.
        this.HitEnemy(col);
    }

    //----------------------------------------------------------------------
    /// <summary>
    /// 通常回避攻撃処理
    /// </summary>
    /// <param name="col">接触対象のコライダー</param>
    //----------------------------------------------------------------------
    protected override void HitEnemy(Collider col){
        // Plays the effect at the enemy's position and shakes the camera, then calls
        // GoAwayForEnemy and EndamageForEnemy on the collider.
        EffectManager.Instance.CreateCollisionEnemyEffect(col.transform.position);
        CameraController.Instance.Shake();
        col.GoAwayForEnemy();
        col.EndamageForEnemy();
    }

    //----------------------------------------------------------------------
    /// <summary>
    /// 遠距離攻撃と接触した処理
    /// </summary>
    /// <param name="col">接触対象のコライダー</param>
    //----------------------------------------------------------------------
    protected override void HitEnemyLongAttack(Collider col){
        EffectManager.Instance.CreateCollisionEnemyEffect(col.transform.position);
        // The AttackObject is looked up on the collider's parent. If there is none, only the
        // effect plays; there is no enqueue and no se28.
        AttackObject attackObj = col.transform.parent.GetComponent<AttackObject>();
        if(attackObj != null){
            attackObj.Enqueue();
            AudioController.Play("se28");
        }
    }

    //----------------------------------------------------------------------
    /// <summary>
    /// バウンド台に接触した時の処理
    /// </summary>
    /// <param name="col">接触対象のコライダー</param>
    //----------------------------------------------------------------------
    protected override void HitBound(Collider col){
    }

    //----------------------------------------------------------------------
    /// <summary>
    /// 壁物に接触した時の処理
    /// </summary>
    /// <param name="col">接触対象のコライダー</param>
    //----------------------------------------------------------------------
    protected override void HitWall(Collision col){
    }

    //----------------------------------------------------------------------
    /// <summary>
    /// リセッターの処理
    /// </summary>
    /// <param name="col">接触対象のコライダー</param>
    //----------------------------------------------------------------------
    protected override void HitResetter(Collision col){
    }

    //----------------------------------------------------------------------
    /// <summary>
    /// ギミックボールの処理
    /// </summary>
    /// <param name="col">接触対象のコライダー</param>
    //----------------------------------------------------------------------
    protected override void HitGimmickBall(Collision col){
        // Gimmick balls are broken on contact, the same treatment DoIsObject gives other objects.
        col.gameObject.Broken();
    }

    //----------------------------------------------------------------------
    /// <summary>
    /// 地面に接触した時の処理
    /// </summary>
    /// <param name="col">接触対象のコライダー</param>
    //----------------------------------------------------------------------
    protected override void HitGround(Collision col){
    }

    //----------------------------------------------------------------------
    /// <summary>
    /// ジャンプ時に音の再生
    /// </summary>
    //----------------------------------------------------------------------
    public override void PlayJumpSE(){
        // This form uses its own jump sound, se11.
        AudioController.Play("se11");
    }

    //----------------------------------------------------------------------
    /// <summary>
    /// 走り時に音の再生
    /// </summary>
    //----------------------------------------------------------------------
    public override void PlayRunSE(){
        // Run sounds play only while the FSM is in the run state. Each loop is started only if it
        // is not already playing, so repeated calls do not stack them.
        if(PlayerFSM.Instance.IsRun == false){
            return;
        }

        if(AudioController.IsPlaying("se60")==false){
            AudioController.Play("se60");
        }

        if(AudioController.IsPlaying("se61")==false){
             AudioController.Play("se61");
        }
    }

    //----------------------------------------------------------------------
    /// <summary>
    /// 物体接触判定の処理
    /// </summary>
    //----------------------------------------------------------------------
    protected override void DoIsObject(GameObject go)
    {
        // Any object passed here is broken.
        go.Broken ();
    }

    //----------------------------------------------------------------------
    /// <summary>
    /// 変身時間の加算
    /// </summary>
    //----------------------------------------------------------------------
    public void AddTransformTime(){
        // Adds the base transform time stored in the user data for this type's level key, plus the
        // equipment's TransTimeAdd bonus. Example: 10 + 2 gives 12 seconds. Because it adds,
        // calling it while transformed extends the remaining time.
        appUserParam.TransformData transform = appUserParam.current.GetTransformData(appLevelTable.LevelTableKey((int)TransformType));
        m_TransTime += transform.TransFormTime;
        m_TransTime += GameSetting.Instance.GetEquipEffect(TransformType).GetValue(appEquipmentDB.EffectType.TransTimeAdd);
    }
    #endregion メンバーメソッド

}
