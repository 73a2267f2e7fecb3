// Stand-in for iTween (MoveTo, ScaleTo, Hash, EaseType, isRunning). Plain: each call adds an iTween
// component that moves or scales its object in a straight line at "speed" units a second (or over
// "time" seconds, 1 by default) while isRunning, then sends "oncomplete" to the object and removes
// itself. The ease type is kept, not applied.
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		easeInQuad, easeOutQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic,
		easeInQuart, easeOutQuart, easeInOutQuart, easeInQuint, easeOutQuint, easeInOutQuint,
		easeInSine, easeOutSine, easeInOutSine, easeInExpo, easeOutExpo, easeInOutExpo,
		easeInCirc, easeOutCirc, easeInOutCirc, linear, spring, easeInBounce, easeOutBounce,
		easeInOutBounce, easeInBack, easeOutBack, easeInOutBack, easeInElastic, easeOutElastic,
		easeInOutElastic, punch,
	}

	public bool isRunning = true;

	Hashtable m_Args;
	bool m_Scale;
	Vector3 m_From;
	Vector3 m_To;
	float m_Time;
	float m_Elapsed;

	public static Hashtable Hash(params object[] args)
	{
		var table = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			table[args[i]] = args[i + 1];
		}
		return table;
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		target.AddComponent<iTween>().Begin(false, args);
	}

	public static void ScaleTo(GameObject target, Hashtable args)
	{
		target.AddComponent<iTween>().Begin(true, args);
	}

	bool IsLocal
	{
		get { return m_Args.ContainsKey("islocal") && (bool)m_Args["islocal"]; }
	}

	Vector3 Current
	{
		get { return m_Scale ? transform.localScale : (IsLocal ? transform.localPosition : transform.position); }
		set
		{
			if (m_Scale) transform.localScale = value;
			else if (IsLocal) transform.localPosition = value;
			else transform.position = value;
		}
	}

	void Begin(bool scale, Hashtable args)
	{
		m_Args = args;
		m_Scale = scale;
		m_From = Current;
		m_To = (Vector3)args[scale ? "scale" : "position"];
		float speed = args.ContainsKey("speed") ? System.Convert.ToSingle(args["speed"]) : 0f;
		if (speed > 0f)
		{
			m_Time = Vector3.Distance(m_From, m_To) / speed;
		}
		else
		{
			m_Time = args.ContainsKey("time") ? System.Convert.ToSingle(args["time"]) : 1f;
		}
	}

	void Update()
	{
		if (!isRunning || m_Args == null)
		{
			return;
		}
		m_Elapsed += Time.deltaTime;
		if (m_Elapsed < m_Time)
		{
			Current = Vector3.Lerp(m_From, m_To, m_Elapsed / m_Time);
			return;
		}
		Current = m_To;
		object oncomplete = m_Args["oncomplete"];
		m_Args = null;
		Destroy(this);
		if (oncomplete != null)
		{
			gameObject.SendMessage((string)oncomplete);
		}
	}
}
