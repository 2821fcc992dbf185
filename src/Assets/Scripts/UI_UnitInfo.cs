/*
 * Draws a unit's overlay, made of a level label colored by level, a highlight marker and a range
 * sprite, at the unit's screen position. SetUnit binds a unit or null and refreshes. Refresh hides
 * the whole overlay when no unit is bound, and it must be called again whenever the unit moves or
 * changes level.
 */
using UnityEngine;

public class UI_UnitInfo : MonoBehaviour
{
    public Unit _unit { get; private set; }

    private class Comp
    {
        public GameObject _goHighlight;
        public UISprite _spRange;
        public UILabel _lblLevel;
    }
    private Comp _c = new Comp();

    public static UI_UnitInfo Create(GameObject goParent)
    {
        var path = "Prefab/UI/UI_UnitInfo";
        var go = ResourceManager.Instantiate(path, goParent);
        return go.AddComponent<UI_UnitInfo>();
    }

    void InitComponent()
    {
        _c._goHighlight = util.Find(gameObject, "highlight");
        _c._spRange = util.GetComponent<UISprite>(gameObject, "range");
        _c._lblLevel = util.GetComponent<UILabel>(gameObject, "ani");
    }

    /// <summary>
    /// Binds the child references. This must run before any other method, and Unit.Initialize calls
    /// it right after Create.
    /// </summary>
    public void Initialize()
    {
        InitComponent();
    }

    public void SetUnit(Unit unit)
    {
        _unit = unit;
        Refresh();
        // The range sprite starts hidden for every newly bound unit.
        ShowRange(false);
    }

    public void SetHighlight(bool flag)
    {
        _c._goHighlight.SetActive(flag);
    }

    public void Refresh()
    {
        gameObject.SetActive(_unit != null);
        if (_unit == null) return;

        transform.position = gameutil.GameToUIPos(_unit.transform.position);

        _c._lblLevel.text = _unit._level.ToString();
        _c._lblLevel.color = gameutil.GetLevelColor(_unit._level);

        // Locked units override the level color with a fixed color.
        if (_unit._isLock)
            _c._lblLevel.color = NGUIText.ParseColor32("FFA900FF", 0);
    }

    public bool IsShowRange()
    {
        return _c._spRange.gameObject.activeSelf;
    }

    /// <summary>
    /// With no unit bound, the range stays hidden whatever flag is.
    /// </summary>
    public void ShowRange(bool flag)
    {
        if (_unit == null)
        {
            _c._spRange.gameObject.SetActive(false);
            return;
        }
        _c._spRange.gameObject.SetActive(flag);
        if (flag == false)
            return;
        
    }
}
