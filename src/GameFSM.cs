/**
 * ゲーム用FSM
 */
using UnityEngine;

public class GameFSM : BaseFSM {
	private static GameFSM	_instance;

	/// <summary>
	/// Returns the GameFSM stored by the latest Awake, and null before one has run.
	/// </summary>
	public static GameFSM	InstanceTMp{
		get{
			return	_instance;
		}
	}//InstanceTMp

	/// <summary>
	/// Uses an exact, case-sensitive match on BaseFSM's active state name; the other Is properties
	/// below work the same way with their own state names.
	/// </summary>
	public		bool	IsPlay{
		get{
			return	ActiveStateName.Equals( "Play"	);
		}
	}//IsPlay

	public		bool	IsGameClear{
		get{
			return	ActiveStateName.Equals( "GameClear"	);
		}
	}//IsGameClear

	public		bool	IsTransformHorn{
		get{
			return	ActiveStateName.Equals( "TransformHorn"	);
		}
	}//IsTransformHorn

	public		bool	IsTransformKungfu{
		get{
			return	ActiveStateName.Equals( "TransformKungfu"	);
		}
	}//IsTransformKungfu

	public		bool	IsReady{
		get{
			return	ActiveStateName.Equals( "Ready"	);
		}
	}//IsReady

	void Awake() {
		_instance	= this;
	}//Awake

	void Start () {

	}//Start
	
	void Update () {
		
	}//Update
}
