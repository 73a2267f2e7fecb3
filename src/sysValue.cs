/*
 * Stores named values of one declared kind each, keeping an edit-time text copy and a separate
 * play-time boxed copy. Every private setter and getter checks Application.isPlaying: in the
 * editor it writes or parses the string in m_Serialize, which Unity saves, and while playing it
 * uses the unserialized object in m_Work. Reset turns the saved string into the working value, and
 * sysValueList.Initialize and Clear run it for every entry. Public v_ properties convert between
 * kinds on the fly, while GameObject and UILabel kinds keep their target in m_Obj. sysValueList
 * finds entries by key, adds them only when the key is new, and routes SetField and GetField calls
 * to these properties.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

#region sysValue

/// <summary>
/// One keyed value whose m_Type, fixed at construction, decides which backing field the conversion
/// properties read and write.
/// </summary>
[System.Serializable]
public class sysValue
{
	/// <summary>
	/// Kind chosen by a constructor; nothing else in the class changes it.
	/// </summary>
	[UnityEngine.SerializeField]
	private sysValue.Type	m_Type;
	/// <summary>
	/// Lookup name used by sysValueList, matched exactly and case-sensitively.
	/// </summary>
	[UnityEngine.SerializeField]
	private string			m_Key;
	/// <summary>
	/// Target for GameObject and UILabel kinds; a UILabel kind stores the label's GameObject and
	/// looks the component up again on each access.
	/// </summary>
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject m_Obj;
	/// <summary>
	/// Edit-mode value as text, written by setters while not playing and parsed back by the getters
	/// and by Reset.
	/// </summary>
	[UnityEngine.SerializeField]
	private string			m_Serialize;

	/// <summary>
	/// Play-mode value as a boxed bool, int, float, string or vector; it has no serialization
	/// attribute, so only play-mode setters, Reset and the copy constructor give it a value.
	/// </summary>
	private object			m_Work;

	/// <summary>
	/// NONE, GameObject and UILabel get no default value in the typed constructor, and Reset sets
	/// m_Work to null for them.
	/// </summary>
	public	enum Type
	{
		NONE,
		Bool,
		Int,
		Float,
		String,
		Vector2,
		Vector3,
		Vector4,
		GameObject,
		UILabel,
	}

	/// <summary>
	/// Copies every field, sharing the same m_Obj reference and boxed m_Work, so the copy reads the
	/// same value in either mode.
	/// </summary>
	public sysValue(sysValue v)
	{
		this.m_Type = v.m_Type;
		this.m_Key = v.m_Key;
		this.m_Obj = v.m_Obj;
		this.m_Serialize = v.m_Serialize;
		this.m_Work = v.m_Work;
	}

	/// <summary>
	/// Each value kind gets its zero default through its setter, so in play mode only m_Work is
	/// filled and m_Serialize stays null, while in the editor the reverse holds.
	/// </summary>
	public sysValue(sysValue.Type type, string key)
	{
		this.m_Type = type;
		this.m_Key = key;
		this.m_Obj = null;
		this.m_Serialize = null;
		this.m_Work = null;

		switch( type )
		{
		case	sysValue.Type.Bool:		this.SetBool(false);						break;
		case	sysValue.Type.Int:		this.SetInt(0);								break;
		case	sysValue.Type.Float:	this.SetFloat(0.0f);						break;
		case	sysValue.Type.String:	this.SetString(string.Empty);				break;
		case	sysValue.Type.Vector2:	this.SetVector2(UnityEngine.Vector2.zero);	break;
		case	sysValue.Type.Vector3:	this.SetVector3(UnityEngine.Vector3.zero);	break;
		case	sysValue.Type.Vector4:	this.SetVector4(UnityEngine.Vector4.zero);	break;
		case	sysValue.Type.GameObject:	this.m_Obj = null;						break;
		case	sysValue.Type.UILabel:	this.m_Obj = null;							break;
		}
	}

	/// <summary>
	/// Each value constructor stores through the matching setter, so whether m_Serialize or m_Work
	/// receives the value depends on Application.isPlaying at construction time.
	/// </summary>
	public sysValue(string key, bool value)
	{
		this.m_Type = sysValue.Type.Bool;
		this.m_Key = key;
		this.m_Obj = null;
		this.m_Serialize = null;
		this.SetBool(value);
	}

	public sysValue(string key, int value)
	{
		this.m_Type = sysValue.Type.Int;
		this.m_Key = key;
		this.m_Obj = null;
		this.m_Serialize = null;
		this.SetInt(value);
	}

	public sysValue(string key, float value)
	{
		this.m_Type = sysValue.Type.Float;
		this.m_Key = key;
		this.m_Obj = null;
		this.m_Serialize = null;
		this.SetFloat(value);
	}

	public sysValue(string key, string value)
	{
		this.m_Type = sysValue.Type.String;
		this.m_Key = key;
		this.m_Obj = null;
		this.m_Serialize = null;
		this.SetString(value);
	}

	public sysValue(string key, UnityEngine.Vector2 value)
	{
		this.m_Type = sysValue.Type.Vector2;
		this.m_Key = key;
		this.m_Obj = null;
		this.m_Serialize = null;
		this.SetVector2(value);
	}

	public sysValue(string key, UnityEngine.Vector3 value)
	{
		this.m_Type = sysValue.Type.Vector3;
		this.m_Key = key;
		this.m_Obj = null;
		this.m_Serialize = null;
		this.SetVector3(value);
	}

	public sysValue(string key, UnityEngine.Vector4 value)
	{
		this.m_Type = sysValue.Type.Vector4;
		this.m_Key = key;
		this.m_Obj = null;
		this.m_Serialize = null;
		this.SetVector4(value);
	}

	public sysValue(string key, GameObject obj)
	{
		this.m_Type = sysValue.Type.GameObject;
		this.m_Key = key;
		this.m_Obj = obj;
		this.m_Serialize = null;
		this.m_Work = null;
	}

	/// <summary>
	/// obj must not be null, since its gameObject is read here; only that GameObject is stored.
	/// </summary>
	public sysValue(string key, UILabel obj)
	{
		this.m_Type = sysValue.Type.UILabel;
		this.m_Key = key;
		this.m_Obj = obj.gameObject;
		this.m_Serialize = null;
		this.m_Work = null;
	}

	public sysValue.Type type
	{
		get { return this.m_Type; }
	}

	/// <summary>
	/// A renamed entry can end up sharing its key with another one, and list lookups then return
	/// the first match in list order.
	/// </summary>
	public	string	key
	{
		set{ this.m_Key = value;	}
		get{ return this.m_Key;		}
	}

	/// <summary>
	/// Rebuilds m_Work from m_Serialize. For bool, int and float a failed or null parse leaves
	/// m_Work as it was; the String kind copies the text even when null; vector kinds skip a null
	/// string.
	/// </summary>
	public void Reset()
	{
		switch( this.m_Type )
		{
		case sysValue.Type.Bool:
		{
			bool	p;

			if( bool.TryParse(this.m_Serialize, out p) )
				this.m_Work = p;
		}
		break;
		
		case sysValue.Type.Int:
		{
			int	p;

			if( int.TryParse(this.m_Serialize, out p) )
				this.m_Work = p;
		}
		break;
		
		case sysValue.Type.Float:
		{
			float	p;
			
			// A saved "2.5" becomes a boxed 2.5f, while text like "abc" fails TryParse and keeps
			// the previous m_Work.
			if( float.TryParse(this.m_Serialize, out p) )
				this.m_Work = p;
		}
		break;
		
		case sysValue.Type.String:
			this.m_Work = this.m_Serialize;
			break;
		
		case sysValue.Type.Vector2:
			if( this.m_Serialize != null ) this.m_Work = Vector2_Parse(this.m_Serialize);
			break;
		
		case sysValue.Type.Vector3:
			if( this.m_Serialize != null ) this.m_Work = Vector3_Parse(this.m_Serialize);
			break;
		
		case sysValue.Type.Vector4:
			if( this.m_Serialize != null ) this.m_Work = Vector4_Parse(this.m_Serialize);
			break;

		// These kinds keep their data in m_Obj or nowhere, so the working slot is cleared; m_Obj
		// itself is not touched.
		default:
			this.m_Work = null;
			break;
		}
	}

	//============================================================
	// Bool
	private void SetBool(bool value)
	{
		// While playing, the value lands only in m_Work and the saved string is left unchanged, so
		// play-mode writes never reach m_Serialize; every Set method below splits the same way.
		if( UnityEngine.Application.isPlaying == true )
		{
			m_Work = value;
		}
		else
		{
			m_Serialize = value.ToString();
		}
	}

	/// <summary>
	/// In play mode m_Work must already hold a boxed bool, or the unboxing cast throws; in the
	/// editor bool.Parse needs m_Serialize to read "True" or "False" in any letter case.
	/// </summary>
	private bool GetBool()
	{
		if( UnityEngine.Application.isPlaying == true )
		{
			return (bool)m_Work;
		}
		
		return bool.Parse(m_Serialize);
	}
	
	public bool	v_bool
	{
		// Only Bool, Int, Float and String kinds accept a bool; true becomes 1, 1.0f or "True",
		// and every other kind ignores the write.
		set
		{
			switch( this.m_Type )
			{
			case	sysValue.Type.Bool:		this.SetBool( value );							break;
			case	sysValue.Type.Int:		this.SetInt( (value)?(1):(0) );					break;
			case	sysValue.Type.Float:	this.SetFloat( (value)?(1.0f):(0.0f) );			break;
			case	sysValue.Type.String:	this.SetString( value.ToString() );				break;
			}
		}
		get
		{
			// Int and Float kinds read as true only for exactly 1, so a stored 2 or 0.5f reads
			// false; a String kind parses "true" or "True" and otherwise falls back to false.
			switch( this.m_Type )
			{
			case	sysValue.Type.Bool:		return this.GetBool();							break;
			case	sysValue.Type.Int:		return this.GetInt()==1;						break;
			case	sysValue.Type.Float:	return this.GetFloat()==1.0f;					break;
			case	sysValue.Type.String:
			{
				bool	p;

				if( bool.TryParse(this.GetString(), out p) )
					return p;

				break;
			}
			}

			return false;
		}
	}

	//============================================================
	// Int
	private void SetInt(int value)
	{
		if( UnityEngine.Application.isPlaying == true )
		{
			m_Work = value;
		}
		else
		{
			m_Serialize = value.ToString();
		}
	}

	private int GetInt()
	{
		if( UnityEngine.Application.isPlaying == true )
		{
			return (int)m_Work;
		}
		
		return int.Parse(m_Serialize);
	}
	
	public int	v_int
	{
		set
		{
			// A Bool kind becomes true only for 1, so 5 stores false; a Float kind gets the int
			// widened, and a String kind its decimal text.
			switch( this.m_Type )
			{
			case	sysValue.Type.Bool:		this.SetBool( (value==1)?(true):(false) );		break;
			case	sysValue.Type.Int:		this.SetInt( value );							break;
			case	sysValue.Type.Float:	this.SetFloat( value );							break;
			case	sysValue.Type.String:	this.SetString( value.ToString() );				break;

			// UILabel setters write text to the label, and do nothing while m_Obj is null.
			case	sysValue.Type.UILabel:
			{
				UILabel label = (this.m_Obj!=null)?(this.m_Obj.GetComponent<UILabel>()):(null);
				if( label != null )
				{
					label.text = value.ToString();
				}
			}
			break;
			}
		}
		get
		{
			// The Float kind truncates toward zero, so 2.9f reads 2 and -2.9f reads -2.
			switch( this.m_Type )
			{
			case	sysValue.Type.Bool:		return (this.GetBool())?(1):(0);				break;
			case	sysValue.Type.Int:		return this.GetInt();							break;
			case	sysValue.Type.Float:	return (int)this.GetFloat();					break;
			case	sysValue.Type.String:
			{
				int	p;

				if( int.TryParse(this.GetString(), out p) )
					return p;

				break;
			}

			// A UILabel kind parses the label text as a whole number, so "12" gives 12 while
			// "12.5" or an empty label falls through to 0.
			case	sysValue.Type.UILabel:
			{
				UILabel label = (this.m_Obj!=null)?(this.m_Obj.GetComponent<UILabel>()):(null);
				if( label != null )
				{
					int	i;
					if( int.TryParse(label.text, out i) == true )
					{
						return i;
					}
				}
				}
				break;
			}

			return 0;
		}
	}

	//============================================================
	// Float
	private void SetFloat(float value)
	{
		if( UnityEngine.Application.isPlaying == true )
		{
			m_Work = value;
		}
		else
		{
			m_Serialize = value.ToString();
		}
	}

	private float GetFloat()
	{
		if( UnityEngine.Application.isPlaying == true )
		{
			return (float)m_Work;
		}
		
		return float.Parse(m_Serialize);
	}
	
	public float	v_float
	{
		set
		{
			switch( this.m_Type )
			{
			// A Bool kind is true only for exactly 1.0f; an Int kind truncates, so 3.7f stores 3
			// and -3.7f stores -3.
			case	sysValue.Type.Bool:		this.SetBool( (value==1.0f)?(true):(false) );	break;
			case	sysValue.Type.Int:		this.SetInt( (int)value );						break;
			case	sysValue.Type.Float:	this.SetFloat( value );							break;
			case	sysValue.Type.String:	this.SetString( value.ToString() );				break;

			case	sysValue.Type.UILabel:
			{
				UILabel label = (this.m_Obj!=null)?(this.m_Obj.GetComponent<UILabel>()):(null);
				if( label != null )
				{
					label.text = value.ToString();
				}
			}
			break;
			}
		}
		get
		{
			switch( this.m_Type )
			{
			case	sysValue.Type.Bool:		return (this.GetBool())?(1.0f):(0.0f);			break;
			// The Int kind is widened back to float, so the result never carries a fraction.
			case	sysValue.Type.Int:		return (int)this.GetInt();						break;
			case	sysValue.Type.Float:	return this.GetFloat();

			case	sysValue.Type.String:
			{
				float	p;

				if( float.TryParse(this.GetString(), out p) )
					return p;

				break;
			}

			// Label text that float.TryParse rejects, including an empty label, yields 0.0f.
			case	sysValue.Type.UILabel:
			{
				UILabel label = (this.m_Obj!=null)?(this.m_Obj.GetComponent<UILabel>()):(null);
				if( label != null )
				{
					float	f;
					if( float.TryParse(label.text, out f) == true )
					{
						return f;
					}
				}
				}
				break;
			}

			return 0.0f;
		}
	}

	//============================================================
	// String
	private void SetString(string value)
	{
		if( UnityEngine.Application.isPlaying == true )
		{
			m_Work = value;
		}
		else
		{
			m_Serialize = value;
		}
	}
	
	/// <summary>
	/// A null m_Work gives null here rather than throwing, because string is a reference type.
	/// </summary>
	private string GetString()
	{
		if( UnityEngine.Application.isPlaying == true )
		{
			return (string)m_Work;
		}
		
		return m_Serialize;
	}
	
	public string	v_string
	{
		set
		{
			// Text that does not parse sets false, 0 or 0.0f instead of keeping the old value, so
			// writing "abc" to an Int kind stores 0.
			switch( this.m_Type )
			{
			case	sysValue.Type.Bool:
			{
				bool	p;

				if( bool.TryParse(value, out p) == true )
					this.SetBool( p );
				else
					this.SetBool( false );
				break;
			}

			case	sysValue.Type.Int:
			{
				int	p;

				if( int.TryParse(value, out p) == true )
					this.SetInt( p );
				else
					this.SetInt( 0 );
				break;
			}

			case	sysValue.Type.Float:
			{
				float	p;

				if( float.TryParse(value, out p) == true )
					this.SetFloat( p );
				else
					this.SetFloat( 0.0f );
				break;
			}

			case	sysValue.Type.String:
				this.SetString( value  );
				break;

			case	sysValue.Type.UILabel:
			{
				UILabel label = (this.m_Obj!=null)?(this.m_Obj.GetComponent<UILabel>()):(null);
				if( label != null )
				{
					label.text = value;
				}
			}
			break;
			}
		}
		get
		{
			// Vector, GameObject and NONE kinds, and a UILabel kind without a label component,
			// read as string.Empty.
			switch( this.m_Type )
			{
			case	sysValue.Type.Bool:		return this.GetBool().ToString();
			case	sysValue.Type.Int:		return this.GetInt().ToString();
			case	sysValue.Type.Float:	return this.GetFloat().ToString();
			case	sysValue.Type.String:	return this.GetString();
			case	sysValue.Type.UILabel:
			{
				UILabel label = (this.m_Obj!=null)?(this.m_Obj.GetComponent<UILabel>()):(null);
				if( label != null )
				{
					return label.text;
				}
			}
			break;
			}

			return string.Empty;
		}
	}

	//============================================================
	// Vector2
	static public UnityEngine.Vector2 Vector2_Parse(string value)
	{
		// Trim strips every leading and trailing parenthesis, so "(0.25, 1.5)" becomes "0.25, 1.5"
		// and splits into "0.25" and " 1.5"; float.Parse accepts the leading space, giving (0.25,
		// 1.5). value must not be null, and a part that is not a number throws.
		string[]	values = value.Trim('(', ')').Split(',');
		// Any other part count, such as a three-part string, yields Vector2.zero instead of
		// throwing.
		if( values.Length == 2 )
		{
			return new UnityEngine.Vector2( float.Parse(values[0]), float.Parse(values[1]) );
		}
		
		return UnityEngine.Vector2.zero;
	}
	
	private void SetVector2(UnityEngine.Vector2 value)
	{
		if( UnityEngine.Application.isPlaying == true )
		{
			m_Work = value;
		}
		else
		{
			// The round-trip format keeps each part exact, so 0.25 is saved as "0.25" in the editor.
			m_Serialize = value.ToString("R");
		}
	}
	
	/// <summary>
	/// Play mode needs a boxed Vector2 in m_Work; in the editor the saved "(x, y)" text is parsed
	/// back.
	/// </summary>
	private UnityEngine.Vector2 GetVector2()
	{
		if( UnityEngine.Application.isPlaying == true )
		{
			return (UnityEngine.Vector2)m_Work;
		}
		
		return Vector2_Parse(m_Serialize);
	}
	
	public UnityEngine.Vector2	v_Vector2
	{
		// Writes to a non-Vector2 kind are ignored and reads return Vector2.zero; no conversion
		// between kinds is attempted, and v_Vector3 and v_Vector4 follow the same rule.
		set	{ if( this.m_Type == sysValue.Type.Vector2 ) this.SetVector2( value );	}
		get	{ if( this.m_Type == sysValue.Type.Vector2 ) return this.GetVector2();	return UnityEngine.Vector2.zero; }
	}

	//============================================================
	// Vector3
	static public UnityEngine.Vector3 Vector3_Parse(string value)
	{
		// Same parsing as Vector2_Parse with three parts: "(1, 2, 3)" gives (1, 2, 3), and any
		// other count gives zero.
		string[]	values = value.Trim('(', ')').Split(',');
		if( values.Length == 3 )
		{
			return new UnityEngine.Vector3( float.Parse(values[0]), float.Parse(values[1]), float.Parse(values[2]) );
		}
		
		return UnityEngine.Vector3.zero;
	}
	
	private void SetVector3(UnityEngine.Vector3 value)
	{
		if( UnityEngine.Application.isPlaying == true )
		{
			m_Work = value;
		}
		else
		{
			m_Serialize = value.ToString("R");
		}
	}
	
	private UnityEngine.Vector3 GetVector3()
	{
		if( UnityEngine.Application.isPlaying == true )
		{
			return (UnityEngine.Vector3)m_Work;
		}
		
		return Vector3_Parse(m_Serialize);
	}
	
	public UnityEngine.Vector3	v_Vector3
	{
		set	{ if( this.m_Type == sysValue.Type.Vector3 ) this.SetVector3( value );	}
		get	{ if( this.m_Type == sysValue.Type.Vector3 ) return this.GetVector3();	return UnityEngine.Vector3.zero; }
	}

	//============================================================
	// Vector4
	static public UnityEngine.Vector4 Vector4_Parse(string value)
	{
		// Exactly four parts are required, as in "(0, 0, 1, 1)"; other counts give zero.
		string[]	values = value.Trim('(', ')').Split(',');
		if( values.Length == 4 )
		{
			return new UnityEngine.Vector4( float.Parse(values[0]), float.Parse(values[1]), float.Parse(values[2]), float.Parse(values[3]) );
		}
		
		return UnityEngine.Vector4.zero;
	}
	
	private void SetVector4(UnityEngine.Vector4 value)
	{
		if( UnityEngine.Application.isPlaying == true )
		{
			m_Work = value;
		}
		else
		{
			m_Serialize = value.ToString("R");
		}
	}
	
	private UnityEngine.Vector4 GetVector4()
	{
		if( UnityEngine.Application.isPlaying == true )
		{
			return (UnityEngine.Vector4)m_Work;
		}
		
		return Vector4_Parse(m_Serialize);
	}
	
	public UnityEngine.Vector4	v_Vector4
	{
		set	{ if( this.m_Type == sysValue.Type.Vector4 ) this.SetVector4( value );	}
		get	{ if( this.m_Type == sysValue.Type.Vector4 ) return this.GetVector4();	return UnityEngine.Vector4.zero; }
	}

	//============================================================
	// GameObject
	//============================================================

	public GameObject	v_GameObject
	{
		// Only a GameObject kind can be retargeted here, while reading returns m_Obj for both
		// GameObject and UILabel kinds.
		set	{ if( this.m_Type == sysValue.Type.GameObject ) this.m_Obj = value; }
		
		get
		{
			switch( this.m_Type )
			{
			case	sysValue.Type.GameObject:	return this.m_Obj;
			case	sysValue.Type.UILabel:		return this.m_Obj;
			}

			return null;
		}
	}
	
	public UILabel			v_UILabel
	{
		set
		{
			switch( this.m_Type )
			{
			// Both kinds store the label's GameObject, so a GameObject kind ends up holding the
			// object the label sits on, and a null label clears m_Obj.
			case	sysValue.Type.GameObject: this.m_Obj = (value!=null)?(value.gameObject):(null);		break;
			case	sysValue.Type.UILabel:	this.m_Obj = (value!=null)?(value.gameObject):(null);			break;
			}
		}

		get
		{
			// Only a UILabel kind reports a label, found with GetComponent each time; the result
			// is null if m_Obj is null or destroyed, or if it has no UILabel.
			if( this.m_Type == sysValue.Type.UILabel )
			{
				return (this.m_Obj!=null)?(this.m_Obj.GetComponent<UILabel>()):(null);
			}

			return null;
		}
	}
}

#endregion sysValue
#region sysValueList

/// <summary>
/// Ordered list of sysValue entries addressed by key, where lookups return the first entry whose
/// key matches.
/// </summary>
[Serializable]
public class	sysValueList
{
	[SerializeField] List<sysValue>	m_Fields = new List<sysValue>();

	public			sysValueList()
	{
		this.Initialize();
	}

	public			List<sysValue>	list
	{
		get{ return this.m_Fields; }
	}

	public			sysValue[]	ToArray()
	{
		return m_Fields.ToArray();
	}

	/// <summary>
	/// Rebuilds every entry's play-mode value from its saved text through sysValue.Reset.
	/// </summary>
	public	void	Initialize()
	{
		for( int i=0; i<m_Fields.Count; i++ )
		{
			m_Fields[i].Reset();
		}
	}

	public	void	Release()
	{
	}

	/// <summary>
	/// Removes nothing: like Initialize, it resets each entry's working value from its saved text,
	/// dropping play-mode changes for value kinds.
	/// </summary>
	public	void	Clear()
	{
		for( int i=0; i<m_Fields.Count; i++ )
		{
			m_Fields[i].Reset();
		}
	}
	
	/// <summary>
	/// Matches by reference, since sysValue does not override Equals; an instance passed to
	/// AddField(sysValue) is not found, because AddField stores a copy.
	/// </summary>
	public	void	RemoveField( sysValue value )
	{
		m_Fields.Remove( value );
	}

	/// <summary>
	/// Removes only the first entry with this key; a null key matches an entry whose key is null.
	/// </summary>
	public	void	RemoveField( string key )
	{
		int index = m_Fields.FindIndex( o => o.key == key );
		if( index != -1 )
		{
			m_Fields.RemoveAt( index );
		}
	}

	/// <summary>
	/// When the key exists, nothing is added and the existing entry is returned unchanged; when a
	/// copy is added, null is returned, not the new entry. A null or empty key never matches, so
	/// each such call adds another entry. Every AddField overload follows these rules.
	/// </summary>
	public	sysValue	AddField( sysValue value )
	{
		sysValue f = this.GetField( value.key );
		if( f == null )
		{
			this.m_Fields.Add( new sysValue(value) );
		}
		
		return f;
	}
	
	public	sysValue	AddField( sysValue.Type type, string key )
	{
		sysValue f = this.GetField( key );
		if( f == null )
		{
			this.m_Fields.Add( new sysValue(type,key) );
		}
		
		return f;
	}

	/// <summary>
	/// The entry is built by the (key, GameObject) constructor, so it has the GameObject kind.
	/// </summary>
	public	sysValue	AddField( sysValue.Type type, string key, GameObject obj )
	{
		sysValue f = this.GetField( key );
		if( f == null )
		{
			this.m_Fields.Add( new sysValue(key,obj) );
		}
		
		return f;
	}
	
	public	sysValue	AddField( string key, bool obj )
	{
		sysValue f = this.GetField( key );
		if( f == null )
		{
			this.m_Fields.Add( new sysValue(key,obj) );
		}
		
		return f;
	}
	
	public	sysValue	AddField( string key, int obj )
	{
		sysValue f = this.GetField( key );
		if( f == null )
		{
			this.m_Fields.Add( new sysValue(key,obj) );
		}
		
		return f;
	}

	public	sysValue	AddField( string key, float obj )
	{
		sysValue f = this.GetField( key );
		if( f == null )
		{
			this.m_Fields.Add( new sysValue(key,obj) );
		}
		
		return f;
	}
	
	public	sysValue	AddField( string key, string obj )
	{
		sysValue f = this.GetField( key );
		if( f == null )
		{
			this.m_Fields.Add( new sysValue(key,obj) );
		}
		
		return f;
	}

	public	sysValue	AddField( string key, UnityEngine.Vector2 obj )
	{
		sysValue f = this.GetField( key );
		if( f == null )
		{
			this.m_Fields.Add( new sysValue(key,obj) );
		}
		
		return f;
	}

	public	sysValue	AddField( string key, UnityEngine.Vector3 obj )
	{
		sysValue f = this.GetField( key );
		if( f == null )
		{
			this.m_Fields.Add( new sysValue(key,obj) );
		}
		
		return f;
	}

	public	sysValue	AddField( string key, UnityEngine.Vector4 obj )
	{
		sysValue f = this.GetField( key );
		if( f == null )
		{
			this.m_Fields.Add( new sysValue(key,obj) );
		}
		
		return f;
	}

	public	sysValue	AddField( string key, GameObject obj )
	{
		sysValue f = this.GetField( key );
		if( f == null )
		{
			this.m_Fields.Add( new sysValue(key,obj) );
		}
		
		return f;
	}

	/// <summary>
	/// obj must be non-null when the key is new, since the UILabel constructor reads
	/// obj.gameObject.
	/// </summary>
	public	sysValue	AddField( string key, UILabel obj )
	{
		sysValue f = this.GetField( key );
		if( f == null )
		{
			this.m_Fields.Add( new sysValue(key,obj) );
		}
		
		return f;
	}
	
	/// <summary>
	/// An existing entry keeps its kind and converts the value through v_bool; a missing key adds a
	/// new Bool entry. The other SetField overloads work the same way.
	/// </summary>
	public	void	SetField( string key, bool value )
	{
		sysValue f = this.GetField( key );
		if( f != null )
		{
			f.v_bool = value;
		}
		else
		{
			this.AddField( key, value );
		}
	}

	public	void	SetField( string key, int value )
	{
		sysValue f = this.GetField( key );
		if( f != null )
		{
			f.v_int = value;
		}
		else
		{
			this.AddField( key, value );
		}
	}

	/// <summary>
	/// Setting 2.5f on an existing Int entry stores 2, and on a Bool entry stores false.
	/// </summary>
	public	void	SetField( string key, float value )
	{
		sysValue f = this.GetField( key );
		if( f != null )
		{
			f.v_float = value;
		}
		else
		{
			this.AddField( key, value );
		}
	}
	
	public	void	SetField( string key, string value )
	{
		sysValue f = this.GetField( key );
		if( f != null )
		{
			f.v_string = value;
		}
		else
		{
			this.AddField( key, value );
		}
	}

	/// <summary>
	/// A Vector2 write to an entry of another kind is dropped without error, because v_Vector2
	/// ignores it.
	/// </summary>
	public	void	SetField( string key, UnityEngine.Vector2 value )
	{
		sysValue f = this.GetField( key );
		if( f != null )
		{
			f.v_Vector2 = value;
		}
		else
		{
			this.AddField( key, value );
		}
	}

	public	void	SetField( string key, UnityEngine.Vector3 value )
	{
		sysValue f = this.GetField( key );
		if( f != null )
		{
			f.v_Vector3 = value;
		}
		else
		{
			this.AddField( key, value );
		}
	}

	public	void	SetField( string key, UnityEngine.Vector4 value )
	{
		sysValue f = this.GetField( key );
		if( f != null )
		{
			f.v_Vector4 = value;
		}
		else
		{
			this.AddField( key, value );
		}
	}

	public	void	SetField( string key, GameObject value )
	{
		sysValue f = this.GetField( key );
		if( f != null )
		{
			f.v_GameObject = value;
		}
		else
		{
			this.AddField( key, value );
		}
	}

	public	void	SetField( string key, UILabel value )
	{
		sysValue f = this.GetField( key );
		if( f != null )
		{
			f.v_UILabel = value;
		}
		else
		{
			this.AddField( key, value );
		}
	}
	
	/// <summary>
	/// Null or empty keys return null without searching; otherwise the first entry whose key equals
	/// key by ordinal comparison is returned.
	/// </summary>
	public	sysValue	GetField( string key )
	{
		return (string.IsNullOrEmpty(key) == false)?(m_Fields.Find(o=>o.key==key)):(null);
	}

	/// <summary>
	/// Uses the same lookup as GetField; field is always assigned, and is null when the result is
	/// false.
	/// </summary>
	public	bool	TryGetField( string key, out sysValue field )
	{
		if( string.IsNullOrEmpty(key) == false )
		{
			field = m_Fields.Find(o=>o.key==key);

			if( field != null )
				return true;
		}

		field = null;
		return false;
	}

	/// <summary>
	/// Each ref overload overwrites result with the typed default when the key is missing, so the
	/// caller's earlier value is not kept.
	/// </summary>
	public	void	GetField( string key, ref bool result )
	{
		result = this.GetFieldBool( key );
	}
	
	/// <summary>
	/// An existing entry converts through v_bool, so an Int entry holding 2 reads false.
	/// </summary>
	public	bool		GetFieldBool( string key )
	{
		sysValue f = this.GetField( key );
		
		return (f!=null)?(f.v_bool):(false);
	}

	public	void	GetField( string key, ref int result )
	{
		result = this.GetFieldInt( key );
	}
	
	public	int		GetFieldInt( string key )
	{
		sysValue f = this.GetField( key );
		
		return (f!=null)?(f.v_int):(0);
	}

	public	void	GetField( string key, ref float result )
	{
		result = this.GetFieldFloat( key );
	}
	
	public	float		GetFieldFloat( string key )
	{
		sysValue f = this.GetField( key );
		
		return (f!=null)?(f.v_float):(0.0f);
	}
	
	public	void	GetField( string key, ref string result )
	{
		result = this.GetFieldString( key );
	}

	/// <summary>
	/// A missing key gives string.Empty, but a String entry holding null returns null.
	/// </summary>
	public	string		GetFieldString( string key )
	{
		sysValue f = this.GetField( key );
		
		return (f!=null)?(f.v_string):(string.Empty);
	}

	public	void	GetField( string key, ref UnityEngine.Vector2 result )
	{
		result = this.GetFieldVector2( key );
	}
	
	public	UnityEngine.Vector2	GetFieldVector2( string key )
	{
		sysValue f = this.GetField( key );
		
		return (f!=null)?(f.v_Vector2):(UnityEngine.Vector2.zero);
	}

	public	void	GetField( string key, ref UnityEngine.Vector3 result )
	{
		result = this.GetFieldVector3( key );
	}
	
	public	UnityEngine.Vector3	GetFieldVector3( string key )
	{
		sysValue f = this.GetField( key );
		
		return (f!=null)?(f.v_Vector3):(UnityEngine.Vector3.zero);
	}
	
	public	void	GetField( string key, ref UnityEngine.Vector4 result )
	{
		result = this.GetFieldVector4( key );
	}

	public	UnityEngine.Vector4	GetFieldVector4( string key )
	{
		sysValue f = this.GetField( key );
		
		return (f!=null)?(f.v_Vector4):(UnityEngine.Vector4.zero);
	}
	
	public	void	GetField( string key, ref UnityEngine.GameObject result )
	{
		result = this.GetFieldGameObject( key );
	}

	/// <summary>
	/// Returns m_Obj for both GameObject and UILabel entries, and null for a missing key or any
	/// other kind.
	/// </summary>
	public	GameObject	GetFieldGameObject( string key )
	{
		sysValue f = this.GetField( key );
		
		return (f!=null)?(f.v_GameObject):(null);
	}

	public	void	GetField( string key, ref UILabel result )
	{
		result = this.GetFieldUILabel( key );
	}
	
	public	UILabel	GetFieldUILabel( string key )
	{
		sysValue f = this.GetField( key );
		
		return (f!=null)?(f.v_UILabel):(null);
	}

	/// <summary>
	/// Unlike GetField it has no empty-key guard, so a null or empty key reports true when an entry
	/// has that same key.
	/// </summary>
	public	bool	HasField( string key )
	{
		return m_Fields.FindIndex( o=>o.key == key ) != -1;
	}

}

#endregion sysValueList
