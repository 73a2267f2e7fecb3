/*
 * Loads crafting recipes from three JSON arrays, "recipeClothes", "recipeHand" and "recipeFace",
 * into one static table each. Lookups work by ID or by position, either within one category or
 * across all three tables in that order. Each RecipeData reads its own fields, including up to
 * three gained recipes and up to three consumed materials. Its display name and description come
 * from the EQUIP message set keyed by the gained item. isValid requires all three tables to exist
 * and no reload to be pending after SetReload.
 */
using System;
using System.Collections.Generic;

public static class appRecipeParam
{
	public enum Category
	{
		CLOTHES = 0,
		HAND,
		FACE,
		NUM
	};

	public enum Type
	{
		CREATE = 0,		// 作る
		POWERUP,		// 強化
		NUM
	};

	public class RecipeData : appParamData
	{
		/// <summary>
		/// One consumed material: an item ID and a quantity, taken from a numbered
		/// flowMat/flowMatNum pair.
		/// </summary>
		public class FlowMaterial
		{
			public string  Id;
			public int Num = 0;

			public FlowMaterial(){}
		}
		
		// カテゴリ.
		private Category m_Category;
		// タイプ.
		private Type m_Type;
		// レベル.
		private int m_Level = 0;
		// 確率.
		private float m_Rate = 0.0f;
		// 入手品.
		private string m_GainItem;
		// レシピ獲得リスト.
		private List<string> m_GainRecipes = null;
		// 消費個数.
		private int m_FlowCandy = 0;
		// 消費素材.
		private List<FlowMaterial> m_FlowMaterials = null;

		public RecipeData( string key )
		: base( key )
		{
		}
		
		#region Properites
		// カテゴリ.
		public Category Category
		{	
			get{
				return m_Category;
			}
		}
		// タイプ.
		public Type Type
		{	
			get{
				return m_Type;
			}
		}
		// レベル.
		public int Level
		{
			get{
				return m_Level;
			}
		}
		// 確率.
		public float Rate
		{
			get{
				return m_Rate;
			}
		}
		// 入手品.
		public string GainItem
		{	
			get{
				return m_GainItem;
			}
		}
		// 獲得レシピ.
		public List<string> GainRecipes
		{	
			get{
				return m_GainRecipes;
			}
		}
		// 消費個数.
		public int FlowCandy
		{	
			get{
				return m_FlowCandy;
			}
		}
		// 消費素材.
		public List<FlowMaterial> FlowMaterials
		{	
			get{
				return m_FlowMaterials;
			}
		}
		
		#endregion.

		/// <summary>
		/// The name comes from the EQUIP messages for GainItem. The last two characters of the
		/// recipe ID are parsed as an enhancement level and appended when positive: an ID ending
		/// "03" gives "name+3", while "00" or non-digits add nothing. Returns empty if the message
		/// set is missing.
		/// </summary>
		public string GetName()
		{
			string str = string.Empty;
			appMessageParam.MessageArray mesArray = appMessageParam.GetMessageArray( appMessageParam.Category.EQUIP, GainItem );
			if( mesArray != null ) {
				str = mesArray.GetString( "base", "name" );
				int enhance = 0;
				if( !int.TryParse( GetId().Substring( GetId().Length - 2 ), out enhance ) ) {
					enhance = 0;
				}
				if( enhance > 0 ) {
					str += "+" + enhance.ToString();
				}
			}
			return str;
		}

		public string GetDesc()
		{
			appMessageParam.MessageArray mesArray = appMessageParam.GetMessageArray( appMessageParam.Category.EQUIP, GainItem );
			if( mesArray != null ) {
				return mesArray.GetString( "base", "desc" );
			}

			return string.Empty;
		}

		public override bool Decode( LitJsonWrapper json )
		{
			if( !base.Decode( json ) ) {
				return false;
			}
			
			// A missing or unmatched category leaves CLOTHES (value 0). Likewise, an unmatched
			// type below leaves CREATE.
			string category = json.GetFieldString( "category" );
			if( !string.IsNullOrEmpty( category ) ) {
				if( category == Category.CLOTHES.ToString() ) {
					m_Category = Category.CLOTHES;
				} else if( category == Category.HAND.ToString() ) {
					m_Category = Category.HAND;
				} else if( category == Category.FACE.ToString() ) {
					m_Category = Category.FACE;
				}
			}
			
			string type = json.GetFieldString( "type" );
			if( !string.IsNullOrEmpty( type ) ) {
				if( type == Type.CREATE.ToString() ) {
					m_Type = Type.CREATE;
				} else if( type == Type.POWERUP.ToString() ) {
					m_Type = Type.POWERUP;
				}
			}
			
			m_Level = json.GetFieldInt( "level" );
			m_Rate = json.GetFieldFloat( "rate" );
			m_GainItem = json.GetFieldString( "gainItem" );

			// Reads gainRecipe1 through gainRecipe3 and keeps only the non-empty ones, so the list
			// holds 0 to 3 entries and its positions need not match the key numbers.
			m_GainRecipes = new List<string>();	
			for( int i = 0; i < 3; i++ ) {
				string gainRecipe = json.GetFieldString( "gainRecipe" + (i + 1) );
				if( !string.IsNullOrEmpty( gainRecipe ) ) {
					m_GainRecipes.Add( gainRecipe );
				}
			}
			m_FlowCandy = json.GetFieldInt( "flowCandy" );

			m_FlowMaterials = new List<FlowMaterial>();
			// Empty flowMat slots are skipped. If only flowMat2 is set, the list has one entry, at
			// index 0, holding slot 2's ID and the flowMatNum2 count.
			for( int i = 0; i < 3; i++ ) {
				FlowMaterial flow = new FlowMaterial();
				string flowMat = json.GetFieldString( "flowMat" + (i + 1) );
				if( string.IsNullOrEmpty( flowMat ) ) {
					continue;
				}
				int flowMatNum = json.GetFieldInt( "flowMatNum" + (i + 1) );
				flow.Id = flowMat;
				flow.Num = flowMatNum;
				m_FlowMaterials.Add( flow );
			}

			return true;
		}
	}

    // フラグ
	private static bool m_IsReload = false;
	// クッキング素材テーブル（服）
	private static Dictionary<string, RecipeData> m_RecipeClothesDictionary = null;
	// クッキング素材テーブル（付属品）
	private static Dictionary<string, RecipeData> m_RecipeHandDictionary = null;	
	// クッキング素材テーブル（顔）
	private static Dictionary<string, RecipeData> m_RecipeFaceDictionary = null;	

	// JSONが正常にデコード出来ているかどうか.
	public static bool isValid
	{
		get{
			if( m_IsReload ) {
				return false;
			}
			if( m_RecipeClothesDictionary != null
			&& m_RecipeHandDictionary != null
			&& m_RecipeFaceDictionary != null ) {
				return true;
			}
			return false;
		}
	}

    public static void Initialize()
    {
    }

	// デコード.
	public static bool Decode( LitJsonWrapper json )
	{
		// A null or empty root returns false and leaves all tables as they were.
		if( json == null || json.Count == 0 ) {
			return false;
		}

		// クッキング素材リストテーブル（服）を取得.
		LitJsonWrapper recipeClothesLJW = json.GetField( "recipeClothes" );
		// Each table is rebuilt only when its field is an array; otherwise that table keeps its
		// previous contents. Duplicate ids within one array make Dictionary.Add throw.
		if( recipeClothesLJW.isArray ) {
			// テーブルを解析して生成してやる.
			m_RecipeClothesDictionary = new Dictionary<string, RecipeData>();
			for ( int i = 0; i < recipeClothesLJW.Count; i++ ) {
				string id = recipeClothesLJW[i].GetFieldString( "id" );
				RecipeData data = new RecipeData(id);
				data.Decode( recipeClothesLJW[i] );
				m_RecipeClothesDictionary.Add( id, data );
			}
		}

		// クッキング素材リストテーブル（付属品）を取得.
		LitJsonWrapper recipeHandLJW = json.GetField( "recipeHand" );
		if( recipeHandLJW.isArray ) {
			// テーブルを解析して生成してやる.
			m_RecipeHandDictionary = new Dictionary<string, RecipeData>();
			for ( int i = 0; i < recipeHandLJW.Count; i++ ) {
				string id = recipeHandLJW[i].GetFieldString( "id" );
				RecipeData data = new RecipeData(id);
				data.Decode( recipeHandLJW[i] );
				m_RecipeHandDictionary.Add( id, data );
			}
		}

		// クッキング素材リストテーブル（顔）を取得.
		LitJsonWrapper recipeFaceLJW = json.GetField( "recipeFace" );
		if( recipeFaceLJW.isArray ) {
			// テーブルを解析して生成してやる.
			m_RecipeFaceDictionary = new Dictionary<string, RecipeData>();
			for ( int i = 0; i < recipeFaceLJW.Count; i++ ) {
				string id = recipeFaceLJW[i].GetFieldString( "id" );
				RecipeData data = new RecipeData(id);
				data.Decode( recipeFaceLJW[i] );
				m_RecipeFaceDictionary.Add( id, data );
			}
		}
		
		// Cleared even when no table was rebuilt, so isValid then depends only on the tables
		// already existing.
		m_IsReload = false;
		
		return true;
	}

	public static void SetReload()
	{
		m_IsReload = true;
	}
	
	/// <summary>
	/// NUM and undecoded tables give 0.
	/// </summary>
	public static int GetRecipeNum( Category category )
	{
		switch( category ) {
		case Category.CLOTHES:
			return GetRecipeNum( m_RecipeClothesDictionary );
		case Category.HAND:
			return GetRecipeNum( m_RecipeHandDictionary );
		case Category.FACE:
			return GetRecipeNum( m_RecipeFaceDictionary );
		default:
			return 0;
		}
	}

	// IDからデータを取得.
	public static RecipeData GetRecipeData( string id )
	{
		// 各テーブルから取得.
		RecipeData data = null;
		// Checks clothes, then hand, then face, and returns the first match.
		data = GetRecipeData( m_RecipeClothesDictionary, id );
		if( data != null ) {
			return data;
		}
		data = GetRecipeData( m_RecipeHandDictionary, id );
		if( data != null ) {
			return data;
		}
		data = GetRecipeData( m_RecipeFaceDictionary, id );
		if( data != null ) {
			return data;
		}

		return null;
	}
	public static RecipeData GetRecipeData( Category category, string id )
	{
		switch( category ) {
		case Category.CLOTHES:
			return GetRecipeData( m_RecipeClothesDictionary, id );
		case Category.HAND:
			return GetRecipeData( m_RecipeHandDictionary, id );
		case Category.FACE:
			return GetRecipeData( m_RecipeFaceDictionary, id );
		default:
			return null;
		}
	}
	/// <summary>
	/// The same index is tried against each table in turn, without offsetting. With 5 clothes
	/// recipes, index 2 returns clothes entry 2. Index 7 returns hand entry 7 if the hand table has
	/// more than 7 entries, not hand entry 2.
	/// </summary>
	public static RecipeData GetRecipeData( int index )
	{
		RecipeData data = null;
		data = GetRecipeData( m_RecipeClothesDictionary, index );
		if( data != null ) {
			return data;
		}
		data = GetRecipeData( m_RecipeHandDictionary, index );
		if( data != null ) {
			return data;
		}
		data = GetRecipeData( m_RecipeFaceDictionary, index );
		if( data != null ) {
			return data;
		}
		
		return null;
	}
	public static RecipeData GetRecipeData( Category category, int index )
	{
		switch( category ) {
		case Category.CLOTHES:
			return GetRecipeData( m_RecipeClothesDictionary, index );
		case Category.HAND:
			return GetRecipeData( m_RecipeHandDictionary, index );
		case Category.FACE:
			return GetRecipeData( m_RecipeFaceDictionary, index );
		default:
			return null;
		}
	}

	private static int GetRecipeNum( Dictionary<string, RecipeData> dictionary )
	{
		if( dictionary != null && dictionary.Keys.Count > 0 ) {
			return dictionary.Keys.Count;
		}
		return 0;
	}

	private static RecipeData GetRecipeData( Dictionary<string, RecipeData> dictionary, string id )
	{
		if( dictionary != null ) {
			RecipeData data = null;
			if( dictionary.TryGetValue( id, out data ) ) {
				return data;
			}
		}
		return null;
	}

	/// <summary>
	/// The range is checked before the keys are copied, so negative or out-of-range indexes give
	/// null. The position follows the dictionary's enumeration order, and each call copies every
	/// key.
	/// </summary>
	private static RecipeData GetRecipeData( Dictionary<string, RecipeData> dictionary, int index )
	{
		if( dictionary == null ) {
			return null;
		}
		if( index < 0 || index >= dictionary.Keys.Count ) {
			return null;
		}

		string[] keys = new string[dictionary.Keys.Count];
		dictionary.Keys.CopyTo( keys, 0 );
		return dictionary[keys[index]];
	}
}
