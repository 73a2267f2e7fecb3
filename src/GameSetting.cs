/*
 * Holds the per-run game settings as a singleton that survives scene loads: time of day, the
 * player's equipped transform slots, boost item values, score multipliers built from level data,
 * equipment and dressing, the transform combo bonus table and the recipes that can currently be
 * crafted. GameInitialize rebuilds these in a fixed order: transform slots, the creatable recipe
 * list, a fresh effect array, the effects gathered into that array, then cleared boost values. The
 * Get...ScoreMagnification methods read the shared m_EquipEffect array and the base level
 * multiplier. The combo table is filled separately by InitializeTransformComboBonus and must exist
 * before GetTransformComboBonusAdd is called.
 */
using UnityEngine;
using System.Collections.Generic;
using BodlyEnum;


public class GameSetting : MonoBehaviour {
    
    
    /// <summary>
    /// NONE is -1, NOON is 0, DAYLIGHT is an alias with the same value as NOON, and NIGHT is 1, so
    /// a DAYLIGHT setting also reads as IsNoon.
    /// </summary>
    public enum TimeZone{
        NONE = -1,
        NOON,
        DAYLIGHT = NOON,
        NIGHT
    }
    
    
    
    /// <summary>
    /// Set in Awake, so Instance returns null until some GameSetting has woken; if several wake,
    /// the last one assigned wins.
    /// </summary>
    private static GameSetting _instance = null;
    public static GameSetting Instance{
        get{return _instance;}
    }
    
    public TimeZone timeZone;

    public  bool IsNoon{
        get{return timeZone == TimeZone.NOON;}
    }
    public  bool IsNight{
        get{return timeZone == TimeZone.NIGHT;}
    }

    /// <summary>
    /// Scans every slot in m_UseTransData and is true if any slot holds KUNGFU; an empty slot list
    /// gives false.
    /// </summary>
    public bool IsTransformTypeKungfu{
        get{
            foreach (UseTransform data in m_UseTransData)
            {
                if (data.transformType == Player.TransformType.KUNGFU)
                {
                    return true;
                }
            }
            return false;
        }
    }
    /// <summary>
    /// Same scan as IsTransformTypeKungfu, looking for HORN instead.
    /// </summary>
    public bool IsTransformTypeHorn{
        get{
            foreach (UseTransform data in m_UseTransData)
            {
                if (data.transformType == Player.TransformType.HORN)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// One EquipEffectData per EquipEffectTarget, indexed by the target's integer value;
    /// ScoreMagInitialize replaces the whole array.
    /// </summary>
    private appEquipmentDB.EquipEffectData[]    m_EquipEffect;
    //発光体　有カスコアスタック数
    private float           m_score_magnification_Level = 1.0f;

    #region ブーストアイテムの効果
    //番号順に隣接した数字の性質を持たせる事
    public float    ScoreBonusAdd   = 0;
    public float    FirstDashTime   = 0.0f;
    public float    ExpBonus        = 0.0f;
    public int      CandyBonusAdd   = 0;
    #endregion

    /// <summary>
    /// One transform slot: the form it holds plus that form's transform and cool-down times, copied
    /// from the user's transform data by ResetTransformSetting; an unused slot keeps NULL and zero
    /// times.
    /// </summary>
    public class UseTransform{
        public Player.TransformType transformType = Player.TransformType.NULL;
        public float TransTime;
        public float CoolTime;
    }
    public List<GameSetting.UseTransform>  m_UseTransData  = new List<GameSetting.UseTransform>();
    public List<string> CreatableRecipeList = new List<string>();

    /// <summary>
    /// Bonus per combo count, where index 0 is a combo of 1; stays null until
    /// InitializeTransformComboBonus runs.
    /// </summary>
    private float[]     mTransformComboBonus;
    private int         mTransformComboMax = 10;

    
    


    /// <summary>
    /// Creating the effect array here means the score getters can index it even before
    /// GameInitialize runs.
    /// </summary>
    void Awake()
    {
        DontDestroyOnLoad(this.gameObject);
        _instance = this;
        ScoreMagInitialize();
    }

    /// <summary>
    /// SetEquipEffect writes into the array entries that ScoreMagInitialize creates, so the array
    /// is rebuilt first and effects from an earlier call are not carried over into the new entries.
    /// </summary>
    public void GameInitialize()
    {
       
        ResetTransformSetting();

        CreatableEquipList_Initialize();

        ScoreMagInitialize();
        SetEquipEffect();
        BoostEffectInitialize();
    }

    void Update()
    {
    }


     //倍率計算初期化
     public void ScoreMagInitialize()
    {
        //初期状態の効果は0
        int n = (int)appEquipmentDB.EquipEffectTarget.MAX;
        // Every target, KAKASI included, gets a new EquipEffectData object, so nothing written by
        // an earlier SetEquipEffect survives.
        m_EquipEffect = new appEquipmentDB.EquipEffectData[n];
        for (int i = 0; i < n; i++)
        {
            m_EquipEffect[i] = new appEquipmentDB.EquipEffectData();
        }
    }

    /// <summary>
    /// Fills the effect array in three passes: each target's base ScoreBonus from the user's level
    /// data, then the rank and always-on effects of the equipped body, hand and face items, then
    /// the summed dressing bonuses. A target whose level data is missing is skipped in the first
    /// pass and keeps whatever its entry already held.
    /// </summary>
    public void SetEquipEffect()
    {
        //基礎ステータスの取得
        for (int i = (int)appEquipmentDB.EquipEffectTarget.KAKASI; i < (int)appEquipmentDB.EquipEffectTarget.MAX; i++)
        {
            appUserParam.TransformData playerLevelData
                = appUserParam.current.GetTransformData(appLevelTable.LevelTableKey(i));
            if (playerLevelData == null)
            {
                continue;
            }
            //基本パラメータの格納
            this.m_EquipEffect[i].SetValue(appEquipmentDB.EffectType.NormalScoreMagAdd,
                playerLevelData.ScoreBonus);
            


        }
        
        // KAKASI's base bonus becomes the shared base multiplier used by every
        // Get...ScoreMagnification call. It is then zeroed in the array, so reading KAKASI's entry
        // later gives only the equipment and dressing additions on top of that base.
        this.m_score_magnification_Level =
            this.m_EquipEffect[(int)appEquipmentDB.EquipEffectTarget.KAKASI].
            GetValue(appEquipmentDB.EffectType.NormalScoreMagAdd);
        
        //倍率計算用　基礎は改めて足さない
        this.m_EquipEffect[(int)appEquipmentDB.EquipEffectTarget.KAKASI].
            SetValue(appEquipmentDB.EffectType.NormalScoreMagAdd, 0.0f);

        //装備効果取得
        string[] ids = new string[3];
        // Slot order is body, hand, face; the loop below looks up only ids that are non-empty and
        // contain "Equip".
        ids[0] = appUserParam.current.GetUseEquip_BodyID();
        ids[1] = appUserParam.current.GetUseEquip_HandID();
        ids[2] = appUserParam.current.GetUseEquip_FaceID();

        for (int i = 0; i < ids.Length; i++)
        {
            if (string.IsNullOrEmpty(ids[i]))
            {
                continue;
            }
            if (ids[i].Contains("Equip"))
            {
                SetEquipEffect(ids[i]);
            }

        }
        //服飾効果
        List<appEquipmentDB.EquipEffect> equip_dressing_effect_list
            = appUserParam.current.GetTotalDressingBonusEffectList();
        // A null dressing list adds nothing.
        if (equip_dressing_effect_list != null)
        {
            for (int i = 0; i < equip_dressing_effect_list.Count; i++)
            {
                SetEquipEffectData(equip_dressing_effect_list[i]);
            }
        }
    }

    //要素を取得する
    public appEquipmentDB.EquipEffectData GetEquipEffect(
        Player.TransformType type)
    {
        // The transform type is cast straight to an array index, so its integer value must fall
        // between 0 and EquipEffectTarget.MAX - 1.
        return (m_EquipEffect[(int)type]);
    }

    //取得スコア倍率を取得する
    public float GetNormalScoreMagnification(Player.TransformType type)
    {
        // Base multiplier plus the type's NormalScoreMagAdd; for example, a base of 1.2 and an
        // addition of 0.1 give 1.3.
        float mag = this.m_score_magnification_Level;
        mag += this.m_EquipEffect[(int)type].GetValue(
            appEquipmentDB.EffectType.NormalScoreMagAdd);
        return mag;
    }
    //取得スコア倍率を取得する
    public float GetEnemyScoreMagnification(Player.TransformType type)
    {
        // Adds EnemyScoreMagAdd on top of the normal sum; with the numbers above and an enemy
        // addition of 0.2, the result is 1.5.
        float mag = this.m_score_magnification_Level;
        //衣服　装備
        mag += this.m_EquipEffect[(int)type].GetValue(
            appEquipmentDB.EffectType.NormalScoreMagAdd);
        //基礎倍率足す衣服　装備
        mag += this.m_EquipEffect[(int)type].GetValue(
            appEquipmentDB.EffectType.EnemyScoreMagAdd);
        return mag;
    }
    //取得スコア倍率を取得する
    public float GetEnemyScoreMagnification_Skill(Player.TransformType type)
    {
        // Adds TransAttackScoreMagAdd to the enemy sum, so 1.5 plus a skill addition of 0.3 gives
        // 1.8.
        float mag = this.m_score_magnification_Level;
        //衣服　装備
        mag += this.m_EquipEffect[(int)type].GetValue(
            appEquipmentDB.EffectType.NormalScoreMagAdd);
        //基礎倍率足す衣服　装備
        mag += this.m_EquipEffect[(int)type].GetValue(
            appEquipmentDB.EffectType.EnemyScoreMagAdd);
        //スキルスコア　倍率足す
        mag += this.m_EquipEffect[(int)type].GetValue(
            appEquipmentDB.EffectType.TransAttackScoreMagAdd);
        return mag;
    }

    //獲得倍率の係数を取得する
   public float GetFinalScoreMag()
   {
       // Turns KAKASI's total FinalScoreDownMag into a factor. A value of zero or less means no
       // reduction and returns 1, 0.3 returns 0.7, and any value of 1 or more is clamped to 0.
       float score_mag = this.m_EquipEffect[(int)appEquipmentDB.EquipEffectTarget.KAKASI].
            GetValue(appEquipmentDB.EffectType.FinalScoreDownMag);
       if (score_mag <= 0.0f)
       {
           return 1.0f;
       }
        score_mag =  1.0f - score_mag;
        if (score_mag < 0.0f)
        {
            score_mag = 0.0f;
        }
        return score_mag;
   }
    //EquipIdをもとに割り当てる効果を変える
    void SetEquipEffect( string EquipId)
    {
        // Gathers the equipped item's effects for its current rank, plus those stored under
        // AdditionalEffKey, which apply at every rank, and spreads each over the targets. Ids
        // without "Equip" are ignored here as well as in the caller.
        if (!EquipId.Contains("Equip"))
        {
            return;
        }
        //装備
        appUserParam.HaveItem item
            = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.EQUIP, EquipId);
        
        //装備ランク
        int Eqiup_rank = item.Rank.Value;
        
        //効果取得開始
        //ランクごと変化
        List<appEquipmentDB.EquipEffect> effect_level_item
            = appEquipmentDB.GetEquipLevelEffectList(item.Id, Eqiup_rank);
        if (effect_level_item != null)
        {
            for (int i = 0; i < effect_level_item.Count; i++)
            {
                SetEquipEffectData(effect_level_item[i]);
            }
        }
        //常に効果発揮
        List<appEquipmentDB.EquipEffect> effect_just
            = appEquipmentDB.GetEquipLevelEffectList(item.Id, appEquipmentDB.AdditionalEffKey);
        if( effect_just != null)
        {
            for (int i = 0; i < effect_just.Count; i++)
            {
                SetEquipEffectData(effect_just[i]);
            }
        }

    }

    //装備データを対象ごとに格納
    void SetEquipEffectData(appEquipmentDB.EquipEffect effectData)
    {
        // Visits every target, so each entry gets an AddValue call for this effect type: the
        // effect's value where the target name matches that entry's table name or is "all", and 0
        // otherwise.
        for (int i = 0; i < (int)appEquipmentDB.EquipEffectTarget.MAX; i++)
        {
            float value = 0.0f;

            if (effectData.Target == appEquipmentDB.EquipEffectTargetTable[(appEquipmentDB.EquipEffectTarget)i])
            {
                value = effectData.EffectValue;
            }

            //全体効果はここで
            if (effectData.Target == "all")
            {
                value = effectData.EffectValue;
            }
            m_EquipEffect[i].AddValue(effectData.Effect, value);
        }
    }

    #region ブーストアイテム
    /// <summary>
    /// Clears all four boost values; IsUsedBoostItem treats a positive value as an active boost.
    /// </summary>
    public void BoostEffectInitialize()
    {
        ScoreBonusAdd = 0;
        FirstDashTime = 0.0f;
        ExpBonus = 0.0f;
        CandyBonusAdd = 0;
    }
    /// <summary>
    /// 最初の突進時に呼び出し、ブーストの効果を消す
    /// </summary>
    public void FirstDashReset()
    {

        // ブーストアイテムの効果を消す
        if (!Player.Instance.IsFirstDash && FirstDashTime > 0.0f)
        {
            // Reached only once the player is past its first dash while a dash boost is active;
            // zeroing FirstDashTime at the end stops later calls from repeating the removal.
            string id = string.Empty;
            // アイテム名検索
            int num = appItemParam.GetItemBoostNum();
            // Takes the first boost item whose target is BOOST; if none matches, id keeps its
            // initial value when passed to RemoveBoostItem.
            for (int i = 0; i < num; i++)
            {
                appItemParam.ItemData data = appItemParam.GetItemBoostData(i);
                if (data == null)
                {
                    Debug.LogWarning("アイテムが見つかりませんでした。");
                    continue;
                }
                if (data.GetBoostTarget() == appItemParam.ItemData.BoostTarget.BOOST)
                {
                    id = data.GetId();
                    break;
                }
            }
            DistanceLabel.Instance.RemoveBoostItem(id);
            FirstDashTime = 0.0f;
        }
    }

    /// <summary>
    /// True only when the id names a boost item and the boost field for its target is currently
    /// positive; unknown ids, non-boost items and unlisted targets give false.
    /// </summary>
    public bool IsUsedBoostItem(string id)
    {
        bool isUsed = false;

        appItemParam.ItemData itemData = appItemParam.GetItemData(id);
        if (itemData != null)
        {
            if (itemData.isBoost)
            {
                appItemParam.ItemData.BoostTarget target = itemData.GetBoostTarget();
                //未使用判定
                switch (target)
                {
                    case  appItemParam.ItemData.BoostTarget.EXP:
                    if (this.ExpBonus > 0.0f)
                    {
                        isUsed = true;
                    }
                    break;


                    case  appItemParam.ItemData.BoostTarget.CANDY:
                     if (this.CandyBonusAdd > 0)
                    {
                        isUsed = true;
                    }
                    break;


                    case  appItemParam.ItemData.BoostTarget.SCORE:
                    if (this.ScoreBonusAdd > 0.0f)
                    {
                        isUsed = true;
                    }
                    break;

                    case  appItemParam.ItemData.BoostTarget.BOOST:
                    if (this.FirstDashTime > 0.0f)
                    {
                        isUsed = true;
                    }
                    break;
                }
            }

        }
        return isUsed;
    }
    #endregion


    /// <summary>
    /// slotId must lie between 0 and Common.UseTransNum - 1, the number of slots that
    /// ResetTransformSetting creates.
    /// </summary>
    public UseTransform  GetTransData( int slotId)
    {
        return m_UseTransData[slotId];
    }

    #region 装備しているキャラデータの取得
    /// <summary>
    /// Rebuilds the slots from the user's chosen transforms. A type already placed in an earlier
    /// slot is skipped, leaving that slot NULL with zero times; for example, choices KUNGFU, HORN,
    /// KUNGFU yield KUNGFU, HORN, NULL. NULL choices never enter useList, so several slots can be
    /// empty. Without Common.Instance, every slot stays empty.
    /// </summary>
    public void ResetTransformSetting( )
    {
        m_UseTransData.Clear();

        for (int i = 0; i < Common.UseTransNum; i++)
        {
            UseTransform data = new UseTransform();
            m_UseTransData.Add(data);
        }

        // スキル
        if (Common.Instance != null)
        {
            List<int> useList = new List<int>();

            for (int i = 0; i < Common.UseTransNum; i++)
            {
                
                Player.TransformType type = appUserParam.current.GetUseTransform(i);
                
                bool isCheck = false;
                // 重複は取らない
                foreach (int t in useList)
                {
                    if (t == (int)type)
                    {
                        isCheck = true;
                        break;
                    }
                }
                if (isCheck)
                {
                    continue;
                }
                m_UseTransData[i].transformType = type;
                // 使用状態
                if (type != Player.TransformType.NULL)
                {
                    useList.Add((int)type);
                    // 変身データの参照
                    appUserParam.TransformData trans_data =
                     appUserParam.current.GetTransformData(appLevelTable.LevelTableKey((int)type));

                    m_UseTransData[i].TransTime = trans_data.TransFormTime;
                    m_UseTransData[i].CoolTime = trans_data.CoolTime;
                }

            }
        }
        else
        {
            Debug.LogWarning("Common が見つかりません 変身形態初期化失敗");
        }
    }
    #endregion


    #region 変身禅の場合のみ加算
    //コンボボーナスの取得
    public void InitializeTransformComboBonus()
    {
        // The array length comes from mTransformComboMax, which has to stay at 10 to hold the ten
        // constants assigned below.
        mTransformComboBonus = new float[mTransformComboMax];
        mTransformComboBonus[0] = GameDefines.Instance.TRANSFORM_COMBO_00;
        mTransformComboBonus[1] = GameDefines.Instance.TRANSFORM_COMBO_01;
        mTransformComboBonus[2] = GameDefines.Instance.TRANSFORM_COMBO_02;
        mTransformComboBonus[3] = GameDefines.Instance.TRANSFORM_COMBO_03;
        mTransformComboBonus[4] = GameDefines.Instance.TRANSFORM_COMBO_04;
        mTransformComboBonus[5] = GameDefines.Instance.TRANSFORM_COMBO_05;
        mTransformComboBonus[6] = GameDefines.Instance.TRANSFORM_COMBO_06;
        mTransformComboBonus[7] = GameDefines.Instance.TRANSFORM_COMBO_07;
        mTransformComboBonus[8] = GameDefines.Instance.TRANSFORM_COMBO_08;
        mTransformComboBonus[9] = GameDefines.Instance.TRANSFORM_COMBO_09;
    }

    /// <summary>
    /// Maps a combo count to a bonus: counts of 0 or less give 0, count 1 reads index 0, count 5
    /// reads index 4, and any count of 10 or more reads the last entry.
    /// </summary>
    public float GetTransformComboBonusAdd(int comboNum)
    {
        if (comboNum <= 0)
        {
            return 0.0f;
        }
        if (comboNum >= mTransformComboMax)
        {
            return mTransformComboBonus[mTransformComboMax - 1];
        }
        return mTransformComboBonus[comboNum - 1];
    }
    #endregion

    #region 錬成に作成可能な装備項目
    /// <summary>
    /// Rebuilds CreatableRecipeList from the three recipe categories. The two tables are read in
    /// parallel: the count comes from the user item category, and each item is fetched by index
    /// from the matching recipe category, so both tables must keep the same order. Only recipes the
    /// user can currently create are kept.
    /// </summary>
    public void CreatableEquipList_Initialize()
    {
        this.CreatableRecipeList.Clear();

        appUserParam.UserData.ItemCategory[] ItemCategory_Table
            = new appUserParam.UserData.ItemCategory[]
        {
            appUserParam.UserData.ItemCategory.RECIPE_CLOTHES,
            appUserParam.UserData.ItemCategory.RECIPE_HAND,
            appUserParam.UserData.ItemCategory.RECIPE_FACE,
        };
        appRecipeParam.Category[] Category_Table
            = new appRecipeParam.Category[]
        {
            appRecipeParam.Category.CLOTHES,
            appRecipeParam.Category.HAND,
            appRecipeParam.Category.FACE,
        };

        for (int i = 0; i < ItemCategory_Table.Length; i++)
        {
            appUserParam.UserData.ItemCategory category = ItemCategory_Table[i];
            appRecipeParam.Category recipeCategory = Category_Table[i];
            int num = appUserParam.current.GetItemNum(category);
            for (int j = 0; j < num; j++)
            {
                appUserParam.HaveItem item = appUserParam.current.GetItem(recipeCategory, j);
                if (item != null)
                {
                    // 作成可能でないものはひとまず除く
                    if (!appUserParam.current.IsCreatableRecipe(item.Id))
                    {
                        continue;
                    }
                    this.CreatableRecipeList.Add(item.Id);
                }
            }
        }
    }
    /// <summary>
    /// Compares the currently creatable recipes with the cached list: an id already cached is
    /// removed, and a new id is added. For example, cached A with A and B creatable leaves B and
    /// returns true; cached A with only A creatable leaves the list empty and returns false.
    /// </summary>
    public bool CheckNewEquipCreatable()
    {
        bool isUpdate = false;

        appUserParam.UserData.ItemCategory[] ItemCategory_Table
            = new appUserParam.UserData.ItemCategory[]
        {
            appUserParam.UserData.ItemCategory.RECIPE_CLOTHES,
            appUserParam.UserData.ItemCategory.RECIPE_HAND,
            appUserParam.UserData.ItemCategory.RECIPE_FACE,
        };
        appRecipeParam.Category[] Category_Table
            = new appRecipeParam.Category[]
        {
            appRecipeParam.Category.CLOTHES,
            appRecipeParam.Category.HAND,
            appRecipeParam.Category.FACE,
        };

        for (int i = 0; i < ItemCategory_Table.Length; i++)
        {
            appUserParam.UserData.ItemCategory category = ItemCategory_Table[i];
            appRecipeParam.Category recipeCategory = Category_Table[i];
            int num = appUserParam.current.GetItemNum(category);
            for (int j = 0; j < num; j++)
            {
                appUserParam.HaveItem item = appUserParam.current.GetItem(recipeCategory, j);
                if (item != null)
                {
                    // 作成可能でないものはひとまず除く
                    if (!appUserParam.current.IsCreatableRecipe(item.Id))
                    {
                        continue;
                    }
                    bool alreadyExists = false;
                    foreach (string cachedItemId in this.CreatableRecipeList)
                    {
                        if (cachedItemId == item.Id)
                        {
                            alreadyExists = true;
                        }
                    }


                    
                    if (alreadyExists)
                    {
                        this.CreatableRecipeList.Remove(item.Id);
                    }
                    else
                    {
                        this.CreatableRecipeList.Add(item.Id);
                    }
                }
            }
        }
        if (CreatableRecipeList.Count>0)
        {
            isUpdate = true;
        }

        return isUpdate;
    }
    #endregion

}
