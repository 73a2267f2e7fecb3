// Stand-in for CRI ADX2 / CRI Atom (CriAtom, CriAtomSource). Plain: cue sheets, category volumes and
// each source's cue and play status are kept, nothing sounds. A source plays until it is stopped.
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

	public void Play(string cueName)
	{
		this.cueName = cueName;
		status = Status.Playing;
	}

	public void Stop()
	{
		status = Status.Stop;
	}
}
