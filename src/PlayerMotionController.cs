/*
 * Clears Animator bool parameters on the player's current animator. Each OnStart_ callback resets
 * the parameter named after its motion, and Reset clears a fixed set at once. OnEnd_Sliding
 * removes the sliding effect and notifies PlayerFSM. Every write goes through SetFalseToAnimator,
 * which reads Player.Instance.CurrentAnimator at call time.
 */
using UnityEngine;

public class PlayerMotionController : MonoBehaviour {

	// 静的プロパティ
	//-----------------------------------
	private static PlayerMotionController _instance = null;


	// プロパティ
	//-----------------------------------
	public static PlayerMotionController Instance {
		get {
			return _instance;
		}
	}

	
	// Unity
	//-----------------------------------
	public void Awake() {
		_instance = this ;
	}

	public void OnStart_Transform() {
		SetFalseToAnimator("Transform");
	}

	public void OnStart_Ready() {
		SetFalseToAnimator("Ready");
	}

	public void OnStart_Run() {
		SetFalseToAnimator("Run");
	}

	public void OnStart_SecondJump() {
		SetFalseToAnimator("SecondJump");
	}

	public void OnStart_Hovering() {
		SetFalseToAnimator("Hovering");
	}

	public void OnStart_Land() {
		SetFalseToAnimator("Land");
	}
	public void OnStart_Sliding() {
		SetFalseToAnimator("Sliding");
	}
	public void OnEnd_Sliding() {
		EffectManager.Instance.DestroyHornChopperSlidingEffect();
		// Sent through PlayerFSM's filter, so it is dropped while the player FSM is in Goal.
		PlayerFSM.Instance.SendFsmEvent("FINISHED_SLIDING");
	}
	public void OnStart_SlidingEnd() {
		SetFalseToAnimator("SlidingEnd");
	}

	public void OnStart_Falling() {
		SetFalseToAnimator("Falling");
	}

	public void OnStart_Jump() {
		SetFalseToAnimator("Jump");
	}

	public void OnStart_JumpLoop() {
		SetFalseToAnimator("JumpLoop");
	}
	
	public void OnStart_FirstDash() {
		SetFalseToAnimator("FirstDash");
	}
	
	public void OnStart_Damage() {
		// The parameter cleared here is "Damaged", not "Damage".
		SetFalseToAnimator("Damaged");
	}

	public void OnStart_Goal() {
		SetFalseToAnimator("Goal");
	}

	// キー管理
	//-----------------------------------
	public void Reset() {
		SetFalseToAnimator("Run");
		SetFalseToAnimator("Jump");
		SetFalseToAnimator("JumpLoop");
		SetFalseToAnimator("Land");

		// SecondJump, Ready, Goal and Transform are cleared only while the player is in the normal
		// form; Hovering, Sliding, SlidingEnd and Damaged are not cleared by Reset at all.
		if (Player.Instance.IsNormal) {
			SetFalseToAnimator("SecondJump");
			SetFalseToAnimator("Ready");
			SetFalseToAnimator("Goal");
			SetFalseToAnimator("Transform");
		}
		SetFalseToAnimator("Falling");
		SetFalseToAnimator("FirstDash");
	}
	public void SetFalseToAnimator(string key) {
		Animator animator = Player.Instance.CurrentAnimator;
		// With no current animator the call does nothing.
		if (animator != null) {
			animator.SetBool(key, false);
		}
	}
}
