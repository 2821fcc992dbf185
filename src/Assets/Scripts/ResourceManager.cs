/*
 * Thin wrappers over Resources loading and GameObject instantiation, with optional parenting.
 */
using UnityEngine;

public static class ResourceManager
{
	public static T Load<T>(string path) where T:Object
	{
		return Resources.Load<T>(path);
	}

	public static Object Load(string path)
	{
		return Resources.Load(path);
	}

	public static GameObject Instantiate(GameObject goPrefab, GameObject goParent, int layer = -1)
	{
		GameObject go = null;
		// A null parent creates the copy at the scene root; otherwise it becomes a child of
		// goParent's transform.
		if(goParent == null)
		{
			go = GameObject.Instantiate(goPrefab);
		}
		else
		{
			go = GameObject.Instantiate(goPrefab, goParent.transform);
		}
		return go;
	}

	public static GameObject Instantiate(string path, GameObject goParent)
	{
		GameObject goPrefab = Load(path) as GameObject;
		return Instantiate(goPrefab, goParent);
	}
}
