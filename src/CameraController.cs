/*
 * Singleton camera that each frame follows the player's height, with an optional zoom toward the
 * player. It also runs a shake driven by a tween and a countdown, and moves warp-zone layers in
 * and out of the culling mask. Update handles shake or stop, the warp fade, game clear, the
 * position lock and the clear-camera animation, in that order, before the follow step. Awake must
 * run before Reset, because it captures the rest pose and the parent's TweenPosition that Reset
 * uses.
 */
using UnityEngine;

/// <summary>カメラコントローラ</summary>
public class CameraController : MonoBehaviour
{
	#region Protected Variables
	//カメラ
	protected Camera m_ThisCamera;
	public Animator m_WarpZoneAnimator;			//ワープ演出
	protected Material m_WarpZoneMaterial;
	/// <summary>
	/// True between a warp start and its end.
	/// </summary>
	protected bool m_IsWarpZone;				//ワープゾーン判定
	/// <summary>
	/// True while UpdateWarpZone still has a layer change pending for the current warp start or
	/// end.
	/// </summary>
	protected bool m_IsWarpZoneAnim;			//ワープゾーンアニメーション判定
	/// <summary>
	/// Fade clock in game delta seconds since the last warp start or end.
	/// </summary>
	protected float m_WarpFadeTime;				//ワープ演出フェード用
	protected float m_WarpFadeTarget;			//ワープ演出フェード目標
	/// <summary>
	/// Fraction of the camera-to-player vector added to the camera target; 0 keeps the camera at
	/// its rest pose.
	/// </summary>
	protected float m_CamZoom;					//カメラズーム
	/// <summary>
	/// Blend weight for the follow lerp. It is reset to 0 during the clear animation or in monster
	/// form, then eased 5% of the way toward 1 each frame: 0.05, 0.0975, and so on.
	/// </summary>
	protected float m_LerpRate;

	//カメラユーザ処理
	private bool m_LockPos;
	#endregion

    #region Variables
	private static CameraController _instance;
	public Transform playerTransform;
	private Transform mTransform;
	/// <summary>
	/// Rest pose captured in Awake and restored by Reset and SetDefaultPosition.
	/// </summary>
	private Vector3 normalLocalPosition;
	private Vector3 normalLocalEulerAngles;
	private TweenPosition mTweenPosition;

	public float shakeTime;
	/// <summary>
	/// Remaining shake seconds; -1 means no shake is running.
	/// </summary>
	private float shakeTimeCounter;
	/// <summary>
	/// Height the player has climbed above the chase start. It is kept unchanged while the player
	/// is above the chase maximum.
	/// </summary>
	private float mDiffStart;
    #endregion

	#region Property
	public bool IsWarpZone
	{
		get { return m_IsWarpZone; }
	}

	public bool IsWarpZoneAnim
	{
		get { return m_IsWarpZoneAnim; }
	}
	#endregion

    #region Proerty
    public static CameraController Instance
    {
        get
        {
            return _instance;
        }
    }
    #endregion

    #region SystemMethod
    void Awake()
    {
		// The last instance to wake becomes the singleton.
		_instance = this;
		this.mTransform = this.transform;
		this.normalLocalPosition = mTransform.localPosition;
		this.normalLocalEulerAngles = mTransform.localEulerAngles;
		this.mDiffStart = 0f;
		// The shake tween lives on the parent, so Reset, Shake and StopShake need a parent that
		// has a TweenPosition.
		this.mTweenPosition = this.mTransform.parent.GetComponent<TweenPosition>();
		
		//カメラコンポーネント取得
		m_ThisCamera = gameObject.GetComponent<Camera>();
		if( m_ThisCamera != null )
			m_ThisCamera.backgroundColor = Color.black;
    }

    public void Reset()
    {
		this.StopShake();
		this.mDiffStart = 0f;
		this.mTransform.localEulerAngles = this.normalLocalEulerAngles;
		this.mTransform.localPosition = this.normalLocalPosition;
		this.mTweenPosition.enabled = false;
		this.mTransform.position = Vector3.zero;
		
		// エフェクトによる設定
		appEquipmentDB.EquipEffectData equipEffectData = GameSetting.Instance.GetEquipEffect(Player.TransformType.NORMAL);
		// The effect value is negated, clamped down to the negated CAMERA_ZOOM_MAX, then raised to
		// at least 0. Without a normal-form effect, the previous zoom is kept.
		if (equipEffectData != null) {
			this.m_CamZoom = -1.0f * equipEffectData.GetValue (appEquipmentDB.EffectType.ZoomLevel);
			float ZOOM_MAX = -1.0f * GameDefines.Instance.CAMERA_ZOOM_MAX;
			//限界最大値
			if (this.m_CamZoom > ZOOM_MAX) { this.m_CamZoom = ZOOM_MAX; }
			//アイテムやエフェクトによる限界値
			if (this.m_CamZoom < 0f) {
				this.m_CamZoom = 0f;
			}
		}
		
		m_LockPos = false;
    }
	
	public void SetDefaultPosition()
	{
		this.mTransform.localEulerAngles = this.normalLocalEulerAngles;
		this.mTransform.localPosition = this.normalLocalPosition;
		this.mDiffStart = 0f;
	}

	/// <summary>
	/// カメラ位置の固定
	/// 演出中に使用
	/// </summary>
	public void CameraPosLock()
	{
		m_LockPos = true;
	}

	/// <summary>
	/// カメラ位置固定の解除
	/// 演出終了時に使用
	/// </summary>
	public void CameraPosUnLock()
	{
		m_LockPos = false;
	}

    void Update()
    {
		if (GameManager.Instance == null) { return; }
		// Playのpause, start
		if (GameManager.Instance.isPlay)
		{
			UpdateShake();
		}
		else
		{
			StopShake();
		}
		
		UpdateWarpZone();

		if (GameManager.Instance.isGameClear)
        {
			return;
		}

		if (m_LockPos) { return; }

		// During the camera animation only the player's height is copied, unless the next form is
		// monster, which snaps back to the rest pose. Either way the lerp weight restarts, so the
		// follow eases in afterward.
		if (GameManager.Instance.CameraAnimation.isPlaying)
        {
			// クリアカメラに変更完了時のみ変形する
			if (Player.Instance.NextTransformType != Player.TransformType.MONSTER)
			{
					mTransform.position = new Vector3(mTransform.position.x, playerTransform.position.y, mTransform.position.z);
			} else {
				this.SetDefaultPosition();
			}
			this.m_LerpRate = 0f;
		}
		else
        {
			float camZoom = m_CamZoom;

			// モンスター変身時はZoomを解除する
			appTransformBase formObj = Player.Instance.CurrentForm;
			if (formObj != null) {
				if (formObj.TransformType == Player.TransformType.MONSTER) {
					camZoom = 0f;
					m_LerpRate = 0f;
				}
			}

			// 位置調整
			this.mTransform.SetLocalPosition( normalLocalPosition.x, normalLocalPosition.y, normalLocalPosition.z );
			var currentPlayerPosition = Player.Instance.transform.position;
			// For example, with a chase start of 2 and the player at 3.5, the offset is 1.5, and
			// it is then scaled by CAMERA_CHASE_MAGNIFICATION. Below the start the offset drops to
			// 0.
			if (currentPlayerPosition.y >= GameDefines.Instance.CAMERA_CHASE_START_POSITION_Y &&
			    currentPlayerPosition.y <= GameDefines.Instance.CAMERA_CHASE_MAX_POSITION_Y) {
				this.mDiffStart = currentPlayerPosition.y - GameDefines.Instance.CAMERA_CHASE_START_POSITION_Y;
			} else if (currentPlayerPosition.y < GameDefines.Instance.CAMERA_CHASE_START_POSITION_Y) {
				this.mDiffStart = 0f;
			}
			this.mTransform.SetLocalPosition( normalLocalPosition.x, normalLocalPosition.y + this.mDiffStart * GameDefines.Instance.CAMERA_CHASE_MAGNIFICATION, normalLocalPosition.z );
			this.mTransform.localEulerAngles = this.normalLocalEulerAngles;
			
			Vector3 newPosition;
            Vector3 playerPos = Player.Instance.transform.position;
            Vector3 currentCameraPos = mTransform.position;
			// With zoom 0.2 and the player 10 units ahead, the target lies 2 units toward the
			// player.
			Vector3 shortestVec = (playerPos - currentCameraPos) * camZoom;
			
			newPosition.x = currentCameraPos.x + shortestVec.x;
			newPosition.y = currentCameraPos.y + shortestVec.y;
            // The target's world height is floored at -0.5.
            if( newPosition.y < -0.5f )
            {
                newPosition.y = -0.5f;
            }
            
			newPosition.z = currentCameraPos.z + shortestVec.z;
			
			// Moves only part of the way toward the target, by the current blend weight, so the
			// camera catches up over several frames.
			this.mTransform.position = Vector3.Lerp(mTransform.position, newPosition, m_LerpRate);
			this.m_LerpRate = Mathf.Lerp(m_LerpRate, 1.0f, 0.05f);
		}
    }
	#endregion

	#region Public Method
	public void SetWarpCamera( bool isStart )
	{
		if( isStart )
		{
			WarpZoneStart();
		}
		else
		{
			WarpZoneEnd();
		}
	}
	#endregion
	
	#region Private Method
	private void UpdateWarpZone()
	{
		// Only runs while a warp start or end is still pending.
		if( !m_IsWarpZoneAnim ) { return; }
		if( m_ThisCamera == null ) { return; }

		if( m_IsWarpZone )
		{
			// After one second of a warp start, the Default layer is dropped from culling, leaving
			// the warp layer visible.
			m_WarpFadeTime += sysTimerManager.DeltaTime;
			if( m_WarpFadeTime >= 1f )
			{
				if( m_ThisCamera != null )
				{
					m_ThisCamera.cullingMask &= ~(1 << LayerMask.NameToLayer("Default"));
				}
				m_IsWarpZoneAnim = false;
			}
		}
		else 
		{
			// On a warp end, the effect object is hidden and the warp layer is culled once the
			// clock reaches 0; WarpZoneEnd resets the clock to 0, so this happens on the next
			// update.
			m_WarpFadeTime -= sysTimerManager.DeltaTime;
			if( m_WarpFadeTime <= 0f )
			{
				if( m_WarpZoneAnimator != null )
				{
					m_WarpZoneAnimator.gameObject.SetActive( false );
				}
				if( m_ThisCamera != null )
				{
					m_ThisCamera.cullingMask &= ~(1 << LayerMask.NameToLayer("WarpZoneObject"));
				}
				m_IsWarpZoneAnim = false;
			}
		}
	}

	private void WarpZoneStart()
	{
		if( m_ThisCamera == null )
		{
			// The camera lookup is retried here in case Awake found none.
			m_ThisCamera = gameObject.GetComponent<Camera>();
			if( m_ThisCamera == null )  { return; }
		}

		m_IsWarpZone = true;
		m_IsWarpZoneAnim = true;
		m_WarpFadeTime = 0f;
		if( m_ThisCamera != null )
		{
			// The warp layer is shown at once; UpdateWarpZone drops Default later.
			m_ThisCamera.cullingMask |= (1 << LayerMask.NameToLayer("WarpZoneObject"));
		}

		if( m_WarpZoneAnimator != null )
		{
			m_WarpZoneAnimator.gameObject.SetActive( true );
			m_WarpZoneAnimator.Play( "eff_warp_000" );
		}

		m_WarpFadeTarget = 1f;
	}

	private void WarpZoneEnd()
	{
		m_IsWarpZone = false;
		m_IsWarpZoneAnim = true;
		m_WarpFadeTime = 0f;
		if( m_ThisCamera != null )
		{
			// The Default layer returns at once; the warp layer is removed later.
			m_ThisCamera.cullingMask |= (1 << LayerMask.NameToLayer("Default"));
		}
		m_WarpFadeTarget = 0f;
	}
	

	/// <summary>
	/// Shaker実行
	/// </summary>
	public void Shake()
	{
		this.mTweenPosition.enabled = true;
		// The shake runs by enabling the parent tween for shakeTime seconds, counted down in
		// UpdateShake.
		this.shakeTimeCounter = this.shakeTime;
	}

	public void StopShake()
	{
		this.mTweenPosition.enabled = false;
		this.shakeTimeCounter = -1f;
	}
	/// <summary>
	/// Shakeアップデート
	/// </summary>
	private void UpdateShake()
	{
		// The countdown pauses while the player is dead or the game is paused; outside play,
		// Update stops the shake instead.
		if (Player.Instance.IsAlive && !GameManager.Instance.isPause )
		{
			if (this.shakeTimeCounter > 0f)
			{
				this.shakeTimeCounter -= sysTimerManager.DeltaTime;
				if (this.shakeTimeCounter < 0f)
				{
					this.shakeTimeCounter = -1f;
					this.StopShake();
				}
			}
			// シェイク時間外にシェイクが残っている場合は停止する
			else if (this.mTweenPosition.enabled)
			{
				// A tween left enabled with no shake time remaining is switched off.
				this.StopShake();
			}
		}
	}
	#endregion
}
