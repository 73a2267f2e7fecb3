/*
 * Drives the always-invincible guard form of the player. Physics are run by hand: gravity is added
 * each fixed step, and PlayerFSM events are sent for the jump chain of first, second and
 * additional jumps, for bounds, falls and landings. Collision handlers from the base class are
 * overridden to push enemies away, break objects and bounce off gimmicks. A separate cannon mode
 * starts in OnCannotReset and then takes over OnUpdate through PreUpdate. It freezes the body,
 * schedules the shot effects, clears everything on screen and counts down m_CannonTime. When the
 * time runs out it resumes play and resets the transform.
 */
using UnityEngine;

public class appTransformGuard : appTransformBase
{
    /// <summary>
    /// Set by OnCannotReset and not cleared in this class; while true, PreUpdate swallows OnUpdate
    /// and the poka and bound hits are ignored.
    /// </summary>
    bool m_isChopperCannon;
    /// <summary>
    /// Ensures ChopperCannon runs once per cannon mode; game clear also sets it so that nothing
    /// fires.
    /// </summary>
    bool m_CannonFired;
    bool m_CannonEnd;

    /// <summary>
    /// Seconds left in cannon mode; Initialize loads it from GUARD_CHOPPER_SKILL_TIME and PreUpdate
    /// counts it down by the frame delta.
    /// </summary>
    float m_CannonTime = 1f;
    /// <summary>
    /// Cleared when cannon mode starts; OnPressScreen and OnRun return at once while it is false.
    /// </summary>
    bool m_CanMove = true;

    /// <summary>
    /// Static and shared by every instance; ChopperCannon schedules it five times, and each call
    /// plays a sound, shakes the camera and starts the white-out animation.
    /// </summary>
    static System.Action cannonShot = () =>
    {
        AudioController.Play("se56");
        CameraController.Instance.Shake();
        UIEffectManager.Instance.Start_WhiteoutAnimation();
    };

    public appTransformGuard()
        : base()
    {

    }

    public bool CannonEnd
    {
        get
        {
            return m_CannonEnd;
        }
    }

    /// <summary>
    /// Returns true here, so HitEnemy, HitEnemyLongAttack and DoIsObject take their invincible
    /// branches.
    /// </summary>
    protected override bool IsInvincible
    {
        get
        {
            return true;
        }
    }

    bool IsJumpFalling
    {
        get
        {
            return PlayerFSM.Instance.IsJumping;
        }
    }

    public override void Initialize(GameObject player)
    {
        base.Initialize(player);

        // Starts as non-resettable; PreUpdate sets canReset back to true only when cannon mode
        // ends or the game is cleared.
        this.canReset = false;
        m_type = Player.TransformType.GUARD;

        m_CannonTime = GameDefines.Instance.GUARD_CHOPPER_SKILL_TIME;

        // The body starts kinematic; OnRun turns kinematics off through
        // Player.Instance.IsKinematic.
        m_rigidBody.isKinematic = true;

        // The equipment effect value is truncated to an int, so a bonus of 1.9 gives one extra
        // jump.
        this.MaxAdditionalJumpNum = (int)GameSetting.Instance.GetEquipEffect(m_type).GetValue(appEquipmentDB.EffectType.JumpCountAdd);
    }

    public override void OnFixedUpdate()
    {
        base.OnFixedUpdate();

        // Gravity is applied manually as an acceleration, scaled by STAGE_GRAVITY, and is skipped
        // while bound.
        if (!this.isBound)
        {
            m_rigidBody.AddForce(Vector3.down * GameDefines.Instance.STAGE_GRAVITY, ForceMode.Acceleration);
        }

        // The warp zone has a floor at y = 0.01 that OnWarpZone enforces every fixed step.
        if (GameManager.Instance.isWarpZone)
        {
            OnWarpZone();
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        // While cannon mode is active, the fall-death check below is skipped.
        if (this.PreUpdate())
        {
            return;
        }

        // Falling under DIE_THRESHHOLD_POSITION_Y triggers the fall-down only once, because the
        // state checks stop it from repeating while a fall, death or transform is already in
        // progress.
        if (m_transform.localPosition.y < GameDefines.Instance.DIE_THRESHHOLD_POSITION_Y && !PlayerFSM.Instance.IsFallDown && !PlayerFSM.Instance.IsDie && !PlayerFSM.Instance.IsTransform && !PlayerFSM.Instance.IsResetTransform)
        {
            PlayerFSM.Instance.SendFsmEvent("DO_FALLDOWN");
            Player.Instance.ChopperEnd();
        }

    }

    public override void OnLateUpdate()
    {
        base.OnLateUpdate();

        // All of these states count as airborne for the switch to falling.
        bool is_jump = PlayerFSM.Instance.IsJumpStart ||
                PlayerFSM.Instance.IsJumpSecond ||
                PlayerFSM.Instance.IsJumpAdditional ||
                PlayerFSM.Instance.IsPoka ||
                PlayerFSM.Instance.IsJumpUnstay ||
                PlayerFSM.Instance.IsBound;

        if (is_jump)
        {
            // Once vertical velocity turns negative, the FSM moves to falling; the FirstDash state
            // is left alone.
            if (m_rigidBody.velocity.y < 0.0f && !PlayerFSM.Instance.IsState("FirstDash"))
            {
                PlayerFSM.Instance.SendFsmEvent("DO_FALLING");
            }
        }
    }

    public override void OnPressScreen()
    {
        // Cannon mode and the warp zone both ignore taps before the base handler runs.
        if (!m_CanMove)
        {
            return;
        }
        if (GameManager.Instance.isWarpZone)
        {
            return;
        }

        // The branches below are checked from the highest jump tier down. An additional jump needs
        // the first and second jumps done and mAdditionalJumpNum below MaxAdditionalJumpNum. A
        // second jump needs only the first done. A first jump is allowed while running, falling or
        // resetting the transform.
        base.OnPressScreen();

        //２段目以上。
        if (this.doneFirstJump && this.doneSecondJump && this.mAdditionalJumpNum < this.MaxAdditionalJumpNum &&
            (PlayerFSM.Instance.IsJumpFalling || PlayerFSM.Instance.IsPoka || PlayerFSM.Instance.IsBound))
        {
            PlayerFSM.Instance.SendFsmEvent("DO_JUMP_ADDITIONAL");
        }
        //２段目ジャンプ
        else if (this.doneFirstJump && !this.doneSecondJump &&
            (PlayerFSM.Instance.IsJumpStart || PlayerFSM.Instance.IsJumpFalling || PlayerFSM.Instance.IsPoka || PlayerFSM.Instance.IsBound))
        {
            PlayerFSM.Instance.SendFsmEvent("DO_JUMP_SECOND");
        }
        //１段目ジャンプ
        else if ((!doneFirstJump && (PlayerFSM.Instance.IsRun || PlayerFSM.Instance.IsJumpFalling)) || PlayerFSM.Instance.IsResetTransform)
        {
            PlayerFSM.Instance.SendFsmEvent("DO_JUMP");
        }
    }


    #region >---< newPlayer関連 >---<

    public override void OnRun()
    {
        if (!m_CanMove)
        {
            return;
        }

        base.OnRun();

        PlayAnimation("SmallBound");
        // Movement is handed back to physics here; Initialize and cannon mode leave the body
        // kinematic.
        Player.Instance.IsKinematic = false;

        // Reaching the run state mid-jump sends the FSM straight to falling instead of starting
        // the run sound.
        if (this.doneFirstJump)
        {
            PlayerFSM.Instance.SendFsmEvent("DO_FALLING");
        }
        else
        {
            PlayRunSE();
        }
    }

    /// <summary>
    /// 初めのジャンプ。
    /// </summary>
    public override void OnJump()
    {
        base.OnJump();

        // mJumpStartY is the reference height for OnRepeat_Jump_Start's 0.05 rise test.
        this.mJumpStartX = GameManager.Instance.GetDistance();
        this.mJumpStartY = m_transform.position.y;
        float additional_power = (float)GameSetting.Instance.GetEquipEffect(this.TransformType).GetValue(appEquipmentDB.EffectType.JumpPowerAdd);	// 装備によるジャンプボーナス
        // Worked example: with a JumpPowerAdd of 0.2, the jump power is KUNGFU_CHOPPER_JUMP_POWER
        // × 1.2; with no bonus it is the base value.
        float jump_power = GameDefines.Instance.KUNGFU_CHOPPER_JUMP_POWER * (additional_power + 1.0f);

        PlayAnimation("First_Jump");

        this.Jump(jump_power);



        this.doneFirstJump = true;
        // ReserveJumpFlg makes HitGround ignore contacts, so the take-off is not instantly turned
        // back into a landing.
        this.ReserveJumpFlg = true;
        this.ReserveJumpOffLater(0.5f);
        Player.Instance.StopRunSE();

        this.PlayJumpSE();
    }

    /// <summary>
    /// ジャンプ中。
    /// </summary>
    public override void OnRepeat_Jump_Start()
    {
        base.OnRepeat_Jump_Start();

        // The loop animation is entered once per jump; OnRepeat_Falling clears isJumpLoop on
        // landing.
        if (isJumpLoop)
        {
            return;
        }

        //ジャンプループレイの距離。
        float jump_dist = GameDefines.Instance.KUNGFU_CHOPPER_JUMPLOOP_ANIMATION_HEIGHT;
        RaycastHit hit;
        // The ray points straight down and reaches jump_dist. The loop starts only when no
        // collider lies within that range and the body has risen more than 0.05 from mJumpStartY.
        bool is_hit = Physics.Raycast(m_transform.position, new Vector3(0.0f, -1.0f, 0.0f), out hit, jump_dist);
        float now_height = Mathf.Abs(m_transform.position.y - mJumpStartY);
        if (!is_hit && now_height > 0.05f)
        {
            this.isJumpLoop = true;
            Debug.DrawLine(m_transform.position, hit.point, Color.red);
            Player.Instance.CurrentAnimator.SetBool("JumpLoop", true);
            Player.Instance.ExecuteLater(0.05f, PlayerMotionController.Instance.OnStart_JumpLoop);
        }
    }

    /// <summary>
    /// 2段目ジャンプ。
    /// </summary>
    public override void OnSecondJump()
    {
        base.OnSecondJump();

        float additional_power = (float)GameSetting.Instance.GetEquipEffect(this.TransformType).GetValue(appEquipmentDB.EffectType.JumpPowerAdd);	// 装備によるジャンプボーナス
        float jump_power = GameDefines.Instance.KUNGFU_CHOPPER_SECOND_JUMP_POWER * (additional_power + 1.0f);


        // The second jump is used up here. OnPoka, OnBound and a landing in OnRepeat_Falling
        // re-enable it.
        this.doneSecondJump = true;
        this.ReserveJumpFlg = true;
        this.ReserveJumpOffLater(0.5f);

        // These animator flags are cleared so that a leftover landing, jump or fall flag cannot
        // override the Second_Jump animation.
        Player.Instance.CurrentAnimator.SetBool("Land", false);
        Player.Instance.CurrentAnimator.SetBool("Jump", false);
        Player.Instance.CurrentAnimator.SetBool("Falling", false);

        PlayAnimation("Second_Jump");

        this.Jump(jump_power);

        this.PlayJumpSE();
    }

    /// <summary>
    /// 追加ジャンプ。
    /// </summary>
    public override void OnAdditionalJump()
    {
        base.OnAdditionalJump();
        float additional_power = (float)GameSetting.Instance.GetEquipEffect(this.TransformType).GetValue(appEquipmentDB.EffectType.JumpPowerAdd);	// 装備によるジャンプボーナス
        // Additional jumps reuse the second-jump power with the same equipment multiplier.
        float jump_power = GameDefines.Instance.KUNGFU_CHOPPER_SECOND_JUMP_POWER * (additional_power + 1.0f);

        this.ReserveJumpFlg = true;
        this.ReserveJumpOffLater(0.5f);

        Player.Instance.CurrentAnimator.SetBool("Land", false);
        Player.Instance.CurrentAnimator.SetBool("Jump", false);
        Player.Instance.CurrentAnimator.SetBool("Falling", false);

        // Neutral is played first and Second_Jump 0.01 s later. This restarts the second-jump
        // animation even when it is already the current one.
        PlayAnimation("Neutral");
        GameManager.Instance.ExecuteLater(0.01f, () =>
        {
            PlayAnimation("Second_Jump");
        });
        this.Jump(jump_power);


        this.PlayJumpSE();
    }

    /// <summary>
    /// 滞空モードへ移行する時に呼ばれるコールバック。
    /// </summary>
    public override void OnFalling()
    {
        base.OnFalling();

        Player.Instance.CurrentAnimator.SetBool("JumpLoop", false);
        // Clearing JumpLoop and setting Falling hands the animator from the loop to the fall; the
        // motion controller starts 0.03 s later.
        Player.Instance.CurrentAnimator.SetBool("Falling", true);
        Player.Instance.ExecuteLater(0.03f, PlayerMotionController.Instance.OnStart_Falling);
    }

    /// <summary>
    /// 着地モードへ移行。多少フライングぎみに移行する。
    /// </summary>
    public override void OnRepeat_Falling()
    {
        base.OnRepeat_Falling();

        Vector3 pos = m_transform.position;
        // The ray starts 0.1 above the body, so ground the body has slightly sunk into is still
        // found.
        pos.y += 0.1f;
        RaycastHit hit;
        float land_dist = GameDefines.Instance.NORMAL_CHOPPER_LAND_ANIMATION_HEIGHT;
        bool is_hit = Physics.Raycast(pos, new Vector3(0.0f, -1.0f, 0.0f), out hit, land_dist);
        if (!is_hit)
        {
            return;
        }

        // Only colliders marked as ground or drop count as a landing surface.
        if (!hit.collider.IsGround() && !hit.collider.IsDrop())
        {
            return;
        }

        // Both values are negative while falling. Worked example: ground 0.05 below gives force_y
        // = -0.05; a velocity of -10 with a 0.02 s step gives rigid_fall = -0.2. Since -0.05 >
        // -0.2, the ground would be passed this frame, so the velocity is set to -0.05 / 0.02 =
        // -2.5 and the body lands exactly on it.
        float force_y = hit.point.y - m_transform.position.y;
        float rigid_fall = m_rigidBody.velocity.y * sysTimerManager.DeltaTime;
        if (force_y > rigid_fall)
        {
            Vector3 vel = m_rigidBody.velocity;
            vel.y = force_y / sysTimerManager.DeltaTime;
            m_rigidBody.velocity = vel;

            // The landing resets the jump state: the reserve flag, the loop and wait flags, and
            // both jump tiers, so the next tap is a first jump again.
            this.ReserveJumpFlgOff();
            this.isJumpLoop = false;
            this.isWaitLand = false;

            this.doneFirstJump = false;
            this.doneSecondJump = false;

            AudioController.Play("se12");
            PlayerFSM.Instance.SendFsmEvent("DO_LAND");
        }

        // isWaitLand is set on the first frame in which ground is within land_dist.
        if (isWaitLand)
        {
            return;
        }

        this.isWaitLand = true;
    }

    /// <summary>
    /// 着地。
    /// </summary>
    public override void OnLand()
    {
        base.OnLand();

        this.JumpFlgReset();

        AudioController.Play("se12");
        PlayerFSM.Instance.SendFsmEvent("FINISHED_LAND");
    }

    /// <summary>
    /// ダメージを受けた。
    /// </summary>
    public override void OnDamaged()
    {
        base.OnDamaged();

        AudioController.Play("se28");
        // Damage knocks the body back with an impulse against its facing direction.
        m_rigidBody.AddForce(m_transform.forward * -0.5f, ForceMode.Impulse);
    }

    public override void OnPoka()
    {
        base.OnPoka();
        AudioController.Play("se29");

        this.mJumpStartX = GameManager.Instance.GetDistance();
        this.mJumpStartY = m_transform.position.y;

        float jump_power = GameDefines.Instance.POKA_JUMP_POWER;

        // A poka counts as a first jump, and the second jump becomes available again.
        this.doneFirstJump = true;
        this.doneSecondJump = false;
        this.ReserveJumpFlg = true;

        this.ReserveJumpOffLater(0.5f);

        this.Jump(jump_power);
    }

    /// <summary>
    /// バウンド。オブジェクト跳ね。
    /// </summary>
    public override void OnBound()
    {
        base.OnBound();

        this.mJumpStartX = GameManager.Instance.GetDistance();
        this.mJumpStartY = m_transform.position.y;

        float jump_power = GameDefines.Instance.BOUND_JUMP_POWER;

        PlayAnimation("OnGimmickBound");
        AudioController.Play("se33");

        this.doneFirstJump = true;
        // A bound counts as a first jump, and the second jump becomes available again.
        this.doneSecondJump = false;
        this.ReserveJumpFlg = true;

        this.ReserveJumpOffLater(0.5f);

        this.Jump(jump_power);
    }

    #endregion >---< newPlayer関連 >---<

    #region >---< 当たり判定 >---<

    public override void OnChangeTransform()
    {
        base.OnChangeTransform();
    }

    protected override void HitEnemyPoka(Collider col)
    {
        // Enemy poka hits are ignored during cannon mode.
        if (m_isChopperCannon)
        {
            return;
        }

        //敵ダメージエフェクト。
        EffectManager.Instance.CreateCollisionEnemyEffect(col.transform.position);
        col.EndamageForEnemy();
        PlayerFSM.Instance.SendFsmEvent("DO_POKA");
    }

    protected override void HitEnemy(Collider col)
    {
        EffectManager.Instance.CreateCollisionEnemyEffect(col.transform.position);
        AudioController.Play("se58");

        // Enemies hit are pushed away and damaged, with a camera shake.
        if (this.IsInvincible)
        {
            CameraController.Instance.Shake();
            col.GoAwayForEnemy();
            col.EndamageForEnemy();
        }
    }

    protected override void HitEnemyLongAttack(Collider col)
    {
        AudioController.Play("se58");
        AttackObject ao = col.transform.parent.GetComponent<AttackObject>();
        // When invincible or long-attack invincible, the attack object is sent back with Enqueue
        // instead of hurting the player.
        if (this.IsInvincible || Player.Instance.IsLongAttackInvincible)
        {
            ao.Enqueue();
            AudioController.Play("se28");
            CameraController.Instance.Shake();
            return;
        }
        else if (DebugOption.Instance.pokapoka)
        {
            return;
        }
    }


    protected override void HitBound(Collider col)
    {
        if (m_isChopperCannon)
        {
            return;
        }

        // The gimmick's own Animation plays even during first dash, but the bounce itself is
        // skipped then.
        Animation anim = col.GetComponent<Animation>();
        if (anim != null)
        {
            anim.Play();
        }

        if (Player.Instance.IsFirstDash)
        {
            return;
        }

        // The body is lifted 0.1 and stopped so that the bound jump starts from rest above the
        // surface. ReserveJumpFlg keeps HitGround from landing it first.
        Vector3 bound_pos = m_transform.position;
        bound_pos.y += 0.1f;
        m_transform.position = bound_pos;
        m_rigidBody.velocity = Vector3.zero;
        this.ReserveJumpFlg = true;

        PlayerFSM.Instance.SendFsmEvent("DO_BOUND");
    }
    protected override void HitGround(Collision col)
    {
        // Contacts are ignored while a jump is reserved.
        if (this.ReserveJumpFlg)
        {
            return;
        }

        // Only the first contact point is used; a point below position.y + 0.3 counts as floor.
        // The body snaps to that height, lands and hops again with DoSmallBound.
        if (col.contacts[0].point.y < m_transform.position.y + 0.3f)
        {
            Vector3 pos = m_transform.position;
            pos.y = col.contacts[0].point.y;
            m_transform.position = pos;
            m_rigidBody.velocity = Vector3.zero;
            PlayerFSM.Instance.SendFsmEvent("DO_LAND");
            this.DoSmallBound();
        }
        
    }

    #endregion >---< 当たり判定 >---<

    #region >---< トランスフォーム特殊物体関係 >---<
    #endregion >---< トランスフォーム特殊物体関係 >---<

    #region >---< SE再生関連 >---<

    public override void PlayJumpSE()
    {
        AudioController.Play("se11");
    }

    public override void PlayRunSE()
    {
    }

    #endregion >---< SE再生関連 >---<

    protected override void DoIsObject(GameObject go)
    {
        AudioController.Play("se58");
        if (this.IsInvincible)
        {
            go.Broken();
            return;
        }
        else if (DebugOption.Instance.pokapoka)
        {
            return;
        }

        // Outside the invincible and debug branches, hitting an object resets the transform.
        // DO_DAMAGED is also sent unless TRANSFORM_BACK is set, and the object is broken either
        // way.
        PlayerFSM.Instance.SendFsmResetTransformEvent();

        if (!GameDefines.Instance.TRANSFORM_BACK)
        {
            PlayerFSM.Instance.SendFsmEvent("DO_DAMAGED");
        }

        go.Broken();
    }

    protected override void OnCannotReset()
    {
        // Cannon mode is not entered during an item cut-in.
        if (GameManager.Instance.isItemCutin)
        {
            return;
        }

        if (!GameManager.Instance.isWarpZone)
        {
            GameManager.Instance.RequestState("transform");
        }

        // Cannon mode begins: input is locked and map scrolling stops; PreUpdate runs the rest.
        m_isChopperCannon = true;
        m_CanMove = false;
        MapManager.Instance.NotifyStopScroll();
    }

    private bool PreUpdate()
    {
        if (m_isChopperCannon)
        {
            if (m_CannonEnd == false)
            {
                // Game clear ends cannon mode at once and marks it fired, so no shots are
                // scheduled.
                if (GameManager.Instance.isGameClear)
                {
                    m_CannonEnd = true;
                    m_CannonFired = true;
                    canReset = true;
                    return true;
                }

                // The body is forced kinematic every frame while the countdown runs.
                m_rigidBody.isKinematic = true;

                if (m_CannonFired == false)
                {
                    ChopperCannon();
                    m_CannonFired = true;
                }

                //制限時間消費。
                m_CannonTime -= sysTimerManager.DeltaTime;

                //制限時間経過。
                if (m_CannonTime < 0)
                {
                    // When the time runs out, the game returns to the play state outside the warp
                    // zone. The body is freed and stopped, PIKAPIKA_SECONDS of invincibility are
                    // granted and the transform is reset.
                    if (!GameManager.Instance.isWarpZone)
                    {
                        GameManager.Instance.RequestState("play");
                    }
                    m_CannonEnd = true;
                    canReset = true;
                    m_rigidBody.isKinematic = false;
                    m_rigidBody.velocity = Vector3.zero;
                    OnRun();
                    Player.Instance.InvincibleTime = GameDefines.Instance.PIKAPIKA_SECONDS;
                    Player.Instance.OnResetTransform();
                }
            }
            // m_isChopperCannon is not cleared, so after the cannon ends this still returns true
            // and OnUpdate keeps skipping its fall check.
            return true;
        }

        return false;
    }

    private void ChopperCannon()
    {
        ///  包み専用大砲。 ///
        EffectManager.Instance.CreateChopperCannonEffect(m_CannonTime);
        PlayAnimation("ChopperCannon");

        // The two arrays are paired by index. Each cannonShot call runs at its matching delay,
        // from 0.4 s to 1.66 s after this call.
        System.Action[] funcs = 
        { 
            cannonShot,
            cannonShot,
            cannonShot, 
            cannonShot, 
            cannonShot, 
        };

        float[] times = 
        { 
            0.4f,
            0.8f,
            1.15f,
            1.3f,
            1.66f,
        };

        for (int i = 0; i < times.Length; i++)
        {
            GameManager.Instance.ExecuteLater(times[i], funcs[i]);
        }

        CannonFire();
    }

    private void CannonFire()
    {
        // Targets are looked up by name under 01_ActiveScrollable, every time the cannon fires.
        GameObject parent = GameObject.Find("01_ActiveScrollable").gameObject;

        Enemy[] enemys = parent.GetComponentsInChildren<Enemy>();
        AttackObject[] aos = parent.GetComponentsInChildren<AttackObject>();
        Camera cam = CameraController.Instance.camera;

        for (int i = 0; i < enemys.Length; i++)
        {
            Vector3 pos = enemys[i].transform.position;
            Vector3 view_pos = cam.WorldToViewportPoint(pos);

            // Only objects with viewport x and y both in the range 0 to 1, inclusive, are hit. An
            // enemy at x = 1.2 is off screen and skipped.
            if (view_pos.x < 0.0f || 1.0f < view_pos.x)
            {
                continue;
            }
            else if (view_pos.y < 0.0f || 1.0f < view_pos.y)
            {
                continue;
            }

            EffectManager.Instance.CreateCollisionEnemyEffect(pos);
            // GoAway_Skill runs only for living enemies, but DO_DAMAGED is sent to every on-screen
            // enemy.
            if (enemys[i].EnemyFSM.IsAlive)
            {
                enemys[i].GoAway_Skill();
            }
            enemys[i].SendFsmEvent("DO_DAMAGED");
        }

        for (int i = 0; i < aos.Length; i++)
        {
            Vector3 pos = aos[i].transform.position;
            Vector3 view_pos = cam.WorldToViewportPoint(pos);

            if (view_pos.x < 0.0f || 1.0f < view_pos.x)
            {
                continue;
            }
            else if (view_pos.y < 0.0f || 1.0f < view_pos.y)
            {
                continue;
            }

            EffectManager.Instance.CreateCollisionEnemyEffect(pos);
            // On-screen attack objects are removed through Enqueue.
            aos[i].Enqueue();
        }
    }

    private void DoSmallBound()
    {
        PlayAnimation("SmallBound");
        EffectManager.Instance.CreateRunningEffect();

        // This small hop, with a sound and a running effect, follows each floor contact in
        // HitGround and OnWarpZone.
        float jump_power = GameDefines.Instance.GUARD_CHOPPER_SMALL_JUMP_POWER;

        this.Jump(jump_power);

        AudioController.Play("se57");
    }

    private void OnWarpZone()
    {
        // Below y = 0.01, the body is moved to the origin at that height, so x and z also become
        // 0. It is then stopped and hops.
        if (m_transform.position.y < 0.01f)
        {
            AudioController.Play("se57");
            m_transform.position = new Vector3(0.0f, 0.01f, 0.0f);
            m_rigidBody.velocity = Vector3.zero;
            DoSmallBound();
        }
    }
}
