/*
 * Shows a full-screen loading overlay as a persistent singleton whose look follows a stack of
 * requests. Create builds the overlay from a Resources prefab on first use, pushes a Request with
 * a fresh GUID to the front of the stack and rebuilds the UI from the front entry. Release removes
 * the matching entry wherever it sits and rebuilds again, hiding everything once the stack is
 * empty. Download and DownloadText requests keep the screen awake until none remain. While the
 * tips root is active, Update swaps in a random tips texture every few seconds.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// NowLoading.
/// </summary>
public class NowLoading : MonoBehaviour
{
	///////////////////////////////////////////////////////////////////////////
	#region DEFINE

	/// <summary>
	/// Type.
	/// </summary>
	public enum Type
	{
		/// <summary>
		/// The integer values of these members index LOADING_TEXTS, which holds one entry per
		/// member before Num, so a new member needs its text at the same position.
		/// </summary>
		Fade,
		Loading,
		LoadingText,
		Tips,
		Download,
		DownloadText,
		Connecting,
		Num
	}

	#endregion
	///////////////////////////////////////////////////////////////////////////
	#region CLASS

	/// <summary>
	/// Request.
	/// </summary>
	[System.Serializable]
	public class Request
	{
		private Type m_RequestType;
		/// <summary>
		/// Starts as Empty, but the constructor always replaces it.
		/// </summary>
		private System.Guid m_GUID = System.Guid.Empty;

		/// <summary>
		/// Each request gets a new GUID, so Release can pick out one request even when several
		/// share a type.
		/// </summary>
		public Request( Type type )
		{
			m_RequestType = type;
			m_GUID = System.Guid.NewGuid();
		}

		public Type RequestType
		{
			get{ return m_RequestType; }
		}

		public System.Guid GUID
		{
			get{ return m_GUID; }
		}
	}

	#endregion
	///////////////////////////////////////////////////////////////////////////
	#region VARIABLE

	/// <summary>
	/// Loading表示テキスト.
	/// </summary>
	private readonly string[] LOADING_TEXTS = new string[]
	{
		string.Empty,
		"Loading...",
		"Loading...",
		"Loading...",
		"Downloading...",
		"Downloading...",
		"Connecting...",
	};

	/// <summary>
	/// Tips表示変更間隔 [s].
	/// </summary>
	private readonly float TIPS_CHANGE_INTERVAL = 3.0f;

	/// <summary>
	/// Tipsテクスチャリスト.(デフォルトテクスチャ).
	/// </summary>
	[SerializeField]
	private List<Texture> m_TextureDefList = new List<Texture>();

	/// <summary>
	/// Tipsテクスチャリスト.
	/// </summary>
	private List<Texture> m_TextureList = new List<Texture>();

	/// <summary>
	/// 表示中のTips.
	/// </summary>
	private int m_TipsTextureIndex;

	/// <summary>
	/// Tips表示経過時間 [s].
	/// </summary>
	private float m_TipsTime;

	/// <summary>
	/// Background sprite.
	/// </summary>
	private UISprite m_SpriteBg;

	/// <summary>
	/// Tips root.
	/// </summary>
	private GameObject m_RootTips;

	/// <summary>
	/// Tips画像.
	/// </summary>
	private UITexture m_TextureTips;

	/// <summary>
	/// ゲージ root.
	/// </summary>
	private GameObject m_RootProgressBar;

	/// <summary>
	/// ゲージSprite.
	/// </summary>
	private UISprite m_SpriteProgressBar;

	/// <summary>
	/// ロード系表示情報 root.
	/// </summary>
	private GameObject m_RootLoadingInfo;

	/// <summary>
	/// ロード系表示情報ラベル.
	/// </summary>
	private UILabel m_LabelText;

	/// <summary>
	/// ロード系追加情報ラベル.
	/// </summary>
	private UILabel m_LabelSubText;

	/// <summary>
	/// 要求スタック.
	/// </summary>
	private List<Request> m_StackRequest = new List<Request>();

	/// <summary>
	/// Instance
	/// </summary>
	private static NowLoading instance;

	#endregion
	///////////////////////////////////////////////////////////////////////////
	#region PROPERTY

	/// <summary>
	/// Get current request.
	/// </summary>
	/// <value>The current request.</value>
	public Request CurrentRequest
	{
		get
		{
			// Index 0 is the newest request because Create inserts at the front; null means
			// nothing is pending.
			if( null == m_StackRequest || m_StackRequest.Count <= 0 )
				return null;

			return m_StackRequest[0];
		}
	}

	#endregion
	///////////////////////////////////////////////////////////////////////////

	/// <summary>
	/// Gets the instance.
	/// </summary>
	/// <value>The instance.</value>
	public static NowLoading Instance
	{
		get { return instance; }
	}

	/// <summary>
	/// 生成.
	/// </summary>
	/// <param name="type">Type.</param>
	public static System.Guid Create( Type type )
	{
		if( null == Instance )
		{
			// Runs only on the first request. The next lines rely on Awake of the NowLoading
			// component in the created object to assign instance before Instance is read.
			GameObject prefabNowLoadingRoot
				= Resources.Load("FilesBuiltin/Prefabs/UI/NowLoadingRoot") as GameObject;

			GameObject created = OP13Util.InstantiateUIObject(prefabNowLoadingRoot);
			// Keeps the prefab's local position and forces the scale to one.
			created.transform.localPosition = prefabNowLoadingRoot.transform.localPosition;
			created.transform.localScale = Vector3.one;
		}

		Request request = new Request( type );
		// Inserting at the front makes the newest request the one shown. For example,
		// Create(Loading) then Create(Download) gives [Download, Loading], and releasing Download
		// shows the Loading view again.
		Instance.m_StackRequest.Insert( 0, request );

		Instance.InitializeUI();

		// Stops the device from sleeping during downloads; Release restores the system setting
		// once no download request is left.
		if( type == Type.Download || type == Type.DownloadText )
		{
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
		}

		// The caller must keep this GUID and pass it to Release.
		return request.GUID;
	}

	/// <summary>
	/// 解放.
	/// </summary>
	public static void Release( System.Guid id )
	{
		if( null != Instance )
		{
			// If the GUID is not found, nothing is removed, but the sleep state and UI are still
			// recomputed below.
			if( null != Instance.CurrentRequest && Instance.m_StackRequest.Count > 0 )
			{
				// 最上位ならば削除
				if( Instance.CurrentRequest.GUID == id )
				{
					// Fast path for the request currently shown.
					Instance.m_StackRequest.RemoveAt( 0 );
				}
				else
				{
					// 指定位置を検索して削除
					for( int i = 0; i < Instance.m_StackRequest.Count; ++i )
					{
						// Removes only the first match, which is enough since each GUID is
						// generated per request.
						if( id == Instance.m_StackRequest[i].GUID )
						{
							Instance.m_StackRequest.RemoveAt( i );
							break;
						}
					}
				}
			}

			// Scans every remaining request. Releasing one of two download requests therefore
			// keeps the screen awake.
			bool isDownloadRequest = false;
			for( int i = 0; i < Instance.m_StackRequest.Count; ++i )
			{
				if( Instance.m_StackRequest[i].RequestType == Type.Download
					|| Instance.m_StackRequest[i].RequestType == Type.DownloadText )
				{
					isDownloadRequest = true;
					break;
				}
			}

			// ダウンロード要求がなければスリープ可ステートへ
			if( false == isDownloadRequest )
			{
				Screen.sleepTimeout = SleepTimeout.SystemSetting;
			}

			// Rebuilds from the new front request, or hides everything when the stack is empty.
			Instance.InitializeUI();
		}
	}

	#region UNITY_FUNCTION
	//---------------------------------------------------------------------------
	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake()
	{
		// Create depends on this assignment. DontDestroyOnLoad keeps the overlay and its stack
		// alive across scene loads.
		instance = this;
		DontDestroyOnLoad( gameObject );
		{
			// 初期化
			GameObject objSpriteBg = gameObject.FindChild( "LoadingBg" );
			if( null != objSpriteBg )
			{
				m_SpriteBg = objSpriteBg.GetComponent<UISprite>();
			}

			m_RootTips = gameObject.FindChild( "LoadingTips" );
			if( null != m_RootTips )
			{
				GameObject objTextureTips = m_RootTips.FindChild( "TextureTips" );
				if( null != objTextureTips )
				{
					m_TextureTips = objTextureTips.GetComponent<UITexture>();
				}
			}

			m_RootProgressBar = gameObject.FindChild( "ProgressBar" );
			if( null != m_RootProgressBar )
			{
				GameObject objSpriteProgressBar = m_RootProgressBar.FindChild( "SpriteGauge" );
				if( null != objSpriteProgressBar )
				{
					m_SpriteProgressBar = objSpriteProgressBar.GetComponent<UISprite>();
				}
			}

			m_RootLoadingInfo = gameObject.FindChild( "LoadingInfo" );
			if( null != m_RootLoadingInfo )
			{
				GameObject objLabelText = m_RootLoadingInfo.FindChild( "LabelText" );
				if( null != objLabelText )
				{
					m_LabelText = objLabelText.GetComponent<UILabel>();
				}

				GameObject objLabelSubText = m_RootLoadingInfo.FindChild( "LabelSubText" );
				if( null != objLabelSubText )
				{
					m_LabelSubText = objLabelSubText.GetComponent<UILabel>();
					if( null != m_LabelSubText )
					{
						m_LabelSubText.text = string.Empty;
					}
				}
			}
		}

		{	// Tipsテクスチャリストを初期化
			// Builds the tips rotation from the serialized default textures.
			ClearTipsTextures();
			AddTipsDefTextures();
		}

		// The overlay starts hidden until a request arrives.
		InitializeUIInactive(); // 非表示
	}

	/// <summary>
	/// Start this instance.
	/// </summary>
	private System.Collections.IEnumerator Start()
	{
		// Waits for Load, which only yields a single frame.
		yield return StartCoroutine( Load() );
	}

	private System.Collections.IEnumerator Load()
	{
		yield return 0;
	}

	/// <summary>
	/// Initialize UI.
	/// </summary>
	private void InitializeUI()
	{
		// An empty stack hides every part and clears both labels.
		if( null == CurrentRequest )
		{
			InitializeUIInactive();
			return;
		}

		// Each request type sets up its own view.
		switch( CurrentRequest.RequestType )
		{
		case Type.Fade: InitializeUIFade(); break;
		case Type.Loading: InitializeUILoading(); break;
		case Type.LoadingText: InitializeUILoadingText(); break;
		case Type.Download: InitializeUIDownload(); break;
		case Type.DownloadText: InitializeUIDownloadText(); break;
		case Type.Tips: InitializeUITips(); break;
		case Type.Connecting: InitializeUIConnecting(); break;
		default: break;
		}
	}

	/// <summary>
	/// Initialize UI inactive.
	/// </summary>
	private void InitializeUIInactive()
	{
		SetVisible( m_SpriteBg.gameObject, false );
		SetVisible( m_RootProgressBar, false );
		SetVisible( m_RootTips, false );
		SetVisible( m_RootLoadingInfo, false );

		if( null != m_LabelText ){ m_LabelText.text = string.Empty; }
		if( null != m_LabelSubText ){ m_LabelSubText.text = string.Empty; }
	}

	/// <summary>
	/// Initialize UI fade.
	/// </summary>
	private void InitializeUIFade()
	{
		SetVisible( m_SpriteBg.gameObject, true );
		SetVisible( m_RootProgressBar, false );
		SetVisible( m_RootTips, false );
		SetVisible( m_RootLoadingInfo, false );

		if( null != m_LabelText ){ m_LabelText.text = LOADING_TEXTS[ (int)Type.Fade ]; }
		if( null != m_LabelSubText ){ m_LabelSubText.text = string.Empty; }
	}

	/// <summary>
	/// Initialize UI loading.
	/// </summary>
	private void InitializeUILoading()
	{
		SetVisible( m_SpriteBg.gameObject, true );
		SetVisible( m_RootProgressBar, false );
		SetVisible( m_RootTips, false );
		SetVisible( m_RootLoadingInfo, true );

		if( null != m_LabelText ){ m_LabelText.text = LOADING_TEXTS[ (int)Type.Loading ]; }
		if( null != m_LabelSubText ){ m_LabelSubText.text = string.Empty; }
	}

	/// <summary>
	/// Initialize UI loading text.
	/// </summary>
	private void InitializeUILoadingText()
	{
		// Only turns the info root on and leaves the background, bar and tips as the previous view
		// left them. DownloadText, Tips and Connecting work the same way.
		SetVisible( m_RootLoadingInfo, true );
		if( null != m_LabelText ){ m_LabelText.text = LOADING_TEXTS[ (int)Type.LoadingText ]; }
		if( null != m_LabelSubText ){ m_LabelSubText.text = string.Empty; }
	}

	/// <summary>
	/// Initialize UI download.
	/// </summary>
	private void InitializeUIDownload()
	{
		SetVisible( m_SpriteBg.gameObject, true );
		SetVisible( m_RootProgressBar, true );
		SetVisible( m_RootTips, true );
		SetVisible( m_RootLoadingInfo, true );

		// Unlike the other full views, the sub text is left untouched, so text a caller set
		// survives a rebuild.
		if( null != m_LabelText ){ m_LabelText.text = LOADING_TEXTS[ (int)Type.Download ]; }
	}

	/// <summary>
	/// Initialize UI download text.
	/// </summary>
	private void InitializeUIDownloadText()
	{
		SetVisible( m_RootLoadingInfo, true );
		if( null != m_LabelText ){ m_LabelText.text = LOADING_TEXTS[ (int)Type.DownloadText ]; }
	}

	/// <summary>
	/// Initialize UI tips.
	/// </summary>
	private void InitializeUITips()
	{
		SetVisible( m_SpriteBg.gameObject, true );
		SetVisible( m_RootProgressBar, false );
		SetVisible( m_RootTips, true );
	}

	/// <summary>
	/// Initialize UI connecting.
	/// </summary>
	private void InitializeUIConnecting()
	{
		SetVisible( m_RootLoadingInfo, true );
		if( null != m_LabelText ){ m_LabelText.text = LOADING_TEXTS[ (int)Type.Connecting ]; }
	}

	/// <summary>
	/// Sets the visible.
	/// </summary>
	/// <param name="target">Target.</param>
	/// <param name="activate">If set to <c>true</c> activate.</param>
	private void SetVisible( GameObject target, bool activate )
	{
		// SetActive is called only when the state actually changes.
		if( null != target && target.activeSelf != activate )
		{
			target.SetActive( activate );
		}
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update()
	{
		// Tips rotate only while their root is active, as set by the Download and Tips views.
		if( null != m_RootTips && m_RootTips.activeSelf )
		{
			if( null != m_TextureTips )
			{
				// If no texture is assigned yet, one is shown at once instead of waiting a full
				// interval.
				if( null == m_TextureTips.mainTexture )
				{	// まだ表示されてない画像ならば即表示
					NextTips();
				}

				// NextTips resets m_TipsTime to zero through ResetTips, so with the 3.0 s interval
				// a new tip appears just after 3 s have built up.
				m_TipsTime += sysTimerManager.DeltaTime;
				if( m_TipsTime > TIPS_CHANGE_INTERVAL )
				{
					NextTips(); // TIPS表示変更
				}
			}
		}
	}

	/// <summary>
	/// Sets the load display text.
	/// </summary>
	public void SetText( string text )
	{
		if( null != m_LabelText )
		{
			m_LabelText.text = text;
		}
	}

	/// <summary>
	/// Gets the sub text.
	/// </summary>
	/// <returns>The sub text.</returns>
	public string GetSubText()
	{
		if( null != m_LabelSubText )
		{
			return m_LabelSubText.text;
		}

		// Returns null when the sub text label was not found.
		return null;
	}

	/// <summary>
	/// Sets additional information text.
	/// </summary>
	public void SetSubText( string text )
	{
		if( null != m_LabelSubText )
		{
			m_LabelSubText.text = text;
		}
	}

	/// <summary>
	/// ProgressBar再設定.
	/// </summary>
	public void SetProgress( float val )
	{
		if( null != m_SpriteProgressBar )
		{
			// The value is written to fillAmount as given, with no clamping here.
			m_SpriteProgressBar.fillAmount = val;
		}
	}

	/// <summary>
	/// TIPSリセット.
	/// </summary>
	private void ResetTips()
	{
		if( null == m_TextureList )
			return;

		// An index out of range is wrapped to 0. For example, if the list shrank to 2 entries
		// while the index was 4, the first texture is shown.
		if( 0 > m_TipsTextureIndex || m_TextureList.Count <= m_TipsTextureIndex )
		{
			m_TipsTextureIndex = 0;
		}

		if( null != m_TextureTips )
		{
			m_TextureTips.mainTexture = m_TextureList[ m_TipsTextureIndex ];
		}
		// Restarts the interval timer that Update checks.
		m_TipsTime = 0.0f;
	}

	/// <summary>
	/// TIPSリセット.
	/// </summary>
	private void ResetTips( int index )
	{
		// Sets the index, then lets ResetTips range-check it and show the texture.
		m_TipsTextureIndex = index;
		ResetTips();
	}

	/// <summary>
	/// 次の表示.
	/// </summary>
	public void NextTips()
	{
		// With no textures there is nothing to rotate, and the current tip stays as it is.
		if( null == m_TextureList || m_TextureList.Count <= 0 )
			return;

		// ランダム
		int timeout = m_TextureList.Count;
		int next = m_TipsTextureIndex + 1;
		while( true )
		{
			// Draws a random index, with the upper bound exclusive, up to Count times to avoid
			// repeating the current tip. For example, with Count 3 and index 1 it stops at the
			// first draw of 0 or 2. With a single texture, the timeout ends the loop and the same
			// tip stays.
			next = Random.Range( 0, m_TextureList.Count );
			if( m_TipsTextureIndex != next )
				break;

			// 次が同じでタイムアウトになったら
			if( --timeout <= 0 )
				break;
		}

		m_TipsTextureIndex = next;
		ResetTips();
	}

	/// <summary>
	/// ローディングTipsリストのクリア
	/// </summary>
	public void ClearTipsTextures()
	{
		// Only the working list is cleared; m_TextureDefList still holds the defaults for
		// AddTipsDefTextures.
		m_TextureList.Clear();
	}

	/// <summary>
	/// ローディングTipsリストにデフォルトTexturesを追加.
	/// </summary>
	public void AddTipsDefTextures()
	{
		// Appends the defaults. Calling this twice adds duplicates, which makes those textures
		// more likely to be drawn.
		m_TextureList.AddRange( m_TextureDefList );
	}

	/// <summary>
	/// ローディングTipsリストに追加.
	/// </summary>
	public void AddTipsTextures( Texture tex )
	{
		// Added textures join the rotation from the next NextTips call.
		m_TextureList.Add( tex );
	}

	/// <summary>
	/// ローディングTipsリストに追加.
	/// </summary>
	public void AddTipsTextures( Texture[] tex )
	{
		m_TextureList.AddRange( tex );
	}

	#endregion UNITY_FUNCTION
}
