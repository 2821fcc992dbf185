/*
 * Drives an in-game menu of four tab buttons that open one shared list panel, whose reusable grid
 * shows passive skills, active skills, artifacts or shop entries. Initialize binds the child
 * objects and click handlers once, then hides the panel. A tab click stores the tab in _tabType,
 * shows the panel, locks input and registers the close button; Refresh then sizes the grid and
 * sets the title. The grid calls OnGridItemActive for each row, and that method reads the same
 * _tabType to pick the data. While enabled, stage-clear and scene-start events refresh the tab
 * badges and lock overlays, and closing hides the panel and unlocks input.
 */
using System;
using UnityEngine;

public class UI_GameMenu : MonoBehaviour
{
    public enum TAB_TYPE
    {
        NONE,
        ACTIVE,
        PASSIVE,
        ARTIFACT,
        SHOP,
    }

    /// <summary>
    /// Selected tab, read by both Refresh and OnGridItemActive, so it must be set before Refresh
    /// runs. It stays NONE until the first tab click, and Refresh does nothing for NONE.
    /// </summary>
    private TAB_TYPE _tabType;
    /// <summary>
    /// Holds child references found by path in InitComponent; all of them are null until Initialize
    /// has run once.
    /// </summary>
    private class Comp
    {
        public UILabel _lblTitle;
        public UIGridReuse _gridReuse;
        public GameObject _goList;
        public GameObject _goNewActive;
        public GameObject _goNewPassive;
        public GameObject _goNewArtifact;
        public GameObject _goLockPassiveSkill;
        public WT_Localize _wtlLockPassiveSkill;
        public GameObject _goLockActiveSkill;
        public WT_Localize _wtlLockActiveSkill;
        public GameObject _goLockArtifact;
        public WT_Localize _wtlLockArtifact;
    }
    private bool _bindComponent;
    private Comp _c = new Comp();

    void InitComponent()
    {
        // The grid is added at run time and given a row prefab. OnGridItemActive is passed as its
        // row callback and receives a row index and that row's GameObject.
        _c._gridReuse = util.Find(gameObject, "List/pivot/ScrollView/grid").AddComponent<UIGridReuse>();
        _c._gridReuse._Prefab = ResourceManager.Load("Prefab/UI/ITEM_GameMenu") as GameObject;
        _c._gridReuse.Initialize(OnGridItemActive, false);

        _c._goList = util.Find(gameObject, "List");
        _c._lblTitle = util.GetComponent<UILabel>(gameObject, "List/pivot/TitleLabel");
        
        _c._goNewActive = util.Find(gameObject, "tab/btn_active/new");
        _c._goNewPassive = util.Find(gameObject, "tab/btn_passive/new");
        _c._goNewArtifact = util.Find(gameObject, "tab/btn_artifact/new");

        _c._goLockPassiveSkill = util.Find(gameObject, "tab/btn_passive/disable");
        _c._wtlLockPassiveSkill = util.GetComponent<WT_Localize>(gameObject, "tab/btn_passive/disable/label");

        _c._goLockActiveSkill = util.Find(gameObject, "tab/btn_active/disable");
        _c._wtlLockActiveSkill = util.GetComponent<WT_Localize>(gameObject, "tab/btn_active/disable/label");

        _c._goLockArtifact = util.Find(gameObject, "tab/btn_artifact/disable");
        _c._wtlLockArtifact = util.GetComponent<WT_Localize>(gameObject, "tab/btn_artifact/disable/label");

        // Each tab button gets its own handler, and all of them except the shop handler also clear
        // that tab's badge.
        UIEventListener.Get(util.Find(gameObject, "tab/btn_active")).onClick = OnClick_btn_active;
        UIEventListener.Get(util.Find(gameObject, "tab/btn_passive")).onClick = OnClick_btn_passive;
        UIEventListener.Get(util.Find(gameObject, "tab/btn_artifact")).onClick = OnClick_btn_artifact;
        UIEventListener.Get(util.Find(gameObject, "tab/btn_shop")).onClick = OnClick_btn_shop;
    }

    public void Initialize()
    {
        // The flag makes binding happen once, so a later Initialize call only hides the panel and
        // adds no second UIGridReuse or handler set.
        if (!_bindComponent)
        {
            InitComponent();
            _bindComponent = true;
        }

        _c._goList.SetActive(false);
    }

    /// <summary>
    /// The event handlers use references bound by InitComponent, so Initialize must have run before
    /// these events arrive. Subscribing here and removing in OnDisable keeps a disabled menu from
    /// reacting.
    /// </summary>
    private void OnEnable()
    {
        EH.ON_STAGE_CLEAR += ON_STAGE_CLEAR;
        EH.ON_GAMESCENE_START += ON_GAMESCENE_START;
    }

    private void OnDisable()
    {
        EH.ON_STAGE_CLEAR -= ON_STAGE_CLEAR;
        EH.ON_GAMESCENE_START -= ON_GAMESCENE_START;
    }

    void ON_STAGE_CLEAR(int stage)
    {
        RefreshRedBall();
        RefreshLock();
    }

    void ON_GAMESCENE_START()
    {
        RefreshRedBall();
        RefreshLock();
    }

    /// <summary>
    /// Hides all three badges but leaves the flags stored in RedBallHelper as they are, unlike a
    /// tab click, which clears the flag too.
    /// </summary>
    public void ResetRedBall()
    {
        _c._goNewActive.SetActive(false);
        _c._goNewPassive.SetActive(false);
        _c._goNewArtifact.SetActive(false);
    }

    /// <summary>
    /// Each badge mirrors the flag RedBallHelper holds for its tab; the shop tab has no badge.
    /// </summary>
    void RefreshRedBall()
    {
        _c._goNewActive.SetActive(RedBallHelper.GetActiveRedBall(RedBallHelper.TYPE.ACTIVE_SKILL));
        _c._goNewPassive.SetActive(RedBallHelper.GetActiveRedBall(RedBallHelper.TYPE.PASSIVE_SKILL));
        _c._goNewArtifact.SetActive(RedBallHelper.GetActiveRedBall(RedBallHelper.TYPE.ARTIFACT));
    }

    /// <summary>
    /// Shows a tab's lock overlay only when the player has no rebirths and the current stage is
    /// below that tab's unlock stage, and a missing rebirth record counts as none. With no
    /// rebirths, stage 4 and a passive unlock stage of 10, the passive overlay shows with 10 on its
    /// label; at stage 10, or after any rebirth, it hides.
    /// </summary>
    public void RefreshLock()
    {
        var rebirth = AchivementHelper.GetUserAchivementInfo(ACHIVEMENT_TYPE.REBIRTH_COUNT);
        var isMallUser = rebirth != null && (int)rebirth.value > 0;

        var passiveStage = DataManager.Instance._stageDesignInfo.passiveSkillUnlockStage;
        var activeStage = DataManager.Instance._stageDesignInfo.activeSkillUnlockStage;
        var artifactStage = DataManager.Instance._stageDesignInfo.artifactUnlockStage;

        var stage = GameGlobal.Instance._ingameData._curStage;

        _c._goLockPassiveSkill.SetActive(isMallUser == false && stage < passiveStage);
        _c._goLockActiveSkill.SetActive(isMallUser == false && stage < activeStage);
        _c._goLockArtifact.SetActive(isMallUser == false && stage < artifactStage);

        // Each label is updated only while its overlay is visible.
        if (_c._goLockPassiveSkill.activeSelf)
            _c._wtlLockPassiveSkill.Set(passiveStage);

        if (_c._goLockActiveSkill.activeSelf)
            _c._wtlLockActiveSkill.Set(activeStage);

        if (_c._goLockArtifact.activeSelf)
            _c._wtlLockArtifact.Set(artifactStage);
    }

    public void Refresh()
    {
        if (_tabType == TAB_TYPE.PASSIVE)
        {
            _c._gridReuse.Refresh(GameGlobal.Instance._ingameData._lstPassiveSkill.Count);
            _c._lblTitle.text = StringManager.Instance.Get("passive_skill");
        }
        else if (_tabType == TAB_TYPE.ACTIVE)
        {
            _c._gridReuse.Refresh(GameGlobal.Instance._ingameData._lstActiveSkill.Count);
            _c._lblTitle.text = StringManager.Instance.Get("active_skill");
        }
        else if (_tabType == TAB_TYPE.ARTIFACT)
        {
            // Two fixed rows come first, the rebirth entry at row 0 and the artifact gacha entry
            // at row 1, so 3 owned artifacts give 5 rows.
            _c._gridReuse.Refresh(GameGlobal.Instance._ingameData._lstUserArtifact.Count + 2);
            // The title includes the total damage bonus from artifacts, formatted by
            // gameutil.GetNumberString.
            string totalDamage = gameutil.GetNumberString(ArtifactHelper.GetAddDamageByArtifact());
            _c._lblTitle.text = StringManager.Instance.Get("artifact_title", totalDamage);
        }
        else if (_tabType == TAB_TYPE.SHOP)
        {
            _c._gridReuse.Refresh(DataManager.Instance._lstShopInfo.Count);
            _c._lblTitle.text = StringManager.Instance.Get("shop");
        }
    }

    /// <summary>
    /// The row index counts from 0 into the same list whose Count Refresh gave the grid for the
    /// current tab.
    /// </summary>
    private void OnGridItemActive(int index, GameObject go)
    {
        var item = util.GetOrAddComponent<ITEM_GameMenu>(go);

        if (_tabType == TAB_TYPE.PASSIVE)
        {
            item.Initialize(GameGlobal.Instance._ingameData._lstPassiveSkill[index]);
        }
        else if (_tabType == TAB_TYPE.ACTIVE)
        {
            item.Initialize(GameGlobal.Instance._ingameData._lstActiveSkill[index]);
        }
        else if (_tabType == TAB_TYPE.ARTIFACT)
        {
            if (index == 0)
            {
                item.InitializeRebirth();
            }
            else if (index == 1)
            {
                item.InitializeArtifactGacha();
            }
            else
            {
                // Shifted by 2 to skip the two fixed rows, so row 4 shows owned artifact 2.
                item.Initialize(GameGlobal.Instance._ingameData._lstUserArtifact[index - 2]);
            }
        }
        else if (_tabType == TAB_TYPE.SHOP)
        {
            item.Initialize(DataManager.Instance._lstShopInfo[index]);
        }
    }

    /// <summary>
    /// Shared first step of every tab click. It sets the tab before the caller's Refresh, shows the
    /// panel, blocks other input through InputManager until close and hooks the close button into
    /// BackButtonController.
    /// </summary>
    void ProcessBtnClick(TAB_TYPE tabType)
    {
        _tabType = tabType;
        _c._goList.SetActive(true);

        InputManager.Instance._lock = true;
        BackButtonController.Add(util.Find(gameObject, "List/pivot/closePanel/btn_close"), OnClick_btn_close);
    }

    private void OnClick_btn_passive(GameObject go)
    {
        // Reports the click as a skill button; the active and artifact tabs send the same type.
        EH.Send(EH.ON_CLICK_BUTTON, CLICK_BUTTON_TYPE.SKILL);

        ProcessBtnClick(TAB_TYPE.PASSIVE);
        RedBallHelper.SetActiveRedBall(RedBallHelper.TYPE.PASSIVE_SKILL, false);
        _c._goNewPassive.SetActive(false);
        Refresh();
    }

    private void OnClick_btn_active(GameObject go)
    {
        EH.Send(EH.ON_CLICK_BUTTON, CLICK_BUTTON_TYPE.SKILL);

        ProcessBtnClick(TAB_TYPE.ACTIVE);
        RedBallHelper.SetActiveRedBall(RedBallHelper.TYPE.ACTIVE_SKILL, false);
        _c._goNewActive.SetActive(false);
        Refresh();
    }

    private void OnClick_btn_artifact(GameObject go)
    {
        EH.Send(EH.ON_CLICK_BUTTON, CLICK_BUTTON_TYPE.SKILL);

        ProcessBtnClick(TAB_TYPE.ARTIFACT);
        RedBallHelper.SetActiveRedBall(RedBallHelper.TYPE.ARTIFACT, false);
        _c._goNewArtifact.SetActive(false);
        Refresh();
    }

    /// <summary>
    /// Unlike the other tabs, this one sends no click event and clears no badge.
    /// </summary>
    private void OnClick_btn_shop(GameObject go)
    {
        ProcessBtnClick(TAB_TYPE.SHOP);
        Refresh();
    }

    /// <summary>
    /// Leaves _tabType unchanged; the next tab click overwrites it.
    /// </summary>
    private void OnClick_btn_close(GameObject go)
    {
        _c._goList.SetActive(false);
        InputManager.Instance._lock = false;
    }

    /// <summary>
    /// Passes null because the close handler never reads its argument.
    /// </summary>
    public void Hide()
    {
        OnClick_btn_close(null);
    }
}
