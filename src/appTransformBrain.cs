/*
 * Controls the player's movement and collisions in the form that Initialize marks as NORMAL. It
 * turns screen input into events for the PlayerFSM state machine, and the machine then calls back
 * into the On... handlers. A press picks a first, second or additional jump, or arms the hover.
 * Holding counts down WaitHoverTimer before sending DO_HOVERING, then counts down m_HoverTime
 * until DO_HOVERING_FINISH. While falling, OnRepeat_Falling raycasts down to snap onto ground and
 * clear the jump and hover flags. The Hit... overrides choose between an invincible response,
 * using up the barrier with DO_POKA, or ending the form with DO_DAMAGED.
 */
using UnityEngine;

public class appTransformBrain : appTransformBase
{
	protected float m_HoverSpeed;		//!< 浮遊低下の低下速度
	/// <summary>
	/// OnHovering sets this to an upward acceleration that cancels part of the total downward pull.
	/// OnFixedUpdate applies it only in the Hovering state, and ResetHoverAccel zeroes it.
	/// </summary>
	protected float m_HoverAccel;		//!< 浮遊下降の加速量
	/// <summary>
	/// Remaining hover seconds, counted down by OnHoldScreen. When NORMAL_CHOPPER_HOVERTIME_COMMON
	/// is true, it is refilled only on the first hover after JumpFlgReset, so several hovers in one
	/// airborne stretch share one budget.
	/// </summary>
	protected float m_HoverTime;

	/// <summary>
	/// Cleared by OnHovering and set again by JumpFlgReset. It decides whether the shared hover
	/// time is refilled.
	/// </summary>
	protected bool m_firstHover = true;

	// 浮遊開始待機時間
	protected float WaitHoverTimer;

	/// <summary>
	/// Hover is armed. OnHoldScreen may start the hover only while this is true and doneHover is
	/// false.
	/// </summary>
	protected bool canHover = false;
	/// <summary>
	/// Set when a hover starts, so the same airborne stretch cannot start it again. Landing, poka,
	/// bound and the TYPE2 peak clear it.
	/// </summary>
	protected bool doneHover = false;

	#region Property
	/// <summary>
	/// Mirrors the player's invincibility. Every hit handler tests it before the barrier or damage
	/// branches.
	/// </summary>
	protected override bool IsInvincible
	{
		get {
			if (Player.Instance.IsInvincible == true)
				return true;
			return false;
		}
	}
	#endregion

	#region CallBackHandler

	/// <summary>
	/// The hover loop sound is stopped by several handlers, so it is restarted here if the player
	/// is still hovering after the pause.
	/// </summary>
	public override void OnReturnFromPause()
	{
		base.OnReturnFromPause();

		if (PlayerFSM.Instance.IsHovering)
		{
			AudioController.Play("se51");
		}
	}

	public override void Initialize( GameObject player )
	{
		base.Initialize( player );
		
		m_type = Player.TransformType.NORMAL;
		
		// Equipment JumpCountAdd sets how many jumps are allowed after the second one. The cast
		// truncates, so 1.9 gives 1, and 0 allows no additional jumps.
		MaxAdditionalJumpNum = (int)GameSetting.Instance.GetEquipEffect( m_type ).GetValue( appEquipmentDB.EffectType.JumpCountAdd );
	}
	
	public override void OnFixedUpdate()
	{
		base.OnFixedUpdate();
		if( PlayerFSM.Instance.IsState( "Hovering" ) == true )
		{
			// 浮遊が有効ならそのための重力を発生させる
			m_rigidBody.AddForce( Vector3.up * m_HoverAccel, ForceMode.Acceleration );
		}

		// Adds the stage's extra gravity every physics step except while bound. This is the pull
		// that OnHovering partly cancels.
		if( isBound == false )
		{
			// 高低差加算
			m_rigidBody.AddForce( Vector3.down * GameDefines.Instance.STAGE_GRAVITY, ForceMode.Acceleration );
		}
	}

	public override void OnUpdate()
	{
		base.OnUpdate();
		// The last test groups as (false == IsState("Hovering")) == true, so it means "not
		// hovering". The IsFallDown and IsDie tests keep the fall-down from being sent again on
		// later frames.
		if( this.m_transform.localPosition.y < GameDefines.Instance.DIE_THRESHHOLD_POSITION_Y
			&& false == PlayerFSM.Instance.IsFallDown && false == PlayerFSM.Instance.IsDie
			&& false == PlayerFSM.Instance.IsState( "Hovering" ) == true
			)
		{
			PlayerFSM.Instance.SendFsmEvent( "DO_FALLDOWN" );
			Player.Instance.ChopperEnd();
		}
	}

	public override void OnLateUpdate()
	{
		base.OnLateUpdate();
		// True in any of the listed jump, poka, unstay or bound states. Once the body moves
		// downward in one of them, the state is switched to falling.
		bool isGround = 
			PlayerFSM.Instance.IsJumpStart || 
			PlayerFSM.Instance.IsJumpSecond || 
			PlayerFSM.Instance.IsJumpAdditional ||
			PlayerFSM.Instance.IsPoka ||
			PlayerFSM.Instance.IsJumpUnstay ||
			PlayerFSM.Instance.IsBound;
		if( isGround == true )
		{
			if( m_rigidBody.velocity.y < 0.0f && PlayerFSM.Instance.IsHovering == false && PlayerFSM.Instance.IsState("FirstDash") == false)
			{
				// In TYPE2 mode, the peak of a real jump arms the hover directly. Holding past the
				// peak can then start it without another press. Poka, bound and unstay peaks only
				// fall.
				if (GameDefines.Instance.NORMAL_CHOPPER_HOVER_TYPE2_USE == true) {
					
					if (PlayerFSM.Instance.IsJumpStart ||
					     PlayerFSM.Instance.IsJumpSecond ||
					     PlayerFSM.Instance.IsJumpAdditional) {
						doneHover = false;
						canHover = true;
					}
					PlayerFSM.Instance.SendFsmEvent("DO_FALLING");
				} else {
					PlayerFSM.Instance.SendFsmEvent("DO_FALLING");
				}
			}
		}
	}

	public override void OnPressScreen()
	{		
		// Returns before the base handler, so no input processing runs at all in a warp zone.
		if( GameManager.Instance.isWarpZone == true ) 
		{
			return;
		}
		
		base.OnPressScreen();
		
		// ２回以上ジャンプしているかで追加ジャンプするかを分岐
		if( doneFirstJump && doneSecondJump &&
			mAdditionalJumpNum < MaxAdditionalJumpNum &&
			( PlayerFSM.Instance.IsJumpFalling == true || PlayerFSM.Instance.IsPoka == true || PlayerFSM.Instance.IsBound == true )
			|| PlayerFSM.Instance.IsResetTransform == true  )
		{
			// Reached when the first two jumps are done, the additional count is below the maximum
			// and the player is falling, in poka or bound. It is also reached whenever
			// IsResetTransform is true, because && binds tighter than ||.
			PlayerFSM.Instance.SendFsmEvent( "DO_JUMP_ADDITIONAL" );
		}
		else
		{
			// １回ジャンプしているかで追加ジャンプ or Hoverを分岐
			// Hoverはタイミング調整あり（押している時間による、もともと地上にいるかどうか）
			if (doneFirstJump && !doneSecondJump && (PlayerFSM.Instance.IsJumpStart == true || PlayerFSM.Instance.IsJumpFalling == true || PlayerFSM.Instance.IsPoka == true || PlayerFSM.Instance.IsBound == true)) {
				PlayerFSM.Instance.SendFsmEvent( "DO_JUMP_SECOND" );
			}
			else if( ( !doneFirstJump && (PlayerFSM.Instance.IsRun == true || PlayerFSM.Instance.IsJumpFalling == true) ) || PlayerFSM.Instance.IsResetTransform == true  )
			{
				// First jump from a run, or from falling without a jump, for example after leaving
				// an edge.
				PlayerFSM.Instance.SendFsmEvent( "DO_JUMP" );
			}
			else
			{
				// Hover可能になったかの判断
				if( canHover == false && doneFirstJump == true && doneSecondJump == true && doneHover == false && mAdditionalJumpNum >= MaxAdditionalJumpNum )
				{
					// Only arms the hover once every jump is used up. The hover itself starts in
					// OnHoldScreen after the wait.
					canHover = true;
				}
			}
		}
	}

	public override void OnHoldScreen()
	{
		if( GameManager.Instance.isWarpZone == true ) 
		{
			return;
		}
		
		base.OnHoldScreen();

		if( canHover == true && doneHover == false  )
		{
			// Counts down per held frame. With a wait of 0.25 s and 0.1 s frames, it goes 0.15,
			// then 0.05, then -0.05, and the third held frame starts the hover. Reaching the
			// falling state starts it at once.
			WaitHoverTimer -= sysTimerManager.DeltaTime;
			if( WaitHoverTimer < 0.0f || PlayerFSM.Instance.IsJumpFalling == true )
			{
				// 一定時間以上長押しされた、入力終了直前である場合、浮遊開始
				doneHover = true;
				AudioController.Play("se51");
				PlayerFSM.Instance.SendFsmEvent( "DO_HOVERING" );
			}
		}

		// The positive-time guard stops the count after it goes below zero, so DO_HOVERING_FINISH
		// is sent once.
		if( PlayerFSM.Instance.IsHovering == true && 0.0f < m_HoverTime )
		{
			m_HoverTime -= sysTimerManager.DeltaTime;
			if( m_HoverTime < 0.0f )
			{
				// 浮遊最大時間を超えた
				PlayerFSM.Instance.SendFsmEvent( "DO_HOVERING_FINISH" );
			}
		}
	}

	public override void OnPressScreenEnd()
	{
		base.OnPressScreenEnd();
		
		// Releasing the screen ends a hover early by switching to falling.
		if( PlayerFSM.Instance.IsState( "Hovering" ) == true )
		{
			// もし浮遊中なら浮遊終了
			PlayerFSM.Instance.SendFsmEvent( "DO_FALLING" );
		}
	}

	public override void OnRun()
	{
		base.OnRun();

		// Landing into a run stops the hover sound and clears hover acceleration and kinematic
		// mode left from the air.
		AudioController.Stop("se51");
		ResetHoverAccel();

		if( !GetAnimationStateInfo().IsName("Land") )
			PlayAnimation( "Run" );

		EffectManager.Instance.CreateRunningEffect();
		
		// Still flagged as jumped, so the player is sent back to falling instead of starting the
		// run sound.
		if( doneFirstJump == true )
		{
			PlayerFSM.Instance.SendFsmEvent( "DO_FALLING" );
		}
		else
		{
			PlayRunSE();
		}
	}

	public override void OnJump()
	{
		base.OnJump();
		
		if (GameDefines.Instance.NORMAL_CHOPPER_HOVER_TYPE2_USE == true) {
			canHover = false;
		}

		// The start position feeds OnRepeat_Jump_Start, which measures how far the player has
		// moved from it.
		mJumpStartX = GameManager.Instance.GetDistance();
		mJumpStartY = m_transform.position.y;

		float bonus = GameSetting.Instance.GetEquipEffect( TransformType ).GetValue( appEquipmentDB.EffectType.JumpPowerAdd );
		
		// Equipment bonus scales the base power. A base of 10 with a bonus of 0.2 gives 12.
		float power = GameDefines.Instance.NORMAL_CHOPPER_JUMP_POWER * (bonus + 1.0f);

		PlayAnimation( "cho_000_jump_00" );
		Jump( power );
		
		ReserveJumpFlg = true;
		ReserveJumpOffLater( 0.5f );
		doneFirstJump = true;
		
		isJumpLoop = false;
		Player.Instance.StopRunSE();
		
		PlayJumpSE();
	}

	public override void OnRepeat_Jump_Start()
	{

		// Switches to the jump-loop animation at most once per jump. OnJump and landing clear the
		// flag.
		if( isJumpLoop == true )
		{
			return;
		}

		base.OnRepeat_Jump_Start();

		Vector3 startPosition = m_transform.position;
		// The ray starts 0.1 above the feet, so a surface level with them can still be hit.
		startPosition.y += 0.1f;

		float distLength = GameDefines.Instance.NORMAL_CHOPPER_JUMPLOOP_ANIMATION_HEIGHT;
		
		RaycastHit hit;
		bool isHit = Physics.Raycast( startPosition, new Vector3( 0.0f, -1.0f, 0.0f), out hit, distLength );
		float distanceFromJumpStartPosition = Mathf.Abs( m_transform.position.y - mJumpStartY );

		// Loops only when no surface lies within the jump-loop height below and the player has
		// moved more than 0.05 vertically from the jump start.
		if( isHit == false && distanceFromJumpStartPosition > 0.05f )
		{
			isJumpLoop = true;
			Debug.DrawLine( m_transform.position, hit.point, Color.red );

			Player.Instance.CurrentAnimator.SetBool( "JumpLoop", true );

			Player.Instance.ExecuteLater( 0.05f, PlayerMotionController.Instance.OnStart_JumpLoop );
		}
	}

	public override void OnSecondJump()
	{
		base.OnSecondJump();
		
		if (GameDefines.Instance.NORMAL_CHOPPER_HOVER_TYPE2_USE == true) {
			canHover = false;
		}
		float bonus = GameSetting.Instance.GetEquipEffect( TransformType ).GetValue( appEquipmentDB.EffectType.JumpPowerAdd );
		
		float power = GameDefines.Instance.NORMAL_CHOPPER_SECOND_JUMP_POWER * (bonus + 1.0f);

		// Clearing these animator flags and passing through Neutral lets the double-jump clip
		// restart even if it was just playing.
		Player.Instance.CurrentAnimator.SetBool( "Land", false );
		Player.Instance.CurrentAnimator.SetBool( "Jump", false );
		Player.Instance.CurrentAnimator.SetBool( "Falling", false );


		PlayAnimation( "Neutral" );
		PlayAnimation( "cho_000_djump_00" );

		// The hover wait is measured from this jump, so holding after a second jump needs the full
		// wait again.
		WaitHoverTimer = GameDefines.Instance.NORMAL_CHOPPER_HOVER_WAIT_TIME;
		doneSecondJump = true;
		ReserveJumpFlg = true;
		ReserveJumpOffLater( 0.5f );
		Jump( power );
		
		PlayJumpSE();
	}
	
	public override void OnAdditionalJump()
	{
		base.OnAdditionalJump();
		
		if (GameDefines.Instance.NORMAL_CHOPPER_HOVER_TYPE2_USE == true) {
			canHover = false;
		}
		float bonus = GameSetting.Instance.GetEquipEffect( TransformType ).GetValue( appEquipmentDB.EffectType.JumpPowerAdd );
		
		float power = GameDefines.Instance.NORMAL_CHOPPER_SECOND_JUMP_POWER * (bonus + 1.0f);

		Player.Instance.CurrentAnimator.SetBool( "Land", false );
		Player.Instance.CurrentAnimator.SetBool( "Jump", false );
		Player.Instance.CurrentAnimator.SetBool( "Falling", false );

		PlayAnimation( "Neutral" );

		// The double-jump clip is delayed 0.01 s after Neutral so the clip restarts.
		GameManager.Instance.ExecuteLater( 0.01f, () =>
		{PlayAnimation( "cho_000_djump_00" );} );

		WaitHoverTimer = GameDefines.Instance.NORMAL_CHOPPER_HOVER_WAIT_TIME;
		ReserveJumpFlg = true;
		ReserveJumpOffLater( 0.5f );
		Jump( power );
		
		PlayJumpSE();
	}

	public override void OnHovering()
	{
		base.OnHovering();

		Vector3 velocity = m_rigidBody.velocity;
		// Hover starts from zero vertical speed, so it begins level rather than continuing a rise
		// or fall.
		velocity.y = 0.0f;
		m_rigidBody.velocity = velocity;

		float baseHoverTime = GameDefines.Instance.NORMAL_CHOPPER_HOVER_BASE_TIME;
		float hoverTimeBonus = GameSetting.Instance.GetEquipEffect( TransformType ).GetValue( appEquipmentDB.EffectType.HoveringTimeAdd );
		// Physics.gravity.y minus STAGE_GRAVITY is the total downward acceleration. With -9.81 and
		// 10, this gives -19.81.
		float gravity = Physics.gravity.y - GameDefines.Instance.STAGE_GRAVITY;
		
		float ratio = GameDefines.Instance.NORMAL_CHOPPER_HOVER_GRAVITY_RATIO;
		// Clamping keeps the hover from pushing harder than the total downward pull. A ratio of 1
		// cancels it and 0 leaves a free fall.
		ratio = Mathf.Clamp( ratio, 0.0f, 1.0f );

		if (GameDefines.Instance.NORMAL_CHOPPER_HOVERTIME_COMMON == true && m_firstHover == true)
			m_HoverTime = baseHoverTime + hoverTimeBonus;

		if (GameDefines.Instance.NORMAL_CHOPPER_HOVERTIME_COMMON == false)
			m_HoverTime = baseHoverTime + hoverTimeBonus;

		// Continuing the example, a ratio of 0.5 gives -19.81 × 0.5 × -1 = 9.905 upward.
		m_HoverAccel = gravity * ratio * -1.0f;
		m_firstHover = false;

		PlayAnimation( "Hovering" );
	}

	public override void OnHoveringFinish()
	{
		base.OnHoveringFinish();

		AudioController.Stop("se51");
		PlayerFSM.Instance.SendFsmEvent( "DO_FALLING" );
	}

	public override void OnFalling()
	{
		base.OnFalling();

		AudioController.Stop("se51");
		ResetHoverAccel();

		Player.Instance.CurrentAnimator.SetBool( "JumpLoop", false );
		Player.Instance.CurrentAnimator.SetBool( "Falling", true );
		
		// The motion controller's falling start runs 0.03 s after the animator flags change.
		Player.Instance.ExecuteLater( 0.03f, PlayerMotionController.Instance.OnStart_Falling );
	}

	public override void OnRepeat_Falling()
	{
		base.OnRepeat_Falling();

		Vector3 startPosition = m_transform.position;
		startPosition.y += 0.1f;

		RaycastHit hit;

		float distLength = GameDefines.Instance.NORMAL_CHOPPER_LAND_ANIMATION_HEIGHT;
		bool isHit = Physics.Raycast( startPosition, new Vector3( 0.0f, -1.0f, 0.0f), out hit, distLength );
		if( isHit == false )
		{
			return;
		}

		// Surfaces that are neither ground nor drop colliders are ignored, so the player keeps
		// falling past them.
		if( hit.collider.IsGround() == false && hit.collider.IsDrop() == false )
		{
			return;
		}

		float dist = hit.point.y - m_transform.position.y;
		// dist is the ground's height relative to the player, negative below. velocity is this
		// frame's vertical movement.
		float velocity = m_rigidBody.velocity.y * sysTimerManager.DeltaTime;

		// The ground is nearer than one frame's fall. With the ground 0.2 below, vy -15 and dt
		// 0.02, the step is -0.3. Since -0.2 > -0.3, vy becomes -0.2/0.02 - 0.1 = -10.1, which
		// lands the player next step.
		if( dist > velocity )
		{
			Vector3 pos = m_rigidBody.velocity;
			pos.y = (dist / sysTimerManager.DeltaTime) - 0.1f;
			m_rigidBody.velocity = pos;
			ReserveJumpFlgOff();
			
			isJumpLoop = false;
			isWaitLand = false;
			doneFirstJump = false;
			doneSecondJump = false;
			canHover = false;
			doneHover = false;
			AudioController.Play("se12");
			
			Player.Instance.CurrentAnimator.SetBool( "JumpLoop", false );
			Player.Instance.CurrentAnimator.SetBool( "Falling", false );
			Player.Instance.CurrentAnimator.SetBool( "Land", true );
			Player.Instance.ExecuteLater( 0.03f, PlayerMotionController.Instance.OnStart_Land );

			
			PlayerFSM.Instance.SendFsmEvent( "DO_LAND" ) ;
		}

		// When the ground is in range but not yet reached, the land animation starts once, guarded
		// by isWaitLand.
		if( isWaitLand == true )
		{
			return;
		}

		isWaitLand = true;
		Player.Instance.CurrentAnimator.SetBool( "JumpLoop", false );
		Player.Instance.CurrentAnimator.SetBool( "Falling", false );
		Player.Instance.CurrentAnimator.SetBool( "Land", true );
		Player.Instance.ExecuteLater( 0.03f, PlayerMotionController.Instance.OnStart_Land );

	}

	public override void OnLand()
	{
		base.OnLand();
		
		// A kinematic body's velocity is not touched.
		if( m_rigidBody.isKinematic == false )
		{
			m_rigidBody.velocity = Vector3.zero;
		}

		Player.Instance.CurrentAnimator.SetBool( "Land", false );
		// Clears this form's hover state along with the base jump flags.
		JumpFlgReset();
		AudioController.Stop("se51");
		AudioController.Play("se12");
		PlayerFSM.Instance.SendFsmEvent( "FINISHED_LAND" );
	}

	public override void JumpFlgReset()
	{
		base.JumpFlgReset();

		canHover = false;
		doneHover = false;
		// Lets the shared hover time refill on the next airborne stretch.
		m_firstHover = true;
		AudioController.Stop("se51");
	}

	public override void OnDamaged()
	{
		base.OnDamaged();
		
		if( m_rigidBody.isKinematic == false )
		{
			m_rigidBody.velocity = Vector3.zero;
		}

		Vector3 force = Vector3.zero;
		float angle = GameDefines.Instance.DIE_FLYING_ANGLE * Mathf.Deg2Rad;
		// Knock-back along negative z and up. With 60 degrees and a power of 10, the impulse is z
		// = -5, y ≈ 8.66.
		force.z = -1.0f * Mathf.Cos( angle );
		force.y = Mathf.Sin( angle );
		force = force * GameDefines.Instance.DIE_FLYING_POWER;

		m_rigidBody.AddForce( force, ForceMode.Impulse );
		PlayAnimation( "cho_000_damage_00" );
	}

	public override void OnPoka()
	{
		base.OnPoka();
		
		if (GameDefines.Instance.NORMAL_CHOPPER_HOVER_TYPE2_USE == true) {
			canHover = false;
		}
		
		AudioController.Stop("se51");
		AudioController.Play("se29");

		mJumpStartX = GameManager.Instance.GetDistance();
		mJumpStartY = m_transform.position.y;

		// Poka uses a fixed power with no equipment bonus.
		float power = GameDefines.Instance.POKA_JUMP_POWER;
		
		WaitHoverTimer = GameDefines.Instance.NORMAL_CHOPPER_HOVER_WAIT_TIME;
		doneFirstJump = true;
		// The second jump becomes available again and the hover is disarmed until it is re-armed.
		doneSecondJump = false;
		canHover = false;
		doneHover = false;
		ReserveJumpFlg = true;
		ReserveJumpOffLater( 0.5f );
		Jump( power );
	}
	
	public override void OnBound()
	{
		base.OnBound();
		
		if (GameDefines.Instance.NORMAL_CHOPPER_HOVER_TYPE2_USE == true) {
			canHover = false;
		}
		
		mJumpStartX = GameManager.Instance.GetDistance();
		mJumpStartY = m_transform.position.y;

		// Bound uses a fixed power with no equipment bonus. Its flag handling matches OnPoka.
		float power = GameDefines.Instance.BOUND_JUMP_POWER;
		
		AudioController.Stop("se51");
		AudioController.Play("se33");
		PlayAnimation( "Run" );
		
		WaitHoverTimer = GameDefines.Instance.NORMAL_CHOPPER_HOVER_WAIT_TIME;
		doneFirstJump = true;
		doneSecondJump = false;
		canHover = false;
		doneHover = false;
		ReserveJumpFlg = true;
		ReserveJumpOffLater( 0.5f );
		Jump( power );
	}

	public override void OnChangeTransform()
	{
		// Leaving this form removes the barrier effect and stops the hover sound.
		EffectManager.Instance.DestroyChopperBarrierEffect();
		AudioController.Stop("se51");
	}
	#endregion

	#region OnHit
	protected override void DoIsObject( GameObject go )
	{ // Objectにあたったときの処理
		// With the pokapoka debug option on, objects are ignored entirely.
		if( DebugOption.Instance.pokapoka == true )
			return;

		if( IsInvincible == true )
		{ // 無敵中
			// 壊して終わり
			go.Broken();
		}
		else
		{ // 無敵じゃない時
			if( Player.Instance.IsBarrier == true )
			{ // バリア中ならバリアを消して終わり
				// 拾った時以外に出現しないはずだが、
				// 保険で無敵時間を設置
				Player.Instance.InvincibleTime = GameDefines.Instance.BARRIER_DAMAGED_INVINCIBLE_TIME;

				EffectManager.Instance.CreateCollisionEnemyEffect( go.transform.position );
				Player.Instance.BarrierDamage();
				go.Broken();
				
				// After the barrier absorbs the hit, the player bounces as if stepping on an
				// enemy.
				PlayerFSM.Instance.SendFsmEvent("DO_POKA");
			}
			else
			{ // 走り状態なら終わり
				Player.Instance.ChopperEnd();
				PlayerFSM.Instance.SendFsmEvent("DO_DAMAGED");
			}
		}
	}

	// プレイヤーが上から踏んですごした時の当たり判定
	protected override void HitEnemyPoka( Collider col )
	{
		// Invincible: the enemy is knocked away and damaged, but the player does not bounce.
		if( IsInvincible == true )
		{ // 無敵中
			// シェイクだけしてスルー
			CameraController.Instance.Shake();
			col.GoAwayForEnemy();
			col.EndamageForEnemy();
		}
		else
		{
			EffectManager.Instance.CreateCollisionEnemyEffect( col.transform.position );
			col.EndamageForEnemy();
			
			PlayerFSM.Instance.SendFsmEvent("DO_POKA");
		}
	}

	// 正面からぶつかった時の当たり判定
	protected override void HitEnemy( Collider col )
	{
		// An effect is always spawned, and the barrier branch spawns a second one.
		EffectManager.Instance.CreateCollisionEnemyEffect( col.transform.position );
		
		if( IsInvincible == true )
		{ // 無敵中
			// シェイクだけしてスルー
			CameraController.Instance.Shake();
			col.GoAwayForEnemy();
			col.EndamageForEnemy();
		}
		else
		{ // 無敵じゃない時
			if( Player.Instance.IsBarrier == true )
			{ // バリア中ならバリアを消して終わり

				// 拾った時以外に出現しないはずだが、
				// 保険で無敵時間を設置
				Player.Instance.InvincibleTime = GameDefines.Instance.BARRIER_DAMAGED_INVINCIBLE_TIME;
				
				EffectManager.Instance.CreateCollisionEnemyEffect( col.transform.position );
				Player.Instance.BarrierDamage();
				CameraController.Instance.Shake();
				col.GoAwayForEnemy();
				col.EndamageForEnemy();
				
				PlayerFSM.Instance.SendFsmEvent("DO_POKA");
			}
			else
			{ // 走り状態なら終わり
				
				// With the pokapoka debug option on, a frontal hit that would damage the player
				// becomes a bounce instead.
				if( DebugOption.Instance.pokapoka == true )
				{
					EffectManager.Instance.CreateCollisionEnemyEffect( col.transform.position );
					col.EndamageForEnemy();
					PlayerFSM.Instance.SendFsmEvent("DO_POKA");
				}
				else
				{
					Player.Instance.ChopperEnd();
					PlayerFSM.Instance.SendFsmEvent("DO_DAMAGED");
				}
			}
		}
	}

	// 長距離攻撃が当たった時の当たり判定
	protected override void HitEnemyLongAttack( Collider col )
	{
		EffectManager.Instance.CreateCollisionEnemyEffect( col.transform.position );
		
		// Expects the collider's parent to carry an AttackObject.
		AttackObject attackObject = col.transform.parent.GetComponent<AttackObject>();

		// Long-attack invincibility blocks projectiles even when general invincibility is off.
		if( IsInvincible == true || Player.Instance.IsLongAttackInvincible == true  )
		{ // 無敵中
			attackObject.Enqueue();
			AudioController.Play("se28");
		}
		else
		{ // 無敵じゃない時
			if( Player.Instance.IsBarrier == true )
			{ // バリア中ならバリアを消して終わり

				// 拾った時以外に出現しないはずだが、
				// 保険で無敵時間を設置
				Player.Instance.InvincibleTime = GameDefines.Instance.BARRIER_DAMAGED_INVINCIBLE_TIME;
				
				EffectManager.Instance.CreateCollisionEnemyEffect( col.transform.position );
				Player.Instance.BarrierDamage();
				attackObject.Enqueue();
				
				PlayerFSM.Instance.SendFsmEvent("DO_POKA");
			}
			else
			{ // 走り状態なら終わり
				if( DebugOption.Instance.pokapoka == true )
					return;
				Player.Instance.ChopperEnd();
				PlayerFSM.Instance.SendFsmEvent("DO_DAMAGED");
			}
		}
	}

	protected override void HitWall( Collision col )
	{ // 障害物に当たったときの処理
		if( DebugOption.Instance.pokapoka == true )
		{
			return;
		}
		
		// Walls are passed through only when wall invincibility is enabled and the player is
		// invincible. Otherwise the barrier or damage branch applies.
		if( GameDefines.Instance.WALL_INVINCIBLE == true && IsInvincible == true )
		{
			IsWallInvincible();
		}
		else
		{
			if( Player.Instance.IsBarrier == true )
			{ // バリア中ならバリアを消して終わり
				// 拾った時以外に出現しないはずだが、
				// 保険で無敵時間を設置
				Player.Instance.InvincibleTime = GameDefines.Instance.BARRIER_DAMAGED_INVINCIBLE_TIME;
				
				EffectManager.Instance.CreateCollisionEnemyEffect( col.contacts[ 0 ].point );
				Player.Instance.BarrierDamage();
				
				IsWallInvincible();
				
				PlayerFSM.Instance.SendFsmEvent("DO_POKA");
			}
			else
			{ // 走り状態なら終わり
				
				Player.Instance.ChopperEnd();
				PlayerFSM.Instance.SendFsmEvent("DO_DAMAGED");
			}
		}
	}

	protected override void HitResetter( Collision col )
	{ // リセットポインタに当たったとき
		if( DebugOption.Instance.pokapoka == true )
		{
			return;
		}
		
		if( IsInvincible == true )
		{ // 無敵中

			GameObject go = col.gameObject;
			
			// ぶつかった方が高い場合は、1M先に再配置しない
			if( go.transform.position.y < m_transform.position.y )
			{
				go.SetActive(false);
				GameManager.Instance.ExecuteLater( 1.0f, () =>{
					if(go != null)
						go.SetActive(true);
				} );
			}
			
		}
		else
		{
			if( Player.Instance.IsBarrier == true )
			{ // バリア中ならバリアを消して終わり
				// 拾った時以外に出現しないはずだが、
				// 保険で無敵時間を設置
				Player.Instance.InvincibleTime = GameDefines.Instance.BARRIER_DAMAGED_INVINCIBLE_TIME;

				EffectManager.Instance.CreateCollisionEnemyEffect( col.contacts[ 0 ].point );
				Player.Instance.BarrierDamage();
				
				PlayerFSM.Instance.SendFsmEvent("DO_POKA");
				
				// With the barrier, the resetter is always hidden for 1 s, whatever its height.
				GameObject go = col.gameObject;
				go.SetActive(false);
				GameManager.Instance.ExecuteLater( 1.0f, () =>{
					if(go != null)
						go.SetActive(true);
				} );
			}
			else
			{ // 走り状態なら終わり
				Player.Instance.ChopperEnd();
				PlayerFSM.Instance.SendFsmEvent("DO_DAMAGED");
			}
		}
	}

	protected override void HitGimmickBall( Collision col )
	{ // ギミックボールに当たったとき
		if( DebugOption.Instance.pokapoka == true )
		{
			return;
		}
		
		// Invincible: the ball is broken and the player continues unaffected.
		if( IsInvincible == true )
		{ // 無敵中
			col.gameObject.Broken();
		}
		else
		{
			if( Player.Instance.IsBarrier == true )
			{ // バリア中ならバリアを消して終わり

				// 拾った時以外に出現しないはずだが、
				// 保険で無敵時間を設置
				Player.Instance.InvincibleTime = GameDefines.Instance.BARRIER_DAMAGED_INVINCIBLE_TIME;
				
				EffectManager.Instance.CreateCollisionEnemyEffect( col.contacts[ 0 ].point );
				Player.Instance.BarrierDamage();
				col.gameObject.Broken();
				
				PlayerFSM.Instance.SendFsmEvent("DO_POKA");
			}
			else
			{ // 走り状態なら終わり
				
				EffectManager.Instance.CreateCollisionEnemyEffect( col.transform.position );
				
				PlayerFSM.Instance.SendFsmEvent("DO_DAMAGED");
				Player.Instance.ChopperEnd();
			}
		}
	}
	#endregion
	
	#region Sound
	public override void PlayJumpSE()
	{
		AudioController.Play("se11");
	}

	public override void PlayRunSE()
	{
		// Plays only while running, and does not restart the loop if it is already playing.
		if( PlayerFSM.Instance.IsRun == false )
		{
			return;
		}

		if( AudioController.IsPlaying("se10") == false )
		{
			AudioController.Play( "se10" );
		}
	}

	#endregion

	#region Sub
	void ResetHoverAccel()
	{
		// Also clears kinematic mode, so physics moves the body again after a hover or fall state
		// ends.
		m_rigidBody.isKinematic = false;

		m_HoverAccel = 0.0f;
	}
	#endregion
}
