/*
 * Runs the player character by keeping a stack of transformation behaviours (appTransformBase
 * components added to this GameObject) and forwarding physics, touch, collision and animation
 * callbacks to whichever form is on top. Inisialize finds one model object per form in the scene
 * and attaches it under the player. CurrentModel, CurrentAnimator and CurrentMat return the first
 * active model in enum order, so only one model should be active at a time. OnReady rebuilds the
 * stack with a single appTransformBrain, OnTransform pushes a new form, and PopTransform,
 * ResetTransform and OnDie unwind it, copying data from each removed form into the one below.
 * Update counts down the invincibility, item and first-dash timers and flashes the active mesh
 * while invincible. Reset sets a flag that stops most callbacks and pins the body at the origin
 * until OnReady clears it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Monster;


/// <summary>
/// プレイヤーの制御(暫定)
/// </summary>
public class Player : BaseCharacter
{
		/// <summary>
		/// NORMAL through MONSTER number the seven forms from 0 to 6, so NUM, which follows them,
		/// equals 7. NULL sits below that range at -1.
		/// </summary>
		public enum TransformType
		{
				NULL = -1,
				NORMAL = 0,
				HEAVY,
				WALK,
				GUARD,
				HORN,
				KUNGFU,
				MONSTER,
				NUM,
		}

		/// <summary>
		/// Each field holds the model for one form, filled by FindModel. A field stays null when
		/// the scene has no object of that name, which is why most uses below check for null first.
		/// </summary>
		private GameObject cho000_NormalObj;
		private GameObject cho001_HeavyObj;
		private GameObject cho002_WalkObj;
		private GameObject cho003_GuardObj;
		private GameObject cho004_HornObj;
		private GameObject cho005_KungfuObj;
		private GameObject cho006_MonsterObj;
		/// <summary>
		/// Each field holds the first direct child of the matching model that carries a
		/// SkinnedMeshRenderer, as picked by GetMaterial. ResetColor and the flash in Update write
		/// that child's _Emission colour.
		/// </summary>
		private GameObject cho000_NormalMat;
		private GameObject cho001_HeavyMat;
		private GameObject cho002_WalkMat;
		private GameObject cho003_GuardMat;
		private GameObject cho004_HornMat;
		private GameObject cho005_KungfuMat;
		private GameObject cho006_MonsterMat;
		/// <summary>
		/// Phase of the invincibility flash. It advances 15 rad/s in Update and is set back to 0
		/// when a new flash starts. Since sin 0 = 0, each flash begins at the 0.6 grey midpoint.
		/// </summary>
		private float mat_theta = 0f;
		/// <summary>
		/// 自身の無敵化シミュレート用
		/// </summary>
		private float m_InvincibleTime = 0f;
		/// <summary>
		/// Chopperモデルのマテリアル切り替えを行う無敵化シミュ用
		/// </summary>
		public float InvincibleTime {
				get { return m_InvincibleTime; }
				// Any positive value also turns the flash flag on. Zero or a negative value leaves
				// the flag as it is; Update clears it once the timer is at or below 0.
				set {
						m_InvincibleTime = value;
						if (m_InvincibleTime > 0f) {
								mIsPikaPika = true;
						}
				}
		}

		/// <summary>
		/// 固定するかどうか
		/// これで固定するとコリジョンを無視しない
		/// </summary>
		public bool Fixed {
				// Reports only isKinematic, so the IsKinematic setter, which changes the rigidbody
				// alone, also changes what Fixed returns.
				get {
						return m_rigidbody.isKinematic;
				}

				// Switches the collider to a trigger and the rigidbody to kinematic together.
				// Physics then stops moving the body, and contacts arrive as trigger events rather
				// than collisions.
				set {
						if (value) {
								GetComponent<CapsuleCollider>().isTrigger = true;
								m_rigidbody.isKinematic = true;
						} else {
								GetComponent<CapsuleCollider>().isTrigger = false;
					m_rigidbody.isKinematic = false;
						}
				}
		}
		/// <summary>
		/// Cleared only by ChopperEnd. OnReady, DoContinue and a survivable fall in OnFalldown set
		/// it back to true.
		/// </summary>
		private bool m_IsAlive = true;
		public bool IsAlive { get { return m_IsAlive; } }
		/// <summary>
		/// 自身のTransformを参照できるように
		/// </summary>
		public Transform CachedTransform { get { return m_transform; } }
		/// <summary>
		/// Cached in Awake from the same GameObject.
		/// </summary>
		private CapsuleCollider m_CachedCollider;
		/// <summary>
		/// 自身のコリジョンを参照できるように
		/// </summary>
		public CapsuleCollider CachedCapseleCollider { get { return m_CachedCollider; } }
		/// <summary>
		/// シングルトン化
		/// </summary>
		private static Player mInsntance;
		/// <summary>
		/// シングルトン用プロパティ
		/// </summary>
		public static Player Instance {
				// Set in Awake. It is null before any Player has woken, and the most recent Awake
				// wins if several exist.
				get { return mInsntance; }
		}
		/// <summary>
		/// 次の変身先を記憶するための変数
		/// </summary>
		private TransformType mNextTransformType;
		/// <summary>
		/// OnTransform reads this value to choose which model to enable and which form component to
		/// add, so it has to be set before that callback runs.
		/// </summary>
		public TransformType NextTransformType {
				get { return mNextTransformType; }
				set { mNextTransformType = value; }
		}
		private Animator mAnimator;
		/// <value><c>true</c> if is long attack invincible; otherwise, <c>false</c>.</value>
		public bool IsLongAttackInvincible {
				// Looks up the equipment effect for the current form's type. Only a value above 0
				// counts; 0 or a negative value gives false, and so does an empty form stack.
				get {
						if (CurrentForm == null) {
								return false;
						}

						float _value = GameSetting.Instance.GetEquipEffect(CurrentForm.TransformType).GetValue(appEquipmentDB.EffectType.LongAttackInvincible);
						if (_value > 0f) {
								return true;
						}

						return false;
				}
		}

		public Animator CurrentAnimator {
				get {
						// Tests the models in enum order and returns the animator of the first
						// active one. It returns null when none is active, for example inside
						// OnTransform after all models are hidden and before the new one is
						// enabled.
						if (cho000_NormalObj != null && cho000_NormalObj.activeSelf) {
								return mCho000_NormalAnimator;
						} else if (cho001_HeavyObj != null && cho001_HeavyObj.activeSelf) {
								return mCho001_HeavyAnimator;
						} else if (cho002_WalkObj != null && cho002_WalkObj.activeSelf) {
								return mCho002_WalkAnimator;
						} else if (cho003_GuardObj != null && cho003_GuardObj.activeSelf) {
								return mCho003_GuardAnimator;
						} else if (cho004_HornObj != null && cho004_HornObj.activeSelf) {
								return mCho004_HornAnimator;
						} else if (cho005_KungfuObj != null && cho005_KungfuObj.activeSelf) {
								return mCho005_KungfuAnimator;
						} else if (cho006_MonsterObj != null && cho006_MonsterObj.activeSelf) {
								return mCho006_MonsterAnimator;
						}

						return null;
				}
		}

		public GameObject CurrentModel {
				get {
						// Uses the same order as CurrentAnimator, so the two always refer to the
						// same model.
						if (cho000_NormalObj != null && cho000_NormalObj.activeSelf) {
								return cho000_NormalObj;
						} else if (cho001_HeavyObj != null && cho001_HeavyObj.activeSelf) {
								return cho001_HeavyObj;
						} else if (cho002_WalkObj != null && cho002_WalkObj.activeSelf) {
								return cho002_WalkObj;
						} else if (cho003_GuardObj != null && cho003_GuardObj.activeSelf) {
								return cho003_GuardObj;
						} else if (cho004_HornObj != null && cho004_HornObj.activeSelf) {
								return cho004_HornObj;
						} else if (cho005_KungfuObj != null && cho005_KungfuObj.activeSelf) {
								return cho005_KungfuObj;
						} else if (cho006_MonsterObj != null && cho006_MonsterObj.activeSelf) {
								return cho006_MonsterObj;
						}

						return null;
				}
		}

		public GameObject CurrentMat {
				get {
						// Decides by which model object is active, but returns the mesh child
						// cached for that model, not the model itself.
						if (cho000_NormalObj != null && cho000_NormalObj.activeSelf) {
								return cho000_NormalMat;
						} else if (cho001_HeavyObj != null && cho001_HeavyObj.activeSelf) {
								return cho001_HeavyMat;
						} else if (cho002_WalkObj != null && cho002_WalkObj.activeSelf) {
								return cho002_WalkMat;
						} else if (cho003_GuardObj != null && cho003_GuardObj.activeSelf) {
								return cho003_GuardMat;
						} else if (cho004_HornObj != null && cho004_HornObj.activeSelf) {
								return cho004_HornMat;
						} else if (cho005_KungfuObj != null && cho005_KungfuObj.activeSelf) {
								return cho005_KungfuMat;
						} else if (cho006_MonsterObj != null && cho006_MonsterObj.activeSelf) {
								return cho006_MonsterMat;
						}

						return null;
				}
		}

		/// <summary>
		/// Animators taken from each model in ChopperModelInitialize. An animator stays null when
		/// its model was not found.
		/// </summary>
		private Animator mCho000_NormalAnimator;
		private Animator mCho001_HeavyAnimator;
		private Animator mCho002_WalkAnimator;
		private Animator mCho003_GuardAnimator;
		private Animator mCho004_HornAnimator;
		private Animator mCho005_KungfuAnimator;
		private Animator mCho006_MonsterAnimator;
		/// <summary>
		/// The appColliderParam of the current model. It is fetched again after each change of form
		/// in OnReady, OnTransform and OnResetTransform. LateUpdate calls its Ctrl each frame
		/// except during a transform.
		/// </summary>
		private appColliderParam mColliderParam;

		public GameObject aerialGO;
		/// <summary>
		/// Flash-and-invincible flag, counted by IsInvincible separately from the timer. Update
		/// turns it off whenever m_InvincibleTime is at or below 0.
		/// </summary>
		private bool mIsPikaPika = false;

		public int stayingBlockCount = 0;

		private Rigidbody m_rigidbody;
		public Vector3 tmpVelocity = Vector3.zero;
		public Vector3 tmpPrevPos = Vector3.zero;
		/// <summary>
		/// 開始時点では落ちた回数はゼロ
		/// </summary>
		private int m_FallingNum;
		/// <summary>
		/// 初回だけ耐久上昇が発生するように
		/// </summary>
		private int m_BarrierCnt;
	
		/// <summary>
		/// OnPress writes these touch flags and _TouchCtrl reads them once per Update. A
		/// mTouchCount of 0 marks the first frame of a press.
		/// </summary>
		private bool mBeginFlg = false;
		private bool mEndFlg = false;
		private int  mTouchCount = 0;

		// アイテムのスコープ制御
		private bool m_IsItemScope = false;
		/// <summary>
		/// The item-scope timer counts up from 0 while m_IsItemScope is set, and the effect ends
		/// when it reaches the limit.
		/// </summary>
		private float m_ItemScopeTime = 0f;
		private float m_ItemScopeLimit = 0f;

		// アイテムのグラビデイト制御
		private bool m_IsItemGravitate = false;
		/// <summary>
		/// The gravitate timer counts up the same way. The distance is only stored here and passed
		/// on through ItemGravitateDist.
		/// </summary>
		private float m_ItemGravitateTime = 0f;
		private float m_ItemGravitateDist = 0f;
		private float m_ItemGravitateLimit = 0f;

		// 最初のダッシュ
		private bool m_IsFirstDash = false;
		/// <summary>
		/// The first-dash timer counts up to its limit, but pauses while in a warp zone (see
		/// UpdateFirstDash).
		/// </summary>
		private float m_FirstDashTime = 0f;
		private float m_FirstDashLimit = 0f;

		// FixedUpdateのときに点滅が止まっている問題を誤魔化すために
		// FixedUpdateで落下していた場合を除外するためのフラグ
		public bool tmpFixed = false;
		//変身した回数
		private int mTransComboNum = 0;
		/// <summary>
		/// The bottom entry is the appTransformBrain pushed in OnReady, and OnTransform pushes
		/// forms on top of it. PopTransform, ResetTransform and OnDie stop at one entry. Popped
		/// forms are destroyed as components.
		/// </summary>
		private Stack<appTransformBase> mFormStack = new Stack<appTransformBase>();
		public appTransformBase CurrentForm {
				get {
						if (mFormStack.Count == 0) {
								return null;
						}
						return mFormStack.Peek();
				}
		}
		/// <summary>
		/// Initialize runs before the push, so CurrentForm still returns the previous form while
		/// the new one initializes.
		/// </summary>
		public void PushFormStack(appTransformBase form) {
				form.Initialize(this.gameObject);
				mFormStack.Push(form);
		}
		/// <summary>
		/// Stack&lt;T&gt;.Pop throws InvalidOperationException on an empty stack, so callers check
		/// Count first.
		/// </summary>
		public appTransformBase PopFormStack() {
				return mFormStack.Pop();
		}
		public int TransformComboNum {
				get { return mTransComboNum; }
		}
		/// <summary>
		/// With the debug option on, this is true no matter what. Otherwise any one of the flash
		/// flag, an active first dash, or a positive timer is enough.
		/// </summary>
		public bool IsInvincible {
				get {
						if (DebugOption.Instance.alwaysInvincible) {
								return true;
						}
						return mIsPikaPika || m_IsFirstDash || m_InvincibleTime > 0f;
				}
		}
		/// <summary>
		/// True while at least one barrier charge is left.
		/// </summary>
		public bool IsBarrier {
				get {
						return m_BarrierCnt > 0;
				}
		}
		public bool IsNormal {
				get {
						if (cho000_NormalObj == null) {
								return false;
						}
						return cho000_NormalObj.activeSelf;
				}
		}
		/// <summary>
		/// The getter returns false whenever the horn model is missing, whatever the rigidbody
		/// says. The setter writes isKinematic directly and leaves the collider's trigger state
		/// alone, unlike Fixed.
		/// </summary>
		public bool IsKinematic {
				get {
						if (cho004_HornObj == null) {
								return false;
						}
						return m_rigidbody.isKinematic;
				}
				set {
						m_rigidbody.isKinematic = value;
				}
		}
		/// <summary>
		/// モーション用のブーリアンだと思う
		/// 現在の状態を知ることが可能
		/// </summary>
		/// <returns><c>true</c>, if current animation tag was ised, <c>false</c> otherwise.</returns>
		/// <param name="tagName">Tag name.</param>
		public bool IsCurrentAnimationTag(string tagName)
		{
				// Checks layer 0 of the active model's animator.
				return CurrentAnimator.GetCurrentAnimatorStateInfo(0).IsTag(tagName);
		}
		/// <summary>
		/// 落ちるか死ぬかどうか
		/// </summary>
		/// <value><c>true</c> if will die; otherwise, <c>false</c>.</value>
		public bool WillDie {
			// True while the state machine is in either its falling or its damaged state.
			get { return PlayerFSM.Instance.IsFallDown || PlayerFSM.Instance.IsDamaged; }
		}

		public bool IsItemScope {
			get { return m_IsItemScope; }
		}

		public float ItemScopeTime {
			get { return m_ItemScopeTime; }
		}

		public float ItemScopeLimitTime {
			get { return m_ItemScopeLimit; }
		}

		public bool IsItemGravitate {
			get { return m_IsItemGravitate; }
		}

		/// <summary>
		/// Only limits above 1000 s count. For example, AddItemGravitate(9999f, d) makes this true,
		/// while a limit of 10f leaves it false.
		/// </summary>
		public bool IsItemTransGravitate {
			get {return ItemGravitateLimitTime > 1000f; }
		}

		public float ItemGravitateDist {
			get { return m_ItemGravitateDist; }
		}

		public float ItemGravitateTime {
			get { return m_ItemGravitateTime; }
		}

		public float ItemGravitateLimitTime {
			get { return m_ItemGravitateLimit; }
		}

		public bool IsFirstDash {
			get { return m_IsFirstDash; }
		}

		/// <summary>
		/// Setting UICamera.fallThrough makes NGUI send input that hits no widget to this object.
		/// That is how screen touches reach OnPress.
		/// </summary>
		protected override void Awake()
		{
				base.Awake();

				mInsntance = this;
				m_rigidbody = GetComponent<Rigidbody>();

				UICamera.fallThrough = gameObject;
				m_CachedCollider = GetComponent<CapsuleCollider>();
		}

		/// <summary>
		/// 一回目のスタートのみで呼ばれます
		/// コンティニュー、２回目以降のスタートでは呼ばれません
		/// </summary>
		public void Inisialize()
		{
				// The models must be found and cached before the RESET event drives the state
				// machine, because later callbacks depend on CurrentAnimator and CurrentMat.
				ChopperModelInitialize();

				PlayerFSM.Instance.SendFsmEvent("RESET");
		}

		/// <summary>
		/// コンティニュー受諾時の処理
		/// </summary>
		public void DoContinue()
		{
				// The current form's OnContinue runs only when a form exists.
				m_IsAlive = true;
				if (mFormStack.Count > 0) {
						CurrentForm.OnContinue();
				}
		}


		/// <summary>
		/// Runs only when no reset is pending, the models exist, a form exists and the body is not
		/// kinematic. This keeps forms from moving the body during a transform or after a goal.
		/// </summary>
		void FixedUpdate()
		{
				if (m_Reset) {
						return;
				}

				if (cho000_NormalObj == null) {
						return;
				}

				if (mFormStack.Count == 0) {
						return;
				}

				if (Player.Instance.rigidbody.isKinematic) {
					return;
				}

				CurrentForm.OnFixedUpdate();

				Vector3 _pos = m_transform.position;

				// Puts a floor 0.1 below the death threshold. For example, with a threshold of -5,
				// a body at y = -7 is set to -5.1 and its velocity is zeroed, so it cannot fall
				// any further.
				if (_pos.y < GameDefines.Instance.DIE_THRESHHOLD_POSITION_Y - 0.1f) {
						_pos.y = GameDefines.Instance.DIE_THRESHHOLD_POSITION_Y - 0.1f;
						m_rigidbody.velocity = Vector3.zero;
				}

				m_transform.position = _pos;
		}


		/// <summary>
		/// Order matters here: timers first, then the flash, then touch, then the form's update,
		/// then the debug override and the barrier effect.
		/// </summary>
		void Update()
		{
						
				if (cho000_NormalObj == null) {
						return;
				}
				// スタート時の初期化終わりにポーズ時にスクリーンショットモードを遷移したり、不具合カキカキ君から戻った場合はリセットしないといけない。
				// その際にリセットの処理が1フレーム遅り、atReady中で実行しても足りないので、ここでリセット処理を行う。
				if (m_Reset) {
						// While a reset is pending, this pins the body at the origin on every
						// frame. It also sends RESET on each frame until the state machine reports
						// ready.
						m_rigidbody.isKinematic = true;
						m_rigidbody.position = Vector3.zero;
						ResetColor();
						if (!PlayerFSM.Instance.IsReady) {
								PlayerFSM.Instance.SendFsmEvent("RESET");
						}
						return;
				}

				// Stops the rigidbody from sleeping, so a body at rest still gets collision and
				// trigger callbacks.
				m_rigidbody.WakeUp();

				// The timers advance only in the play state. The invincibility timer can go below
				// 0 here; the next step clamps it.
				if (GameManager.Instance.isPlay)
				{
						m_InvincibleTime -= sysTimerManager.DeltaTime;

						UpdateItemGravitate();
						UpdateItemScope();
						UpdateFirstDash();
				}
				// 無敵時間の終わり
				if (m_InvincibleTime <= 0f) {
						m_InvincibleTime = 0f;

						mIsPikaPika = false;
				}

				#region Material切り替えを行っており onRenderなどで切り替えるかもしれない

				// The emission is grey 0.6 ± 0.4·sin(theta), so it swings between 0.2 and 1.0. At
				// 15 rad/s one cycle takes about 2π/15 ≈ 0.42 s.
				if (mIsPikaPika) {
						mat_theta += sysTimerManager.DeltaTime * 15f;

						Color _color = new Color(0.6f, 0.6f, 0.6f, 0f);
						_color.r += Mathf.Sin(mat_theta) * 0.4f;
						_color.g += Mathf.Sin(mat_theta) * 0.4f;
						_color.b += Mathf.Sin(mat_theta) * 0.4f;
						CurrentMat.renderer.material.SetColor("_Emission", _color);
				} else {
						// Restores the resting emission on every frame that is not flashing.
						ResetColor();
				}

				#endregion
				// Touch is handled before the form's OnUpdate, so press events and the form's
				// update run in the same frame.
				_TouchCtrl();
				if (!GameManager.Instance.isContinue) {
						CurrentForm.OnUpdate();
				}

				// Keeps invincibility topped up on every frame while the debug option is on.
				if (DebugOption.Instance.alwaysInvincible) {
						mIsPikaPika = true;
						m_InvincibleTime = 1f;
				}

				BarrierUpdate();
		}

		/// <summary>
		/// The collider is resized except during a transform. The form's late update is skipped
		/// while the body is Fixed.
		/// </summary>
		void LateUpdate()
		{
				if (m_Reset) {
						return;
				}
				if (cho000_NormalObj == null) {
						return;
				}

				if (CurrentForm == null) {
						return;
				}

				if (!PlayerFSM.Instance.IsTransform) {
						ReflectCapsuleColliderParam();
				}

				if (Fixed) {
						return;
				}

				if (!GameManager.Instance.isContinue) {
						CurrentForm.OnLateUpdate();
				}
		}

		/// <summary>
		/// NGUI calls this with true on press and false on release. A new press resets the hold
		/// count so that _TouchCtrl treats it as a fresh tap.
		/// </summary>
		public void OnPress(bool touchflg)
		{
				if (m_Reset) {
						return;
				}

				if (touchflg) {
						mBeginFlg 	= true;
						mEndFlg 	= false;
						mTouchCount = 0;
				} else {
						mBeginFlg 	= false;
						mEndFlg 	= true;
				}
		}

		/// <summary>
		/// The first frame of a press calls OnPressScreen, and later frames call OnHoldScreen. A
		/// release calls OnPressScreenEnd once. The tutorial gate returns before the count goes up,
		/// so a blocked tap is tried again as a new press on each frame until jumping is allowed.
		/// </summary>
		private void _TouchCtrl()
		{
				if (GameManager.Instance.isGameOver || GameManager.Instance.isGameClear) {
						return;
				}
				if (!Player.Instance.IsAlive) {
						return;
				}
				if (mBeginFlg) {
						if (mTouchCount == 0) {
								// タッチ開始
								if (Common.Instance.IsTutorial()) {
										if (!TutorialManager.Instance.ChopperCanJump) {
												return;
										}
								}
								CurrentForm.OnPressScreen();
						} else {
								// ホールド中
								CurrentForm.OnHoldScreen();
						}
					
						mTouchCount++;
				} else if (mEndFlg) {
						CurrentForm.OnPressScreenEnd();
						mEndFlg = false;
				}
		}
	
		/// <summary>
		/// Ver 1.2.0の「撤退できませんバグ」対応のためにY座標だけ固定をやめました
		/// </summary>
		public void RigidBodyFreezeExceptPositionY()
		{
				// Freezes X, Z and rotation, leaving only vertical movement free.
				m_rigidbody.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotation;
		}

		/// <summary>
		/// Freezes all position and rotation axes. FirstDashMove uses this while it places the body
		/// by hand.
		/// </summary>
		public void RigidBodyFreezeAll()
		{
				m_rigidbody.constraints = RigidbodyConstraints.FreezeAll;
		}

		/// <summary>
		/// Freezes X and rotation, leaving Y and Z free. Used when the player is damaged.
		/// </summary>
		public void RigidBodyFreezeExceptPositionYAndZ()
		{
				m_rigidbody.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezeRotation;
		}

		#region アイテム取得記録

		/// <summary>
		/// Pickups are ignored while resetting, with no form, while dying or dead, and during a
		/// transform. Otherwise the pickup effect is spawned at the item's position before the item
		/// is told it was gained.
		/// </summary>
		public void OnItemGet(Item value)
		{
				if (m_Reset) {
						return;
				}

				if (mFormStack.Count == 0) {
						return;
				}

				if (WillDie || PlayerFSM.Instance.IsDie) {
						return;
				}
				if (PlayerFSM.Instance.IsTransform) {
						return;
				}

				// 取得エフェクトの追加
				EffectManager.Instance.CreateGainItemEffect(value.transform.position);
				value.Gained();
		}
		#endregion

		/// <summary>
		/// Both contact handlers forward to the top form. They do nothing while resetting or when
		/// the stack is empty.
		/// </summary>
		void OnTriggerEnter(Collider collider)
		{
				if (m_Reset) {
						return;
				}
				if (mFormStack.Count == 0) {
						return;
				}
				CurrentForm.OnTrigEnter(collider);
		}

		void OnCollisionEnter(Collision collision)
		{
				if (m_Reset) {
						return;
				}
				if (mFormStack.Count == 0) {
						return;
				}
				CurrentForm.OnCollEnter(collision);
		}

		#region Animation 通知受け取り

		/// <summary>
		/// Puts the player back in its starting state. EndFirstDash can grant invincibility during
		/// play, so the timer and flag are cleared after it to undo that.
		/// </summary>
		private void OnReady()
		{
				m_IsAlive = true;
				m_FallingNum = 0;
				// The barrier count comes from the NORMAL form's equipment effect and is cut to an
				// int. m_BarrierCnt is lowered by BarrierDamage and zeroed by a fatal fall.
				m_BarrierCnt = (int)GameSetting.Instance.GetEquipEffect(TransformType.NORMAL).GetValue(appEquipmentDB.EffectType.BarrierCount);

				mTransComboNum = 0;

				EndItemGravitate();
				EndItemScope();
				EndFirstDash();

				m_InvincibleTime = 0f;
				StopRunSE();

				StopAllCoroutines();

				mIsPikaPika = false;

				aerialGO.SetActive(false);

				// The normal model has to be active before the animator and collider lookups
				// below, which pick the active model.
				if (cho000_NormalObj != null) cho000_NormalObj.SetActive(true);
				if (cho001_HeavyObj != null) cho001_HeavyObj.SetActive(false);
				if (cho002_WalkObj != null) cho002_WalkObj.SetActive(false);
				if (cho003_GuardObj != null) cho003_GuardObj.SetActive(false);
				if (cho004_HornObj != null) cho004_HornObj.SetActive(false);
				if (cho005_KungfuObj != null) cho005_KungfuObj.SetActive(false);
				if (cho006_MonsterObj != null) cho006_MonsterObj.SetActive(false);
				// Ver1.5.0 CCバグ対応するときに戻した
				// このままだと撤退でバグる
				// Ver1.3.4までは「ただ止まっている」余命0秒バグがあった模様
				// Ver1.5.0でも「死んで終了」の余命0秒バグのほうが問題が大きい為、原典のままに戻した。
				RigidBodyFreezeExceptPositionY();

				m_transform.localPosition = Vector3.zero;

			
				// Both branches play the start clip; the reset branch also sets the animation
				// speed back to 1.
				if(m_Reset){
						CurrentAnimator.speed = 1f;
						Player.Instance.CurrentAnimator.Play("cho_000_start_00");
				}else{
						Player.Instance.CurrentAnimator.Play("cho_000_start_00");
				}

				m_Reset = false;

				IsKinematic = true;
				GetComponent<CapsuleCollider>().isTrigger = false;

				// Destroys every form, the old brain included, and starts a fresh
				// appTransformBrain as the only entry. PushFormStack initializes it.
				while (mFormStack.Count > 0) {
						appTransformBase _form = PopFormStack();
						Destroy(_form);
				}
				appTransformBrain _brain = this.gameObject.AddComponent<appTransformBrain>();
				PushFormStack(_brain);

				if (CurrentModel != null) {
						mColliderParam = CurrentModel.GetComponent<appColliderParam>();
						mColliderParam.SetCollider(GetComponent<CapsuleCollider>());
						mColliderParam.On();
				}

				ResetColor();

				EffectManager.Instance.DestroyAllChopperEffects();
		}

		/// <summary>
		/// Ignored while the result screen is shown. Otherwise it frees Z as well as Y before the
		/// form runs its damage handling.
		/// </summary>
		private void OnDamaged()
		{
				if (GameManager.Instance.isResult) {
						// リザルト画面遷移中は倒れされたくない
						return;
				}
				RigidBodyFreezeExceptPositionYAndZ();

				AudioController.Play("se28");

				CurrentForm.OnDamaged();
		}

		/// <summary>
		/// In the tutorial, hovering is refused and its sound stopped while jumping is locked or
		/// once the playable part has ended. It is also skipped while the body is kinematic.
		/// </summary>
		private void OnHovering()
		{
			if (Common.Instance.IsTutorial()) {
					if (!TutorialManager.Instance.ChopperCanJump || TutorialManager.Instance.PlayableTutorialEnd) {
							AudioController.Stop("se51");
							return;
					}
			}

			if (Player.Instance.rigidbody.isKinematic) {
				return;
			}

				CurrentForm.OnHovering();
		}

		private void OnHoveringFinish()
		{
			if (Player.Instance.rigidbody.isKinematic) {
				return;
			}

				CurrentForm.OnHoveringFinish();
		}

		private void OnFalling()
		{
				CurrentForm.OnFalling();
		}

		/// <summary>
		/// Set by Reset and cleared only in OnReady. Until then, Update holds the body at the
		/// origin and most callbacks return early.
		/// </summary>
		private bool m_Reset = false;
		public void Reset()
		{
				m_Reset = true;
		}
		void OnEnable()
		{
		}

		/// <summary>
		/// The repeat callbacks below do nothing while the body is kinematic, as it is during a
		/// transform.
		/// </summary>
		private void OnRepeat_Falling()
		{
			if (Player.Instance.rigidbody.isKinematic) {
				return;
			}

				CurrentForm.OnRepeat_Falling();
		}

		private void OnRepeat_Sliding()
		{
			if (Player.Instance.rigidbody.isKinematic) {
				return;
			}

				CurrentForm.OnRepeat_Sliding();
		}
		private void OnRepeat_Jump_Start()
		{
			if (Player.Instance.rigidbody.isKinematic) {
				return;
			}

				CurrentForm.OnRepeat_Jump_Start();
		}
		private void OnSliding()
		{
				CurrentForm.OnSlidingStart();
		}
		private void OnSlidingEnd()
		{
				CurrentForm.OnSlidingEnd();
		}
		/// <summary>
		/// Holds the body still, hides every model, and tells the outgoing form. It then enables
		/// the new model and adds its component, and the new form copies data from the old top
		/// before it is pushed. The freeze ends through the 2.5 s callback below.
		/// </summary>
		private void OnTransform()
		{
				Fixed = true;
				StopRunSE();
				EffectManager.Instance.CreateTransformEffect();
				AudioController.Play("se13");
				if (cho000_NormalObj != null) cho000_NormalObj.SetActive(false);
				if (cho001_HeavyObj != null) cho001_HeavyObj.SetActive(false);
				if (cho002_WalkObj != null) cho002_WalkObj.SetActive(false);
				if (cho003_GuardObj != null) cho003_GuardObj.SetActive(false);
				if (cho004_HornObj != null) cho004_HornObj.SetActive(false);
				if (cho005_KungfuObj != null) cho005_KungfuObj.SetActive(false);
				if (cho006_MonsterObj != null) cho006_MonsterObj.SetActive(false);

				CurrentForm.OnChangeTransform();
				appTransformBase _form = null;
				// NORMAL has no case here, because a transform only leads to one of the six other
				// forms.
				switch (mNextTransformType) {
						case TransformType.HEAVY:
								cho001_HeavyObj.SetActive(true);
								_form = this.gameObject.AddComponent<appTransformHeavy>();
								break;
						case TransformType.WALK:
								cho002_WalkObj.SetActive(true);
								_form = this.gameObject.AddComponent<appTransformWalk>();
								break;
						case TransformType.GUARD:
								cho003_GuardObj.SetActive(true);
								_form = this.gameObject.AddComponent<appTransformGuard>();
								break;
						case TransformType.HORN:
								cho004_HornObj.SetActive(true);
								_form = this.gameObject.AddComponent<appTransformHorn>();
								break;
						case TransformType.KUNGFU:
								cho005_KungfuObj.SetActive(true);
								_form = this.gameObject.AddComponent<appTransformKungfu>();
								break;
						case TransformType.MONSTER:
								cho006_MonsterObj.SetActive(true);
								_form = this.gameObject.AddComponent<appTransformMonster>();
								break;
				}
				// The combo count goes up once per transform, and only when combos are enabled.
				if (GameDefines.Instance.USE_TRANSFORM_COMBO) {
						mTransComboNum++;
				}

				// The old form's jump flags are reset for MONSTER before CopyChopperData, so the
				// new form starts with them cleared.
				if (NextTransformType == TransformType.MONSTER) {
						CurrentForm.JumpFlgReset();
				}

				// The data must be copied while the old form is still CurrentForm, which is why
				// this comes before the push.
				_form.CopyChopperData(CurrentForm);
				PushFormStack(_form);

				// CurrentModel is now the model enabled by the switch, so the collider settings
				// follow the new form.
				if (CurrentModel != null) {
						mColliderParam = CurrentModel.GetComponent<appColliderParam>();
						mColliderParam.SetCollider(GetComponent<CapsuleCollider>());
						mColliderParam.On();
				}
				if (CurrentAnimator != null) {
						CurrentAnimator.speed = 1f;
						CurrentAnimator.Play("Transform");
				}
				ResetColor();
				GameManager.Instance.ExecuteLater(GameDefines.Instance.TRANSFORM_DON_SE_DELAY, () =>
				{
						AudioController.Play("se41");
				});
				DistanceLabel.Instance.InvisualizeBonus();
				DistanceLabel.Instance.SetCombo();
				DistanceLabel.Instance.VisualizeCombo();

				// After 2.5 s the body is released, the state machine and game state return to
				// play, and the main invincibility window of PIKAPIKA_SECONDS begins.
				GameManager.Instance.ExecuteLater(2.5f, () => {
						Fixed = false;
						PlayerFSM.Instance.SendFsmEvent("FINISHED_TRANSFORM_EFFECT");
						GameManager.Instance.RequestState("play");
						m_InvincibleTime = GameDefines.Instance.PIKAPIKA_SECONDS;
						mIsPikaPika = true;
				
						DistanceLabel.Instance.SetBonus();
						DistanceLabel.Instance.VisualizeBonus();
				});

				// With the timer at 0, Update's end-of-invincibility check clears this flag on its
				// next full pass. The lasting window comes from the delayed callback above.
				mIsPikaPika = true;
				mat_theta = 0f;
				m_InvincibleTime = 0f;
		}

		/// <summary>
		/// Removes only the top form. The removed form's data is copied into the form below before
		/// the removed one is destroyed, and that form's model is then shown. When only the base
		/// form is left, nothing happens.
		/// </summary>
		private void PopTransform()
		{
				if (mFormStack.Count == 1) {
						return;
				}

				EffectManager.Instance.CreateResetTransformEffect();
				AudioController.Play("se14");

				appTransformButtonController.Instance.ResetButton(CurrentForm.TransformType);
				CurrentForm.OnChangeTransform();

				appTransformBase _form = PopFormStack();
				CurrentForm.CopyChopperData(_form);
				Destroy(_form);
				if (cho000_NormalObj != null) cho000_NormalObj.SetActive(false);
				if (cho001_HeavyObj != null) cho001_HeavyObj.SetActive(false);
				if (cho002_WalkObj != null) cho002_WalkObj.SetActive(false);
				if (cho003_GuardObj != null) cho003_GuardObj.SetActive(false);
				if (cho004_HornObj != null) cho004_HornObj.SetActive(false);
				if (cho005_KungfuObj != null) cho005_KungfuObj.SetActive(false);
				if (cho006_MonsterObj != null) cho006_MonsterObj.SetActive(false);
				// Returning to NORMAL also hides the combo label and clears the combo count.
				switch (CurrentForm.TransformType) {
						case TransformType.NORMAL:
								DistanceLabel.Instance.InvisualizeCombo();
								if (GameDefines.Instance.USE_TRANSFORM_COMBO) {
										mTransComboNum = 0;
								}
								cho000_NormalObj.SetActive(true);
								break;
						case TransformType.HEAVY:
								cho001_HeavyObj.SetActive(true);
								break;
						case TransformType.WALK:
								cho002_WalkObj.SetActive(true);
								break;
						case TransformType.GUARD:
								cho003_GuardObj.SetActive(true);
								break;
						case TransformType.HORN:
								cho004_HornObj.SetActive(true);
								break;
						case TransformType.KUNGFU:
								cho005_KungfuObj.SetActive(true);
								break;
				}
		}

		/// <summary>
		/// Unwinds the whole stack down to the base form. In each pass the top form is told it is
		/// leaving, then popped, and its data copied into the next form before it is destroyed. The
		/// button is reset with the top form's type before unwinding.
		/// </summary>
		public void ResetTransform()
		{
				DistanceLabel.Instance.InvisualizeCombo();
				if (GameDefines.Instance.USE_TRANSFORM_COMBO) {
						mTransComboNum = 0;
				}
				EffectManager.Instance.CreateResetTransformEffect();
				AudioController.Play("se14");

				appTransformButtonController.Instance.ResetButton(CurrentForm.TransformType);
				while (mFormStack.Count > 1) {
						CurrentForm.OnChangeTransform();
						appTransformBase _form = PopFormStack();
						CurrentForm.CopyChopperData(_form);
						Destroy(_form);
				}
				if (cho000_NormalObj != null) cho000_NormalObj.SetActive(true);
				if (cho001_HeavyObj != null) cho001_HeavyObj.SetActive(false);
				if (cho002_WalkObj != null) cho002_WalkObj.SetActive(false);
				if (cho003_GuardObj != null) cho003_GuardObj.SetActive(false);
				if (cho004_HornObj != null) cho004_HornObj.SetActive(false);
				if (cho005_KungfuObj != null) cho005_KungfuObj.SetActive(false);
				if (cho006_MonsterObj != null) cho006_MonsterObj.SetActive(false);

				PlayerMotionController.Instance.Reset();
		}

		/// <summary>
		/// During an item cut-in, this only records the form type and returns. A form that refuses
		/// a reset also stops it here, after the bonus label has already been hidden.
		/// </summary>
		public void OnResetTransform()
		{
				if (GameManager.Instance.isItemCutin) {
						appTransformButtonController.Instance.SetBeforeTransEnd(CurrentForm.TransformType);
						return;
				}
				DistanceLabel.Instance.InvisualizeBonus();
				if (!CurrentForm.CanReset()) {
						return;
				}

				EffectManager.Instance.DestroyHornChopperLandEffect();
				EffectManager.Instance.DestroyHornChopperSlidingEffect();

				// A reset at the goal unwinds fully and clears invincibility instead of granting
				// it.
				if (PlayerFSM.Instance.IsResetTransformAtGoal) {
						// OK.
						// ゴール到着タイミングで解除は、ボスに当たったときに解除するのと同じように扱います。
						// 変身解除になるが、ボタンは使用不可にしてはならない
						ResetTransform();
						EffectManager.Instance.DestroyHornChopperLandEffect();
						EffectManager.Instance.DestroyHornChopperSlidingEffect();

						PlayerFSM.Instance.SendFsmEvent("FINISHED_TRANSFORM_EFFECT");
						ResetColor();

						mIsPikaPika = false;
						m_InvincibleTime = 0f;
				} else {
						// Leaving MONSTER drops one level back to the form below it. Leaving any
						// other form returns straight to the base.
						if (CurrentForm.TransformType != TransformType.MONSTER) {
								ResetTransform();
						} else {
								PopTransform();
						}

						if (CurrentModel != null) {
								mColliderParam = CurrentModel.GetComponent<appColliderParam>();
								mColliderParam.SetCollider(GetComponent<CapsuleCollider>());
								mColliderParam.On();
						}

						// When a first dash is running, it continues with a jump after 0.05 s.
						// Otherwise the player gets PIKAPIKA_SECONDS_TRANSEND of flashing
						// invincibility.
						if (IsFirstDash) {
								PlayerFSM.Instance.SendFsmEvent("DO_FIRST_DASH");
								CurrentAnimator.SetBool("Jump", true);
								Player.Instance.ExecuteLater(0.05f, PlayerMotionController.Instance.OnStart_Jump);
								Player.Instance.StopRunSE();
								EffectManager.Instance.DestroyRunningEffect();
						} else {
								mIsPikaPika = true;
								mat_theta = 0f;
								m_InvincibleTime = GameDefines.Instance.PIKAPIKA_SECONDS_TRANSEND;
								PlayerFSM.Instance.SendFsmEvent("FINISHED_TRANSFORM_EFFECT");
						}

						GameManager.Instance.ExecuteLater(0.6f, () => {
								DistanceLabel.Instance.SetBonus();
								DistanceLabel.Instance.VisualizeBonus();
						});
				}
				// Reached only when the reset was not refused above.
				CurrentAnimator.speed = 1f;
		}

		/// <summary>
		/// In the tutorial, jumps are refused until jumping is unlocked. The running effect is
		/// removed before the form jumps.
		/// </summary>
		private void OnJump()
		{
				if (Common.Instance.IsTutorial()) {
						if (!TutorialManager.Instance.ChopperCanJump) {
								return;
						}
				}
				EffectManager.Instance.DestroyRunningEffect();
				CurrentForm.OnJump();
		}

		private void OnSecondJump()
		{
				if (Common.Instance.IsTutorial()) {
						if (!TutorialManager.Instance.ChopperCanJump) {
								return;
						}
				}
				CurrentForm.OnSecondJump();
		}

		private void OnThirdJump()
		{
				CurrentForm.OnThirdJump();
		}

		private void OnAdditionalJump()
		{
				CurrentForm.OnAdditionalJump();
		}

		/// <summary>
		/// Ignored during a first dash.
		/// </summary>
		private void OnPoka()
		{
				if (IsFirstDash) {
						return;
				}
				CurrentForm.OnPoka();
		}

		private void OnRun()
		{
				CurrentForm.OnRun();
		}

		/// <summary>
		/// Ignored while the result screen is shown. Otherwise it marks the player dead and clears
		/// invincibility and the combo, then unwinds to the base form and shows the normal model.
		/// </summary>
		private void OnDie()
		{
				if (GameManager.Instance.isResult) {
						// リザルト画面遷移中は倒れされたくない
						return;
				}
				ChopperEnd();
				mIsPikaPika = false;
				m_InvincibleTime = 0f;

				if (GameDefines.Instance.USE_TRANSFORM_COMBO) {
						if (mTransComboNum > 0) {
								DistanceLabel.Instance.InvisualizeCombo();
						}
						mTransComboNum = 0;
				}
				while (mFormStack.Count > 1) {
						CurrentForm.OnChangeTransform();
						appTransformBase _form = PopFormStack();
						CurrentForm.CopyChopperData(_form);
						Destroy(_form);
				}
				if (cho000_NormalObj != null) cho000_NormalObj.SetActive(true);
				if (cho001_HeavyObj != null) cho001_HeavyObj.SetActive(false);
				if (cho002_WalkObj != null) cho002_WalkObj.SetActive(false);
				if (cho003_GuardObj != null) cho003_GuardObj.SetActive(false);
				if (cho004_HornObj != null) cho004_HornObj.SetActive(false);
				if (cho005_KungfuObj != null) cho005_KungfuObj.SetActive(false);
				if (cho006_MonsterObj != null) cho006_MonsterObj.SetActive(false);

				PlayerMotionController.Instance.Reset();

				// Set after unwinding, so the button controller gets the base form's type.
				appTransformButtonController.Instance.NowType = CurrentForm.TransformType;

				ResetColor();

				MapManager.Instance.NotifyStopScroll();
				StopRunSE();

				Cutin.Instance.Reset();

				EndItemGravitate();
				// The emission is reset again 0.1 s later, on top of the immediate reset above.
				GameManager.Instance.ExecuteLater(0.1f, () => { ResetColor(); });
				// Game over is requested only from the play state, while START is sent to the
				// player's state machine either way.
				if (GameManager.Instance.isPlay) {
						GameManager.Instance.RequestState("gameover");
				}
				PlayerFSM.Instance.SendFsmEvent("START");
		}

		/// <summary>
		/// Ignored during a first dash.
		/// </summary>
		private void OnBound()
		{
				// 初回ダッシュ時の跳ねるを復元する
				if (IsFirstDash) {
						return;
				}

				StopRunSE();
				CurrentForm.PlayJumpSE();
				EffectManager.Instance.DestroyRunningEffect();
				CurrentForm.OnBound();
		}

		private void OnFalldown()
		{
			StopRunSE();
			// m_FallingNum counts survived falls since OnReady. For example, with a
			// SafeFallingCount of 2, the first two falls each give a 3 s first dash that lifts the
			// player back up, and the third fall is fatal. The debug option makes every fall
			// survivable.
			int _barrier = (int)GameSetting.Instance.GetEquipEffect(TransformType.NORMAL).GetValue(appEquipmentDB.EffectType.SafeFallingCount);
			if (m_FallingNum < _barrier || DebugOption.Instance.alwaysInvincible) {
					// 落ちた回数を加算
					m_FallingNum++;

					m_IsAlive = true;
					EffectManager.Instance.DestroyHeavyFallingEffect();
			
					// ファーストダッシュを再度有効にする
					Player.Instance.AddFirstDash(3f);
			} else {
						// A fatal fall removes all barrier charges and the barrier effect before
						// DO_DIE is sent.
						m_BarrierCnt = 0;
						EffectManager.Instance.DestroyChopperBarrierEffect();

					AudioController.Play("se20");
					PlayerFSM.Instance.SendFsmEvent("DO_DIE");
			}
		}

		/// <summary>
		/// Landing is ignored unless the game is in play, paused, in an item cut-in or in a warp
		/// zone.
		/// </summary>
		private void OnLand()
		{
			if (!GameManager.Instance.isPlay &&
			    !GameManager.Instance.isPause &&
			    !GameManager.Instance.isItemCutin &&
			    !GameManager.Instance.isWarpZone) {
				return;
			}

			// While Fixed, the stored velocity is zeroed before the form handles the landing.
			if (Fixed) {
				tmpVelocity = Vector3.zero;
			}

			CurrentForm.OnLand();
		}

		/// <summary>
		/// A non-normal form is made resettable before the state machine is told IS_NOT_NORMAL.
		/// </summary>
		private void OnCheckIsNormal()
		{
				if (IsNormal) {
						PlayerFSM.Instance.SendFsmEvent("IS_NORMAL");
				} else {
						Player.Instance.CurrentForm.SetCanReset(true);
						PlayerFSM.Instance.SendFsmEvent("IS_NOT_NORMAL");
				}
		}

		/// <summary>
		/// Ends all timed effects without the usual post-dash invincibility, makes the body
		/// kinematic at the origin, and plays the goal clip. It asks for gameclear only once.
		/// </summary>
		private void OnGoal()
		{
				EndFirstDash();
				EndItemGravitate();
				EndItemScope();

				m_InvincibleTime = 0f;
				mIsPikaPika = false;
				m_rigidbody.isKinematic = true;
				m_transform.localPosition = Vector3.zero;
				PlayerMotionController.Instance.Reset();

				Player.Instance.CurrentAnimator.Play(Animator.StringToHash("cho_000_goal_00"));

				if (!GameManager.Instance.isGameClear) {
						GameManager.Instance.RequestState("gameclear");
				}
		}
		#endregion

		/// <summary>
		/// 変身端末用のオブジェクトやマテリアルの取得を行う
		/// </summary>
		private void ChopperModelInitialize()
		{
				// Each model is found and has its layer set before GetMaterial reads that layer
				// for the mesh child. Only the normal model is left active.
				cho000_NormalObj = FindModel(TransformType.NORMAL);
				cho001_HeavyObj = FindModel(TransformType.HEAVY);
				cho002_WalkObj = FindModel(TransformType.WALK);
				cho003_GuardObj = FindModel(TransformType.GUARD);
				cho004_HornObj = FindModel(TransformType.HORN);
				cho005_KungfuObj = FindModel(TransformType.KUNGFU);
				cho006_MonsterObj = FindModel(TransformType.MONSTER);

				if (cho000_NormalObj != null) cho000_NormalObj.SetActive(true);
				if (cho001_HeavyObj != null) cho001_HeavyObj.SetActive(false);
				if (cho002_WalkObj != null) cho002_WalkObj.SetActive(false);
				if (cho003_GuardObj != null) cho003_GuardObj.SetActive(false);
				if (cho004_HornObj != null) cho004_HornObj.SetActive(false);
				if (cho005_KungfuObj != null) cho005_KungfuObj.SetActive(false);
				if (cho006_MonsterObj != null) cho006_MonsterObj.SetActive(false);

				cho000_NormalMat = GetMaterial(cho000_NormalObj);
				cho001_HeavyMat = GetMaterial(cho001_HeavyObj);
				cho002_WalkMat = GetMaterial(cho002_WalkObj);
				cho003_GuardMat = GetMaterial(cho003_GuardObj);
				cho004_HornMat = GetMaterial(cho004_HornObj);
				cho005_KungfuMat = GetMaterial(cho005_KungfuObj);
				cho006_MonsterMat = GetMaterial(cho006_MonsterObj);

				if (cho000_NormalObj != null) mCho000_NormalAnimator = cho000_NormalObj.GetComponent<Animator>();
				if (cho001_HeavyObj != null) mCho001_HeavyAnimator = cho001_HeavyObj.GetComponent<Animator>();
				if (cho002_WalkObj != null) mCho002_WalkAnimator = cho002_WalkObj.GetComponent<Animator>();
				if (cho003_GuardObj != null) mCho003_GuardAnimator = cho003_GuardObj.GetComponent<Animator>();
				if (cho004_HornObj != null) mCho004_HornAnimator = cho004_HornObj.GetComponent<Animator>();
				if (cho005_KungfuObj != null) mCho005_KungfuAnimator = cho005_KungfuObj.GetComponent<Animator>();
				if (cho006_MonsterObj != null) mCho006_MonsterAnimator = cho006_MonsterObj.GetComponent<Animator>();
		}

		/// <summary>
		/// GameObject.Find returns only active objects, so a model that is inactive at this point
		/// is not found. The model is attached at the player's origin, and the player's layer is
		/// copied to it and to its direct children only.
		/// </summary>
		private GameObject FindModel(TransformType type)
		{
				GameObject _model = GameObject.Find(appLevelTable.GetModelName(type));
				if (_model == null) {
						return null;
				}
				_model.transform.parent = this.gameObject.transform;
				_model.transform.localPosition = Vector3.zero;
				_model.layer = this.gameObject.layer;
				foreach (Transform _t in _model.transform) {
						_t.gameObject.layer = _model.layer;
				}
				return _model;
		}

		/// <summary>
		/// Takes the first direct child that has a SkinnedMeshRenderer and gives it the model's
		/// layer. It returns null when no such child exists.
		/// </summary>
		private GameObject GetMaterial(GameObject obj)
		{
				if (obj == null) {
						return null;
				}
				GameObject _tmp = null;
				foreach (Transform _t in obj.transform) {
						SkinnedMeshRenderer _smr = _t.GetComponent<SkinnedMeshRenderer>();
						if (_smr != null) {
								_tmp = _t.gameObject;
								_tmp.layer = obj.layer;
								break;
						}
				}
				return _tmp;
		}

		/// <summary>
		/// Sets an equal-channel grey emission with alpha 0 on the active model's mesh. This is the
		/// resting colour the flash returns to.
		/// </summary>
		private void ResetColor()
		{
				Color _color = new Color(0f, 0f, 0f, 0f);
				_color.r = 0.22352941f;
				_color.g = _color.r;
				_color.b = _color.r;
				CurrentMat.renderer.material.SetColor("_Emission", _color);
		}

		/// <summary>
		/// Skipped until a collider parameter has been fetched for a model.
		/// </summary>
		private void ReflectCapsuleColliderParam()
		{
				if (mColliderParam != null){
						mColliderParam.Ctrl();
				}
		}

		/// <summary>
		/// The run sound plays only while the player is alive and the game is in play, an item
		/// cut-in or a warp zone.
		/// </summary>
		public void PlayRunSE()
		{
				if (!IsAlive) {
						return;
				}
				if (GameManager.Instance.isPlay || GameManager.Instance.isItemCutin || GameManager.Instance.isWarpZone) {
						CurrentForm.PlayRunSE();
				}
		}

		/// <summary>
		/// Stops the same six sound ids whatever the form is. The dash sound se54 is stopped
		/// separately in Pause and EndFirstDash.
		/// </summary>
		public void StopRunSE()
		{
				AudioController.Stop("se10");
				AudioController.Stop("se16");
				AudioController.Stop("se51");
				AudioController.Stop("se55");
				AudioController.Stop("se60");
				AudioController.Stop("se61");
		}

		/// <summary>
		/// Restarts the effect instead of extending it. For example, with 3 s left, AddItemScope(5)
		/// makes it end 5 s from now.
		/// </summary>
		public void AddItemScope(float timeSec)
		{
				m_IsItemScope = true;
				m_ItemScopeTime = 0f;
				m_ItemScopeLimit = timeSec;
		}

		public void EndItemScope()
		{
				m_IsItemScope = false;
				m_ItemScopeTime = 0f;
				m_ItemScopeLimit = 0f;
		}

		/// <summary>
		/// The count uses sysTimerManager.DeltaTime. A limit of 0 ends the effect on the first
		/// update after it starts.
		/// </summary>
		public void UpdateItemScope()
		{
				if (m_IsItemScope) {
						m_ItemScopeTime += sysTimerManager.DeltaTime;
						if (m_ItemScopeTime >= m_ItemScopeLimit) {
								EndItemScope();
						}
				}
		}

		/// <summary>
		/// The gravitate effect is created for every form except MONSTER, where any effect already
		/// present is destroyed.
		/// </summary>
		public void AddItemGravitate(float timeSec, float dist)
		{
				m_IsItemGravitate = true;
				m_ItemGravitateTime = 0f;
				m_ItemGravitateDist = dist;
				m_ItemGravitateLimit = timeSec;
				if (CurrentForm.TransformType == TransformType.MONSTER) {
						EffectManager.Instance.DestroyGravitateEffect();
				} else {
						EffectManager.Instance.CreateGravitateEffect();
				}
		}

		public void EndItemGravitate()
		{
				m_IsItemGravitate = false;
				m_ItemGravitateTime = 0f;
				m_ItemGravitateDist = 0f;
				m_ItemGravitateLimit = 0f;
				EffectManager.Instance.DestroyGravitateEffect();
		}

		/// <summary>
		/// Creates the effect again when it is missing outside MONSTER, for example after the
		/// player leaves that form. The limit check then ends the gravitate.
		/// </summary>
		public void UpdateItemGravitate()
		{
				if (m_IsItemGravitate) {
						if (EffectManager.Instance.GravitateEffGO == null && CurrentForm.TransformType != TransformType.MONSTER) {
								EffectManager.Instance.CreateGravitateEffect();
						}
						m_ItemGravitateTime += sysTimerManager.DeltaTime;
						if (m_ItemGravitateTime >= m_ItemGravitateLimit) {
								EndItemGravitate();
						}
				}
		}

		/// <summary>
		/// Restarts the dash timer and resets the motion controller and the form's jump flags
		/// before the form starts its dash.
		/// </summary>
		public void AddFirstDash(float timeSec)
		{
				m_IsFirstDash = true;
				m_FirstDashTime = 0f;
				m_FirstDashLimit = timeSec;
				PlayerMotionController.Instance.Reset();
				CurrentForm.JumpFlgReset();
				CurrentForm.OnFirstDash();
		}

		/// <summary>
		/// Undoes what FirstDashMove set up: the trigger collider, frozen body and gravity switched
		/// off. Velocity is zeroed only when the body is not kinematic. During play and before the
		/// goal, it also grants PIKAPIKA_SECONDS_TRANSEND of invincibility.
		/// </summary>
		public void EndFirstDash()
		{
				m_IsFirstDash = false;
				m_FirstDashTime = 0f;
				m_FirstDashLimit = 0f;

				GameSetting.Instance.FirstDashReset();

				GetComponent<CapsuleCollider>().isTrigger = false;
				RigidBodyFreezeExceptPositionY();
				m_rigidbody.useGravity = true;
				if (!m_rigidbody.isKinematic) {
						m_rigidbody.velocity = Vector3.zero;
				}
				AudioController.Stop("se54");
				PlayerMotionController.Instance.OnStart_FirstDash();
				PlayerFSM.Instance.SendFsmEvent("DO_END_FIRST_DASH");
				if (GameManager.Instance.isPlay &&
                        !PlayerFSM.Instance.IsGoal) {
						mIsPikaPika = true;
						mat_theta = 0f;
						m_InvincibleTime = GameDefines.Instance.PIKAPIKA_SECONDS_TRANSEND;
				}
				EffectManager.Instance.DestroyBoostDashEffect();
				EffectManager.Instance.DestroyWalkDashEffect();
		}

		/// <summary>
		/// The timer does not advance in a warp zone, so the dash lasts longer there. In MONSTER
		/// form, the hover movement and the animation restart are skipped.
		/// </summary>
		public void UpdateFirstDash()
		{
				if (m_IsFirstDash) {
						EffectManager.Instance.DestroyRunningEffect();
			
						if (!GameManager.Instance.isWarpZone) {
							m_FirstDashTime += sysTimerManager.DeltaTime;
						}

						if (m_FirstDashTime >= m_FirstDashLimit) {
								EndFirstDash();
						} else {
								if (Player.Instance.CurrentForm.TransformType != TransformType.MONSTER) {
										if (!Player.Instance.CurrentForm.GetAnimationStateInfo().IsName("First_Dash")) {
												CurrentForm.OnFirstDash();
										}
										FirstDashMove();
								}
						}
				}
		}

		/// <summary>
		/// Hover phase for FirstDashMove. It is kept between calls and is never reset here.
		/// </summary>
		private float firstDash_theta = 0f;
		/// <summary>
		/// The phase advances 5 rad/s and is wrapped back by 2π once it passes π. The target is y =
		/// 1.3 + 0.1·sin, between 1.2 and 1.4, with x and z at 0. Each call moves 10% of the way
		/// there, so y = 0.3 becomes 0.4.
		/// </summary>
		private void FirstDashMove()
		{
				GetComponent<CapsuleCollider>().isTrigger = true;
				RigidBodyFreezeAll();

				m_rigidbody.useGravity = false;

				firstDash_theta += sysTimerManager.DeltaTime * 5f;
				if (firstDash_theta > Mathf.PI) {
						firstDash_theta -= 2 * Mathf.PI;
				}

				Vector3 _setPos = Vector3.zero;
				_setPos.y = 1.3f;
				_setPos.y += Mathf.Sin(firstDash_theta) * 0.1f;

				Vector3 _nowPos = m_transform.position;

				m_transform.position = Vector3.Lerp(_nowPos, _setPos, 0.1f);
		}

		/// <summary>
		/// ハードモードではバリアで減る
		/// </summary>
		public void BarrierDamage()
		{
				// The count can drop below 0. The effect is removed once it reaches 0 or less; for
				// example, a single charge goes to 0 and the effect is removed.
				m_BarrierCnt--;
				if (m_BarrierCnt <= 0) {
						EffectManager.Instance.DestroyChopperBarrierEffect();
				}
		}

		/// <summary>
		/// Creates the barrier effect again on any frame it is missing while a charge remains and
		/// the form is NORMAL, so it comes back after the player changes back to normal.
		/// </summary>
		public void BarrierUpdate()
		{
				if (IsBarrier
		    && EffectManager.Instance.ChopperBarrierEffGO == null
		    && CurrentForm != null
		    && CurrentForm.TransformType == TransformType.NORMAL) {
						EffectManager.Instance.CreateChopperBarrierEffect();
				}
		}

		/// <summary>
		/// 生存が不可能になる
		/// </summary>
		public void ChopperEnd()
		{
				// With the debug option on, the player is never marked dead.
				if (DebugOption.Instance.alwaysInvincible) {
						return;
				}
				m_IsAlive = false;
		}

		public void OnPause()
		{
				Player.Instance.CurrentForm.OnPause();
		}
		public void Pause()
		{
				StopRunSE();
				AudioController.Stop("se54");
		}

		/// <summary>
		/// Does nothing once the player is dead. Otherwise it restarts the dash sound if a first
		/// dash is still running.
		/// </summary>
		public void OnReturnFromPause()
		{
				if (!IsAlive) {
						return;
				}
				if (Player.Instance.IsFirstDash && !AudioController.IsPlaying("se54")) {
						AudioController.Play("se54");
				}
				Player.Instance.CurrentForm.OnReturnFromPause();
		}

		/// <summary>
		/// Goes to the Dummy state first and plays the start clip 0.05 s later. The captured _anim
		/// means the delayed call uses the same animator even if the active model changes in
		/// between.
		/// </summary>
		public void PlayStartAnimation()
		{
				Animator _anim = CurrentAnimator;
				if (_anim != null) {
						_anim.Play("Dummy");
						GameManager.Instance.ExecuteLater(0.05f , () =>
						{
								_anim.Play("cho_000_start_00");
						});
				}
		}

}
