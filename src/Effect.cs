/*
 * Finds an Animation on this object, or else on a child, and plays every state forward at speed 1
 * or backward at speed -10; both play calls do nothing when no Animation was found.
 */
using UnityEngine;

public class Effect : MonoBehaviour {
	private Animation mAnimation;
	
	private void Awake() {
		mAnimation = GetComponent<Animation>();
		if( mAnimation == null ) {
			GameObject child = gameObject.FindChild<Animation>();
			if( child != null ) {
				mAnimation = child.GetComponent<Animation>();
			}
		}
	}

	public void PlayAnimation() {
		if(mAnimation == null) return;
		foreach(AnimationState state in mAnimation) {
           	state.speed = 1.0f;
		}
		mAnimation.Play();
	}

	public void PlayReverseAnimation() {
		if(mAnimation == null) return;
		foreach(AnimationState state in mAnimation) {
           	state.speed = -10.0f;
		}
		mAnimation.Play();
	}

	
	private void Start () {
	}
	
	
	private void Update () {
	}
}
