/*
 * Persistent singleton holding app-wide shared data: admob entries, account-manager state, a value
 * list and a queue of delayed actions. Awake sets the static instance, keeps the object across
 * scene loads and initializes m_ValueList, so Instance is null until then. The helper checks
 * detect tutorial, loading and debug situations by looking for tagged GameObjects in the current
 * scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Common : MonoBehaviour
{
	public List<Dictionary<string, object>> admobDataList;
	public Dictionary<string, object> currentAdmobData;
	public string accoutManagerHashId;
	public bool showAccoutManagerError = false;
	public const int UseTransNum = 4;	// transform slots (appUserParam.GetUseTransform)
	[SerializeField] sysValueList m_ValueList = new sysValueList();

    public sysValueList valueList
    {
        get
        {
            return m_ValueList;
        }
    }

    /// <summary>
    /// DelegateTimerの内部処理
    /// </summary>
    [SerializeField] List<ExecuteLaterAction> m_ExecuteLaterActionList;
    public List<ExecuteLaterAction> ExecuteLaterActionList
    {
        get
        {
            if (m_ExecuteLaterActionList == null)
            {
                // Created on first access when null, so callers always get a usable list.
                m_ExecuteLaterActionList = new List<ExecuteLaterAction>();
            }
            return m_ExecuteLaterActionList;
        }
    }

    static Common instance;
    public static Common Instance
    {
        get
        {
            return instance;
        }
    }

    void Awake()
    {
        instance = this;
        // Keeps this object, along with the value list and action queue, alive across scene
        // changes.
        DontDestroyOnLoad(this);

        m_ValueList.Initialize();
    }

    void Start()
    {
        // Needs an AudioController on the same GameObject. Muting sets its Volume to 0.
        if (DebugOption.Instance.mute)
        {
            // マスター音量を全部のっとる
            GetComponent<AudioController>().Volume = 0.0f;
        }
    }

    /// <summary>
    /// チュートリアル判定
    /// </summary>
    /// <returns></returns>
    public bool IsTutorial()
    {
        // True only while an object tagged "TutorialManager" exists in the scene.
        return GameObject.FindWithTag( "TutorialManager" ) != null;
    }

    /// <summary>
    /// 読み込み画面判定
    /// </summary>
    /// <returns></returns>
    public bool IsLoadingLevel()
    {
        return GameObject.FindWithTag( "NowLoadingRoot" ) != null;
    }

    /// <summary>
    /// デバッグ出力前提の判定
    /// </summary>
    /// <returns></returns>
    public bool IsDebugMode()
    {
        // Non-debug builds never count as debug mode.
        if( UnityEngine.Debug.isDebugBuild == false )
        {
            return false;
        }

        if( Application.loadedLevelName.Equals("Title") ||
            Application.loadedLevelName.Equals("Splash") )
        {
            // デバッグビルドドメインの場合 は、常にデバッグ出力及びオプションPOP出力OK
            return true;
        }
        
        // ゲーム中の場合はオプションPOPにて設定したかどうかをオプションクラスに持つ
        return GameObject.FindWithTag( "DebugOption" ) != null;
    }
}
