/*
 * Drives an active-skill slot made of an icon, a radial fill, a remaining-time label and a disable
 * overlay, all read each frame from an ActiveSkill. Initialize binds the widgets and may move a
 * skill that is still NONE but active into WAIT. InitializeByContinueGame binds the widgets
 * without changing the skill's state. Update repaints by state and keeps the last state in
 * _prevState, so colors and resets are applied only when the state changes. Tapping the icon
 * background while the skill waits asks the game scene to use it.
 */
using UnityEngine;

public class UI_CoolTime : MonoBehaviour
{
    class Comp
    {
        public UILabel _lblTime;
        public UISprite _spTime;
        public UISprite _spIcon;
        public GameObject _goDisable;
    }

    /////////////////////////////////////////////////////////////////////////////
    private ActiveSkill _activeSkill;
    /// <summary>
    /// The state seen on the previous Update, compared with the current state to detect a change.
    /// </summary>
    private ActiveSkill.STATE _prevState;
    private Comp _c = new Comp();

    /////////////////////////////////////////////////////////////////////////////
    private Color _colorSkillPlay = NGUIText.ParseColor32("FFAE00FF", 0);
    private Color _colorSkillCoolTime = Color.white;



    /////////////////////////////////////////////////////////////////////////////
    private void InitComponent()
    {
        _c._lblTime = util.GetComponent<UILabel>(gameObject, "lblTime");
        _c._spTime = util.GetComponent<UISprite>(gameObject, "progress");
        _c._spIcon = util.GetComponent<UISprite>(gameObject, "icon");
        _c._goDisable = util.Find(gameObject, "disable");

        // onClick is assigned rather than added, so repeated Initialize calls leave a single
        // handler.
        UIEventListener.Get(util.Find(gameObject, "icon_bg")).onClick = OnClick_Item;
    }

    void SetStateNone()
    {
        _c._goDisable.SetActive(true);
        _c._spIcon.color = Color.white;
        _c._spTime.color = _colorSkillCoolTime;
        _c._spTime.fillAmount = 1;
        _c._lblTime.text = string.Empty;
        // Resetting _prevState to NONE makes the next frame in WAIT run the reset in Update.
        _prevState = ActiveSkill.STATE.NONE;
    }

    public void Initialize(ActiveSkill activeSkill)
    {
        InitComponent();
        _activeSkill = activeSkill;
        _c._spIcon.spriteName = activeSkill._info.icon;

        if (activeSkill._state == ActiveSkill.STATE.NONE)
        {
            // 잠금 상태일 경우, 연출 시작
            if (activeSkill.IsActive() == true)
            {
                // Only the model changes here; Update's WAIT branch hides the overlay when it sees
                // the new state.
                activeSkill.SetState(ActiveSkill.STATE.WAIT);
            }
            else
            {
                SetStateNone();
            }
        }
        else
        {
            _c._goDisable.SetActive(false);
        }
    }

    //===========================================
    // 연속되기 시작한 게임에서 사용(최초사용시 Initialize사용)
    public void InitializeByContinueGame(ActiveSkill activeSkill)
    {
        InitComponent();
        SetStateNone();
        _activeSkill = activeSkill;
        _c._spIcon.spriteName = activeSkill._info.icon;

        // The overlay stays only for a skill that is still in NONE.
        _c._goDisable.SetActive(activeSkill._state == ActiveSkill.STATE.NONE ? true : false);
    }

    /// <summary>
    /// Only skills still in NONE are checked; one that has become active is moved to WAIT.
    /// </summary>
    public void OnStageChanged()
    {
        if (_activeSkill._state != ActiveSkill.STATE.NONE)
        {
            return;
        }

        if (_activeSkill.IsActive() == true)
        {
            _activeSkill.SetState(ActiveSkill.STATE.WAIT);
        }
    }

    /////////////////////////////////////////////////////////////////////




    /////////////////////////////////////////////////////////////////////////////
    void Update()
    {
        if (_activeSkill == null)
        {
            return;
        }

        // While the skill is not active, both the view and _prevState are left untouched.
        if (_activeSkill.IsActive() == false)
        {
            return;
        }

        if (_activeSkill._state == ActiveSkill.STATE.WAIT)
        {
            if (_prevState != _activeSkill._state)
            {
                _c._goDisable.SetActive(false);
                _c._spIcon.color = Color.white;
                _c._spTime.color = _colorSkillCoolTime;
                _c._spTime.fillAmount = 1;
                _c._lblTime.text = string.Empty;
            }
        }
        else if (_activeSkill._state == ActiveSkill.STATE.PLAYING)
        {
            if (_prevState != _activeSkill._state)
            {
                _c._spIcon.color = Color.white;
                _c._spTime.color = _colorSkillPlay;
            }
            // In PLAYING the fill grows and the label counts down: elapsed 4 of duration 10 gives
            // a fill of 0.4 and a label for 6.
            _c._spTime.fillAmount = _activeSkill._elapsed / _activeSkill._duration;
            _c._lblTime.text = util.TimeToStr(_activeSkill._duration - _activeSkill._elapsed);
        }
        else if (_activeSkill._state == ActiveSkill.STATE.COOLTIME)
        {
            if (_prevState != _activeSkill._state)
            {
                _c._spIcon.color = Color.gray;
                _c._spTime.color = _colorSkillCoolTime;
            }
            // COOLTIME measures against _cooldown instead, and the icon is grayed out.
            _c._spTime.fillAmount = _activeSkill._elapsed / _activeSkill._cooldown;
            _c._lblTime.text = util.TimeToStr(_activeSkill._cooldown - _activeSkill._elapsed);
        }

        _prevState = _activeSkill._state;
    }

    /////////////////////////////////////////////////////////////////////////////


    private void OnClick_Item(GameObject go)
    {
        // Taps are ignored unless the skill is in WAIT.
        if (_activeSkill._state == ActiveSkill.STATE.WAIT)
        {
            GameGlobal.Instance._gameScene.UseSkill(_activeSkill._info.id);
        }
    }
}
