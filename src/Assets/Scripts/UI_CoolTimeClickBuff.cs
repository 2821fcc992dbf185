/*
 * Shows the countdown for a running click buff: the icon, the fill and the remaining-time label
 * are read every frame from the shared UserClickBuffInfo. Widgets are looked up on the first
 * Initialize only.
 */
using UnityEngine;

public class UI_CoolTimeClickBuff : MonoBehaviour
{
    class Comp
    {
        public UILabel _lblTime;
        public UISprite _spTime;
        public UISprite _spIcon;
        public GameObject _goDisable;
    }

    /////////////////////////////////////////////////////////////////////////////
    private UserClickBuffInfo _userInfo;
    private Comp _c = new Comp();

    /////////////////////////////////////////////////////////////////////////////
    private Color _colorSkillPlay = NGUIText.ParseColor32("FFAE00FF", 0);
    private Color _colorSkillCoolTime = Color.white;

    private bool _initComponent;

    /////////////////////////////////////////////////////////////////////////////
    private void InitComponent()
    {
        _c._lblTime = util.GetComponent<UILabel>(gameObject, "lblTime");
        _c._spTime = util.GetComponent<UISprite>(gameObject, "progress");
        _c._spIcon = util.GetComponent<UISprite>(gameObject, "icon");
        _c._goDisable = util.Find(gameObject, "disable");
    }
    public void Initialize(UserClickBuffInfo userInfo)
    {
        if(_initComponent == false)
        {
            InitComponent();
            _initComponent = true;
        }

        _userInfo = userInfo;
        _c._spIcon.spriteName = userInfo.info.icon;
        // The overlay is hidden on every Initialize.
        _c._goDisable.SetActive(false);
    }

    /////////////////////////////////////////////////////////////////////////////
    void Update()
    {
        if (_userInfo == null)
        {
            return;
        }

        // The colors are applied again on every frame.
        _c._spIcon.color = Color.white;
        _c._spTime.color = _colorSkillPlay;
        // The fill grows with elapsed time: elapsed 5 of duration 20 gives 0.25 and a label for
        // 15.
        _c._spTime.fillAmount = _userInfo.elapsed / _userInfo.info.duration;
        _c._lblTime.text = util.TimeToStr(_userInfo.info.duration - _userInfo.elapsed);
    }
}
