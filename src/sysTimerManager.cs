/*
 * Keeps per-frame timing for the game and offers static conversions between DateTime and tick,
 * millisecond and second counts. Each Update pushes the configured frame rate into
 * Application.targetFrameRate, derives the frame duration from it, and publishes an unscaled delta
 * alongside a delta multiplied by a speed rate. The static properties read the singleton instance,
 * so that instance must exist. The conversion helpers count either from tick zero or from
 * UNIX_EPOCH; all of them work in UTC and return local time.
 */
using UnityEngine;
using System;

/// <summary>
/// システムタイムマネージャ
/// </summary>
[AddComponentMenu("Scripts/System/Timer/sysTimerManager")]
public class sysTimerManager : sysMonoSingleton<sysTimerManager> {

    #region // Field

    /// <summary> Unix時刻の基準となる時刻 </summary>
    private static DateTime UNIX_EPOCH = new DateTime( 1970, 1, 1, 0, 0, 0, 0 );

    /// <summary> 経過時間格納用変数 </summary>
    private float m_DeltaTimeSystem = 0.0f;
    /// <summary>
    /// Scaled by m_SpeedRate each frame, unlike m_DeltaTimeSystem, which keeps the raw value.
    /// </summary>
    private float m_DeltaTime = 0.0f;

    /// <summary> フレームごとの更新時間を固定するかどうか </summary>
    [SerializeField] private bool m_FixFrameRate;

    /// <summary> フレームレートを指定する </summary>
    [SerializeField] private int m_FrameRate = -1;

    /// <summary> 1フレームの時間 </summary>
    private float m_Fps = 1.0f/60.0f;

    /// <summary> Unityの時間の速さ </summary>
    [SerializeField] private float m_SpeedRate = 1;

    #endregion // Field






    #region // accessor

    /// <summary>
    /// FPSを取得
    /// </summary>
    public static int FrameRate {
        get { return instance.m_FrameRate; }
    }

    /// <summary>
    /// FPSを取得
    /// </summary>
    public static float Fps {
        // Seconds per frame, not frames per second; it stays 1/60 until a target frame rate other
        // than -1 is seen.
        get { return instance.m_Fps; }
    }

    /// <summary>
    /// 取得した時間を返す
    /// </summary>
    public static float DeltaTimeSystem {
        get { return instance.m_DeltaTimeSystem; }
    }

    /// <summary>
    /// 取得した時間を返す
    /// </summary>
    public static float DeltaTime {
        get { return instance.m_DeltaTime; }
    }

    /// <summary>
    /// Unityの時間の速さ
    /// </summary>
    public static float SpeedRate {
        get { return instance.m_SpeedRate; }
        // Takes effect on the next Update, which multiplies DeltaTime by it; DeltaTimeSystem is
        // unaffected.
        set { instance.m_SpeedRate = value; }
    }

    #endregion // accessor

    #region / MonoBehavior
    /// <summary>
    /// The guard makes base initialization run only once, however often this is called.
    /// </summary>
    public override void Initialize() { if ( isInitialized ) return;
        base.Initialize();
    }

    /// <summary>
    /// 更新
    /// </summary>
    private void Update() {
        // スリープへ時間を設定
	    if( Application.targetFrameRate != m_FrameRate ) {
		    // Written only when it differs, so a run-time change to m_FrameRate is applied on the
		    // next frame.
		    Application.targetFrameRate = m_FrameRate;
	    }

        // FPSを再設定
        if( Application.targetFrameRate != -1 ) {
            // With -1, meaning no target, the last computed frame time is kept; a target of 30
            // gives 1/30, about 0.0333 seconds.
            m_Fps = 1.0f / Application.targetFrameRate;
        }

        // フレーム更新を固定するかどうか
        if( !m_FixFrameRate ) {
            m_DeltaTimeSystem = m_DeltaTime = Time.deltaTime;
        }
        else {
            // Fixed mode ignores real elapsed time, so each frame advances by exactly m_Fps even
            // when the frame took longer.
            m_DeltaTimeSystem = m_DeltaTime = m_Fps;
        }

        // Example: Time.deltaTime of 0.02 with SpeedRate 0.5 gives DeltaTime 0.01 and
        // DeltaTimeSystem 0.02.
        m_DeltaTime *= m_SpeedRate;
    }

    #endregion // public

    #region // DateTime

    /// <summary>
    /// Tick値から時間を取得する
    /// </summary>
    public static DateTime GetTimeFromTick( long tick ) {
        // A DateTime built from ticks has unspecified kind, which ToLocalTime treats as UTC, so
        // the tick value is read as UTC time.
        return new DateTime( tick ).ToLocalTime();
    }

    /// <summary>
    /// ミリ秒後の時間を取得する
    /// </summary>
    public static DateTime GetTimeFromMilliSec( long msec ) {
        // Counting starts from tick zero, not from the Unix epoch; the result is converted from
        // UTC to local time.
        DateTime dt = new DateTime( 0 );

        dt = dt.AddMilliseconds( msec );
        return dt.ToLocalTime();
    }

    /// <summary>
    /// 秒後の時間を取得する
    /// </summary>
    public static DateTime GetTimeFromSec( long sec ) {
        DateTime dt = new DateTime( 0 );

        dt = dt.AddSeconds( sec );
        return dt.ToLocalTime();
    }

    /// <summary>
    /// Tick値から時間を取得する
    /// </summary>
    public static DateTime GetTimeFromUnixTick( long tick ) {
        // Unix ticks are 100-nanosecond units, so 10,000,000 means one second after UNIX_EPOCH in
        // UTC, returned as local time.
        return new DateTime( UNIX_EPOCH.Ticks + tick ).ToLocalTime();
    }

    /// <summary>
    /// Unixミリ秒後の時間を取得する
    /// </summary>
    public static DateTime GetTimeFromUnixMilliSec( long msec ) {
        // Same as GetTimeFromUnixSec but in milliseconds; 1500 gives one and a half seconds after
        // UNIX_EPOCH.
        DateTime dt = new DateTime( UNIX_EPOCH.Ticks );
        dt = dt.AddMilliseconds( msec );
        return dt.ToLocalTime();
    }

    /// <summary>
    /// Unix秒後の時間を取得する
    /// </summary>
    public static DateTime GetTimeFromUnixSec( long sec ) {
        DateTime dt = new DateTime( UNIX_EPOCH.Ticks );
        dt = dt.AddSeconds( sec );
        return dt.ToLocalTime();
    }

    /// <summary>
    /// 現在時刻をTick値で取得します
    /// </summary>
    public static long GetNowTick() {
        // DateTime.Now is local, and GetTick converts it to UTC before reading its ticks.
        return GetTick( DateTime.Now );
    }
	
    /// <summary>
    /// 現在時刻をミリ秒で取得します
    /// </summary>
    public static long GetNowMilliSec() {
        return GetMilliSec( DateTime.Now );
    }

    /// <summary>
    /// 現在時刻を秒で取得します
    /// </summary>
    public static long GetNowSec() {
        return GetSec( DateTime.Now );
    }
	
    /// <summary>
    /// 現在時刻をTick値で取得します
    /// </summary>
    public static long GetNowUnixTick() {
        return GetUnixTick( DateTime.Now );
    }
	
    /// <summary>
    /// 現在時刻をミリ秒で取得します
    /// </summary>
    public static long GetNowUnixMilliSec() {
        return GetUnixMilliSec( DateTime.Now );
    }

    /// <summary>
    /// 現在時刻を秒で取得します
    /// </summary>
    public static long GetNowUnixSec() {
        return GetUnixSec( DateTime.Now );
    }

    /// <summary>
    /// 時間をTick値で取得します
    /// </summary>
    public static long GetTick( DateTime targetTime ) {
        // Converts to UTC first; ToUniversalTime treats a value of unspecified kind as local, so
        // the result depends on the machine's time zone.
        targetTime = targetTime.ToUniversalTime();

        return targetTime.Ticks;
    }
    
    /// <summary>
    /// 時間をミリ秒で取得します
    /// </summary>
    public static long GetMilliSec( DateTime targetTime ) {
        targetTime = targetTime.ToUniversalTime();

        // TotalMilliseconds is ticks divided by 10,000, and the cast truncates toward zero, so
        // 25,000 ticks give 2.
        return ( long )( new TimeSpan( targetTime.Ticks ) ).TotalMilliseconds;
    }

    /// <summary>
    /// 時間を秒で取得します
    /// </summary>
    public static long GetSec( DateTime targetTime ) {
        targetTime = targetTime.ToUniversalTime();

        return ( long )( new TimeSpan( targetTime.Ticks ) ).TotalSeconds;
    }

    /// <summary>
    /// 時間をTick値で取得します
    /// </summary>
    public static long GetUnixTick( DateTime targetTime ) {
        targetTime = targetTime.ToUniversalTime();

        // Subtracting raw ticks gives 100-nanosecond units since UNIX_EPOCH, the inverse of
        // GetTimeFromUnixTick.
        return targetTime.Ticks - UNIX_EPOCH.Ticks;
    }
    
    /// <summary>
    /// 時間をミリ秒で取得します
    /// </summary>
    public static long GetUnixMilliSec( DateTime targetTime ) {
        targetTime = targetTime.ToUniversalTime();

        // DateTime subtraction ignores kind, so UTC minus the unspecified UNIX_EPOCH gives true
        // elapsed time; times before the epoch give negative values.
        return ( long )( targetTime - UNIX_EPOCH ).TotalMilliseconds;
    }

    /// <summary>
    /// 時間を秒で取得します
    /// </summary>
    public static long GetUnixSec( DateTime targetTime ) {
        targetTime = targetTime.ToUniversalTime();

        // The cast drops fractions, so GetTimeFromUnixSec(GetUnixSec(t)) returns t truncated to
        // whole seconds for times after the epoch.
        return ( long )( targetTime - UNIX_EPOCH ).TotalSeconds;
    }

    #endregion // DateTime
}
