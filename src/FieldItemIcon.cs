/*
 * Shows one status icon for a timed player item and removes it once that item's effect ends.
 * Initialize picks a sprite and one of three per-type update methods and stores the method in
 * m_Update. Ctrl then runs that method each time its owner calls it. Each update method reads the
 * Player singleton and works the same way. It starts the TweenAlpha blink when the remaining time
 * falls below BRINK_TIME. Otherwise it stops the blink and restores full opacity. It calls
 * DeleteObject once the effect is over.
 */
using UnityEngine;

// アイテムアイコン
public class FieldItemIcon : MonoBehaviour
{
	// アイコン種
	public enum Type
	{
		RUMBLE	= 0,		// I/O/O
		BREATH	= 1,		// I/O
		SCOPE	= 2,		// I
		NUM				// 数
	}

	System.Action m_Update;

	/// <summary>
	/// This is only a default, because Initialize replaces it with
	/// GameDefines.Instance.ITEMICON_BRINK_TIME, so GameDefines must have run its Awake first.
	/// </summary>
	float			BRINK_TIME			= 5f;	// 残り僅かと判断する時

	Type			m_ItemType;		// アイテム種
	UISprite		m_Sprite;		// 自身のスプライト
	TweenAlpha		m_TwAlpha;		// アルファ透明度変更

	// アイテム種
	public Type ItemType
	{
		get { return m_ItemType; }
	}

	// 初期化
	public void Initialize( Type type )
	{
		// アイテム情報
		m_ItemType = type;

		// 名前を付け直す
		this.gameObject.name = "Item_"+((int)type).ToString("000");

		// ブリンクタイム
		BRINK_TIME = GameDefines.Instance.ITEMICON_BRINK_TIME;

		// コンポーネント取得
		m_TwAlpha = gameObject.GetComponent<TweenAlpha>();
		// Setup continues only when both TweenAlpha and UISprite exist; otherwise m_Update is not
		// assigned and Ctrl does nothing.
		if( m_TwAlpha != null )
		{
			m_TwAlpha.enabled = false;

			m_Sprite = gameObject.GetComponent<UISprite>();
			if( m_Sprite != null )
			{
				m_Sprite.color = new Color( 1f, 1f, 1f, 1f );

				// アイコン種ごとにスプライト名取得
				string	spr_name = string.Empty;
				// NUM or any other value leaves the sprite name empty and does not assign
				// m_Update.
				switch( m_ItemType )
				{
				// トランスフォーム再使用可能
				case Type.RUMBLE:
					spr_name = "icon_rum";
					m_Update = _RumbleUpdate;
					break;

				// 抽出発動中
				case Type.BREATH:
					spr_name = "icon_breath";
					m_Update = _BreathUpdate;
					break;

				// 照準発動中
				case Type.SCOPE:
					spr_name = "icon_scope";
					m_Update = _ScopeUpdate;
					break;
				}

				// アイコンを切り替える
				m_Sprite.spriteName = spr_name;
			}
		}
	}

	// 操作
	public void Ctrl()
	{
		// 更新処理
		if( m_Update != null ) m_Update();
	}

	/// Update系関数

	// トランスフォーム再使用可能アイコンの点滅
	void _RumbleUpdate()
	{
		// プレイヤーがモンスター状態か
		if( Player.Instance.CurrentForm.TransformType == Player.TransformType.MONSTER )
		{
			// 残り時間
			float	remain_time = ((appTransformMonster)Player.Instance.CurrentForm).TransTime;
			// 残り僅かと判断する時
			if( remain_time < BRINK_TIME )
			{
				// TweenAlphaがOFFなら起動
				if( m_TwAlpha.enabled == false )
				{
					m_TwAlpha.enabled = true;
				}
			}

			// 残り圏外の場合
			else
			{
				// TweenAlphaがONなら解除
				if( m_TwAlpha.enabled == true )
				{
					m_TwAlpha.enabled = false;
					// Disabling the tween leaves alpha wherever it stopped, so the colour is reset
					// to opaque white.
					m_Sprite.color = new Color( 1f, 1f, 1f, 1f );
				}
			}
		}

		// モンスター状態でない場合は、アイコンを削除する
		else
		{
			DeleteObject();
		}
	}

	// 抽出発動中アイコンの点滅
	void _BreathUpdate()
	{
		// 引力発動中の場合
		if( Player.Instance.IsItemGravitate )
		{
			// 抽出時間
			float	time = Player.Instance.ItemGravitateTime;

			// 発動時間 - 残り僅かと判断する時
			float	remain_time = Player.Instance.ItemGravitateLimitTime - BRINK_TIME;

			// 残り僅かと判断される時間の場合
			if( time > remain_time )
			{
				// TweenAlphaがOFFなら起動
				if( m_TwAlpha.enabled == false )
				{
					m_TwAlpha.enabled = true;
				}
			}

			// 残り圏外の場合
			else
			{
				// TweenAlphaがONなら解除
				if( m_TwAlpha.enabled == true )
				{
					m_TwAlpha.enabled = false;
					m_Sprite.color = new Color( 1f, 1f, 1f, 1f );
				}
			}

			// 引力の制限時間が1000を超えたら削除する
			if( Player.Instance.ItemGravitateLimitTime > 1000f )
			{
				DeleteObject();
			}
		}

		// 引力発動中ではない場合は、アイコンを削除する
		else
		{
			DeleteObject();
		}
	}

	// 照準発動中アイコンの点滅
	void _ScopeUpdate()
	{
		// 照準発動中の場合
		if( Player.Instance.IsItemScope )
		{
			// 照準時間
			float	time = Player.Instance.ItemScopeTime;

			// 発動時間 - 残り僅かと判断する時
			float	remain_time = Player.Instance.ItemScopeLimitTime - BRINK_TIME;

			// 残り僅かと判断される時間の場合
			if( time > remain_time )
			{
				// TweenAlphaがOFFなら起動
				if( m_TwAlpha.enabled == false )
				{
					m_TwAlpha.enabled = true;
				}
			}

			// 残り圏外の場合
			else
			{
				// TweenAlphaがONなら解除
				if( m_TwAlpha.enabled == true )
				{
					m_TwAlpha.enabled = false;
					m_Sprite.color = new Color( 1f, 1f, 1f, 1f );
				}
			}

			// 照準の制限時間が1000を超えたら削除する
			if( Player.Instance.ItemScopeLimitTime > 1000f )
			{
				DeleteObject();
			}
		}

		// 照準発動中ではない場合は、アイコンを削除する
		else
		{
			DeleteObject();
		}
	}

	// オブジェクトを削除する
	void DeleteObject()
	{
		// 親の情報
		Transform	t = gameObject.transform.parent;
		if( t == null )
		{
			// 削除する
			Destroy( gameObject );
			return;
		}
		// Gridコンポーネント
		UIGrid	comp = t.GetComponent<UIGrid>();
		if( comp == null )
		{
			// 削除する
			Destroy( gameObject );
			return;
		}

		// Gridの配列から自身を削除する
		comp.RemoveChild( this.transform );

		// 削除する
		Destroy( gameObject );
	}
}
