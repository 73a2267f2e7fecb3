/*
 * Enemy AI behaviours with per-frame and per-state hooks. Initialize copies an EnemyParam into
 * protected fields and clears the animator bools. OnUpdate then decides from player distance when
 * to send DO_ATTACK or DO_STAND events. OnStand, OnAttack and OnDamaged pulse animator bools, and
 * delayed callbacks clear them again. Those three handlers share the FSM's Attacked, Standed and
 * Damaged bools: each clears the others' bools and returns early while its own is set, so repeated
 * calls do nothing until another handler has run. appEnemyJump hops under its own gravity,
 * appEnemyLong fires pooled attack objects, appEnemyWind bobs vertically, and appEnemyShort only
 * attacks within range.
 */
using UnityEngine;

public class appEnemy : MonoBehaviour {
	
	protected Transform m_transform;
	
	/// <summary>
	/// Enemy スクリプトはどこにある？？
	/// </summary>
	protected Enemy mEnemyScript;
	
	/// <summary>
	/// EnemyModel スクリプトはどこにある？？
	/// </summary>
	protected EnemyModel mEnemyModel;
	
	/// <summary>
	/// Copied from EnemyParam in Initialize: m_AttackObjSpeed sets the long-range shot's tween
	/// speed, m_jumpHeight the jump height and m_HoroHoroMoveWidth the wind bob amplitude.
	/// </summary>
	protected float m_AttackObjSpeed;
	protected float m_jumpHeight;						// ジャンプの 
	
	protected float m_HoroHoroMoveWidth;
	
	
	/// <summary>
	/// Argument bundle for Initialize; each field is copied into the matching protected field, so
	/// reassigning its fields afterwards does not affect an initialized enemy.
	/// </summary>
	public class EnemyParam {
		public Transform mTrans;
		public float LongAttackObjSpeed;
		public float JumpHeight;
		
		public float HoroHoroMoveWidth;
		
		
		/// <summary>
		/// Enemy スクリプトはどこにある？
		/// </summary>
		public Enemy EnemyScript;
		
		public EnemyModel enemyModel;	
	}

	/// <summary>
	/// True only while the FSM is not in Attack and the player is in range, so DO_ATTACK stops
	/// being sent once the FSM reports the Attack state.
	/// </summary>
	protected bool ShouldAttack {
		get {
			return !mEnemyScript.EnemyFSM.IsAttack &&
				InnerAttackRange();
		}
	}
	
	/// <summary>
	/// For a given FSM state this is exclusive with ShouldAttack: it needs the Attack state and the
	/// player out of range.
	/// </summary>
	protected bool ShouldStopAttack {
		get {
			return mEnemyScript.EnemyFSM.IsAttack &&
				!InnerAttackRange();
		}
	}

	/// <summary>
	/// Strict comparison against GetRange for the model's attack type: with SHORT's 1.5, a distance
	/// of 1.2 is in range and 1.5 is not.
	/// </summary>
	protected bool InnerAttackRange() {
		bool result = OP13Util.DiffPlayerPosition(transform) < GetRange(mEnemyModel.attackType);
		return result;
	}
	
	/// <summary>
	/// Must run before any other hook, because every override reads the fields set here;
	/// param.enemyModel must be non-null, since its animator is used at once.
	/// </summary>
	public virtual void Initialize(EnemyParam param){
		
		m_transform = param.mTrans;
		mEnemyScript = param.EnemyScript;
		mEnemyModel = param.enemyModel;
		m_AttackObjSpeed = param.LongAttackObjSpeed;
		m_jumpHeight = param.JumpHeight;
		
		m_HoroHoroMoveWidth = param.HoroHoroMoveWidth;
		
		// Starts the enemy with none of the attack, stand or damaged motions set.
		mEnemyModel.EneAnimator.SetBool("Attack", false);
		mEnemyModel.EneAnimator.SetBool("Stand", false);
		mEnemyModel.EneAnimator.SetBool("Damaged", false);
	}
	
	
	// AI
	public virtual void OnFixedUpdate() {
	}
	
	public virtual void OnUpdate() {}
	public virtual void OnStand() {}
	public virtual void OnAttack() {}
	public virtual void OnDamaged() {}
	
	/// <summary>
	/// Clearing all three guards lets the next stand, attack or damaged handler replay its effects
	/// in full.
	/// </summary>
	public virtual void OnOutOfView() {
		mEnemyScript.EnemyFSM.Standed = false;
		mEnemyScript.EnemyFSM.Damaged = false;
		mEnemyScript.EnemyFSM.Attacked = false;
	}
	
	/// <summary>
	/// Interfaces.
	/// </summary>
	public virtual void OnLaunchAttackObject() {}
	
	public virtual void OnDestroy() {}
	
	/// <summary>
	/// SHORT and LONG give 1.5 and WIND gives 5. JUMP falls through to positive infinity, so any
	/// finite player distance counts as in range for it.
	/// </summary>
	protected float GetRange(EnemyModel.AttackType ar) {
		float ret = float.PositiveInfinity;
		switch( ar ) {
			case EnemyModel.AttackType.SHORT :
				ret = 1.5f;
				break;
			case EnemyModel.AttackType.LONG :
				ret = 1.5f;
				break;
			case EnemyModel.AttackType.WIND :
				ret = 5;
				break;
		}
		return ret;
	}
}

/// <summary>
/// 雑魚敵ジャンプ
/// </summary>
public class appEnemyJump : appEnemy {
	
	/// <summary>
	/// Landing height, measured once by SetGroundHeight during Initialize.
	/// </summary>
	private float m_GroundY;
	private Vector3 mGravity = Vector3.zero;
	/// <summary>
	/// Velocity integrated in OnFixedUpdate; only its y component is ever assigned, so the jump is
	/// purely vertical.
	/// </summary>
	private Vector3 Move = Vector3.zero;
	private bool IsGround = true;
	
	/// <summary>
	/// Pause on the ground after each landing before the next jump.
	/// </summary>
	private float mDefaultJumpTime = 0.1f;
	private bool IsActive = false;
	
	/// <summary>
	/// Starts at 0, so the first jump fires on the first active frame with positive delta time;
	/// later landings restart it from 0.1.
	/// </summary>
	private float mJumpTimer;
	/// <summary>
	/// Once the player comes closer than this, IsActive is set and stays set.
	/// </summary>
	private float m_ActionStartDistance = 10;
	
	/// <summary>
	/// The enemy stays grounded and inactive until the player comes near. SetGroundHeight must
	/// follow base.Initialize because it reads m_transform and mEnemyModel.
	/// </summary>
	public override void Initialize(EnemyParam param) {
		
		base.Initialize(param);
		IsActive = false;
		IsGround = true;
		SetGroundHeight();
	}
	
	/// <summary>
	/// Integrates only while airborne and not damaged: velocity gains gravity times delta time,
	/// then position gains velocity times delta time.
	/// </summary>
	public override void OnFixedUpdate() {
		
		if(mEnemyModel == null) {
			return;
		}
		
		if(IsGround) {	
			return;
		}
		
		if(mEnemyScript.EnemyFSM.Damaged) {
			return;
		}
		
		// 重力処理
		Move += mGravity * sysTimerManager.DeltaTime;
		
		// 着地処理をする
		if(Move.y < 0) {
			Vector3 temp = m_transform.position;
			if(temp.y < m_GroundY) {
				temp.y = m_GroundY;
				IsGround = true;
				mJumpTimer = mDefaultJumpTime;
			}
		}
		
		Vector3 updatePos = m_transform.position;
		updatePos += Move * sysTimerManager.DeltaTime;
		m_transform.position = updatePos;
		
	}
	
	public override void OnUpdate() {
		
		if(mEnemyModel == null) {
			return;
		}
		
		
		// アクションを起こすプレイヤーの距離に入るとジャンプをする
		if(OP13Util.DiffPlayerPosition(transform) < m_ActionStartDistance && !IsActive) {
			// Activation happens once; setting IsGround lets the branch below count down and
			// trigger the first jump in the same frame.
			IsGround = true;
			IsActive = true;
		}
		
		if(!IsActive) {
			return;
		}
		
		// ジャンプしか出来ないので地面にノっていた時にジャンプ
		if(IsGround) {
			// The countdown runs only while grounded. Jump refuses while damaged, which leaves the
			// timer negative, so it retries every frame until the Damaged guard is cleared.
			mJumpTimer -= sysTimerManager.DeltaTime;
			
			if(mJumpTimer < 0) {
				Jump();
			}
		}
	
		
		if(ShouldAttack) {
			mEnemyScript.SendFsmEvent("DO_ATTACK");
		}

		if(ShouldStopAttack) {
			mEnemyScript.SendFsmEvent("DO_STAND");
		}
		
	}
	
	/// <summary>
	/// Clears the attack and damaged guards first so those handlers can replay. The animation part
	/// runs only once IsInjected is true, and only once until Standed is cleared.
	/// </summary>
	public override void OnStand()
	{
		if(mEnemyModel == null) {
			return;
		}
		
		mEnemyScript.EnemyFSM.Attacked = false;
		mEnemyScript.EnemyFSM.Damaged = false;
	
		if(!mEnemyScript.IsInjected) {
			return;
			
		}
	
		if(mEnemyScript.EnemyFSM.Standed) {
			return;
		}
		
		mEnemyScript.EnemyAnimator.SetBool("Attack", false);
		mEnemyScript.EnemyAnimator.SetBool("Stand", true);

		// Stand stays raised for one second and then both bools drop. The callback returns early
		// when mEnemyModel compares equal to null, as a destroyed Unity object does.
		GameManager.Instance.ExecuteLater(1.0f, ()=>{
			
			if(mEnemyModel == null) {
				return;
			}
			
			mEnemyScript.EnemyAnimator.SetBool("Attack", false);
			mEnemyScript.EnemyAnimator.SetBool("Stand", false);
		});
		// Switches off the attack collider that OnAttack switched on.
		mEnemyScript.SetActiveAttackCol(false);
		mEnemyScript.EnemyFSM.Standed = true;                 
	}

	/// <summary>
	/// Clears the stand and damaged guards. Once per entry it then plays the model's attack sound,
	/// enables the attack collider and raises Attack for 0.05 seconds.
	/// </summary>
	public override void OnAttack()
	{
		if(mEnemyModel == null) {
			return;
		}
		
		mEnemyScript.EnemyFSM.Standed = false;
		mEnemyScript.EnemyFSM.Damaged = false;
		
		if(mEnemyScript.EnemyFSM.Attacked) {
			return;
		}
		
		AudioController.Play(mEnemyModel.attackSeName);
		mEnemyScript.SetActiveAttackCol(true);
		mEnemyScript.EnemyAnimator.SetBool("Stand", false);
		mEnemyScript.EnemyAnimator.SetBool("Attack", true);
		
		GameManager.Instance.ExecuteLater(0.05f, ()=>{
			
			if(mEnemyModel == null) {
				return;
			}
			
			mEnemyScript.EnemyAnimator.SetBool("Stand", false);
			mEnemyScript.EnemyAnimator.SetBool("Attack", false);
			
		});
		mEnemyScript.EnemyFSM.Attacked = true;
	}
	
	/// <summary>
	/// Raises Damaged for 0.1 seconds once per entry; while the Damaged guard is set, Jump and
	/// OnFixedUpdate both leave this enemy in place.
	/// </summary>
	public override void OnDamaged() {
		
		if(mEnemyModel == null) {
			return;
		}
		
		mEnemyScript.EnemyFSM.Standed = false;
		mEnemyScript.EnemyFSM.Attacked = false;
		
		if(mEnemyScript.EnemyFSM.Damaged) {
			return;
		}
		
		mEnemyScript.EnemyAnimator.SetBool("Damaged", true);
		
		GameManager.Instance.ExecuteLater(0.1f, ()=>{
			
			if(mEnemyModel == null) {
				return;
			}
			
			mEnemyScript.EnemyAnimator.SetBool("Damaged", false);
		});
		
		mEnemyScript.EnemyFSM.Damaged = true;                                 	
	}
	
	/// <summary>
	/// Jump
	/// </summary>
	private void Jump() {
		
		if(mEnemyModel == null) {
			return;
		}
		
		if(mEnemyScript.EnemyFSM.Damaged) {
			return;
		}
		
		mGravity.y = -GameDefines.Instance.ENEMY_JUMP_GRAVITY;
		// Launch speed comes from v = sqrt(2·g·H) with H = 3·m_jumpHeight, so the peak is three
		// times m_jumpHeight. Example: gravity 10 and m_jumpHeight 1 give sqrt(60) ≈ 7.75, rising
		// 7.75²/20 = 3 units.
		float JumpHeight = 2.0f * -mGravity.y * (m_jumpHeight * 3);
		Move.y = Mathf.Sqrt(JumpHeight);
		IsGround = false;
	}
	
	/// <summary>
	/// Sets the height of the ground.
	/// </summary>
	private void SetGroundHeight() {
		
		// Casts 1 unit down from 0.1 above the feet. On a ground hit at y = 2.0, m_GroundY becomes
		// 2.1; on a non-ground hit the current y is kept.
		if(mEnemyModel == null) {
			return;
		}
		
		RaycastHit hit;
		Vector3 enemyPos = m_transform.position;
		enemyPos.y += 0.1f;
		
		// 足元判定
		bool ishit = Physics.Raycast(enemyPos, new Vector3(0, -1, 0), out hit, 1);
		
		if(ishit) {
			if(hit.collider.IsGround()) {
				m_GroundY = hit.point.y + 0.1f;
			} else {
				m_GroundY = m_transform.position.y;
			}
		} else {
			// 地面が無いので頭上判定
			ishit = Physics.Raycast(enemyPos, new Vector3(0, 1, 0), out hit, 5);
			if(ishit) {
				if(hit.collider.IsGround()) {
					m_GroundY = hit.point.y + 0.1f;
				} else {
					m_GroundY = m_transform.position.y;
				}
			} else {
				m_GroundY = m_transform.position.y;
			}
		}
		
	}
}

/// <summary>
/// 雑魚型遠距離敵
/// </summary>
public class appEnemyLong : appEnemy {
	
	/// <summary>
	/// The player must be closer than this both to switch on attack mode and, after the delay, to
	/// spawn a shot.
	/// </summary>
	private static float BECAME_VISIBLE_DISTANCE_FROM_CHOPPER = 7f;
	
	private bool isAttackMode;
	private float m_AttackInterval;
	private float m_DefaultAttackInterval = 2;
	
	public override void Initialize(EnemyParam param) {
		
		base.Initialize(param);
		
		/// 初期化
		isAttackMode = false;
		
	}
	
	public override void OnUpdate() {
		
		if(mEnemyModel == null) {
			return;
		}
		
		// 攻撃間隔時刻の更新
		m_AttackInterval -= sysTimerManager.DeltaTime;
		m_AttackInterval = Mathf.Clamp(m_AttackInterval, -1, m_DefaultAttackInterval);
		
		
		// Runs at most once between Initialize calls. If the interval is negative at that moment,
		// the FSM gets DO_ATTACK, then DO_STAND one second later.
		if(OP13Util.DiffPlayerPosition(transform) < BECAME_VISIBLE_DISTANCE_FROM_CHOPPER
			&& !isAttackMode) {
			
			isAttackMode = true;
			
			if(m_AttackInterval < 0) {
				mEnemyScript.SendFsmEvent("DO_ATTACK");
				GameManager.Instance.ExecuteLater(1f, ()=>{
					if(mEnemyModel == null) {
						return;
					}
					mEnemyScript.SendFsmEvent("DO_STAND");
				});
			}
		}
	}
	
	/// <summary>
	/// Same once-per-entry stand handling as the jumping enemy: stand pulse, attack collider off,
	/// Standed set.
	/// </summary>
	public override void OnStand() {
		
		if(mEnemyModel == null) {
			return;
		}
		
		mEnemyScript.EnemyFSM.Attacked = false;
		mEnemyScript.EnemyFSM.Damaged = false;
	
		if(!mEnemyScript.IsInjected) {
			return;
			
		}
	
		if(mEnemyScript.EnemyFSM.Standed) {
			return;
		}
		
		mEnemyScript.EnemyAnimator.SetBool("Attack", false);
		mEnemyScript.EnemyAnimator.SetBool("Stand", true);

		GameManager.Instance.ExecuteLater(1.0f, ()=>{
			
			if(mEnemyModel == null) {
				return;
			}
			
			mEnemyScript.EnemyAnimator.SetBool("Attack", false);
			mEnemyScript.EnemyAnimator.SetBool("Stand", false);
		});
		mEnemyScript.SetActiveAttackCol(false);
		mEnemyScript.EnemyFSM.Standed = true;                 
	}

	/// <summary>
	/// Same guarded attack pulse as the other enemies, plus a shot launched after the same 0.05
	/// second delay.
	/// </summary>
	public override void OnAttack()
	{
		if(mEnemyModel == null) {
			return;
		}
		
		mEnemyScript.EnemyFSM.Standed = false;
		mEnemyScript.EnemyFSM.Damaged = false;
		
		
		if(mEnemyScript.EnemyFSM.Attacked) {
			return;
		}
		
		AudioController.Play(mEnemyModel.attackSeName);
		mEnemyScript.SetActiveAttackCol(true);
		mEnemyScript.EnemyAnimator.SetBool("Stand", false);
		mEnemyScript.EnemyAnimator.SetBool("Attack", true);
		
		GameManager.Instance.ExecuteLater(0.05f, ()=>{
			
			if(mEnemyModel == null) {
				return;
			}
			
			mEnemyScript.EnemyAnimator.SetBool("Stand", false);
			mEnemyScript.EnemyAnimator.SetBool("Attack", false);
			
		});
		
		// The captured self lets the delayed call be skipped when this component compares equal to
		// null, as a destroyed one does.
		appEnemyLong self = this;
		GameManager.Instance.ExecuteLater(0.05f, ()=>{
			
			if(self != null) {
				self.OnLaunchAttackObject();
			}
			
		});
		mEnemyScript.EnemyFSM.Attacked = true;
	}
	
	/// <summary>
	/// Pulses Damaged for 0.1 seconds once per entry and clears the stand and attack guards.
	/// </summary>
	public override void OnDamaged() {
		
		if(mEnemyModel == null) {
			return;
		}
		
		mEnemyScript.EnemyFSM.Standed = false;
		mEnemyScript.EnemyFSM.Attacked = false;
		
		if(mEnemyScript.EnemyFSM.Damaged) {
			return;
		}
		
		mEnemyScript.EnemyAnimator.SetBool("Damaged", true);
		
		GameManager.Instance.ExecuteLater(0.1f, ()=>{
			
			if(mEnemyModel == null) {
				return;
			}
			
			mEnemyScript.EnemyAnimator.SetBool("Damaged", false);
		});
		
		mEnemyScript.EnemyFSM.Damaged = true;                                 	
	}

	/// <summary>
	/// Re-checks range at launch time, so nothing spawns if the player left during the delay.
	/// </summary>
	public override void OnLaunchAttackObject() {
		
		if(mEnemyModel == null) {
			return;
		}
		
		if(OP13Util.DiffPlayerPosition(transform) < BECAME_VISIBLE_DISTANCE_FROM_CHOPPER) {
			
			// 子クラスを初期化
			GameObject attackObj = PoolManager.Instance.DequeueAttackObject();
			AttackObject attackObjScript = attackObj.GetComponent<AttackObject>();
			attackObjScript.SetActive(mEnemyModel.m_LongAttackType);
			// Parenting at this enemy's origin makes the local-space tween below move the shot
			// toward local z = -50 relative to the enemy, at half m_AttackObjSpeed.
			attackObj.transform.parent = transform;
			attackObj.transform.localPosition = Vector3.zero;
			attackObj.SetActive(true);
			iTween.MoveTo(attackObj.gameObject, iTween.Hash("speed", 0.5f*m_AttackObjSpeed, 
															"position", new Vector3(0, 0, -50),
															"islocal", true));
		}
	}
}

/// <summary>
/// 雑魚型近距離敵
/// チュートリアルとかで使われてる
/// 出現させてすぐ「やっつけてね」みたいな。
/// </summary>
public class appEnemyShort : appEnemy {
	
	/// <summary>
	/// No activation distance: attack and stop events follow only the range for the model's attack
	/// type, from the first update.
	/// </summary>
	public override void OnUpdate() {
		
		if(mEnemyModel == null) {
			return;
		}
		
		if(ShouldAttack) {
			mEnemyScript.SendFsmEvent("DO_ATTACK");
		}

		if(ShouldStopAttack) {
			mEnemyScript.SendFsmEvent("DO_STAND");
		}
		
	}
	
	/// <summary>
	/// Same once-per-entry stand handling as the other enemies.
	/// </summary>
	public override void OnStand()
	{
		if(mEnemyModel == null) {
			return;
		}
		
		mEnemyScript.EnemyFSM.Attacked = false;
		mEnemyScript.EnemyFSM.Damaged = false;
	
		if(!mEnemyScript.IsInjected) {
			return;
			
		}
	
		if(mEnemyScript.EnemyFSM.Standed) {
			return;
		}
		
		mEnemyScript.EnemyAnimator.SetBool("Attack", false);
		mEnemyScript.EnemyAnimator.SetBool("Stand", true);

		GameManager.Instance.ExecuteLater(1.0f, ()=>{
			
			if(mEnemyModel == null) {
				return;
			}
			
			mEnemyScript.EnemyAnimator.SetBool("Attack", false);
			mEnemyScript.EnemyAnimator.SetBool("Stand", false);
		});
		mEnemyScript.SetActiveAttackCol(false);
		mEnemyScript.EnemyFSM.Standed = true;                 
	}

	/// <summary>
	/// Raises Attack for 0.05 seconds with the attack collider on, once per entry.
	/// </summary>
	public override void OnAttack()
	{
		if(mEnemyModel == null) {
			return;
		}
		
		mEnemyScript.EnemyFSM.Standed = false;
		mEnemyScript.EnemyFSM.Damaged = false;
		
		if(mEnemyScript.EnemyFSM.Attacked) {
			return;
		}
		
		AudioController.Play(mEnemyModel.attackSeName);
		mEnemyScript.SetActiveAttackCol(true);
		mEnemyScript.EnemyAnimator.SetBool("Stand", false);
		mEnemyScript.EnemyAnimator.SetBool("Attack", true);
		
		GameManager.Instance.ExecuteLater(0.05f, ()=>{
			
			if(mEnemyModel == null) {
				return;
			}
			
			mEnemyScript.EnemyAnimator.SetBool("Stand", false);
			mEnemyScript.EnemyAnimator.SetBool("Attack", false);
			
		});
		mEnemyScript.EnemyFSM.Attacked = true;
	}
	
	/// <summary>
	/// Damaged pulse of 0.1 seconds, once per entry.
	/// </summary>
	public override void OnDamaged() {
		
		if(mEnemyModel == null) {
			return;
		}
		
		mEnemyScript.EnemyFSM.Standed = false;
		mEnemyScript.EnemyFSM.Attacked = false;
		
		if(mEnemyScript.EnemyFSM.Damaged) {
			return;
		}
		
		mEnemyScript.EnemyAnimator.SetBool("Damaged", true);
		
		GameManager.Instance.ExecuteLater(0.1f, ()=>{
			
			if(mEnemyModel == null) {
				return;
			}
			
			mEnemyScript.EnemyAnimator.SetBool("Damaged", false);
		});
		
		mEnemyScript.EnemyFSM.Damaged = true;                                 	
	}
}

/// <summary>
/// 風船型控えめ移動
/// </summary>
public class appEnemyWind : appEnemy {
	
	/// <summary>
	/// Set once the player first comes within 8 units; until then the enemy neither bobs nor
	/// attacks.
	/// </summary>
	private bool IsMoving;
	
	/// <summary>
	/// y枠での移動速度
	/// ※プレハブに保存されている場合はそちらの設定を使う
	/// ※横の移動は無し
	/// </summary>
	private float m_MoveSpeedY = 1;
	
	private float m_theta = 0;
	
	
	private Vector3 m_DefaultLocalPos = Vector3.zero;
	private float m_ActionStartDistance = 8;
	
	public override void Initialize(EnemyParam param) {
		
		base.Initialize(param);
		IsMoving = false;
		// Replaces the field default with the global value. The starting local position captured
		// here is the centre of the bob.
		m_MoveSpeedY = GameDefines.Instance.ENEMY_WIND_MOVESPEED_Y;
		m_DefaultLocalPos = m_transform.localPosition;
		
	}
	
	public override void OnUpdate() {
		
		if(mEnemyModel == null) {
			return;
		}
		
		// アクションを起こすプレイヤーの距離に入ると初期化
		if(OP13Util.DiffPlayerPosition(transform) < m_ActionStartDistance && !IsMoving) {
			IsMoving = true;
		}
		
		if(!IsMoving) {
			return;
		}
		
		Move();
	
		// Attack decisions are made only after the enemy has started moving.
		if(ShouldAttack) {
			mEnemyScript.SendFsmEvent("DO_ATTACK");
		}

		if(ShouldStopAttack) {
			mEnemyScript.SendFsmEvent("DO_STAND");
		}
		
	}
	
	
	/// <summary>
	/// Same once-per-entry stand handling as the other enemies.
	/// </summary>
	public override void OnStand()
	{
		if(mEnemyModel == null) {
			return;
		}
		
		mEnemyScript.EnemyFSM.Attacked = false;
		mEnemyScript.EnemyFSM.Damaged = false;
	
		if(!mEnemyScript.IsInjected) {
			return;
			
		}
	
		if(mEnemyScript.EnemyFSM.Standed) {
			return;
		}
		
		mEnemyScript.EnemyAnimator.SetBool("Attack", false);
		mEnemyScript.EnemyAnimator.SetBool("Stand", true);

		GameManager.Instance.ExecuteLater(1.0f, ()=>{
			
			if(mEnemyModel == null) {
				return;
			}
			
			mEnemyScript.EnemyAnimator.SetBool("Attack", false);
			mEnemyScript.EnemyAnimator.SetBool("Stand", false);
		});
		mEnemyScript.SetActiveAttackCol(false);
		mEnemyScript.EnemyFSM.Standed = true;                 
	}

	/// <summary>
	/// Same guarded attack pulse as the other enemies.
	/// </summary>
	public override void OnAttack()
	{
		if(mEnemyModel == null) {
			return;
		}
		
		mEnemyScript.EnemyFSM.Standed = false;
		mEnemyScript.EnemyFSM.Damaged = false;
		
		if(mEnemyScript.EnemyFSM.Attacked) {
			return;
		}
		
		AudioController.Play(mEnemyModel.attackSeName);
		mEnemyScript.SetActiveAttackCol(true);
		mEnemyScript.EnemyAnimator.SetBool("Stand", false);
		mEnemyScript.EnemyAnimator.SetBool("Attack", true);
		
		GameManager.Instance.ExecuteLater(0.05f, ()=>{
			
			if(mEnemyModel == null) {
				return;
			}
			
			mEnemyScript.EnemyAnimator.SetBool("Stand", false);
			mEnemyScript.EnemyAnimator.SetBool("Attack", false);
		});
		
		
		
		// Two enemy types play an extra sound on top of attackSeName.
		if(mEnemyModel.enemyType == EnemyModel.EnemyType.ENE_013_SKYFISH) {
			AudioController.Play("se62");
		}
		
		if(mEnemyModel.enemyType == EnemyModel.EnemyType.ENE_014_SKYSHARK) {
			AudioController.Play("se63");
		}
	
		
		mEnemyScript.EnemyFSM.Attacked = true;
	}
	
	/// <summary>
	/// Damaged pulse of 0.1 seconds, once per entry; Move also freezes while the guard is set.
	/// </summary>
	public override void OnDamaged() {
		
		if(mEnemyModel == null) {
			return;
		}
		
		mEnemyScript.EnemyFSM.Standed = false;
		mEnemyScript.EnemyFSM.Attacked = false;
		
		if(mEnemyScript.EnemyFSM.Damaged) {
			return;
		}
		
		mEnemyScript.EnemyAnimator.SetBool("Damaged", true);
		
		GameManager.Instance.ExecuteLater(0.1f, ()=>{
			
			if(mEnemyModel == null) {
				return;
			}
			
			mEnemyScript.EnemyAnimator.SetBool("Damaged", false);
		});
		
		mEnemyScript.EnemyFSM.Damaged = true;                                 	
	}
	
	
	private void Move() {
		
		if(mEnemyModel == null) {
			return;
		}
		
		// ダメージを受けている
		if(mEnemyScript.EnemyFSM.Damaged) {
			return;
		}
		
		// つっ立っている場合更新
		m_theta += sysTimerManager.DeltaTime * m_MoveSpeedY;
		// Wrapping by 2π once theta passes π keeps it within (-π, π] for steps under 2π; sin is
		// unchanged by the wrap.
		if(m_theta > Mathf.PI) {
			m_theta -= Mathf.PI * 2;
		}
		
		
		// Default位置から縦方向に動く
		Vector3 updatePos = m_DefaultLocalPos;
		// Example: width 0.5 and theta π/2 put the enemy 0.5 above its start; x and z are reset to
		// their start values every frame.
		updatePos.y += Mathf.Sin(m_theta) * m_HoroHoroMoveWidth;
		m_transform.localPosition = updatePos;	
		
	}
}
