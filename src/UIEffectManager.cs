using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// The full-screen UI effects of the game scene. Each effect is a child of this object named Start,
/// Clear, Transform or Whiteout; starting one shows the child and plays its Animation, if it has
/// them. The start and clear effects run for the given seconds, then hide and call back: that
/// callback is what moves the game from start to play and from clear to result.
/// </summary>
public class UIEffectManager : MonoBehaviour
{
	private static UIEffectManager m_Instance;

	public static UIEffectManager Instance
	{
		get { return m_Instance; }
	}

	void Awake()
	{
		m_Instance = this;
	}

	public void Start_StartAnimation(float time, Action callback)
	{
		StartCoroutine(PlayAndCallback("Start", time, callback));
	}

	public void Start_ClearAnimation(float time, Action callback)
	{
		StartCoroutine(PlayAndCallback("Clear", time, callback));
	}

	public void Start_TransformAnimation()
	{
		Play("Transform");
	}

	public void Start_WhiteoutAnimation()
	{
		Play("Whiteout");
	}

	private IEnumerator PlayAndCallback(string effectName, float time, Action callback)
	{
		GameObject effect = Play(effectName);
		yield return new WaitForSeconds(time);
		if (effect != null)
		{
			effect.SetActive(false);
		}
		if (callback != null)
		{
			callback();
		}
	}

	private GameObject Play(string effectName)
	{
		Transform child = transform.Find(effectName);
		if (child == null)
		{
			return null;
		}
		child.gameObject.SetActive(true);
		Animation animation = child.GetComponent<Animation>();
		if (animation != null)
		{
			animation.Play();
		}
		return child.gameObject;
	}
}
