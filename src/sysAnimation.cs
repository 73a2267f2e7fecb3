/*
 * Drives a Unity Animation by hand instead of letting Unity advance it. Reset sets every state's
 * speed to 0, and each Update call moves the current state's time forward by speed times a
 * sysTimerManager delta. Update must run once per frame for the clip to move. The SetAnim methods
 * and SetAnimFade choose the clip and reset its time. Update sets the end and loop-end flags, and
 * callers poll them through IsEnd and IsLoopEnd.
 */
using UnityEngine;

[AddComponentMenu("Scripts/System/Animation/sysAnimation")]
public class sysAnimation
{
	// member
	private Animation m_Animation = null;

	/// <summary>
	/// Initialize sets this back to false, so EnableSysFrameMode has to be called after Initialize.
	/// </summary>
	bool m_SysFrameMode = false;		// フレーム数固定モードを使用する場合のフラグ

	// member
	private AnimationState m_AnimState = null;

	private string m_AnimCurrent;
	/// <summary>
	/// Multiplies the frame delta in Update. A negative value plays the clip backwards, and 0
	/// freezes it without ever reporting an end.
	/// </summary>
	private float m_AnimSpeed = 1.0f;
	private float m_AnimFadeTime;
	private bool m_AnimPause = false;
	private bool m_AnimPlay = false;
	/// <summary>
	/// Once set, this stays true until Play or one of the SetAnim methods clears it.
	/// </summary>
	private bool m_AnimEnd = false;
	/// <summary>
	/// Update clears this at the start of every call, so it is true only for the frame in which a
	/// boundary was crossed.
	/// </summary>
	private bool m_AnimLoopEnd = false;

	// コンストラクタ.
	public sysAnimation()
	{
	}
	public sysAnimation( Animation anim)
	{
		Initialize( anim );
	}

#region Get / Set
	public bool pause
	{
		// While this is true Update returns early, but m_AnimPlay is left as it is, so playback
		// resumes when pause is cleared.
		set { m_AnimPause = value; }
		get { return m_AnimPause; }
	}
#endregion

	//-------------------------------------------------
	// フレーム数固定処理を使用するようにする
	//-------------------------------------------------
	public void EnableSysFrameMode()
	{
		m_SysFrameMode = true;
	}

	//-------------------------------------------------
	// フレーム数固定処理の使用をやめる
	//-------------------------------------------------
	public void DisableSysFrameMode()
	{
		m_SysFrameMode = false;
	}

	//-------------------------------------------------
	//! @brief 初期化.
	//-------------------------------------------------
	virtual public void Initialize( Animation anim )
	{
		m_Animation = anim;
		m_SysFrameMode = false;

		// リセット.
		Reset();

		// もし自動再生だったのなら、再生しているアニメーションを見つけ出す.
		if( m_Animation != null && m_Animation.playAutomatically )
		{
			// Only the first state reported as playing is adopted, and SetAnim restarts its time
			// at 0.
			foreach( AnimationState state in m_Animation )
			{
				if( m_Animation.IsPlaying(state.name) )
				{
					SetAnim(state.name);
					break;
				}
			}
		}
	}

	//-------------------------------------------------
	//! @brief 再初期化.
	//-------------------------------------------------
	public void Reset()
	{
		// メンバ初期化.
		m_AnimState = null;
		m_AnimCurrent = string.Empty;
		m_AnimSpeed = 1.0f;
		// This is the default cross-fade time that SetAnimFade passes to CrossFade.
		m_AnimFadeTime = 0.3f;
		m_AnimPause = false;
		m_AnimPlay = false;
		m_AnimEnd = false;
		m_AnimLoopEnd = false;

		if( m_Animation != null )
		{
			foreach( AnimationState state in m_Animation )
			{
				// With Unity's own speed at 0, the engine never advances time itself, and Update
				// becomes the only thing that moves it.
				state.speed = 0;
			}
		}
	}

	//-------------------------------------------------
	//! @brief Update.
	//-------------------------------------------------
	public void Update()
	{
		// 再生していなければ戻る.
		if( m_Animation == null || m_AnimPause || m_AnimPlay == false || m_AnimCurrent == string.Empty || m_AnimState == null )
		{
			return;
		}

		m_AnimLoopEnd = false;

		// 時間を更新
		if( m_SysFrameMode )
		{
			// DeltaTimeSystem is the delta used in the fixed-frame mode. The normal path below
			// uses DeltaTime.
			m_AnimState.time += m_AnimSpeed * sysTimerManager.DeltaTimeSystem;
		}
		else
		{
			m_AnimState.time += m_AnimSpeed * sysTimerManager.DeltaTime;
		}

		// 末端にいったら.
		if( m_AnimSpeed > 0.0f && m_AnimState.time >= m_AnimState.length )
		{
			m_AnimEnd = true;
			m_AnimLoopEnd = true;

			// Once.
			if( m_AnimState.wrapMode == WrapMode.Loop )
			{
				// 時間過多の分を冒頭に足し込むループさせる.
				m_AnimState.time = m_AnimState.time - m_AnimState.length;
			}
			else
			{
				// 最後の時間で止める.
				m_AnimState.time = m_AnimState.length;
			}
		}
		else
		{
			if( m_AnimSpeed < 0.0f && m_AnimState.time <= 0.0f )
			{
				m_AnimEnd = true;
				m_AnimLoopEnd = true;

				// Once.
				if( m_AnimState.wrapMode == WrapMode.Loop )
				{
					// 時間過多の分を冒頭に足し込むループさせる.
					m_AnimState.time = m_AnimState.time + m_AnimState.length;
				}
				else
				{
					// 最後の時間で止める.
					m_AnimState.time = 0;
				}
			}
		}
	}

	//-------------------------------------------------
	//! @brief ボーンのTransform取得.
	//-------------------------------------------------
	public Transform GetBoneTransform( string boneName )
	{
		if( m_Animation != null )
		{
			// Only direct children of the Animation's transform are searched, not deeper
			// descendants.
			for( int i = 0; i < m_Animation.transform.childCount; ++i )
			{
				Transform bone = m_Animation.transform.GetChild( i );
				if( bone.name == boneName ) return bone;
			}
		}
		return null;
	}

	//-------------------------------------------------
	//! @brief アニメーション切り替え.
	//-------------------------------------------------
	public Vector3 SetAnim( string name, string boneName )
	{
		if( m_Animation != null )
		{
			AnimationState state = GetStateFromName(name);
			if( state != null )
			{
				m_AnimState = state;

				// ルートモーションの為のボーンを探しワールド座標を取得.
				Transform bone = GetBoneTransform( boneName );
				Vector3 oldRootBonePos = Vector3.zero;
				// When the bone is not found, oldRootBonePos stays at zero and no root motion is
				// returned.
				if( bone != null ) oldRootBonePos = bone.position; 

				// 再生開始.
				m_Animation.Play( name );
				m_AnimCurrent = name;
				m_AnimState.time = 0;
				m_AnimEnd = false;
				m_AnimLoopEnd = false;

				// アニメーションを適用させ、位置調整.
				m_Animation.Sample();
				Play();

				// ルートモーションを検出し返す.
				bone = GetBoneTransform( boneName );
				if( bone != null )
				{
					// ボーンの位置をローカルに変換.
					Vector3 rootBoneLocalPos = m_Animation.transform.worldToLocalMatrix.MultiplyPoint3x4( oldRootBonePos );

					// ローカルに変換したボーン位置から、アニメーションしたボーンの位置を引き、ルートモーション分を割出す.
					Vector3 rootMotionLocalMatrix = rootBoneLocalPos - bone.localPosition;

					// ローカルをワールドに戻し.
					return m_Animation.transform.localToWorldMatrix * rootMotionLocalMatrix;
				}
			}
		}

		return Vector3.zero;
	}

	//-------------------------------------------------
	//! @brief アニメーション切り替え.
	//-------------------------------------------------
	public void SetAnim( string name )
	{
		if( m_Animation != null )
		{
			AnimationState state = GetStateFromName(name);
			if( state != null )
			{
				m_AnimState = state;
				m_Animation.Play( name );
				m_AnimCurrent = name;
				m_AnimState.time = 0;
				m_AnimEnd = false;
				m_AnimLoopEnd = false;
			}
			// This runs even for an unknown name. The flags are cleared while m_AnimState still
			// points at the previous clip, which then keeps playing.
			Play();
		}
	}

	//-------------------------------------------------
	//! @brief アニメーション切り替え( フェードあり ).
	//-------------------------------------------------
	public void SetAnimFade( string name )
	{
		if( m_Animation != null )
		{
			// Unlike SetAnim, an unknown name stores null here, so Update does nothing until a
			// valid clip is set.
			m_AnimState = GetStateFromName(name);
			if( m_AnimState != null )
			{
				m_Animation.CrossFade( name, m_AnimFadeTime );
				m_AnimCurrent = name;
				m_AnimState.time = 0;
				m_AnimEnd = false;
				m_AnimLoopEnd = false;
			}

			Play();
		}
	}

	//-------------------------------------------------
	//! @brief アニメーション名取得.
	//-------------------------------------------------
	public string GetAnim()
	{
		return m_AnimCurrent;
	}

	//-------------------------------------------------
	//! @brief この長さにしたい値から速度を割り出す.
	//-------------------------------------------------
	public void SetSpeedRate( float maxTime )
	{
		if( m_AnimState != null )
		{
			// アニメーションの長さを、速度で割り込む秒数を割り出す.
			AnimationClip clip = m_AnimState.clip;
			float rate = 1.0f;
			// The speed is chosen so the clip lasts maxTime seconds. For example, a 2-second clip
			// with maxTime 0.5 gives a speed of 4. With float division, a maxTime of 0 gives an
			// infinite speed.
			float speed = clip.length / maxTime * rate;
			// 速度を設定.
			m_AnimSpeed = speed;
		}
	}

	//-------------------------------------------------
	//! @brief スピードの設定( アニメーション速度は 1.0f 標準.  ).
	//-------------------------------------------------
	public void SetSpeed( float speed )
	{
		m_AnimSpeed = speed;
	}

	//-------------------------------------------------
	//! @brief スピードの取得.
	//-------------------------------------------------
	public float GetSpeed()
	{
		return m_AnimSpeed;
	}

	//-------------------------------------------------
	//! @brief アニメーション切り替え補間にかける時間.
	//-------------------------------------------------
	public void SetFadeTime( float time )
	{
		m_AnimFadeTime = time;
	}

	//-------------------------------------------------
	//! @brief アニメーション切り替え補間にかける時間取得.
	//-------------------------------------------------
	public float GetFadeTime()
	{
		return m_AnimFadeTime;
	}


	public AnimationState GetState()
	{
		return m_AnimState;
	}

	public float GetTime()
	{
		if( m_AnimState != null )
		{
			return m_AnimState.time;
		}

		return 0.0f;
	}

	public AnimationState GetStateFromName( string name )
	{
		// An empty name returns null without a lookup. For other names, the Animation indexer
		// returns null when no state has that name.
		if( m_Animation != null && name != string.Empty )
		{
			return m_Animation[name];
		}

		return null;
	}

	//-------------------------------------------------
	//! @brief 再生.
	//-------------------------------------------------
	public void Play()
	{
		// This only changes flags. It neither rewinds nor calls Unity's Play.
		m_AnimPlay = true;
		m_AnimEnd = false;
		m_AnimLoopEnd = false;
	}

	//-------------------------------------------------
	//! @brief 停止.
	//-------------------------------------------------
	public void Stop()
	{
		// Stop only clears the flag, so Update stops advancing and the pose stays where it is.
		m_AnimPlay = false;
	}

	//-------------------------------------------------
	//! @brief ラップモードの設定.
	//-------------------------------------------------
	public void SetWrapMode( WrapMode wrapMode )
	{
		// メンバにアニメーションが設定されているならば.
		if( m_AnimState != null )
		{
			m_AnimState.wrapMode = wrapMode;
		}
	}

	//-------------------------------------------------
	//! @brief 指定名のアニメーションか.
	//-------------------------------------------------
	public bool IsAnimState( string name )
	{
		if( m_Animation != null )
		{
			return GetStateFromName( name ) != null;
		}

		return false;
	}

	//-------------------------------------------------
	//! @brief 再生中かどうか.
	//-------------------------------------------------
	public bool IsPlay()
	{
		if( m_Animation != null )
		{
			return m_AnimPlay;
		}

		return false;
	}

	//-------------------------------------------------
	//! @brief アニメーションが終端まで行ったか.
	//-------------------------------------------------
	public bool IsEnd()
	{
		if( m_Animation != null )
		{
			return m_AnimEnd;
		}

		return false;
	}

	//-------------------------------------------------
	//! @brief アニメーションってループの終端まで行ったか.
	//-------------------------------------------------
	public bool IsLoopEnd()
	{
		if( m_Animation != null )
		{
			return m_AnimLoopEnd;
		}

		return false;
	}
}
