/*
 * Lazily creates a new object carrying this component the first time Instance is read, and returns
 * that same component afterwards.
 */
using UnityEngine;

public class MonoSingleton : MonoBehaviour 
{
	private static MonoSingleton  _instance = null;

	public static MonoSingleton Instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = new GameObject();
				_instance = go.AddComponent<MonoSingleton>();
				go.name = _instance.name;
			}
			
			return _instance;
		}
	}
}
