/*
 * Shows an enemy's health as a slider that follows the enemy on screen. Once the enemy is null or
 * in state NONE, the bar disables itself and passes its transform to util.MoveToAndromeda.
 * Position updates every frame, but the fill changes only when SetSlider is called.
 */
using UnityEngine;

public class UI_HpBar : MonoBehaviour
{
    Transform _tr;
    UISlider _sld;
    Enemy _enemy;
    bool _bindComponent;

    public static UI_HpBar Create(GameObject goParent)
    {
        var path = "Prefab/UI/UI_HpBar";
        var go = ResourceManager.Instantiate(path, goParent);
        var unit = go.AddComponent<UI_HpBar>();
        unit._tr = go.transform;
        return unit;
    }

    void BindComponent()
    {
        _sld = util.GetComponent<UISlider>(gameObject, null);
    }

    public void Initialize(Enemy enemy)
    {
        if (!_bindComponent)
        {
            BindComponent();
            _bindComponent = true;
        }

        _enemy = enemy;
        if (_enemy == null)
        {
            SetDisable();
        }
        else
        {
            enabled = true;
            SetSlider();
            // Placed at once so the bar is in the right spot before the first Update.
            _tr.position = gameutil.GameToUIPos( _enemy._tr.position );
        }
    }

    private void Update()
    {
        if (_enemy == null || _enemy._state == Enemy.STATE.NONE)
        {
            SetDisable();
            return;
        }

        _tr.position = gameutil.GameToUIPos(_enemy._tr.position);
    }

    public void SetSlider()
    {
        // Current over max health, computed in double and then narrowed to float; 30 of 120 gives
        // 0.25.
        _sld.value = (float)(_enemy._hp / _enemy._maxHp);
    }

    void SetDisable()
    {
        enabled = false;
        util.MoveToAndromeda(_tr);
    }
}
