/*
 * A scene-persistent component holds debug switches set in the Inspector, reachable through the
 * static Instance once its Awake has run. Of its fields, this class itself reads only
 * ResetTutorialFlgs, which at Start clears the saved tutorial flags through OP13PlayerPrefs.
 */
using UnityEngine;

public class DebugOption : MonoBehaviour
{
    /// <summary>
    /// No member has the value 0, so an uninitialized TransformType field holds 0, which matches no
    /// name, while NULL (-1) is the named empty value.
    /// </summary>
    public enum TransformType
    {
        NULL = -1,
        HEAVY = 1,
        WALK = 2,
        GUARD = 3,
        HORN = 4,
        KUNGFU = 5,
        MONSTER = 6,
    };
    static private DebugOption _instance;
    static public DebugOption Instance
    {
        get
        {
            // Returns null until some DebugOption's Awake has run.
            return _instance;
        }
    }

	public bool UseTimeZoneSet = false;
	public GameSetting.TimeZone timeZone = GameSetting.TimeZone.NONE;
	public bool alwaysInvincible = false;
	public bool mute = false;
	public bool serverResponse_OK = false;
	public bool serverResponse_NeedVersionUp = false;
	public bool serverResponse_MaitainanceError = false;
    /// <summary>
    /// Read once, in Start, and the reset happens each time a DebugOption starts with this set.
    /// </summary>
    public bool ResetTutorialFlgs = false;
    public bool sholdStart_Tutorial1 = false;
    public bool sholdStart_Tutorial2 = false;
    public bool sholdStart_Tutorial3 = false;
    public bool DialogTutorial_1 = false;
	public bool DialogTutorial_2 = false;
	public bool DialogTutorial_3 = false;
	public bool DialogTutorial_4 = false;
	public bool DialogTutorial_5 = false;
	public bool DialogTutorial_6 = false;
	public bool DialogTutorial_7 = false;
	public bool DialogTutorial_8 = false;
	public bool DialogTutorial_9 = false;
	public bool DialogTutorial_10 = false;
	public bool DialogTutorial_11 = false;
	public bool DialogTutorial_12 = false;
	public bool DialogTutorial_13 = false;
	public bool DialogTutorial_14 = false;
	public bool DialogTutorial_15 = false;
	public bool DialogTutorial_16 = false;
	public bool DialogTutorial_17 = false;	
	public bool DialogTutorial_18 = false;
	public bool DialogTutorial_19 = false;
	public bool DialogTutorial_20 = false;
	public bool DialogTutorial_21 = false;
	public bool DialogTutorial_22 = false;
	public bool DialogTutorial_23 = false;
	public bool DialogTutorial_24 = false;
	public bool DialogTutorial_25 = false;
	public bool DialogTutorial_26 = false;
	public bool DialogTutorial_27 = false;
	public bool DialogTutorial_28 = false;
	public bool DialogTutorial_29 = false;
	public bool DialogTutorial_30 = false;
	public bool DialogTutorial_31 = false;
	public bool DialogTutorial_32 = false;
	public bool DialogTutorial_33 = false;
	public bool DialogTutorial_34 = false;
	public bool DialogTutorial_35 = false;

    public int stageNo = 0;
    public bool showGuest = false;
    public bool sholdStart_Tutorial4 = false;
    public bool notStart_Tutorial = false;
    public bool kill = false;
    public bool disableGuest = false;
    public bool pokapoka = false;
    public bool enableStopScroll = false;
    public bool enableColObject = false;
    public bool showChunkNumber = false;
    public bool releaseNightWorld = false;
    public bool noNewGainedTutorial = false;
    public bool noNewBestRecord = false;


	void Awake () {
		// The latest Awake wins: a second DebugOption waking later replaces the reference, and the
		// earlier one stays alive but can no longer be reached through Instance.
		_instance = this;

    	// Keeps the object across scene loads so that Instance stays valid after a scene change.
    	DontDestroyOnLoad(gameObject);
	}

    // Use this for initialization
	void Start () {
		if( ResetTutorialFlgs == true ){
			// Called once per DebugOption start, and OP13PlayerPrefs.Instance must already be
			// available at that point.
			OP13PlayerPrefs.Instance.ResetTutorialFlg();
		}
    }
	
    // Update is called once per frame
    void Update()
    {
        
    }
}
