/*
 * Holds a bounce projectile's target, damage and critical flag. Create loads the unit's projectile
 * prefab, scales it by Settings._prefabScale and attaches this component. Initialize takes the
 * damage and critical values from the caller instead of reading them from a unit.
 */
using UnityEngine;


public class ProjectileBounce : MonoBehaviour
{
	private GameScene _gameScene;
	public Enemy _target;
	public double _damage;
	public bool _isCritical;
	public Transform _tr;
	public GameObject _go;

	public static ProjectileBounce Create( int unitID, GameObject goParent)
	{
		string resPath = DataManager.Instance._dicUnitInfo[unitID].projectileResource;
        GameObject goLocal = ResourceManager.Instantiate(resPath, goParent);
        goLocal.transform.localScale = Vector3.one * Settings._prefabScale;
		ProjectileBounce bullet = goLocal.AddComponent<ProjectileBounce>();
		bullet._go = goLocal;
		bullet._tr = goLocal.transform;
		return bullet;
	}

	public void Initialize( GameScene gameScene, Enemy target, double damage, bool isCritical)
	{
		_gameScene = gameScene;
		_target = target;
		_damage = damage;
		_isCritical = isCritical;
	}
}
