using System.Collections.Generic;
using UnityEngine;

// Pools effect objects by type: an idle (inactive) one is reused, else a new one is made.
public class EffectManager
{
	private static EffectManager _instance = null;

	public static EffectManager Instance
	{
		get
		{
			if (_instance == null)
				_instance = new EffectManager();
			return _instance;
		}
	}

	private Dictionary<EFFECT_TYPE, List<GameObject>>	_dicEffect	= new Dictionary<EFFECT_TYPE, List<GameObject>>();

	// an idle effect of that type (else a new one of the prefab), under parent
	public GameObject GetEmptyEffect(Transform parent, EFFECT_TYPE type, GameObject goPrefab)
	{
		List<GameObject> lst;
		if (_dicEffect.TryGetValue(type, out lst) == false)
		{
			lst = new List<GameObject>();
			_dicEffect.Add(type, lst);
		}
		lst.RemoveAll(x => x == null);

		GameObject go = lst.Find(x => x.activeSelf == false);
		if (go == null)
		{
			if (goPrefab == null)
				return null;
			go = ResourceManager.Instantiate(goPrefab, parent.gameObject);
			lst.Add(go);
		}
		else
		{
			go.transform.parent = parent;
		}

		go.transform.localPosition = Vector3.zero;
		return go;
	}
}
