/*
 * Pops up a damage number over a target. Initialize places it, picks the normal or the critical
 * label and starts the matching clip. Once the clip ends, Update disables the component and passes
 * the transform to util.MoveToAndromeda. Initialize turns the component back on, so one instance
 * can be reused for later hits.
 */
using UnityEngine;

public class UI_DamageLabel : MonoBehaviour
{
    public UILabel _lblNormal;
    public UILabel _lblCri;
    public Animation _ani;

    private Transform _trTarget;
    public Transform _tr;
    private bool _bindComponent;

    //========================
    private bool _isCritical;
    
    //========================
    private Vector3 _vecPosBuff = new Vector3(0, 50f, 0);

    //===================================================
    public static UI_DamageLabel Create(GameObject goParent)
    {
        string path = "Prefab/UI/UI_DamageLabel";
        GameObject go = ResourceManager.Instantiate(path, goParent);
        UI_DamageLabel script = go.AddComponent<UI_DamageLabel>();
        // _tr is cached here for Update to use.
        script._tr = go.transform;
        return script;
    }

    //===================================================
    private void BindComponent()
    {
        _ani = util.GetComponent<Animation>(gameObject, "ani");
        _lblNormal = util.GetComponent<UILabel>(gameObject, "ani/normal");
        _lblCri = util.GetComponent<UILabel>(gameObject, "ani/cri");
    }

    public void Initialize(Transform tr, int level, double damage, bool isCritical)
    {
        if (_bindComponent == false)
        {
            BindComponent();
            _bindComponent = true;
        }

        enabled = true;

        _trTarget = tr;

        // The point sits 50 units above the target in world space before it is converted to UI
        // space.
        transform.position = gameutil.GameToUIPos(_trTarget.position + _vecPosBuff);

        _lblNormal.gameObject.SetActive(!isCritical);
        _lblCri.gameObject.SetActive(isCritical);

        UILabel lbl = isCritical ? _lblCri : _lblNormal;
        lbl.text = gameutil.GetNumberString(damage);
        lbl.color = gameutil.GetDamageLevelColor(level);

        
        // Stopping first makes the clip start over when a label is reused in the middle of its
        // animation.
        _ani.Stop();
        if (isCritical)
        {
            // Depth adds the level to a base set for each kind of hit, so within a kind a higher
            // level is drawn on top.
            lbl.depth = Define.DEPTH_CRITICAL + level;
            _ani.Play("DamageLabel2");
        }
        else
        {
            lbl.depth = Define.DEPTH_NORMAL + level;
            _ani.Play("DamageLabel1");
        }

        _isCritical = isCritical;
    }

    void Update()
    {
        if (_ani.isPlaying == false)
        {
            enabled = false;
            util.MoveToAndromeda(_tr);
            return;
        }
    }
}
