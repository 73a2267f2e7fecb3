using UnityEngine;

public static class GameObjectChildExtension
{
	/// <summary>
	/// The first descendant with this name, depth first in child order (inactive ones included), or
	/// null.
	/// </summary>
	public static GameObject FindChild(this GameObject gameObject, string name)
	{
		foreach(Transform child in gameObject.transform)
		{
			if(child.name == name)
			{
				return child.gameObject;
			}
			GameObject found = child.gameObject.FindChild(name);
			if(found != null)
			{
				return found;
			}
		}
		return null;
	}

	/// <summary>
	/// The transform of FindChild(name), or null.
	/// </summary>
	public static Transform FindTransform(this GameObject gameObject, string name)
	{
		GameObject found = gameObject.FindChild(name);
		return (found != null) ? found.transform : null;
	}
}
