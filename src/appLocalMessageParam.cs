/*
 * Loads the locale-specific "Common" and "Error" message categories from a built-in text asset and
 * serves string lookups over them. Initialize must run before Load or Decode, because Decode
 * writes into the array that Initialize allocates. A lookup walks category, array, set and field
 * through appMessageParam's classes and returns the literal text "null" when any step is missing.
 * If loading fails, Load sets the language to English and tries once more.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class appLocalMessageParam
{
	public enum Category
	{
		COMMON = 0,
		ERROR,
		
		MAX
	};

	/// <summary>
	/// Set by SetReload and cleared by Decode; while it is set, isValid is false.
	/// </summary>
	private static bool				m_IsReload;
	private static appMessageParam.CategoryTable[] m_CategoryTable	= null;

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
		// Sized by Category.MAX, which gives one slot for COMMON and one for ERROR.
		m_CategoryTable = new appMessageParam.CategoryTable[(int)Category.MAX];
	}

	//-----------------------------------------------------------
	// 解放.
	public static void Releace()
	{
		// After this, GetMessageArray returns null, and Initialize must run again before Decode.
		m_CategoryTable	= null;
	}

	//-----------------------------------------------------------
	// 初期化用パラメータのロード
	public static IEnumerator Load()
	{
		bool isError = false;
		
		sysResources.RequestInfo req;
		
		req	= 
			((sysResources)appResources.instance).LoadBuiltin(
				OP13PlayerPrefs.Instance.GetLanguage(),
				"Common1/Message/MessageLocal.txt",
				typeof(TextAsset),
				null,
                false
				);
		
		// Polls once per frame; an error while the request is busy ends the wait and marks the
		// load as failed.
		while( req.isBusy ){ if(req.isError){ isError = true; break; } yield return null; }
		
		if(!isError)
		{
			if( req.assetObject != null )
			{
				TextAsset asset = req.assetObject as TextAsset;
				if( asset != null )
				{
					// Only a null asset object counts as an error: an asset that isn't a
					// TextAsset, or a Decode that returns false, does not trigger the English
					// retry.
					Decode( new LitJsonWrapper( asset.text ) );
				}
				appResources.instance.ClearAll();
			} else {
				isError = true;
			}
		}
		// The request is unloaded on both the success path and the error path before any retry.
		req.Unload();
		
		if(isError)
		{
			// ロードできなかったなら、英語にします.
			OP13PlayerPrefs.Instance.SetLanguage(sysLanguage.ENGLISH);
			// The retry reads the language back through GetLanguage after setting it, so it asks
			// for the English asset. Unlike the first wait, the wait below doesn't check isError.
			req	= 
				((sysResources)appResources.instance).LoadBuiltin(
					OP13PlayerPrefs.Instance.GetLanguage(),
					"Common1/Message/MessageLocal.txt",
					typeof(TextAsset),
					null,
	                false
					);
			
			while( req.isBusy ){ yield return null; }
			
			
			// If the English asset is also missing, the coroutine keeps yielding every frame and
			// never completes.
			if( req.assetObject != null )
			{
				TextAsset asset = req.assetObject as TextAsset;
				if( asset != null )
				{
					Decode( new LitJsonWrapper( asset.text ) );
				}
				appResources.instance.ClearAll();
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
		
		// The JSON keys "Common" and "Error" fill the two slots; these writes need Initialize to
		// have allocated the array.
		m_CategoryTable[ (int)Category.COMMON	] = new appMessageParam.CategoryTable( "Common",	 json.Data["Common"]	 );
		m_CategoryTable[ (int)Category.ERROR	] = new appMessageParam.CategoryTable( "Error",	 json.Data["Error"]		 );

		m_IsReload	= false;
		
		return true;
	}
	
	//-----------------------------------------------------------
	// リロードリクエスト.
	public static void SetReload()
	{
		m_IsReload	= true;
	}
	
	public static appMessageParam.CategoryTable GetCategoryTable( Category category )
	{
		// Indexes the array directly with no null checks, unlike GetMessageArray.
		return m_CategoryTable[(int)category];
	}
	
	public static appMessageParam.MessageArray GetMessageArray( Category category, string arrayKey )
	{
		if( m_CategoryTable != null )
		{
			appMessageParam.CategoryTable table	= m_CategoryTable[(int)category];
			if( table != null )
			{
				return table.GetMessageArray( arrayKey );
			}
		}
		
		return null;
	}

	public static appMessageParam.MessageSet GetMessageSet( Category category, string arrayKey, string setKey )
	{
		appMessageParam.MessageArray array = GetMessageArray( category, arrayKey );
		if( array != null )
		{
			return array.GetMessageSet( setKey );
		}

		return null;
	}

	public static appMessageParam.Message GetMessage( Category category, string arrayKey, string setKey, string fieldKey  )
	{
		appMessageParam.MessageSet data = GetMessageSet( category, arrayKey, setKey );
		if( data != null )
		{
			return data.GetMessage( fieldKey );
		}
		
		return null;
	}
	
	public static string GetString( Category category, string arrayKey, string setKey, string fieldKey, int line )
	{
		appMessageParam.Message data = GetMessage( category, arrayKey, setKey, fieldKey );
		if( data != null )
		{
			return data.GetString( line );
		}
		
		// A missing entry comes back as the four-character text "null", not as a null reference.
		return "null";
	}
	
	public static string GetString( Category category, string arrayKey, string setKey, string fieldKey  )
	{
		appMessageParam.Message data = GetMessage( category, arrayKey, setKey, fieldKey );
		if( data != null )
		{
			return data.GetString();
		}
		
		return "null";
	}	
	//--------------------
	// エラー専用文字取得.
	public static string GetErrorTitle( string ErrorKey, string fieldKey )
	{
		// Reads any field of ErrorKey's set in the "System" array of the Error category; the two
		// overloads below fix the field to "title" or "desc".
		appMessageParam.Message data = GetMessage( Category.ERROR, "System", ErrorKey, fieldKey );
		if( data != null )
		{
			return data.GetString();
		}
		
		return "null";
	}
	//--------------------
	// エラー専用タイトル取得.
	public static string GetErrorTitle( string ErrorKey )
	{
		appMessageParam.Message data = GetMessage( Category.ERROR, "System", ErrorKey, "title" );
		if( data != null )
		{
			return data.GetString();
		}
		
		return "null";
	}
	//--------------------
	// エラー専用本文取得.
	public static string GetErrorDesc( string ErrorKey )
	{
		appMessageParam.Message data = GetMessage( Category.ERROR, "System", ErrorKey, "desc" );
		if( data != null )
		{
			return data.GetString();
		}
		
		return "null";
	}	
	//==========================================================
}
