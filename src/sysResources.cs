using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;

/**
 * ファイル管理.
 */
[AddComponentMenu("Scripts/System/File/sysResources")]
public class sysResources : sysMonoSingleton<sysResources>
{
    //==============================================================================
	// static

    /// <summary>
    /// ダウンロード暗号用パス.
    /// </summary>
    public static string CIPHER_PASS = "default";
    private static string _DOWNLOAD_PASS = "DOWNLOAD_PASS_PLACEHOLDER";
    private static string _DOWNLOAD_VER = "0.0.0";              // 暗号化のダウンロードリストにのみ変更する
    private static string _DOWNLOAD_KEY = "download";

    private static float _TIMEOUT_COUNT = 120;

    private static readonly sysCipher.SharedKey _DOWNLOAD_CKEY = sysCipher.CreateSharedKey( _DOWNLOAD_PASS );

    //==============================================================================
    // メンバ

    /// <summary>
    /// ダウンロードファイルキャッシュ.
    /// </summary>
    public class DownloadCache
    {
        public long             timestamp = 0;
        public int              illegal   = 0;
        public string           keyName   = string.Empty;
        public string           fileName  = string.Empty;
        public string           md5       = string.Empty;
        public int              ver       = 1;

        public DownloadCache() {}
    }
    private Dictionary<string, DownloadCache>  m_DownloadCache;
    public  Dictionary<string, DownloadCache>  downloadCache { get { return m_DownloadCache; } }

    //------------------------------------------------------------------------------
    /// <summary>
    /// 要求情報.
    /// </summary>
    public class RequestInfo
    {
        //==============================================================================
        // 定義

        public enum Phase : int
        {
            NONE = -1,
            BEGIN,
            MAIN,
            END,
        }
        public enum State : int
        {
            WAIT = 0,       // 待機中
            CANCEL,         // 要求中断
            DOWNLOAD,       // ダウンロード中
            DOWNLOADED,     // ダウンロード完了
            LOAD,           // ロード中
            LOADED,         // ロード完了
            COMPLETE,          // 完了
            ERROR,          // エラー
        }
        public enum Type : int
        {
            NONE = 0,
            DOWNLOADLIST,       // リストダウンロード
            DOWNLOAD,           // ダウンロード
            LOAD,               // 通常のローディング
            LOAD_PACK,          // パックファイルローディング
            LOAD_BUILTIN,       // ビルトインローディング
        }

        
        //==============================================================================
        // メンバ

        private Type    type            = Type.NONE;
        private State   state           = State.WAIT;
        public  State   errorState      = State.WAIT;
        private Phase   phase           = Phase.BEGIN;

        public  DownloadCache   cache       = null;

        public  bool    unionFile           = false;
        public  bool    dontDestroyOnLoad   = false;
        public  bool    downloadOnly        = false;
        public  string  keyName             = string.Empty;
        public  string  grpName             = null;
        public  sysError error              = sysError.None;
        public  AssetBundle assetBundle     = null;
        public  byte[]  bytes               = null;
        public  string  text                = null;
        public  int     refCount            = 0;
        public  sysResources.LoadCallback           callback    = null;

        public  sysFileUtil.PackHeader      pack        = null;
        public  List<PackLoad>                      packLoads   = null;

        public  System.Type objectType      = null;
        public  UnityEngine.Object          assetObject = null;

        //==============================================================================
        // プロパティ

        /// <summary>
        /// エラー発生.
        /// </summary>
        public bool isError
        {
            get { return state == State.ERROR; }
        }
        /// <summary>
        /// ビジー中.
        /// </summary>
        public bool isBusy
        {
            get { return !isComplete; }
        }
        /// <summary>
        /// ダウンロード中.
        /// </summary>
        public bool isDownloading
        {
            get { return state == State.DOWNLOAD || state == State.DOWNLOADED; }
        }
        /// <summary>
        /// ダウンロード完了.
        /// </summary>
        public bool isDownloaded
        {
            get { return state == State.DOWNLOADED; }
        }
        /// <summary>
        /// 完了.
        /// </summary>
        public bool isComplete
        {
            get { return sysResources.IsSystemLock() == false && state == State.COMPLETE; }
        }
        /// <summary>
        /// キャンセル.
        /// </summary>
        public bool isCancel
        {
            get; set;
        }
        /// <summary>
        /// アンロード.
        /// </summary>
        public bool isUnload
        {
            get; set;
        }
        /// <summary>
        /// リトライ.
        /// </summary>
        public bool isRetry
        {
            get; set;
        }
        /// <summary>
        /// バイナリーファイルか.
        /// </summary>
        public bool isBinary
        {
            get { return name.IndexOf( ".bin" ) != -1; }
        }
        /// <summary>
        /// フォルダー名.
        /// </summary>
        public string folder
        {
            get { return Path.GetDirectoryName( keyName ); }
        }
        /// <summary>
        /// 名前.
        /// </summary>
        public string name
        {
            get { return Path.GetFileName( keyName ); }
        }
        /// <summary>
        /// 名前(拡張子無し).
        /// </summary>
        public string keyNameWithoutExt
        {
            get
            {
                int i = keyName.IndexOf( "." );
                return i != -1 ? keyName.Remove( i, keyName.Length - i ) : keyName;
            }
        }
        /// <summary>
        /// タイプ.
        /// </summary>
        public new Type GetType()
        {
            return type;
        }
        /// <summary>
        /// ステータス.
        /// </summary>
        public State GetState()
        {
            return state;
        }
        /// <summary>
        /// フェーズ.
        /// </summary>
        public Phase GetPhase()
        {
            return phase;
        }
        /// <summary>
        /// タイプ設定.
        /// </summary>
        public void SetType( Type t )
        {
            type = t;
        }
        /// <summary>
        /// ステータス設定.
        /// </summary>
        public void SetState( State n )
        {
            state = n;
            phase = Phase.BEGIN;
        }
        /// <summary>
        /// ステータス設定（エラー）
        /// </summary>
        public void SetStateError()
        {
            errorState = state;
            SetState( State.ERROR );
        }
        /// <summary>
        /// フェーズ設定.
        /// </summary>
        public void SetPhase( Phase p )
        {
            phase = p;
        }

        /// <summary>
        /// 要求キャンセル.
        /// </summary>
        public void Cancel()
        {
            Unload();
        }
        /// <summary>
        /// 要求リトライ.
        /// </summary>
        public void Retry()
        {
            isRetry = true;
        }
        /// <summary>
        /// ステータスリトライ.
        /// </summary>
        public void SetStateRetry()
        {
            if( this.errorState == State.DOWNLOAD )
            {
                SetState( State.DOWNLOAD );
            }
            else if( this.errorState == State.LOAD )
            {
                appResources.instance.DownLoad( this );
            }
            else
            {
                sysDebugMenu.LogError( "エラー発生箇所が不明" );
            }
            isRetry    = false;
            error      = sysError.None;
            errorState = State.WAIT;
        }
        /// <summary>
        /// 要求アンロード.
        /// </summary>
        public void Unload()
        {
            sysResources.instance.Unload( keyName, false );
        }
        /// <summary>
        /// 要求アンロード.
        /// </summary>
        public void Unload( bool allObjects )
        {
            sysResources.instance.Unload( keyName, allObjects );
        }
        /// <summary>
        /// 要求リロード.
        /// </summary>
        public UnityEngine.Object LoadObject( string objectName, System.Type type, bool cache = false )
        {
            return sysResources.instance.LoadObject( this, objectName, type, cache );
        }
        /// <summary>
        /// パック要求リロード.
        /// </summary>
        public PackObject LoadPackObject( string objectName, System.Type type, bool cache = false )
        {
            return sysResources.instance.LoadPackObject( this, objectName, type, cache );
        }

        /// <summary>
        /// パックファイル読み込み追加.
        /// </summary>
        public void AddPackLoad( int refNum, string[] loadList )
        {
            if( packLoads == null )
            {
                packLoads = new List<PackLoad>();
            }
            for( int i = 0; i < loadList.Length; i++ )
            {
                packLoads.Add( new PackLoad( refNum, loadList[i], null ) );
            }
        }        
        /// <summary>
        /// パックファイル読み込み追加.
        /// </summary>
        public void AddPackLoad( int refNum, string[] loadList, PackLoadCallback callback )
        {
            if( packLoads == null )
            {
                packLoads = new List<PackLoad>();
            }
            for( int i = 0; i < loadList.Length; i++ )
            {
                packLoads.Add( new PackLoad( refNum, loadList[i], callback ) );
            }
        }        

        /// <summary>
        /// パックファイル読み込み追加キャンセル.
        /// </summary>
        public void CancelPackLoad( int refNum )
        {
            if( packLoads != null )
            {
                for( int i = 0; i < packLoads.Count; i++ )
                {
                    if( packLoads[i].refNum == refNum )
                    {
                        packLoads[i].cancel = true;
                    }
                }
            }
        }
        /// <summary>
        /// パックデータ有無.
        /// </summary>
        public bool HasPackData( string objectName )
        {
            if( pack != null )
            {
                sysFileUtil.PackInfo pi = pack.GetInfo( objectName );
                if( pi != null && pi.data != null )
                {
                    return true;
                }
                return false;
            }
            return false;
        }
        /// <summary>
        /// パックデータ取得.
        /// </summary>
        public byte[] GetPackData( string objectName )
        {
            if( pack != null )
            {
                sysFileUtil.PackInfo pi = pack.GetInfo( objectName );
                if( pi != null )
                {
                    return pi.data;
                }
                return null;
            }
            return null;
        }

        //==============================================================================
        // パックファイル読み込み追加.
        public class PackLoad
        {
            public int refNum;
            public string fileName;
            public bool cancel;
            public PackLoadCallback callback;
            public PackLoad( int _refNum, string _fileName, PackLoadCallback _callback )
            {
                refNum   = _refNum;
                fileName = _fileName;
                cancel   = false;
                callback = _callback;
            }
        }
    }

    /// <summary>
    /// パックファイルオブジェクト.
    /// </summary>
    public class PackObject
    {
        public string name;
        public byte[] data;
        public Texture2D texture;
        public string text;
        public PackObject( string _name, byte[] _data )
        {
            name = _name;
            data = _data;
        }
    }
    //------------------------------------------------------------------------------
    // スレッド処理.
    public class ThreadLoad_Object
    {
        public string   path    ;
        public string   md5     ;
        public byte[]   bytes   ;
        public string   error   ;
    }

    //------------------------------------------------------------------------------
    // コールバック.
    public delegate void PhaseState( RequestInfo req );
    public delegate void LoadCallback( RequestInfo req, sysError e );
    public delegate void PackLoadCallback( RequestInfo req, string id );
       
    /// <summary>
    /// DL確認中かどうか.
    /// </summary>
    public bool isCheckDownloadList
    {
        get { return IsSystemLock() || m_DownloadListRequests.Count > 0; }
    }
    /// <summary>
    /// DL中かどうか.
    /// </summary>
    public bool isDownloading
    {
        get { return IsSystemLock() || m_DownloadListRequests.Count > 0 || m_DownloadRequests.Count > 0; }
    }
    /// <summary>
    /// DL中のリクエスト数.
    /// </summary>
    public int downloadingNum
    {
        get { return m_DownloadRequests.Count;}
    }
    /// <summary>
    /// ロード中かどうか.
    /// </summary>
    public bool isLoading
    {
        get { return IsSystemLock() || m_LoadRequests.Count > 0; }
    }
    /// <summary>
    /// ロード中のリクエスト数.
    /// </summary>
    public int loadingNum
    {
        get { return m_LoadRequests.Count; }
    }

    /// <summary>
    /// システムロック中かどうか.
    /// </summary>
    public static bool IsSystemLock()
    {
        return m_SystemLock;
    }
    //==============================================================================

    private static bool      m_SystemLock         = false;           /// SystemLock
    private static string    m_DownloadUrl        = string.Empty;    /// ダウンロードURL

    /// <summary>
    /// ダウンロードURL設定.
    /// </summary>
    public static void SetDownloadUrl( string url )
    {
        m_DownloadUrl = url;
    }
    /// <summary>
    /// 現在の言語.
    /// </summary>
    private static int m_Language = sysLanguage.JAPANESE;
    public static void SetLanguage( SystemLanguage language )
    {
        m_Language = sysLanguage.GetId( language );
    }
    public static void SetLanguage( int language )
    {
        m_Language = language;
    }
    public static int GetLanguage()
    {
        return m_Language;
    }
    public static string GetLanguageFolder()
    {
        return sysLanguage.GetKey( m_Language );
    }
    /// <summary>
    /// 言語に対応したパスを取得する.
    /// </summary>
    public static string GetLanguagePath( int language, string filePath )
    {
        if( language != sysLanguage.NONE )
        {
            string ext = Path.GetExtension( filePath );
            filePath = filePath.Replace( ext, string.Empty );
            string[] seqs = filePath.Split( '/' );
            seqs[0] += "_" + sysLanguage.GetKey( language );
            string s = string.Empty;
            for( int i = 0; i < seqs.Length; i++ )
            {
                s += seqs[i] + "/";
            }
            return s.Substring( 0, s.Length - 1 ) + ext;
        }
        return filePath;
    }
    public static bool HasLanguage()
    {
        return m_Language != -1;
    }
    /// <summary>
    /// ダウンロードURL取得（リスト）.
    /// </summary>
    /// <param name="union">共通ファイルか.</param>
    public static string GetDownloadListUrl( bool union )
    {
        string str = m_DownloadUrl;
        // URLにデバイスのパス足す.
        if( !union )
        {
#if UNITY_ANDROID
            str += "Platform/android/";
#elif UNITY_IPHONE
            str += "Platform/ios/";
#else
            str += "Platform/android/";
#endif
        }
        return str;
   }
    /// <summary>
    /// ダウンロードURL取得（ダウンロード）.
    /// </summary>
    /// <param name="union">共通ファイルか.</param>
    public static string GetDownloadUrl( bool union )
    {
        return GetDownloadListUrl( union );
    }

    /// <summary>
    /// ローカルストレージ取得.
    /// </summary>
    public static string GetLocalStoragePath( string filePath )
    {
        return string.Format( "{0}/{1}", Application.persistentDataPath, filePath );
    }
    /// <summary>
    /// ローカルストレージからアセットバンドル取得.
    /// </summary>
    public static string GetLocalStorageBundlePath( string name )
    {
        return "file://" + GetLocalStoragePath( name );
    }
    /// <summary>
    /// パスがローカルストレージ内かどうか.
    /// </summary>
    private static bool IsInLocalStorage( string path )
    {
        string root = Path.GetFullPath( Application.persistentDataPath ).TrimEnd( Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar ) + Path.DirectorySeparatorChar;
        string full = Path.GetFullPath( path );
        return full.StartsWith( root, StringComparison.Ordinal );
    }
    /// <summary>
    /// 一意なキーを取得.
    /// </summary>
    public static string GetKeyName( string folder, string name )
    {
        return folder + name;
    }

    // 暗号化.
    //==============================================================================
    
    /// <summary>
    /// ファイル名を暗号化名に変換する
    /// </summary>
    public static string ConvertNameToCipherName( string fileName )
    {
        string ext   = Path.GetExtension( fileName );
        string path  = Path.GetDirectoryName( fileName );
        string name  = Path.GetFileNameWithoutExtension( fileName );
        return ( string.IsNullOrEmpty( path ) ? string.Empty : path + "/" ) + ConvertToCecurityName( name ) + ext;;
    }
    /// <summary>
    /// ディレクトリ名を暗号化名に変換する
    /// </summary>
    public static string ConvertToCecurityDirectoryName( string fileName )
    {
        return fileName;
    }
    /// <summary>
    /// 暗号化ファイル名に変換する
    /// </summary>
    public static string ConvertToCecurityName( string name )
    {
        char[] chr = new char[ name.Length + 1 ];
        char   top = name[0];
        char   end = name.Length > 0 ? name[ name.Length - 1 ] : (char)97;
        char   bfr = name.Length > 1 ? name[ name.Length - 2 ] : (char)98;
        int    num = (int)top - (int)end;
        if( num < 0 )
        {
            // 負数の場合は、整数にしてビットマスク掛ける
            num = num & 0xFF;
        }
        num = (num | (int)bfr) & 0xFF;
        chr[0] = (char)num;
        for( int i = 0; i < name.Length; i++ )
        {
            chr[i + 1] = (char)(name[i] ^ chr[0]);
        }
        string s = string.Empty;
        for( int i = 0; i < chr.Length; i++ )
        {
            s += string.Format( "{0:X2}", (int)chr[i] );
        }
        return s;
    }

    /// <summary>
    /// 暗号化名をファイル名に変換する
    /// </summary>
    public static string ConvertCipherNameToName( string cipherName )
    {
        string ext   = Path.GetExtension( cipherName );
        string path  = Path.GetDirectoryName( cipherName );
        string name  = Path.GetFileNameWithoutExtension( cipherName );
        try
        {
            return ( string.IsNullOrEmpty( path ) ? string.Empty : path + "/" ) + ConvertToOrgName( name ) + ext;
        }
        catch
        {
            return ( string.IsNullOrEmpty( path ) ? string.Empty : path + "/" ) + cipherName;
        }
    }
    /// <summary>
    /// ディレクトリ名を暗号化を解除した名前に変換する
    /// </summary>
    public static string ConvertToOrgDirectoryName( string cipherName )
    {
        return cipherName;
    }

    /// <summary>
    /// 暗号化ファイル名を元に戻す
    /// </summary>
    public static string ConvertToOrgName( string name )
    {
        try
        {
            char[] chr = new char[ (name.Length / 2) - 1 ];
            char   top = (char)Convert.ToInt32( name.Substring( 0, 2 ), 16 );
            for( int i = 2, j = 0; i < name.Length; i += 2 )
            {
                chr[j++] = (char)Convert.ToInt32( name.Substring( i, 2 ), 16 );
            }
            for( int i = 0; i < chr.Length; i++ )
            {
                chr[i] ^= top;
            }
            return new string( chr );
        }
        catch
        {
            return name;
        }
    }
    /// <summary>
    /// ダウンロードリストの暗号化.
    /// </summary>
    public static string ConvertListNameToCipherListName( string fileName )
    {
        return fileName;
    }
    /// <summary>
    /// ダウンロードリストの暗号化解除.
    /// </summary>
    public static string ConvertCipherListNameToListName( string cipherName )
    {
        return cipherName;
    }

    public static bool IsFileListSecurity()
    {
        return false;
    }
    //==============================================================================
    // Function
    public override void OnSceneLoaded( int level )
    {
        m_SystemLock = false;       // 読み込み完了と同時に解除
    }

    /// <summary>
    /// シーン遷移.
    /// ローリングまたはシーン間の画面更新を阻害してはならない.
    /// </summary>
	public bool OnSceneChange()
    {
        m_SystemLock = true;        // シーン遷移直後ロック

        if( LoadCancel() ) return false;

        List<string> disposeList = new List<string>();
        m_DownloadListRequests.Clear();         // リストダウンロード登録破棄
        m_DownloadRequests.Clear();             // ファイルダウンロード登録破棄
        m_DownloadPause = false;
        for( int i = 0; i < m_LoadRequests.Count; i++ )
        {
            m_LoadRequests[i].isUnload = true;
            m_LoadRequests[i].pack = null;
            m_LoadRequests[i].assetObject = null;
            if( m_LoadRequests[i].assetBundle != null )
            {
                m_LoadRequests[i].assetBundle.Unload( false );
                m_LoadRequests[i].assetBundle  = null;
            }
        }
        m_LoadRequests.Clear();
        foreach( KeyValuePair<string, RequestInfo> item in m_LoadedRequests )
        {
            if( item.Value.isError || !item.Value.dontDestroyOnLoad )
            {
                disposeList.Add( item.Key );
            }
        }
        foreach( string s in disposeList )
        {
            RequestInfo req;
            if( m_LoadedRequests.TryGetValue( s, out req ) )
            {
                req.isUnload = true;

                if( m_BundleCacheEnable )
                {
                    AddBundleCache( req );
                }
                else
                {
                    req.pack = null;
                    req.assetObject = null;
                    if( req.assetBundle != null )
                    {
                        req.assetBundle.Unload( false );
                        req.assetBundle  = null;
                    }
                }
                m_LoadedRequests.Remove( s );
            }
        }
        m_ObjectCache.Clear();
        Resources.UnloadUnusedAssets();

        int maxMem = SystemInfo.systemMemorySize / 5;
        int nowMem = (int)(m_MemSizePeek / (1024.0f * 1024.0f));
        if( nowMem > maxMem )
        {
            ClearBundleCache();
        }

        return true;
    }

    /// <summary>
    /// 強制全ファイル開放.
    /// </summary>
    public IEnumerator ClearAll()
    {
        while( LoadCancel() ) yield return null;
        
        m_DownloadListRequests.Clear();
        m_DownloadRequests.Clear();
        m_DownloadPause = false;
        for( int i = 0; i < m_LoadRequests.Count; i++ )
        {
            m_LoadRequests[i].pack = null;
            m_LoadRequests[i].assetObject = null;
            if( m_LoadRequests[i].assetBundle != null )
            {
                m_LoadRequests[i].assetBundle.Unload( false );
                m_LoadRequests[i].assetBundle  = null;
            }
        }
        m_LoadRequests.Clear();
        foreach( KeyValuePair<string, RequestInfo> pair in m_LoadedRequests )
        {
            RequestInfo req = pair.Value;
            req.pack = null;
            req.assetObject = null;
            if( req.assetBundle != null )
            {
                req.assetBundle.Unload( false );
                req.assetBundle  = null;
            }
        }
        m_LoadedRequests.Clear();
        m_ObjectCache.Clear();
        ClearBundleCache();

        Resources.UnloadUnusedAssets();
    }

    public override void Initialize()
    {
        if( isInitialized )
        {
            return;
        }
        base.Initialize();
        DontDestroyOnLoad( this );

        LoadDownloadCache();
    }

	protected override void Update()
    {
        base.Update();

        m_MemSize = (int)System.GC.GetTotalMemory( false );
        m_MemSizePeek = m_MemSize > m_MemSizePeek ? m_MemSize : m_MemSizePeek;

        FileCheck();

        if( UpdateDownloadList() ) return;
        if( UpdateDownload() )     return;
        UpdateLoad();
    }
    
    /// <summary>
    /// ファイルチェック.
    /// </summary>
    public void FileCheck()
    {
        for( int i = 0; i < m_LoadRequests.Count; i++ )
        {
            RequestInfo req = m_LoadRequests[i];
            if( req.GetState() == RequestInfo.State.WAIT )
            {
                if( req.isCancel )
                {
                    // キャンセルチェック.
                    req.SetState( RequestInfo.State.CANCEL );
                    m_LoadRequests.RemoveAt( i-- );
                }
                else if( req.GetType() == RequestInfo.Type.LOAD_BUILTIN )
                {
                    // ビルトインチェック.
                    req.SetState( RequestInfo.State.LOAD );
                }
                else if( CheckReDownload( req ) )
                {
                    // リダウンロードチェック.
                    DownLoad( req );
                }
                else
                {
                    req.SetState( RequestInfo.State.LOAD );
                }
            }
        }
    }

    //--------------------------------------------------------------------------
    // ダウンロードリスト要求の更新.
    private bool UpdateDownloadList()
    {
        if( m_DownloadListRequests.Count == 0 ) return false;

        RequestInfo req = m_DownloadListRequests[0];
        if( req == null )
        {
            m_DownloadListRequests.RemoveAt( 0 );
            return true;
        }

        bool next = false;
        do
        {
            next = false;
            switch( req.GetState() )
            {
            case RequestInfo.State.CANCEL:
                m_DownloadListRequests.Remove( req );
                break;
            case RequestInfo.State.DOWNLOAD:
                next = UpdateRequest_DownloadList( req );
                break;
            case RequestInfo.State.DOWNLOADED:
                req.SetState( RequestInfo.State.COMPLETE );
                if( req.callback != null ) req.callback( req, sysError.None );
                m_DownloadListRequests.Remove( req );
                break;
            case RequestInfo.State.ERROR:
                next = UpdateRequest_Error( req );
                break;
            }
        }
        while( next );

        return true;
    }

    //--------------------------------------------------------------------------
    // ダウンロード要求の更新.
    private bool UpdateDownload()
    {
        if( m_DownloadRequests.Count == 0 ) return false;
        if( !OnDownloading() ) return true;
        if( m_DownloadPause ) return true;

        RequestInfo req = m_DownloadRequests[0];
        if( req == null )
        {
            m_DownloadRequests.RemoveAt( 0 );
            return true;
        }

        bool next = false;
        do
        {
            next = false;
            switch( req.GetState() )
            {
            case RequestInfo.State.CANCEL:
                m_DownloadRequests.Remove( req );
                break;
            case RequestInfo.State.DOWNLOAD:
                // ビルトインはローディング段階へ.
                if( req.GetType() == RequestInfo.Type.LOAD_BUILTIN )
                {
                    req.SetState( RequestInfo.State.LOAD );
                    m_DownloadRequests.Remove( req );
                }
                else
                {
                    next = UpdateRequest_Download( req );
                }
                break;
            case RequestInfo.State.DOWNLOADED:
                {
                    if( req.callback != null ) req.callback( req, sysError.None );
                    m_DownloadRequests.Remove( req );
                    if( req.downloadOnly ) Delete( req, false );
                }
                break;
            case RequestInfo.State.ERROR:
                next = UpdateRequest_Error( req );
                break;
            }
        }
        while( next );

        return true;
    }

    //----------------------------------------------------------------------
    // ローディング要求の更新.
    private bool UpdateLoad()
    {
        if( m_LoadRequests.Count == 0 ) return false;

        RequestInfo req = m_LoadRequests[0];
        if( req == null )
        {
            m_LoadRequests.RemoveAt( 0 );
            return true;
        }

        bool next = false;
        do
        {
            next = false;
            switch( req.GetState() )
            {
            case RequestInfo.State.CANCEL:
                Delete( req, false );
                m_LoadRequests.Remove( req );
                break;
            case RequestInfo.State.DOWNLOADED:
                req.cache = FindDownloadCache( req.keyName );
                if( req.cache == null )
                {
                    m_DownloadRequests.Add( req );
                    req.SetState( RequestInfo.State.DOWNLOAD );
                }
                else
                {
                    req.SetState( RequestInfo.State.LOAD );
                    next = true;
                }
                break;
            case RequestInfo.State.LOAD:
                next = UpdateRequest_Load( req );
                break;
            case RequestInfo.State.LOADED:
                // パックファイルの個別ロードがある場合はロードに戻す.
                if( req.GetType() == RequestInfo.Type.LOAD_PACK && req.packLoads != null && req.packLoads.Count > 0 )
                {
                    req.SetState( RequestInfo.State.LOAD );
                }
                else
                {
                    m_LoadRequests.Remove( req );
                    req.SetState( RequestInfo.State.COMPLETE );
                    next = true;
                    if( req.isUnload || req.isCancel )
                    {
                        if( m_BundleCacheEnable )
                        {
                            AddBundleCache( req );
                        }
                        else
                        {
                            Delete( req, false );
                        }
                    }
                    else
                    {
                        if( !m_LoadedRequests.ContainsKey( req.keyName ) )
                        {
                            m_LoadedRequests.Add( req.keyName, req );
                        }
                        if( req.callback != null )
                        {
                            req.callback( req, sysError.None );
                            req.callback = null;
                        }
                    }
                }
                break;
            case RequestInfo.State.COMPLETE:
                next = UpdateRequest_Complete( req );
                break;

            case RequestInfo.State.ERROR:
                next = UpdateRequest_Error( req );
                break;
            }
        }
        while( next );

        return true;
    }

    //--------------------------------------------------------------------------
    // ダウンロードリスト要求の更新.
    protected virtual bool UpdateRequest_DownloadList( RequestInfo req )
    {
        switch( req.GetPhase() )
        {
        case RequestInfo.Phase.BEGIN:
            if( req.isCancel )
            {
                req.SetState( RequestInfo.State.CANCEL );
            }
            else
            {
                // ローディング開始.
                OnDownloadList_Begin( req );
                req.SetPhase( RequestInfo.Phase.MAIN );
                StartCoroutine( Coroutine_DownloadList( req ) );
            }
            break;
        case RequestInfo.Phase.MAIN:
            // エラーチェック.
            if( req.error.isError )
            {
                req.SetStateError();
                OnDownloadList_End( req );
            }
            else
            {
                OnDownloadList_Main( req );
            }
            break;
        case RequestInfo.Phase.END:
            // 終了.
            req.SetState( RequestInfo.State.DOWNLOADED );
            OnDownloadList_End( req );
            // キャンセルチェック.
            if( req.isCancel ) req.SetState( RequestInfo.State.CANCEL );
            return true;
        }
        return false;
    }
    //--------------------------------------------------------------------------
    // ダウンロード要求の更新.
    protected virtual bool UpdateRequest_Download( RequestInfo req )
    {
        switch( req.GetPhase() )
        {
        case RequestInfo.Phase.BEGIN:
            if( req.isCancel )
            {
                req.SetState( RequestInfo.State.CANCEL );
            }
            else
            {
                // ローディング開始.
                OnDownload_Begin( req );
                req.SetPhase( RequestInfo.Phase.MAIN );
                StartCoroutine( Coroutine_Download( req ) );
            }
            break;
        case RequestInfo.Phase.MAIN:
            // エラーチェック.
            if( req.error.isError )
            {
                req.SetStateError();
                OnDownload_End( req );
            }
            else
            {
                OnDownload_Main( req );
            }
            break;
        case RequestInfo.Phase.END:
            // 終了.
            req.SetState( RequestInfo.State.DOWNLOADED );
            OnDownload_End( req );
            // キャンセルチェック.
            if( req.isCancel ) req.SetState( RequestInfo.State.CANCEL );
            return true;
        }
        return false;
    }
    //--------------------------------------------------------------------------
    // タイプ別の更新.
    protected virtual bool UpdateRequest_Load( RequestInfo req )
    {
        switch( req.GetPhase() )
        {
        case RequestInfo.Phase.BEGIN:
            if( req.isCancel )
            {
                req.SetState( RequestInfo.State.CANCEL );
            }
            else
            {
                // ローディング開始.
                OnLoad_Begin( req );
                req.SetPhase( RequestInfo.Phase.MAIN );
                if( req.GetType() == RequestInfo.Type.LOAD_BUILTIN )
                {
                    StartCoroutine( Coroutine_LoadBuiltin( req ) );
                }
                else if( req.GetType() == RequestInfo.Type.LOAD_PACK )
                {
                    StartCoroutine( Coroutine_LoadPack( req ) );
                }
                else
                {
                    StartCoroutine( Coroutine_Load( req ) );
                }
            }
            break;
        case RequestInfo.Phase.MAIN:
            // エラーチェック.
            if( req.error.isError )
            {
                req.SetStateError();
                OnLoad_End( req );
            }
            else
            {
                OnLoad_Main( req );
            }
            break;
        case RequestInfo.Phase.END:
            // 終了.
            req.SetState( RequestInfo.State.LOADED );
            OnLoad_End( req );
            // キャンセルチェック.
            if( req.isCancel ) req.SetState( RequestInfo.State.CANCEL );
            return true;
        }
        return false;
    }
    //--------------------------------------------------------------------------
    // 完了の更新.
    protected virtual bool UpdateRequest_Complete( RequestInfo req )
    {
        switch( req.GetPhase() )
        {
        case RequestInfo.Phase.BEGIN:
            sysDebugMenu.Log( "load complete > " + req.keyName );
            req.SetPhase( RequestInfo.Phase.MAIN );
            break;
        case RequestInfo.Phase.MAIN:
            break;
        case RequestInfo.Phase.END:
            break;
        }
        return false;
    }
    
    //--------------------------------------------------------------------------
    // エラーの更新.
    protected virtual bool UpdateRequest_Error( RequestInfo req )
    {
        switch( req.GetPhase() )
        {
        case RequestInfo.Phase.BEGIN:
            if( req.isCancel )
            {
                req.SetState( RequestInfo.State.CANCEL );
            }
            else
            {
                OnError_Begin( req );
                req.error.Print();
                req.SetPhase( RequestInfo.Phase.MAIN );
            }
            break;
        case RequestInfo.Phase.MAIN:
            if( req.isCancel || req.isRetry )
            {
                // キャンセルチェック.
                req.SetPhase( RequestInfo.Phase.END );
            }
            else
            {
                OnError_Main( req );
                break;
            }
            break;
        case RequestInfo.Phase.END:
            // キャンセルチェック.
            OnError_End( req );
            if( req.isCancel ) req.SetState( RequestInfo.State.CANCEL );
            if( req.isRetry  ) req.SetStateRetry();
            break;
        }
        return false;
    }

    //--------------------------------------------------------------------------
    // ダウンロードリスト.
    private IEnumerator Coroutine_DownloadList( RequestInfo req )
    {
        m_DownloadCount = 0;
        string urlHead = GetDownloadListUrl( req.unionFile );
        string fileName = req.keyName;

        float time = 0.0f;
        using( WWW www = new WWW( urlHead + fileName ) )
        {
            while( www.error == null && www.isDone == false )
            {
                time += Time.deltaTime;
                if( time >= _TIMEOUT_COUNT )
                {
                    req.error = sysError.Code.RESOURCES_TIMEOUT;
                    break;
                }
                yield return null;
            }

            // エラー.
            if( www.error != null )
            {
                req.error        = sysError.Code.NETWORK_FAILED;
                req.error.subText = urlHead + fileName + "\n" + www.error;
            }
            else if( www.isDone )
            {
                req.text = www.text;

                yield return StartCoroutine( Coroutine_DownloadListDecode( req ) );

                req.SetPhase( RequestInfo.Phase.END );
            }
        }
    }
    /// <summary>
    /// ダウンロードリストをデコードする.
    /// </summary>
    private IEnumerator Coroutine_DownloadListDecode( RequestInfo req )
    {
        do
        {
            if( string.IsNullOrEmpty( req.text ) ) break;
            sysJson json = new sysJson( req.text );
            if( json == null ) break;
            sysJson list = json.GetField( "list" );
            if( list == null || list.count == 0 ) break;
            
            m_DownloadCount = list.count;
            float curTime = Time.realtimeSinceStartup;
            foreach( KeyValuePair<string, sysJson> item in list.dict )
            {
                if( Time.realtimeSinceStartup > curTime + 0.0166666675f )
                {
                    yield return null;
                    curTime = Time.realtimeSinceStartup;
                }

                sysJson obj = item.Value;
                if( obj != null && !obj.isNull )
                {
                    string name     = obj.GetFieldString( "name" );
                    string grpName  = obj.GetFieldString( "grp" );
                    long   update   = obj.GetFieldLong( "update" );
                    string md5      = obj.GetFieldString( "md5" );

                    if( string.IsNullOrEmpty( name ) )
                    {
                        continue;
                    }
                    if( !IsInLocalStorage( GetLocalStoragePath( name ) ) )
                    {
                        sysDebugMenu.LogWarning( "invalid file name > " + name );
                        continue;
                    }
                    if( !string.IsNullOrEmpty( grpName ) && !string.IsNullOrEmpty( req.grpName ) )
                    {
                        if( grpName != req.grpName ) continue;
                    }
                    if( IsDownloadEntry( name, update, md5 ) )
                    {
                        if( req.downloadOnly )
                        {
                            DownLoad( req.unionFile, name, req.callback );
                        }
                        else
                        {
                            DownLoadAndLoad( req.unionFile, name, req.callback );
                        }
                    }
                    else if( !req.downloadOnly )
                    {
                        Load( sysLanguage.NONE, req.unionFile, ConvertCipherNameToName( name ), req.callback, false );
                    }
                }
            }
        }
        while(false);
        
        SaveDownloadCache();

        yield break;
    }
    
    /// <summary>
    /// 言語リスト込みで共通ファイルをダウンロードする.
    /// </summary>
    /// <param name="language">言語ID</param>
    /// <param name="listName">リスト名配列（二番目にグループ名を入れられる）</param>
    public IEnumerator DownloadCommonLists( int language, string[,] listName )
    {
        yield return StartCoroutine( ClearAll() );

        for( int i = 0; i < listName.GetLength( 0 ); i++ )
        {
            DownloadCommonList( language, listName[i,0], listName[i,1], null );
        }
        while( isDownloading ) yield return null;
    }
    /// <summary>
    /// 言語リスト込みで共通ファイルをダウンロードする.
    /// </summary>
    /// <param name="language">言語ID</param>
    /// <param name="listName">リスト名配列</param>
    public IEnumerator DownloadCommonLists( int language, string[] listName )
    {
        yield return StartCoroutine( ClearAll() );

        for( int i = 0; i < listName.Length; i++ )
        {
            DownloadCommonList( language, listName[i], null, null );
        }
        while( isDownloading ) yield return null;
    }

    /// <summary>
    /// リストファイルをダウンロードする.
    /// </summary>
    public RequestInfo DownloadList( int language, bool union, string listName, string grpName, LoadCallback callback )
    {
        RequestInfo req = new RequestInfo();

        listName = listName.Replace( ".list", ".json" );
        string filePath = GetLanguagePath( language, listName );

        req.SetType( RequestInfo.Type.DOWNLOADLIST );
        req.SetState( RequestInfo.State.DOWNLOAD );
        req.unionFile         = union;
        req.dontDestroyOnLoad = false;
        req.downloadOnly      = true;
        req.keyName           = filePath;
        req.grpName           = grpName;
        req.refCount++;
        req.callback         += callback;

        m_DownloadListRequests.Add( req );
        
        return req;
    }
    /// <summary>
    /// リストファイルをダウンロードする（言語設定用）.
    /// </summary>
    public RequestInfo DownloadList( int language, string listName, string grpName, LoadCallback callback )
    {
        return DownloadList( language, false, listName, grpName, callback );
    }
    /// <summary>
    /// リストファイルをダウンロードする（言語設定用）.
    /// </summary>
    public RequestInfo DownloadList( string listName, string grpName, LoadCallback callback )
    {
        return DownloadList( sysLanguage.NONE, false, listName, grpName, callback );
    }
    /// <summary>
    /// リストファイルをダウンロードする（言語設定用）.
    /// </summary>
    public RequestInfo DownloadList( int language, string listName, LoadCallback callback )
    {
        return DownloadList( language, false, listName, null, callback );
    }
    /// <summary>
    /// リストファイルをダウンロードする（言語設定用）.
    /// </summary>
    public RequestInfo DownloadList( string listName, LoadCallback callback )
    {
        return DownloadList( sysLanguage.NONE, false, listName, null, callback );
    }

    /// <summary>
    /// 共通リストファイルをダウンロードする.
    /// </summary>
    public RequestInfo DownloadCommonList( int language, string listName, string grpName, LoadCallback callback )
    {
        return DownloadList( language, true, listName, grpName, callback );
    }
    /// <summary>
    /// 共通リストファイルをダウンロードする（言語設定用）.
    /// </summary>
    public RequestInfo DownloadCommonList( string listName, string grpName, LoadCallback callback )
    {
        return DownloadList( sysLanguage.NONE, true, listName, grpName, callback );
    }
    /// <summary>
    /// 共通リストファイルをダウンロードする（言語設定用）.
    /// </summary>
    public RequestInfo DownloadCommonList( int language, string listName, LoadCallback callback )
    {
        return DownloadList( language, true, listName, null, callback );
    }
    /// <summary>
    /// 共通リストファイルをダウンロードする（言語設定用）.
    /// </summary>
    public RequestInfo DownloadCommonList( string listName, LoadCallback callback )
    {
        return DownloadList( sysLanguage.NONE, true, listName, null, callback );
    }

    /// <summary>
    /// リストファイルをダウンロード＆ロードする.
    /// </summary>
    public RequestInfo DownloadListAndLoad( bool union, string listName, LoadCallback callback )
    {
        RequestInfo req = new RequestInfo();

        req.SetType( RequestInfo.Type.DOWNLOADLIST );
        req.SetState( RequestInfo.State.DOWNLOAD );
        req.unionFile         = union;
        req.dontDestroyOnLoad = false;
        req.downloadOnly      = false;
        req.keyName           = listName;
        req.refCount++;
        req.callback         += callback;

        m_DownloadListRequests.Add( req );
        
        return req;
    }
    /// <summary>
    /// リストファイルをダウンロード＆ロードする.
    /// </summary>
    public RequestInfo DownloadListAndLoad( string listName, LoadCallback callback )
    {
        return DownloadListAndLoad( false, listName, callback );
    }

    /// <summary>
    /// 共通リストファイルをダウンロード＆ロードする.
    /// </summary>
    public RequestInfo DownloadCommonListAndLoad( string listName, LoadCallback callback )
    {
        return DownloadListAndLoad( true, listName, callback );
    }

    //--------------------------------------------------------------------------
    // ダウンロード.
    private IEnumerator Coroutine_Download( RequestInfo req )
    {
        string urlHead    = GetDownloadUrl( req.unionFile );
        string fileName   = ConvertNameToCipherName( req.keyName );

        if( !IsInLocalStorage( GetLocalStoragePath( fileName ) ) )
        {
            req.error         = sysError.Code.RESOURCES_INVALIDLOAD;
            req.error.subText = "invalid file name \n " + fileName;
            yield break;
        }

        float time = 0.0f;
        m_Progress = 0.0f;
        using( WWW www = new WWW( urlHead + fileName ) )
        {
            while( www.error == null && www.isDone == false )
            {
                time += Time.deltaTime;
                if( time >= _TIMEOUT_COUNT )
                {
                    req.error = sysError.Code.RESOURCES_TIMEOUT;
                    break;
                }
                m_Progress = www.progress;
                yield return null;
            }
            // エラー.
            if( www.error != null )
            {
                req.error        = sysError.Code.NETWORK_FAILED;
                req.error.subText = urlHead + fileName + "\n" + www.error;
            }
            else if( www.isDone )
            {
                m_Progress = 1.0f;

                //------------------------------------------------------------------
                // ローカルストレージに保存.
                string outputPath = GetLocalStoragePath( fileName );
                // バイナリーデータ取得.
                req.bytes = www.bytes;
                if( !req.isBinary && req.downloadOnly )
                {
                    req.assetBundle = www.assetBundle;      // unityバンドルか.
                }
                else
                {
                    req.assetBundle = null;
                }
                string directory = Path.GetDirectoryName( outputPath );
                if( !Directory.Exists( directory ) )
                {
                    Directory.CreateDirectory( directory );
                }
                File.WriteAllBytes( outputPath, www.bytes );
                
                string md5 = sysHelper.CalcMd5( req.bytes );
                long timestamp = sysTimerManager.GetUnixMilliSec( File.GetLastWriteTime( outputPath ) );

                //------------------------------------------------------------------
                // ファイルキャッシュ更新.
                SetDownloadCache( req, timestamp, md5 );
                SaveDownloadCache();

                req.SetPhase( RequestInfo.Phase.END );
            }
        }
    }

    /// <summary>
    /// リストに登録すべきファイルか.
    /// </summary>
    private bool IsDownloadEntry( string fileName, long update, string md5 )
    {
        string cipherName   = GetLocalStoragePath( fileName );
        string originalName = ConvertCipherNameToName( fileName );


        if( !File.Exists( cipherName ) )
        {
            // ローカルチェック.
            sysDebugMenu.Log( "download ( file not found ) > " + originalName );
            AddDownloadCache( fileName, originalName, 0, md5, false );
            return true;
        }

        DownloadCache cache = FindDownloadCache( originalName );
        if( cache == null )
        {
            // ダウンロードキャッシュがない時.
            sysDebugMenu.Log( "download ( download cache not found ) > " + originalName );
            AddDownloadCache( fileName, originalName, 0, md5, false );
            return true;
        }
        if( cache.md5 != md5 )
        {
            // サーバーMD5との比較.
            sysDebugMenu.Log( "download ( discrepancy server md5 ) > " + originalName );
            AddDownloadCache( fileName, originalName, 0, md5, false );
            return true;
        }
        
        if( IsCheckFile( cipherName ) )
        {
            // MD5ファイルチェック.
            FileStream file = File.OpenRead( cipherName );
            byte[] buffer = new byte[file.Length];
            file.Read( buffer, 0, (int)file.Length );
            file.Close();
            string localMd5 = sysHelper.CalcMd5( buffer );
            if( localMd5 != md5 )
            {
                sysDebugMenu.Log( "download ( discrepancy local md5 ) > " + originalName );
                AddDownloadCache( fileName, originalName, 0, md5, true );
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// リダウンロードチェック.
    /// </summary>
    private bool CheckReDownload( RequestInfo req )
    {
        string fileName     = GetLocalStoragePath( ConvertNameToCipherName( req.keyName ) );
        string originalName = req.keyName;

        DownloadCache cache = FindDownloadCache( originalName );
        if( cache == null )
        {
            sysDebugMenu.Log( "re download ( download cache not found ) > " + originalName );
            return true;
        }
        req.cache = cache;  // 一応代入しとく.
        if( !File.Exists( fileName ) )
        {
            sysDebugMenu.Log( "re download ( file not found ) > " + originalName );
            return true;
        }

        return false;
    }

    //------------------------------------------------------------------------------
    // ダウンロードキャッシュ検索.
    public DownloadCache FindDownloadCache( string keyName )
    {
        if( m_DownloadCache == null ) return null;
        if( m_DownloadCache.ContainsKey( keyName ) )
        {
            return m_DownloadCache[keyName];
        }
        return null;
    }
    //------------------------------------------------------------------------------
    // ダウンロードキャッシュ追加.
    private void AddDownloadCache( string fileName, string keyName, long timestamp, string md5, bool illegal )
    {
        if( m_DownloadCache == null ) m_DownloadCache = new Dictionary<string, DownloadCache>();

        DownloadCache cache = null;
        if( m_DownloadCache.ContainsKey( keyName ) )
        {
            cache = m_DownloadCache[keyName];
        }
        if( cache == null )
        {
            cache            = new DownloadCache();
            cache.timestamp  = timestamp;
            cache.keyName    = keyName;
            cache.fileName   = fileName;
            cache.md5        = md5;
            cache.ver        = 1;
            cache.illegal    = 0;
            m_DownloadCache[keyName] = cache;
        }
        else
        {
            cache.timestamp  = timestamp;
            cache.keyName    = keyName;
            cache.fileName   = fileName;
            cache.md5        = md5;
            cache.ver++;
            cache.illegal    = illegal ? (cache.illegal + 1) : cache.illegal;
        }
    }
    /// <summary>
    /// ダウンロードキャッシュ設定.
    /// </summary>
    public void SetDownloadCache( RequestInfo req, long timestamp, string md5 )
    {
        DownloadCache cache = FindDownloadCache( req.keyName );
        if( cache != null )
        {
            cache.timestamp = timestamp;
            cache.md5       = md5;
        }
        else
        {
            AddDownloadCache( ConvertNameToCipherName( req.keyName ), req.keyName, timestamp, md5, false );
        }
    }
    /// <summary>
    /// ダウンロードキャッシュ削除.
    /// </summary>
    public void RemoveDownloadCache( string keyName )
    {
        if( m_DownloadCache == null ) return;
        if( m_DownloadCache.ContainsKey( keyName ) )
        {
            m_DownloadCache.Remove( keyName );
        }
    }
    /// <summary>
    /// ダウンロードキャッシュ保存.
    /// </summary>
    public void SaveDownloadCache()
    {
        sysJson writeJson = new sysJson( sysJson.Type.OBJECT );
        sysJson arrayJson = new sysJson( sysJson.Type.ARRAY );
        foreach( KeyValuePair<string, DownloadCache> pair in m_DownloadCache )
        {
            sysJson obj = new sysJson( sysJson.Type.OBJECT );
            obj.AddField( "timestamp",  pair.Value.timestamp );
            obj.AddField( "key",        pair.Value.keyName  );
            obj.AddField( "file",       pair.Value.fileName  );
            obj.AddField( "md5",        pair.Value.md5       );
            obj.AddField( "ver",        pair.Value.ver       );
            obj.AddField( "illegal",    pair.Value.illegal   );

            arrayJson.Add( obj );
        }
        
        writeJson.AddField( "ver", _DOWNLOAD_VER );
        writeJson.AddField( "array", arrayJson );

        sysHelper.PrefsCipherWrite( _DOWNLOAD_CKEY, _DOWNLOAD_KEY, writeJson.Print( false ) );
        PlayerPrefs.Save();
    }
    //--------------------------------------------------------------------------
    // ダウンロードキャッシュ読み込み
    private void LoadDownloadCache()
    {
        string json = sysHelper.PrefsCipherRead( _DOWNLOAD_CKEY, _DOWNLOAD_KEY );
        m_DownloadCache = new Dictionary<string, DownloadCache>();
        // キャッシュあり.
        if( !string.IsNullOrEmpty( json ) )
        {
            sysJson readJson = new sysJson( json );
            if( readJson.GetFieldString( "ver" ) != _DOWNLOAD_VER )
            {
                m_DownloadCache.Clear();
                return;
            }
            else
            {
                sysJson arrayJson = readJson.GetField( "array" );
                if( arrayJson != null && arrayJson.count > 0 )
                {
                    foreach( KeyValuePair<string, sysJson> pair in arrayJson.dict )
                    {
                        sysJson obj = pair.Value;
                        DownloadCache cache  = new DownloadCache();
                        cache.timestamp      = obj.GetFieldLong("timestamp");
                        cache.keyName        = obj.GetFieldString( "key" );
                        cache.fileName       = obj.GetFieldString( "file" );
                        cache.md5            = obj.GetFieldString( "md5" );
                        cache.ver            = obj.GetFieldInt( "ver" );
                        cache.illegal        = obj.GetFieldInt( "illegal" );

                        m_DownloadCache[cache.keyName] = cache;
                    }
                }
            }
        }
        if( m_DownloadCache.Count == 0 )
        {
            // PlayerPrefs削除
            PlayerPrefs.DeleteKey( _DOWNLOAD_KEY );
            PlayerPrefs.Save();
            Caching.CleanCache();       // キャッシュクリア
        }
    }


    public void DownLoad( RequestInfo req )
    {
        UnloadForce( req.keyName, false );
        req.SetState( RequestInfo.State.DOWNLOAD );
        m_DownloadRequests.Add( req );
    }
    public RequestInfo DownLoad( bool union, string fileName, LoadCallback callback )
    {
        // 既にロードされているものがあれば、強制開放しておく
        string keyName = ConvertCipherNameToName( fileName );
        UnloadForce( keyName, false );

        RequestInfo req = new RequestInfo();
        req.SetType( RequestInfo.Type.DOWNLOAD );
        req.SetState( RequestInfo.State.DOWNLOAD );
        req.unionFile         = union;
        req.dontDestroyOnLoad = false;
        req.downloadOnly      = true;
        req.keyName           = keyName;
        req.refCount          = 1;
        req.callback         += callback;
        // ダウンロードリストに登録.
        m_DownloadRequests.Add( req );
        return req;
    }
    public RequestInfo DownLoadCommon( string fileName, LoadCallback callback )
    {
        return DownLoad( true, fileName, callback );
    }
    public RequestInfo DownLoad( string fileName, LoadCallback callback )
    {
        return DownLoad( false, fileName, callback );
    }

    //------------------------------------------------------------------------------
    // ダウンロード＆ロード.
    //------------------------------------------------------------------------------
    public RequestInfo DownLoadAndLoad( bool union, string fileName, LoadCallback callback )
    {
        RequestInfo req = new RequestInfo();
        req.SetType( RequestInfo.Type.DOWNLOAD );
        req.SetState( RequestInfo.State.DOWNLOAD );
        req.unionFile         = union;
        req.dontDestroyOnLoad = false;
        req.downloadOnly      = false;
        req.keyName           = ConvertCipherNameToName( fileName );
        req.refCount          = 1;
        req.callback         += callback;
        // ダウンロードリストに登録.
        m_DownloadRequests.Add( req );
        // ローディングリストに登録.
        m_LoadRequests.Add( req );
        return req;
    }
    public RequestInfo DownLoadAndLoad( string fileName, LoadCallback callback )
    {
        return DownLoadAndLoad( false, fileName, callback );
    }
    public RequestInfo DownLoadCommonAndLoad( string fileName, LoadCallback callback )
    {
        return DownLoadAndLoad( true, fileName, callback );
    }

    //--------------------------------------------------------------------------
    // ロード.
    private IEnumerator Coroutine_Load( RequestInfo req )
    {
        float time = 0.0f;
        if( req.cache.keyName.IndexOf( ".bin" ) != -1 )
        {
            //------------------------------------------------------------------
            // バイナリはキャッシュしない.
            string filePath = GetLocalStoragePath( req.cache.fileName );
            sysDebugMenu.Log( "load bin > ReqFile=" + req.keyName + ", Ver=" + req.cache.ver + ", Url=" + filePath );

            // データを取得.
            int bufferSize = -1;
            byte[] byteArray = null;
            yield return StartCoroutine( ReadAsync( filePath, bufferSize, (data) => byteArray = data ) );
            if( byteArray == null )
            {
                req.error = sysError.Code.RESOURCES_INVALIDLOAD;
                req.error.subText = "read async error \n " + filePath;
                yield break;
            }
            int tag = sysFileUtil.GetFileTag( byteArray );
            if( tag == sysFileUtil.BINARY_TAG )
            {
                // バイナリデータを復号化.
                sysFileUtil.FileHeader header = sysFileUtil.GetFileHeader( byteArray );
                byteArray = sysFileUtil.BinaryDecode( header, GetSharedKey(), byteArray );
                if( byteArray == null )
                {
                    req.error = sysError.Code.RESOURCES_INVALIDLOAD;
                    req.error.subText = "binary decode error \n " + filePath;
                    yield break;
                }
                // アセットバンドルを生成
                if( bufferSize == -1 )
                {
                    // 同期ロード.
                    AssetBundle assetBundle = AssetBundle.CreateFromMemoryImmediate( byteArray );
                    if( assetBundle != null )
                    {
                        req.bytes = null;
                        req.assetBundle = assetBundle;
                        req.SetPhase( RequestInfo.Phase.END );
                    }
                    else
                    {
                        req.error = sysError.Code.RESOURCES_INVALIDLOAD;
                        req.error.subText = filePath;
                    }
                }
                else
                {
                    // 非同期ロード.
                    AssetBundleCreateRequest assetCreator = AssetBundle.CreateFromMemory( byteArray );
                    if( assetCreator != null )
                    {
                        while( !assetCreator.isDone )
                        {
                            time += Time.deltaTime;
                            if( time >= _TIMEOUT_COUNT )
                            {
                                req.error = sysError.Code.RESOURCES_TIMEOUT;
                                break;
                            }
                            yield return null;
                        }
                        if( assetCreator.isDone )
                        {
                            req.bytes = null;
                            req.assetBundle = assetCreator.assetBundle;
                            req.SetPhase( RequestInfo.Phase.END );
                        }
                        else
                        {
                            req.error = sysError.Code.RESOURCES_INVALIDLOAD;
                            req.error.subText = filePath;
                        }
                    }
                    else
                    {
                        req.error = sysError.Code.RESOURCES_INVALIDLOAD;
                        req.error.subText = filePath;
                    }
                }
            }
            else
            {
                req.error = sysError.Code.RESOURCES_INVALIDLOAD;
                req.error.subText = "unknown tag \n " + filePath;
                yield break;
            }
        }
        else
        {
            //------------------------------------------------------------------
            // 通常はキャッシュして保存.
            string filePath = GetLocalStorageBundlePath( req.cache.fileName );
            sysDebugMenu.Log( "load ubin > ReqFile=" + req.keyName + ", Ver=" + req.cache.ver + ", Url=" + filePath );
            
            using( WWW www = WWW.LoadFromCacheOrDownload( filePath, req.cache.ver ) )
            {
                while( www.error == null && www.isDone == false )
                {
                    time += Time.deltaTime;
                    if( time >= _TIMEOUT_COUNT )
                    {
                        req.error = sysError.Code.RESOURCES_TIMEOUT;
                        break;
                    }
                    yield return null;
                }
                // 読み込みエラー.
                if( www.error != null )
                {
                    req.error         = sysError.Code.RESOURCES_INVALIDLOAD;
                    req.error.subText = filePath + "\n" + www.error;
                }
                else if( www.isDone )
                {
                    req.bytes = null;
                    req.assetBundle = www.assetBundle;
                    req.SetPhase( RequestInfo.Phase.END );
                }
            }
        }
    }
    //------------------------------------------------------------------
    // パックロード.
    private IEnumerator Coroutine_LoadPack( RequestInfo req )
    {
        // データ取得.
        string filePath = GetLocalStoragePath( req.cache.fileName );
        sysDebugMenu.Log( "load pack > ReqFile=" + req.keyName + ", Ver=" + req.cache.ver + ", Url=" + filePath );
        FileStream fs = new FileStream( filePath, FileMode.Open, FileAccess.Read );
        // ヘッダー情報取得.
        if( req.pack == null )
        {
            byte[] byteArray = null;
            yield return StartCoroutine( ReadAsync( fs, 0, 1024, sysFileUtil.PACKING_HEADERSIZE, (data) => byteArray = data ) );
            if( byteArray == null )
            {
                fs.Close();
                req.error = sysError.Code.RESOURCES_INVALIDLOAD;
                req.error.subText = "read async error \n " + filePath;
                yield break;
            }
            int tag = sysFileUtil.GetFileTag( byteArray );
            if( tag == sysFileUtil.PACKING_TAG )
            {
                sysFileUtil.PackHeader header = sysFileUtil.GetPackHeader( byteArray, true );
                byteArray = null;
                yield return StartCoroutine( ReadAsync( fs, sysFileUtil.PACKING_HEADERSIZE, 1024, sysFileUtil.PACKING_INFOSIZE * header.num, (data) => byteArray = data ) );
                if( byteArray == null )
                {
                    fs.Close();
                    req.error = sysError.Code.RESOURCES_INVALIDLOAD;
                    req.error.subText = "read async error \n " + filePath;
                    yield break;
                }
                header.list = sysFileUtil.GetPackInfoHeader( header, byteArray );
                req.pack = header;
            }
        }
        // パック情報内のファイル取得.
        if( req.pack != null )
        {
            while( req.packLoads != null && req.packLoads.Count > 0 )
            {
                RequestInfo.PackLoad load = req.packLoads[0];
                if( load.cancel )
                {
                    sysDebugMenu.Log( "load pack element (cancel) > " + load.fileName );
                    req.packLoads.RemoveAt(0);
                    continue;
                }
                sysDebugMenu.Log( "load pack element > " + load.fileName );
                sysFileUtil.PackInfo info = req.pack.GetInfo( load.fileName );
                if( info == null )
                {
                    fs.Close();
                    req.error = sysError.Code.RESOURCES_INVALIDLOAD;
                    req.error.subText = "pack info not found error \n " + filePath + " > " + load.fileName;
                    yield break;
                }
                if( info.data == null )
                {
                    sysDebugMenu.Log( "load pack element data ...." );
                    // データを取得.
                    byte[] byteArray = null;
                    yield return StartCoroutine( ReadAsync( fs, info.offset, 32*1024, info.length, (data) => byteArray = data ) );
                    if( byteArray == null )
                    {
                        fs.Close();
                        req.error = sysError.Code.RESOURCES_INVALIDLOAD;
                        req.error.subText = "pack read async error \n " + filePath + " > " + load.fileName;
                        yield break;
                    }
                    int tag = sysFileUtil.GetFileTag( byteArray );
                    if( tag == sysFileUtil.BINARY_TAG )
                    {
                        // バイナリデータを復号化.
                        sysFileUtil.FileHeader fh = sysFileUtil.GetFileHeader( byteArray );
                        byteArray = sysFileUtil.BinaryDecode( fh, GetSharedKey(), byteArray );
                        if( byteArray == null )
                        {
                            fs.Close();
                            req.error = sysError.Code.RESOURCES_INVALIDLOAD;
                            req.error.subText = "binary decode error \n " + filePath + " > " + load.fileName;
                            yield break;
                        }
                        // 情報にバイナリデータを渡しておく.
                        info.data = byteArray;
                        if( load.callback != null )
                        {
                            if( !load.cancel ) load.callback( req, load.fileName );
                            load.callback = null;
                        }
                    }
                    else
                    {
                        fs.Close();
                        req.error = sysError.Code.RESOURCES_INVALIDLOAD;
                        req.error.subText = "unknown tag \n " + filePath + " > " + load.fileName;
                        yield break;
                    }
                    yield return null;
                }
                else
                {
                    // パックデータ有り.
                    if( load.callback != null )
                    {
                        if( !load.cancel ) load.callback( req, load.fileName );
                        load.callback = null;
                    }
                }
                req.packLoads.RemoveAt(0);
            }
            fs.Close();
            req.SetPhase( RequestInfo.Phase.END );
        }
        else
        {
            fs.Close();
            req.error = sysError.Code.RESOURCES_INVALIDLOAD;
            req.error.subText = "unknown tag \n " + filePath;
            yield break;
        }
    }

    //------------------------------------------------------------------
    // ビルトインロード.
    private IEnumerator Coroutine_LoadBuiltin( RequestInfo req )
    {
        float time = 0.0f;
        string filePath = "FilesBuiltin/" + req.folder + "/" + Path.GetFileNameWithoutExtension( req.name );
        sysDebugMenu.Log( "load builtin \n ReqFile=" + filePath );
        ResourceRequest res = Resources.LoadAsync( filePath, req.objectType );
        while( !res.isDone )
        {
            time += Time.deltaTime;
            if( time >= _TIMEOUT_COUNT )
            {
                req.error = sysError.Code.RESOURCES_TIMEOUT;
                break;
            }
            yield return null;
        }
        if( res.asset == null )
        {
            req.error = sysError.Code.RESOURCES_INVALIDLOAD;
            req.error.subText = filePath;
        }
        else
        {
            req.bytes = null;
            req.assetObject = res.asset;
            req.SetPhase( RequestInfo.Phase.END );
        }
    }

    /// <summary>
    /// ロード中のファイルキャンセル.
    /// シーン遷移はできない（ロード完了待ってキャンセルし、キャンセルされてること）.
    /// </summary>
    public bool LoadCancel()
    {
        for( int i = 0; i < m_DownloadListRequests.Count; i++ )
        {
            m_DownloadListRequests[i].Cancel();
        }
        for( int i = 0; i < m_DownloadRequests.Count; i++ )
        {
            m_DownloadRequests[i].Cancel();
        }
        for( int i = 0; i < m_LoadRequests.Count; i++ )
        {
            m_LoadRequests[i].Cancel();
        }
        FileCheck();
        
        return m_DownloadListRequests.Count > 0 || m_DownloadRequests.Count > 0 || m_LoadRequests.Count > 0;
    }

    //------------------------------------------------------------------
    // ローディングリストに要求登録.
    //------------------------------------------------------------------
    public RequestInfo Load( int language, bool union, string filePath, LoadCallback callback, bool dontDestroyOnLoad )
    {
        // 言語対応された名前に変換.
        string keyName = GetLanguagePath( language, filePath );
        // キャッシュチェック.
        RequestInfo req = FindRequestInfo( keyName );
        if( req != null )
        {
            // 復活したとき過去のDestroyカウントをリセットする.
            if( dontDestroyOnLoad )
            {
                req.dontDestroyOnLoad = dontDestroyOnLoad;
            }

            req.refCount++;
            if( req.isComplete )
            {
                if( callback != null ) callback( req, req.error );
            }
            else
            {
                req.callback += callback;
            }
        }
        else
        {
            //------------------------------------------------------------------
            // メモリキャッシュ検証.
            req = GetBundleCache( keyName );
            if( req != null )
            {
                req.SetType( RequestInfo.Type.LOAD );
                req.SetState( RequestInfo.State.COMPLETE );
                req.unionFile         = union;
                req.dontDestroyOnLoad = dontDestroyOnLoad;
                req.downloadOnly      = false;
                req.keyName           = keyName;
                req.refCount          = 1;
                req.callback          = callback;
                req.isCancel          = false;
                req.isUnload          = false;
                req.isRetry           = false;
                m_LoadedRequests.Add( req.keyName, req );
                if( req.callback != null )
                {
                    req.callback( req, req.error );
                }
                return req;
            }
            else
            {
                //------------------------------------------------------------------
                // キャッシュが無ければ、新規リクエストを作成.
                req = new RequestInfo();
                req.SetType( RequestInfo.Type.LOAD );
                req.SetState( RequestInfo.State.WAIT );
                req.unionFile         = union;
                req.dontDestroyOnLoad = dontDestroyOnLoad;
                req.downloadOnly      = false;
                req.keyName           = keyName;
                req.refCount          = 1;
                req.callback         += callback;
                m_LoadRequests.Add( req );
            }
        }
        
        return req;
    }
    /// <summary>
    /// 共通ファイルをロード.
    /// </summary>
    public RequestInfo LoadCommon( int language, string filePath, LoadCallback callback, bool dontDestroyOnLoad )
    {
        return Load( language, true, filePath, callback, dontDestroyOnLoad );
    }
    /// <summary>
    /// 共通ファイルをロード（言語指定無し）.
    /// </summary>
    public RequestInfo LoadCommon( string filePath, LoadCallback callback, bool dontDestroyOnLoad )
    {
        return Load( sysLanguage.NONE, true, filePath, callback, dontDestroyOnLoad );
    }
    /// <summary>
    /// ファイルをロード.
    /// </summary>
    public RequestInfo Load( int language, string filePath, LoadCallback callback, bool dontDestroyOnLoad )
    {
        return Load( language, false, filePath, callback, dontDestroyOnLoad );
    }
    /// <summary>
    /// ファイルをロード（言語指定無し）.
    /// </summary>
    public RequestInfo Load( string filePath, LoadCallback callback, bool dontDestroyOnLoad )
    {
        return Load( sysLanguage.NONE, false, filePath, callback, dontDestroyOnLoad );
    }
    //------------------------------------------------------------------
    // パックロード.
    public RequestInfo LoadPack( int language, bool union, string filePath, string[] loadList, PackLoadCallback callback, bool dontDestroyOnLoad )
    {
        if( Path.GetExtension( filePath ) != ".pack" )
        {
            Debug.LogWarning( "not a pack file -> " + filePath );
            return null;
        }
        // 言語対応された名前に変換.
        string keyName = GetLanguagePath( language, filePath );
        // キャッシュチェック.
        RequestInfo req = FindRequestInfo( keyName );
        if( req != null )
        {
            // 復活したとき過去のDestroyカウントをリセットする.
            if( dontDestroyOnLoad )
            {
                req.dontDestroyOnLoad = dontDestroyOnLoad;
            }

            req.refCount++;
            if( req.isComplete )
            {
                req.SetType( RequestInfo.Type.LOAD_PACK );
                req.SetState( RequestInfo.State.WAIT );
                m_LoadedRequests.Remove( req.keyName );
                m_LoadRequests.Add( req );
            }
            if( loadList != null )
            {
                req.AddPackLoad( req.refCount, loadList, callback );
            }
        }
        else
        {
            //------------------------------------------------------------------
            // メモリキャッシュ検証.
            req = GetBundleCache( keyName );
            if( req != null )
            {
                req.SetType( RequestInfo.Type.LOAD_PACK );
                req.SetState( RequestInfo.State.WAIT );
                req.unionFile         = union;
                req.dontDestroyOnLoad = dontDestroyOnLoad;
                req.downloadOnly      = false;
                req.keyName           = keyName;
                req.refCount          = 1;
                req.isCancel          = false;
                req.isUnload          = false;
                req.isRetry           = false;

                if( loadList != null )
                {
                    req.AddPackLoad( req.refCount, loadList, callback );
                }

                m_LoadRequests.Add( req );
                return req;
            }
            else
            {
                //------------------------------------------------------------------
                // キャッシュが無ければ、新規リクエストを作成.
                req = new RequestInfo();
                req.SetType( RequestInfo.Type.LOAD_PACK );
                req.SetState( RequestInfo.State.WAIT );
                req.unionFile         = union;
                req.dontDestroyOnLoad = dontDestroyOnLoad;
                req.downloadOnly      = false;
                req.keyName           = keyName;
                req.refCount          = 1;
                
                if( loadList != null )
                {
                    req.AddPackLoad( req.refCount, loadList, callback );
                }
                m_LoadRequests.Add( req );
            }
        }
        return req;
    }
    public RequestInfo LoadCommonPack( int language, string filePath, string[] loadList, PackLoadCallback callback, bool dontDestroyOnLoad )
    {
        return LoadPack( language, true, filePath, loadList, callback, dontDestroyOnLoad );
    }
    public RequestInfo LoadCommonPack( string filePath, string[] loadList, PackLoadCallback callback = null, bool dontDestroyOnLoad = false )
    {
        return LoadPack( sysLanguage.NONE, true, filePath, loadList, callback, dontDestroyOnLoad );
    }
    public RequestInfo LoadPack( string filePath, string[] loadList, PackLoadCallback callback = null, bool dontDestroyOnLoad = false )
    {
        return LoadPack( sysLanguage.NONE, false, filePath, loadList, callback, dontDestroyOnLoad );
    }
    public RequestInfo LoadPack( int language, string filePath, string[] loadList, PackLoadCallback callback, bool dontDestroyOnLoad )
    {
        return LoadPack( language, false, filePath, loadList, callback, dontDestroyOnLoad );
    }
    //------------------------------------------------------------------
    // ビルトインロード.
    public RequestInfo LoadBuiltin( int language, bool union, string filePath, System.Type objectType, LoadCallback callback, bool dontDestroyOnLoad )
    {
        // 言語対応された名前に変換.
        string keyName = GetLanguagePath( language, filePath );
        // キャッシュチェック.
        RequestInfo req = FindRequestInfo( keyName );
        if( req != null )
        {
            // 復活したとき過去のDestroyカウントをリセットする.
            if( dontDestroyOnLoad )
            {
                req.dontDestroyOnLoad = dontDestroyOnLoad;
            }

            req.refCount++;
            if( req.isComplete )
            {
                if( callback != null ) callback( req, req.error );
            }
            else
            {
                req.callback += callback;
            }
        }
        else
        {
            //------------------------------------------------------------------
            // キャッシュが無ければ、新規リクエストを作成.
            req = new RequestInfo();
            req.SetType( RequestInfo.Type.LOAD_BUILTIN );
            req.SetState( RequestInfo.State.WAIT );
            req.unionFile         = union;
            req.dontDestroyOnLoad = dontDestroyOnLoad;
            req.downloadOnly      = false;
            req.keyName           = keyName;
            req.objectType        = objectType;
            req.refCount          = 1;
            req.callback         += callback;
            m_LoadRequests.Add( req );
        }
        return req;
    }
    /// <summary>
    /// ビルトインファイルをロード.
    /// </summary>
    public RequestInfo LoadBuiltin( int language, string filePath, System.Type objectType, LoadCallback callback, bool dontDestroyOnLoad )
    {
        return LoadBuiltin( language, false, filePath, objectType, callback, dontDestroyOnLoad );
    }
    /// <summary>
    /// 共通ビルトインファイルをロード.
    /// </summary>
    public RequestInfo LoadBuiltin( bool union, string filePath, System.Type objectType, LoadCallback callback, bool dontDestroyOnLoad )
    {
        return LoadBuiltin( -1, union, filePath, objectType, callback, dontDestroyOnLoad );
    }
    /// <summary>
    /// ビルトインファイルをロード（言語指定無し）.
    /// </summary>
    public RequestInfo LoadBuiltin( string filePath, System.Type objectType, LoadCallback callback, bool dontDestroyOnLoad )
    {
        return LoadBuiltin( -1, false, filePath, objectType, callback, dontDestroyOnLoad );
    }

    //------------------------------------------------------------------
    // 開放
    //------------------------------------------------------------------
    private void Delete( RequestInfo req, bool allObjects )
    {
        if( req != null )
        {
            req.pack = null;
            req.bytes = null;
            req.assetObject = null;
            if( req.assetBundle != null )
            {
                req.assetBundle.Unload( allObjects );
                req.assetBundle = null;
            }
            if( req.packLoads != null )
            {
                req.packLoads.Clear();
            }
        }
    }
    //------------------------------------------------------------------
    // ビルトインのアンロード
    public void Unload( string keyName, bool allObjects )
    {
        RequestInfo req = FindRequestInfo( keyName );
        if( req != null )
        {
            if( --req.refCount == 0 )
            {
                req.isUnload = true;
                if( req.isComplete )
                {
                    if( m_BundleCacheEnable )
                    {
                        AddBundleCache( req );
                    }
                    else
                    {
                        Delete( req, allObjects );
                    }
                    m_LoadedRequests.Remove( req.keyName );
                }
                else
                {
                    req.isCancel = true;
                }
            }
        }
    }
    
    //------------------------------------------------------------------
    // ビルトインの強制アンロード
    public void UnloadForce( string keyName, bool allObjects )
    {
        RequestInfo req = FindRequestInfo( keyName, false );
        if( req != null )
        {
            req.isUnload = true;
            if( req.isComplete )
            {
                Delete( req, allObjects );
                m_LoadedRequests.Remove( req.keyName );
            }
            else
            {
                req.isCancel = true;
            }
        }
        RemoveBundleCache( keyName );
    }

    /// <summary>
    /// 非同期処理.
    /// </summary>
    private IEnumerator ReadAsync( string path, int bufferSize, System.Action<byte[]> ret )
    {
        FileStream fs = new FileStream( path, FileMode.Open, FileAccess.Read );
        int fileSize = (int)fs.Length;
        byte[] buf = new byte[ fileSize ];
        int readSize = 0;
        int remain = fileSize;
        int bufPos = 0;
        if( bufferSize < 0 ) bufferSize = Mathf.Max( fileSize / 8, 512 * 1024 );
        while( remain > 0 )
        {
            readSize = fs.Read( buf, bufPos, Mathf.Min( bufferSize, remain ) );
            bufPos  += readSize;
            remain  -= readSize;
            yield return null;
        }
        fs.Close();
        ret( buf );
        yield break;
    }
    private IEnumerator ReadAsync( FileStream fs, long seekPos, int bufSize, int fixSize, System.Action<byte[]> ret )
    {
        if( seekPos + fixSize > fs.Length ) yield break;
        byte[] buf = new byte[ fixSize ];
        int readSize = 0;
        int remain = fixSize;
        int bufPos = 0;
        fs.Seek( seekPos, SeekOrigin.Begin );
        while( remain > 0 )
        {
            readSize = fs.Read( buf, bufPos, Mathf.Min( bufSize, remain ) );
            bufPos  += readSize;
            remain  -= readSize;
            yield return null;
        }
        ret( buf );
        yield break;
    }
    //----------------------------------------------------------
    // ローディング.スレッドで動かす
    //----------------------------------------------------------
    private void ThreadLoad( System.Object arg )
    {
    }

    //==============================================================================
	// パスキー設定

    public virtual sysCipher.SharedKey GetSharedKey()
    {
        Debug.LogError( "!!!!!! 個の呼び出しは無効です!!!!! " ) ;
        return null;
    }

    //==============================================================================
    // リクエスト要求検索.

    public RequestInfo FindRequestInfo( string keyName, bool all )
    {
        if( all )
        {
            foreach( RequestInfo req in m_DownloadRequests )
            {
                if( req.keyName == keyName ) return req;
            }
            foreach( RequestInfo req in m_LoadRequests )
            {
                if( req.keyName == keyName ) return req;
            }
        }
        RequestInfo res;
        if( m_LoadedRequests.TryGetValue( keyName, out res ) )
        {
            return res;
        }
        return null;
    }
    public RequestInfo FindRequestInfo( string keyName )
    {
        return FindRequestInfo( keyName, true );
    }

    //==============================================================================
    // オブジェクト取得

    private object LoadObjectFromCache( string objectName )
    {
        object obj;
        if( m_ObjectCache.TryGetValue( objectName, out obj ) )
        {
            return obj;
        }
        return null;
    }
    public UnityEngine.Object LoadObject( RequestInfo req, string objectName, System.Type type, bool cacheFlag )
    {
        if( req == null || req.isError )
        {
            sysDebugMenu.LogError( "ファイルが存在しません > " + ( req != null ? req.keyName : string.Empty ) + "@" + objectName );
            return null;
        }

        object objAtCache = LoadObjectFromCache( req.keyName + "@" + objectName );
        UnityEngine.Object obj = null;
        if( objAtCache != null )
        {
            obj = (UnityEngine.Object)objAtCache;
            if( obj != null ) return obj;
        }

        // 通常のアセットバンドルかビルトインをロードする
        // ビルトインのとき
        if( req.GetType() == RequestInfo.Type.LOAD_BUILTIN )
        {
            obj = req.assetObject;
        }
        else
        {
            // パックのときは、パックローダーを使用する
            if( req.GetType() == RequestInfo.Type.LOAD_PACK )
            {
                sysDebugMenu.LogWarning( "パックファイルは LoadPackObject を使用してください > " + objectName );
                return null;
            }
            // 拡張子を整形、ファイル名だけで登録されていた場合にはエラーを出す
            string ext = Path.GetExtension( objectName );
            if( string.IsNullOrEmpty( ext ) )
            {
                sysDebugMenu.LogWarning( "オブジェクト名には拡張子をつけてください > " + objectName );
                return null;
            }
            string oid = Path.GetFileNameWithoutExtension( objectName );
            if( req.assetBundle == null ) // ここにはならない想定
            {
                req.error = sysError.Code.RESOURCES_ASSETNOTFOUND;
                req.error.subText = req.keyName + "@" + objectName;
                sysDebugMenu.LogError( "アセットバンドルが存在しません > " + req.keyName + "@" + objectName );
                return null;
            }
            try
            {
                // ここで例外が発生しない場合でも、objがNULLも返せるはず
                obj = req.assetBundle.Load( oid, type );
            }
            catch
            {
                req.error = sysError.Code.RESOURCES_OBJECTNOTFOUND;
                req.error.subText = req.keyName + "@" + objectName;
                sysDebugMenu.LogError( "オブジェクトが存在しません > " + req.keyName + "@" + objectName );
                return null;
            }
        }
        // オブジェクトのキャッシュへの登録
        if( cacheFlag )
        {
            m_ObjectCache[req.keyName + "@" + objectName] = obj;
        }
        return obj;
    }
    public UnityEngine.Object LoadObject( int language, string filePath, string objectName, System.Type type, bool cacheFlag )
    {
        string keyName = GetLanguagePath( language, filePath );
        RequestInfo req = FindRequestInfo( keyName );
        if( req == null )
        {
            sysDebugMenu.LogError( "ファイルがロードされていません > " + filePath );
            return null;
        }
        return LoadObject( req, objectName, type, cacheFlag );
    }
    public UnityEngine.Object LoadObject( string filePath, string objectName, System.Type type, bool cacheFlag )
    {
        return LoadObject( sysLanguage.NONE, filePath, objectName, type, cacheFlag );
    }
    //==============================================================================
    // パックファイルからオブジェクト要求
    
    public PackObject LoadPackObject( RequestInfo req, string objectName, System.Type type, bool cacheFlag )
    {
        if( req == null || req.isError )
        {
            sysDebugMenu.LogError( "パックファイルが存在しません > " + ( req != null ? req.keyName : string.Empty ) + "@" + objectName );
            return null;
        }
        object objAtCache = LoadObjectFromCache( req.keyName + "@" + objectName );
        PackObject obj = null;
        if( objAtCache != null )
        {
            obj = (PackObject)objAtCache;
            if( obj != null ) return obj;
        }

        // 拡張子を整形、ファイル名だけで登録されていた場合にはエラーを出す
        if( req.GetType() == RequestInfo.Type.LOAD_PACK )
        {
            // パックのとき.
            string ext = Path.GetExtension( objectName );
            if( string.IsNullOrEmpty( ext ) )
            {
                sysDebugMenu.LogWarning( "パックオブジェクト名には拡張子をつけてください > " + objectName );
                return null;
            }
            string oid = Path.GetFileNameWithoutExtension( objectName );
            byte[] data = req.GetPackData( oid );
            if( data == null )
            {
                req.error = sysError.Code.RESOURCES_ASSETNOTFOUND;
                req.error.subText = req.keyName + "@" + objectName;
                sysDebugMenu.LogError( "パックデータが存在しません > " + req.keyName + "@" + objectName );
                return null;
            }
            
            obj = new PackObject( oid, data );

            // タイプ解析.
            if( type == typeof( Texture2D ) )
            {
                obj.texture = new Texture2D( 1, 1, TextureFormat.RGBA32, false );
                obj.texture.LoadImage( data );
            }
            else if( type == typeof( TextAsset ) || type == typeof( string ) )
            {
                StreamReader readStream = new StreamReader( new MemoryStream( data ), Encoding.UTF8 );
                obj.text = readStream.ReadToEnd();
                readStream.Close();
            }
        }
        else
        {
            // 特に何もしない、警告のみ.
            sysDebugMenu.LogWarning( "パックファイルじゃなければ LoadObject を使用してください > " + objectName );
            return null;
        }
        // オブジェクトのキャッシュへの登録
        if( cacheFlag )
        {
            m_ObjectCache.Add( req.keyName + "@" + objectName, obj );
        }
        return obj;
    }
    public PackObject LoadPackObject( int language, string filePath, string objectName, System.Type type, bool cacheFlag )
    {
        string keyName = GetLanguagePath( language, filePath );
        RequestInfo req = FindRequestInfo( keyName );
        if( req == null )
        {
            sysDebugMenu.LogError( "パックファイルがロードされていません > " + filePath );
            return null;
        }
        return LoadPackObject( req, objectName, type, cacheFlag );

    }
    public PackObject LoadPackObject( string filePath, string objectName, System.Type type, bool cacheFlag )
    {
        return LoadPackObject( sysLanguage.NONE, filePath, objectName, type, cacheFlag );
    }

    //==============================================================================
    // メモリキャッシュ

    /// <summary>
    /// キャッシュ追加
    /// </summary>
    protected void AddBundleCache( RequestInfo req )
    {
        if( req.dontDestroyOnLoad )
        {
            Delete( req, false );
            return;
        }
        
        if( !m_BundleCache.ContainsKey( req.keyName ) )
        {
            m_BundleCache.Add( req.keyName, req );
        }
        else
        {
            m_BundleCache[req.keyName] = req;
        }
    }
    /// <summary>
    /// キャッシュ削除
    /// </summary>
    public void RemoveBundleCache( string key )
    {
        // ロード済みならアンロード
        RequestInfo req = FindBundleCache( key );
        if( req != null )
        {
            Delete( req, false );
            m_BundleCache.Remove( req.keyName );
        }
    }
    protected RequestInfo FindBundleCache( string key )
    {
        RequestInfo req = null;
        if( m_BundleCache.TryGetValue( key, out req ) )
        {
            return req;
        }
        return null;
    }
    /// <summary>
    /// キャッシュ取得
    /// </summary>
    protected RequestInfo GetBundleCache( string key )
    {
        RequestInfo req = null;
        if( m_BundleCache.TryGetValue( key, out req ) )
        {
            m_BundleCache.Remove( key );
            return req;
        }
        return null;
    }
    /// <summary>
    /// キャッシュ破棄
    /// </summary>
    public void ClearBundleCache()
    {
        foreach( KeyValuePair<string, RequestInfo> item in m_BundleCache )
        {
            RequestInfo req = item.Value;
            req.pack = null;
            req.bytes = null;
            req.assetObject = null;
            if( req.assetBundle != null )
            {
                req.assetBundle.Unload( false );
                req.assetBundle = null;
            }
        }
        m_BundleCache.Clear();

        GC.Collect();
        m_MemSize = m_MemSizePeek = 0;
    }

    //==============================================================================
    // 派生クラス用の処理

    protected virtual void OnDownloadList_Begin( RequestInfo req )
    {
    }
    protected virtual void OnDownloadList_Main( RequestInfo req )
    {
    }
    protected virtual void OnDownloadList_End( RequestInfo req )
    {
    }
    protected virtual bool OnDownloading()
    {
        return true;
    }
    protected virtual void OnDownload_Begin( RequestInfo req )
    {
    }
    protected virtual void OnDownload_Main( RequestInfo req )
    {
    }
    protected virtual void OnDownload_End( RequestInfo req )
    {
    }
    protected virtual void OnLoad_Begin( RequestInfo req )
    {
    }
    protected virtual void OnLoad_Main( RequestInfo req )
    {
    }
    protected virtual void OnLoad_End( RequestInfo req )
    {
    }
    protected virtual void OnError_Begin( RequestInfo req )
    {
    }
    protected virtual void OnError_Main( RequestInfo req )
    {
    }
    protected virtual void OnError_End( RequestInfo req )
    {
    }
    protected virtual bool IsCheckFile( string filePath )
    {
        return true;
    }


    //==============================================================================
    // メンバ変数
    
    // ダウンロードリスト要求(パックファイル不可).
    private List<RequestInfo> m_DownloadListRequests  = new List<RequestInfo>();

    // ダウンロード要求(パックファイル不可).
    private List<RequestInfo> m_DownloadRequests  = new List<RequestInfo>();

    // ロード要求.
    private List<RequestInfo> m_LoadRequests = new List<RequestInfo>();

    // ロード済み要求リスト.
    // パックの可能性があるもの以外はシーン間でキャッシュする.
    private Dictionary<string, RequestInfo> m_LoadedRequests   = new Dictionary<string, RequestInfo>();

    // オブジェクトキャッシュ.
    private Dictionary<string, object>    m_ObjectCache       = new Dictionary<string, object>();


    //==============================================================================
    // プロパティ

    /// <summary>
    /// ダウンロード中のリクエスト.
    /// </summary>
    public RequestInfo[] downloadRequests
    {
        get { return m_DownloadRequests.ToArray(); }
    }
    /// <summary>
    /// ロード中のリクエスト.
    /// </summary>
    public RequestInfo[] loadRequests
    {
        get { return m_LoadRequests.ToArray(); }
    }
    /// <summary>
    /// ロード済みのリクエスト.
    /// </summary>
    public Dictionary<string, RequestInfo> loadedRequests
    {
        get { return m_LoadedRequests; }
    }
    /// <summary>
    /// オブジェクトキャッシュ.
    /// </summary>
    public Dictionary<string, object> objectCache
    {
        get { return m_ObjectCache; }
    }
    //==============================================================================
    // メモリキャッシュ

    // バンドルキャッシュ.
    private Dictionary<string, RequestInfo> m_BundleCache  = new Dictionary<string, RequestInfo>();

    // キャッシュ有効性.
    private bool m_BundleCacheEnable = true;

    // メモリ使用量.
    private int m_MemSize       = 0;
    private int m_MemSizePeek   = 0;

    /// <summary>
    /// バンドルキャッシュ.
    /// </summary>
    public Dictionary<string, RequestInfo> bundleCache
    {
        get { return m_BundleCache; }
    }
    /// <summary>
    /// 使用メモリ量.
    /// </summary>
    public int memSize
    {
        get { return m_MemSize; }
    }
    /// <summary>
    /// 使用メモリ量.
    /// </summary>
    public int memSizePeek
    {
        get { return m_MemSizePeek; }
    }

    //==============================================================================
    // ダウンロード用メンバ変数.
    private bool    m_DownloadPause = false;
    private int     m_DownloadCount = 0;
    private float   m_Progress      = 0.0f;

    /// <summary>
    /// ダウンロードカウント.
    /// </summary>
    public int downloadCount
    {
        get { return m_DownloadCount; }
    }
    /// <summary>
    /// ダウンロードプログレス.
    /// </summary>
    public float progress
    {
        get { return m_Progress; }
    }
}
