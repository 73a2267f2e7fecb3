using UnityEngine;

/// <summary>
/// Base of the FSM holders (GameFSM, PlayerFSM, EnemyFSM, StageFSM, ServerDialogFSM, TutorialFSM).
/// Each one sits on the same object as its PlayMakerFSM and reads or drives that machine.
/// </summary>
public class BaseFSM : MonoBehaviour {

	/// <summary>
	/// The PlayMakerFSM on this object, looked up on every use, so it is there from Awake on.
	/// </summary>
	public PlayMakerFSM FsmComponent {
		get {
			return GetComponent<PlayMakerFSM>();
		}
	}

	public string ActiveStateName {
		get {
			return FsmComponent.ActiveStateName;
		}
	}

	public virtual void SendFsmEvent(string eventName) {
		FsmComponent.SendEvent(eventName);
	}

	/// <summary>
	/// Bool variables of the machine; a name never set reads false.
	/// </summary>
	public bool GetFsmBool(string name) {
		return FsmComponent.FsmVariables.GetFsmBool(name).Value;
	}

	public void SetFsmBool(string name, bool value) {
		FsmComponent.FsmVariables.GetFsmBool(name).Value = value;
	}
}
