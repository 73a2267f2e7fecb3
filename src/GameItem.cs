/*
 * Keeps the count of each item collected during play, keyed by item id. AddItem reports every
 * pickup to the user's mission data and then adds to an existing entry or creates a new one. The
 * query methods scan the entries by item type to list items, total their counts or total their
 * candy value. Backup copies the entries and Rollback restores that copy once, so a caller can
 * undo pickups made after a backup. Instance is set in Awake, and Clear empties both the entries
 * and the backup.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameItem : MonoBehaviour
{	
	//====================================================//
	// 定数定義
	//====================================================//
	/** 最大取得可能数 */
	public static readonly int		GAIN_MAX_COUNT_CANDY = 999999;
	/// <summary>
	/// This caps a single item's count, but only when AddItem merges into an existing entry.
	/// </summary>
	public static readonly int		GAIN_MAX_COUNT_DEFAULT = 9999;
	

	/// <summary>
	/// One entry per item id, holding the item's data and how many were collected.
	/// </summary>
	private class ItemInfo{
		public appItemParam.ItemData	itemData;		// アイテム種
		public int						num;			// 個数
		public ItemInfo(){
			itemData	= null;
			num			= 0;
		}//ItemInfo
		/// <summary>
		/// Copies the data reference and the count, so changing num on the copy leaves the source
		/// entry unchanged.
		/// </summary>
		public ItemInfo( ItemInfo info ){
			itemData	= info.itemData;
			num			= info.num;
		}//ItemInfo
	}//class ItemInfo

	[SerializeField] private Dictionary<string, ItemInfo	> m_ItemList			= new Dictionary<string, ItemInfo>();
	/// <summary>
	/// Null when no backup exists; Backup sets it, and Rollback and Clear clear it.
	/// </summary>
	private			 Dictionary<string, ItemInfo	> m_ItemListBackup;


	//====================================================//
	// インスタンス番号管理
	//====================================================//
	private static GameItem instance;
	public static GameItem	Instance{
		get {
			return instance;
		}
	}

	//====================================================//
	// Unity既定関数
	//====================================================//
	// 初期化
	void Awake(){
		instance = this;
	}//Awake

	// 初回
	void Start() {}

	//====================================================//
	//	アイテム情報リスト構築
	//====================================================//
	// アイテム情報クリア
	public void Clear()
	{
		m_ItemList.Clear();
		m_ItemListBackup = null;
	}//Clear
	
	//====================================================//
	//	Update
	//====================================================//
	void Update()
	{
		// Returns early while paused; otherwise does nothing more.
		if( ManagerBase.current == null || ManagerBase.current.isPaused ){
			return;
		}//if
	}//Update

	//====================================================//
	// アイテム情報バックアップ
	//====================================================//
	// アイテム情報バックアップ
	public void Backup(){
		// Each entry is copied, so later AddItem calls change only m_ItemList while the backup
		// keeps the old counts.
		m_ItemListBackup = new Dictionary<string, ItemInfo>();
		foreach( string key in m_ItemList.Keys )
		{
			ItemInfo	item = new ItemInfo( m_ItemList[key] );
			m_ItemListBackup.Add( key, item );
		}
	}//Backup
	
	// アイテム情報を戻す
	public void Rollback(){
		// The list is cleared before the null check, so a Rollback without a prior Backup leaves
		// no items at all.
		m_ItemList.Clear();
		if( m_ItemListBackup == null ) return;

		foreach( string key in m_ItemListBackup.Keys )
		{
			ItemInfo	item = new ItemInfo( m_ItemListBackup[key] );
			m_ItemList.Add( key, item );
		}

		// A backup can be used only once; a second Rollback without a new Backup empties the list.
		m_ItemListBackup	= null;
	}//Rollback

	// アイテムを追加
	public void AddItem( appItemParam.ItemData data, int num ){
		// Null data is ignored entirely, including the mission update.
		if( data != null )
		{
			// ミッション回収分を加算
			string	areaId	= string.Empty;
			if( Stage.Instance != null )
				areaId	= Stage.Instance.areaId;

			// With no Stage instance, mission progress is recorded under the empty area id.
			appUserParam.current.UpdateMissionDataItem( areaId, data.GetId(), num );

			// アイテムを追加
			if( m_ItemList.ContainsKey( data.GetId() ) )
			{
				m_ItemList[data.GetId()].num += num;
				// An existing count of 9990 plus 20 is clamped to 9999; a new entry keeps num
				// exactly as given.
				if( m_ItemList[data.GetId()].num > GAIN_MAX_COUNT_DEFAULT ){
					m_ItemList[data.GetId()].num = GAIN_MAX_COUNT_DEFAULT;
				}//if
			} else {
				ItemInfo	info = new ItemInfo();
				info.itemData	= data;
				info.num		= num;
				m_ItemList.Add( data.GetId(), info );
			}

		}//if
	}//AddItem

	// アイテムを追加
	public void AddItem( appItemParam.ItemData data ){
		AddItem( data, 1 );
	}//AddItem

	// アイテム個数
	public int GetItemCount( string itemId ){
		return GetItemNum( itemId );
	}//GetItemCount

	// 所持している飴の量
	public int GetCandy()
	{
		// Each candy type is capped at 999999 on its own, so this sum can reach 1999998.
		int	sum = GetItemCandyNum( appItemParam.ItemData.Type.APPLECANDY );
		sum += GetItemCandyNum( appItemParam.ItemData.Type.COTTONCANDY );
		return sum;
	}//GetCandy()

	//====================================================//
	// 入手したアイテムリスト取得
	//	* アイテムBOXを一つ取得することを前提
	//====================================================//
	// 入手したアイテムリスト取得
	public appItemParam.ItemData[] GetBoxItems(){
		return GetItemDataArray( appItemParam.ItemData.Type.BOX );
	}//GetBoxItems
	// 入手したアイテムリスト削除
	public void RemoveBoxItems(){
		RemoveItemInfo( appItemParam.ItemData.Type.BOX );
	}//RemoveBoxItems
	
	// アイテム種ごとの個数合計
	public int GetBoxItemNum(){
		return GetItemNum( appItemParam.ItemData.Type.BOX );
	}//GetBoxItemNum

	//====================================================//
	// 入手したアイテムリスト取得
	//	* 素材アイテムは複数を前提
	//====================================================//
	// 入手したアイテムリスト取得
	public appItemParam.ItemData[] GetMatItems(){
		return GetItemDataArray( appItemParam.ItemData.Type.MATERIAL );
	}//GetMatItems

	// アイテム種ごとの個数合計
	public int GetMatItemNum(){
		return GetItemNum( appItemParam.ItemData.Type.MATERIAL );
	}//GetMatItemNum

	//====================================================//
	// 手に入れたスペシャルアイテム
	//	* スペシャルアイテムは複数を前提
	//====================================================//
	// 手に入れたスペシャルアイテム取得
	public appItemParam.ItemData[] GetEventItems(){
		return GetItemDataArray( appItemParam.ItemData.Type.EVENT );
	}//GetEventItems

	// アイテム種ごとの個数合計
	public int GetEventItemNum(){
		return GetItemNum( appItemParam.ItemData.Type.EVENT );
	}//GetEventItemNum

	//====================================================//
	// 指定したIDのアイテム情報を取得
	//====================================================//
	// 指定したIDのアイテム情報を取得
	private appItemParam.ItemData GetItemData( string itemId ){
		// Scans the keys one by one and returns null when the id is absent.
		foreach( string key in m_ItemList.Keys )
		{
			if( key == itemId ){
				return m_ItemList[key].itemData;
			}//if
		}
		return null;
	}//GetItemData

	//====================================================//
	// 指定した種類のアイテム情報リスト
	//====================================================//
	private appItemParam.ItemData[] GetItemDataArray( appItemParam.ItemData.Type type )
	{
		List<appItemParam.ItemData	>	list	= new List<appItemParam.ItemData>();
		foreach( string key in m_ItemList.Keys )
		{
			// ItemData's own GetType returns the item's category, which is then compared with the
			// requested type.
			if( m_ItemList[key].itemData.GetType() == type ){
				list.Add( m_ItemList[key].itemData );
			}//if
		}
		// Returns an empty array when no entry matches.
		return list.ToArray();
	}//GetItemDataArray

	//====================================================//
	// 指定した種類のアイテムの数
	//====================================================//
	// 指定したIDのアイテム数
	private int GetItemNum( string itemId ){
		foreach( string key in m_ItemList.Keys )
		{
			if( key == itemId ){
				return m_ItemList[key].num;
			}//if
		}
		// Returns 0 for an id that has no entry.
		return 0;
	}//GetItemNum

	// 指定した種類のアイテムの合計数
	private int GetItemNum( appItemParam.ItemData.Type type ){
		int	items	= 0;
		foreach( string key in m_ItemList.Keys )
		{
			if( m_ItemList[key].itemData.GetType() == type ){
				items += m_ItemList[key].num;
			}//if
		}
		return items;
	}//GetItemNum

	//====================================================//
	// 指定した種類の飴の量
	//====================================================//
	// 指定した種類の飴の量
	private int GetItemCandyNum( appItemParam.ItemData.Type type ){
		int	items	= 0;
		foreach( string key in m_ItemList.Keys )
		{
			if( m_ItemList[key].itemData.GetType() == type ){
				// Candy value is the count times the item's candy per unit, so 3 items worth 100
				// each add 300.
				items += m_ItemList[key].num * m_ItemList[key].itemData.GetCandy();
			}//if
		}//foreach
		
		if( items > GAIN_MAX_COUNT_CANDY ){ items = GAIN_MAX_COUNT_CANDY; }//if
		return items;
	}//GetItemCandyNum

	//====================================================//
	// アイテム情報リストを削除
	//====================================================//
	private void RemoveItemInfo( appItemParam.ItemData.Type type )
	{
		// Keys are gathered first because removing from a Dictionary while enumerating it throws
		// an exception.
		List<string	>	remove_key_list	= new List<string>();
		foreach( string key in m_ItemList.Keys )
		{
			if( m_ItemList[key].itemData.GetType() == type ){
				remove_key_list.Add( key );
			}//if
		}//foreach

		for( int i = 0; i < remove_key_list.Count; i++ )
		{
			m_ItemList.Remove( remove_key_list[i] );
		}//for( int i )

	}//RemoveItemInfo

}
