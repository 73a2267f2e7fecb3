/*
 * Caches the Enemy in Awake; Reset clears the three animator bools, or does nothing while that
 * Enemy has no animator.
 */
using UnityEngine;

public class EnemyMotionController : MonoBehaviour {
	
	private Enemy mEnemy;
	
	void Awake() {
		this.mEnemy = GetComponent<Enemy>();
	}
	
	public void Reset() {
		
		if(mEnemy.EnemyAnimator == null) {
			return;
		}
		
		mEnemy.EnemyAnimator.SetBool("Attack", false);
		mEnemy.EnemyAnimator.SetBool("Stand", false);
		mEnemy.EnemyAnimator.SetBool("Damaged", false);
	}
}
