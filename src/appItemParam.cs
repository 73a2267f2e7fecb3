/*
 * Holds item master data in static tables built from one JSON document. There are four item tables
 * keyed by item id, a table of generator roots that each own a list of generators, and a table of
 * drop-list areas that each own per-stage lottery lists grouped by rarity. Decode must run before
 * the lookups: it rebuilds the tables and, on finishing, clears the flag that SetReload raises.
 * isValid is true only when no reload is pending and all six tables exist. Index lookups follow
 * dictionary key order, and GetLotteryItem chains area, stage and rarity to draw one item id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class appItemParam {
    /// <summary>
    /// Items whose JSON sits under "cmn"; it is the first table searched by GetItemData. Starting
    /// as null keeps isValid false until Decode has run.
    /// </summary>
    private static Dictionary<string, ItemData> m_ItemCmnDictionary = null;
    /// <summary>
    /// Items under "mat". These are searched second, and their indices follow the common table's in
    /// GetItemData(int).
    /// </summary>
    private static Dictionary<string, ItemData> m_ItemMatDictionary;
    /// <summary>
    /// Items under "boost", searched third.
    /// </summary>
    private static Dictionary<string, ItemData> m_ItemBoostDictionary;
    /// <summary>
    /// Items under "sp", searched last.
    /// </summary>
    private static Dictionary<string, ItemData> m_ItemSpDictionary;

    /// <summary>
    /// Generator roots keyed by the "id" of each "generator" entry. Decode replaces this table only
    /// when "generator" is an array, so otherwise it keeps its previous contents or stays null.
    /// </summary>
    private static Dictionary<string, ItemRootGenerator> m_ItemRootsDictionary;
    /// <summary>
    /// Drop-list areas keyed by their area id, not by their full id. Decode replaces this table
    /// only when "droplist" is an array.
    /// </summary>
    private static Dictionary<string, ItemDropListArea> m_ItemDropDictionary;

    /// <summary>
    /// Set by SetReload and cleared only at the end of a Decode that returns true. While it is set,
    /// isValid reports false even though the old tables are still readable.
    /// </summary>
    private static bool m_IsReload = false;

    /// <summary>
    /// All six tables must be non-null. An empty table still counts, so a document whose "cmn"
    /// section is missing gives an empty but valid common table.
    /// </summary>
    public static bool isValid {
        get {
            if(m_IsReload == true) {
                return false;
            }
            if(m_ItemCmnDictionary != null && m_ItemMatDictionary != null && m_ItemBoostDictionary != null && m_ItemSpDictionary != null && m_ItemRootsDictionary != null && m_ItemDropDictionary != null) {
                return true;
            }
            return false;
        }
    }

    public static void Initialize() {
    }

    /// <summary>
    /// Returns false without touching any table when the document is null or has no fields.
    /// Otherwise it builds the tables in this order: generators, drop lists, cmn, mat, boost, sp.
    /// It then clears the reload flag. Dictionary.Add throws ArgumentException on a repeated key,
    /// which leaves the earlier tables rebuilt, the later ones unchanged and the reload flag still
    /// set.
    /// </summary>
    public static bool Decode(LitJsonWrapper json) {
        if(json == null || json.Count == 0) {
            return false;
        }
        {
            // Each generator root decodes its own entry, including its child generator list,
            // before it is stored under that entry's "id".
            LitJsonWrapper list = json.GetField("generator");
            if(list.isArray == true) {
                m_ItemRootsDictionary = new Dictionary<string, ItemRootGenerator>();
                for(int i = 0; i < list.Count; i++) {
                    string id = list[i].GetFieldString("id");

                    ItemRootGenerator adirectory = new ItemRootGenerator(id);
                    adirectory.Decode(list[i]);

                    m_ItemRootsDictionary.Add(id, adirectory);
                }
            }
        }
        //ドロップリストの作成
        {
            LitJsonWrapper list = json.GetField("droplist");
            if(list.isArray == true) {
                m_ItemDropDictionary = new Dictionary<string, ItemDropListArea>();
                for(int i = 0; i < list.Count; i++) {
                    string id = list[i].GetFieldString("id");
                    ItemDropListArea area = new ItemDropListArea(id);
                    area.Decode(list[i]);
                    // The key is the area id that ItemDropListArea.Decode derives from the id, not
                    // the id itself. GetLotteryItem and GetItemDropListArea(string) look areas up
                    // by that derived value.
                    m_ItemDropDictionary.Add(area.GetAreaId(), area);
                }
            }
        }
        //
        m_ItemCmnDictionary = new Dictionary<string, ItemData>();
        {
            // The four item sections are objects keyed by item id rather than arrays. A missing
            // section leaves its table empty, because the table is created before the check.
            LitJsonWrapper list = json.GetField("cmn");
            if(!list.isNull) {
                foreach(string key in list.Data.Keys) {
                    ItemData data = new ItemData(key);
                    data.Decode(list.GetField(key));
                    m_ItemCmnDictionary.Add(key, data);
                }
            }
        }
        m_ItemMatDictionary = new Dictionary<string, ItemData>();
        {
            LitJsonWrapper list = json.GetField("mat");
            if(!list.isNull) {
                foreach(string key in list.Data.Keys) {
                    ItemData data = new ItemData(key);
                    data.Decode(list.GetField(key));
                    m_ItemMatDictionary.Add(key, data);
                }
            }
        }
        m_ItemBoostDictionary = new Dictionary<string, ItemData>();
        {
            LitJsonWrapper list = json.GetField("boost");
            if(!list.isNull) {
                foreach(string key in list.Data.Keys) {
                    ItemData data = new ItemData(key);
                    data.Decode(list[key]);
                    m_ItemBoostDictionary.Add(key, data);
                }
            }
        }
        m_ItemSpDictionary = new Dictionary<string, ItemData>();
        {
            LitJsonWrapper list = json.GetField("sp");
            if(!list.isNull) {
                foreach(string key in list.Data.Keys) {
                    ItemData data = new ItemData(key);
                    data.Decode(list[key]);
                    m_ItemSpDictionary.Add(key, data);
                }
            }
        }
        //
        m_IsReload = false;
        // Reached only after every section has been decoded, so a true result means every item
        // table exists. The generator and drop-list tables exist only if their arrays were present
        // in this or an earlier Decode.
        return true;
    }
    public static void SetReload() {
        m_IsReload = true;
    }

    /// <summary>
    /// Sum of the four item tables. This is also the number of valid indices for GetItemData(int),
    /// counting from 0.
    /// </summary>
    public static int GetItemNum() {
        int num = 0;
        num += GetItemCmnNum();
        num += GetItemMatNum();
        num += GetItemBoostNum();
        num += GetItemSpNum();
        return num;
    }

    /// <summary>
    /// Searches the tables in the order cmn, mat, boost, sp and returns the first hit. An id
    /// present in two tables therefore always resolves to the earlier table. Unknown ids return
    /// null.
    /// </summary>
    public static ItemData GetItemData(string id) {
        ItemData data = null;
        data = GetItemCmnData(id);
        if(data != null) {
            return data;
        }
        data = GetItemMatData(id);
        if(data != null) {
            return data;
        }
        data = GetItemBoostData(id);
        if(data != null) {
            return data;
        }
        data = GetItemSpData(id);
        if(data != null) {
            return data;
        }
        return null;
    }
    /// <summary>
    /// Each table is tried in turn; the index is offset by the sizes of the tables before it. An
    /// index past the end of the common table is tried against the material table less that size.
    /// </summary>
    public static ItemData GetItemData(int index) {
        // Worked case: with 3 common and 5 material items, index 4 misses the common table (4 ≥
        // 3). It becomes 4 − 3 = 1 and returns the second material item. Index 8 becomes 5, then 0
        // in the boost table. The index must not be negative, since the per-table lookups only
        // check the upper bound.
        ItemData data = null;
        data = GetItemCmnData(index);
        if(data != null) {
            return data;
        }
        index -= GetItemCmnNum();
        data = GetItemMatData(index);
        if(data != null) {
            return data;
        }
        index -= GetItemMatNum();
        data = GetItemBoostData(index);
        if(data != null) {
            return data;
        }
        index -= GetItemBoostNum();
        data = GetItemSpData(index);
        if(data != null) {
            return data;
        }
        return null;
    }

    public static int GetItemCmnNum() {
        // A table that has not been built counts as 0. That lets GetItemNum and the index
        // arithmetic run before Decode.
        if(m_ItemCmnDictionary != null && m_ItemCmnDictionary.Keys.Count > 0) {
            return m_ItemCmnDictionary.Keys.Count;
        }
        return 0;
    }
    public static ItemData GetItemCmnData(string id) {
        if(m_ItemCmnDictionary != null) {
            ItemData data = null;
            if(m_ItemCmnDictionary.TryGetValue(id, out data) == true) {
                return data;
            }
        }
        return null;
    }
    /// <summary>
    /// Copies the keys into an array on every call and picks by position, so the cost grows with
    /// the table size. The order is the dictionary's key enumeration order. A negative index throws
    /// rather than returning null.
    /// </summary>
    public static ItemData GetItemCmnData(int index) {
        if(m_ItemCmnDictionary != null) {
            string[] list = new string[m_ItemCmnDictionary.Keys.Count];
            m_ItemCmnDictionary.Keys.CopyTo(list, 0);
            if(index < list.Length) {
                return m_ItemCmnDictionary[list[index]];
            }
        }
        return null;
    }

    public static int GetItemMatNum() {
        if(m_ItemMatDictionary != null && m_ItemMatDictionary.Keys.Count > 0) {
            return m_ItemMatDictionary.Keys.Count;
        }
        return 0;
    }
    public static ItemData GetItemMatData(string id) {
        if(m_ItemMatDictionary != null) {
            ItemData data = null;
            if(m_ItemMatDictionary.TryGetValue(id, out data) == true) {
                return data;
            }
        }
        return null;
    }
    public static ItemData GetItemMatData(int index) {
        if(m_ItemMatDictionary != null) {
            string[] list = new string[m_ItemMatDictionary.Keys.Count];
            m_ItemMatDictionary.Keys.CopyTo(list, 0);
            if(index < list.Length) {
                return m_ItemMatDictionary[list[index]];
            }
        }
        return null;
    }

    public static int GetItemBoostNum() {
        if(m_ItemBoostDictionary != null && m_ItemBoostDictionary.Keys.Count > 0) {
            return m_ItemBoostDictionary.Keys.Count;
        }
        return 0;
    }
    public static ItemData GetItemBoostData(string id) {
        if(m_ItemBoostDictionary != null) {
            ItemData data = null;
            if(m_ItemBoostDictionary.TryGetValue(id, out data) == true) {
                return data;
            }
        }
        return null;
    }
    public static ItemData GetItemBoostData(int index) {
        if(m_ItemBoostDictionary != null) {
            string[] list = new string[m_ItemBoostDictionary.Keys.Count];
            m_ItemBoostDictionary.Keys.CopyTo(list, 0);
            if(index < list.Length) {
                return m_ItemBoostDictionary[list[index]];
            }
        }
        return null;
    }

    public static int GetItemSpNum() {
        if(m_ItemSpDictionary != null && m_ItemSpDictionary.Keys.Count > 0) {
            return m_ItemSpDictionary.Keys.Count;
        }
        return 0;
    }
    public static ItemData GetItemSpData(string id) {
        if(m_ItemSpDictionary != null) {
            ItemData data = null;
            if(m_ItemSpDictionary.TryGetValue(id, out data) == true) {
                return data;
            }
        }
        return null;
    }
    public static ItemData GetItemSpData(int index) {
        if(m_ItemSpDictionary != null) {
            string[] list = new string[m_ItemSpDictionary.Keys.Count];
            m_ItemSpDictionary.Keys.CopyTo(list, 0);
            if(index < list.Length) {
                return m_ItemSpDictionary[list[index]];
            }
        }
        return null;
    }

    public static int GetItemRootNum() {
        if(m_ItemRootsDictionary != null && m_ItemRootsDictionary.Keys.Count > 0) {
            return m_ItemRootsDictionary.Keys.Count;
        }
        return 0;
    }
    /// <summary>
    /// Walks the keys counting up to the index, so it stays within bounds for any integer. A
    /// negative or too-large index falls through to null.
    /// </summary>
    public static ItemRootGenerator GetItemRoot(int index) {
        if(m_ItemRootsDictionary != null && m_ItemRootsDictionary.Keys.Count > 0) {
            int count = 0;
            foreach(string key in m_ItemRootsDictionary.Keys ) {
                if(count ==index) {
                    return m_ItemRootsDictionary[key];
                }
                count++;
            }
        }
        return null;
    }
    /// <summary>
    /// Needs the generator table to exist. An unknown key returns null, but calling this before
    /// Decode has built the table throws.
    /// </summary>
    public static ItemRootGenerator GetItemRoot(string key) {
        if(m_ItemRootsDictionary.ContainsKey(key) == false) {
            return null;
        }
        return m_ItemRootsDictionary[key];
    }
    /// <summary>
    /// Returns 0 both for an unknown root and for a missing table, so callers can loop over the
    /// generators without a null check.
    /// </summary>
    public static int GetItemGeneratorNum(string key) {
        if(m_ItemRootsDictionary != null && m_ItemRootsDictionary.ContainsKey(key) == true) {
            return m_ItemRootsDictionary[key].GetDataNum();
        }
        return 0;
    }
    /// <summary>
    /// The root key must exist, or the indexer throws KeyNotFoundException. An out-of-range index
    /// returns null from ItemRootGenerator.GetData.
    /// </summary>
    public static ItemGenerator GetItemGenerator(string key, int index) {
        return m_ItemRootsDictionary[key].GetData(index);
    }

    public static ItemGenerator GetItemGenerator(string key, string id) {
        return m_ItemRootsDictionary[key].GetData(id);
    }
    //IDデータからジェネレータデータを取ってくる為の暫定メソッド
    public static ItemGenerator GetItemGenerator(string id) {
        // Roots are searched in key order, and each is scanned linearly, so the first root holding
        // the id wins. The result stays null when no root holds it.
        ItemGenerator data = null;
        foreach (string key in m_ItemRootsDictionary.Keys) {
            data = m_ItemRootsDictionary[key].GetData(id);
            //一致するIDがあった時に終わる
            if(data != null) {
                break;
            }
        }
        return data;
    }


    /// <summary>
    /// Throws KeyNotFoundException for an unknown area id. It returns null for an unknown stage,
    /// and rarity is used directly as an index into that stage's rarity groups.
    /// </summary>
    public static string GetLotteryItem(string areaId, string stageId, int rarity) {
        return m_ItemDropDictionary[areaId].GetItem(stageId, rarity);
    }

    public static ItemDropListArea GetItemDropListArea(string id) {
        //キーが存在してなかったらnullを返す
        if(m_ItemDropDictionary.ContainsKey(id) == false) {
            return null;
        }
        return m_ItemDropDictionary[id];
    }
    /// <summary>
    /// Unlike the root lookup by index, a negative index passes the bound check and fails at the
    /// array access.
    /// </summary>
    public static ItemDropListArea GetItemDropListArea(int index) {
        if(index >= m_ItemDropDictionary.Keys.Count) {
            return null;
        }
        string[] keyArray = new string[m_ItemDropDictionary.Keys.Count];
        m_ItemDropDictionary.Keys.CopyTo(keyArray, 0);
        return m_ItemDropDictionary[keyArray[index]];
    }
    public static int GetItemDropListAreaNum() {
        return m_ItemDropDictionary.Keys.Count;
    }

    /// <summary>
    /// One item definition. Its type comes from whichever category group its JSON holds. Its
    /// display texts are fetched from the item message category under its own id.
    /// </summary>
    public class ItemData : appParamData {
        public enum Type : int {
            NONE = 0,
            APPLECANDY,
            COTTONCANDY,
            POWERUP,
            BOX,
            EVENT,
            MATERIAL,
            BOOST,
            SP,
        }
        public enum Rarity : int {
            NORMAL,
            RARE,
            SUPERRARE,
            NUM,
        }
        public enum Kind : int {
            GRASS,
            FLOWER,
            MUSH,
            STONE,
            SHELL,
            LIQUID,
            NUM,
        }
        public enum Color : int {
            GREEN,
            PINK,
            RED,
            LIGHTBLUE,
            GRAY,
            YELLOW,
            NUM,
        }
        public enum BoostTarget : int {
            NULL = -1,
            EXP,
            CANDY,
            SCORE,
            BOOST,
        }
        public enum SpBoostType : int {
            NULL = -1,
            CONTINUE,
            STAMINA,
            CREATERATE,
            RUMBLEKEY,
        }

        /// <summary>
        /// Stays NONE if the JSON holds none of the known groups. Every is* property is then false.
        /// </summary>
        private Type m_Type;
        private int m_Rank;
        private string m_Prefab = string.Empty;
        private string m_IconName = string.Empty;
        private int m_Candy;
        private int m_Score;

        /// <summary>
        /// NULL (−1) marks an item that was not decoded from a "boost" group.
        /// </summary>
        private BoostTarget m_BoostTarget = BoostTarget.NULL;
        /// <summary>
        /// NULL (−1) marks an item that was not decoded from an "sp" group.
        /// </summary>
        private SpBoostType m_SpBoostType = SpBoostType.NULL;

        private Rarity m_Rarity;
        private Kind m_Kind;
        private Color m_Color;

        private float m_Value;

        public ItemData(string key) : base(key) { }

        /// <summary>
        /// True for the five in-play kinds: both candies, power-up, box and event. Material, boost
        /// and sp items are excluded, as are items left at NONE.
        /// </summary>
        public bool isScore {
            get { return isCandy || isPowerUp || isBox || isEvent; }
        }
        public bool isCandy {
            get { return isAppleCandy || isCottonCandy; }
        }
        public bool isAppleCandy {
            get { return m_Type == Type.APPLECANDY; }
        }
        public bool isCottonCandy {
            get { return m_Type == Type.COTTONCANDY; }
        }
        public bool isPowerUp {
            get { return m_Type == Type.POWERUP; }
        }
        public bool isBox {
            get { return m_Type == Type.BOX; }
        }
        public bool isEvent {
            get { return m_Type == Type.EVENT; }
        }
        public bool isMaterial {
            get { return m_Type == Type.MATERIAL; }
        }
        public bool isBoost {
            get { return m_Type == Type.BOOST; }
        }
        public bool isSp {
            get { return m_Type == Type.SP; }
        }

        /// <summary>
        /// Hides object.GetType. Calling it through a reference typed as ItemData returns the item
        /// category, but through a base or object reference it returns the runtime type.
        /// </summary>
        public Type GetType() {
            return m_Type;
        }
        public int GetRank() {
            return m_Rank;
        }
        /// <summary>
        /// The stored prefab name is kept bare and prefixed here. For example, "apple" becomes
        /// "item_apple".
        /// </summary>
        public string GetPrefab() {
            return "item_" + m_Prefab;
        }
        public string GetIconName() {
            return m_IconName;
        }
        public int GetCandy() {
            return m_Candy;
        }
        public int GetScore() {
            return m_Score;
        }
        public BoostTarget GetBoostTarget() {
            return m_BoostTarget;
        }
        public SpBoostType GetSpBoostType() {
            return m_SpBoostType;
        }
        public Rarity GetRarity() {
            return m_Rarity;
        }
        public Kind GetKind() {
            return m_Kind;
        }
        public Color GetColor() {
            return m_Color;
        }
        public float GetValue() {
            return m_Value;
        }

        /// <summary>
        /// Reads the "name" entry of the "base" section in the item's own message array. It returns
        /// an empty string when no message array exists for the id.
        /// </summary>
        public string GetName() {
            appMessageParam.MessageArray msgArray = appMessageParam.GetMessageArray(appMessageParam.Category.ITEM, GetId());
            if (msgArray != null) {
                return msgArray.GetString("base", "name");
            }
            return string.Empty;
        }
        public string GetDesc() {
            appMessageParam.MessageArray msgArray = appMessageParam.GetMessageArray(appMessageParam.Category.ITEM, GetId());
            if (msgArray != null) {
                return msgArray.GetString("base", "desc");
            }
            return string.Empty;
        }

        /// <summary>
        /// Each group is checked in turn, and only its first element is read. If a JSON entry holds
        /// several groups, the last one present in the order candy1, candy2, pwup, box, event, mat,
        /// boost, sp sets the type. Fields that a later group does not read keep the values an
        /// earlier group wrote.
        /// </summary>
        public override bool Decode(LitJsonWrapper json) {
            if(base.Decode(json) == false) {
                return false;
            }

            {
                // The five score-type groups share one layout: rank, prefab, icon, candy and
                // score.
                LitJsonWrapper group = json.GetField("candy1");
                if(group != null && group.Count > 0) {
                    m_Type = Type.APPLECANDY;
                    m_Rank = group[0].GetFieldInt("rank");
                    m_Prefab = group[0].GetFieldString("prefab");
                    m_IconName = group[0].GetFieldString("iconName");
                    m_Candy = group[0].GetFieldInt("candy");
                    m_Score = group[0].GetFieldInt("score");
                }
            }
            {
                LitJsonWrapper group = json.GetField("candy2");
                if(group != null && group.Count > 0) {
                    m_Type = Type.COTTONCANDY;
                    m_Rank = group[0].GetFieldInt("rank");
                    m_Prefab = group[0].GetFieldString("prefab");
                    m_IconName = group[0].GetFieldString("iconName");
                    m_Candy = group[0].GetFieldInt("candy");
                    m_Score = group[0].GetFieldInt("score");
                }
            }
            {
                LitJsonWrapper group = json.GetField("pwup");
                if(group != null && group.Count > 0) {
                    m_Type = Type.POWERUP;
                    m_Rank = group[0].GetFieldInt("rank");
                    m_Prefab = group[0].GetFieldString("prefab");
                    m_IconName = group[0].GetFieldString("iconName");
                    m_Candy = group[0].GetFieldInt("candy");
                    m_Score = group[0].GetFieldInt("score");
                }
            }
            {
                LitJsonWrapper group = json.GetField("box");
                if(group != null && group.Count > 0) {
                    m_Type = Type.BOX;
                    m_Rank = group[0].GetFieldInt("rank");
                    m_Prefab = group[0].GetFieldString("prefab");
                    m_IconName = group[0].GetFieldString("iconName");
                    m_Candy = group[0].GetFieldInt("candy");
                    m_Score = group[0].GetFieldInt("score");
                }
            }
            {
                LitJsonWrapper group = json.GetField("event");
                if(group != null && group.Count > 0) {
                    m_Type = Type.EVENT;
                    m_Rank = group[0].GetFieldInt("rank");
                    m_Prefab = group[0].GetFieldString("prefab");
                    m_IconName = group[0].GetFieldString("iconName");
                    m_Candy = group[0].GetFieldInt("candy");
                    m_Score = group[0].GetFieldInt("score");
                }
            }
            {
                // Material entries carry rarity, kind and color instead of candy and score. The
                // integers are cast straight to the enums, so out-of-range values are stored as
                // they are.
                LitJsonWrapper group = json.GetField("mat");
                if(group != null && group.Count > 0) {
                    m_Type = Type.MATERIAL;
                    m_Rank = group[0].GetFieldInt("rank");
                    m_Prefab = group[0].GetFieldString("prefab");
                    m_IconName = group[0].GetFieldString("iconName");
                    m_Rarity = (Rarity)group[0].GetFieldInt("rarity");
                    m_Kind = (Kind)group[0].GetFieldInt("kind");
                    m_Color = (Color)group[0].GetFieldInt("color");
                }
            }
            {
                // The "target" integer becomes a BoostTarget. "value" holds the boost amount that
                // GetValue returns.
                LitJsonWrapper group = json.GetField("boost");
                if(group != null && group.Count > 0) {
                    m_Type = Type.BOOST;
                    m_Rank = group[0].GetFieldInt("rank");
                    m_Prefab = group[0].GetFieldString("prefab");
                    m_IconName = group[0].GetFieldString("iconName");
                    m_BoostTarget = (BoostTarget)group[0].GetFieldInt("target");
                    m_Value = group[0].GetFieldFloat("value");
                }
            }
            {
                // The same "target" field name as boost, but read into SpBoostType. The boost and
                // sp groups share m_Value.
                LitJsonWrapper group = json.GetField("sp");
                if(group != null && group.Count > 0) {
                    m_Type = Type.SP;
                    m_Rank = group[0].GetFieldInt("rank");
                    m_Prefab = group[0].GetFieldString("prefab");
                    m_IconName = group[0].GetFieldString("iconName");
                    m_SpBoostType = (SpBoostType)group[0].GetFieldInt("target");
                    m_Value = group[0].GetFieldFloat("value");
                }
            }
            return true;
        }
    }


    /// <summary>
    /// A group of generators for one item category. Its children are kept in JSON order and each
    /// points back to it.
    /// </summary>
    public class ItemRootGenerator : appParamData {
        private string m_Category;
        private ItemData.Type m_Type;
        private List<ItemGenerator> m_DataList;
        /// <summary>
        /// 100 until Decode overwrites it with the "incidence" field.
        /// </summary>
        private float m_Incidence = 100.0f;

        public ItemRootGenerator(string key) : base(key) { }

        public string GetName()
        {
            appMessageParam.MessageArray msgArray = appMessageParam.GetMessageArray(appMessageParam.Category.ITEM, GetId());
            if (msgArray != null)
            {
                return msgArray.GetString("base", "name");
            }
            return string.Empty;
        }
        public string GetDesc()
        {
            appMessageParam.MessageArray msgArray = appMessageParam.GetMessageArray(appMessageParam.Category.ITEM, GetId());
            if (msgArray != null)
            {
                return msgArray.GetString("base", "desc");
            }
            return string.Empty;
        }

        public string Category {
            get { return m_Category; }
        }
        public ItemData.Type Type {
            get { return m_Type; }
        }
        public float Incidence {
            get { return m_Incidence; }
        }
        //
        public int GetDataNum() {
            if(m_DataList == null) {
                return 0;
            }
            return m_DataList.Count;
        }
        /// <summary>
        /// Returns null for an index at or past the end, and also when Decode has not run. A
        /// negative index throws from the list indexer.
        /// </summary>
        public ItemGenerator GetData(int index) {
            if(m_DataList == null) {
                return null;
            }
            ItemGenerator data = null;
            if(index < m_DataList.Count) {
                data = m_DataList[index];
            }
            return data;
        }
        /// <summary>
        /// Linear scan comparing ids with string equality. The first generator with a matching id
        /// wins.
        /// </summary>
        public ItemGenerator GetData( string id ) {
            if(m_DataList == null) {
                return null;
            }
            ItemGenerator data = null;
            for(int i = 0; i < m_DataList.Count; i++) {
                if(m_DataList[i].GetId() == id) {
                    data = m_DataList[i];
                    break;
                }
            }
            return data;
        }
        //ランクid 変換
        public ItemGenerator GetRankToData( int rank ) {
            // The first generator whose rank equals the argument wins. If several share a rank,
            // later ones are never returned.
            if (m_DataList == null) {
                return null;
            }
            ItemGenerator data = null;
            for (int i = 0; i < m_DataList.Count; i++) {
                if (m_DataList[i].Rank == rank) {
                    data = m_DataList[i];
                    break;
                }
            }
            return data;
        }
        //
        public override bool Decode(LitJsonWrapper json) {
            // The category string selects the item type through exact, case-sensitive matches.
            // "sp" and any unknown category leave the type unchanged, which is NONE on a fresh
            // instance.
            if(base.Decode(json) == false) {
                return false;
            }
            m_Category = json.GetFieldString("category");
            if(m_Category == "candy1") {
                m_Type = ItemData.Type.APPLECANDY;
            }
            if(m_Category == "candy2") {
                m_Type = ItemData.Type.COTTONCANDY;
            }
            if(m_Category == "pwup") {
                m_Type = ItemData.Type.POWERUP;
            }
            if(m_Category == "box") {
                m_Type = ItemData.Type.BOX;
            }
            if(m_Category == "event") {
                m_Type = ItemData.Type.EVENT;
            }
            if(m_Category == "boost") {
                m_Type = ItemData.Type.BOOST;
            }
            if(m_Category == "mat") {
                m_Type = ItemData.Type.MATERIAL;
            }
            m_Incidence = json.GetFieldFloat("incidence");
            //
            m_DataList = new List<ItemGenerator>();
            // The list is recreated before the check, so a root without an "array" field decodes
            // to zero generators rather than keeping old ones.
            LitJsonWrapper array = json.GetField("array");
            if(array != null && array.isArray == true) {
                for(int i = 0; i < array.Count; i++) {
                    ItemGenerator data = new ItemGenerator(array[i].GetFieldString("id"));
                    data.Decode(array[i]);
                    // The back-reference is set after the child decodes, so a child's Decode
                    // cannot see its root.
                    data.RootGenerator = this;
                    m_DataList.Add(data);
                }
            }
            return true;
        }
    }

    /// <summary>
    /// One entry inside a root generator, carrying a rank, a lottery weight and a score.
    /// </summary>
    public class ItemGenerator : appParamData {
        //
        private ItemRootGenerator m_ItemRootGenerator;
        private int m_Score;
        private int m_Rank = 1;
        /// <summary>
        /// The defaults of rank 1 and lottery 100 apply only until Decode, which reads both fields
        /// unconditionally.
        /// </summary>
        private float m_Lottery = 100.0f;


        public ItemGenerator(string key) : base(key) { }

        /// <summary>
        /// Unlike the item and root texts, these come from one shared message array named
        /// "ItemArray", using this generator's id as the section.
        /// </summary>
        public string GetName() {
            appMessageParam.MessageArray msgArray = appMessageParam.GetMessageArray(appMessageParam.Category.ITEM, "ItemArray");
            if (msgArray != null) {
                return msgArray.GetString(GetId(), "name");
            }
            return string.Empty;
        }
        public string GetDesc() {
            appMessageParam.MessageArray msgArray = appMessageParam.GetMessageArray(appMessageParam.Category.ITEM, "ItemArray");
            if (msgArray != null) {
                return msgArray.GetString(GetId(), "desc");
            }
            return string.Empty;
        }


        public ItemRootGenerator RootGenerator {
            get { return m_ItemRootGenerator;  }
            set { m_ItemRootGenerator = value;  }
        }
        public int Rank {
            get { return m_Rank; }
        }
        public float Lottery {
            get { return m_Lottery;  }
        }
        public int Score {
            get { return m_Score; }
        }
        //
        public override bool Decode(LitJsonWrapper json) {
            if(base.Decode(json) == false) {
                return false;
            }
            m_Rank = json.GetFieldInt("rank");
            m_Lottery = json.GetFieldFloat("lottery");
            m_Score = json.GetFieldInt("score");
            return true;
        }
    }

    //ドロップリスト
    public class ItemDropListArea : appParamData {
        /// <summary>
        /// Derived in Decode by removing as many leading characters as "DropList" has (8). For
        /// example, an id "DropList03" yields "03". The prefix itself is not checked.
        /// </summary>
        private string m_AreaId;
        private Dictionary<string, ItemDropListStage> m_StageDictionary;
        public ItemDropListArea(string key) : base(key) { }

        public string GetAreaId() {
            return m_AreaId;
        }
        //
        public string GetItem(string stageId, int rarity) {
            // Requires the stage table, which exists only if the decoded "array" had entries. An
            // unknown stage returns null instead of throwing.
            if(m_StageDictionary.ContainsKey(stageId) == false) {
                return null;
            }
            return m_StageDictionary[stageId].GetRandomItem(rarity);
        }
        //関数の外から辞書型データを取ってくる時に使用
        public ItemDropListStage GetItemDropListStage(string id) {
            //キーが存在してなかったらnullを返す
            if (m_StageDictionary.ContainsKey(id) == false) {
                return null;
            }
            return m_StageDictionary[id];
        }
        /// <summary>
        /// The index follows the stage dictionary's key order, and the key array is rebuilt on each
        /// call.
        /// </summary>
        public ItemDropListStage GetItemDropListStage(int index) {
            if (index >= m_StageDictionary.Keys.Count) {
                return null;
            }
            string[] keyArray = new string[m_StageDictionary.Keys.Count];
            m_StageDictionary.Keys.CopyTo(keyArray, 0);
            return m_StageDictionary[keyArray[index]];
        }
        //データの個数を取ってくる
        public int GetItemStageNum() {
            return m_StageDictionary.Keys.Count;
        }
        //
        public override bool Decode(LitJsonWrapper json) {
            if(base.Decode(json) == false) {
                return false;
            }
            // An id shorter than 8 characters makes Substring throw ArgumentOutOfRangeException,
            // which stops this Decode.
            m_AreaId = GetId().Substring("DropList".Length);
            LitJsonWrapper array = json.GetField("array");
            // An absent or empty "array" leaves the stage table null. GetItem,
            // GetItemDropListStage and GetItemStageNum then throw on access.
            if(array != null && array.Count > 0) {
                m_StageDictionary = new Dictionary<string, ItemDropListStage>();
                for(int i = 0; i < array.Count; i++) {
                    LitJsonWrapper data = array[i];
                    string stageId = data.GetFieldString("id");
                    ItemDropListStage stage = new ItemDropListStage(stageId);
                    stage.Decode(data);
                    // Keyed by each entry's "id". A repeated stage id throws from Add.
                    m_StageDictionary.Add(stageId, stage);
                }
            }
            return true;
        }
    }
    /// <summary>
    /// Weighted item lotteries for one stage. The outer list index is the rarity and each inner
    /// list holds the candidates for that rarity.
    /// </summary>
    public class ItemDropListStage : appParamData {
        private List<List<LotteryItem>> m_LotteryItemList;
        /// <summary>
        /// ItemId names the item returned by a draw. Lottery is its weight, on the same 0 to 100
        /// scale as the random roll.
        /// </summary>
        private class LotteryItem {
            public string ItemId;
            public float Lottery;
            public LotteryItem(){
            }
        }

        public ItemDropListStage(string key) : base(key) { }
        //
        public int GetLotteryRarityNum() {
            if(m_LotteryItemList == null) {
                return 0;
            }
            return m_LotteryItemList.Count;
        }
        //
        public int GetLotteryItemNum(int rarity) {
            // The bound is checked before the group is indexed, so a rarity past the end returns 0
            // instead of throwing.
            if(m_LotteryItemList == null || rarity >= m_LotteryItemList.Count ) {
                return 0;
            }
            if(m_LotteryItemList[rarity] == null) {
                return 0;
            }
            return m_LotteryItemList[rarity].Count;
        }
        public string GetLotteryItem(int rarity, int index) {
            // The checks run left to right and short-circuit. Each index is therefore tested
            // against its bound before it is used to reach the next level.
            if(m_LotteryItemList == null || rarity >= m_LotteryItemList.Count || index >= m_LotteryItemList[rarity].Count || m_LotteryItemList[rarity][index] == null) {
                return null;
            }
            return m_LotteryItemList[rarity][index].ItemId;
        }
        //
        public string GetRandomItem(int rarity) {
            // Only an absent or fully empty group list is guarded here. A rarity at or past the
            // group count throws from the indexer in the loop.
            if(m_LotteryItemList == null || m_LotteryItemList.Count <= 0) {
                return null;
            }
            // The float overload of Random.Range includes both ends, so the roll lies in [0, 100].
            float random = UnityEngine.Random.Range(0.0f, 100.0f);
            string item = null;
            // Weights are consumed as cumulative bands in ascending order. For example, with
            // weights 10, 30 and 60, a roll of 25 passes the first band and leaves 15, which lands
            // in the 30 band. A roll that exceeds the total falls through with no item.
            for(int i = 0; i < m_LotteryItemList[rarity].Count; i++) {
                if(random <= m_LotteryItemList[rarity][i].Lottery) {
                    item = m_LotteryItemList[rarity][i].ItemId;
                    break;
                }
                // Subtracting the passed weight moves the roll into the next band's frame, so each
                // comparison uses that item's own weight alone.
                random -= m_LotteryItemList[rarity][i].Lottery;
            }
            //確率が決められていなかった(()が設定されていてない)場合、はずれ値がかえってくるの対策
            //あとは、リストの最後にきて設定された確率の値を超えた時の場合
            if (string.IsNullOrEmpty(item) == true) {
                // After the ascending sort, the fallback is the lowest-weight item. An empty group
                // has no fallback and yields null.
                if (m_LotteryItemList[rarity].Count > 0) {
                    item = m_LotteryItemList[rarity][0].ItemId;
                }
                
            }

            //
            if(string.IsNullOrEmpty(item) == true) {
                Debug.LogWarning("ドロップアイテム抽選に失敗しました。");
            }
            return item;
        }

        /// <summary>
        /// Orders each rarity group by ascending weight, which sets the band order that
        /// GetRandomItem walks.
        /// </summary>
        private void SortLotteryAtoZ() {
            if(m_LotteryItemList == null) {
                return;
            }
            for(int i = 0; i < m_LotteryItemList.Count; i++) {
                //昇順にソートしている
                m_LotteryItemList[i].Sort((LotteryItem x, LotteryItem y) => {
                    // The float difference is truncated to int. Weights less than 1 apart
                    // therefore compare as equal, and List.Sort gives such items no fixed order.
                    return (int)(x.Lottery - y.Lottery);
                });
            }
        }

        //
        public override bool Decode(LitJsonWrapper json) {
            // Each outer entry becomes one rarity group in order. Each inner entry's "incidence"
            // becomes its weight.
            if(base.Decode(json) == false) {
                return false;
            }
            LitJsonWrapper array = json.GetField("array");
            if(array != null && array.Count > 0) {
                m_LotteryItemList = new List<List<LotteryItem>>();
                for(int i = 0; i < array.Count; i++) {
                    LitJsonWrapper rarity = array[i].GetField("array");
                    // A rarity group with no entries stays as an empty list, so each group keeps
                    // its rarity as its index and a draw for it finds nothing.
                    if(rarity != null && rarity.Count > 0) {
                        List<LotteryItem> list = new List<LotteryItem>();
                        for(int j = 0; j < rarity.Count; j++) {
                            LotteryItem item = new LotteryItem();
                            item.ItemId = rarity[j].GetFieldString("id");
                            item.Lottery = rarity[j].GetFieldFloat("incidence");
                            list.Add(item);
                        }
                        m_LotteryItemList.Add(list);
                    } else {
                        m_LotteryItemList.Add(new List<LotteryItem>());
                    }
                }
            }

            // Runs even when "array" was missing, in which case the list is still null and the
            // sort returns at once.
            SortLotteryAtoZ();
            return true;
        }
    }
}
