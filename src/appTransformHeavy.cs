/*
 * Drives the heavy transform form of the player by reacting to PlayerFSM callbacks: screen presses
 * choose first, second or additional jumps, downward velocity switches jumps to falling, a raycast
 * while falling snaps the body onto the ground, and landing fires an area attack. The jump flags
 * (doneFirstJump, doneSecondJump, isJumpLoop, isWaitLand) and m_Invincible are shared across these
 * callbacks. Falling sets m_Invincible, which makes DoIsObject and HitEnemy destroy what the
 * player touches instead of hurting the player. Jumps, Poka and Bound clear it, and landing clears
 * it after 0.5 seconds.
 */
using UnityEngine;

public class appTransformHeavy : appTransformBase
{
	private bool m_Invincible;
	private bool m_WaitRun;

	/// <summary>
	/// 無敵（ジャンプ中、もしくはスキル中）
	/// </summary>
	protected override bool IsInvincible
	{
		get
		{
			// Invincible when Player reports invincibility or while this form's own falling flag
			// is set.
			if (Player.Instance.IsInvincible)
			{
				return true;
			}

			return m_Invincible;
		}
	}

	private bool IsJumpFalling
	{
		get
		{
			return PlayerFSM.Instance.IsJumping;
		}
	}

	public override void OnReturnFromPause()
	{
		base.OnReturnFromPause();
		// OnFalling plays se52 on entering the fall, so it is played again when play resumes
		// mid-fall.
		if (PlayerFSM.Instance.IsJumpFalling)
		{
			AudioController.Play("se52");
		}
	}

	public override void Initialize(GameObject player)
	{
		base.Initialize(player);

		m_type = Player.TransformType.HEAVY;

		// 以下ガジェットの追加効果を適用
		mMapSpeedUp = -GameDefines.Instance.HEAVY_CHOPPER_MAP_SCROLL_SUB;
		
		// The equipment effect value is truncated by the cast, so 1.9 allows one additional jump.
		MaxAdditionalJumpNum = (int)GameSetting.Instance.GetEquipEffect(m_type).GetValue(appEquipmentDB.EffectType.JumpCountAdd);
	}

	public override void OnFixedUpdate()
	{
		base.OnFixedUpdate();
		// Extra downward acceleration is added every physics step unless bound.
		if (!isBound)
		{
			m_rigidBody.AddForce(Vector3.down * GameDefines.Instance.STAGE_GRAVITY, ForceMode.Acceleration);
		}
    }

	public override void OnUpdate()
	{
		base.OnUpdate();
		// The FSM guards keep DO_FALLDOWN from being sent again while already falling down, dead
		// or hovering.
		if ((m_transform.localPosition.y < GameDefines.Instance.DIE_THRESHHOLD_POSITION_Y) && !PlayerFSM.Instance.IsFallDown && !PlayerFSM.Instance.IsDie && !PlayerFSM.Instance.IsState("Hovering"))
		{
			PlayerFSM.Instance.SendFsmEvent("DO_FALLDOWN");
			Player.Instance.ChopperEnd();
		}
	}
	public override void OnLateUpdate()
	{
		base.OnLateUpdate();

		bool isJumpNow =
			PlayerFSM.Instance.IsJumpStart ||
			PlayerFSM.Instance.IsJumpSecond ||
			PlayerFSM.Instance.IsJumpAdditional ||
			PlayerFSM.Instance.IsPoka ||
			PlayerFSM.Instance.IsJumpUnstay ||
			PlayerFSM.Instance.IsBound;

		// Any jump-like state that starts moving downward is switched to falling, except during
		// FirstDash.
		if (isJumpNow && m_rigidBody.velocity.y < 0 && !PlayerFSM.Instance.IsState("FirstDash"))
		{
			PlayerFSM.Instance.SendFsmEvent("DO_FALLING");
		}
	}

	public override void OnPressScreen()
	{
		// In a warp zone the press is ignored entirely, base handling included.
		if (GameManager.Instance.isWarpZone) { return; }

		base.OnPressScreen();

		// Checks run from the latest jump stage to the first and return after sending one event.
		// Additional jumps need both earlier jumps used and a count below the equipment maximum,
		// so a maximum of 0 never allows one.
		if (doneFirstJump && doneSecondJump && mAdditionalJumpNum < MaxAdditionalJumpNum)
		{
			// 空中ジャンプ中に、追加ジャンプ入力
			if (PlayerFSM.Instance.IsJumpFalling || PlayerFSM.Instance.IsPoka || PlayerFSM.Instance.IsBound)
			{
				PlayerFSM.Instance.SendFsmEvent("DO_JUMP_ADDITIONAL");
				return;
			}
		}
		if (doneFirstJump && !doneSecondJump)
		{
			// 空中ジャンプ中に、二段ジャンプ入力
			if (PlayerFSM.Instance.IsJumpStart || PlayerFSM.Instance.IsJumpFalling || PlayerFSM.Instance.IsPoka || PlayerFSM.Instance.IsBound)
			{
				PlayerFSM.Instance.SendFsmEvent("DO_JUMP_SECOND");
				return;
			}
		}
		// && binds tighter than ||, so IsResetTransform alone sends DO_JUMP whatever doneFirstJump
		// holds.
		if (!doneFirstJump && (PlayerFSM.Instance.IsRun || PlayerFSM.Instance.IsJumpFalling) || PlayerFSM.Instance.IsResetTransform)
		{
			// 空中で落下ジャンプ、通常ジャンプ入力
			PlayerFSM.Instance.SendFsmEvent("DO_JUMP");
		}
	}

	public override void OnRun()
	{
		base.OnRun();
		
		// m_WaitRun stays true for one second after landing, so the Land animation is not replaced
		// by Run.
		if ( !m_WaitRun)
		{
			PlayAnimation("Run");
		}
		
		Player.Instance.IsKinematic = false;

		EffectManager.Instance.CreateRunningEffect ();
		// Entering run while the first-jump flag is still set sends the player back to falling,
		// and the run sound is not started.
		if (doneFirstJump)
		{
			PlayerFSM.Instance.SendFsmEvent("DO_FALLING");
		}
		else
		{
			PlayRunSE();
		}
	}

	// ジャンプ命令
	public override void OnJump()
	{
		base.OnJump();
		EffectManager.Instance.DestroyHeavyFallingEffect ();

		mJumpStartX = GameManager.Instance.GetDistance();
		mJumpStartY = m_transform.position.y;

		// 以下ガジェットの追加効果を適用
		float effectRate = GameSetting.Instance.GetEquipEffect(TransformType).GetValue(appEquipmentDB.EffectType.JumpPowerAdd);
		// Equipment raises jump power by a rate, for example a rate of 0.2 gives 1.2 times the
		// base power.
		float vy = GameDefines.Instance.KUNGFU_CHOPPER_JUMP_POWER * (effectRate + 1);

		PlayAnimation("First_Jump");
		Jump(vy);

		doneFirstJump = true;
		// Jumping ends fall invincibility; the next OnFalling sets it again.
		m_Invincible = false;
		ReserveJumpFlg = true;
		ReserveJumpOffLater(0.5f);

		Player.Instance.StopRunSE();
		PlayJumpSE();
	}

	public override void OnRepeat_Jump_Start()
	{
		base.OnRepeat_Jump_Start();

		// The loop check stops once isJumpLoop is set; OnRepeat_Falling clears it on landing.
		if (isJumpLoop) { return; }

		float rayLength = GameDefines.Instance.KUNGFU_CHOPPER_JUMPLOOP_ANIMATION_HEIGHT;
		RaycastHit hit;
		bool isHit = Physics.Raycast(m_transform.position, new Vector3(0, -1, 0), out hit, rayLength);

		float jumpDistanceY = Mathf.Abs(m_transform.position.y - mJumpStartY);
		// The loop animation starts only when no collider lies within the ray length below and the
		// player has moved more than 0.05 units vertically from the jump start.
		if (!isHit && jumpDistanceY > 0.05f)
		{
			isJumpLoop = true;
			Debug.DrawLine(m_transform.position, hit.point, Color.red);
			Player.Instance.CurrentAnimator.SetBool("JumpLoop", true);
			Player.Instance.ExecuteLater(0.05f, PlayerMotionController.Instance.OnStart_JumpLoop);
		}
	}

	public override void OnSecondJump()
	{
		base.OnSecondJump();
		EffectManager.Instance.DestroyHeavyFallingEffect ();

		// 以下ガジェットの追加効果を適用
		float effectRate = GameSetting.Instance.GetEquipEffect(TransformType).GetValue(appEquipmentDB.EffectType.JumpPowerAdd);
		// Uses the second-jump power, scaled by the same equipment rate as the first jump.
		float vy = GameDefines.Instance.KUNGFU_CHOPPER_SECOND_JUMP_POWER * (effectRate + 1);

		doneSecondJump = true;
		m_Invincible = false;

		ReserveJumpFlg = true;
		ReserveJumpOffLater(0.5f);

		// The animator flags are cleared so the Second_Jump animation is not overridden by land,
		// jump or fall transitions.
		Player.Instance.CurrentAnimator.SetBool("Land", false);
		Player.Instance.CurrentAnimator.SetBool("Jump", false);
		Player.Instance.CurrentAnimator.SetBool("Falling", false);

		PlayAnimation("Second_Jump");
		Jump(vy);

		PlayJumpSE();
	}
	
	public override void OnAdditionalJump()
	{
		base.OnAdditionalJump();
		EffectManager.Instance.DestroyHeavyFallingEffect ();

		// 以下ガジェットの追加効果を適用
		float effectRate = GameSetting.Instance.GetEquipEffect(TransformType).GetValue(appEquipmentDB.EffectType.JumpPowerAdd);
		// Reuses the second-jump power and leaves doneSecondJump as it is, since it is already
		// set.
		float vy = GameDefines.Instance.KUNGFU_CHOPPER_SECOND_JUMP_POWER * (effectRate + 1);
		
		m_Invincible = false;
		ReserveJumpFlg = true;
		ReserveJumpOffLater(0.5f);
		
		Player.Instance.CurrentAnimator.SetBool("Land", false);
		Player.Instance.CurrentAnimator.SetBool("Jump", false);
		Player.Instance.CurrentAnimator.SetBool("Falling", false);
		
		// Switching to Neutral first and playing Second_Jump 0.01 seconds later makes the jump
		// animation start again, even when Second_Jump was already playing.
		PlayAnimation("Neutral");
		GameManager.Instance.ExecuteLater(0.01f, () => {
			PlayAnimation("Second_Jump");
		});
		Jump(vy);
		
		PlayJumpSE();
	}

	public override void OnFalling()
	{
		base.OnFalling();

		AudioController.Play("se52");
		m_Invincible = true;

		Player.Instance.CurrentAnimator.SetBool("JumpLoop", false);
		Player.Instance.CurrentAnimator.SetBool("Falling", true);

		Player.Instance.ExecuteLater(0.03f, PlayerMotionController.Instance.OnStart_Falling);
	}

	public override void OnRepeat_Falling()
	{
		base.OnRepeat_Falling ();

		AnimatorStateInfo currentState = GetAnimationStateInfo();
		// The falling effect is created once the animator reaches Falling2, and only if none
		// exists.
		if (currentState.IsName("Falling2") && EffectManager.Instance.HeavyFallingEffGO == null)
		{
			EffectManager.Instance.CreateHeavyFallingEffect ();
		}

		Vector3 pos = m_transform.position;
		pos.y += 0.1f;//breakするとき地面に埋まるので

		RaycastHit hit;
		float rayLength = GameDefines.Instance.NORMAL_CHOPPER_LAND_ANIMATION_HEIGHT;
		bool isHit = Physics.Raycast(pos, new Vector3(0, -1, 0), out hit, rayLength);

		if (!isHit)
		{
			return;
		}
		// Only ground or drop colliders count as a landing surface.
		if (!hit.collider.IsGround() && !hit.collider.IsDrop())
		{
			return;
		}

		// The distance is signed and negative with the ground below, like moveY when falling. For
		// example, ground 0.3 below gives -0.3, and velocity -20 with a delta time of 0.02 gives
		// -0.4. Since -0.3 > -0.4, landing happens this frame, and vy = -15 moves the body exactly
		// onto the ground.
		float distance = hit.point.y - m_transform.position.y; // プレイヤーと地面の距離
		float moveY = m_rigidBody.velocity.y * sysTimerManager.DeltaTime;

		if (distance > moveY)
		{
			// このフレームで着地する
			// 移動したい距離の距離になるように速度を合わせ込む
			float vy = distance / sysTimerManager.DeltaTime;
			Vector3 v = m_rigidBody.velocity;
			v.y = vy;
			m_rigidBody.velocity = v;
			
			ReserveJumpFlgOff();
			isJumpLoop = false;
			doneFirstJump = false;
			doneSecondJump = false;
			AudioController.Play ("se12");
			PlayerFSM.Instance.SendFsmEvent("DO_LAND");
		}

		// isWaitLand lets the Land animation and effect start only once per fall. The landing
		// branch above does not return, so this still runs in the landing frame.
		if (isWaitLand)
		{
			return;
		}

		if (distance < 0.8f)
		{
			if (EffectManager.Instance.HeavyFallingEffGO == null)
			{
				EffectManager.Instance.CreateHeavyFallingEffect ();
			}
			PlayAnimation("Land");
			isWaitLand = true;
		}
	}

	public override void OnLand()
	{
		base.OnLand();
		Player.Instance.CurrentAnimator.SetBool("Land", false);
		EffectManager.Instance.DestroyHeavyFallingEffect ();

		JumpFlgReset();

		// Run animation is held back for 1 second after landing, and invincibility lasts another
		// 0.5 seconds.
		m_WaitRun = true;
		if (!GetAnimationStateInfo().IsName("Land"))
		{
			PlayAnimation("Land");
		}

		Player.Instance.ExecuteLater(1f, () =>
		                         {
			m_WaitRun = false;
		                         });

		Player.Instance.ExecuteLater(0.5f, () => {
			m_Invincible = false;
		});
		// Every landing triggers the area attack before the FSM is told the landing finished.
		HeavyGong();
		AudioController.Play("se12");
		PlayerFSM.Instance.SendFsmEvent("FINISHED_LAND");
	}

	public override void OnDamaged()
	{
		base.OnDamaged();
		AudioController.Play("se28");

		// Knockback is an impulse of 0.5 opposite the facing direction.
		m_rigidBody.AddForce(m_transform.forward * -0.5f, ForceMode.Impulse);
	}

	public override void OnPoka()
	{
		base.OnPoka();
		AudioController.Play("se29");
		EffectManager.Instance.DestroyHeavyFallingEffect();

		mJumpStartX = GameManager.Instance.GetDistance();
		mJumpStartY = m_transform.position.y;

		float power = GameDefines.Instance.POKA_JUMP_POWER;
		// Poka and Bound count as a first jump and reopen the second jump.
		doneFirstJump = true;
		doneSecondJump = false;
		m_Invincible = false;

		ReserveJumpFlg = true;
		ReserveJumpOffLater(0.5f);

		Jump(power);
	}

	public override void OnBound()
	{
		base.OnBound();
		EffectManager.Instance.DestroyHeavyFallingEffect();

		AudioController.Play("se33");

		mJumpStartX = GameManager.Instance.GetDistance();
		mJumpStartY = m_transform.position.y;

		float power = GameDefines.Instance.BOUND_JUMP_POWER;
		PlayAnimation("Run");
		doneFirstJump = true;
		doneSecondJump = false;
		m_Invincible = false;

		ReserveJumpFlg = true;
		ReserveJumpOffLater(0.5f);

		Jump(power);
	}

	public override void OnChangeTransform()
	{
		base.OnChangeTransform();
		// Stops the looping run sound and the falling effect so neither outlasts this form.
		AudioController.Stop("se16");
		EffectManager.Instance.DestroyHeavyFallingEffect ();
	}

	protected override void DoIsObject(GameObject go)
	{
		// When invincible the object is broken without any damage to the player. Otherwise the
		// transform is reset, damage follows only when TRANSFORM_BACK is off, and the object is
		// broken in either case.
		if (IsInvincible)
		{
			// 無敵な時は敵だってガンガン倒す
			go.Broken();
			return;
		}
		
		if (DebugOption.Instance.pokapoka) { return; }

		PlayerFSM.Instance.SendFsmResetTransformEvent();
		if (!GameDefines.Instance.TRANSFORM_BACK)
		{
			PlayerFSM.Instance.SendFsmEvent("DO_DAMAGED");
		}

		go.Broken();
	}

	protected override void HitEnemyPoka(Collider col)
	{
		// Poka contacts are handled the same as normal enemy contacts.
		HitEnemy(col);
	}

	protected override void HitEnemy(Collider col)
	{
		EffectManager.Instance.CreateCollisionEnemyEffect(col.transform.position);

		// While invincible the enemy is knocked away by the skill and the player takes nothing.
		if (IsInvincible)
		{
			// スキル入力後ならやっつける
			CameraController.Instance.Shake();
			col.GoAwayForEnemy_Skill();
			return;
		}

		// The pokapoka debug option damages the enemy and bounces the player instead of hurting
		// the player.
		if (DebugOption.Instance.pokapoka)
		{
			EffectManager.Instance.CreateCollisionEnemyEffect(col.transform.position);
			col.EndamageForEnemy();
			PlayerFSM.Instance.SendFsmEvent("DO_POKA");
			return;
		}

		PlayerFSM.Instance.SendFsmResetTransformEvent();
		if (!GameDefines.Instance.TRANSFORM_BACK)
		{
			PlayerFSM.Instance.SendFsmEvent("DO_DAMAGED");
		}
	}

	public override void PlayJumpSE()
	{
		AudioController.Play("se15");
	}

	public override void PlayRunSE()
	{
		// The run sound plays only in the run state, and only if it is not already playing, so
		// loops do not stack.
		if (!PlayerFSM.Instance.IsRun) { return; }

		if (!AudioController.IsPlaying("se16"))
		{
			AudioController.Play("se16");
		}
	}

	/// <summary>
	/// スキル：重破斬。
	/// </summary>
	private void HeavyGong()
	{
		CameraController.Instance.Shake();
		AudioController.Play("se53");
		EffectManager.Instance.CreateHeavyGongEffect();

		GameObject ropeObject = GameObject.Find("01_ActiveScrollable").gameObject;
		// Targets are gathered from every child of the named scrolling object at the moment of
		// landing.
		Enemy[] enemies = ropeObject.GetComponentsInChildren<Enemy>();
		AttackObject[] removes = ropeObject.GetComponentsInChildren<AttackObject>();

		// 効果範囲を二乗した値を用意しておく
		float skillRange = GameDefines.Instance.HEAVY_CHOPPER_SKILL_RANGE * GameDefines.Instance.HEAVY_CHOPPER_SKILL_RANGE;

		// プレイヤー位置
		Vector3 pos = m_transform.position;
		{
			for (int i = 0; i < enemies.Length; i++)
			{				
				Vector3 enemyPos = enemies[i].transform.position;
				
				// スキルを使った位置より後ろにいる場合は無視
				if (enemyPos.x < pos.x - 3f) { continue; }

				// 二乗した距離から二乗の距離の判定を行う
				if (Vector3.SqrMagnitude(enemyPos - pos) < skillRange)
				{
					EffectManager.Instance.CreateCollisionEnemyEffect(enemyPos);
					// Only living enemies are knocked away, but every enemy in range receives
					// DO_DAMAGED.
					if (enemies[i].EnemyFSM.IsAlive)
					{
						enemies[i].GoAway_Skill();
					}
					enemies[i].SendFsmEvent("DO_DAMAGED");
				}
			}
		}

		{
			for (int i = 0; i < removes.Length; i++)
			{
				Vector3 enemyPos = removes[i].transform.position;
				// スキルを使った位置より後ろにいる場合は無視
				if (enemyPos.x < pos.x - 3f) { continue; }
				
				// 二乗した距離から二乗の距離の判定を行う
				if (Vector3.SqrMagnitude(enemyPos - pos) < skillRange)
				{
					EffectManager.Instance.CreateCollisionEnemyEffect(enemyPos);
					// Attack objects in range get Enqueue called instead of being damaged.
					removes[i].Enqueue();
				}
			}
		}
	}
}
