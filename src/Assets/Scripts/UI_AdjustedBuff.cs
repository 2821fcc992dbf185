/*
 * Shows one active buff as an icon, a text line and a shrinking time bar, fed either by an
 * ActiveSkill or by a UserClickBuffInfo. Each Initialize overload looks up the child widgets once,
 * then fills the icon and text from the source's info. It then stops any running coroutine and
 * starts the loop that matches the source, so only one loop drives the bar at a time. A loop hides
 * the row through SetNull once its source is gone.
 */
using System.Collections;
using UnityEngine;

public class UI_AdjustedBuff : MonoBehaviour
{
    class Comp
    {
        public UILabel _lblBuffName;
        public UISprite _spIcon;
        public UIProgressBar _prgTime;
    }

    /////////////////////////////////////////////////////////////////////////////
    
    //==========================================
    private Comp _c = new Comp();

    //==========================================
    private bool _initComponent;

    //==========================================
    public ActiveSkill _activeSkill{ get; private set; }
    public UserClickBuffInfo _userClickBuffInfo { get; private set; }
    
    /////////////////////////////////////////////////////////////////////////////
    private void InitComponent()
    {
        _c._lblBuffName = util.GetComponent<UILabel>(gameObject, "progress/label");
        _c._prgTime = util.GetComponent<UIProgressBar>(gameObject, "progress");
        _c._spIcon = util.GetComponent<UISprite>(gameObject, "icon");
    }

    /// <summary>
    /// Clears both sources and hides the row. Deactivating the GameObject also stops its
    /// coroutines.
    /// </summary>
    public void SetNull()
    {
        gameObject.SetActive(false);
        _activeSkill = null;
        _userClickBuffInfo = null;
    }

    /////////////////////////////////////////////////////////////////////////////
    public void Initialize(ActiveSkill activeSkill)
    {
        // Widgets are looked up on the first Initialize of either overload, so an Initialize call
        // must come before any loop reads _c.
        if (_initComponent == false)
        {
            InitComponent();
            _initComponent = true;
        }
        _activeSkill = activeSkill;

        _c._spIcon.spriteName = activeSkill._info.icon;
        string desc = StringManager.Instance.Get(_activeSkill._info.desc);
        // desc_increase is a format key filled with the skill's _value, and the result is appended
        // after the description with one space.
        string value = StringManager.Instance.Get(_activeSkill._info.desc_increase, _activeSkill._value);
        _c._lblBuffName.text = string.Format("{0} {1}", desc, value);
        StopAllCoroutines();
        StartCoroutine(Co_UpdateByActiveSkill());
    }

    IEnumerator Co_UpdateByActiveSkill()
    {
        while (true)
        {
            // Hides the row as soon as the skill is cleared, is not active, or has left PLAYING.
            if (_activeSkill == null || _activeSkill.IsActive() == false || _activeSkill._state != ActiveSkill.STATE.PLAYING)
            {
                SetNull();
                yield break;
            }
            // The bar shows remaining time: elapsed 3 of duration 10 gives 1 - 0.3 = 0.7.
            _c._prgTime.value = 1.0f - (_activeSkill._elapsed / _activeSkill._duration);
            yield return null;
        }
    }

    /////////////////////////////////////////////////////////////////////////////
    public void Initialize(UserClickBuffInfo userClickBuffInfo)
    {
        if (_initComponent == false)
        {
            InitComponent();
            _initComponent = true;
        }
        _userClickBuffInfo = userClickBuffInfo;

        _c._spIcon.spriteName = userClickBuffInfo.info.icon;
        // FUSION buffs show only the description; other types also append desc_increase filled
        // with info.value.
        if (userClickBuffInfo.info.type == CLICK_BUFF_TYPE.FUSION)
        {
            _c._lblBuffName.text = StringManager.Instance.Get(_userClickBuffInfo.info.desc);
        }
        else
        {
            string desc = StringManager.Instance.Get(_userClickBuffInfo.info.desc);
            string value = StringManager.Instance.Get(_userClickBuffInfo.info.desc_increase, _userClickBuffInfo.info.value);
            _c._lblBuffName.text = string.Format("{0} {1}", desc, value);
        }
        

        StopAllCoroutines();
        StartCoroutine(Co_UpdateByClickBuff());
    }

    IEnumerator Co_UpdateByClickBuff()
    {
        while (true)
        {
            // Only a cleared reference ends this loop; unlike the skill loop it checks no state on
            // the buff.
            if (_userClickBuffInfo == null)
            {
                SetNull();
                yield break;
            }
            _c._prgTime.value = 1.0f - (_userClickBuffInfo.elapsed / _userClickBuffInfo.info.duration);
            yield return null;
        }
    }
}
