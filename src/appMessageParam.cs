/*
 * Parses message JSON into a four-level hierarchy and serves text from it. A CategoryTable maps
 * array keys to MessageArray objects, each MessageArray maps set keys to MessageSet objects, each
 * MessageSet holds Message objects by field key, and each Message holds string lines. The static
 * part loads Message.txt from a pack for the current language, decodes nine top-level categories
 * into a fixed array, and falls back to English once if loading fails. Every constructor decodes
 * straight away, and null or empty JSON leaves the object with no entries, so its lookups return
 * null, an empty string or "null".
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public static class appMessageParam
{
	public enum Category
	{
		UI = 0,
		TEXT,
		STAGE,
		CHOPPER,
		ITEM,
		GIMMICK,
		ENEMY,
		EQUIP,
		QUEST,
		
		MAX
	};
	
	/// <summary>
	/// One field's text, held as an ordered list of lines.
	/// </summary>
	public class Message
	{
		protected string[] m_Msgs;
		protected string m_Id				= string.Empty;
		
		public Message( string key, JsonData json ){ Decode( key, json ); }

		public string id{ get{ return m_Id; } }
		/// <summary>
		/// Zero when Decode received null or empty JSON and left m_Msgs null.
		/// </summary>
		public int msgNum{ get{ return m_Msgs==null ? 0 : m_Msgs.Length; } }
		public string GetId(){ return m_Id; }
		public int GetNum() { return msgNum; }
		
		public string GetString( int idx )
		{
			// An index at or past the line count gives an empty string.
			if( msgNum > idx && m_Msgs != null ) return m_Msgs[idx];
			
			return string.Empty;
		}
		
		public string GetString( int idx, int value )
		{
			// Fills "{0}" with value; for example, the line "x{0}" with the value 3 gives "x3".
			return string.Format( GetString(idx), value );
		}
		
		public string GetString( int idx, string str )
		{
			// Replaces every occurrence of "<name>" with str.
			return GetString(idx).Replace("<name>",str);
		}

		public string GetString( int idx, string str, int value )
		{
			// Substitution happens before formatting, so "<name> got {0}" with "Hero" and 5
			// becomes "Hero got 5".
			string temp = GetString(idx).Replace("<name>",str);
			return string.Format( temp, value );
		}
		
		public string GetString()
		{
			string str = string.Empty;
			// Puts "\n" between lines with none at the end, so the lines "A" and "B" give "A\nB".
			for( int i = 0; i < msgNum; i++ )
			{
				str += GetString(i);
				if( i < msgNum-1 ) str += "\n";
			}
			
			// No lines, or lines that join to nothing, give the text "null".
			return string.IsNullOrEmpty(str)==true ? "null" : str;
		}
		
		//-----------------------------------------------------------
		// メッセージのデコード.
		public void Decode( string key, JsonData json )
		{
			if(json == null || json.Count == 0)
			{
				// Leaves m_Id empty as well as m_Msgs null.
				return;
			}

			m_Id	= key;
			m_Msgs	= new string[ json.Count ];
			for( int i = 0; i < m_Msgs.Length; i++ )
			{
				JsonData json_data = json[i];
				// Non-string entries such as numbers become empty lines, so line positions stay
				// aligned with the JSON array.
				if( json_data.IsString )
				{
					m_Msgs[i] = (string)json_data;
				} else {
					m_Msgs[i] = string.Empty;
				}
			}
		}
	}

	/// <summary>
	/// Holds the fields of one set as Message objects in JSON key order, found by a linear scan.
	/// </summary>
	public class MessageSet
	{
		protected Message[]			m_Datas;
		protected string			m_Id				= string.Empty;
		
		public MessageSet( string key, JsonData json ){ Decode( key, json ); }

		public string id{ get{ return m_Id; } }
		public int dataNum{ get{ return m_Datas==null ? 0 : m_Datas.Length; } }
		public string GetId(){ return m_Id; }
		public int GetNum(){ return dataNum; }
		
		public Message GetMessage( string key )
		{
			if( m_Datas != null )
			{
				for( int i = 0; i < m_Datas.Length; i++ )
				{
					// Returns the first Message whose id equals key; a Message decoded from empty
					// JSON has an empty id.
					if( m_Datas[i].GetId() == key )
					{
						return m_Datas[i];
					}
				}
			}
			return null;
		}
		
		public Message GetMessage( int id )
		{
			// Negative or out-of-range ids return null instead of throwing.
			if( m_Datas == null || id < 0 || m_Datas.Length <= id ) return null;
			
			if( m_Datas != null )
			{
				return m_Datas[id];
			}
			return null;
		}
		
		public string GetString( string key )
		{
			Message data = GetMessage( key );
			if( data != null )
			{
				return data.GetString();
			}
			
			// Gives the text "null" when the field is missing.
			return "null";
		}
		
		//-----------------------------------------------------------
		// メッセージのデコード.
		public void Decode( string key, JsonData json )
		{
			if(json == null || json.Count == 0)
			{
				return;
			}

			m_Id	= key;
			m_Datas	= new Message[ json.Count ];
			int index = 0;
			// Each key of the JSON object becomes one Message, and index fills the array in the
			// same order as json.Keys.
			foreach( string dataKey in json.Keys )
			{
				m_Datas[index] = new Message( dataKey, json[dataKey] );
				index++;
			}
		}
	}
	
	public class MessageArray
	{
		/// <summary>
		/// Keyed by set key and filled by Decode; it stays null for empty input.
		/// </summary>
		private Dictionary< string, MessageSet > m_Sets;
		private string						m_Id	= string.Empty;

		public MessageArray( string key, JsonData json ){ Decode( key, json ); }

		public string GetId(){ return m_Id; }
		
		public MessageSet GetMessageSet( string key )
		{
			if( m_Sets != null )
			{
				MessageSet data = null;
				if(m_Sets.TryGetValue( key, out data ))
				{
					return data;
				}
			}
			
			return null;
		}		
		public string GetString( string key, string fieldKey )
		{
			MessageSet data = GetMessageSet( key );
			if( data != null )
			{
				return data.GetString( fieldKey );
			}
			
			return "null";
		}
		
		//-----------------------------------------------------------
		// メッセージのデコード.
		public void Decode( string key, JsonData json )
		{
			if(json == null || json.Count == 0)
			{
				return;
			}

			m_Id	= key;
			m_Sets	= new Dictionary< string, MessageSet >();
			
			foreach( string mapKey in json.Keys )
			{
				// If a key repeats, the first occurrence is kept.
				if( !m_Sets.ContainsKey( mapKey ) )
				{
					m_Sets.Add( mapKey, new MessageSet( mapKey, json[mapKey] ) );
				}
			}
		}
	}

	public class CategoryTable
	{

		/// <summary>
		/// Keyed by array key; it stays null when Decode receives empty input.
		/// </summary>
		private Dictionary< string, MessageArray > m_Msgs;
		private string					m_Id	= string.Empty;

		public CategoryTable( string key, JsonData json ){ Decode( key, json ); }

		public string GetId(){ return m_Id; }
		
		public MessageArray GetMessageArray( string arrayKey )
		{
			if( m_Msgs != null )
			{
				MessageArray data = null;
				if(m_Msgs.TryGetValue( arrayKey, out data ))
				{
					return data;
				}
			}
			
			return null;
		}	
		
		public MessageSet GetMessageSet( string arrayKey, string setKey )
		{
			MessageArray data = GetMessageArray( arrayKey );
			if( data != null )
			{
				return data.GetMessageSet( setKey );
			}

			return null;
		}

		public Message GetMessage( string arrayKey, string setKey, string field )
		{
			MessageSet data = GetMessageSet( arrayKey, setKey );
			if( data != null )
			{
				return data.GetMessage( field );
			}
			
			return null;
		}
		
		public string GetString( string arrayKey, string setKey, string field )
		{
			// Goes through MessageSet.GetString, which gives the joined lines or "null".
			MessageSet data = GetMessageSet( arrayKey, setKey );
			if( data != null )
			{
				return data.GetString( field );
			}
			
			return "null";
		}
		
		//-----------------------------------------------------------
		// メッセージのデコード.
		public void Decode( string key, JsonData json )
		{
			if(json == null || json.Count == 0)
			{
				return;
			}

			m_Id	= key;
			m_Msgs	= new Dictionary< string, MessageArray >();
			foreach( string arrayKey in json.Keys )
			{
				if( !m_Msgs.ContainsKey( arrayKey ) )
				{
					m_Msgs.Add( arrayKey, new MessageArray( arrayKey, json[arrayKey] ) );
				}
			}			
		}
	}
	
	
	
	private static bool				m_IsReload;
	/// <summary>
	/// One CategoryTable per Category value, indexed by the enum and allocated by Initialize.
	/// </summary>
	private static CategoryTable[]	m_CategoryTable	= null;

    //==========================================================
	// 用意
	//==========================================================
	//----------------------------------------------------------
	
	//-----------------------------------------------------------
	// 有効なら真.
	public static bool isValid
	{
		get
		{
			// リロード中.
			if( m_IsReload	== true )
			{
				return false;
			}
			
			// 有効.
			if(m_CategoryTable != null )
			{
				return true;
			}
			return false;
		}
	}

	//-----------------------------------------------------------
	// 初期化.
	public static void Initialize()
	{
		// Sized by Category.MAX, which gives nine slots, one for each value from UI to QUEST.
		m_CategoryTable	= new CategoryTable[(int)Category.MAX];
	}

	//-----------------------------------------------------------
	// 解放.
	public static void Releace()
	{
		m_CategoryTable	= null;
	}

	//-----------------------------------------------------------
	// 初期化用パラメータのロード
	public static IEnumerator Load()
	{
		bool isError = false;

		string[] loadFile	= new string[]{ "Message.txt" };
		
		sysResources.RequestInfo req	= appResources.instance.LoadCommonPack(
				OP13PlayerPrefs.Instance.GetLanguage(),
				"Common1/Message.pack",
				loadFile,
				null,
				false
				);

		// Polls once per frame; an error while the request is busy marks the load as failed.
		while( req.isBusy ){ if(req.isError){ isError = true; break; } yield return null; }
	
		if(!isError)
		{
			// Reads the single file named in loadFile out of the loaded pack.
			sysResources.PackObject packObject = req.LoadPackObject( loadFile[0], typeof(TextAsset), false );
			if( packObject != null && packObject.text != null )
			{
				// Waits one more frame before decoding.
				yield return null;
				Decode( new LitJsonWrapper( packObject.text ) );
			} else {
				isError = true;
			}
		}
		// The request is unloaded before any retry.
		req.Unload();

		if(isError)
		{
			// ロードできなかったなら、英語にします.
			OP13PlayerPrefs.Instance.SetLanguage(sysLanguage.ENGLISH);
			// Retries with the language now set to English; unlike the first wait, the loop below
			// doesn't check isError.
			req	= appResources.instance.LoadCommonPack(
					OP13PlayerPrefs.Instance.GetLanguage(),
					"Common1/Message.pack",
					loadFile,
					null,
					false
				);

			while( req.isBusy ){ yield return null; }
			
			sysResources.PackObject packObject = req.LoadPackObject( loadFile[0], typeof(TextAsset), false );
			// If the English pack also lacks the text, the coroutine keeps yielding every frame
			// and never completes.
			if( packObject != null && packObject.text != null )
			{
				yield return null;
				Decode( new LitJsonWrapper( packObject.text ) );
			}
			else while(true){yield return null;}
			req.Unload();
		}
	}

	//-----------------------------------------------------------
	// デコード.
	public static bool Decode( LitJsonWrapper json )
	{
		if(json == null || json.Count == 0)
		{
			return false;
		}
		
		// The JSON key "Ui" fills the UI slot, and the other eight keys match their category
		// names; these writes need Initialize to have run.
		m_CategoryTable[ (int)Category.UI		] = new CategoryTable( "UI",		 json.Data["Ui"]		);
		m_CategoryTable[ (int)Category.TEXT		] = new CategoryTable( "Text",	 json.Data["Text"]		);
		m_CategoryTable[ (int)Category.STAGE	] = new CategoryTable( "Stage",	 json.Data["Stage"]		);
		m_CategoryTable[ (int)Category.CHOPPER	] = new CategoryTable( "Chopper", json.Data["Chopper"]	);
		m_CategoryTable[ (int)Category.ITEM		] = new CategoryTable( "Item",	 json.Data["Item"]		);
		m_CategoryTable[ (int)Category.GIMMICK	] = new CategoryTable( "Gimmick", json.Data["Gimmick"]	);
		m_CategoryTable[ (int)Category.ENEMY	] = new CategoryTable( "Enemy",	 json.Data["Enemy"]		);
		m_CategoryTable[ (int)Category.EQUIP	] = new CategoryTable( "Equip",	 json.Data["Equip"]		);
		m_CategoryTable[ (int)Category.QUEST	] = new CategoryTable( "Quest",	 json.Data["Quest"]		);
		
		
		m_IsReload	= false;
		
		return true;
	}
	
	//-----------------------------------------------------------
	// リロードリクエスト.
	public static void SetReload()
	{
		m_IsReload	= true;
	}
	
	public static CategoryTable GetCategoryTable( Category category )
	{
		// Indexes the array directly, so Initialize must have run; a slot stays null until Decode
		// fills it.
		return m_CategoryTable[(int)category];
	}
	
	public static MessageArray GetMessageArray( Category category, string arrayKey )
	{
		if( m_CategoryTable != null )
		{
			CategoryTable table	= m_CategoryTable[(int)category];
			if( table != null )
			{
				return table.GetMessageArray(arrayKey);
			}
		}
		
		return null;
	}
	
	public static MessageSet GetMessageSet( Category category, string arrayKey, string setKey )
	{
		MessageArray array = GetMessageArray( category, arrayKey );
		if( array != null )
		{
			return array.GetMessageSet(setKey);
		}

		return null;
	}
	public static Message GetMessage( Category category, string arrayKey, string setKey, string fieldKey )
	{
		MessageSet data = GetMessageSet( category, arrayKey, setKey );
		if( data != null )
		{
			return data.GetMessage( fieldKey );
		}
		
		return null;
	}
	public static string GetString( Category category, string arrayKey, string setKey, string fieldKey, int line )
	{
		Message data = GetMessage( category, arrayKey, setKey, fieldKey );
		if( data != null )
		{
			return data.GetString(line);
		}
		
		// A missing entry gives the text "null" rather than a null reference.
		return "null";
	}
	public static string GetString( Category category, string arrayKey, string setKey, string fieldKey )
	{
		Message data = GetMessage( category, arrayKey, setKey, fieldKey );
		if( data != null )
		{
			return data.GetString();
		}
		
		return "null";
	}
	//==========================================================
}
