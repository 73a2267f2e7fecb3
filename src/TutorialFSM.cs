using UnityEngine;

/// <summary>
/// Holds the tutorial FSM (on the TutorialManager prefab); the last one to wake becomes the
/// instance. TutorialNum is the number of the tutorial whose dialog TutorialDialog shows
/// (its texts are "Panel_Tutorial" + two digits).
/// </summary>
public class TutorialFSM : BaseFSM {

	private static TutorialFSM m_Instance;

	private int m_TutorialNum = 1;

	public static TutorialFSM Instance {
		get { return m_Instance; }
	}

	public int TutorialNum {
		get { return m_TutorialNum; }
		set { m_TutorialNum = value; }
	}

	private void Awake() {
		m_Instance = this;
	}

	/// <summary>
	/// Sent when the player closes a tutorial dialog with NEXT.
	/// </summary>
	public void SendDoNextFsmEvent() {
		SendFsmEvent("DO_NEXT");
	}
}
