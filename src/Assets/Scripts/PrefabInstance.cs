using System;
using UnityEngine;

// Makes one copy of a prefab (a resource path) under itself, once.
public class PrefabInstance : MonoBehaviour
{
	public string		_prefab;

	[NonSerialized]
	private GameObject	_instance;

	// made on first use even if Awake has not run yet (an inactive holder)
	public GameObject Instance
	{
		get
		{
			Initialize();
			return _instance;
		}
	}

	void Awake()
	{
		Initialize();
	}

	public void Initialize()
	{
		if (_instance != null)
			return;

		GameObject goPrefab = ResourceManager.Load(_prefab) as GameObject;
		if (goPrefab == null)
		{
			WTLog.LogError("PrefabInstance: no prefab " + _prefab + " for " + name);
			return;
		}
		_instance = ResourceManager.Instantiate(goPrefab, gameObject);
	}
}
