/*
 * Puts a localized string into the UILabel on this object. The key has the form
 * "array@set[field]". SetKey splits the key into its parts and then calls Refresh. Refresh picks a
 * category table by the localize type and writes the looked-up string into the label. Awake runs
 * this once. Calling Refresh again later updates the text after the message tables become valid.
 */
using UnityEngine;

public class UILocalizeLabel : MonoBehaviour {
	
	/// <summary>
	/// Chooses which message source and category Refresh reads from.
	/// </summary>
	private enum Localize_Type {
		PARAM_MESSAGE,			// UI/DRAW/DamageNumberのmessageに入っている文言はparam_Stringに入っている
		LOCAL_PARAM_MESSAGE,	// Local.propのmessageに入っている文言はparam_Stringに入っている
		TEXT_PARAM_MESSAGE,
	}

	[SerializeField] private Localize_Type		m_LocalizeType;
	[SerializeField] private string				m_Key;

	/// <summary>
	/// Kept from the last Refresh. If the source is invalid on a later call, the old table is used
	/// again.
	/// </summary>
	private appMessageParam.CategoryTable		m_CategoryTbl;
	private UILabel								m_Label;

	private string								m_ArrayKey = string.Empty;
	private string								m_SetKey = string.Empty;
	private string								m_FieldKey = string.Empty;

	void Awake(){

		m_Label = this.gameObject.GetComponent<UILabel>();

		SetKey( m_Key );
	}
		
	void Update () {
		if( !appMessageParam.isValid ){
			return;
		}
	}

	/// <summary>
	/// The label may be fetched here when Refresh runs before Awake has set it up.
	/// </summary>
	public void Refresh(){
		if( m_Label == null ){
			m_Label = this.gameObject.GetComponent<UILabel>();
			SetKey( m_Key );
		}

		switch( m_LocalizeType ){
		case Localize_Type.PARAM_MESSAGE:
			{
				if( appMessageParam.isValid ){
					m_CategoryTbl = appMessageParam.GetCategoryTable( appMessageParam.Category.UI );
				}
			}
			break;
		case Localize_Type.TEXT_PARAM_MESSAGE:
			{
				if( appMessageParam.isValid ){
					m_CategoryTbl = appMessageParam.GetCategoryTable( appMessageParam.Category.TEXT );
				}
			}
			break;
		case Localize_Type.LOCAL_PARAM_MESSAGE:
			{
				if( appLocalMessageParam.isValid ){
					m_CategoryTbl = appLocalMessageParam.GetCategoryTable( appLocalMessageParam.Category.COMMON );
				}
			}
			break;
		}

		// The label is left unchanged when no table has been loaded yet.
		if( m_CategoryTbl != null ){
			m_Label.text = m_CategoryTbl.GetString( m_ArrayKey, m_SetKey, m_FieldKey );
		}
	}

	// keyあり
	public void SetKey( string key ){
		m_Key = key;

		// For "A@B[C]", the split gives "A" and "B[C]". "A" becomes the array key, and "B[C]" is
		// handed to the sysHelper calls with '[' and ']' to get the set and field keys.
		string[] dat = m_Key.Split( '@' );
		// A key with no '@', or with more than one, leaves the earlier three keys as they were.
		if( dat.Length == 2 ){
			m_ArrayKey = dat[0];
			m_SetKey = sysHelper.GetStringRemove( dat[1], "[" );
			m_FieldKey = sysHelper.GetStringPickup( dat[1], '[', ']' );
		}

		Refresh();
	}
}
