// Stand-in for CRI ADX2 / CRI Atom (CriAtom, CriAtomSource). Plain: cue sheets, category volumes and
// each source's cue and play status are kept, nothing sounds. A music cue (bgmNN) loops: its source
// plays until it is stopped; any other cue ends (PlayEnd) after the frame that follows its start.
using System.Collections.Generic;
using UnityEngine;

public class CriAtom : MonoBehaviour
{
	static readonly List<string[]> s_CueSheets = new List<string[]>();
	static readonly Dictionary<string, float> s_CategoryVolumes = new Dictionary<string, float>();

	// Each added cue sheet as { name, acb path, awb path }.
	public static IList<string[]> CueSheets { get { return s_CueSheets; } }

	public static void AddCueSheet(string name, string acbFile, string awbFile)
	{
		s_CueSheets.Add(new string[] { name, acbFile, awbFile });
	}

	public static void SetCategoryVolume(string name, float volume)
	{
		s_CategoryVolumes[name] = volume;
	}

	// 1 for a category never set.
	public static float GetCategoryVolume(string name)
	{
		float volume;
		return s_CategoryVolumes.TryGetValue(name, out volume) ? volume : 1f;
	}
}

public class CriAtomSource : MonoBehaviour
{
	public enum Status
	{
		Stop,
		Prep,
		Playing,
		PlayEnd,
		Error,
	}

	public string cueName = string.Empty;

	public Status status { get; private set; }

	int m_EndFrame;

	public void Play(string cueName)
	{
		this.cueName = cueName;
		status = Status.Playing;
		m_EndFrame = cueName != null && cueName.StartsWith("bgm") ? int.MaxValue : Time.frameCount + 1;
	}

	void Update()
	{
		if (status == Status.Playing && Time.frameCount > m_EndFrame) status = Status.PlayEnd;
	}

	public void Stop()
	{
		status = Status.Stop;
	}
}
