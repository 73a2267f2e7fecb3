/*
 * Keeps the player's saved settings and progress in a single Unity component that other code
 * reaches through the static Instance set in Awake. Most methods read or write one entry through
 * EncryptedPlayerPrefs under the fixed key strings declared at the top. Per-stage, per-tutorial
 * and per-trophy entries are built by appending an index to a key prefix. Pending purchase data
 * and the birthday are also Rijndael-encrypted with a shared key before storing. Unlock, clear and
 * record checks are derived by combining the per-stage distance and map-piece counts.
 */
using LitJson;
using System;
using System.Collections.Generic;

public class OP13PlayerPrefs : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Set by Awake on each new component, so the last component to wake is the one Instance
    /// returns; it stays null until any Awake has run.
    /// </summary>
    private static OP13PlayerPrefs _instance = null;

    public static readonly string OPTION_LANGUAGE_KEY = "LANGUAGE";
    public static readonly string OPTIOM_BGM_VOLUME_KEY = "BGM_VOLUME";
    public static readonly string OPTION_SE_VOLUME_KEY = "SE_VOLUME";
    public static readonly string LANGUAGE_FIRST_KEY = "LANGUAGE_SET";
    public static readonly string USERDATA_RUMBLEKEY_USENUM_KEY = "USERDATA_RUMBLEKEY_USENUM";
    public static readonly string USERDATA_CIPHER_PASS = "CIPHER_PASS_PLACEHOLDER";
    public static readonly string RESOURCE_UPDATE_DATE = "RESUPDATEDATE";
    public static readonly string EXCEPT_DEVICE = "EXCEPTDEVICE";
    public static readonly string UNSETTLED_ITEM = "UNSETTLEDITEM";
    public static readonly string UUID_KEY = "UUID";
    public static readonly string USERDATA_KEY = "USERDATA";
    public static readonly string USERDATA_STAMINA_FLOW_TIME_KEY = "USERDATA_STAMINA_FLOW_TIME";
    public static readonly string USERDATA_STAGE_RECORD_KEY = "USERDATA_STAGE_RECORD";
    public static readonly string USERDATA_MISSION_KEY = "USERDATA_MISSION";
    public static readonly string USERDATA_TRANFORM_KEY = "USERDATA_TRANSFORM";
    public static readonly string USERDATA_SELECTED_AREA_ID_KEY = "USERDATA_SELECTED_AREA_ID";
    public static readonly string USERDATA_SELECTED_STAGE_ID_KEY = "USERDATA_SELECTED_STAGE_ID";
    public static readonly string USERDATA_STAGE_OPEN_ANIM_KEY = "USERDATA_STAGE_OPEN_ANIM";
    public static readonly string USERDATA_TRANSFORM_SLOT_KEY = "USERDATA_TRANSFORM_SROT";
    public static readonly string USERDATA_BIRTHDAY_KEY = "USERDATA_BIRTHDAY";
    public static readonly string ALTER_UPDATE = "ALTER";

    /// <summary>
    /// Derived once, when the class is initialised, from the pass string above and shared by the
    /// unsettled-item and birthday code; changing the pass makes values already stored with the old
    /// key unreadable.
    /// </summary>
    public static readonly sysCipher.SharedKey USERDATA_CIPHER_KEY = sysCipher.CreateSharedKey(USERDATA_CIPHER_PASS);
    public static readonly string USERDATA_MISSION_CHECK_DATE_KEY = "USERDATA_MISSION_CHECK_DATE";

    public static readonly string ITEM_KEY = "ITEM";
    public static readonly string USE_EQUIP_KEY = "USE_EQUIP";

    /// <summary>
    /// Prepended to the tutorial number, for example 5 gives "DONE_TUTORIAL_5".
    /// </summary>
    public static string DONE_TUTORIAL_KEY_SUFFIX = "DONE_TUTORIAL_";

    public static string ALLOWED_RULE_KEY = "ALLOWED_RULE";
    public static string HASH_ID = "HASH_ID";
    public static string BEST_GAIN_ITEM_COUNT_KEY = "BEST_GAIN_ITEM_COUNT";
    public static string BEST_DEFEAT_ENEMY_COUNT_KEY = "BEST_DEFEAT_ENEMY_COUNT";
    /// <summary>
    /// Each per-stage prefix has the stage index appended, so stage 2 map-piece 1 is stored under
    /// "PIECE_OF_MAP1_COUNT_STAGE_2".
    /// </summary>
    public static string PIECE_OF_MAP1_COUNT_KEY_PREFIX = "PIECE_OF_MAP1_COUNT_STAGE_";
    public static string PIECE_OF_MAP2_COUNT_KEY_PREFIX = "PIECE_OF_MAP2_COUNT_STAGE_";
    public static string PIECE_OF_MAP3_COUNT_KEY_PREFIX = "PIECE_OF_MAP3_COUNT_STAGE_";
    public static string BEST_RANK_AT_NOON_PREFIX = "BEST_RANK_AT_NOON_STAGE_";
    public static string BEST_RANK_AT_NIGHT_PREFIX = "BEST_RANK_AT_NIGHT_STAGE_";
    public static string BEST_DISTANCE_AT_NOON_PREFIX = "BEST_DISTANCE_AT_NOON_STAGE_";
    public static string BEST_DISTANCE_AT_NIGHT_PREFIX = "BEST_DISTANCE_AT_NIGHT_STAGE_";
    public static string GAINED_TROPHY_KEY_PREFIX = "GAINED_TROPHY_";
    public static string BEST_DISTANCE_SENT_SERVER_KEY = "BEST_DISTANCE_SENT_SERVER";
    public static string IS_SHOW_ENABLE_HORN_CHOPPER_KEY = "IS_SHOW_ENABLE_HORN_CHOPPER";

    public static string IS_SHOW_UNLOCK_ANIMATION_AT_NIGHT_PREFIX = "IS_SHOW_UNLOCK_ANIMATION_AT_NIGHT_STAGE_";
    /// <summary>
    /// This prefix ends in a space, so the stored keys contain it as well; editing the text would
    /// leave flags already saved under the old keys unread.
    /// </summary>
    public static string IS_SHOW_UNLOCK_ANIMATION_AT_NOON_PREFIX = "IS_SHOW_UNLOCK_ANIMATION_AT_NOON_STAGE_ ";
    public static readonly string IS_SHOW_COMPLETE_MAP_PREFIX = "IS_SHOW_COMPLETE_MAP_STAGE_";

    public static readonly string NEVER_ASK_KEY = "NEVER_ASK";
    public static readonly string LAST_DATE_ASK_TO_RATE_KEY = "LAST_DATE_ASK_TO_RATE";

    /// <summary>
    /// Returns null until some component has run Awake; callers can check HasInstance first.
    /// </summary>
    public static OP13PlayerPrefs Instance
    {
        get
        {
            return _instance;
        }
    }

    public static bool HasInstance()
    {
        return _instance != null;
    }

    void Awake()
    {
        _instance = this;
    }


    void Start()
    {
    }

    /// <summary>
    /// Writes pending Unity PlayerPrefs changes to disk; the setters here do not call it
    /// themselves.
    /// </summary>
    public void Save()
    {
        UnityEngine.PlayerPrefs.Save();
    }

    /// <summary>
    /// Removes the identity, language, device and pending-purchase entries, then the play data
    /// through PlayDataDelete, then clears all Unity PlayerPrefs and saves so the wipe persists.
    /// </summary>
    public void Delete()
    {
        EncryptedPlayerPrefs.DeleteKey(UUID_KEY);
        EncryptedPlayerPrefs.DeleteKey(OPTION_LANGUAGE_KEY);
        EncryptedPlayerPrefs.DeleteKey(LANGUAGE_FIRST_KEY);
        EncryptedPlayerPrefs.DeleteKey(EXCEPT_DEVICE);
        EncryptedPlayerPrefs.DeleteKey(UNSETTLED_ITEM);
        PlayDataDelete();
        UnityEngine.PlayerPrefs.DeleteAll();
        UnityEngine.PlayerPrefs.Save();
    }

    /// <summary>
    /// Clears volumes, records, selections, birthday, items and tutorial flags, but leaves the
    /// UUID, language and unsettled purchase in place, unlike Delete.
    /// </summary>
    public void PlayDataDelete()
    {
        EncryptedPlayerPrefs.DeleteKey(OPTIOM_BGM_VOLUME_KEY);
        EncryptedPlayerPrefs.DeleteKey(OPTION_SE_VOLUME_KEY);
        EncryptedPlayerPrefs.DeleteKey(USERDATA_RUMBLEKEY_USENUM_KEY);
        EncryptedPlayerPrefs.DeleteKey(RESOURCE_UPDATE_DATE);
        EncryptedPlayerPrefs.DeleteKey(USERDATA_KEY);
        EncryptedPlayerPrefs.DeleteKey(USERDATA_STAGE_RECORD_KEY);
        EncryptedPlayerPrefs.DeleteKey(USERDATA_MISSION_KEY);
        EncryptedPlayerPrefs.DeleteKey(USERDATA_TRANFORM_KEY);
        EncryptedPlayerPrefs.DeleteKey(USERDATA_SELECTED_AREA_ID_KEY);
        EncryptedPlayerPrefs.DeleteKey(USERDATA_SELECTED_STAGE_ID_KEY);
        EncryptedPlayerPrefs.DeleteKey(USERDATA_STAGE_OPEN_ANIM_KEY);
        EncryptedPlayerPrefs.DeleteKey(USERDATA_TRANSFORM_SLOT_KEY);
        EncryptedPlayerPrefs.DeleteKey(USERDATA_BIRTHDAY_KEY);
        EncryptedPlayerPrefs.DeleteKey(USERDATA_MISSION_CHECK_DATE_KEY);
        EncryptedPlayerPrefs.DeleteKey(ITEM_KEY);
        EncryptedPlayerPrefs.DeleteKey(USE_EQUIP_KEY);
        // Covers tutorial numbers 0 to 38 only; a flag set with a higher number by SetDoneTutorial
        // is not removed here.
        for (int i = 0; i < 39; ++i)
        {
            EncryptedPlayerPrefs.DeleteKey(DONE_TUTORIAL_KEY_SUFFIX + i);
        }
    }

    /// <summary>
    /// Falls back to sysLanguage.ENGLISH when nothing has been stored.
    /// </summary>
    public int GetLanguage()
    {
        return EncryptedPlayerPrefs.GetInt(OPTION_LANGUAGE_KEY, sysLanguage.ENGLISH);
    }

    /// <summary>
    /// Applies the language to the resource system before persisting it, so the running game
    /// switches even if the write is not yet saved.
    /// </summary>
    public void SetLanguage(int v)
    {
        sysResources.SetLanguage(v);
        EncryptedPlayerPrefs.SetInt(OPTION_LANGUAGE_KEY, v);
    }


    public void ResetLanguageFirstSet()
    {
        EncryptedPlayerPrefs.SetInt(LANGUAGE_FIRST_KEY, 0);
    }

    /// <summary>
    /// Returns the raw stored int: 0 when unset or reset, 1 after EndLganguageFirstSet.
    /// </summary>
    public int IsEndLganguageFirstSet()
    {
        return EncryptedPlayerPrefs.GetInt(LANGUAGE_FIRST_KEY, 0);
    }

    public void EndLganguageFirstSet()
    {
        EncryptedPlayerPrefs.SetInt(LANGUAGE_FIRST_KEY, 1);
    }

    /// <summary>
    /// Writes the default 1.0 on first read, so the key exists afterwards and HasKey reports true
    /// even if the player never changed the volume.
    /// </summary>
    public float GetBgmVolume()
    {
        if (!EncryptedPlayerPrefs.HasKey(OPTIOM_BGM_VOLUME_KEY))
        {
            EncryptedPlayerPrefs.SetFloat(OPTIOM_BGM_VOLUME_KEY, 1.0f);
        }
        return EncryptedPlayerPrefs.GetFloat(OPTIOM_BGM_VOLUME_KEY, 1.0f);
    }

    public void SetBgmVolume(float v)
    {
        EncryptedPlayerPrefs.SetFloat(OPTIOM_BGM_VOLUME_KEY, v);
    }

    public float GetSeVolume()
    {
        if (!EncryptedPlayerPrefs.HasKey(OPTION_SE_VOLUME_KEY))
        {
            EncryptedPlayerPrefs.SetFloat(OPTION_SE_VOLUME_KEY, 1.0f);
        }

        return EncryptedPlayerPrefs.GetFloat(OPTION_SE_VOLUME_KEY, 1.0f);
    }

    public void SetSeVolume(float v)
    {
        EncryptedPlayerPrefs.SetFloat(OPTION_SE_VOLUME_KEY, v);
    }

    /// <summary>
    /// Defaults to "0"; an empty stored value is replaced with "0" both in storage and in the
    /// result, so callers never get an empty string.
    /// </summary>
    public string GetRumbleUseNum()
    {
        string rastNum = EncryptedPlayerPrefs.GetString(USERDATA_RUMBLEKEY_USENUM_KEY, "0");
        if (String.IsNullOrEmpty(rastNum))
        {
            SetRumbleUseNum("0");
            rastNum = "0";
        }

        return rastNum;
    }

    public void SetRumbleUseNum(string v)
    {
        EncryptedPlayerPrefs.SetString(USERDATA_RUMBLEKEY_USENUM_KEY, v);
    }


    /// <summary>
    /// Only the presence of the key counts; the stored value is never read.
    /// </summary>
    public bool IsExceptDevice
    {
        get
        {
            return EncryptedPlayerPrefs.HasKey(EXCEPT_DEVICE);
        }
    }

    public void EnableExceptDevice()
    {
        EncryptedPlayerPrefs.SetInt(EXCEPT_DEVICE, 1);
    }

    public bool HasResourceUpdateDate()
    {
        return EncryptedPlayerPrefs.HasKey(RESOURCE_UPDATE_DATE);
    }

    public void SetResourceUpdateDate(DateTime date)
    {
        EncryptedPlayerPrefs.SetString(RESOURCE_UPDATE_DATE, date.ToString("yyyy-MM-dd HH:mm:ss"));
    }

    /// <summary>
    /// With no stored date it returns DateTime.MinValue formatted in the same pattern as
    /// SetResourceUpdateDate uses.
    /// </summary>
    public string GetResourceUpdateDate()
    {
        if (HasResourceUpdateDate())
        {
            return EncryptedPlayerPrefs.GetString(RESOURCE_UPDATE_DATE);
        }

        DateTime date = DateTime.MinValue;
        return date.ToString("yyyy-MM-dd HH:mm:ss");
    }

    /// <summary>
    /// Held in memory only and not persisted, so it starts false in each new component.
    /// </summary>
    private bool m_MemoryTampered = false;
    public void MemoryTampered()
    {
        m_MemoryTampered = true;
    }

    public void ResetMemoryTamperedFlag()
    {
        m_MemoryTampered = false;
    }


    public bool IsMemoryTampered
    {
        get
        {
            return m_MemoryTampered;
        }
    }

    /// <summary>
    /// In-memory flags per external SDK name; nothing here saves them to prefs.
    /// </summary>
    private Dictionary<string, bool> m_ExternalSdkEnabled = new Dictionary<string, bool>();
    public void ResetExternalSdkFlags()
    {
        m_ExternalSdkEnabled.Clear();
    }

    public void SetExternalSdkFlag(string key, bool value)
    {
        if (m_ExternalSdkEnabled.ContainsKey(key))
        {
            m_ExternalSdkEnabled[key] = value;
        }
        else
        {
            m_ExternalSdkEnabled.Add(key, value);
        }
    }

    /// <summary>
    /// Unknown names count as enabled, so after ResetExternalSdkFlags every SDK reports true until
    /// a flag is set to false.
    /// </summary>
    public bool IsEnabledExternalSdk(string key)
    {
        if (m_ExternalSdkEnabled.ContainsKey(key))
        {
            return m_ExternalSdkEnabled[key];
        }

        return true;
    }


    /// <summary>
    /// Created once per component and used by GetUUID only while no UUID is stored, so the same
    /// value comes back for the component's lifetime but is not saved unless passed to SetUUID.
    /// </summary>
    private Guid m_TempUUID = Guid.NewGuid();

    public void ResetUUID()
    {
        if (EncryptedPlayerPrefs.HasKey(UUID_KEY))
        {
            EncryptedPlayerPrefs.DeleteKey(UUID_KEY);
        }
    }

    /// <summary>
    /// Checks the stored text rather than the key, so an empty stored string counts as no UUID.
    /// </summary>
    public bool HasUUID()
    {
        string uuid = EncryptedPlayerPrefs.GetString(UUID_KEY);
        return !String.IsNullOrEmpty(uuid);
    }

    public void SetUUID(string v)
    {
        EncryptedPlayerPrefs.SetString(UUID_KEY, v);
    }

    /// <summary>
    /// Returns the temporary Guid above when HasUUID is false, otherwise the stored string.
    /// </summary>
    public string GetUUID()
    {
        if (!HasUUID())
        {
            return m_TempUUID.ToString();
        }

        return EncryptedPlayerPrefs.GetString(UUID_KEY);
    }



    public bool HasUnsettledItem
    {
        get
        {
            return EncryptedPlayerPrefs.HasKey(UNSETTLED_ITEM);
        }
    }

    /// <summary>
    /// Serialises the four fields to JSON with LitJson, encrypts that with the shared cipher key
    /// and stores the ciphertext, replacing any earlier pending item since only one is held.
    /// </summary>
    public void SetUnsettledItem(string sign, string price, string code, string value)
    {
        UnsettledItem item = new UnsettledItem();
        item.sign = sign;
        item.price = price;
        item.code = code;
        item.value = value;

        string itemJson = JsonMapper.ToJson(item);

        sysCipher enc = new sysCipher();
        enc.Key = USERDATA_CIPHER_KEY;
        string cipher = enc.EncryptRijndael(itemJson);

        EncryptedPlayerPrefs.SetString(UNSETTLED_ITEM, cipher);
    }

    public void ResetUnsettledItem()
    {
        if (HasUnsettledItem)
        {
            EncryptedPlayerPrefs.DeleteKey(UNSETTLED_ITEM);
        }
    }

    /// <summary>
    /// Reverses SetUnsettledItem: reads the ciphertext, decrypts it with the same key and parses
    /// the JSON; every out value is empty on any false result.
    /// </summary>
    public bool GetUnsettledItem(out string sign, out string price, out string code, out string value)
    {
        sign = string.Empty;
        price = string.Empty;
        code = string.Empty;
        value = string.Empty;

        if (HasUnsettledItem)
        {
            string cipher = EncryptedPlayerPrefs.GetString(UNSETTLED_ITEM);

            if (String.IsNullOrEmpty(cipher))
            {
                return false;
            }

            sysCipher enc = new sysCipher();
            enc.Key = USERDATA_CIPHER_KEY;
            cipher = enc.DecryptRijndael(cipher);

            // Only the JSON conversion is guarded; a parse failure falls through to return false
            // with the outs still empty.
            try
            {

                UnsettledItem item = JsonMapper.ToObject<UnsettledItem>(cipher);

                sign = item.sign;
                price = item.price;
                code = item.code;
                value = item.value;

                return true;
            }
            catch (Exception)
            {
                cipher = string.Empty;
            }
        }

        return false;

    }




    /// <summary>
    /// PlayerPrefs
    /// </summary>
    public string GetSelectedAreaId()
    {
        // Defaults to area "100000" and, below, stage "st01" when nothing has been stored.
        return EncryptedPlayerPrefs.GetString(USERDATA_SELECTED_AREA_ID_KEY, "100000");
    }

    public void SetSelectedAreaId(string v)
    {
        EncryptedPlayerPrefs.SetString(USERDATA_SELECTED_AREA_ID_KEY, v);
    }
    public string GetSelectedStageId()
    {
        return EncryptedPlayerPrefs.GetString(USERDATA_SELECTED_STAGE_ID_KEY, "st01");
    }
    public void SetSelectedStageId(string v)
    {
        EncryptedPlayerPrefs.SetString(USERDATA_SELECTED_STAGE_ID_KEY, v);
    }

    public void SetStageOpenCheckList(string v)
    {
        EncryptedPlayerPrefs.SetString(USERDATA_STAGE_OPEN_ANIM_KEY, v);
    }

    public string GetStageOpenCheckList()
    {
        return EncryptedPlayerPrefs.GetString(USERDATA_STAGE_OPEN_ANIM_KEY, String.Empty);
    }

    public void SetTransformSlot(string v)
    {
        EncryptedPlayerPrefs.SetString(USERDATA_TRANSFORM_SLOT_KEY, v);
    }

    public string GetTransformSlot()
    {
        return EncryptedPlayerPrefs.GetString(USERDATA_TRANSFORM_SLOT_KEY, String.Empty);
    }

    public void ResetBirthDay()
    {
        if (EncryptedPlayerPrefs.HasKey(USERDATA_BIRTHDAY_KEY))
        {
            EncryptedPlayerPrefs.DeleteKey(USERDATA_BIRTHDAY_KEY);
        }
    }

    public bool HasBirthDay()
    {
        return EncryptedPlayerPrefs.HasKey(USERDATA_BIRTHDAY_KEY);
    }

    /// <summary>
    /// Decrypts whatever is stored without checking HasBirthDay first, so callers that need a real
    /// value should check it beforehand.
    /// </summary>
    public string GetBirthDay()
    {
        var enc = new sysCipher();
        enc.Key = USERDATA_CIPHER_KEY;

        string birthday = EncryptedPlayerPrefs.GetString(USERDATA_BIRTHDAY_KEY);
        birthday = enc.DecryptRijndael(birthday);

        return birthday;
    }

    /// <summary>
    /// Encrypted with the same shared key as the unsettled item before it reaches
    /// EncryptedPlayerPrefs.
    /// </summary>
    public void SetBirthDay(string v)
    {
        var enc = new sysCipher();
        enc.Key = USERDATA_CIPHER_KEY;
        string cipher = enc.EncryptRijndael(v);

        EncryptedPlayerPrefs.SetString(USERDATA_BIRTHDAY_KEY, cipher);
    }

    /// <summary>
    /// Expects the decrypted birthday as digits laid out year(4) month(2) day(2); Substring throws
    /// ArgumentOutOfRangeException on a non-empty value shorter than 8 characters.
    /// </summary>
    public int GetAge()
    {
        string bday = GetBirthDay();

        if (!String.IsNullOrEmpty(bday))
        {
            var current = sysTimerManager.GetTimeFromUnixMilliSec(sysTimerManager.GetNowUnixMilliSec());
            int y = 0;
            int m = 0;
            int d = 0;
            // The age is first the year difference, then one less if this year's birthday is still
            // ahead: born month 6 day 15 and checked in month 3, the difference 24 becomes 23.
            if (Int32.TryParse(bday.Substring(0, 4), out y))
            {
                int age = current.Year - y;//isolate full year value
                // If month or day does not parse, no correction is made and the plain year
                // difference is returned.
                if (
                    Int32.TryParse(bday.Substring(4, 2), out m) &&
                    Int32.TryParse(bday.Substring(6, 2), out d) &&
                    (current.Month < m || (current.Month == m && current.Day < d))
                )
                {
                    --age;
                }

                return age;
            }
        }

        // -1 signals no birthday stored, an empty decrypted value, or a year part that is not a
        // number.
        return -1;
    }



    public bool HasMissionCheckDate()
    {
        return EncryptedPlayerPrefs.HasKey(USERDATA_MISSION_CHECK_DATE_KEY);
    }

    /// <summary>
    /// Stored as the DateTime.ToBinary number in text, which keeps the Kind as well as the ticks.
    /// </summary>
    public void SetMissionCheckDate(DateTime date)
    {
        EncryptedPlayerPrefs.SetString(USERDATA_MISSION_CHECK_DATE_KEY, date.ToBinary().ToString());
    }

    /// <summary>
    /// Falls back to DateTime.MinValue both when the key is missing and when the stored text is not
    /// a valid long.
    /// </summary>
    public DateTime GetMissionCheckDate()
    {
        if (HasMissionCheckDate())
        {
            string dateStr = EncryptedPlayerPrefs.GetString(USERDATA_MISSION_CHECK_DATE_KEY);
            long binary = 0;
            if (Int64.TryParse(dateStr, out binary))
            {
                return DateTime.FromBinary(binary);
            }
        }
        return DateTime.MinValue;
    }



    /// <summary>
    /// TableData
    /// </summary>
    public string GetUserData()
    {
        return null;
    }

    public void SetUserData(string v)
    {
    }

    public DateTime GetStaminaFlowTime()
    {
        return DateTime.Now;
    }

    public void SetStaminaFlowTime(DateTime v)
    {
    }

    public string GetUserStageRecord()
    {
        return null;
    }

    public void SetUserStageRecord(string v)
    {
    }

    public string GetUserMission()
    {
        return null;
    }

    public void SetUserMission(string v)
    {
    }

    public string GetTransformData()
    {
        return null;
    }

    public void SetUserTransformData(string v)
    {
    }

    public string GetItem()
    {
        return null;
    }

    public void SetItem(string v)
    {
    }

    public string GetUseEquip()
    {
        return null;
    }

    public void SetUseEquip(string v)
    {
    }

    /// <summary>
    /// Stores 1; ResetTutorialFlg later writes 0 rather than deleting the key.
    /// </summary>
    public void SetDoneTutorial(int num)
    {
        EncryptedPlayerPrefs.SetInt(DONE_TUTORIAL_KEY_SUFFIX + num, 1);
    }

    /// <summary>
    /// Only a stored value of exactly 1 counts as done; a missing key or the 0 written by
    /// ResetTutorialFlg gives false.
    /// </summary>
    public bool IsDoneTutorial(int id)
    {
        if (!EncryptedPlayerPrefs.HasKey(DONE_TUTORIAL_KEY_SUFFIX + id))
        {
            return false;
        }
        return (EncryptedPlayerPrefs.GetInt(DONE_TUTORIAL_KEY_SUFFIX + id, 0) == 1);
    }

    /// <summary>
    /// Writes 0 for tutorials 0 to 38 and then saves at once, unlike most setters here.
    /// </summary>
    public void ResetTutorialFlg()
    {
        for (int i = 0; i < 39; ++i)
        {
            EncryptedPlayerPrefs.SetInt(DONE_TUTORIAL_KEY_SUFFIX + i, 0);
        }
        Save();
    }

    /// <summary>
    /// Daylight stage 0 is always open, and daylight stage n opens when stage n-1 is cleared, so
    /// stage 2 needs stage 1's noon distance to reach its goal; a night stage needs all three map
    /// pieces of that same stage, and any other time zone gives false.
    /// </summary>
    public bool IsRelease(int stageNo, GameSetting.TimeZone timeZone)
    {
        if (timeZone == GameSetting.TimeZone.DAYLIGHT)
        {
            if (stageNo == 0)
            {
                return true;
            }
            return IsClear(stageNo - 1);

        }
        else if (timeZone == GameSetting.TimeZone.NIGHT)
        {
            return IsCompletePieceOfMap(stageNo);
        }

        return false;
    }

    /// <summary>
    /// Each of the three piece counts must be above zero; a count of 0, the default, fails.
    /// </summary>
    public bool IsCompletePieceOfMap(int stageNo)
    {
        return GetPieceOfMap1Count(stageNo) > 0 &&
            GetPieceOfMap2Count(stageNo) > 0 &&
            GetPieceOfMap3Count(stageNo) > 0;
    }

    /// <summary>
    /// A debug option can force false; otherwise the overall best must be positive and above the
    /// last value sent, e.g. best 1200 with 1000 sent gives true.
    /// </summary>
    public bool IsExistsBestRecordNotSend()
    {
        if (DebugOption.Instance.noNewBestRecord)
        {
            return false;
        }

        return GetBestDistanceOfAll() > GetBestDistanceSentServer() && GetBestDistanceOfAll() > 0;
    }

    /// <summary>
    /// Checks stages 0 to 4 inclusive and is true as soon as any one has all its map pieces.
    /// </summary>
    public bool IsReleaseReverseWorld()
    {
        for (int i = 0; i <= 4; ++i)
        {
            if (IsCompletePieceOfMap(i))
            {
                return true;
            }
        }
        return false;
    }

    public void SetBestGainItemCount(int v)
    {
        EncryptedPlayerPrefs.SetInt(BEST_GAIN_ITEM_COUNT_KEY, v);
    }
    public int GetBestGainItemCount()
    {
        return EncryptedPlayerPrefs.GetInt(BEST_GAIN_ITEM_COUNT_KEY, 0);
    }

    public void SetBestDefeatEnemyCount(int v)
    {
        EncryptedPlayerPrefs.SetInt(BEST_DEFEAT_ENEMY_COUNT_KEY, v);
    }
    public int GetBestDefeatEnemyCount()
    {
        return EncryptedPlayerPrefs.GetInt(BEST_DEFEAT_ENEMY_COUNT_KEY, 0);
    }

    /// <summary>
    /// Shape of the JSON that SetUnsettledItem encrypts and GetUnsettledItem parses back; renaming
    /// a field would stop older stored items from mapping.
    /// </summary>
    private class UnsettledItem
    {
        public string sign;
        public string price;
        public string code;
        public string value;
    }

    /// <summary>
    /// Stored as 0 or 1 through Convert.ToInt32; only 1 counts as true.
    /// </summary>
    public bool IsNeverAsk()
    {
        return (EncryptedPlayerPrefs.GetInt(NEVER_ASK_KEY, 0) == 1);
    }

    public void SetNeverAsk(bool v)
    {
        EncryptedPlayerPrefs.SetInt(NEVER_ASK_KEY, Convert.ToInt32(v));
    }

    public bool HasLateDateAskToRate()
    {
        return EncryptedPlayerPrefs.HasKey(LAST_DATE_ASK_TO_RATE_KEY);
    }

    public void DeleteLateDateAskToRate()
    {
        EncryptedPlayerPrefs.DeleteKey(LAST_DATE_ASK_TO_RATE_KEY);
    }

    public void SetLateDateAskToRate(string dateStr)
    {
        EncryptedPlayerPrefs.SetString(LAST_DATE_ASK_TO_RATE_KEY, dateStr);
    }

    /// <summary>
    /// DateTime.Parse throws on text it cannot read, so callers should check HasLateDateAskToRate
    /// first.
    /// </summary>
    public DateTime GetLateDateAskToRate()
    {
        return DateTime.Parse(EncryptedPlayerPrefs.GetString(LAST_DATE_ASK_TO_RATE_KEY));
    }

    public void SetHashID(string v)
    {
        EncryptedPlayerPrefs.SetString(HASH_ID, v);
    }

    public bool IsAllowedRule()
    {
        return (EncryptedPlayerPrefs.GetInt(ALLOWED_RULE_KEY, 0) == 1);
    }

    public void SetAllowedRule(bool v)
    {
        EncryptedPlayerPrefs.SetInt(ALLOWED_RULE_KEY, Convert.ToInt32(v));
    }

    /// <summary>
    /// Scans noon and night records of stages 0 to 4 inclusive starting from 0, so the result is
    /// never negative and is 0 when no record exists.
    /// </summary>
    public int GetBestDistanceOfAll()
    {
        int max = 0;
        for (int i = 0; i <= 4; ++i)
        {
            if (max < GetBestDistanceAtNoon(i))
            {
                max = GetBestDistanceAtNoon(i);
            }
            if (max < GetBestDistanceAtNight(i))
            {
                max = GetBestDistanceAtNight(i);
            }
        }
        return max;
    }

    /// <summary>
    /// Compares Rank values by their enum order, starting from Rank.NONE, so the highest-ordered
    /// rank over both time zones of stages 0 to 4 wins.
    /// </summary>
    public Rank GetBestRankOfAll()
    {
        Rank rank = Rank.NONE;
        for (int i = 0; i <= 4; ++i)
        {
            if (rank < GetBestRankAtNoon(i))
            {
                rank = GetBestRankAtNoon(i);
            }
            if (rank < GetBestRankAtNight(i))
            {
                rank = GetBestRankAtNight(i);
            }
        }
        return rank;
    }

    /// <summary>
    /// A missing entry reads as 0 and is cast to Rank, so it maps to whichever member has value 0.
    /// </summary>
    public Rank GetBestRankAtNoon(int stageId)
    {
        return (Rank)(EncryptedPlayerPrefs.GetInt(BEST_RANK_AT_NOON_PREFIX + stageId, 0));
    }

    public Rank GetBestRankAtNight(int stageId)
    {
        return (Rank)(EncryptedPlayerPrefs.GetInt(BEST_RANK_AT_NIGHT_PREFIX + stageId, 0));
    }

    public void SetBestRankAtNoon(int stageId, Rank v)
    {
        EncryptedPlayerPrefs.SetInt(BEST_RANK_AT_NOON_PREFIX + stageId, (int)v);
    }

    public void SetBestRankAtNight(int stageId, Rank v)
    {
        EncryptedPlayerPrefs.SetInt(BEST_RANK_AT_NIGHT_PREFIX + stageId, (int)v);
    }

    public int GetBestDistanceAtNoon(int stageId)
    {
        return EncryptedPlayerPrefs.GetInt(BEST_DISTANCE_AT_NOON_PREFIX + stageId, 0);
    }

    public int GetBestDistanceAtNight(int stageId)
    {
        return EncryptedPlayerPrefs.GetInt(BEST_DISTANCE_AT_NIGHT_PREFIX + stageId, 0);
    }

    public void SetBestDistanceAtNoon(int stageId, int v)
    {
        EncryptedPlayerPrefs.SetInt(BEST_DISTANCE_AT_NOON_PREFIX + stageId, v);
    }

    public void SetBestDistanceAtNight(int stageId, int v)
    {
        EncryptedPlayerPrefs.SetInt(BEST_DISTANCE_AT_NIGHT_PREFIX + stageId, v);
    }

    public int GetPieceOfMap1Count(int stageId)
    {
        return EncryptedPlayerPrefs.GetInt(PIECE_OF_MAP1_COUNT_KEY_PREFIX + stageId, 0);
    }

    public int GetPieceOfMap2Count(int stageId)
    {
        return EncryptedPlayerPrefs.GetInt(PIECE_OF_MAP2_COUNT_KEY_PREFIX + stageId, 0);
    }

    public int GetPieceOfMap3Count(int stageId)
    {
        return EncryptedPlayerPrefs.GetInt(PIECE_OF_MAP3_COUNT_KEY_PREFIX + stageId, 0);
    }

    public void SetPieceOfMap1Count(int stageId, int v)
    {
        EncryptedPlayerPrefs.SetInt(PIECE_OF_MAP1_COUNT_KEY_PREFIX + stageId, v);
    }

    public void SetPieceOfMap2Count(int stageId, int v)
    {
        EncryptedPlayerPrefs.SetInt(PIECE_OF_MAP2_COUNT_KEY_PREFIX + stageId, v);
    }

    public void SetPieceOfMap3Count(int stageId, int v)
    {
        EncryptedPlayerPrefs.SetInt(PIECE_OF_MAP3_COUNT_KEY_PREFIX + stageId, v);
    }

    /// <summary>
    /// Only the noon record counts, compared against the goal distance GameDefines gives for that
    /// stage.
    /// </summary>
    public bool IsClear(int stageId)
    {
        return GetBestDistanceAtNoon(stageId) >= GameDefines.Instance.GetGoalDistance(stageId);
    }

    public bool IsReleaseKungfu()
    {
        return IsClear(0);
    }

    public bool IsReleaseHorn()
    {
        return IsClear(1);
    }

    public bool IsShowEnableHornChopper()
    {
        return (EncryptedPlayerPrefs.GetInt(IS_SHOW_ENABLE_HORN_CHOPPER_KEY, 0) == 1);
    }

    public void SetShowEnableHornChopper(bool v)
    {
        EncryptedPlayerPrefs.SetInt(IS_SHOW_ENABLE_HORN_CHOPPER_KEY, Convert.ToInt32(v));
    }

    public bool IsShowUnlockAnimationAtNight(int stageId)
    {
        return (EncryptedPlayerPrefs.GetInt(IS_SHOW_UNLOCK_ANIMATION_AT_NIGHT_PREFIX + stageId, 0) == 1);
    }

    public bool IsShowUnlockAnimationAtNoon(int stageId)
    {
        return (EncryptedPlayerPrefs.GetInt(IS_SHOW_UNLOCK_ANIMATION_AT_NOON_PREFIX + stageId, 0) == 1);
    }

    public void SetShowUnlockAnimationAtNight(int stageId, int v)
    {
        EncryptedPlayerPrefs.SetInt(IS_SHOW_UNLOCK_ANIMATION_AT_NIGHT_PREFIX + stageId, v);
    }

    public void SetShowUnlockAnimationAtNoon(int stageId, int v)
    {
        EncryptedPlayerPrefs.SetInt(IS_SHOW_UNLOCK_ANIMATION_AT_NOON_PREFIX + stageId, v);
    }

    public bool IsShowCompleteMapAnimation(int stageId)
    {
        return (EncryptedPlayerPrefs.GetInt(IS_SHOW_COMPLETE_MAP_PREFIX + stageId, 0) == 1);
    }

    public void SetIsShowCompleteMapAnimation(int stageId, bool v)
    {
        EncryptedPlayerPrefs.SetInt(IS_SHOW_COMPLETE_MAP_PREFIX + stageId, Convert.ToInt32(v));
    }

    /// <summary>
    /// Lists trophy ids from 1 up to and including MAX_PUZZLE_PIECE_ID in ascending order; id 0 is
    /// never checked.
    /// </summary>
    public List<int> GainedTrophyIdList()
    {
        List<int> list = new List<int>();
        for (int i = 1; i <= TrophyManager.MAX_PUZZLE_PIECE_ID; ++i)
        {
            if (GainedTrophy(i))
            {
                list.Add(i);
            }
        }
        return list;
    }

    /// <summary>
    /// Any stored value above 0 counts as gained; false stored by SetGainedTrophy writes 0 instead
    /// of removing the key.
    /// </summary>
    public bool GainedTrophy(int trophyNo)
    {
        return EncryptedPlayerPrefs.GetInt(GAINED_TROPHY_KEY_PREFIX + trophyNo, 0) > 0;
    }

    public int GetBestDistanceSentServer()
    {
        return EncryptedPlayerPrefs.GetInt(BEST_DISTANCE_SENT_SERVER_KEY, 0);
    }

    public void SetBestDistanceSentServer(int v)
    {
        EncryptedPlayerPrefs.SetInt(BEST_DISTANCE_SENT_SERVER_KEY, v);
    }

    /// <summary>
    /// Covers the same id range 1 to MAX_PUZZLE_PIECE_ID as GainedTrophyIdList; entries outside it
    /// stay.
    /// </summary>
    public void DeleteAllTrophyPlayerPrefs()
    {
        for (int i = 1; i <= TrophyManager.MAX_PUZZLE_PIECE_ID; ++i)
        {
            if (EncryptedPlayerPrefs.HasKey(GAINED_TROPHY_KEY_PREFIX + i))
            {
                EncryptedPlayerPrefs.DeleteKey(GAINED_TROPHY_KEY_PREFIX + i);
            }
        }
    }

    public void SetGainedTrophy(int trophyNo, bool v)
    {
        EncryptedPlayerPrefs.SetInt(GAINED_TROPHY_KEY_PREFIX + trophyNo, Convert.ToInt32(v));
    }
}
