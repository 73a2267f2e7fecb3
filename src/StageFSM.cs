/*
 * Registers this state machine as the scene singleton in Awake so other code can reach it through
 * Instance.
 */
using UnityEngine;

public class StageFSM : BaseFSM {
	
	protected static StageFSM mInstance;
	
	private void Awake() {
		mInstance = this;
	}
	
	///////////////////////////////////////////////////////////////////////
	// Accessor
	///////////////////////////////////////////////////////////////////////
	public static StageFSM Instance {
		get { return mInstance; }
	}
}
