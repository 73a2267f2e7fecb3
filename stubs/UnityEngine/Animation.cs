// Stand-in for Unity's engine: Animation / AnimationState / AnimationClip / Animator. Nothing is played or
// drawn; they keep their state, and a played clip reports finished after its length (simulated time).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public class AnimationClip : Object
	{
		public float length { get; set; } = 1;
	}

	// Its time runs with Time.time while enabled, times speed.
	[Serializable]
	public class AnimationState
	{
		float m_time, m_stamp, m_speed = 1;
		bool m_enabled;
		public AnimationClip clip { get; internal set; }
		public string name { get; internal set; }
		public WrapMode wrapMode { get; set; }
		public float length => clip.length;
		public bool enabled { get { Sync(); return m_enabled; } set { Sync(); m_enabled = value; } }
		public float speed { get { return m_speed; } set { Sync(); m_speed = value; } }
		public float time { get { Sync(); return m_time; } set { Sync(); m_time = value; } }
		void Sync()
		{
			if (m_enabled) m_time += (Time.time - m_stamp) * m_speed;
			m_stamp = Time.time;
		}
		internal bool Playing =>
			enabled && (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || wrapMode == WrapMode.ClampForever
				|| (m_speed >= 0 ? time < length : time > 0));
	}

	public class Animation : Behaviour, IEnumerable
	{
		readonly List<AnimationState> m_states = new List<AnimationState>();
		AnimationClip m_clip;
		// The art is not shipped: the default clip, and any clip asked for by name, exist and last 1 second.
		public AnimationClip clip { get => m_clip ??= new AnimationClip { name = "default" }; set => m_clip = value; }
		public bool playAutomatically { get; set; } = true;
		public WrapMode wrapMode { get; set; }

		public AnimationState this[string name]
		{
			get
			{
				AnimationState s = m_states.FirstOrDefault(x => x.name == name);
				if (s == null && name != null)
					m_states.Add(s = new AnimationState { clip = name == clip.name ? clip : new AnimationClip { name = name }, name = name, wrapMode = wrapMode });
				return s;
			}
		}
		public IEnumerator GetEnumerator() => m_states.ToArray().GetEnumerator();

		public bool isPlaying => m_states.Any(s => s.Playing);
		public bool IsPlaying(string name) => m_states.Any(s => s.name == name && s.Playing);
		public bool Play() => Play(clip.name);
		public bool Play(string name)
		{
			AnimationState s = this[name];
			foreach (AnimationState o in m_states) if (o != s) o.enabled = false;
			s.enabled = true;
			s.time = 0;
			return true;
		}
		public void CrossFade(string name, float fadeLength) => Play(name);
		public void Sample() { }
	}

	public struct AnimatorStateInfo
	{
		internal int m_nameHash;
		public bool IsName(string name) => Animator.StringToHash(name) == m_nameHash;
		public bool IsTag(string tag) => false;     // no controller, so no state tags
	}

	// Keeps the bools set and the state last asked for with Play.
	public class Animator : Behaviour
	{
		readonly Dictionary<string, bool> m_bools = new Dictionary<string, bool>();
		int m_stateHash;
		public float speed { get; set; } = 1;

		public static int StringToHash(string name)
		{
			unchecked
			{
				int h = (int)2166136261;
				foreach (char c in name) h = (h ^ c) * 16777619;
				return h;
			}
		}

		public void SetBool(string name, bool value) => m_bools[name] = value;
		public void Play(string stateName) => Play(StringToHash(stateName));
		public void Play(int stateNameHash) => m_stateHash = stateNameHash;
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo { m_nameHash = m_stateHash };
	}
}
