/*
 * Base class for a player form. It holds jump-state flags and the player's transform and
 * rigidbody, and offers virtual hooks that forms override for input, per-frame updates,
 * state-machine events and collisions. Initialize must run first, since most members use
 * m_transform and m_rigidBody. CopyChopperData carries the jump state over when the form changes.
 * OnFixedUpdate raycasts from time to time to put the player back on ground it has sunk into.
 * OnTrigEnter and OnCollEnter route each contact to one Hit method, and most of these answer by
 * sending events to PlayerFSM.
 */
using UnityEngine;

//==========================================
//プレイヤー基底クラス
//==========================================
public class appTransformBase : MonoBehaviour {

	// Member Value -------------------------------------
	//ジャンプ開始位置
	protected float mJumpStartX;
	protected float mJumpStartY;
	protected float m_groundH;

	//トップになるまでの時間
	protected float m_toptime;

	//ジャンプループ中フラグ
	protected bool isJumpLoop;

	//着地待ちフラグ
	protected bool isWaitLand;

	//一段ジャンプ移行フラグ
	protected bool doneFirstJump;

	//二段ジャンプ移行フラグ
	protected bool doneSecondJump;

	//ジャンプ予約フラグ
	protected bool ReserveJumpFlg;

	//BOUND中フラグ
	protected bool isBound;

	//追加ジャンプ回数
	protected int mAdditionalJumpNum;

	//追加ジャンプの回数の上限
	protected int MaxAdditionalJumpNum;

	//マップスピードアップ
	protected float mMapSpeedUp;

	/// <summary>
	/// Exposed through TransformType; this class never assigns it.
	/// </summary>
	protected Player.TransformType m_type;

	/// Rigidbodyの参照
	protected Rigidbody m_rigidBody;

	/// <summary>
	/// Set by SetCanReset and reported by CanReset.
	/// </summary>
	protected bool canReset = true;


	/// レイ判定処理のタイマー
	protected float m_RayTimer = 0.05f;

	
	/// <summary>
	/// Assigned in Initialize from the player object; every position read and write in this class
	/// goes through it.
	/// </summary>
	protected Transform m_transform;


	// Property -------------
	public Player.TransformType TransformType
	{
		get{ return m_type; }
	}
	/// <summary>
	/// HitEnemyLongAttack, HitWall, HitResetter and HitGimmickBall consult this to skip damage.
	/// </summary>
	protected virtual bool IsInvincible 
	{
		get { return Player.Instance.IsInvincible; }
	}
	
	
	// 一時停止時の速度保存用
	private Vector3 m_preVerocity = Vector3.zero;
	

	// Function ---------------------------
	//初期化
	//First - CreateComplete@TransformManager
	public virtual void Initialize(GameObject player)
	{
		m_transform = player.transform;
		m_rigidBody = player.rigidbody;

		mAdditionalJumpNum = 0;
	}

	//前フォームのデータを引き継ぐ
	public void CopyChopperData(appTransformBase preForm)
	{
		// Only position and jump flags are copied; mAdditionalJumpNum, mMapSpeedUp and canReset
		// keep this form's own values.
		this.mJumpStartX = preForm.mJumpStartX;
		this.mJumpStartY = preForm.mJumpStartY;
		this.m_groundH = preForm.m_groundH;
		this.m_toptime = preForm.m_toptime;
		this.isJumpLoop = preForm.isJumpLoop;
		this.isWaitLand = preForm.isWaitLand;
		this.doneFirstJump = preForm.doneFirstJump;
		this.doneSecondJump = preForm.doneSecondJump;
		this.ReserveJumpFlg = preForm.ReserveJumpFlg;
		this.isBound = preForm.isBound;
	}

	//ジャンプフラグのリセット
	public virtual void JumpFlgReset()
	{
		// Unlike OnContinue, this leaves ReserveJumpFlg and isBound untouched.
		isJumpLoop = false;
		isWaitLand = false;
		doneFirstJump = false;
		doneSecondJump = false;
		mAdditionalJumpNum = 0;
	}


	//Continue
	public virtual void OnContinue()
	{
		isJumpLoop = false;
		isWaitLand = false;
		doneFirstJump = false;
		doneSecondJump = false;
		ReserveJumpFlg = false;
		isBound = false;
		mAdditionalJumpNum = 0;
	}


	//Event@PlayerController_Interface
	public virtual void OnPressScreen()
	{
	}
	public virtual void OnHoldScreen()
	{
	}
	public virtual void OnPressScreenEnd()
	{
	}
	public virtual void OnFixedUpdate()
	{
		if (Player.Instance.IsAlive == false) {
			return;
		}
		
		if( Player.Instance.WillDie || PlayerFSM.Instance.IsDie)
		{
			return;
		}
		if( Player.Instance.IsFirstDash)
		{
			return;
		}
		//毎フレームやると重いのでたまにやる
		m_RayTimer -= sysTimerManager.DeltaTime;
		if (m_RayTimer > 0.0f) {
			return;
		}
		
		// 0.05秒ごとに判定 
		m_RayTimer = 0.05f;
		
		
		
		
		Vector3 tmpPos = m_transform.position;
		// The ray origin sits 0.3 above the player's position, and both rays reach 3 units up and
		// down.
		tmpPos.y += 0.3f;
		Vector3 direction = new Vector3(0, 1, 0);
		float len = 3.0f;
		
		RaycastHit hit1;
		RaycastHit hit2;
		
		bool isUpHit = Physics.Raycast(tmpPos, direction, out hit1, len);
		bool isDownHit = Physics.Raycast(tmpPos, -direction, out hit2, len);
		
		//「上下に当たり、目の前に当たらなかった」か
		if(isUpHit && (isDownHit == false))
		{
			// もしかしたら坂で、3Dレイキャストでは拾いきれていないだけかもしれないので接写 
			tmpPos.z += 0.3f;
			isDownHit = Physics.Raycast(tmpPos, -direction, out hit2, len);
		
			//下の地面をモデリングし忘れてないか	 
			if(isDownHit == false)
			{
				// Only solid ground counts here, not drop or balloon colliders. The player is
				// placed where the upward ray struck, stopped and landed, and the land motion
				// starts 0.03 s later.
				if(ColliderExtension.IsGround(hit1.collider) 
				  && ColliderExtension.IsDrop(hit1.collider) == false
				  && ColliderExtension.IsBalloon(hit1.collider) == false)
				{
					m_rigidBody.velocity = Vector3.zero;
					m_transform.position = hit1.point;
					Player.Instance.CurrentAnimator.SetBool("JumpLoop", false);
					Player.Instance.CurrentAnimator.SetBool("Falling", false);
					Player.Instance.CurrentAnimator.SetBool("Land", true);
					Player.Instance.ExecuteLater(0.03f, PlayerMotionController.Instance.OnStart_Land);
					PlayerFSM.Instance.SendFsmEvent("DO_LAND");
				}
			}
		}
		//「下に当たり、地面と目の前に当たらなかった」か
		else if(isDownHit && ReserveJumpFlg == false && ColliderExtension.IsGround(hit2.collider))
		{
			// Example: at position y 1.0 the origin is 1.3; ground at 1.1 gives a distance of 0.2
			// < 0.25, so the player moves up to 1.1. Only ground between 0.05 and 0.3 above the
			// feet triggers this.
			float hoseiDistance = 0.25f;
			//地面に潜っている時
			float distance = tmpPos.y - hit2.point.y;
			if(distance < hoseiDistance) 
			{
				Vector3 pos = m_transform.position;
				pos.y = hit2.point.y;
				//天井に突き刺さる処理　と　沈み込み回避　と　急な坂道対応	 
				m_transform.position = pos;
				m_rigidBody.velocity = Vector3.zero;
			}
		}
	}
	public virtual void OnUpdate()
	{
	}
	public virtual void OnLateUpdate()
	{
	}
	public virtual void OnRepeat_Jump_Start()
	{
	}
	public virtual void OnRun()
	{
		isBound = false;
	}
	public virtual void OnJump()
	{
		isBound = false;
	}
	public virtual void OnSecondJump()
	{
		isBound = false;
	}
	public virtual void OnThirdJump()
	{
		isBound = false;
	}
	public virtual void OnAdditionalJump()
	{
		isBound = false;
		// The count goes back to zero on OnLand, OnBound, OnPoka, JumpFlgReset, OnContinue and
		// Initialize.
		mAdditionalJumpNum++;
	}
	public virtual void OnHovering()
	{
		isBound = false;
	}

	public virtual void OnHoveringFinish()
	{
	}
	public virtual void OnFalling()
	{
	}
	public virtual void OnRepeat_Falling()
	{
	}
	public virtual void OnLand()
	{
		isBound = false;
		mAdditionalJumpNum = 0;
	}
	public virtual void OnSlidingStart()
	{
	}
	public virtual void OnRepeat_Sliding()
	{
	}
	public virtual void OnSlidingEnd()
	{
	}
	public virtual void OnBound()
	{
		// isBound is set only here; every other state hook that touches it clears it.
		isBound = true;
		mAdditionalJumpNum = 0;
	}
	public virtual void OnChangeTransform()
	{
	}
	public virtual void OnDamaged()
	{
	}
	public virtual void OnPoka()
	{
		isBound = false;
		mAdditionalJumpNum = 0;
	}
	public virtual void OnFirstDash()
	{
		if( Player.Instance.CurrentAnimator == null)
		{
			return;
		}
		// Without an animator nothing happens. Otherwise the jump motion follows at 0.1 s and the
		// dash motion at 0.3 s, and the run sound is stopped again at that point.
		PlayerFSM.Instance.SendFsmEvent("DO_FIRST_DASH");
		Player.Instance.CurrentAnimator.SetBool("Jump", true);
		Player.Instance.CurrentAnimator.SetBool("FirstDash", true);
		Player.Instance.ExecuteLater(0.1f, ()=>{PlayerMotionController.Instance.OnStart_Jump();});
		Player.Instance.ExecuteLater(0.3f, ()=>{Player.Instance.StopRunSE();PlayerMotionController.Instance.OnStart_FirstDash();});
		Player.Instance.StopRunSE();
		AudioController.Play("se54");
		EffectManager.Instance.DestroyRunningEffect();
		EffectManager.Instance.CreateBoostDashEffect();
	}

	//TriggerChangeEvent
	public virtual void OnTrigEnter(Collider collider)
	{
		// Contacts are ignored while dying or transforming. Only the first matching branch runs,
		// so items take priority over enemies, and an enemy counts only while it is alive.
		if( Player.Instance.WillDie || PlayerFSM.Instance.IsDie)
		{
			return;
		}
		if(PlayerFSM.Instance.IsTransform)
		{
			return;
		}

		if(collider.IsItem())
		{
			HitItemObject(collider);
		}
		else if(collider.IsEnemyPoka())
		{
			HitEnemyPoka(collider);
		}
		else if((collider.IsEnemyFront()
			|| collider.IsEnemyAttack()) 
			&& collider.GetEnemyComponent().EnemyFSM.IsAlive)
		{
			HitEnemy(collider);
		}
		else if(collider.IsObject() && DebugOption.Instance.enableColObject==false)
		{
			DoIsObject(collider.gameObject);
		}
		else if(collider.IsEnemyAttackObject())
		{
			// Statusに変更があって、Is無敵かを、毎回見るように処理を変更  
			// 個別処理はPlayer（長距離攻撃無敵も含む） 
			HitEnemyLongAttack(collider);
		}
		else if(collider.IsBound())
		{
			HitBound(collider);
		}
	}

	//CollisionChangeEvent
	public virtual void OnCollEnter(Collision collision)
	{
		if( Player.Instance.WillDie || PlayerFSM.Instance.IsDie)
		{
			return;
		}
		if(PlayerFSM.Instance.IsTransform)
		{
			return;
		}
		// Walls are tested before ground, so a collider flagged as both is handled as a wall.
		if(collision.IsWall())
		{
			HitWall(collision);
		}
		else if(collision.IsObject() && DebugOption.Instance.enableColObject==false)
		{
			DoIsObject(collision.gameObject);
		}
		else if(collision.IsResetter())
		{
			HitResetter(collision);
		}
		else if(collision.IsGimmickBall() && DebugOption.Instance.enableColObject==false)
		{
			HitGimmickBall(collision);
		}
		else if(collision.IsGround() || collision.IsDrop())
		{
			HitGround(collision);
		}
	}

	// 何かにヒットした時 
	protected virtual void DoIsObject(GameObject go)
	{
	}

	//HitEvent
	protected virtual void HitItemObject(Collider col)
	{
		EffectManager.Instance.CreateGainItemEffect(col.transform.position);
		
		//アイテム獲得処理
		col.GetComponent<Item>().Gained();
	}
	
	//踏み潰し攻撃
	protected virtual void HitEnemyPoka(Collider col)
	{
	}
	
	//敵と衝突
	protected virtual void HitEnemy(Collider col)
	{
	}
	
	//近距離攻撃(ラスボス系)
	protected virtual void HitEnemyLongAttack(Collider col)
	{
		EffectManager.Instance.CreateCollisionEnemyEffect(col.transform.position);
		AttackObject obj = col.transform.parent.GetComponent<AttackObject>();
		// While invincible, the attack object is still enqueued and se28 plays, but nothing else
		// happens.
		if(IsInvincible || Player.Instance.IsLongAttackInvincible)
		{
			obj.Enqueue();
			AudioController.Play("se28");
			return;
		}

		// With pokapoka on, the attack object is not enqueued either.
		if(DebugOption.Instance.pokapoka)
		{
			return;
		}

		obj.Enqueue();

		PlayerFSM.Instance.SendFsmResetTransformEvent();
		if(!GameDefines.Instance.TRANSFORM_BACK)
		{
			PlayerFSM.Instance.SendFsmEvent("DO_DAMAGED");
		}
	}
	
	//バウンドアイテム
	protected virtual void HitBound(Collider col)
	{
		Animation animation = col.GetComponent<Animation>();
		if(animation != null)
		{
			animation.Play();
		}

		if( Player.Instance.IsFirstDash)
		{
			return;
		}

		//めりこみ防止対策
		Vector3 tmpPos = m_transform.position;
		// The player is lifted 0.1 and stopped. ReserveJumpFlg then makes HitGround and the ground
		// snap in OnFixedUpdate skip until ReserveJumpFlgOff clears it.
		tmpPos.y += 0.1f;
		m_transform.position = tmpPos;
		m_rigidBody.velocity = Vector3.zero;

		ReserveJumpFlg = true;
		PlayerFSM.Instance.SendFsmEvent("DO_BOUND");
	}

	//壁衝突時
	protected virtual void HitWall(Collision col)
	{
		if(DebugOption.Instance.pokapoka)
		{
			return;
		}
		// めり込ませていいなら、残ってここから始まる 
		// めりこませないように、['IsWallInvincible()']  
		if(GameDefines.Instance.WALL_INVINCIBLE && IsInvincible)
		{
			IsWallInvincible();
			return;
		}

		PlayerFSM.Instance.SendFsmResetTransformEvent();
		if(GameDefines.Instance.TRANSFORM_BACK)
		{
			//ダメージ状態にしちゃだめ。壁めりこみはバック変身時に起こる 
			IsWallInvincible();
		}
		else
		{
			// わかりにくいのだが 'DO_DAMAGED' でDiedイベント、通常に変身戻り、Wall無敵の判定になる（同じ関数内にあると考えると分かりやすいかもしれない）  
			// バック変身にしないと、Wallで死ねなくなる 
			PlayerFSM.Instance.SendFsmEvent("DO_DAMAGED");
		}
	}

	//リセッター
	protected virtual void HitResetter(Collision col)
	{
		if(DebugOption.Instance.pokapoka)
		{
			return;
		}
		if(IsInvincible)
		{
			GameObject go = col.gameObject;
			// Only a resetter below the player is hidden. It comes back after 1 s unless it has
			// been destroyed, which Unity's null check detects.
			if(go.transform.position.y < m_transform.position.y)
			{
				go.SetActive(false);
				GameManager.Instance.ExecuteLater(1.0f, ()=>{if(go != null){go.SetActive(true);}});
			}
			return;
		}

		PlayerFSM.Instance.SendFsmResetTransformEvent(); 
	}

	//ギミック爆弾
	protected virtual void HitGimmickBall(Collision col)
	{
		if(DebugOption.Instance.pokapoka)
		{
			return;
		}
		if(IsInvincible)
		{
			// The ball breaks either way; the effect, transform reset and damage happen only when
			// the player is not invincible.
			col.gameObject.Broken();
			return;
		}

		EffectManager.Instance.CreateCollisionEnemyEffect(col.contacts[0].point);
		col.gameObject.Broken();
		PlayerFSM.Instance.SendFsmResetTransformEvent();
		if(!GameDefines.Instance.TRANSFORM_BACK)
		{
			PlayerFSM.Instance.SendFsmEvent("DO_DAMAGED");
		}
	}

	//地面衝突
	protected virtual void HitGround(Collision col)
	{
		if(ReserveJumpFlg)
		{
			return;
		}

		// Example: at y 2.0, a contact at 2.2 is below 2.3, so the player snaps up to 2.2 and
		// lands; a contact at 2.4 is treated as not underfoot.
		if(col.contacts[0].point.y < m_transform.position.y + 0.3f)
		{
			Vector3 pos = m_transform.position;
			pos.y = col.contacts[0].point.y;
			m_transform.position = pos;
			m_rigidBody.velocity = Vector3.zero;
			PlayerFSM.Instance.SendFsmEvent("DO_LAND");
		}
	}

	//Sound
	public virtual void PlayJumpSE()
	{
	}
	public virtual void PlayRunSE()
	{
	}

	public void PlayAnimation(string animStateName)
	{
		Player.Instance.CurrentAnimator.Play(Animator.StringToHash(animStateName));
	}

	public void PlayAnimation(int animHash)
	{
		Player.Instance.CurrentAnimator.Play(animHash);
	}
	public AnimatorStateInfo GetAnimationStateInfo()
	{
		// Reads state from animator layer 0 only.
		return Player.Instance.CurrentAnimator.GetCurrentAnimatorStateInfo(0);
	}

	public virtual void OnPause()
	{
		Player.Instance.StopRunSE();
		
		// 停止時の速度を保存 
		if( m_rigidBody.isKinematic == false )
		{
			// Velocity is saved and restored only for a non-kinematic body, and the saved value
			// persists between pauses.
			m_preVerocity = m_rigidBody.velocity;
		}
	}
	public virtual void OnReturnFromPause()
	{
		// 元の速度に戻す 
		if( m_rigidBody.isKinematic == false )
		{
			m_rigidBody.velocity = m_preVerocity;
		}
		
		// The run sound resumes only when running, alive, and either playing or in a warp zone.
		if(PlayerFSM.Instance.IsRun && Player.Instance.IsAlive)
		{
			if(GameManager.Instance.isPlay || GameManager.Instance.isWarpZone)
			{
				Player.Instance.PlayRunSE();
			}
		}
	}

	public virtual bool CanReset()
	{
		if(canReset == false)
		{
			// Derived forms react to a refused reset through the OnCannotReset hook.
			OnCannotReset();
		}
		return canReset;
	}

	// リセットできない場合に呼ばれる 
	protected virtual void OnCannotReset()
	{
	}

	public virtual void Jump(float force)
	{
		if(m_rigidBody.isKinematic)
		{
			return;
		}
		m_rigidBody.velocity = Vector3.zero;
		// The new velocity replaces any horizontal motion with a pure launch along the transform's
		// up axis.
		m_rigidBody.velocity = m_transform.up * force;
	} 
	public virtual float GetMapSpeedUp()
	{
		return mMapSpeedUp;
	}
	//再配置可能フラグ設定
	public void SetCanReset(bool flg)
	{
		canReset = flg;
	}

	protected void ReserveJumpFlgOff()
	{
		ReserveJumpFlg = false;
	}

	protected void ReserveJumpOffLater(float time)
	{
		// ReserveJumpFlg is cleared after the given time through ExecuteLater.
		Player.Instance.ExecuteLater(time, ReserveJumpFlgOff);
	}

	protected void IsWallInvincible()
	{
		Vector3 pos = m_transform.position;
		bool floatFlag = true;
		// Probes 0.5 units forward at heights 0 to 4.8 in steps of 0.2. Example: at y 1.0, hits at
		// 1.0 and 1.2 and a free spot at 1.4 move the player to 1.4, since 1.4 < 3.
		for(int i = 0; i < 25; ++i)
		{
			Vector3 tmpPos = m_transform.position;
			tmpPos.y += i*0.2f;
			RaycastHit hit;
			
			bool isHit = Physics.Raycast(tmpPos, new Vector3(0,0,1), out hit, 0.5f);
		
			if(isHit == false)
			{
				if(tmpPos.y < 3)
				{
					floatFlag = false;
					pos = tmpPos;
				}
				break;
			}
		}
		// This runs when no free spot was found, or when the first one was at world y 3 or higher.
		// It probes down in 0.1 steps and drops the first free spot by a further 0.7.
		if(floatFlag)
		{
			for(int i = 0; i < 20; ++i)
			{
				Vector3 tmpPos = m_transform.position;
				tmpPos.y -= i*0.1f;
				RaycastHit hit;
				
				bool isHit = Physics.Raycast(tmpPos, new Vector3(0,0,1), out hit, 0.5f);
			
				if(isHit == false)
				{
					tmpPos.y -= 0.7f;
					pos = tmpPos;
					break;
				}
			}

		}

		// The position is written only if a probe chose a new height.
		if(pos.y != m_transform.position.y)
		{
			m_transform.position = pos;
		}
	}
}
