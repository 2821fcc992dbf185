/*
 * Drives the in-game HUD: it caches scene-graph references once, shows the stage, round, boss
 * timer, enemy HP and wallet values read from GameGlobal's in-game data, and routes button clicks
 * back to the GameScene. Initialize must run before the other methods, because it fills the Comp
 * cache and stores the scene they depend on. Damage labels, flying gold coins, HP bars and
 * click-buff markers come from reusable pools that hand out an idle entry or create a new one.
 * Within this class, gold is added to the wallet only in OnArriveGoldUI, the callback set on each
 * flying coin. Handlers subscribed while the object is enabled keep the click-buff markers and the
 * adjusted-buff strip in step with buff and skill state changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;

public class UI_Game : MonoBehaviour
{
    /// <summary>
    /// Stored by Initialize; unit highlighting and both boss buttons call into it, so they rely on
    /// Initialize having run.
    /// </summary>
    GameScene _scene;
    /// <summary>
    /// Holds every cached UI reference and pool list so that they are all filled in one place,
    /// InitComponent.
    /// </summary>
    private class Comp
    {
        public GameObject _goPivotPopup;
        public GameObject _goPivotToast;
        public GameObject _goPivotDamage;
        public GameObject _goPivotGold;
        public GameObject _goPivotUnitInfo;
        public GameObject _goPivotHpBar;
        public GameObject _goPivotEtc;
        public UILabel _lblStage;
        public UILabel _lblRound;
        public GameObject _goBossStart;
        public GameObject _goBossEnd;
        public UILabel _lblStat;
        public GameObject _goStat;
        public UILabel _lblEnemyHP;
        public UISlider _sldEnemyHP;
        public UILabel _lblBossTime;
        public UISlider _sldBossTime;
        /// <summary>
        /// Damage label pool, which GetEmptyDamageLabel never grows beyond 30 entries.
        /// </summary>
        public List<UI_DamageLabel> _lstDamageLabel = new List<UI_DamageLabel>();
        /// <summary>
        /// Skill slot widgets in the same order as the children of AnchorBottom/skills, so the
        /// index passed to SetActiveSkill is the child position.
        /// </summary>
        public List<UI_CoolTime> _lstActiveSkill = new List<UI_CoolTime>();
        public List<UI_AdjustedBuff> _lstAdjustedBuff = new List<UI_AdjustedBuff>();
        public UIGrid _gridAdjustedBuff;
        public Transform _trGoldIco;
        public UILabel _lblGold;
        public UILabel _lblPlusGold;
        /// <summary>
        /// Coin pool, where an entry is free while its state is NONE; Reset forces every entry back
        /// to NONE.
        /// </summary>
        public List<UI_Gold> _lstGold = new List<UI_Gold>();
        public List<UI_HpBar> _lstHpBar = new List<UI_HpBar>();
        /// <summary>
        /// Rebuilt on every game scene start, with one marker per buff-spawn block.
        /// </summary>
        public List<UI_ClickBuff> _lstClickBuff = new List<UI_ClickBuff>();
        public GameObject _goGoldBucket;
        public UI_GameMenu _uiGameMenu;
        public UILabel _lblWalletGold;
        public UILabel _lblWalletGas;
        public UILabel _lblWalletCash;
        public GameObject _goBtnAchivement;
        public GameObject _goDirectionBossAppear;
        public GameObject _goDirectionBossSuccess;
        public GameObject _goDirectionBossFail;
    }
    Comp _c = new Comp();
    /// <summary>
    /// Shared buffer that ShowUnitStat clears and refills on each call.
    /// </summary>
    StringBuilder _sb = new StringBuilder();

    public GameObject _pivotUnitInfo { get { return _c._goPivotUnitInfo; } }
    public GameObject _pivotPopup { get { return _c._goPivotPopup; } }
    public GameObject _pivotToast { get { return _c._goPivotToast; } }

    /// <summary>
    /// Looks up every widget by hierarchy path, builds the skill and buff slot lists and binds the
    /// button handlers; Initialize calls it first.
    /// </summary>
    void InitComponent()
    {
        _c._goPivotPopup = util.Find(gameObject, "pivotPopup");
        _c._goPivotToast = util.Find(gameObject, "pivotToast");
        _c._goPivotDamage = util.Find(gameObject, "pivotDamage");
        _c._goPivotGold = util.Find(gameObject, "pivotGold");
        _c._goPivotUnitInfo = util.Find(gameObject, "pivotUnitInfo");
        _c._goPivotHpBar = util.Find(gameObject, "pivotHp");
        _c._goPivotEtc = util.Find(gameObject, "pivotEtc");

        _c._lblStage = util.GetComponent<UILabel>(gameObject, "AnchorTop/stage/lblStage");
        _c._lblRound = util.GetComponent<UILabel>(gameObject, "AnchorTop/round/lblRound");
        _c._goBossStart = util.Find(gameObject, "AnchorTop/btn_boss_start");
        _c._goBossEnd = util.Find(gameObject, "AnchorTop/btn_boss_end");
        // Both boss buttons stay hidden until RefreshStage decides which one the current round
        // allows.
        _c._goBossStart.SetActive(false);
        _c._goBossEnd.SetActive(false);

        _c._lblRound.text = string.Empty;

        _c._goStat = util.Find(gameObject, "AnchorTop/unitStat");
        _c._lblStat = util.GetComponent<UILabel>(gameObject, "AnchorTop/unitStat/label");

        _c._lblEnemyHP = util.GetComponent<UILabel>(gameObject, "AnchorTop/hp/num");
        _c._sldEnemyHP = util.GetComponent<UISlider>(gameObject, "AnchorTop/hp");

        _c._lblBossTime = util.GetComponent<UILabel>(gameObject, "AnchorTop/bossTime/num");
        _c._sldBossTime = util.GetComponent<UISlider>(gameObject, "AnchorTop/bossTime");

        Transform trSkills = util.Find(gameObject, "AnchorBottom/skills").transform;

        for (int ii = 0; ii < trSkills.childCount; ++ii)
        {
            GameObject goActiveSkill = trSkills.GetChild(ii).gameObject;

            // The cooldown component is added to the prefab's instantiated object rather than to
            // the slot itself, and it stays hidden until one of the SetActiveSkill methods shows
            // it.
            UI_CoolTime uiActive = util.GetComponent<PrefabInstance>(goActiveSkill).Instance.AddComponent<UI_CoolTime>();
            uiActive.gameObject.SetActive(false);
            _c._lstActiveSkill.Add(uiActive);
        }

        Transform trSkillBuff = util.Find(gameObject, "AnchorTop/adjustedBuff").transform;

        for(int ii=0; ii<trSkillBuff.childCount; ++ii)
        {
            PrefabInstance pi = trSkillBuff.GetChild(ii).gameObject.GetComponent<PrefabInstance>();
            // The prefab instance is initialized here before its Instance is read.
            pi.Initialize();
            UI_AdjustedBuff uiSkillBuff = util.GetOrAddComponent<UI_AdjustedBuff>(pi.Instance);
            // Slots start inactive because GetEmptyAdjustedBuff picks the first slot whose own
            // object is inactive.
            uiSkillBuff.gameObject.SetActive(false);
            _c._lstAdjustedBuff.Add(uiSkillBuff);
        }

        _c._gridAdjustedBuff = util.GetComponent<UIGrid>(gameObject, "AnchorTop/adjustedBuff");

        _c._trGoldIco = util.Find(gameObject, "AnchorTop/gold/ico").transform;
        _c._lblGold = util.GetComponent<UILabel>(gameObject, "AnchorTop/gold/lbl");
        _c._lblPlusGold = util.GetComponent<UILabel>(gameObject, "AnchorTop/gold/plus/lblPlus");

        _c._uiGameMenu = util.AddComponent<UI_GameMenu>(gameObject, "AnchorBottom/menu");

        _c._goGoldBucket = util.Find(gameObject, "AnchorTop/goldBucket");

        _c._lblWalletGold = util.GetComponent<UILabel>(gameObject, "AnchorTop/wallet/gold/lbl");
        _c._lblWalletGas = util.GetComponent<UILabel>(gameObject, "AnchorTop/wallet/gas/lbl");
        _c._lblWalletCash = util.GetComponent<UILabel>(gameObject, "AnchorTop/wallet/cash/lbl");

        _c._goDirectionBossAppear = util.Find(gameObject, "pivotShortDirection/UI_BossAppear");
        _c._goDirectionBossSuccess = util.Find(gameObject, "pivotShortDirection/UI_BossClear");
        _c._goDirectionBossFail = util.Find(gameObject, "pivotShortDirection/UI_BossFail");
        _c._goDirectionBossAppear.SetActive(false);
        _c._goDirectionBossSuccess.SetActive(false);
        _c._goDirectionBossFail.SetActive(false);

        // Wallet icons come from StringManager by item type, so each one matches the icon the rest
        // of the game shows for that currency.
        util.GetComponent<UISprite>(gameObject, "AnchorTop/wallet/gold/ico").spriteName = StringManager.Instance.GetIcon(ITEM_TYPE.GOLD);
        util.GetComponent<UISprite>(gameObject, "AnchorTop/wallet/gas/ico").spriteName = StringManager.Instance.GetIcon(ITEM_TYPE.GAS);
        util.GetComponent<UISprite>(gameObject, "AnchorTop/wallet/cash/ico").spriteName = StringManager.Instance.GetIcon(ITEM_TYPE.CASH);

        _c._goBtnAchivement = util.Find(gameObject, "AnchorTop/btn_achivement");

        // The gold bucket's click target is its child "ico", not the bucket root object.
        UIEventListener.Get(util.Find(_c._goGoldBucket, "ico")).onClick = OnClick_btn_gold_bucket;
        UIEventListener.Get(util.Find(gameObject, "AnchorTop/btn_auto")).onClick = OnClick_BtnAuto;
        UIEventListener.Get(_c._goBossStart).onClick = OnClick_btn_boss_start;
        UIEventListener.Get(_c._goBossEnd).onClick = OnClick_btn_boss_end;
        UIEventListener.Get(util.Find(gameObject, "AnchorTop/btn_setting")).onClick = OnClick_btn_setting;
        UIEventListener.Get(_c._goBtnAchivement).onClick = OnClick_btn_achivement;
    }

    public void Initialize(GameScene gameScene)
    {
        // Components are cached first, because every later line here reads from _c.
        InitComponent();

        _scene = gameScene;
        _c._uiGameMenu.Initialize();
        _c._lblGold.text = "0";
        // The boss timer, the "+gold" label and the gold bucket start hidden; RefreshStage and
        // RefreshGoldBucket reveal them when their conditions hold.
        _c._sldBossTime.gameObject.SetActive(false);
        _c._lblPlusGold.gameObject.SetActive(false);

        _c._goGoldBucket.SetActive(false);

        // Stopping every coroutine first keeps a repeated Initialize from running two achievement
        // pollers at once; it also cancels any gold coroutines still running.
        StopAllCoroutines();
        StartCoroutine(Co_CheckNew());
    }

    /// <summary>
    /// Subscriptions are paired with OnDisable, so a disabled HUD stops reacting to scene,
    /// achievement, buff and skill events.
    /// </summary>
    void OnEnable()
    {
        EH.ON_GAMESCENE_START += ON_GAMESCENE_START;
        EH.ON_ACHIVEMENT_COMPLETED += ON_ACHIVEMENT_COMPLETED;
        EH.ON_CLICK_BUFF_STATE_CHANGED += ON_CLICK_BUFF_STATE_CHANGED;
        EH.ON_ACTIVE_SKILL_STATE_CHANGED += ON_ACTIVE_SKILL_STATE_CHANGED;
    }
    
    void OnDisable()
    {
        EH.ON_GAMESCENE_START -= ON_GAMESCENE_START;
        EH.ON_ACHIVEMENT_COMPLETED -= ON_ACHIVEMENT_COMPLETED;
        EH.ON_CLICK_BUFF_STATE_CHANGED -= ON_CLICK_BUFF_STATE_CHANGED;
        EH.ON_ACTIVE_SKILL_STATE_CHANGED -= ON_ACTIVE_SKILL_STATE_CHANGED;
    }

    public void HideGameMenu()
    {
        _c._uiGameMenu.Hide();
    }

    /// <summary>
    /// Polls every two seconds whether an achievement reward can be claimed. While it can, the
    /// button animation keeps playing and is started again only when it has stopped; otherwise the
    /// animation is stopped.
    /// </summary>
    IEnumerator Co_CheckNew()
    {
        while(true)
        {
            Animation ani = _c._goBtnAchivement.GetComponent<Animation>();
            
            if (AchivementHelper.CanGetReward() == true)
            {
                if (ani.isPlaying == false)
                {
                    ani.Play();
                }
            }
            else
            {
                ani.Stop();
            }

            yield return new WaitForSeconds(2);
        }
    }

    /// <summary>
    /// Rebuilds the top bar from the in-game data after a stage or round change, then refreshes the
    /// active skill slots and the wallet.
    /// </summary>
    public void RefreshStage()
    {
        InGameData data = GameGlobal.Instance._ingameData;

        _c._lblStage.text = string.Format("STAGE {0}", data._curStage);
        
        // The last round is the boss round; with _maxRound 10, only round 10 counts.
        bool IsBossRound = (data._curRound == data._maxRound);

        _c._sldBossTime.gameObject.SetActive(IsBossRound);

        _c._lblRound.text = string.Format("{0}/{1}", data._curRound, data._maxRound);
        // The round counter is hidden both during the boss round and whenever a boss attempt is
        // possible.
        _c._lblRound.gameObject.SetActive(IsBossRound == false && data._canTryBoss == false);

        _c._goBossEnd.SetActive(IsBossRound);
        // With _maxRound 10, the start button shows only on round 9 and only while _canTryBoss is
        // set; round 10 shows the end button instead.
        _c._goBossStart.SetActive(data._canTryBoss && (data._maxRound - 1 == data._curRound));

        _c._lblPlusGold.gameObject.SetActive(false);

        foreach(UI_CoolTime btn in _c._lstActiveSkill)
        {
            // Slots that were never activated by a SetActiveSkill call are skipped.
            if (btn.isActiveAndEnabled == false)
                continue;

            btn.OnStageChanged();
        }

        RefreshWallet();

        if (IsBossRound)
        {
            // Switching the object off before switching it on makes the boss-appear effect run
            // again even if it is still active from the previous boss round.
            _c._goDirectionBossAppear.SetActive(false);
            _c._goDirectionBossAppear.SetActive(true);
        }
    }

    /// <summary>
    /// Replays the round label animation each round, and the stage label animation as well on round
    /// 1, when a new stage begins.
    /// </summary>
    public void DirectionRound()
    {
        _c._lblRound.GetComponent<Animation>().Play();

        if (GameGlobal.Instance._ingameData._curRound == 1)
            _c._lblStage.GetComponent<Animation>().Play();
    }

    /// <summary>
    /// Same off-then-on replay as the boss-appear effect, so each success plays the effect from the
    /// start.
    /// </summary>
    public void DirectionBossSuccess()
    {
        _c._goDirectionBossSuccess.SetActive(false);
        _c._goDirectionBossSuccess.SetActive(true);
    }

    public void DirectionBossFail()
    {
        _c._goDirectionBossFail.SetActive(false);
        _c._goDirectionBossFail.SetActive(true);
    }

    /// <summary>
    /// A hidden menu is skipped; it is refreshed only while it is showing.
    /// </summary>
    public void RefreshMenu()
    {
        if (_c._uiGameMenu.gameObject.activeSelf == false)
            return;
        _c._uiGameMenu.Refresh();
    }

    /// <summary>
    /// When the damage pool is exhausted, the hit shows no number instead of creating another
    /// label.
    /// </summary>
    public void AddDamageLabel(Enemy enemy, int level, double damage, bool isCritical)
    {
        UI_DamageLabel damagelabel = GetEmptyDamageLabel();
        
        if (damagelabel == null)
            return;

        damagelabel.Initialize(enemy._tr, level, damage, isCritical);
    }

    /// <summary>
    /// Returns a label whose component is disabled, or creates one while fewer than 30 exist; once
    /// 30 are all busy it returns null.
    /// </summary>
    UI_DamageLabel GetEmptyDamageLabel()
    {
        UI_DamageLabel ret = _c._lstDamageLabel.Find(x => x.enabled == false);
        
        if (ret == null && 30 > _c._lstDamageLabel.Count)
        {
            ret = UI_DamageLabel.Create(_c._goPivotDamage);
            _c._lstDamageLabel.Add(ret);
        }

        return ret;
    }

    /// <summary>
    /// Launches a coin from uiPos toward the gold icon; the value counts in the wallet only when
    /// the coin arrives and calls OnArriveGoldUI.
    /// </summary>
    public void AddGold(Vector3 uiPos, double gold)
    {
        UI_Gold ui = GetEmptyUI_Gold();
        ui.Initialize(gold, uiPos, _c._trGoldIco.transform.position);
        ui._cb = OnArriveGoldUI;
    }

    /// <summary>
    /// Credits the coin's value to the in-game gold, then shows it on the "+gold" label, for
    /// example "+" followed by the formatted value of 150.
    /// </summary>
    void OnArriveGoldUI(double gold)
    {
        GameGlobal.Instance._ingameData._gold += gold;
        
        RefreshWallet();

        _c._lblPlusGold.text = string.Format("+{0}", gameutil.GetNumberString(gold));

        // Stopping by name works here because the coroutine is also started by name; the restart
        // makes each arrival replay the effect from the beginning.
        StopCoroutine("Co_PlusGoldDirection");
        StartCoroutine("Co_PlusGoldDirection");
    }

    public void RefreshGoldBucket()
    {
        // The bucket button is visible only while there is stored bucket gold greater than zero.
        bool IsRefresh = (GameGlobal.Instance._ingameData._goldBucket > 0);
        _c._goGoldBucket.SetActive(IsRefresh);
    }

    /// <summary>
    /// The top gold label and the wallet gold label show the same formatted text; gas and cash are
    /// shown as plain ToString values.
    /// </summary>
    public void RefreshWallet()
    {
        _c._lblGold.text = gameutil.GetNumberString(GameGlobal.Instance._ingameData._gold);
        _c._lblGold.GetComponent<Animation>().Play("Gold1");

        _c._lblWalletGold.text = _c._lblGold.text;
        _c._lblWalletGas.text = GameGlobal.Instance._ingameData._gas.ToString();
        _c._lblWalletCash.text = GameGlobal.Instance._ingameData._cash.ToString();
    }

    /// <summary>
    /// Plays the coin sound, replays the "+gold" label by toggling it off and on, then hides it
    /// again once the Gold2 clip's length has passed.
    /// </summary>
    IEnumerator Co_PlusGoldDirection()
    {
        SoundManager.Instance.Play(SoundManager.SOUND_TYPE.GOLD, "Sound/353624__soundmaker__game-shot-light-gun", 0.25f, UnityEngine.Random.Range(0.8f, 1.2f));
        
        _c._lblPlusGold.gameObject.SetActive(false);
        _c._lblPlusGold.gameObject.SetActive(true);

        Animation ani = _c._lblPlusGold.GetComponent<Animation>();

        ani.Play("Gold2");

        yield return new WaitForSeconds(ani["Gold2"].length);

        _c._lblPlusGold.gameObject.SetActive(false);
    }

    /// <summary>
    /// Coin pool with no size cap: it reuses a coin in state NONE or creates and keeps a new one.
    /// </summary>
    UI_Gold GetEmptyUI_Gold()
    {
        UI_Gold ret = _c._lstGold.Find(x => x._state == UI_Gold.STATE.NONE);

        if (ret == null)
        {
            ret = UI_Gold.Create(_c._goPivotGold);
            _c._lstGold.Add(ret);
        }

        return ret;
    }

    /// <summary>
    /// HP bar pool with no cap, where an entry counts as free while its component is disabled.
    /// </summary>
    public UI_HpBar GetEmptyUI_HPBar()
    {
        UI_HpBar ret = _c._lstHpBar.Find(x => x.enabled == false);

        if (ret == null)
        {
            ret = UI_HpBar.Create(_c._goPivotHpBar);
            _c._lstHpBar.Add(ret);
        }

        return ret;
    }

    /// <summary>
    /// Passing -1 clears every highlight; any other value highlights only units at that level, and
    /// units in state NONE are left untouched.
    /// </summary>
    public void SetActiveUnitHighlight(int level)
    {
        foreach(Unit unit in _scene._lstUnit)
        {
            if (unit._state == Unit.STATE.NONE)
                continue;
            unit._ui.SetHighlight(level != -1 && unit._level == level);
        }
    }

    /// <summary>
    /// A null unit hides the stat panel; otherwise the panel shows level, power and duration on
    /// separate lines.
    /// </summary>
    public void ShowUnitStat(Unit unit)
    {
        _c._goStat.SetActive(unit != null);

        if (unit == null)
            return;

        _sb.Length = 0;
        _sb.AppendLine(string.Format("(Lv {0}) {1}", unit._level, "BASIC_TOWER"));
        _sb.AppendLine();
        _sb.AppendLine(string.Format("{0}: {1}", "POWER", unit._attackPower));
        _sb.AppendLine(string.Format("{0}: {1}", "DURATION", unit._attackDuration));

        _c._lblStat.text = _sb.ToString();
    }

    /// <summary>
    /// The slider shows the fraction of the limit, so time 15 with a 30-second limit gives 0.5,
    /// while the label shows "15.0".
    /// </summary>
    public void SetBossTime(float time)
    {
        _c._sldBossTime.value = time / Settings._bossTimeLimit;
        _c._lblBossTime.text = string.Format("{0:F1}", time);
    }

    /// <summary>
    /// Caches both values for MinusHP. A max of zero shows "0" and an empty bar instead of
    /// dividing; for example, cur 250 and max 1000 gives a bar value of 0.25.
    /// </summary>
    public void SetEnemyHP(double cur, double max)
    {
        curHP_ = cur;
        maxHP_ = max;

        if (max == 0)
        {
            _c._lblEnemyHP.text = "0";
            _c._sldEnemyHP.value = 0.0f;
        }
        else
        {
            _c._lblEnemyHP.text = gameutil.GetNumberString(cur);
            _c._sldEnemyHP.value = (float)(cur / max);
        }
    }

    /// <summary>
    /// Works from the values cached by the last SetEnemyHP call, so that call must come first to
    /// set the max.
    /// </summary>
    public void MinusHP(double val)
    {
        curHP_ -= val;
        SetEnemyHP(curHP_, maxHP_);
    }

    /// <summary>
    /// Shows the slot and starts it as a fresh skill; SetActiveSkill below instead restores the
    /// skill through InitializeByContinueGame.
    /// </summary>
    public void SetActiveSkillByNewGame(int index, ActiveSkill buff)
    {
        _c._lstActiveSkill[index].gameObject.SetActive(true);
        _c._lstActiveSkill[index].Initialize(buff);
    }

    public void SetActiveSkill(int index, ActiveSkill buff)
    {
        _c._lstActiveSkill[index].gameObject.SetActive(true);
        _c._lstActiveSkill[index].InitializeByContinueGame(buff);
    }

#region CLICK CALLBACK
    /// <summary>
    /// Enemy HP cache shared by SetEnemyHP and MinusHP.
    /// </summary>
    double curHP_;
    double maxHP_;

    void OnClick_BtnAuto(GameObject go)
    {
    }

    /// <summary>
    /// Hides every pooled HP bar and clears projectiles before the scene advances, so nothing from
    /// the current round carries into the boss round.
    /// </summary>
    void OnClick_btn_boss_start(GameObject go)
    {
        foreach(UI_HpBar bar in _c._lstHpBar)
        {
            bar.gameObject.SetActive(false);
        }

        _scene.ClearProjectile();
        _scene.ToNextRound();
    }

    /// <summary>
    /// Does the same cleanup as the start button, but sends the scene back a round.
    /// </summary>
    void OnClick_btn_boss_end(GameObject go)
    {
        foreach (UI_HpBar bar in _c._lstHpBar)
        {
            bar.gameObject.SetActive(false);
        }

        _scene.ClearProjectile();
        _scene.ToPrevRound();
    }

    /// <summary>
    /// The bucket amount is handed to the coroutine as a value before it is zeroed, so the zeroing
    /// does not affect the coins being spawned.
    /// </summary>
    void OnClick_btn_gold_bucket(GameObject go)
    {
        StartCoroutine(Co_GoldMassDirection(GameGlobal.Instance._ingameData._goldBucket, _c._goGoldBucket.transform));
        GameGlobal.Instance._ingameData._goldBucket = 0;
        RefreshGoldBucket();
    }

    /// <summary>
    /// Splits total into at most 20 coins spaced 0.15 s apart. With a round total of 30, a total of
    /// 1000 exceeds 600 and gives 20 coins of 50 each, while a total of 100 gives coins of 30, 30,
    /// 30 and 10.
    /// </summary>
    public IEnumerator Co_GoldMassDirection(double total, Transform tr)
    {
        double curRoundGold = StageHelper.GetEnemyTotalGold();
        double coinGold = curRoundGold;
        
        if (total > curRoundGold * 20)
        {
            coinGold = total / 20;
        }
        
        double remain = total;
        
        while (remain > 0 )
        {
            double prevRemain = remain;
            remain -= coinGold;
            // Clamping at zero makes the last coin carry only what is left, so the coin values
            // always add up to total.
            remain = Math.Max(0, remain);
            double mass = prevRemain - remain;
            AddGold(tr.position, mass);
            yield return new WaitForSeconds(0.15f);
        }
    }

    void OnClick_btn_setting(GameObject go)
    {
        PopupManager.Show<Popup_Setting>(null);
    }

    /// <summary>
    /// Raises the button-click event before opening the achievement popup.
    /// </summary>
    void OnClick_btn_achivement(GameObject go)
    {
        EH.Send<CLICK_BUTTON_TYPE>(EH.ON_CLICK_BUTTON, CLICK_BUTTON_TYPE.ACHIVEMENT);
        PopupManager.Show<Popup_Achivement>(null);
    }
#endregion

    void ON_ACHIVEMENT_COMPLETED(AchivementLevelInfo levelInfo)
    {
        PopupManager.Show<Popup_AchivementAlram>(levelInfo);
    }

    /// <summary>
    /// Returns every coin to the idle state and resets the menu's badge and lock display.
    /// </summary>
    public void Reset()
    {
        foreach(UI_Gold gold in _c._lstGold)
        {
            gold.SetState(UI_Gold.STATE.NONE);
        }

        _c._uiGameMenu.ResetRedBall();
        _c._uiGameMenu.RefreshLock();
    }

    /// <summary>
    /// Re-localizes the WT_Localize components returned under this object, then refreshes the menu
    /// lock state.
    /// </summary>
    public void ResetByLanguage()
    {
        WT_Localize[] texts = transform.GetComponentsInChildren<WT_Localize>();
        
        foreach (WT_Localize text in texts)
        {
            text.OnLocalize(true);
        }
        _c._uiGameMenu.RefreshLock();
    }
    
#region CLICK BUFF
    /// <summary>
    /// Finds the marker bound to the given buff seq, skipping markers that have no buff info; it
    /// returns null when none matches.
    /// </summary>
    UI_ClickBuff GetClickBuff(long userInfoSeq)
    {
        foreach(UI_ClickBuff uiUserClickBuff in _c._lstClickBuff)
        {
            if (uiUserClickBuff._userInfo == null)
                continue;

            if (uiUserClickBuff._userInfo.seq == userInfoSeq)
                return uiUserClickBuff;
        }

        return null;
    }

    /// <summary>
    /// Starts from a random index and walks the whole list once, wrapping back to 0 past the end. A
    /// marker is free if it has no buff info or its state is NONE; an empty list or one with no
    /// free marker yields null.
    /// </summary>
    UI_ClickBuff GetEmptyClickBuff()
    {
        int szBuff = _c._lstClickBuff.Count;
        int rand = util.Random(0, szBuff - 1);
        
        for(int jj=0; jj<szBuff; ++jj)
        {
            if (rand >= szBuff)
                rand = 0;

            UI_ClickBuff ret = _c._lstClickBuff[rand];
            
            if (ret._userInfo == null || ret.GetState() == USER_CLICK_BUFF_STATE.NONE)
                return ret;

            ++rand;
        }
        return null;
    }

    /// <summary>
    /// Routes a buff state change to the marker that already tracks it; if none does, only a SPAWN
    /// state claims a free marker.
    /// </summary>
    void ON_CLICK_BUFF_STATE_CHANGED(UserClickBuffInfo userInfo)
    {
        UI_ClickBuff uiClickBuff = GetClickBuff(userInfo.seq);

        if (uiClickBuff != null)
        {
            uiClickBuff.SetState(userInfo.state);
        }
        else
        {
            if (userInfo.state == USER_CLICK_BUFF_STATE.SPAWN)
            {
                uiClickBuff = GetEmptyClickBuff();
                if (uiClickBuff != null)
                {
                    uiClickBuff.Initialize(userInfo);
                    uiClickBuff.SetState(USER_CLICK_BUFF_STATE.SPAWN);
                }
            }
        }

        //cash buff는 adjusted ui가 없다
        if (userInfo.info.type == CLICK_BUFF_TYPE.CASH)
            return;

        // An active buff takes the first inactive slot and also switches on its parent.
        if (userInfo.state == USER_CLICK_BUFF_STATE.ON_BUFF)
        {
            UI_AdjustedBuff ui = GetEmptyAdjustedBuff();
            ui.transform.parent.gameObject.SetActive(true);
            ui.gameObject.SetActive(true);
            ui.Initialize(userInfo);
        }
        else
        {
            // Any other state looks up the slot by buff seq, hides its parent and clears it.
            UI_AdjustedBuff ui = _c._lstAdjustedBuff.Find(x => x._userClickBuffInfo != null && x._userClickBuffInfo.seq == userInfo.seq);
            if (ui != null)
            {
                ui.transform.parent.gameObject.SetActive(false);
                ui.SetNull();
            }
        }
        // Repositioning the grid lays the visible buff slots out again after one was added or
        // removed.
        _c._gridAdjustedBuff.Reposition();
    }
#endregion

#region ADJUSTED BUFF
    /// <summary>
    /// Returns the first slot whose own object is inactive, or null when all slots are in use.
    /// </summary>
    UI_AdjustedBuff GetEmptyAdjustedBuff()
    {
        foreach(UI_AdjustedBuff ui in _c._lstAdjustedBuff)
        {
            if (ui.gameObject.activeSelf == false)
                return ui;
        }
        return null;
    }

    /// <summary>
    /// Mirrors the click-buff handling for active skills: a PLAYING skill takes a slot, and any
    /// other state releases the slot matched by skill id.
    /// </summary>
    void ON_ACTIVE_SKILL_STATE_CHANGED(ActiveSkill activeSkill)
    {
        if (activeSkill._state == ActiveSkill.STATE.PLAYING)
        {
            UI_AdjustedBuff ui = GetEmptyAdjustedBuff();
            ui.transform.parent.gameObject.SetActive(true);
            ui.gameObject.SetActive(true);
            ui.Initialize(activeSkill);
        }
        else
        {
            UI_AdjustedBuff ui = _c._lstAdjustedBuff.Find(x => x._activeSkill != null && x._activeSkill._id == activeSkill._id);
            if (ui != null)
            {
                ui.transform.parent.gameObject.SetActive(false);
                ui.SetNull();
            }
        }
        _c._gridAdjustedBuff.Reposition();
    }
#endregion

#region EVENT
    /// <summary>
    /// Destroys the markers left over from the previous game, then creates one marker per
    /// BUFF_SPAWN block on the current map.
    /// </summary>
    void ON_GAMESCENE_START()
    {
        foreach(UI_ClickBuff ui in _c._lstClickBuff)
        {
            Destroy(ui.gameObject);
        }
        _c._lstClickBuff.Clear();

        foreach(Block block in GameGlobal.Instance._gameScene._map._lstBlock)
        {
            if (block._blockInfo.type != BLOCK_TYPE.BUFF_SPAWN)
                continue;

            // The block's world position is converted to UI space so the marker sits over the
            // block.
            Vector3 posUI = gameutil.GameToUIPos(block._tr.position);
            UI_ClickBuff uiClickBuff = UI_ClickBuff.Create(_c._goPivotEtc);
            uiClickBuff.gameObject.transform.position = posUI;
            // A marker starts inactive and without buff info, which lets GetEmptyClickBuff pick it
            // for the next spawn.
            uiClickBuff.Initialize(null);
            uiClickBuff.gameObject.SetActive(false);
            _c._lstClickBuff.Add(uiClickBuff);
        }
    }
#endregion
}
