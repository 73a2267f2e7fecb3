using UnityEngine;

public static class TransformChildrenExtension
{
	/// <summary>
	/// The direct children, copied, so the caller may destroy or move them while walking the array.
	/// </summary>
	public static Transform[] Children(this Transform transform)
	{
		Transform[] children = new Transform[transform.childCount];
		for(int i = 0; i < children.Length; i++)
		{
			children[i] = transform.GetChild(i);
		}
		return children;
	}
}
