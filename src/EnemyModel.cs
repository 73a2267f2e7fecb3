/*
 * Holds an enemy prefab's settings: type, attack kind, attack sound name and long-attack object
 * type. It also switches the enemy's visible and physical parts on or off together. Start looks
 * for a child named col_attack, and SetActiveAttackCol toggles that child only if the lookup found
 * it.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemyModel : MonoBehaviour {
	
	public enum EnemyType {
		ENE_000_TENAGA_SHORT,
		ENE_001_HEBIROBO,
		ENE_002_ELIZABETH,
		ENE_003_SHOKUJINSHOKUBUTU,
		ENE_004_KABUTOMUSHI,
		ENE_005_HUMANDRILL_ZAKO,
		ENE_006_HEISHI_READER,
		ENE_007_SHIROKUMAROBO,
		ENE_008_CAROLAINE,
		ENE_009_HUMANDRILL_BOSS,
		ENE_010_HEISHI,
		ENE_011_TENEGA_JUMP,
		ENE_012_ZOMBIE_JUMP,
		ENE_013_SKYFISH,
		ENE_014_SKYSHARK,
	}
	
	public enum AttackType {
		SHORT,  /// 近接
		LONG,   /// 打ち上げる
		WIND,   /// 風
		JUMP,   /// ジャンプ(Transformの座標を直打ち？)
	}

	/// <summary>
	/// 敵の種類
	/// </summary>
	public EnemyModel.EnemyType enemyType;
	
	/// <summary>
	/// 攻撃属性
	/// </summary>
	public  EnemyModel.AttackType attackType;
	
	private bool active;
	public	SkinnedMeshRenderer renderer;
	
	
	public List<BoxCollider> boxColliderList;
	
	public AttackObject.AttackType m_LongAttackType = AttackObject.AttackType.NULL;
	
	private GameObject mAttackColGO;
	
	private Animator mAnimator;
	/// <summary>
	/// Fetched with GetComponent on first use and cached afterwards, so it works before Start; the
	/// Active setter relies on it.
	/// </summary>
	public Animator EneAnimator {
		get {
			if(mAnimator == null) {
				mAnimator = GetComponent<Animator>();
			}
			
			return mAnimator;
		}
	}
	
	public void SetActiveAttackCol(bool v) {
		if(mAttackColGO != null) {
			mAttackColGO.SetActive(v);
		}
	}
	
	public bool Active {
		get {
			return active;
		}
		
		// Enables or disables the renderer, the animator and every listed box collider together;
		// renderer and boxColliderList must be assigned first.
		set {
			
			active = value;
			renderer.enabled = value;
			EneAnimator.enabled = value;
			
			
			foreach(BoxCollider boxCol in boxColliderList) {
				boxCol.enabled = value;
			}
		}
	}
	
	public string attackSeName;
	
	
	void Start() {
		foreach(Transform child in transform) {
			if(child.name.Equals("col_attack")) {
				mAttackColGO = child.gameObject;
			}
		}
	}
}
