/*
 * Wraps the player's PlayMaker state machine as a scene-wide singleton. State queries compare the
 * active state name with fixed strings: some test for a substring, others for an exact name.
 * Outgoing events are filtered so that, once the machine sits in the "Goal" state, only a short
 * list of events is forwarded. Awake caches the component and registers the instance, so queries
 * and events work only after Awake has run.
 */
using UnityEngine;

public class PlayerFSM : BaseFSM {
	
	protected static PlayerFSM mInstance;
	protected PlayMakerFSM mCachedFSM;
	
	private void Awake() {
		// Each Awake overwrites the static, so with several instances the last one to wake is the
		// one Instance returns.
		mInstance = this;
		mCachedFSM = FsmComponent;
	}
	
	///////////////////////////////////////////////////////////////////////
	// Accessor
	///////////////////////////////////////////////////////////////////////
	public static PlayerFSM Instance {
		get { return mInstance; }
	}
	/// <summary>
	/// Substring match: IsState("Jump") is true for "Jump_Start", "Jump_Falling" and every other
	/// state name containing "Jump".
	/// </summary>
	public bool IsState(string stateName) {
		return mCachedFSM.ActiveStateName.Contains(stateName);
	}
	public bool IsReady {
		get { return mCachedFSM.ActiveStateName.Contains("Ready"); }
	}
	public bool IsHovering{ 
		get { return mCachedFSM.ActiveStateName.Contains("Hovering"); }
	}
	/// <summary>
	/// Substring match, so this is true in every state whose name contains "Jump", including
	/// Jump_Falling, Jump_Stay and Jump_Second.
	/// </summary>
	public bool IsJumping{
		get { return mCachedFSM.ActiveStateName.Contains("Jump"); }
	}
	public bool IsJumpFalling{
		get { return mCachedFSM.ActiveStateName.Equals("Jump_Falling"); }
	}
	public bool IsDie{
		get { return mCachedFSM.ActiveStateName.Equals("Die"); }
	}
	public bool IsFallDown{
		get { return mCachedFSM.ActiveStateName.Equals("Falldown"); }
	}
	public bool IsJumpStay{
		get { return mCachedFSM.ActiveStateName.Equals("Jump_Stay"); }
	}
	public bool IsFirstDash{
		get { return mCachedFSM.ActiveStateName.Equals("FirstDash"); }
	}
	public bool IsJumpUnstay{
		get { return mCachedFSM.ActiveStateName.Equals("Jump_Unstay"); }
	}
	public bool IsJumpSliding{
		get { return mCachedFSM.ActiveStateName.Equals("Jump_Sliding"); }
	}
	public bool IsCheckIsNormal{
		get { return mCachedFSM.ActiveStateName.Equals("CheckIsNormal"); }
	}
	public bool IsRun{
		get { return mCachedFSM.ActiveStateName.Equals("Run"); }
	}
	public bool IsResetTransform{
		get { return mCachedFSM.ActiveStateName.Equals("ResetTransform"); }
	}
	public bool IsTransform{
		get { return mCachedFSM.ActiveStateName.Equals("Transform"); }
	}
	public bool IsBound{
		get { return mCachedFSM.ActiveStateName.Equals("Bound"); }
	}
	public bool IsPoka{
		get { return mCachedFSM.ActiveStateName.Equals("Poka"); }
	}
	public bool IsDamaged{
		get { return mCachedFSM.ActiveStateName.Equals("Damaged"); }
	}
	public bool IsJumpSecond{
		get { return ActiveStateName.Equals("Jump_Second"); }
	}
	public bool IsJumpThird{
		get { return mCachedFSM.ActiveStateName.Equals("Jump_Third"); }
	}
	public bool IsJumpAdditional{
		get { return mCachedFSM.ActiveStateName.Equals("Jump_Additional"); }
	}
	public bool IsJumpStart{
		get { return mCachedFSM.ActiveStateName.Equals("Jump_Start"); }
	}
	public bool IsGoal{
		get { return mCachedFSM.ActiveStateName.Equals("Goal"); }
	}
	public bool IsResetTransformAtGoal{
		get { return mCachedFSM.ActiveStateName.Equals("ResetTransformAtGoal"); }
	}
	
	/////////////////////////////////////////////////////////////////////// 
	// Control
	///////////////////////////////////////////////////////////////////////
	public void SendFsmResetTransformEvent() {
		// Goes through the overridden SendFsmEvent below, so it is dropped while the machine is in
		// Goal.
		SendFsmEvent("DO_RESET_TRANSFORM");
	}
	
	public override void SendFsmEvent(string eventName) {
		// In Goal, any event outside IsAfterGoalEvent's four names is discarded without reaching
		// the machine; for example "FINISHED_SLIDING" is ignored there while "DO_GOAL" passes.
		if (IsGoal && !IsAfterGoalEvent(eventName)) {
			return;
		}
		base.SendFsmEvent(eventName);
	}
	
	private bool IsAfterGoalEvent(string eventName) {
		bool ret = eventName.Equals("DO_GOAL") ||
			eventName.Equals("IS_NORMAL") ||
			eventName.Equals("IS_NOT_NORMAL") ||
			eventName.Equals("FINISHED_TRANSFORM_EFFECT");
		return ret;
	}
}
