using System;
using UnityEngine;

public static class MonoBehaviourExtensionMethods
{
	/// <summary>
	/// Runs action once, delay seconds from now. It is queued in Common.ExecuteLaterActionList, which
	/// the scene's ManagerBase runs each frame.
	/// </summary>
	public static void ExecuteLater(this MonoBehaviour behaviour, float delay, Action action)
	{
		Common.Instance.ExecuteLaterActionList.Add(new ExecuteLaterAction(action, Time.time, delay));
	}

	/// <summary>
	/// The same; delayed actions run whether the game is paused or not, so ignorePause changes
	/// nothing.
	/// </summary>
	public static void ExecuteLater(this MonoBehaviour behaviour, float delay, Action action, bool ignorePause)
	{
		ExecuteLater(behaviour, delay, action);
	}
}
