/*
 * Runs the on-screen click-buff button: a spawn clip, an idle loop while it waits for a tap, then
 * a cooldown view while the buff runs. The view follows the state stored in the shared
 * UserClickBuffInfo, and this component writes new states back into that object. A tap in
 * WAIT_CLICK applies the buff at once, or asks first through a yes/no popup for buffs flagged to
 * show an ad and applies it only after a successful ad. A separate yes/no prompt can take over a
 * tap before the buff is handled.
 */
using System;
using UnityEngine;

public class UI_ClickBuff : MonoBehaviour
{
    class comp
    {
        public UI_CoolTimeClickBuff _uiCoolTime;
        public GameObject _goCoolTime;
        public GameObject _goClick;
    }

    //===================================================
    private bool _bindComponent;
    public UserClickBuffInfo _userInfo;
    private comp _c = new comp();
    /// <summary>
    /// UTC ticks taken when the player accepts the ad; OnAdFinish uses them to measure how long the
    /// ad took.
    /// </summary>
    private long _lastSkillUseTicks;

    //===================================================
    public static UI_ClickBuff Create(GameObject goParent)
    {
        string path = "Prefab/UI/UI_ClickBuff";
        GameObject go = ResourceManager.Instantiate(path, goParent);
        UI_ClickBuff script = go.AddComponent<UI_ClickBuff>();
        return script;
    }

    //===================================================
    private void BindComponent()
    {
        _c._goClick = util.Find(gameObject, "ani");
        _c._goCoolTime = util.Find(gameObject, "PI_COOLTIME");
        // The PrefabInstance is initialized first so that its Instance exists before the cooldown
        // script is fetched from it or added to it.
        PrefabInstance pi = util.GetComponent<PrefabInstance>(_c._goCoolTime);
        pi.Initialize();
        _c._uiCoolTime = util.GetOrAddComponent<UI_CoolTimeClickBuff>(pi.Instance);
        UIEventListener.Get(util.Find(gameObject, "ani/ico")).onClick = OnClickBtn;
    }

    public void Initialize(UserClickBuffInfo userInfo)
    {
        if(_bindComponent == false)
        {
            BindComponent();
            _bindComponent = true;
        }

        _userInfo = userInfo;

        // Every Initialize resets the view to the clickable part with the cooldown hidden. A null
        // userInfo is accepted, and SetState then returns early.
        _c._goClick.SetActive(true);
        _c._goCoolTime.SetActive(false);
        if (userInfo != null)
        {
            _c._uiCoolTime.Initialize(userInfo);
        }
    }

    /// <summary>
    /// Chooses the view from _userInfo.state. NONE drops the reference and hides the button, so
    /// later calls do nothing until the next Initialize.
    /// </summary>
    public void SetState(USER_CLICK_BUFF_STATE state)
    {
        if (_userInfo == null)
        {
            return;
        }
        if (_userInfo.state == USER_CLICK_BUFF_STATE.NONE)
        {
            _userInfo = null;
            gameObject.SetActive(false);
            return;
        }
        else if (_userInfo.state == USER_CLICK_BUFF_STATE.SPAWN)
        {
            gameObject.SetActive(true);
            Animation ani = util.GetComponent<Animation>(gameObject, "ani");

            if (ani != null)
            {
                ani.Stop();

                ani.wrapMode = WrapMode.Once;
                // The spawn clip plays once, and its completion callback moves the shared state to
                // WAIT_CLICK. If there is no Animation under "ani", no clip runs and the state
                // stays SPAWN.
                StartCoroutine(gameutil.PlayAni(ani, "ClickBuffSpawn", () =>
                {
                    _userInfo.SetState(USER_CLICK_BUFF_STATE.WAIT_CLICK);
                }));
            }
        }
        else if (_userInfo.state == USER_CLICK_BUFF_STATE.WAIT_CLICK)
        {
            gameObject.SetActive(true);
            Animation ani = util.GetComponent<Animation>(gameObject, "ani");

            if (ani != null)
            {
                ani.Stop();

                ani.wrapMode = WrapMode.Loop;
                ani.Play("ClickBuffIdle");
            }
        }
        else if (_userInfo.state == USER_CLICK_BUFF_STATE.ON_BUFF)
        {
            // While the buff runs, the click part is swapped for the cooldown view set up in
            // Initialize.
            _c._goClick.SetActive(false);
            _c._goCoolTime.SetActive(true);
        }
    }

    public USER_CLICK_BUFF_STATE GetState()
    {
        return _userInfo.state;
    }


    private bool ProcessStoreScore()
    {
        // 스토어 리뷰 유도
        if (PlayerPrefs.GetInt(PlayerPrefabsKey.STORE_SCORE, 0) == 0 && StageHelper._curStage >= 25 && util.Random(1, 5) == 1)
        {
            PopupManager.Show<Popup_YesNo>(new Popup_YesNo.ARG
            {
                _msg = StringManager.Instance.Get("store_score"),
                _cbNo = () =>
                {
                    // Either answer sets the click buff to NONE, so the buff is dismissed without
                    // being applied.
                    _userInfo.SetState(USER_CLICK_BUFF_STATE.NONE);
                },
                _cbYes = () =>
                {
                    _userInfo.SetState(USER_CLICK_BUFF_STATE.NONE);
                    // Storing 1 stops the prompt from showing again. The yes answer also grants
                    // 500 cash before it opens the external page.
                    PlayerPrefs.SetInt(PlayerPrefabsKey.STORE_SCORE, 1);

                    long value = 500;
                    GameGlobal.Instance._ingameData._cash += value;
                    GameGlobal.Instance._gameScene._ui.RefreshWallet();
                    PopupManager.ShowToastWallet(ITEM_TYPE.CASH, value);

                    // 스토어 팝업
                    Application.OpenURL("market://details?id=com.torterix.dragdefence");
                }
            });

            return true;
        }

        return false;

        
    }

    private void OnClickBtn(GameObject go)
    {
        
        if(ProcessStoreScore())
        {
            return;
        }
        

        // Taps in any state other than WAIT_CLICK do nothing.
        if (_userInfo.state == USER_CLICK_BUFF_STATE.WAIT_CLICK)
        {
            if (_userInfo.info.isShowAd == true)
            {
                Popup_YesNo.ARG arg = new Popup_YesNo.ARG();
                if (_userInfo.info.type == CLICK_BUFF_TYPE.GOLD)
                {
                    // For GOLD the message shows the payout, which is the stage's total enemy gold
                    // times info.value. SetOnBuff works it out again when it grants the gold.
                    double gold = StageHelper.GetEnemyTotalGold() * _userInfo.info.value;
                    string goldStr = gameutil.GetNumberString(gold);
                    arg._msg = StringManager.Instance.Get(_userInfo.info.addDesc, goldStr);
                }
                else
                {
                    arg._msg = StringManager.Instance.Get(_userInfo.info.addDesc, _userInfo.info.value);
                }

                arg._cbYes = () =>
                {
                    _lastSkillUseTicks = DateTime.UtcNow.Ticks;
                    AdManager.Instance.ShowAd(AdManager.AD_REWARD_TYPE.NONE, OnAdFinish);
                };

                arg._cbNo = () =>
                {
                    _userInfo.SetState(USER_CLICK_BUFF_STATE.NONE);

                };

                PopupManager.Show<Popup_YesNo>(arg);
            }
            else
            {
                SetOnBuff();
            }
        }
    }

    void OnAdFinish(AdManager.AD_SHOW_RESULT result, AdManager.AD_REWARD_TYPE rewardType)
    {
        // The elapsed ticks are passed on before the result is checked, so an ad that fails still
        // reports its time. One second is 10,000,000 ticks.
        long ticks = DateTime.UtcNow.Ticks - _lastSkillUseTicks;
        gameutil.AddTicksActiveSkill(ticks);

        if (result != AdManager.AD_SHOW_RESULT.SUCCESS)
        {
            return;
        }

        SetOnBuff();
    }

    private void SetOnBuff()
    {
        // The state becomes ON_BUFF before any payout is made.
        _userInfo.SetState(USER_CLICK_BUFF_STATE.ON_BUFF);

        if (_userInfo.info.type == CLICK_BUFF_TYPE.CASH)
        {
            // Cash is rounded to whole units: a value of 2.6 adds 3.
            long add = Mathf.RoundToInt(_userInfo.info.value);
            GameGlobal.Instance._ingameData._cash += add;
            GameGlobal.Instance._gameScene._ui.RefreshWallet();
            PopupManager.ShowToastWallet(ITEM_TYPE.CASH, add);
        }

        if (_userInfo.info.type == CLICK_BUFF_TYPE.GOLD)
        {
            double gold = StageHelper.GetEnemyTotalGold() * _userInfo.info.value;

            PopupManager.ShowToastWallet(ITEM_TYPE.GOLD, gold);
            // The coroutine runs on the game scene's UI rather than on this button, and this
            // button's transform is passed to it.
            GameGlobal.Instance._gameScene._ui.StartCoroutine(GameGlobal.Instance._gameScene._ui.Co_GoldMassDirection(gold, transform));
        }
        
    }

}
