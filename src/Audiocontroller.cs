/*
 * Singleton front end for CRI Atom playback that loads cue sheets and spawns a child CriAtomSource
 * for each music or sound request. Initialize, run from Awake, registers the "main" state and
 * seeds m_LoadInfoList with the default groups in SoundDefaultGroup order, so list indices match
 * the enum. AddSoundLoadInfo appends further sheets, and LoadBuiltin, LoadForTutorial and Load
 * mark entries loaded as they add cue sheets. IsValid gates the play calls and the per-frame
 * update on which groups are loaded, depending on tutorial progress and loading screens. Each
 * frame the main state destroys sources that have stopped or ended, so the Stop methods only stop
 * sources and leave their removal to that sweep.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Audio/AudioController")]
public class AudioController : MonoBehaviour
{
    /// <summary>
    /// The values double as indices into DefaultSoundLoadInfo and m_LoadInfoList, and NUM is the
    /// number of default groups.
    /// </summary>
    public enum SoundDefaultGroup
    {
        BUILTIN = 0,
        SE,
        HOME,
        STAGE,
        NUM,
    }

    /// <summary>
    /// Names one ACB/AWB cue sheet pair and records whether it has been added. m_SoundParamId is
    /// the key AddSoundLoadInfo uses to spot duplicates, and default entries keep "def".
    /// </summary>
    class SoundLoadInfo
    {
        private bool m_LoadedFlag = false;
        private string m_AcbFileName;
        private string m_AwbFileName;
        private string m_SoundParamId = "def";

        public SoundLoadInfo(){}
        public SoundLoadInfo(string acb, string awb)
        {
            m_AcbFileName = acb;
            m_AwbFileName = awb;
        }

        public bool IsLoaded
        {
            get
            {
                return m_LoadedFlag;
            }
        }

        public bool IsValid
        {
            get
            {
                // True only when both file names are non-empty.
                return !string.IsNullOrEmpty(m_AcbFileName) && !string.IsNullOrEmpty(m_AwbFileName);
            }
        }

        public void Loaded()
        {
            m_LoadedFlag = true;
        }

        public string GetSoundParamId()
        {
            return m_SoundParamId;
        }

        public string GetAcbFileName()
        {
            return m_AcbFileName;
        }

        public string GetAwbFileName()
        {
            return m_AwbFileName;
        }

        public void SetAcbFileName(string filename)
        {
            m_AcbFileName = filename;
        }

        public void SetAwbFileName(string filename)
        {
            m_AwbFileName = filename;
        }

        public void SetInfo(appSoundParam.SoundData data)
        {
            // A null data leaves the entry with its "def" id and unset names.
            if(data == null)
            {
                return;
            }

            m_SoundParamId = data.id;
            m_AcbFileName = data.acb_filename;
            m_AwbFileName = data.awb_filename;
        }
    }

    /// <summary>Common3デフォルトロードバンク</summary>
    readonly SoundLoadInfo[] DefaultSoundLoadInfo =
    {
        new SoundLoadInfo("E3A09686B08B868697A1968A8F978A8DA28081","F70245B0CD855D201BABDFB3B4B7506740FB6C"),
        new SoundLoadInfo("CueSheetSeAcb","CueSheetSeAwb"),
        new SoundLoadInfo("CueSheetHomeAcb","CueSheetHomeAwb"),
        new SoundLoadInfo("CueSheetStageAcb","CueSheetStageAwb"),
    };

    /// <summary>
    /// サウンドロード情報
    /// </summary>
    List<SoundLoadInfo> m_LoadInfoList = new List<SoundLoadInfo>();

    /// <summary>
    /// _PlayMusic stops every preparing or playing entry here before it adds a new one.
    /// </summary>
    List<CriAtomSource> m_MusicSourceList = new List<CriAtomSource>();
    List<CriAtomSource> m_SoundSourceList = new List<CriAtomSource>();   
    /// <summary>
    /// Scratch list reused each frame so that sources are never removed from a list while it is
    /// being enumerated.
    /// </summary>
    List<CriAtomSource> m_DeleteSourceList = new List<CriAtomSource>();

    protected sysStateMachine m_State = new sysStateMachine();

    /// <summary>
    /// オーディオコントローラのデフォルトボリューム
    /// </summary>
    [SerializeField] private float m_Volume = 1.0f;

    /// <summary>
    /// Set by the first controller to initialize. Later instances do not replace it.
    /// </summary>
    private static AudioController m_Instance;
    private bool m_Initialized = false;
    private CriAtom m_CriAtom = null;

    /// <summary>
    /// オーディオが有効かどうかの設定
    /// </summary>
    [SerializeField] private bool m_AudioDisabled = false;

    /// <summary>
    /// シングルトン
    /// </summary>
    public static AudioController Instance
    {
        get
        {
            return m_Instance;
        }
    }

    public static bool HasInstance()
    {
        return m_Instance != null;
    }

    /// <summary>
    /// オーディオコントローラが有効かどうか
    /// </summary>
    public static bool Valid
    {
        get
        {
            // Goes through Instance, so it needs an initialized controller.
            return Instance.IsValid;
        }
    }

    /// <summary>
    /// オーディオコントローラが無効かどうか
    /// </summary>
    public static bool Invalid
    {
        get
        {
            return !Instance.IsValid;
        }
    }

    /// <summary>
    /// オーディオコントローラが有効かどうか
    /// </summary>
    public bool IsValid
    {
        get
        {
            if (appUserParam.current == null )
            {
                // Before user data exists, only the disabled flag decides.
                return !m_AudioDisabled;
            }
            else if(NowLoading.Instance != null || ManagerBase.current == TitleManager.Instance || !appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.PLAYABLE_FIRST))
            {
                // While a loading screen is up, on the title screen, or before the first playable
                // tutorial step, only the builtin group has to be loaded.
                var defaultGroup = (int)SoundDefaultGroup.BUILTIN;
                defaultGroup = (int)SoundDefaultGroup.BUILTIN;
                if(defaultGroup >= m_LoadInfoList.Count ||
                    !m_LoadInfoList[defaultGroup].IsLoaded)
                {
                    return false;
                }
                return !m_AudioDisabled;
            }
            else if(!appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.PLAYABLE_USOP) || !appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.PLAYABLE_EQUIP))
            {
                // Before both the USOP and EQUIP tutorial steps are done, the builtin, home and SE
                // groups must be loaded, and STAGE is not required.
                var defaultGroup = (int)SoundDefaultGroup.BUILTIN;
                
                defaultGroup = (int)SoundDefaultGroup.BUILTIN;
                if(defaultGroup >= m_LoadInfoList.Count ||
                    !m_LoadInfoList[defaultGroup].IsLoaded)
                {
                    return false;
                }
                
                defaultGroup = (int)SoundDefaultGroup.HOME;
                if(defaultGroup >= m_LoadInfoList.Count ||
                    !m_LoadInfoList[defaultGroup].IsLoaded)
                {
                    return false;
                }
                
                defaultGroup = (int)SoundDefaultGroup.SE;
                if(defaultGroup >= m_LoadInfoList.Count ||
                    !m_LoadInfoList[defaultGroup].IsLoaded)
                {
                    return false;
                }
                
                return !m_AudioDisabled;
            }
            else
            {
                // Otherwise every entry must be loaded, including any added through
                // AddSoundLoadInfo.
                for(int i=0;i<m_LoadInfoList.Count;++i)
                {
                    if(!m_LoadInfoList[i].IsLoaded)
                    {
                        return false;
                    }
                }
                return !m_AudioDisabled;
            }
        }
    }

    /// <summary>
    /// オーディオが無効かどうか
    /// </summary>
    public bool IsAudioDisabled
    {
        get
        {
            return m_AudioDisabled;
        }
    }

    /// <summary>
    /// 音量設定
    /// </summary>
    public float Volume
    {
        get
        {
            return m_Volume;
        }
        set
        {
            if(value != m_Volume)
            {
                m_Volume = value;
            }
        }
    }


    /// <summary>
    /// 再生中かどうか
    /// </summary>
    /// <param name="audioID"></param>
    /// <returns></returns>
    public static bool IsPlaying(string audioID)
    {
        return Instance._IsPlaying( audioID );
    }

    private bool _IsPlaying( string audioID )
    {
        bool isPlaying = false;
        foreach(var music in m_MusicSourceList )
        {
            // Music counts as playing in any status but Stop, PlayEnd included. Sound effects
            // below count only while Playing.
            if ( music.cueName == audioID && 
                 music.status != CriAtomSource.Status.Stop)
            {
                isPlaying = true;
                break;
            }
        }

        if( isPlaying == false )
        {
            foreach(var sound in m_SoundSourceList )
            {
                if ( sound.cueName == audioID && 
                     sound.status == CriAtomSource.Status.Playing )
                {
                    isPlaying = true;
                    break;
                }
            }
        }

        return isPlaying;
    }
    
    
    /// <summary>
    /// カテゴリ音量の変更
    /// </summary>
    /// <param name="name"></param>
    /// <param name="volume"></param>
    public static void SetCategoryVolume(string name,float volume)
    {
        CriAtom.SetCategoryVolume(name,volume);
    }

    /// <summary>
    /// デフォルト以外でロードするBGMなどのデータをロードしない用に追加しておく
    /// </summary>
    /// <param name="data"></param>
    public void AddSoundLoadInfo(appSoundParam.SoundData data)
    {
        if(data == null)
        {
            return;
        }
        
        if (m_LoadInfoList == null)
        {
            return;
        }

        for (int i = 0;i < m_LoadInfoList.Count;++i)
        {
            // Duplicates are matched on the param id, so adding the same data twice keeps one
            // entry. Data whose id is "def" matches a default entry and is ignored.
            if(data.id == m_LoadInfoList[i].GetSoundParamId())
            {
                return;
            }
        }

        var loadInfo = new SoundLoadInfo();
        loadInfo.SetInfo(data);

        m_LoadInfoList.Add(loadInfo);
    }

    /// <summary>
    /// シーンがロードされたとき
    /// </summary>
    /// <param name="level"></param>
    void OnLevelWasLoaded( int level )
    {
    }

    /// <summary>
    /// 初期化
    /// </summary>
    void Awake()
    {
        Initialize();
    }

    public void Initialize()
    {
        if (m_Initialized)
        {
            return;
        }

        if( m_Instance == null ) 
        {
            // Only the first initialized controller becomes the singleton.
            m_Instance = this;
        }
        
        m_State.SetChangeCallback(StateChange);
        m_State.AddState("main",StateMain_Begin,StateMain_Main,StateMain_End);
        m_State.Reset("main");

        // Copies the defaults in enum order so that m_LoadInfoList[i] is group i. m_Initialized
        // keeps this from running twice and duplicating them.
        for(int i = 0;i < (int)SoundDefaultGroup.NUM; ++i)
        {
            m_LoadInfoList.Add(DefaultSoundLoadInfo[i]);
        }

        m_Initialized = true;
    }

    public IEnumerator LoadBuiltin()
    {
        var index = (int)SoundDefaultGroup.BUILTIN;
        
        if(index >= m_LoadInfoList.Count)
        {
            yield break;
        }

        if(m_LoadInfoList[index].IsLoaded)
        {
            yield break;
        }

        if ( m_CriAtom == null )
        {
            m_CriAtom = this.gameObject.GetComponent<CriAtom>();
        }
        
        // The builtin sheet is added by its plain name plus ".org", without the cipher-name and
        // local-storage conversion that Load(SoundLoadInfo) applies.
        var acbPath = m_LoadInfoList[index].GetAcbFileName() + ".org";
        var awbPath = m_LoadInfoList[index].GetAwbFileName() + ".org";
        
        if(m_CriAtom != null)
        {
            CriAtom.AddCueSheet(string.Empty, acbPath, awbPath);
            // The entry is marked loaded only when a CriAtom component is on this object.
            // Otherwise a later call tries again.
            m_LoadInfoList[index].Loaded();
        }
       
        yield break;
    }

    /// <summary>
    /// Loads the three groups that IsValid requires before the USOP and EQUIP tutorial steps, one
    /// after another.
    /// </summary>
    public IEnumerator LoadForTutorial()
    {
        var defaultGroup = (int)SoundDefaultGroup.BUILTIN;
        
        defaultGroup = (int)SoundDefaultGroup.BUILTIN;
        if(defaultGroup < m_LoadInfoList.Count)
        {
            yield return StartCoroutine(Load(m_LoadInfoList[defaultGroup]));
        }

        defaultGroup = (int)SoundDefaultGroup.HOME;
        if(defaultGroup < m_LoadInfoList.Count)
        {
            yield return StartCoroutine(Load(m_LoadInfoList[defaultGroup]));
        }

        defaultGroup = (int)SoundDefaultGroup.SE;
        if(defaultGroup < m_LoadInfoList.Count)
        {
            yield return StartCoroutine(Load(m_LoadInfoList[defaultGroup]));
        }
    }

    public IEnumerator Load()
    {
        for(int i=0;i < m_LoadInfoList.Count;++i)
        {
            // Each sheet's coroutine finishes before the next starts. Entries already marked
            // loaded return at once inside Load(SoundLoadInfo).
            yield return StartCoroutine(Load(m_LoadInfoList[i]));
        }
    }

    private IEnumerator Load(SoundLoadInfo loadInfo)
    {
        if(loadInfo.IsLoaded)
        {
            yield break;
        }

        if ( m_CriAtom == null )
        {
            m_CriAtom = this.gameObject.GetComponent<CriAtom>();
        }
        
        string acbPath = null;
        string awbPath = null;

        // Both names are converted under Common3/ by the cipher-name conversion and then resolved
        // to local storage. An empty path leaves the entry unloaded, so it is retried on the next
        // load call.
        string fileName = sysResources.ConvertNameToCipherName("Common3/" + loadInfo.GetAcbFileName() + ".org");
        acbPath = sysResources.GetLocalStoragePath(fileName);
        fileName = sysResources.ConvertNameToCipherName("Common3/" + loadInfo.GetAwbFileName() + ".org");
        awbPath = sysResources.GetLocalStoragePath(fileName);
        
        if(!string.IsNullOrEmpty(acbPath) && !string.IsNullOrEmpty(awbPath))
        {
            if(m_CriAtom != null)
            {
                CriAtom.AddCueSheet(string.Empty,acbPath,awbPath);
                loadInfo.Loaded();
            }
        }
    }

    void OnDestroy()
    {
    }

    void Update()
    {
        // Nothing updates, including the cleanup of finished sources, until the required groups
        // are loaded.
        if( IsValid == false )
        {
            return;
        }
        m_State.Update();
    }

    /// <summary>
    /// ステート切り替え
    /// </summary>
    /// <param name="state"></param>
    private void StateChange(sysStateMachine state)
    {
    }

    /// <summary>
    /// MAINステート開始
    /// </summary>
    /// <param name="state"></param>
    void StateMain_Begin(sysStateMachine state)
    {
    }

    void StateMain_Main(sysStateMachine state)
    {
        if( IsValid == false )
        {
            return;
        }
        
        // BGM用の更新

        // BGM管理リストから除外分の削除
        m_DeleteSourceList.Clear();

        // Stopped and play-ended sources are gathered first and removed afterwards, because a List
        // cannot be changed while it is enumerated.
        foreach( var music in m_MusicSourceList )
        {
            if ( music.status == CriAtomSource.Status.Stop ||
                 music.status == CriAtomSource.Status.PlayEnd )
            {
                m_DeleteSourceList.Add( music );
            }
        }

        // BGM管理リストから削除
        foreach( var source in m_DeleteSourceList )
        {
            m_MusicSourceList.Remove(source);
            // Each source sits on its own GameObject created in _PlayMusic or _Play, so destroying
            // the object disposes of the source as well.
            Destroy(source.gameObject);
        }


        // SE用の更新

        // SE管理リストから除外分の削除
        m_DeleteSourceList.Clear();

        foreach( var se in m_SoundSourceList )
        {
            if (se.status == CriAtomSource.Status.Stop || se.status == CriAtomSource.Status.PlayEnd)
            {
                m_DeleteSourceList.Add(se);
            }
        }

        // SE管理リストから削除
        foreach( var source in m_DeleteSourceList )
        {
            m_SoundSourceList.Remove(source);
            Destroy(source.gameObject);
        }
    }
    
    /// <summary>
    /// MAINステート終了
    /// </summary>
    /// <param name="state"></param>
    void StateMain_End(sysStateMachine state)
    {
    }

    /// <summary>
    /// 音楽の再生
    /// </summary>
    /// <param name="audioID"></param>
    public static int PlayMusic( string audioID )
    {
        if(!Valid)
        {
            return -1;
        }
        return Instance._PlayMusic( audioID );
    }

    protected int _PlayMusic( string audioID )
    {
        if( IsValid == false )
        {
            return -1;
        }
        
        // Stops the current music first. Its source is destroyed by the next main-state sweep.
        this._StopMusic(0);

        // Each request gets a new child GameObject named after the cue, so concurrent cues never
        // share a source.
        var go = new GameObject( "MusicObject(" + audioID + ")" ) {
            transform ={
                parent = this.transform,
                position = Vector3.zero,
                localScale = Vector3.one,
            }}.AddComponent<CriAtomSource>();
        if( go != null )
        {
            go.cueName = audioID;
            go.Play( audioID );
            m_MusicSourceList.Add( go );
        }

        // This instance id is the value that Stop(int) matches.
        return go.GetInstanceID();
    }
    
    /// <summary>
    /// サウンド再生
    /// </summary>
    /// <param name="audioID"></param>
    public static int Play( string audioID )
    {
        // Counts live copies of this cue in the Playing, PlayEnd or Prep status. With 10 live
        // copies the call still plays an 11th, and with 11 it returns -1.
        int count = 0;
        foreach (CriAtomSource se_src in Instance.m_SoundSourceList)
        {
            if (se_src.cueName == audioID)
            {
                if (se_src.status == CriAtomSource.Status.Playing ||
                    se_src.status == CriAtomSource.Status.PlayEnd ||
                    se_src.status == CriAtomSource.Status.Prep)
                {
                    count++;
                }
            }
        }
        if (!Valid || count > 10)
        {
            // -1 means nothing was played.
            return -1;
        }
        return Instance._Play( audioID );
    }
     
    protected int _Play( string audioID )
    {
        if( IsValid == false )
        {
            return -1;
        }
        
        var go = new GameObject( "SoundObject(" + audioID + ")" ) {
            transform ={
                parent = this.transform,
                position = Vector3.zero,
                localScale = Vector3.one,
            }}.AddComponent<CriAtomSource>();
        if( go != null )
        {
            go.cueName = audioID;
            go.Play(audioID);
            m_SoundSourceList.Add( go );
        }

        return go.GetInstanceID();
    }
    
    /// <summary>
    /// 音楽停止
    /// </summary>
    public static void StopMusic()
    {
        Instance._StopMusic(0.0f);
    }
    
    /// <summary>
    /// 音楽停止
    /// </summary>
    public static void StopMusic(float fadeOut)
    {
        Instance._StopMusic(fadeOut);
    }

    protected void _StopMusic(float fadeOutLength)
    {
        foreach( var music in m_MusicSourceList )
        {
            // Only music that is preparing or playing gets a Stop call.
            var isPlaying = (music.status == CriAtomSource.Status.Prep || music.status == CriAtomSource.Status.Playing );
            
            if( isPlaying )
            {
                music.Stop();
            }
        }
    }
    
    /// <summary>
    /// 停止
    /// </summary>
    /// <param name="audioID"></param>
    public static void Stop( string audioID )
    {
        Instance._Stop(audioID); 
    }

    public static void Stop(int id)
    {
        Instance._Stop(id);
    }
    
    /// <summary>
    /// 停止
    /// </summary>
    protected void _Stop( string audioID )
    {
        foreach( var se in m_SoundSourceList )
        {
            var isPlaying = ( se.status == CriAtomSource.Status.Prep || se.status == CriAtomSource.Status.Playing );
            // Stops every preparing or playing sound with this cue name, not just the first match.
            if( se.cueName == audioID && isPlaying)
            {
                se.Stop();
            }
        }
    }
    
    /// <summary>
    /// 停止
    /// </summary>
    protected void _Stop(int id)
    {
        foreach (var se in m_SoundSourceList)
        {
            var isPlaying = (se.status == CriAtomSource.Status.Prep || se.status == CriAtomSource.Status.Playing);
            // Matches the id returned by Play.
            if (se.GetInstanceID() == id && isPlaying)
            {
                se.Stop();
            }
        }
    }

    /// <summary>
    /// 停止
    /// </summary>
    public static void Stop()
    {
        Instance._Stop();
    }

    /// <summary>
    /// 停止
    /// </summary>
    protected void _Stop()
    {
        foreach (var se in m_SoundSourceList)
        {
            // Calls Stop on every sound source whatever its status. Music is left alone.
            se.Stop();
        }
    }

    /// <summary>
    /// 全停止
    /// </summary>
    public static void StopAll(float fadeOutLength)
    {
        Instance._StopAll(fadeOutLength);
    }
    
    /// <summary>
    /// 全停止
    /// </summary>
    public static void StopAll()
    {
        // Passes -1 as the fade length.
        StopAll( -1.0f );
    }
    
    /// <summary>
    /// 全停止
    /// </summary>
    private void _StopAll(float fadeOutLength)
    {
        // Stops music through _StopMusic, then every sound effect that is preparing or playing.
        Instance._StopMusic(fadeOutLength);

        foreach( var se in m_SoundSourceList )
        {
            var isPlaying = (se.status == CriAtomSource.Status.Prep || se.status == CriAtomSource.Status.Playing );
            if( isPlaying )
            {
                se.Stop();
            }
        }
    }

}
