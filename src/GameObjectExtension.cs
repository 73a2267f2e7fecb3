/*
 * Helpers for GameObjects cover exact-name tests against GameDefines constants, removing Unity's
 * "(Clone)" suffix, searching direct children by component type, and recursive activation. Broken
 * plays the break feedback and then deactivates part of the hierarchy, chosen by ancestor names.
 * The child searches look one level deep only and iterate the Transform in hierarchy order.
 */
using System.Linq;
using UnityEngine;


public static class GameObjectExtension
{
    // from http://forum.unity3d.com/threads/193118-Simplest-way-to-DeActivate-a-GameObject-and-all-its-children
    public static void SetActivateRecursively(this GameObject g, bool a)
    {
        // Sets the object first and then each descendant depth-first, so every object's own active
        // flag ends equal to a, not just the root's.
        g.SetActive(a);
        foreach (Transform t in g.transform)
        {
            SetActivateRecursively(t.gameObject, a);   
        }
    }

    public static bool IsGimmickArea(this GameObject gameObject)
    {
        return gameObject.name.Equals(GameDefines.GIMMICK_AREA_GO_NAME);
    }
    public static bool IsGimmickDrop(this GameObject gameObject)
    {
        return gameObject.name.Equals(GameDefines.GIMMICK_DROP_GO_NAME);
    }

    public static bool IsGimmickBallSwitch(this GameObject gameObject)
    {
        return gameObject.name.Equals(GameDefines.GIMMICK_BALL_SWITCH_GO_NAME);
    }

    public static bool IsGimmickBall(this GameObject gameObject)
    {
        return gameObject.name.Equals(GameDefines.GIMMICK_BALL_GO_NAME);
    }

    public static bool IsGimmickBoundRoot(this GameObject gameObject)
    {
        return gameObject.name.Equals(GameDefines.GIMMICK_BOUND_ROOT_GO_NAME);
    }

    public static bool IsGimmickDropRoot(this GameObject gameObject)
    {
        return gameObject.name.Equals(GameDefines.GIMMICK_DROP_ROOT_GO_NAME);
    }

    public static bool IsGimmickAreaRoot(this GameObject gameObject)
    {
        return gameObject.name.Equals(GameDefines.GIMMICK_AREA_ROOT_GO_NAME);
    }

    public static bool IsGimmickBallRoot(this GameObject gameObject)
    {
        return gameObject.name.Equals(GameDefines.GIMMICK_BALL_ROOT_GO_NAME);
    }

    public static bool IsCloned(this GameObject gameObject)
    {
        return gameObject.name.Contains("(Clone)");
    }

    public static string NakedName(this GameObject gameObject)
    {
        int index = gameObject.name.IndexOf("(Clone)");
        if (index < 0)
        {
            return gameObject.name;
        }
        // Cuts from the first "(Clone)" onward: "Enemy(Clone)" gives index 5 and returns "Enemy",
        // and "Enemy(Clone)(Clone)" also returns "Enemy".
        return gameObject.name.Remove(index);
    }

    public static GameObject FindChild<T>(this GameObject gameObject) where T : Component
    {
        // Only direct children are checked, never the object itself or its grandchildren; the
        // first match in hierarchy order wins, and null means none matched.
        foreach(Transform t in gameObject.transform)
        {
            if (t.GetComponent<T>() != null)
            {
                return t.gameObject;
            }
        }
        return null;
    }

    public static void Broken(this GameObject go) 	
	{
		// Needs a parent transform, and once the first test below fails the following checks read
		// the grandparent and great-grandparent names without null checks.
		AudioController.Play("se41");
		CameraController.Instance.Shake();

		Vector3 p = go.transform.position;
		if(Player.Instance != null){
			Vector3 pp = Player.Instance.transform.position;
			// The effect appears 80% of the way toward the player, so an object at (0,0,0) with
			// the player at (10,0,0) gives (8,0,0); without a player the effect stays at the
			// object.
			p = Vector3.Lerp(p, pp, 0.8f);
		}
		EffectManager.Instance.CreateBrokenEffect(p);

        // Order matters: a great-grandparent named "object" wins over every "gimmick" case, and
        // this first test is skipped when there are fewer than three ancestors.
        if (go.transform.parent.parent != null && go.transform.parent.parent.parent != null && go.transform.parent.parent.parent.name.Contains("object"))
        {
            go.transform.parent.parent.parent.gameObject.SetActive(false);
        }
        else if (go.transform.parent.name.Contains("gimmick"))
        {
            // When the parent is named "gimmick", the object's own children are deactivated while
            // the object itself stays active.
            foreach (Transform t in go.transform)
            {
                t.gameObject.SetActive(false);
            }
        }
        else if (go.transform.parent.parent.name.Contains("gimmick"))
        {
            // When the grandparent is named "gimmick", all children of the parent are deactivated,
            // including this object and its siblings.
            foreach (Transform t in go.transform.parent)
            {
                t.gameObject.SetActive(false);
            }
        }
        else if (go.transform.parent.parent.parent.name.Contains("gimmick"))
        {
            // When the great-grandparent is named "gimmick", every child of the grandparent is
            // deactivated, which covers the parent and its siblings.
            foreach (Transform t in go.transform.parent.parent)
            {
                t.gameObject.SetActive(false);
            }
        }else{
            // This call goes to the global Debug class, whose LogError does nothing, so an
            // unmatched hierarchy passes without any output.
            Debug.LogError("NOTHING GIMMICK:"+go.name);
        }
	}

    /// <summary>
    //　GameObject直下にある全てのコンポーネント
    /// </summary>
    public static System.Collections.Generic.List<T> FindChildren<T>(this GameObject gameObject) where T : Component
    {
        // Each direct child contributes at most its first T, and the list is empty, never null,
        // when no child matches.
        System.Collections.Generic.List<T> ret = new System.Collections.Generic.List<T>();
        foreach (Transform t in gameObject.transform)
        {
            T c = t.GetComponent<T>();
            if(c != null){
                ret.Add(c);
            }
        }
        return ret;
    }
    public static System.Collections.Generic.List<Transform> FindChildrenTransform<T>(this GameObject gameObject) where T : Component
    {
        // Selects children the same way as FindChildren but returns the matching children's
        // Transforms instead of the components.
        System.Collections.Generic.List<Transform> ret = new System.Collections.Generic.List<Transform>();
        foreach (Transform t in gameObject.transform)
        {
            if (t.GetComponent<T>() != null)
            {
                ret.Add(t);
            }
        }
        return ret;
    }
}
