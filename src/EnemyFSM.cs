/*
 * Wraps a BaseFSM for enemies. Three properties test the active state's name, and three read or
 * write named FSM bools that the enemy AI uses as once-per-state guards.
 */
using UnityEngine;

public class EnemyFSM : BaseFSM {
	
	public bool IsAttack {
		get {
			return ActiveStateName.Equals("Attack");
		}
	}
		
	public bool IsDamaged {
		get {
			return ActiveStateName.Equals("Damaged");
		}
	}
	
	public bool IsStand {
		get {
			return ActiveStateName.Equals("Stand");
		}
	}
	
	public bool IsAlive {
		get {
			return !IsDamaged;
		}
	}
	
	public bool Attacked {
		get {return GetFsmBool("Attacked");}
		set {SetFsmBool("Attacked", value);}
	}
	
	public bool Standed {
		get {return GetFsmBool("Standed");}
		set {SetFsmBool("Standed", value);}
	}
	
	public bool Damaged {
		get {return GetFsmBool("Damaged");}
		set {SetFsmBool("Damaged", value);}
	}
}
