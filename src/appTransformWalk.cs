/*
 * Runs the walk form of the player: three chained jumps plus extra ones from equipment, landing,
 * collisions and a skill dash that fires once. Each jump handler sets a done flag, and
 * OnPressScreen reads those flags, checked from the latest jump back, to choose the one FSM event
 * a press sends. OnRepeat_Falling finds the ground with a short downward raycast, trims the last
 * fall step onto it and clears every jump flag before DO_LAND. UpdateSkill runs from OnUpdate,
 * starting the dash once and ending it by run distance, while GetMapSpeedUp and OnChangeTransform
 * read the same first-dash state.
 */
using UnityEngine;

/// <summary>
/// Walk form: the quick one. It jumps three times (first, second and third jump) before any
/// additional jumps, and its skill is a dash: once it runs after the transform it dashes
/// (invincible, as the first dash) until WALK_CHOPPER_SKILL_DISTANCE more metres are run, at
/// WALK_CHOPPER_FIRST_DASH_ADD_SPEED plus the equipment's WalkFirstDashAdd over the map speed.
/// Without the dash it is hurt like the other transformed forms: the transform is reset.
/// </summary>
public class appTransformWalk : appTransformBase
{
	// 三段ジャンプ移行フラグ
	private bool m_DoneThirdJump;

	// スキル（ダッシュ）
	private bool m_SkillDone;
	/// <summary>
	/// True only while a dash that UpdateSkill started is still running; OnChangeTransform uses it
	/// to end only a dash this form began.
	/// </summary>
	private bool m_SkillDash;
	/// <summary>
	/// Run distance when the skill dash began; UpdateSkill ends the dash once GetDistance has grown
	/// past it by WALK_CHOPPER_SKILL_DISTANCE.
	/// </summary>
	private float m_SkillStartDistance;

	private bool IsJumpFalling
	{
		get
		{
			return PlayerFSM.Instance.IsJumping;
		}
	}

	public override void Initialize(GameObject player)
	{
		base.Initialize(player);

		m_type = Player.TransformType.WALK;

		m_DoneThirdJump = false;
		// m_SkillDone is cleared only here and set only in UpdateSkill, so the skill dash can
		// start at most once per Initialize call.
		m_SkillDone = false;
		m_SkillDash = false;

		// Extra jumps after the third come only from equipment, truncated to an int.
		MaxAdditionalJumpNum = (int)GameSetting.Instance.GetEquipEffect(m_type).GetValue(appEquipmentDB.EffectType.JumpCountAdd);
	}

	public override void JumpFlgReset()
	{
		// m_DoneThirdJump is declared in this class, so it is cleared here on top of the base
		// reset; OnLand calls this after landing.
		base.JumpFlgReset();
		m_DoneThirdJump = false;
	}

	public override void OnContinue()
	{
		base.OnContinue();
		m_DoneThirdJump = false;
	}

	public override void OnFixedUpdate()
	{
		base.OnFixedUpdate();
		if (!isBound)
		{
			// ForceMode.Acceleration makes this extra STAGE_GRAVITY pull the same whatever the
			// body's mass; it is not added while isBound is set.
			m_rigidBody.AddForce(Vector3.down * GameDefines.Instance.STAGE_GRAVITY, ForceMode.Acceleration);
		}
	}

	public override void OnUpdate()
	{
		base.OnUpdate();

		// The IsFallDown and IsDie checks keep the fall-down event from being sent while the
		// player is already falling down or dead, and Hovering is exempt from the height check.
		if (m_transform.localPosition.y < GameDefines.Instance.DIE_THRESHHOLD_POSITION_Y
			&& !PlayerFSM.Instance.IsFallDown
			&& !PlayerFSM.Instance.IsDie
			&& !PlayerFSM.Instance.IsState("Hovering"))
		{
			PlayerFSM.Instance.SendFsmEvent("DO_FALLDOWN");
			Player.Instance.ChopperEnd();
		}

		// UpdateSkill runs on every OnUpdate whatever the player's state; its own checks decide
		// when the dash starts and ends.
		UpdateSkill();
	}

	public override void OnLateUpdate()
	{
		base.OnLateUpdate();

		bool isJumpNow =
			PlayerFSM.Instance.IsJumpStart ||
			PlayerFSM.Instance.IsJumpSecond ||
			PlayerFSM.Instance.IsJumpThird ||
			PlayerFSM.Instance.IsJumpAdditional ||
			PlayerFSM.Instance.IsPoka ||
			PlayerFSM.Instance.IsJumpUnstay ||
			PlayerFSM.Instance.IsBound;

		// Only the sign of velocity.y is checked, so any of these rising states switches to
		// falling at its apex: velocity.y of 0.3 last frame and -0.1 now sends DO_FALLING. Nothing
		// is sent while the FSM is in FirstDash.
		if (isJumpNow && m_rigidBody.velocity.y < 0 && !PlayerFSM.Instance.IsState("FirstDash"))
		{
			PlayerFSM.Instance.SendFsmEvent("DO_FALLING");
		}
	}

	public override void OnPressScreen()
	{
		// In a warp zone a press does nothing at all, and the base press handling is skipped as
		// well.
		if (GameManager.Instance.isWarpZone) { return; }

		base.OnPressScreen();

		// Checked from the last jump back to the first, so one press sends one jump.
		if (doneFirstJump && doneSecondJump && m_DoneThirdJump && mAdditionalJumpNum < MaxAdditionalJumpNum)
		{
			// With MaxAdditionalJumpNum 0 (no JumpCountAdd equipment) and a count of 0, 0 < 0
			// fails, so the form stops at three jumps.
			if (PlayerFSM.Instance.IsJumpFalling || PlayerFSM.Instance.IsPoka || PlayerFSM.Instance.IsBound)
			{
				PlayerFSM.Instance.SendFsmEvent("DO_JUMP_ADDITIONAL");
				return;
			}
		}
		if (doneFirstJump && doneSecondJump && !m_DoneThirdJump)
		{
			// The third jump may follow the second while it still rises (IsJumpSecond), once it
			// falls, or after a poka or bound.
			if (PlayerFSM.Instance.IsJumpSecond || PlayerFSM.Instance.IsJumpFalling || PlayerFSM.Instance.IsPoka || PlayerFSM.Instance.IsBound)
			{
				PlayerFSM.Instance.SendFsmEvent("DO_JUMP_THIRD");
				return;
			}
		}
		if (doneFirstJump && !doneSecondJump)
		{
			if (PlayerFSM.Instance.IsJumpStart || PlayerFSM.Instance.IsJumpFalling || PlayerFSM.Instance.IsPoka || PlayerFSM.Instance.IsBound)
			{
				PlayerFSM.Instance.SendFsmEvent("DO_JUMP_SECOND");
				return;
			}
		}
		// && binds tighter than ||, so this reads (no first jump and running or falling) or
		// IsResetTransform: while IsResetTransform is true a press sends DO_JUMP even with jumps
		// already flagged.
		if (!doneFirstJump && (PlayerFSM.Instance.IsRun || PlayerFSM.Instance.IsJumpFalling) || PlayerFSM.Instance.IsResetTransform)
		{
			PlayerFSM.Instance.SendFsmEvent("DO_JUMP");
		}
	}

	public override void OnRun()
	{
		base.OnRun();

		// Run is not forced while the Land animation is still playing, so the landing motion is
		// not cut off.
		if (!GetAnimationStateInfo().IsName("Land"))
		{
			PlayAnimation("Run");
		}
		Player.Instance.IsKinematic = false;
		EffectManager.Instance.CreateRunningEffect();
		// If a jump is still flagged, running counts as mid-air: DO_FALLING is sent at once and
		// the run sound is not started.
		if (doneFirstJump)
		{
			PlayerFSM.Instance.SendFsmEvent("DO_FALLING");
		}
		else
		{
			PlayRunSE();
		}
	}

	public override void OnJump()
	{
		base.OnJump();

		mJumpStartX = GameManager.Instance.GetDistance();
		// mJumpStartY is the height OnRepeat_Jump_Start measures the climb from.
		mJumpStartY = m_transform.position.y;

		PlayAnimation("First_Jump");
		Jump(JumpPower(GameDefines.Instance.WALK_CHOPPER_JUMP_POWER));

		doneFirstJump = true;
		// Every jump, poka and bound sets ReserveJumpFlg and calls ReserveJumpOffLater(0.5f) the
		// same way; a landing in OnRepeat_Falling calls ReserveJumpFlgOff at once instead.
		ReserveJumpFlg = true;
		ReserveJumpOffLater(0.5f);

		Player.Instance.StopRunSE();
		PlayJumpSE();
	}

	public override void OnRepeat_Jump_Start()
	{
		base.OnRepeat_Jump_Start();

		// isJumpLoop makes the switch to the loop animation happen once per jump.
		if (isJumpLoop) { return; }

		RaycastHit hit;
		bool isHit = Physics.Raycast(m_transform.position, new Vector3(0, -1, 0), out hit, GameDefines.Instance.WALK_CHOPPER_JUMPLOOP_ANIMATION_HEIGHT);
		float jumpDistanceY = Mathf.Abs(m_transform.position.y - mJumpStartY);
		// The loop starts only when nothing lies within WALK_CHOPPER_JUMPLOOP_ANIMATION_HEIGHT
		// below and the player has moved more than 0.05 from mJumpStartY, so a hop close to the
		// ground keeps the jump-start motion.
		if (!isHit && jumpDistanceY > 0.05f)
		{
			isJumpLoop = true;
			Player.Instance.CurrentAnimator.SetBool("JumpLoop", true);
			Player.Instance.ExecuteLater(0.05f, PlayerMotionController.Instance.OnStart_JumpLoop);
		}
	}

	public override void OnSecondJump()
	{
		base.OnSecondJump();

		doneSecondJump = true;
		ReserveJumpFlg = true;
		ReserveJumpOffLater(0.5f);

		// Land, Jump and Falling are cleared so that none of them is left set from the jump or
		// fall before.
		Player.Instance.CurrentAnimator.SetBool("Land", false);
		Player.Instance.CurrentAnimator.SetBool("Jump", false);
		Player.Instance.CurrentAnimator.SetBool("Falling", false);
		PlayAnimation("Second_Jump");
		Jump(JumpPower(GameDefines.Instance.WALK_CHOPPER_SECOND_JUMP_POWER));

		PlayJumpSE();
	}

	public override void OnThirdJump()
	{
		base.OnThirdJump();

		// Setting m_DoneThirdJump is what opens the additional-jump branch of OnPressScreen.
		m_DoneThirdJump = true;
		ReserveJumpFlg = true;
		ReserveJumpOffLater(0.5f);

		Player.Instance.CurrentAnimator.SetBool("Land", false);
		Player.Instance.CurrentAnimator.SetBool("Jump", false);
		Player.Instance.CurrentAnimator.SetBool("Falling", false);
		// Through Neutral, so Second_Jump plays again from its start.
		PlayAnimation("Neutral");
		// The 0.01 s delay leaves the animator in Neutral for a moment before Second_Jump is asked
		// for again.
		GameManager.Instance.ExecuteLater(0.01f, () =>
		{
			PlayAnimation("Second_Jump");
		});
		Jump(JumpPower(GameDefines.Instance.WALK_CHOPPER_THIRD_JUMP_POWER));

		PlayJumpSE();
	}

	public override void OnAdditionalJump()
	{
		base.OnAdditionalJump();

		// No done flag is set here, and this class never changes the count checked against
		// MaxAdditionalJumpNum.
		ReserveJumpFlg = true;
		ReserveJumpOffLater(0.5f);

		Player.Instance.CurrentAnimator.SetBool("Land", false);
		Player.Instance.CurrentAnimator.SetBool("Jump", false);
		Player.Instance.CurrentAnimator.SetBool("Falling", false);
		PlayAnimation("Neutral");
		GameManager.Instance.ExecuteLater(0.01f, () =>
		{
			PlayAnimation("Second_Jump");
		});
		// Every additional jump uses the third jump's power.
		Jump(JumpPower(GameDefines.Instance.WALK_CHOPPER_THIRD_JUMP_POWER));

		PlayJumpSE();
	}

	public override void OnFalling()
	{
		base.OnFalling();

		Player.Instance.CurrentAnimator.SetBool("JumpLoop", false);
		Player.Instance.CurrentAnimator.SetBool("Falling", true);

		Player.Instance.ExecuteLater(0.03f, PlayerMotionController.Instance.OnStart_Falling);
	}

	public override void OnRepeat_Falling()
	{
		base.OnRepeat_Falling();

		// The ray starts 0.1 above the player, so ground the player has sunk slightly into is
		// still found.
		Vector3 pos = m_transform.position;
		pos.y += 0.1f;
		RaycastHit hit;
		bool isHit = Physics.Raycast(pos, new Vector3(0, -1, 0), out hit, GameDefines.Instance.WALK_CHOPPER_LAND_ANIMATION_HEIGHT);
		if (!isHit)
		{
			return;
		}
		// Only ground or drop colliders count as a landing; anything else that is hit leaves the
		// fall going.
		if (!hit.collider.IsGround() && !hit.collider.IsDrop())
		{
			return;
		}

		// The fall is cut to land exactly on the ground when this frame's step would pass it.
		float distance = hit.point.y - m_transform.position.y;
		float moveY = m_rigidBody.velocity.y * sysTimerManager.DeltaTime;
		// Both values are negative when falling. Ground 0.3 below gives distance -0.3; velocity.y
		// of -12 with DeltaTime 1/30 gives moveY -0.4; -0.3 > -0.4, so velocity.y becomes -0.3 *
		// 30 = -9 and the next step ends on the ground.
		if (distance > moveY)
		{
			Vector3 v = m_rigidBody.velocity;
			v.y = distance / sysTimerManager.DeltaTime;
			m_rigidBody.velocity = v;
			// All jump flags are cleared here, before DO_LAND, so the next press starts from the
			// first jump.
			ReserveJumpFlgOff();
			isJumpLoop = false;
			isWaitLand = false;
			doneFirstJump = false;
			doneSecondJump = false;
			m_DoneThirdJump = false;

			AudioController.Play("se12");

			PlayerFSM.Instance.SendFsmEvent("DO_LAND");
		}

		// A landing falls through to here as well: it has just cleared isWaitLand, so the Land
		// flags are set in that same frame, and isWaitLand keeps them from being set again on
		// later repeats.
		if (isWaitLand)
		{
			return;
		}
		isWaitLand = true;

		Player.Instance.CurrentAnimator.SetBool("JumpLoop", false);
		Player.Instance.CurrentAnimator.SetBool("Falling", false);
		Player.Instance.CurrentAnimator.SetBool("Land", true);

		Player.Instance.ExecuteLater(0.03f, PlayerMotionController.Instance.OnStart_Land);
	}

	public override void OnLand()
	{
		base.OnLand();

		Player.Instance.CurrentAnimator.SetBool("Land", false);

		// OnLand resets the jump flags through JumpFlgReset, then sends FINISHED_LAND after the
		// sound.
		JumpFlgReset();

		AudioController.Play("se12");

		PlayerFSM.Instance.SendFsmEvent("FINISHED_LAND");
	}

	public override void OnDamaged()
	{
		base.OnDamaged();
		AudioController.Play("se28");
		// An impulse of 0.5 against the facing direction knocks the player back; unlike
		// Acceleration, the velocity change it gives is divided by the mass.
		m_rigidBody.AddForce(m_transform.forward * -0.5f, ForceMode.Impulse);
	}

	public override void OnPoka()
	{
		base.OnPoka();

		AudioController.Play("se29");

		mJumpStartX = GameManager.Instance.GetDistance();
		mJumpStartY = m_transform.position.y;

		// A poka restarts the chain after the first jump: with doneFirstJump set and
		// doneSecondJump clear, the next press sends DO_JUMP_SECOND.
		doneFirstJump = true;
		doneSecondJump = false;
		m_DoneThirdJump = false;
		ReserveJumpFlg = true;
		ReserveJumpOffLater(0.5f);
		Jump(GameDefines.Instance.POKA_JUMP_POWER);
	}

	public override void OnBound()
	{
		base.OnBound();

		mJumpStartX = GameManager.Instance.GetDistance();
		mJumpStartY = m_transform.position.y;

		AudioController.Play("se33");

		PlayAnimation("Run");

		// Same reset as OnPoka, with BOUND_JUMP_POWER; neither bounce is scaled by the equipment
		// JumpPowerAdd.
		doneFirstJump = true;
		doneSecondJump = false;
		m_DoneThirdJump = false;
		ReserveJumpFlg = true;
		ReserveJumpOffLater(0.5f);
		Jump(GameDefines.Instance.BOUND_JUMP_POWER);
	}

	public override void OnFirstDash()
	{
		base.OnFirstDash();
		EffectManager.Instance.CreateWalkDashEffect();
	}

	/// <summary>
	/// Faster only while dashing.
	/// </summary>
	public override float GetMapSpeedUp()
	{
		// IsFirstDash is checked, not m_SkillDash, so any first dash in this form gets the bonus.
		// With mMapSpeedUp 2, WALK_CHOPPER_FIRST_DASH_ADD_SPEED 3 and WalkFirstDashAdd 0.5, the
		// result is 5.5.
		if (!Player.Instance.IsFirstDash)
		{
			return mMapSpeedUp;
		}
		return mMapSpeedUp + GameDefines.Instance.WALK_CHOPPER_FIRST_DASH_ADD_SPEED
			+ GameSetting.Instance.GetEquipEffect(m_type).GetValue(appEquipmentDB.EffectType.WalkFirstDashAdd);
	}

	public override void OnChangeTransform()
	{
		base.OnChangeTransform();
		// se16 is the run sound that PlayRunSE starts; it is stopped so that it does not go on
		// after the form changes.
		AudioController.Stop("se16");
		// A skill dash does not outlast the form.
		if (m_SkillDash && Player.Instance.IsFirstDash)
		{
			Player.Instance.EndFirstDash();
		}
		// Cleared in every case, so UpdateSkill does not go on tracking a dash after the change.
		m_SkillDash = false;
		EffectManager.Instance.DestroyWalkDashEffect();
	}

	protected override void DoIsObject(GameObject go)
	{
		// While invincible, the object breaks and the player is unharmed.
		if (IsInvincible)
		{
			go.Broken();
			return;
		}

		// With the pokapoka debug option, the object is left unbroken and nothing happens to the
		// player.
		if (DebugOption.Instance.pokapoka) { return; }

		PlayerFSM.Instance.SendFsmResetTransformEvent();
		// The reset event is always sent; DO_DAMAGED follows only when TRANSFORM_BACK is off.
		if (!GameDefines.Instance.TRANSFORM_BACK)
		{
			PlayerFSM.Instance.SendFsmEvent("DO_DAMAGED");
		}
		go.Broken();
	}

	protected override void HitEnemyPoka(Collider col)
	{
		EffectManager.Instance.CreateCollisionEnemyEffect(col.transform.position);

		col.EndamageForEnemy();

		PlayerFSM.Instance.SendFsmEvent("DO_POKA");
	}

	protected override void HitEnemy(Collider col)
	{
		EffectManager.Instance.CreateCollisionEnemyEffect(col.transform.position);

		// An invincible hit shakes the camera and sends the enemy away damaged, with no poka
		// bounce.
		if (IsInvincible)
		{
			CameraController.Instance.Shake();
			col.GoAwayForEnemy();
			col.EndamageForEnemy();
			return;
		}

		// With the pokapoka debug option, every hit acts as a poka: the enemy is damaged and the
		// player bounces.
		if (DebugOption.Instance.pokapoka)
		{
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
		if (!PlayerFSM.Instance.IsRun) { return; }

		// The sound is not restarted while se16 is still playing, so repeated calls do not stack
		// it.
		if (!AudioController.IsPlaying("se16"))
		{
			AudioController.Play("se16");
		}
	}

	/// <summary>
	/// JumpPowerAdd is a rate: 0.2 gives 1.2 times the base power.
	/// </summary>
	private float JumpPower(float basePower)
	{
		return basePower * (GameSetting.Instance.GetEquipEffect(m_type).GetValue(appEquipmentDB.EffectType.JumpPowerAdd) + 1);
	}

	/// <summary>
	/// The skill dash starts the first time the form plays (after the transform effect) and ends
	/// once WALK_CHOPPER_SKILL_DISTANCE more metres are run.
	/// </summary>
	private void UpdateSkill()
	{
		if (!m_SkillDone)
		{
			// The dash waits until play is on, the transform effect is over, the player is alive
			// and no other first dash is running.
			if (GameManager.Instance.isPlay && !PlayerFSM.Instance.IsTransform && Player.Instance.IsAlive && !Player.Instance.IsFirstDash)
			{
				m_SkillDone = true;
				m_SkillDash = true;
				m_SkillStartDistance = GameManager.Instance.GetDistance();
				// The dash is ended by distance, not by time.
				Player.Instance.AddFirstDash(float.MaxValue);
			}
			return;
		}

		if (!m_SkillDash)
		{
			return;
		}
		if (!Player.Instance.IsFirstDash)
		{
			// Ended some other way (the chopper died, or the goal).
			m_SkillDash = false;
			return;
		}
		// A dash started at 120 m with WALK_CHOPPER_SKILL_DISTANCE 50 ends on the first update at
		// or past 170 m.
		if (GameManager.Instance.GetDistance() - m_SkillStartDistance >= GameDefines.Instance.WALK_CHOPPER_SKILL_DISTANCE)
		{
			m_SkillDash = false;
			Player.Instance.EndFirstDash();
		}
	}
}
