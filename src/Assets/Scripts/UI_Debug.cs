/*
 * A debug panel of sixteen buttons, eight under AnchorBottom and eight under AnchorTop, each bound
 * by path to a handler. Most handlers change game data, the stage, ads, auto-drag or the time
 * scale directly, and many report the change with a toast. Initialize must run before any button
 * responds.
 */
using UnityEngine;

public class UI_Debug : MonoBehaviour
{
    class Comp
    {
    }

    /////////////////////////////////////////////////////////////////////////////
    private Comp _c = new Comp();

    static AdManager.CALLBACK_AD_REWARD gv;

    private void InitComponent()
    {

        // These paths must match the panel's hierarchy; the result of util.Find goes straight to
        // UIEventListener.Get.
        UIEventListener.Get(util.Find(gameObject, "AnchorBottom/btns/btn1")).onClick = OnClick_Btn1;
        UIEventListener.Get(util.Find(gameObject, "AnchorBottom/btns/btn2")).onClick = OnClick_Btn2;
        UIEventListener.Get(util.Find(gameObject, "AnchorBottom/btns/btn3")).onClick = OnClick_Btn3;
        UIEventListener.Get(util.Find(gameObject, "AnchorBottom/btns/btn4")).onClick = OnClick_Btn4;
        UIEventListener.Get(util.Find(gameObject, "AnchorBottom/btns/btn5")).onClick = OnClick_Btn5;
        UIEventListener.Get(util.Find(gameObject, "AnchorBottom/btns/btn6")).onClick = OnClick_Btn6;
        UIEventListener.Get(util.Find(gameObject, "AnchorBottom/btns/btn7")).onClick = OnClick_Btn7;
        UIEventListener.Get(util.Find(gameObject, "AnchorBottom/btns/btn8")).onClick = OnClick_Btn8;

        UIEventListener.Get(util.Find(gameObject, "AnchorTop/btns/btn1")).onClick = OnClick_BtnTop1;
        UIEventListener.Get(util.Find(gameObject, "AnchorTop/btns/btn2")).onClick = OnClick_BtnTop2;
        UIEventListener.Get(util.Find(gameObject, "AnchorTop/btns/btn3")).onClick = OnClick_BtnTop3;
        UIEventListener.Get(util.Find(gameObject, "AnchorTop/btns/btn4")).onClick = OnClick_BtnTop4;
        UIEventListener.Get(util.Find(gameObject, "AnchorTop/btns/btn5")).onClick = OnClick_BtnTop5;
        UIEventListener.Get(util.Find(gameObject, "AnchorTop/btns/btn6")).onClick = OnClick_BtnTop6;
        UIEventListener.Get(util.Find(gameObject, "AnchorTop/btns/btn7")).onClick = OnClick_BtnTop7;
        UIEventListener.Get(util.Find(gameObject, "AnchorTop/btns/btn8")).onClick = OnClick_BtnTop8;
    }

    /////////////////////////////////////////////////////////////////////////////
    public void Initialize()
    {
        InitComponent();
    }

    

    /// <summary>
    /// A thin wrapper so that every handler reports through PopupManager's toast.
    /// </summary>
    public void ShowToast(string text)
    {
        PopupManager.ShowToast(text);
    }

    /////////////////////////////////////////////////////////////////////////////
    private void OnClick_Btn1(GameObject go)
    {
        GameGlobal.Instance._gameScene.SpawnNewUnit();
    }

    private void OnClick_Btn2(GameObject go)
    {
    }


    private void OnClick_Btn3(GameObject go)
    {
        GameGlobal.Instance._ingameData._cash += 1000;
        ShowToast("보석 증가:1000");
    }

    private void OnClick_Btn4(GameObject go)
    {
        // Changes the current stage by one, and the toast shows the new value; Btn5 below does the
        // reverse.
        GameGlobal.Instance._ingameData._curStage++;
        ShowToast(string.Format("스테이지 증가:{0}", GameGlobal.Instance._ingameData._curStage));
    }

    private void OnClick_Btn5(GameObject go)
    {
        GameGlobal.Instance._ingameData._curStage--;
        ShowToast(string.Format("스테이지 감소:{0}", GameGlobal.Instance._ingameData._curStage));
    }

    private void OnClick_Btn6(GameObject go)
    {
        GameGlobal.Instance._ingameData._gas += 1000;
        ShowToast("가스 증가:1000");
    }

    private void OnClick_Btn7(GameObject go)
    {
        // Grants 100 times the stage's total enemy gold and refreshes the wallet so the new amount
        // shows at once.
        double gold = StageHelper.GetEnemyTotalGold() * 100;
        GameGlobal.Instance._ingameData._gold += gold;
        ShowToast("골드 증가:" + gameutil.GetNumberString(gold));
        GameGlobal.Instance._gameScene._ui.RefreshWallet();
    }


    private void OnClick_Btn8(GameObject go)
    {
        GameGlobal.Instance._gameScene.ToNextRound();
    }

    /////////////////////////////////////////////////////////////////////////////
    private void OnClick_BtnTop1(GameObject go)
    {
        ShowToast("환생");
        GameGlobal.Instance._gameScene.Rebirth(true);
    }

    private void OnClick_BtnTop2(GameObject go)
    {
        // Requests an ad with the CASH_5 reward type. 5 cash is added only when the ad succeeds
        // and reports that same reward type.
        AdManager.Instance.ShowAd(AdManager.AD_REWARD_TYPE.CASH_5, (x, y) =>
        {
            if (x != AdManager.AD_SHOW_RESULT.SUCCESS)
            {
                return;
            }

            if (y == AdManager.AD_REWARD_TYPE.CASH_5)
            {
                GameGlobal.Instance._ingameData._cash += 5;
                GameGlobal.Instance._gameScene._ui.RefreshWallet();
            }
        });
    }


    private void OnClick_BtnTop3(GameObject go)
    {

        GameGlobal.Instance._ingameData._cash += 100;
        GameGlobal.Instance._gameScene._ui.RefreshWallet();
    }

    private void OnClick_BtnTop4(GameObject go)
    {
        // Sets the scene's debug flag and the live auto-drag state together; BtnTop5 turns both
        // on.
        GameGlobal.Instance._gameScene._debugAutoDrag = false;
        GameGlobal.Instance._gameScene.SetActiveAutoDrag(false);
        ShowToast("Autodrag:" + false);
    }

    private void OnClick_BtnTop5(GameObject go)
    {
        GameGlobal.Instance._gameScene._debugAutoDrag = true;
        GameGlobal.Instance._gameScene.SetActiveAutoDrag(true);
        ShowToast("Autodrag:" + true);
    }

    private void OnClick_BtnTop6(GameObject go)
    {
        // Changes Unity's global time scale by 0.5 per tap: BtnTop6 takes it from 1 to 0.5 and
        // BtnTop7 from 1 to 1.5. Anything scaled by Time.deltaTime follows the new value.
        Time.timeScale -= 0.5f;
        ShowToast("TimeScale:" + Time.timeScale);
    }

    private void OnClick_BtnTop7(GameObject go)
    {
        Time.timeScale += 0.5f;
        ShowToast("TimeScale:" + Time.timeScale);
    }


    private void OnClick_BtnTop8(GameObject go)
    {
    }



}
