using UnityEngine;

/// <summary>GameObject helpers the app calls as extension methods (visible from every namespace).</summary>
public static class GameObjectExtensions
{
	/// <summary>The descendant of that name (children first, then deeper), or null.</summary>
	public static GameObject FindGameObject(this GameObject parent, string name)
	{
		foreach (Transform child in parent.transform)
		{
			if (child.name == name)
				return child.gameObject;
		}
		foreach (Transform child in parent.transform)
		{
			GameObject found = child.gameObject.FindGameObject(name);
			if (found != null)
				return found;
		}
		// Not there: a child the scene's art would hold (Transform.Find), or null.
		Transform part = parent.transform.Find(name);
		return part == null ? null : part.gameObject;
	}

	/// <summary>Puts the object under parent, keeping its local position, rotation and scale.</summary>
	public static void SetParent(this GameObject gameObject, GameObject parent)
	{
		gameObject.transform.SetParent(parent.transform, false);
	}
}
