using UnityEngine;

// appGameContinueView opens this namespace ("using OP13;"); every other caller names OP13Util
// without it, so the class itself stays in the global namespace.
namespace OP13
{
}

/// <summary>
/// Helpers shared by the views and the game scene.
/// </summary>
public static class OP13Util
{
	/// <summary>
	/// Copies a UI prefab (or a UI object) and hands back the copy; the caller parents it. Null
	/// when there is nothing to copy.
	/// </summary>
	public static GameObject InstantiateUIObject(Object original)
	{
		if (original == null)
		{
			return null;
		}
		return Object.Instantiate(original) as GameObject;
	}

	/// <summary>
	/// Shuffles the array in place and returns it.
	/// </summary>
	public static T[] Shuffle<T>(T[] array)
	{
		for (int i = array.Length - 1; i > 0; i--)
		{
			int j = Random.Range(0, i + 1);
			T tmp = array[i];
			array[i] = array[j];
			array[j] = tmp;
		}
		return array;
	}

	/// <summary>
	/// Gives the gimmick a gimmick dummy has placed its gimmick components (see AddGimmickComponent).
	/// A dummy that has placed nothing is left alone.
	/// </summary>
	public static void AddDummyComponent(appDummy dummy)
	{
		if (dummy.CreatedObject != null)
		{
			AddGimmickComponent(dummy.CreatedObject);
		}
	}

	/// <summary>
	/// Adds the gimmick behaviour a block's gimmick needs, told by its root name (GameDefines
	/// GIMMICK_*_ROOT_GO_NAME): the bound root itself gets GimmickBound; under a drop, ball or area
	/// root the parts named col_drop, col_ball, col_ball_switch and col_gimmick_area get GimmickDrop,
	/// GimmickBall, GimmickBallSwitch and GimmickArea. A part that has its component already keeps it.
	/// </summary>
	public static void AddGimmickComponent(GameObject go)
	{
		if (go.IsGimmickBoundRoot())
		{
			AddComponentOnce<GimmickBound>(go);
			return;
		}
		if (!go.IsGimmickDropRoot() && !go.IsGimmickBallRoot() && !go.IsGimmickAreaRoot())
		{
			return;
		}
		foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
		{
			GameObject part = t.gameObject;
			if (go.IsGimmickDropRoot() && part.IsGimmickDrop())
			{
				AddComponentOnce<GimmickDrop>(part);
			}
			else if (go.IsGimmickBallRoot() && part.IsGimmickBall())
			{
				AddComponentOnce<GimmickBall>(part);
			}
			else if (go.IsGimmickBallRoot() && part.IsGimmickBallSwitch())
			{
				AddComponentOnce<GimmickBallSwitch>(part);
			}
			else if (go.IsGimmickAreaRoot() && part.IsGimmickArea())
			{
				AddComponentOnce<GimmickArea>(part);
			}
		}
	}

	private static void AddComponentOnce<T>(GameObject go) where T : Component
	{
		if (go.GetComponent<T>() == null)
		{
			go.AddComponent<T>();
		}
	}

	/// <summary>
	/// Plain distance from the transform to the player; with no player, the largest float.
	/// </summary>
	public static float DiffPlayerPosition(Transform transform)
	{
		if (Player.Instance == null)
		{
			return float.MaxValue;
		}
		return Vector3.Distance(transform.position, Player.Instance.transform.position);
	}

	/// <summary>
	/// Free run only: sets the "stage" value to the stage played in the given chapter, the
	/// free-run area's stages in turn (chapter 0 is the first, and after the last they start over).
	/// </summary>
	public static void FreeRun_NextChapterSetup(int chapter)
	{
		string areaId = Common.Instance.valueList.GetFieldString("area");
		if (string.IsNullOrEmpty(areaId) || !areaId.Contains("free"))
		{
			return;
		}
		appStageParam.AreaData area = appStageParam.GetFreeRunData(areaId);
		if (area == null || area.GetStageNum() == 0)
		{
			return;
		}
		appStageParam.StageData stage = area.GetStageData(chapter % area.GetStageNum());
		if (stage != null)
		{
			Common.Instance.valueList.SetField("stage", stage.GetId());
		}
	}

	/// <summary>
	/// The fonts of the labels under root matter only to how they are drawn; nothing is drawn
	/// here, so there is nothing to reset.
	/// </summary>
	public static void ResetUsedFont(GameObject root)
	{
	}
}
