/*
 * Drives the KUNGFU transformation: two jumps plus extra jumps granted by equipment, invincibility
 * while grounded, and item gravitation with an equipment-extended radius. Screen presses choose
 * the additional, second or first jump from the doneFirstJump and doneSecondJump flags and the FSM
 * state. Each jump, fall, poka or bound clears m_Invincible, and landing sets it again. OnUpdate
 * keeps item gravitation running and watches for a fall below the death height. OnLateUpdate moves
 * rising states to falling, and OnRepeat_Falling snaps the player onto the ground and resets the
 * jump flags.
 */
using UnityEngine;

public class appTransformKungfu : appTransformBase
{
	/// <summary>
	/// Radius for item gravitation: the base radius plus the equipment's KungfuCollectRadiusAdd,
	/// fixed at Initialize.
	/// </summary>
	private float ItemCollectDist;
	/// <summary>
	/// The form's own invincibility. It is true from Initialize and on landing, and false after
	/// each jump, fall, poka or bound.
	/// </summary>
	private bool m_Invincible;

	//-------------------------------------base--------------------------------------//
	protected override bool IsInvincible {
		//kungfu
		get {
			// Also true whenever the player itself is invincible.
			if(Player.Instance.IsInvincible)return true;

			return m_Invincible;
		}
	}
	
	private bool IsJumpFalling{
		get{
			return(	PlayerFSM.Instance.IsJumping ); //kungfu
		}
	}
	//初期化時に呼ばれる.
	public override void Initialize(GameObject player)
	{
		base.Initialize( player );
		m_type = Player.TransformType.KUNGFU ;

		float add_dist_coll_item = GameSetting.Instance.GetEquipEffect( TransformType ).GetValue( appEquipmentDB.EffectType.KungfuCollectRadiusAdd );
		ItemCollectDist = GameDefines.Instance.KUNGFU_CHOPPER_ITEM_COLLECT_RADIUS
							+ add_dist_coll_item;


		m_Invincible = true;

		// Extra jumps allowed after the second, truncated to an int: an equipment value of 1.9
		// allows one.
		MaxAdditionalJumpNum = (int)GameSetting.Instance.GetEquipEffect( m_type ).
			GetValue( appEquipmentDB.EffectType.JumpCountAdd ); 
	}
	//フレームレートを固定して動くもの（あたり判定などの物理系）の呼び出し.
	public override void OnFixedUpdate()
	{
		base.OnFixedUpdate();

		if (!isBound)
		{
			m_rigidBody.AddForce(Vector3.down * GameDefines.Instance.STAGE_GRAVITY, ForceMode.Acceleration);
		}
	}
	//毎フレーム呼ばれる.
	public override void OnUpdate()
	{
		base.OnUpdate();
		
		// The Hovering state is excluded, so dropping below the threshold there does not send the
		// fall event.
		if( m_transform.localPosition.y < GameDefines.Instance.DIE_THRESHHOLD_POSITION_Y 
		   && !PlayerFSM.Instance.IsFallDown 
		   && !PlayerFSM.Instance.IsDie 
		   && !PlayerFSM.Instance.IsState("Hovering"))
		{
			PlayerFSM.Instance.SendFsmEvent("DO_FALLDOWN");
			Player.Instance.ChopperEnd();
		}

		// Starts item gravitation, with 9999 and the collect radius, whenever it is not running
		// and no transformation is in progress, so it restarts after ending.
		if( !PlayerFSM.Instance.IsTransform && !Player.Instance.IsItemGravitate )
		{
			Player.Instance.AddItemGravitate( 9999, ItemCollectDist );
		}
	}

	//全Updateが終わると呼ばれる
	public override void OnLateUpdate()
	{
		base.OnLateUpdate();

		// Any rising state, additional jumps included, switches to falling once vertical velocity
		// turns negative, except during FirstDash.
		bool judge = PlayerFSM.Instance.IsJumpStart
				   || PlayerFSM.Instance.IsJumpSecond
				   || PlayerFSM.Instance.IsJumpAdditional
				   || PlayerFSM.Instance.IsPoka
				   || PlayerFSM.Instance.IsJumpUnstay
				   || PlayerFSM.Instance.IsBound;

		if( judge )
		{
			if( m_rigidBody.velocity.y < 0 )
			{
				if( !PlayerFSM.Instance.IsState( "FirstDash" ) )
				{
					PlayerFSM.Instance.SendFsmEvent("DO_FALLING");
				}
			}
		}
	}


	//-------------------------------------chopper--------------------------------------//
	public override void OnPressScreen()
	{
		if(GameManager.Instance.isWarpZone)return;

		base.OnPressScreen();

		// Checked in order additional, second, first. An extra jump needs both regular jumps used
		// and mAdditionalJumpNum below MaxAdditionalJumpNum, so with both at 0 none is allowed.
		if(doneFirstJump && doneSecondJump
		   //QA要望
		   && mAdditionalJumpNum < MaxAdditionalJumpNum)
		{
			if(PlayerFSM.Instance.IsJumpFalling
			   || PlayerFSM.Instance.IsPoka
			   || PlayerFSM.Instance.IsBound)
			{
				PlayerFSM.Instance.SendFsmEvent("DO_JUMP_ADDITIONAL");
				return;
			}
		}

		if( doneFirstJump && !doneSecondJump )
		{
			if( PlayerFSM.Instance.IsJumpStart || PlayerFSM.Instance.IsJumpFalling ||
			   PlayerFSM.Instance.IsPoka ||
			   PlayerFSM.Instance.IsBound)
			{
				PlayerFSM.Instance.SendFsmEvent("DO_JUMP_SECOND");
				return;
			}
		}
		
		// Parsed as (!doneFirstJump && (IsRun || IsJumpFalling)) || IsResetTransform, so a fall
		// that began without a jump still allows the first jump.
		if( !doneFirstJump && (PlayerFSM.Instance.IsRun ||
		   PlayerFSM.Instance.IsJumpFalling) ||
		   PlayerFSM.Instance.IsResetTransform )
		{
			PlayerFSM.Instance.SendFsmEvent("DO_JUMP");
		}
	}
	
	public override void OnRun()
	{
		base.OnRun();

		// Run is not replayed over a Land animation that is still playing.
		if( !GetAnimationStateInfo().IsName("Land") )
			PlayAnimation("Run");
		Player.Instance.IsKinematic = false;
		EffectManager.Instance.CreateRunningEffect();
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
		
		mJumpStartX = GameManager.Instance.GetDistance();
		mJumpStartY = m_transform.position.y;
		
		float jump_power_add = GameSetting.Instance.GetEquipEffect(TransformType).GetValue(appEquipmentDB.EffectType.JumpPowerAdd);
		// For example, a JumpPowerAdd of 0.5 gives 1.5 times KUNGFU_CHOPPER_JUMP_POWER.
		float jump_power = GameDefines.Instance.KUNGFU_CHOPPER_JUMP_POWER * (jump_power_add + 1);
		
		PlayAnimation("First_Jump");
		Jump(jump_power);
		
		doneFirstJump = true;
		// Jumping ends the ground invincibility.
		m_Invincible = false;
		ReserveJumpFlg = true;
		ReserveJumpOffLater(0.5f);

		Player.Instance.StopRunSE();
		PlayJumpSE();
	}

	public override void OnRepeat_Jump_Start()
	{
		base.OnRepeat_Jump_Start ();

		// The base runs every frame; the loop check below runs only until isJumpLoop is set.
		if( isJumpLoop )
		{
			return;
		}

		float ray_height = GameDefines.Instance.KUNGFU_CHOPPER_JUMPLOOP_ANIMATION_HEIGHT;
		RaycastHit hit;
		bool judge = Physics.Raycast( m_transform.position, new Vector3( 0, -1, 0 ), out hit, ray_height );
		float height = Mathf.Abs( m_transform.position.y - mJumpStartY  );

		// The loop starts only when nothing is below within the configured height and the player
		// is more than 0.05 from the take-off height.
		if(!judge && height > 0.05f)
		{
			isJumpLoop=true;
			Debug.DrawLine( m_transform.position, hit.point, Color.red );

			Player.Instance.CurrentAnimator.SetBool( "JumpLoop", true );
			Player.Instance.ExecuteLater(0.05f, PlayerMotionController.Instance.OnStart_JumpLoop);
		}
	}
	
	public override void OnSecondJump()
	{
		base.OnSecondJump();
		
		float jump_power_add = GameSetting.Instance.GetEquipEffect(TransformType).GetValue(appEquipmentDB.EffectType.JumpPowerAdd);
		float jump_power = GameDefines.Instance.KUNGFU_CHOPPER_SECOND_JUMP_POWER * (jump_power_add + 1);
		
		doneSecondJump = true;
		m_Invincible = false;
		ReserveJumpFlg = true;
		ReserveJumpOffLater(0.5f);
		Player.Instance.CurrentAnimator.SetBool( "Land", false );
		Player.Instance.CurrentAnimator.SetBool( "Jump", false );
		Player.Instance.CurrentAnimator.SetBool( "Falling", false );
		PlayAnimation("Second_Jump");
		Jump(jump_power);

		PlayJumpSE();
	}

	//追加ジャンプ - kungfu
	public override void OnAdditionalJump()
	{
		base.OnAdditionalJump();

		float jump_power_add = GameSetting.Instance.GetEquipEffect(TransformType).GetValue(appEquipmentDB.EffectType.JumpPowerAdd);
		// Additional jumps use the second-jump power with the same equipment scaling.
		// doneSecondJump stays set, so each further press goes through the additional-jump branch.
		float jump_power = GameDefines.Instance.KUNGFU_CHOPPER_SECOND_JUMP_POWER * (jump_power_add + 1);
		
		m_Invincible = false;
		ReserveJumpFlg = true;
		ReserveJumpOffLater(0.5f);
		Player.Instance.CurrentAnimator.SetBool( "Land", false );
		Player.Instance.CurrentAnimator.SetBool( "Jump", false );
		Player.Instance.CurrentAnimator.SetBool( "Falling", false );
		PlayAnimation("Neutral");
		
		//アニメーションの途中でジャンプボタンを連打するとアニメーションが固まるため以下の対応を行う.
		GameManager.Instance.ExecuteLater( 0.01f, () =>
			{
				PlayAnimation("Second_Jump");
			});


		Jump(jump_power);
		
		PlayJumpSE();
	}

	public override void OnFalling()
	{
		base.OnFalling(); 

		m_Invincible = false;
		
		Player.Instance.CurrentAnimator.SetBool( "JumpLoop", false );
		Player.Instance.CurrentAnimator.SetBool( "Falling", true );

		Player.Instance.ExecuteLater(0.03f, PlayerMotionController.Instance.OnStart_Falling);
	}

	public override void OnRepeat_Falling()
	{
		base.OnRepeat_Falling();
		
		Vector3 pos = m_transform.position;
		pos.y += 0.1f;
		RaycastHit hit;
		float dist = GameDefines.Instance.NORMAL_CHOPPER_LAND_ANIMATION_HEIGHT;
		bool judge = Physics.Raycast( pos, new Vector3( 0, -1, 0 ), out hit, dist );
		
		if( !judge )
		{
			return;
		}
		
		// Drop colliders count as ground here as well.
		if( !hit.collider.IsGround() && !hit.collider.IsDrop() )
		{
			return;
		}

		float foot_dist = hit.point.y - m_transform.position.y;
		float move_length = m_rigidBody.velocity.y * sysTimerManager.DeltaTime;
		// When the ground would be passed this step, the velocity is trimmed to land exactly on
		// it. For example, foot_dist -0.2 with a 0.05 step gives -4. Every jump flag is then
		// reset, making the first jump available again.
		if( foot_dist > move_length )
		{
			Vector3 v = m_rigidBody.velocity;
			v.y = foot_dist / sysTimerManager.DeltaTime;
			m_rigidBody.velocity = v;
			ReserveJumpFlgOff();
			isJumpLoop = false;
			isWaitLand = false;
			doneFirstJump = false;
			doneSecondJump = false;
			
			AudioController.Play("se12");
			
			PlayerFSM.Instance.SendFsmEvent("DO_LAND");
		}

		if( isWaitLand )
		{
			return;
		}

		// The landing animation starts once per fall, and ground invincibility returns as soon as
		// ground is within range.
		isWaitLand = true;
		m_Invincible = true;

		Player.Instance.CurrentAnimator.SetBool( "JumpLoop", false );
		Player.Instance.CurrentAnimator.SetBool( "Falling", false );
		Player.Instance.CurrentAnimator.SetBool( "Land", true );

		Player.Instance.ExecuteLater(0.03f, PlayerMotionController.Instance.OnStart_Land);
	}
	
	public override void OnLand()
	{
		base.OnLand();

		m_Invincible = true;

		Player.Instance.CurrentAnimator.SetBool( "Land", false );
		
		JumpFlgReset();
		
		AudioController.Play("se12");
		
		// Ends the landing through FINISHED_LAND; no slide follows here.
		PlayerFSM.Instance.SendFsmEvent("FINISHED_LAND");
	}

	public override void OnDamaged()
	{
		base.OnDamaged();
		AudioController.Play("se28");
		m_rigidBody.AddForce( m_transform.forward * -0.5f, ForceMode.Impulse );
	}

	public override void OnPoka()
	{
		base.OnPoka();

		AudioController.Play("se29");
		
		mJumpStartX = GameManager.Instance.GetDistance();
		mJumpStartY = m_transform.position.y;
		float jump_power = GameDefines.Instance.POKA_JUMP_POWER;

		doneFirstJump = true;
		doneSecondJump = false;
		// A poka leaves one more jump: doneSecondJump is cleared, so the next press performs the
		// second jump.
		m_Invincible = false;
		ReserveJumpFlg = true;
		ReserveJumpOffLater(0.5f);
		Jump(jump_power);
	}

	public override void OnBound()
	{
		base.OnBound();

		mJumpStartX = GameManager.Instance.GetDistance();
		mJumpStartY = m_transform.position.y;
		// A bound uses a fixed power and, like a poka, leaves the second jump available.
		float jump_power = GameDefines.Instance.BOUND_JUMP_POWER;
		
		AudioController.Play("se33");
		
		PlayAnimation("Run");
		
		doneFirstJump = true;
		doneSecondJump = false;
		m_Invincible = false;
		ReserveJumpFlg = true;
		ReserveJumpOffLater(0.5f);

		Jump(jump_power);
	}

	//トランスフォーム終了
	public override void OnChangeTransform()
	{
		base.OnChangeTransform();

		// Ends item gravitation only when ItemGravitateLimitTime exceeds 1000; otherwise it keeps
		// running past the transformation.
		if( 1000 < Player.Instance.ItemGravitateLimitTime )
		{
			Player.Instance.EndItemGravitate();
		}
	}
	
	protected override void HitEnemyPoka( Collider col )
	{
		//エフェクト生成.
		EffectManager.Instance.CreateCollisionEnemyEffect( col.transform.position );

		col.EndamageForEnemy();
		
		// Unlike HitEnemy, the poka bounce is sent even while invincible.
		PlayerFSM.Instance.SendFsmEvent("DO_POKA");

	}

	protected override void HitEnemy( Collider col )
	{
		//エフェクト生成.
		EffectManager.Instance.CreateCollisionEnemyEffect( col.transform.position );
		
		//明らかに上にいないと吹き飛ばさない
		if( IsInvincible )
		{
			CameraController.Instance.Shake();
			
			col.GoAwayForEnemy();
			col.EndamageForEnemy();

		}
		else
		{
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

	public override void PlayJumpSE()
	{
		AudioController.Play("se15");
	}
	public override void PlayRunSE()
	{
		if (!PlayerFSM.Instance.IsRun) return;
		if(!AudioController.IsPlaying("se16"))AudioController.Play("se16");
	}

	protected override void DoIsObject( GameObject go )
	{
		// A grounded player, or one made invincible by the player, breaks the object without harm.
		if( IsInvincible )
		{
			go.Broken();
		}
		else
		{
			//pokaできるならDIE SENDEVENTを抜ける.
			if(DebugOption.Instance.pokapoka)
			{
				// Returning here also leaves the object unbroken.
				return;
			}
		
			PlayerFSM.Instance.SendFsmResetTransformEvent();
			if( !GameDefines.Instance.TRANSFORM_BACK )
			{
				PlayerFSM.Instance.SendFsmEvent("DO_DAMAGED");
			}
			go.Broken();
		}
	}
}
