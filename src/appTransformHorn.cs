/*
 * Drives the HORN transformation of the player: one jump that lands straight into a timed slide,
 * during which the player counts as invincible. The player FSM calls the On* hooks, and they chain
 * through FSM events: OnJump, then DO_LAND into OnLand, then DO_SLIDING, and finally
 * DO_SLIDING_END. Every frame, OnUpdate, OnFixedUpdate and OnLateUpdate add extra gravity, count
 * down the invincibility left after a slide, and detect falling, landing and dropping below the
 * death height. mReserveSlidingFlg is set from the jump until the slide ends or a poka or bound
 * starts, and while set it suppresses the base fixed update and ground landing. The Hit* and
 * DoIsObject handlers use IsInvincible to choose between breaking through and taking damage.
 */
using UnityEngine;


public class appTransformHorn : appTransformBase
{

	/// <summary>
	/// Write-only switch for the collider's trigger flag. It is on from the jump through the slide,
	/// so the player passes through solid colliders, and off again when the slide ends or the
	/// transformation changes.
	/// </summary>
	private bool IsTriger{
		set{
			if (value)
			{
				m_transform.GetComponent<Collider>().isTrigger = true;
			}
			else
			{
				m_transform.GetComponent<Collider>().isTrigger = false;
			}
		}
	}
	private float mStartSlidingDistance;
	private float mSlidingDistance;
	/// <summary>
	/// True while the travelled distance is short of the slide's start plus its length. For
	/// example, start 100 and length 30 keep it true until GetDistance reaches 130.
	/// </summary>
	private bool IsSliding
	{
		get
		{
			if(mStartSlidingDistance + mSlidingDistance > GameManager.Instance.GetDistance())
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Set by OnJump and OnSlidingStart and cleared by the slide's end, a poka or a bound. While
	/// set, base fixed update and HitGround landing are skipped, and OnRepeat_Falling does not trim
	/// the fall velocity.
	/// </summary>
	private bool mReserveSlidingFlg;
	/// <summary>
	/// Invincible during the 0.3 s grace after a slide, during the slide itself, in the
	/// jump-falling state, or whenever the player itself is invincible.
	/// </summary>
	protected override bool IsInvincible {
		get {
			if(m_InvincibleTime > 0f)
			{
				return true;
			}

			return IsSliding || PlayerFSM.Instance.IsJumpFalling || Player.Instance.IsInvincible;
		}
	}

	/// <summary>
	/// Seconds of invincibility left. It is set to 0.3 when sliding ends and counted down to zero
	/// in OnUpdate.
	/// </summary>
	private float m_InvincibleTime;

	//-------------------------------------base--------------------------------------//
	public override void OnReturnFromPause ()
	{
		base.OnReturnFromPause ();
		// Replays the sound that goes with the current state: se18 while falling, se19 while
		// sliding.
		if(PlayerFSM.Instance.IsJumpFalling)
		{
			AudioController.Play("se18");
		}
		if(PlayerFSM.Instance.IsJumpSliding)
		{
			AudioController.Play("se19");
		}
	}
	//初期化時に呼ばれる.
	public override void Initialize(GameObject player)
	{
		base.Initialize( player );
		m_type = Player.TransformType.HORN ;
	}
	//フレームレートを固定して動くもの（あたり判定などの物理系）の呼び出し.
	public override void OnFixedUpdate()
	{

		// Nothing runs in fixed update during the first dash, not even the extra gravity.
		if(Player.Instance.IsFirstDash)
			return;

		// Base physics is skipped while a jump or slide is reserved, from OnJump until the slide
		// ends.
		if (!mReserveSlidingFlg)
		{
			base.OnFixedUpdate();
		}

		// Extra stage gravity as a mass-independent acceleration, left off while bounding.
		if (!isBound)
		{
			m_rigidBody.AddForce(Vector3.down * GameDefines.Instance.STAGE_GRAVITY, ForceMode.Acceleration);
		}
	}
	//毎フレーム呼ばれる.
	public override void OnUpdate()
	{

		base.OnUpdate();
		
		// The FallDown and Die checks make the fall event fire once, not on every frame spent
		// below the threshold.
		if( m_transform.localPosition.y < GameDefines.Instance.DIE_THRESHHOLD_POSITION_Y 
		   && !PlayerFSM.Instance.IsFallDown 
		   && !PlayerFSM.Instance.IsDie )
		{
			PlayerFSM.Instance.SendFsmEvent("DO_FALLDOWN");
			Player.Instance.ChopperEnd();
		}

		// Counts down the post-slide grace and clamps it so it never goes negative.
		m_InvincibleTime -= sysTimerManager.DeltaTime;
		if(m_InvincibleTime < 0f)
		{
			m_InvincibleTime=0;
		}
	}

	//全Updateが終わると呼ばれる
	public override void OnLateUpdate()
	{
		base.OnLateUpdate();

		// In any rising state, a negative vertical velocity means the peak has passed, so the
		// state switches to falling. The return skips the landing check for this frame.
		if( PlayerFSM.Instance.IsJumpStart
		   || PlayerFSM.Instance.IsJumpSecond
		   || PlayerFSM.Instance.IsPoka
		   || PlayerFSM.Instance.IsJumpUnstay
		   || PlayerFSM.Instance.IsBound )
		{
			if( m_rigidBody.velocity.y < 0 )
			{
				if( !PlayerFSM.Instance.IsState( "FirstDash" ) )
				{
					PlayerFSM.Instance.SendFsmEvent("DO_FALLING");
					AudioController.Play("se18");
				}
				return;
			}
		}
		
		if( PlayerFSM.Instance.IsJumpFalling 
		   || PlayerFSM.Instance.IsJumpSliding )
		{
			// Within 0.1 of ground level while falling or sliding counts as landing.
			if( m_transform.localPosition.y <= 0.1 )
			{
				//滑る前の最後に着地する際に少しキャラが前後にブレるのを防ぐための処理。
				m_transform.localPosition = new Vector3( m_transform.localPosition.x, 0.05f, m_transform.localPosition.z );

				IsTriger = true;
				PlayerFSM.Instance.SendFsmEvent("DO_LAND");
			}
		}
	}


	//-------------------------------------chopper--------------------------------------//
	public override void OnPressScreen()
	{
		if(GameManager.Instance.isWarpZone)
			return;
		
		base.OnPressScreen();

		// Parsed as (!doneFirstJump && IsRun) || IsResetTransform. The horn has no second jump, so
		// once the first jump is used only a transform reset allows another.
		if( !doneFirstJump && PlayerFSM.Instance.IsRun || PlayerFSM.Instance.IsResetTransform )
		{
			PlayerFSM.Instance.SendFsmEvent("DO_JUMP");
		}
	}

	public override void OnRun()
	{
		base.OnRun();
		
		PlayAnimation("Run");
		EffectManager.Instance.CreateRunningEffect();
		// A run entered after a jump has been made is sent straight to falling.
		if(doneFirstJump)
		{
			PlayerFSM.Instance.SendFsmEvent("DO_FALLING");
		}
		else
		{
			//画面晒してRUN状態になるのが初めての時は、スタート時にSEは再生させているのでここでは再生しない。（再生してしまうと2回SEが鳴る）
			PlayRunSE();
		}
	}
	public override void OnJump()
	{
		base.OnJump();

		// The start distance and height later decide the jump-loop animation and when the camera
		// unlocks.
		mJumpStartX = GameManager.Instance.GetDistance();
		mJumpStartY = m_transform.position.y;

		float jump_power_add = GameSetting.Instance.GetEquipEffect(TransformType).GetValue(appEquipmentDB.EffectType.JumpPowerAdd);
		// The equipment bonus scales the base power: a JumpPowerAdd of 0.2 gives 1.2 times
		// HORN_CHOPPER_JUMP_POWER.
		float jump_power = GameDefines.Instance.HORN_CHOPPER_JUMP_POWER * (jump_power_add + 1);

		PlayAnimation("cho_002_jump_00");

		m_transform.GetComponent<Collider>().isTrigger = true;
		Jump(jump_power);
		// ReserveJumpFlg makes HitGround ignore contacts for 0.5 s, so the take-off contact is not
		// taken as a landing.
		ReserveJumpFlg = true;
		ReserveJumpOffLater(0.5f);
		EffectManager.Instance.CreateHornChopperJumpEffect();
		// From here the base fixed update is suppressed and ground contact no longer lands the
		// player, until the slide ends or a poka or bound clears the flag.
		mReserveSlidingFlg = true;
		// The camera stays locked until the player drops below the take-off height, lands or
		// leaves the transformation.
		CameraController.Instance.CameraPosLock();

		doneFirstJump = true;

		Player.Instance.StopRunSE();
		PlayJumpSE();
	}

	public override void OnRepeat_Jump_Start()
	{
		// The jump-loop animation starts only once per jump.
		if( isJumpLoop )
		{
			return;
		}

		base.OnRepeat_Jump_Start ();
		float ray_height = GameDefines.Instance.HORN_CHOPPER_JUMPLOOP_ANIMATION_HEIGHT;
		RaycastHit hit;
		bool judge = Physics.Raycast( m_transform.position, new Vector3( 0, -1, 0 ), out hit, ray_height );
		float height = Mathf.Abs( m_transform.position.y - mJumpStartY  );
		
		// The loop starts only when the downward ray finds nothing within the configured height
		// and the player is more than 0.05 away from the take-off height.
		if(!judge && height > 0.05f)
		{
			isJumpLoop=true;
			Debug.DrawLine( m_transform.position, hit.point, Color.red );
			
			Player.Instance.CurrentAnimator.SetBool( "JumpLoop", true );
			Player.Instance.ExecuteLater(0.05f, PlayerMotionController.Instance.OnStart_JumpLoop);
		}
	}

	public override void OnFalling()
	{
		base.OnFalling(); 
		EffectManager.Instance.DestroyHornChopperJumpEffect();
		
		// Falling can begin with the player already at ground level, in which case it lands at
		// once.
		if( m_transform.localPosition.y <= 0.1 )
		{
			//滑る前の最後に着地する際に少しキャラが前後にブレるのを防ぐための処理。
			m_transform.localPosition = new Vector3( m_transform.localPosition.x, 0.05f, m_transform.localPosition.z );
			
			IsTriger = true;
			PlayerFSM.Instance.SendFsmEvent("DO_LAND");
		}
		AudioController.Play("se18");
		Player.Instance.CurrentAnimator.SetBool( "Falling", true );
		Player.Instance.ExecuteLater(0.1f, PlayerMotionController.Instance.OnStart_Falling);
	}

	public override void OnRepeat_Falling()
	{
		base.OnRepeat_Falling();
		
		Vector3 pos = m_transform.position;

		// The camera unlocks as soon as the player is below the take-off height.
		if( pos.y < mJumpStartY )
		{
			CameraController.Instance.CameraPosUnLock();
		}

		// The ray starts 0.1 above the position, so ground the player has slightly sunk into is
		// still found.
		pos.y += 0.1f;
		RaycastHit hit;
		float dist = GameDefines.Instance.NORMAL_CHOPPER_LAND_ANIMATION_HEIGHT;
		bool judge = Physics.Raycast( pos, new Vector3( 0, -1, 0 ), out hit, dist );
		
		if( !judge )
		{
			return;
		}
		
		if( !hit.collider.IsGround() )
		{
			return;
		}

		// Both values are negative when falling onto ground below. With foot_dist -0.2, velocity
		// -10 and a 0.05 step, move_length is -0.5, so the ground would be passed this step.
		float foot_dist = hit.point.y - m_transform.position.y;
		float move_length = m_rigidBody.velocity.y * sysTimerManager.DeltaTime;
		if( foot_dist > move_length )
		{
			// OnJump sets this flag, so after a plain jump this branch returns and the 0.1 height
			// checks send DO_LAND instead. After a poka or bound the flag is clear and the
			// velocity is trimmed.
			if(mReserveSlidingFlg)
				return;
			
			Vector3 v = m_rigidBody.velocity;
			// The velocity is trimmed so the next step ends on the ground: -0.2 / 0.05 gives -4.
			v.y = foot_dist / sysTimerManager.DeltaTime;
			m_rigidBody.velocity = v;
			ReserveJumpFlgOff();

			// isWaitLand limits the landing event and animation to one trigger per fall.
			if( isWaitLand )
			{
				return;
			}

			isWaitLand = true;
			
			PlayerFSM.Instance.SendFsmEvent("DO_LAND");

			Player.Instance.CurrentAnimator.SetBool( "JumpLoop", false );
			Player.Instance.CurrentAnimator.SetBool( "Falling", false );
			Player.Instance.CurrentAnimator.SetBool( "Land", true );
			
			Player.Instance.ExecuteLater(0.03f, PlayerMotionController.Instance.OnStart_Land);
		}

		// Ground that is within range but not yet reached still starts the landing animation
		// early, without sending DO_LAND.
		if( isWaitLand )
		{
			return;
		}

		isWaitLand = true;

		Player.Instance.CurrentAnimator.SetBool( "JumpLoop", false );
		Player.Instance.CurrentAnimator.SetBool( "Falling", false );
		Player.Instance.CurrentAnimator.SetBool( "Land", true );

		Player.Instance.ExecuteLater(0.03f, PlayerMotionController.Instance.OnStart_Land);
	}

	public override void OnLand()
	{
		base.OnLand();
		Player.Instance.CurrentAnimator.SetBool( "Land", false );
		
		CameraController.Instance.CameraPosUnLock();
		
		JumpFlgReset();

		EffectManager.Instance.CreateHornChopperLandEffect();
		
		AudioController.Play("se19");

		// Every horn landing leads straight into a slide.
		PlayerFSM.Instance.SendFsmEvent("DO_SLIDING");
	}

	public override void OnSlidingStart()
	{
		base.OnSlidingStart();
		
		// Converts the scroll's per-frame distance to per-second speed, so the slide lengthens
		// with run speed. For example, a coefficient of 0.5 at speed 20, plus adds of 3 and 1,
		// gives 14.
		float baseSpeed = Chunk.DistancePerFrame(MapManager.Instance.scrollForce) / Time.deltaTime;
		mSlidingDistance = GameDefines.Instance.HORN_CHOPPER_SLIDING_COEFFICIENT * baseSpeed;
		mSlidingDistance += GameDefines.Instance.HORN_CHOPPER_SLIDING_DISTANCE_ADD;
		mSlidingDistance += GameSetting.Instance.GetEquipEffect(TransformType).GetValue(appEquipmentDB.EffectType.HornSlidingDistanceAdd);
		
		IsTriger = true;

		//水平スピードをゼロにする.
		mReserveSlidingFlg = true;
		
		// IsSliding compares the distance against this start plus mSlidingDistance.
		mStartSlidingDistance = GameManager.Instance.GetDistance();
		AudioController.Play("se19");
		
		PlayAnimation("cho_002_sliding_00");
		// After 0.3 s the landing effect is swapped for the sliding effect, unless a poka, bound
		// or slide end has cleared the flag by then.
		Player.Instance.ExecuteLater(0.3f, () => 
		                             { 
			EffectManager.Instance.DestroyHornChopperLandEffect();
			if(mReserveSlidingFlg)
				EffectManager.Instance.CreateHornChopperSlidingEffect();
			}
		                             );

	}
	public override void OnRepeat_Sliding()
	{
		base.OnRepeat_Sliding();

		//ワープゾーンに入ったら、スライド前のモーションに戻してブースト発動終了
		if(GameManager.Instance.isWarpZone)
		{
			PlayerFSM.Instance.SendFsmEvent("DO_SLIDING_END");
		}

		//重力をゼロに（ボトムスピードを保つため）
		Vector3 pos = m_transform.position;
		pos.y += 0.1f;
		RaycastHit hit;
		float dist = 3;
		// The ray is cast upward 3 units from just above the player to find a ceiling over the
		// slide.
		bool judge = Physics.Raycast( pos, new Vector3( 0, 1, 0 ), out hit, dist );

		// At ground level the slide holds the player still at height 0.05.
		if( m_transform.localPosition.y <= 0.1 )
		{
			m_rigidBody.velocity = Vector3.zero;
			//滑る前の最後に着地する際に少しキャラが前後にブレるのを防ぐための処理。
			m_transform.localPosition = new Vector3( m_transform.localPosition.x, 0.05f, m_transform.localPosition.z );
		}
		// When the slide length runs out under a ground ceiling that is not a drop or balloon, the
		// length grows by one unit each frame, so the slide continues until the player is clear.
		// With no ceiling, or another kind of ceiling, the slide ends.
		if( !IsSliding )
		{
			if( judge )
			{
				if( hit.collider.IsGround() && !hit.collider.IsDrop() && !hit.collider.IsBalloon() )
				{
					mSlidingDistance++;
				}
				else
				{
					PlayerFSM.Instance.SendFsmEvent("DO_SLIDING_END");
				}
			}
			else
			{
				PlayerFSM.Instance.SendFsmEvent("DO_SLIDING_END");
			}
		}
	}
	public override void OnSlidingEnd()
	{
		base.OnSlidingEnd();
		
		PlayAnimation("cho_002_sliding_01");

		EffectManager.Instance.DestroyHornChopperSlidingEffect();

		// Clearing the flag re-enables the base fixed update and HitGround landing.
		mReserveSlidingFlg = false;

		// Keeps IsInvincible true for 0.3 s after the slide.
		m_InvincibleTime = 0.3f;

		IsTriger = false;
		
		// Lifts the player to 0.2, above the 0.1 threshold the landing checks use.
		m_transform.localPosition = new Vector3(m_transform.localPosition.x,0.2f,m_transform.localPosition.z);
		//制限x5m以内にひっかかったらAnimation&Camera解除
		PlayerFSM.Instance.SendFsmEvent("FINISHED_SLIDING");
	}

	public override void OnDamaged()
	{
		base.OnDamaged();
		AudioController.Play("se28");
		// Knocks the player backwards with an impulse against its facing.
		m_rigidBody.AddForce( m_transform.forward * -0.5f, ForceMode.Impulse );
	}
	public override void OnPoka(){
		base.OnPoka();
		
		// A poka cancels any slide: the flag is cleared and both slide effects are removed.
		mReserveSlidingFlg = false;
		
		EffectManager.Instance.DestroyHornChopperLandEffect();
		EffectManager.Instance.DestroyHornChopperSlidingEffect();
		
		//playSE
		AudioController.Play("se29");
		
		
		mJumpStartX = GameManager.Instance.GetDistance();
		mJumpStartY = m_transform.position.y;
		// Poka uses a fixed power with no equipment bonus. Because doneFirstJump is set, screen
		// presses cannot start another jump until a transform reset.
		float jump_power = GameDefines.Instance.POKA_JUMP_POWER;
		//horn 0.5f 
		ReserveJumpFlg = true;
		ReserveJumpOffLater(0.5f);
		doneFirstJump = true;
		doneSecondJump = false;
		Jump(jump_power);
	}
	public override void OnBound(){
		base.OnBound();

		mReserveSlidingFlg = false;

		EffectManager.Instance.DestroyHornChopperLandEffect();
		EffectManager.Instance.DestroyHornChopperSlidingEffect();

		AudioController.Play("se33");
		
		mJumpStartX = GameManager.Instance.GetDistance();
		mJumpStartY = m_transform.position.y;
		// A bound uses a fixed power, and, like a poka, it cancels the slide and uses up the jump.
		float jump_power = GameDefines.Instance.BOUND_JUMP_POWER;
		
		PlayAnimation("Run");
		
		doneFirstJump = true;
		doneSecondJump = false;
		ReserveJumpFlg = true;
		ReserveJumpOffLater(0.5f);
		
		Jump(jump_power);
	}

	//トランスフォーム終了
	public override void OnChangeTransform()
	{
		base.OnChangeTransform();

		CameraController.Instance.CameraPosUnLock();
		
		//意図的にフレイム時間を空ける
		Player.Instance.ExecuteLater(0.5f, EffectManager.Instance.DestroyHornChopperLandEffect);
		Player.Instance.ExecuteLater(0.5f, EffectManager.Instance.DestroyHornChopperSlidingEffect);
		Player.Instance.ExecuteLater(0.5f, EffectManager.Instance.DestroyHornChopperJumpEffect);

		// The collider becomes solid again on leaving the horn.
		IsTriger = false;
	}


	protected override void HitEnemyPoka( Collider col )
	{
		//エフェクト生成.
		EffectManager.Instance.CreateCollisionEnemyEffect( col.transform.position );
		
		// The enemy is damaged either way; only a player who is not invincible bounces off it with
		// DO_POKA.
		col.EndamageForEnemy();
		
		//ガード押してても効果ない.
		if( IsInvincible )
		{
		}
		else
		{
			PlayerFSM.Instance.SendFsmEvent("DO_POKA");
		}
	}

	protected override void HitEnemy( Collider col )
	{
		EffectManager.Instance.CreateCollisionEnemyEffect( col.transform.position );
		
		//明らかに上にいないと吹き飛ばさない
		if( IsInvincible )
		{
			// When invincible, the camera shakes and the enemy is sent flying and damaged.
			CameraController.Instance.Shake();
			
			col.GoAwayForEnemy();
			col.EndamageForEnemy();

		}
		else
		{
			// The pokapoka debug option turns the hit into a poka. Otherwise the transformation is
			// reset, and DO_DAMAGED is sent only when TRANSFORM_BACK is off.
			if(DebugOption.Instance.pokapoka)
			{
				EffectManager.Instance.CreateCollisionEnemyEffect( col.transform.position );
		
				col.EndamageForEnemy();
				PlayerFSM.Instance.SendFsmEvent("DO_POKA");
			}
			else
			{
				PlayerFSM.Instance.SendFsmResetTransformEvent();
				if(!GameDefines.Instance.TRANSFORM_BACK)
				{
					PlayerFSM.Instance.SendFsmEvent("DO_DAMAGED");
				}
			}
		}
	}

	//壁と衝突した時のここの処理と base かどこかの processNormal
	protected override void HitWall( Collision col )
	{
		// With the pokapoka debug option on, walls are ignored entirely.
		if(DebugOption.Instance.pokapoka)
			return;

		if(IsInvincible)
		{
			IsWallInvincible();
		}
		else
		{
			PlayerFSM.Instance.SendFsmResetTransformEvent();
			if(!GameDefines.Instance.TRANSFORM_BACK)
			{
				PlayerFSM.Instance.SendFsmEvent("DO_DAMAGED");
			}
		}
	}

	protected override void HitGround( Collision col )
	{
		// Contacts within 0.5 s of a jump, poka or bound are ignored.
		if( ReserveJumpFlg )
		{
			return;
		}

		// Outside a jump or slide, the player is stopped and placed at the first contact's height
		// before landing.
		if( !mReserveSlidingFlg )
		{
			m_rigidBody.velocity = Vector3.zero;
			Vector3 pos = m_transform.position;
			pos.y = (float)col.contacts[0].point.y;
			m_transform.position = pos;
			PlayerFSM.Instance.SendFsmEvent("DO_LAND");
		}
	}

	public override void PlayJumpSE()
	{
		AudioController.Play("se17");
	}
	public override void PlayRunSE()
	{
		// Plays only in the Run state, and never restarts se16 while it is already playing.
		if (!PlayerFSM.Instance.IsRun) return;

		if(!AudioController.IsPlaying("se16"))AudioController.Play("se16");
	}

	protected override void DoIsObject( GameObject go )
	{
		// The object is broken in both branches; a player who is not invincible also takes the
		// reset or damage first.
		if( IsInvincible )
		{
			go.Broken();
		}
		else
		{
			PlayerFSM.Instance.SendFsmResetTransformEvent();
			if( !GameDefines.Instance.TRANSFORM_BACK )
			{
				PlayerFSM.Instance.SendFsmEvent("DO_DAMAGED");
			}
			go.Broken();
		}
	}
}
