/*
 * Moves a gold label from a start point to an end point along a curved path over SINKING_TIME
 * seconds, then disables it and hands its amount to _cb. Create builds the object from a prefab.
 * Initialize converts both world points to local space and enters SINKING. Update advances along
 * the curve each frame until the end.
 */
using UnityEngine;

public class UI_Gold : MonoBehaviour
{
    public enum STATE
    {
        NONE,
        DROP,
        WAIT,
        SINKING,
    }

    public UILabel _lbl;
    public Animation _ani;
    public STATE _state { get; private set; }
    public double _gold;

    Vector3 _from;
    Vector3 _to;
    Vector3 _bezierP1;
    float _elapsed;
    const float SINKING_TIME = 1;

    public Transform _tr;
    bool _bindComponent;
    public System.Action<double> _cb;

    public static UI_Gold Create(GameObject goParent)
    {
        var path = "Prefab/UI/UI_Gold";
        var go = ResourceManager.Instantiate(path, goParent);
        var unit = go.AddComponent<UI_Gold>();
        unit._tr = go.transform;
        return unit;
    }

    void BindComponent()
    {
        _ani    = util.GetComponent<Animation>(gameObject, "ani");
        _lbl    = util.GetComponent<UILabel>(gameObject, "ani/label");
    }

    public void Initialize(double gold, Vector3 from, Vector3 to)
    {
        if (!_bindComponent)
        {
            BindComponent();
            _bindComponent = true;
        }

        enabled = true;
        // Setting the world position and then reading localPosition converts each world point into
        // the parent's local space, which is the space Update moves in.
        _tr.position = to;
        _to = _tr.localPosition;
        _tr.position = from;
        _from = _tr.localPosition;
        
        _gold = gold;
        SetState( STATE.SINKING );
    }

    public void SetState(STATE state)
    {
        _state = state;
        if (state == STATE.SINKING)
        {
            _elapsed = 0;
            SetRandomBezierPoint();
            _tr.position = _bezierP1;
            enabled = true;
        }
        else if (state == STATE.NONE)
        {
            enabled = false;
            util.MoveToAndromeda(_tr);
        }
    }

    /// <summary>
    /// Picks the curve's control point, with its height at a random point between the start and end
    /// heights. For from (0,0) and to (0,100), y lands in 0..100 and x in -100..100.
    /// </summary>
    void SetRandomBezierPoint()
    {
        float y = Vector3.Lerp( _from, _to, Random.Range(0f, 1f) ).y;
        // from과 to 길이의 -+1배 만큼 떨어짐
        float distance = Vector3.Distance( _from, _to );
        float x = _from.x + Random.Range(-1.0f, 1.0f) * distance;
        _bezierP1 = new Vector3(x, y, 0);
    }

    void Update()
    {
        // The position is set before _elapsed grows, so the first frame sits at _from.
        float t = _elapsed / SINKING_TIME;
        _tr.localPosition = util.LerpBezier2(_from, _bezierP1, _to, t);

        // At t >= 1 the object is disabled and handed to util.MoveToAndromeda through
        // SetState(NONE) before the callback runs.
        if ( t >= 1 )
        {
            enabled = false;
            SetState(STATE.NONE);

            if (_cb != null)
                _cb(_gold);
        }

        _elapsed += Time.deltaTime;
    }
}
