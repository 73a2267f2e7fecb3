/*
 * Shows a dialog that sums up the player's current equipment and dressing bonuses. Loading creates
 * the Panel_EquipDetail prefab and binds its close button to the RETURN touch event. It then fills
 * two labels once through UpdateEquipEffectList and hides the panel. Opening shows the panel again
 * and replays its group-100 tweens, and input is enabled only while the main state runs.
 * UpdateEquipEffectList uses SetEquipEffect to merge the effects of the body, hand and face
 * equipment into m_EquipEffectDictionary. GetChopperBonus combines equipment, dressing and
 * transform score bonuses into one multiplier, which is shown as a percentage.
 */
using System.Collections.Generic;
using UnityEngine;

public class appEquipStatusWindowView : sysViewBase
{
	/// <summary>
	/// One merged effect ready for display. EffectValue is the sum of every effect with the same
	/// name and target across the equipped items.
	/// </summary>
	private class EquipEffect
	{
		public string EffectName;
		public float EffectValue;
		public string EffectUnit;
		public string Type;

		public EquipEffect()
		{
		}

		/// <summary>
		/// Decides whether the effect goes into the red penalty block. MapSpeedUp is inverted, so
		/// +0.2 counts as negative and -0.2 as positive. For any other type a value below zero is
		/// negative, and FinalScoreDownMag and ZoomLevel are negative whatever their sign. This
		/// must run before UpdateEquipEffectList strips the sign from EffectValue.
		/// </summary>
		public bool isNegative()
		{
			var type = appEquipmentDB.EffectTypeTable[Type];
			if(type == appEquipmentDB.EffectType.MapSpeedUp)
			{
				if(EffectValue > 0)
				{
					return true;
				}
				return false;
            }

			if(EffectValue < 0)
			{
			    return true;
			}

			var value = type == appEquipmentDB.EffectType.FinalScoreDownMag || type == appEquipmentDB.EffectType.ZoomLevel;
			return value;
		}
	}

	public enum TouchEvent
	{
        RETURN = 0,
        DETAIL,
        DETAIL_CLOSE,

        MAX
	}

	/// <summary>
	/// Keyed by effect name joined with the effect target. It is cleared and rebuilt on every
	/// UpdateEquipEffectList call.
	/// </summary>
	private Dictionary<string, EquipEffect> m_EquipEffectDictionary = new Dictionary<string, EquipEffect>();

	/// <summary>
	/// The instantiated panel. It is null until StateLoad_End succeeds, and null again after
	/// Release.
	/// </summary>
	GameObject m_ObjPanel = null;



    //生成
    public appEquipStatusWindowView(string id) : base(id)
	{
	}

	//初期化
	public override void Initialize(sysViewController controller)
	{
        //親クラスを初期化してから各種処理を行います
        base.Initialize(controller);
        
		// タッチイベント
        touchEvent.Initialize((int)TouchEvent.MAX);
        // RETURN is the only event given a handler; Panel_Initialize binds the close button to it.
        touchEvent.SetProcess((int)TouchEvent.RETURN, TouchEvent.RETURN, new sysEventController.EventProcess(OnTouchReturn));
	}

	//解放
	public override void Release()
	{
        if (m_ObjPanel != null)
        {
			GameObject.Destroy(m_ObjPanel);
			m_ObjPanel = null;
        }

        //親クラスの解放
        base.Release();
	}

	//更新
    public override void Update()
    {
        base.Update();
    }

	//背面更新
	public override void UpdateBackground()
	{
		base.UpdateBackground();
	}

    public override void OnActiveEnable()
    {
        base.OnActiveEnable();
    }

    public override void OnActiveDisable()
    {
        base.OnActiveDisable();
    }

    //-----------------------------------------
    // 開く
    //-----------------------------------------
    // 開く:切り替え
    protected override void StateChange( sysStateMachine state )
    {
    }
    // 開く:同期
    protected override void StateLoad_Begin( sysStateMachine state )
    {
		// The request key EquipDetail must match the lookup in StateLoad_End.
		loader.RequestResource("EquipDetail","Prefabs/UI/Panel_EquipDetail.prefab",typeof(GameObject));
	}
	// 開く:読み込み
	protected override void StateLoad_End( sysStateMachine state )
	{
		// If the request or its asset is missing, m_ObjPanel stays null and the open states skip
		// all panel work.
		sysLoader.RequestInfo ri = loader.GetRequestInfo("EquipDetail");
		if(ri != null){
			Object asset = ri.asset;
			if( asset != null )
			{
				//UIエンティティを生成
				m_ObjPanel = OP13Util.InstantiateUIObject(asset);
				if( m_ObjPanel != null )
				{
					//カレントアンカーツリー
					m_ObjPanel.transform.SetParentWithTag("MainAnchor");
					//スケール調整
					m_ObjPanel.transform.ResetLocalScale();

					Panel_Initialize( );
				}
				//読み込み管理から除外
				loader.RemoveRequestInfo(ri);
			}
		}
	}

	void Panel_Initialize( )
	{
		// Sends the Button_Close click to the RETURN event registered in Initialize.
		sysViewBaseExtention.SetViewButtonMessage(this,m_ObjPanel,"RETURN","Anchor_Center/Dialog/Button_Close");

		var centerRoot = sysViewBaseExtention.FindObject(this,m_ObjPanel,"Anchor_Center/Dialog");
		if (centerRoot != null)
			centerRoot.transform.SetLocalPositionX (0.0f);

		// This is the only call in this class, so both labels show the equipment as it was when
		// the panel loaded.
		UpdateEquipEffectList();

		// The panel stays hidden until StateOpen_Begin activates it.
		m_ObjPanel.SetActive( false );
	}

    //開く:同期
    protected override void StateOpen_Begin( sysStateMachine state )
    {
		if( m_ObjPanel != null )
		{
			m_ObjPanel.SetActive( true );

			var tweens = m_ObjPanel.GetComponentsInChildren<UITweener>();
			if (tweens != null)
			{
				foreach (var tween in tweens)
				{
					// Only tweens in group 100 are restarted as the opening animation; all other
					// tweens keep their current state.
					if (tween.tweenGroup != 100)
						continue;
					tween.ResetToBeginning();
					tween.PlayForward();
				}
			}
		}
    }
    //開く:更新
    protected override void StateOpen_Main( sysStateMachine state )
    {
        // Opening has no wait; the view moves to main on its first update.
        m_State.RequestState("main");
    }
    //開く:完了
    protected override void StateOpen_End( sysStateMachine state )
    {
        m_OpenEnd = true;
    }

    //-----------------------------------------
    // 閉じる
    //-----------------------------------------
    // 閉じる:同期
    protected override void StateClose_Begin( sysStateMachine state )
    {
    }
    // 閉じる:更新
    protected override void StateClose_Main( sysStateMachine state )
    {
        // Closing also finishes at once by returning to idle.
        state.RequestState("idle");
    }
    // 閉じる:完了
    protected override void StateClose_End( sysStateMachine state )
	{
    }

    //-----------------------------------------
    // メインループ
    //-----------------------------------------
    // 同期
    protected override void StateMain_Begin(sysStateMachine state)
    {
		// Input is accepted only between entering and leaving the main state.
		OnInputEnable();
    }
    // 更新
    protected override void StateMain_Main(sysStateMachine state)
    {
    }
    // 完了
    protected override void StateMain_End(sysStateMachine state)
    {
		OnInputDisable();
    }

    // 装備効果のリストアップ
	private void UpdateEquipEffectList()
	{
		// Builds two NGUI-formatted strings. Label_info1 gets the dressing level, each dressing
		// bonus and the chopper bonus percentage. Label_info3 gets the merged equipment effects:
		// positive ones first, then the slot release notice, then negative ones wrapped in
		// [ff0000]...[-]. isSlotRlease becomes true if any equipped item's default data has
		// SlotRelease set.
		bool isSlotRlease = false;
		m_EquipEffectDictionary.Clear();

		string[] equipIDs = new string[3];
		equipIDs [0] = appUserParam.current.GetUseEquip_BodyID ();	// 体の分
		equipIDs [1] = appUserParam.current.GetUseEquip_HandID ();	// 手の分
		equipIDs [2] = appUserParam.current.GetUseEquip_FaceID ();	// 顔の分

		for (int i = 0; i < equipIDs.Length; ++i) {
			// Empty slots and IDs that do not contain Equip are skipped.
			if (string.IsNullOrEmpty (equipIDs [i]))
				continue;
			if (!equipIDs [i].Contains ("Equip"))
				continue;

			// カテゴリが装備なのを確認
			var item = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.EQUIP, equipIDs[i]) as appUserParam.HaveEquipItem;
			// Items that are missing from the EQUIP category, or are not HaveEquipItem, are
			// skipped.
			if (item == null)
				continue;

			// 現在の装備中データの取得
			var equipDefaultData = appEquipmentDB.GetEquipData (item.Id);
			if (equipDefaultData.SlotRelease) {
				isSlotRlease = true;
			}

			// Rank effects and additional effects go into the same dictionary. An additional
			// effect that shares a name and target with a rank effect therefore adds to it.
			var levelInfo = appEquipmentDB.GetEquipLevelInfo (item.Id, (int)item.Rank);
			SetEquipEffect (item.Id, levelInfo);

			// 追加効果
			var additionalInfo = appEquipmentDB.GetEquipLevelInfo (item.Id, appEquipmentDB.AdditionalEffKey);
			SetEquipEffect (item.Id, additionalInfo);
		}

		// コーディネート
		string totalDressString = string.Empty;


		// 正の装備アイテム効果
		List<string> PositiveText = new List<string>();
		// 負の装備アイテム効果
		List<string> NegativeText = new List<string>();



		// コーディネートボーナス効果(有)
		{
			// The dressing block, including the chopper bonus line, is built only when this list
			// is non-null. Otherwise Label_info1 is set to an empty string.
			List<appEquipmentDB.EquipEffect> dressEffectList = appUserParam.current.GetTotalDressingBonusEffectList();
			if (dressEffectList != null)
			{
				string dressLevelMsg = sysViewBaseExtention.GetUIMessageFromMessageParam(
					this, 
					"Panel_Closet", 
					"Label",
					"info01"
				);
				int totalDressLv = appUserParam.current.GetTotalDressingLevel();
				dressLevelMsg = dressLevelMsg.Replace("{0}", totalDressLv.ToString());
				totalDressString += dressLevelMsg + "\n";
				// コーディネートボーナスの効果数
				int totalDressingEffectCount = 0;
				float showValue = 0.0f;
				string dressMsg = string.Empty;
				for (int i = 0; i < dressEffectList.Count; ++i )
				{
					// Effects whose key is not in EffectTypeTable are skipped and do not advance
					// the effect counter.
					if( appEquipmentDB.EffectTypeTable.ContainsKey(dressEffectList[i].Effect) == false )
						continue;
					
					showValue = dressEffectList[i].EffectShowValue;
					// クールタイム短縮比率は「効果値・上限・0.5秒毎の～」の表示に変更する
					if( appEquipmentDB.EffectTypeTable[dressEffectList[i].Effect] == appEquipmentDB.EffectType.CoolTimeSub )
					{
						dressMsg = sysViewBaseExtention.GetUIMessageFromMessageParam(
							this, 
							"Panel_Transform", 
							"Label",
							"info04"
						);
						// The #0.## format keeps at most two decimals, so 12.5 stays 12.5 and 3
						// prints as 3. The white tag is switched to red once the value reaches
						// CoolTimeSubMax.
						dressMsg = "[ffffff]"+dressMsg.Replace("{0}", showValue.ToString("#0.##") )+"[-]";
						if( showValue >= appEquipmentDB.CoolTimeSubMax )
						{
							dressMsg = dressMsg.Replace( "[ffffff]", "[ff0000]");
						}
						totalDressString += dressMsg + "\n";
					}
					// クールタイム短縮比率を省くコーデボーナス効果
					else if( appEquipmentDB.EffectTypeTable[dressEffectList[i].Effect] != appEquipmentDB.EffectType.AttackFRModeCT )
					{
						dressMsg = sysViewBaseExtention.GetUIMessageFromMessageParam(
							this, 
							"Panel_Closet",
							"DressingBonus",
							"effect" + totalDressingEffectCount.ToString("00")
							);
						dressMsg = "[ffffff]"+dressMsg.Replace("{0}", showValue.ToString("#0.##") )+"[-]";
						++totalDressingEffectCount;
						totalDressString += dressMsg + "\n";
					}
				}

				{
					// 現状アーケードマッドネスのメーター増加量UPはこのタイミングしかない
					showValue = GetChopperBonus() * 100.0f - 100.0f;
					string score = sysViewBaseExtention.GetUIMessageFromMessageParam(
						this, 
						"Panel_Transform", 
						"Label",
						"info00"
					);
					// showValue is the GetChopperBonus multiplier turned into a percentage above
					// 1, so 1.08 shows as 8 and 0.92 as -8. The #0.# format keeps one decimal, and
					// the trailing [-] closes the colour tag added just below.
					score = score.Replace("{0}", showValue.ToString("#0.#"))+"[-]";

					// A negative bonus percentage is written in red.
					if( showValue < 0.0f ){
						totalDressString += "[ff0000]";
					}else{
						totalDressString += "[ffffff]";
					}
					totalDressString += score;
				}
			}
		}
		// コーディネートボーナス効果
		string totalDressValueLabelName = "Anchor_Center/Dialog/Label/Label_info1";
		sysViewBaseExtention.FindAndSetMessageToLabel(this,m_ObjPanel,totalDressValueLabelName, totalDressString);



		// 装備アイテム効果
		string equipEffectString = string.Empty;
		// 装備アイテムが無ければ「着装・・・」の文言を表示
		if (m_EquipEffectDictionary.Count == 0)
		{
			var equipItemReset = sysViewBaseExtention.GetUIMessageFromMessageParam(
				this, 
				"Panel_Closet", 
				"Label",
				"info00"
			);
			equipEffectString += equipItemReset + "\n";
		}
		// 装備アイテムがあれば効果テキストを作る
		else
		{
			foreach (string id in m_EquipEffectDictionary.Keys)
			{
				// 効果値のフォーマットを通す
				var Effect = m_EquipEffectDictionary [id];
				// Classified before the sign is stripped below, because isNegative reads the
				// signed value.
				bool Negative = Effect.isNegative();
				var posMsg = string.Empty;

				// マイナス効果は数値から「-」を取る
				if (Effect.EffectValue < 0.0f)
				{
					// A negative value is shown as its magnitude, and any + in the name becomes -.
					// For example, a value of -5 prints as 5 after a name that now shows -.
					Effect.EffectName = Effect.EffectName.Replace("+", "-");
					Effect.EffectValue = UnityEngine.Mathf.Abs(Effect.EffectValue);
				}

				// きけんかくとくキャパ
				if(appEquipmentDB.EffectTypeTable[Effect.Type] == appEquipmentDB.EffectType.LongAttackInvincible)
				{
					// 効果値の表示が不要なのでなし版
					posMsg += Effect.EffectName + "\n";
				}
				else
                {
                    // The 0.## format drops trailing zeros, so 1.50 prints as 1.5, followed by the
                    // unit.
                    var valueStr = Effect.EffectValue.ToString("0.##");
					posMsg += Effect.EffectName + " " + valueStr + Effect.EffectUnit + "\n";
				}

				if (Negative)
				{
					NegativeText.Add(posMsg);
				}
				else
				{
					PositiveText.Add(posMsg);
				}
			}
		}

		// 正の効果値文字列
		foreach(var text in PositiveText)
		{
			equipEffectString += text;
		}
		// スロット追加可能
		if( isSlotRlease )
		{
			// The slot release notice sits between the positive block and the negative block.
			var isSlotRleaseMsg = sysViewBaseExtention.GetUIMessageFromMessageParam(
				this, 
				"Common", 
				"Label", 
				"slotrelease"
			);
			equipEffectString += isSlotRleaseMsg + "\n";
		}
		// The red block is added only when at least one negative effect exists.
		if (NegativeText.Count > 0)
		{
			// マイナスの効果値文字列ここから
			equipEffectString += "[ff0000]";
			foreach(var text in NegativeText)
			{
				equipEffectString += text;
			}
			equipEffectString += "[-]";
		}

		string equipValueLabelName = "Anchor_Center/Dialog/Label/Label_info3";
		sysViewBaseExtention.FindAndSetMessageToLabel(this,m_ObjPanel,equipValueLabelName, equipEffectString);
	}

    /// <summary>
    /// Adds each effect of one level entry to m_EquipEffectDictionary. Names and units are taken
    /// from the item's default data by the effect's index; the additional-effect tables are used
    /// when LevelKey is AdditionalEffKey. If the name plus target is already present, the show
    /// value is added to the existing entry, so two items that each give 5 to the same named effect
    /// and target become one entry of 10. Nothing changes when the level info, its effect list or
    /// the default data is null.
    /// </summary>
    private void SetEquipEffect(string equipId, appEquipmentDB.EquipLevelInfo levelinfo)
    {
		if (levelinfo == null)
			return;
        List<appEquipmentDB.EquipEffect> effectList = levelinfo.m_EquipEffect;
        appEquipmentDB.EquipDefaultData equipData = appEquipmentDB.GetEquipData(equipId);

        if (effectList == null)
			return ;

		if (equipData == null)
			return ;

        for (int i = 0; i < effectList.Count; ++i)
		{
            EquipEffect stEffect = new EquipEffect();
            stEffect.Type = effectList[i].Effect;
            //追加効果かどうかで効果名と単位を変える
            if(levelinfo.LevelKey == appEquipmentDB.AdditionalEffKey)
            {
                stEffect.EffectName = equipData.GetAdditonalEffectName(i);
                stEffect.EffectUnit = equipData.GetAdditonalEffectUnit(i);
            }else{
                stEffect.EffectName = equipData.GetEffectName(i);
                stEffect.EffectUnit = equipData.GetEffectUnit(i);
            }

            if (m_EquipEffectDictionary.ContainsKey (stEffect.EffectName + effectList[i].Target))
            {
				EquipEffect efffct = m_EquipEffectDictionary [stEffect.EffectName + effectList[i].Target];
                efffct.EffectValue += effectList[i].EffectShowValue;
				m_EquipEffectDictionary[efffct.EffectName + effectList[i].Target] = efffct;
			}
			else
            {
                stEffect.EffectValue = effectList[i].EffectShowValue;
				m_EquipEffectDictionary[stEffect.EffectName + effectList[i].Target] = stEffect;
			}
            
		}
	}

	//-----------------------------------------------------
	//	: 有効チョッパーボーナスの取得
	//-----------------------------------------------------
	// 現在装備中のチョッパーの倍率を一か所で計算
	// 装備中アイテム倍率＋コレクション倍率＋トランスフォームチョッパー(海賊増加量)
	// 装備中の倍率を計算する際の倍率を計算
	private float GetChopperBonus()
	{
		// Sums the normalScoreMagAdd values from each equipped body, hand and face item's rank and
		// additional effects and from the dressing bonuses, then adds the transform data's
		// ScoreBonus. FinalScoreDownMag values are summed separately. When that sum is positive,
		// the bonus is scaled by one minus it: a Bonus of 1.2 with FinalDec 0.1 gives 1.2 × 0.9 =
		// 1.08.
		float Bonus = 0;
		float FinalDec = 0;

		var eBodyID = appUserParam.current.GetUseEquip_BodyID();
		var eHandID = appUserParam.current.GetUseEquip_HandID();
		var eFaceID = appUserParam.current.GetUseEquip_FaceID();

		// Uses the same Equip filter as UpdateEquipEffectList; the three slot blocks below differ
		// only in the ID they read.
		if (!string.IsNullOrEmpty (eBodyID) && eBodyID.Contains ("Equip")) {
			// チョッパーボーナスは倍率で設定されている
			var item = appUserParam.current.GetItem (appUserParam.UserData.ItemCategory.EQUIP, eBodyID);
			var eList = appEquipmentDB.GetEquipLevelEffectList (eBodyID, (int)item.Rank);
			if (eList != null) {
				for (int i = 0; i < eList.Count; ++i) {
					if (eList [i].Effect == "normalScoreMagAdd") {
						Bonus += eList [i].EffectValue;
					}
					if (eList [i].Effect == "FinalScoreDownMag") {
						FinalDec += eList [i].EffectValue;
					}
				}
			}
			// Additional effects count toward both sums, just as rank effects do.
			var aList = appEquipmentDB.GetEquipLevelEffectList (eBodyID, appEquipmentDB.AdditionalEffKey);
			if (aList != null) {
				for (int i = 0; i < aList.Count; ++i) {
					if (aList [i].Effect == "normalScoreMagAdd") {
						Bonus += aList [i].EffectValue;
					}
					if (aList [i].Effect == "FinalScoreDownMag") {
						FinalDec += aList [i].EffectValue;
					}
				}
			}
		}

		if (!string.IsNullOrEmpty (eHandID) && eHandID.Contains ("Equip")) {
			// チョッパーボーナスは倍率で設定されている
			var item = appUserParam.current.GetItem (appUserParam.UserData.ItemCategory.EQUIP, eHandID);
			var eList = appEquipmentDB.GetEquipLevelEffectList (eHandID, (int)item.Rank);
			if (eList != null) {
				for (int i = 0; i < eList.Count; ++i) {
					if (eList [i].Effect == "normalScoreMagAdd") {
						Bonus += eList [i].EffectValue;
					}
					if (eList [i].Effect == "FinalScoreDownMag") {
						FinalDec += eList [i].EffectValue;
					}
				}
			}
			var aList = appEquipmentDB.GetEquipLevelEffectList (eHandID, appEquipmentDB.AdditionalEffKey);
			if (aList != null) {
				for (int i = 0; i < aList.Count; ++i) {
					if (aList [i].Effect == "normalScoreMagAdd") {
						Bonus += aList [i].EffectValue;
					}
					if (aList [i].Effect == "FinalScoreDownMag") {
						FinalDec += aList [i].EffectValue;
					}
				}
			}
		}

		if (!string.IsNullOrEmpty (eFaceID) && eFaceID.Contains ("Equip")) {
			// チョッパーボーナスは倍率で設定されている
			var item = appUserParam.current.GetItem (appUserParam.UserData.ItemCategory.EQUIP, eFaceID);
			var eList = appEquipmentDB.GetEquipLevelEffectList (eFaceID, (int)item.Rank);
			if (eList != null) {
				for (int i = 0; i < eList.Count; ++i) {
					if (eList [i].Effect == "normalScoreMagAdd") {
						Bonus += eList [i].EffectValue;
					}
					if (eList [i].Effect == "FinalScoreDownMag") {
						FinalDec += eList [i].EffectValue;
					}
				}
			}
			var aList = appEquipmentDB.GetEquipLevelEffectList (eFaceID, appEquipmentDB.AdditionalEffKey);
			if (aList != null) {
				for (int i = 0; i < aList.Count; ++i) {
					if (aList [i].Effect == "normalScoreMagAdd") {
						Bonus += aList [i].EffectValue;
					}
					if (aList [i].Effect == "FinalScoreDownMag") {
						FinalDec += aList [i].EffectValue;
					}
				}
			}
		}

		// コーディネート 
		{
			var totalDressBonusEffect = appUserParam.current.GetTotalDressingBonusEffectList ();
			if (totalDressBonusEffect != null) {
				for (int i = 0; i < totalDressBonusEffect.Count; ++i) {
					if (totalDressBonusEffect [i].Effect == "normalScoreMagAdd") {
						Bonus += totalDressBonusEffect [i].EffectValue;
					}
					if (totalDressBonusEffect [i].Effect == "FinalScoreDownMag") {
						FinalDec += totalDressBonusEffect [i].EffectValue;
					}
				}
			}
		}

		// コーディネートとは別枠
		{
			// The transform score bonus is added apart from the dressing sum, and the FinalDec
			// factor below scales it too.
			var trsfmData = appUserParam.current.GetTransformData (appLevelTable.LevelTableKey (0));
			Bonus += trsfmData.ScoreBonus;
		}


		// 獲得量低下分を差し引いて補正値とする
		if (FinalDec > 0.0f) {
			// A FinalDec of 1 or more makes the factor zero or negative: 1.2 gives -0.2.
			FinalDec = 1.0f - FinalDec;
			Bonus *= FinalDec;
		}

		return Bonus;
	}
}
