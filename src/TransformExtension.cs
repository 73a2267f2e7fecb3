/*
 * Shorthands replace one or all coordinates of a Transform's position by building a new Vector3,
 * because a struct returned by a property cannot be changed in place. The file also provides
 * tag-based reparenting and a scale reset.
 */
using UnityEngine;

public static class TransformExtension  
{
	public static void SetPositionX(this Transform transform, float x) 
	{ 
		// Works in world space, unlike the local-space setters below.
		transform.position = new Vector3(x, transform.position.y, transform.position.z); 
	} 

	public static void SetLocalPositionX(this Transform transform, float x) 
	{ 
		transform.localPosition = new Vector3(x, transform.localPosition.y, transform.localPosition.z); 
	}

    public static void SetLocalPositionY(this Transform transform, float y)
    {
        transform.localPosition = new Vector3(transform.localPosition.x, y, transform.localPosition.z);
    }
    public static void SetLocalPositionZ(this Transform transform, float z)
    {
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, z);
    }

    public static void SetLocalPosition(this Transform transform, float x, float y, float z)
    {
        transform.localPosition = new Vector3(x, y, z);
    }

    public static bool SetParentWithTag(this Transform transform, string tagName)
    {
        GameObject gameObject = GameObject.FindGameObjectWithTag(tagName);
        if (gameObject != null)
        {
            // Setting parent this way keeps the world position, so the local position and scale
            // are recomputed relative to the new parent.
            transform.parent = gameObject.transform;
            return true;
        }
        // Returns false and leaves the parent unchanged when no active object has the tag.
        return false;
    }

    public static void ResetLocalScale(this Transform transform)
    {
        transform.localScale = Vector3.one;
    }
}
