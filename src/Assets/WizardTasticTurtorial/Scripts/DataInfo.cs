/*
 * Holds serializable records for game tables (blocks and maps, stage tuning, units, enemies, shop
 * items, active and passive skills, rebirth, artifacts, achievements, map resources, click buffs,
 * tutorials) and the per-user progress records that point at them by id and level. Most are plain
 * field bags; the few with logic push changes out through EH events. Setting an achievement's
 * value asks DataManager for the following level rows and announces each threshold crossed.
 * ClickBuffInfo.Reparsing must run after loading to turn its raw string and int fields into typed
 * ones, and UserClickBuffInfo.SetState refreshes buffs through StageHelper and may enable auto
 * drag in the game scene.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class BlockInfo
{
    public BLOCK_TYPE type = BLOCK_TYPE.NONE;
    public BLOCK_PASS_DIR passDir1 = BLOCK_PASS_DIR.NONE;
    public BLOCK_PASS_DIR passDir2 = BLOCK_PASS_DIR.NONE;
}

[Serializable]
public class MapInfo
{
    public int width = 0;
    public List<BlockInfo> blocks = new List<BlockInfo>();
}

[Serializable]
public class StageDesignInfo
{
    public int bossStageDuration;
    public float spawnDuration;
    public float addUnitAttackPowerPerLevel;
    public float addEnemyHPRatioPerStage;
    public float addEnemyHPRatioPerRound;
    public double goldIncreaseRatioPerStage;
    public double goldIncreaseRatioPerRound;
    public int rebirthStage;
    public int mimicProb;
    public int activeSkillUnlockStage;
    public int artifactUnlockStage;
    public int firstArtifact;
    public int passiveSkillUnlockStage;
    public int adUnlockStage;
    public int interstitialAchivementProb;
    public int interstitialAchivementRewardProb;
    public int interstitialSkillProb;
    public int interstitialSkillUpgradeProb;
    public int interstitialDelay;
    public int interstitialCoolTime;
    public int interstitialStageLimit;
}

[Serializable]
public class UnitInfo
{
    public int id;
    public UNIT_TYPE type;
    public float attackRange;
    public float attackDuration;
    public double attackPower;
    public float criticalRatio;
    public float criticalDamageMin;
    public float criticalDamageMax;
    public float projectileSpeed;
    public float projectileAccel;
    public string unitResource;
    public string projectileResource;
}

[Serializable]
public class EnemyInfo
{
    public int id;
    public int stage;
    public bool isBoss = false;
    public ENEMY_TYPE type;
    public string strType;
    public float speed;
    public double baseHp;
    public double baseGold;
    public float scale;
    public string unitResource;
}

[Serializable]
public class ShopInfo
{
    public int id;
    public SHOP_TYPE type;
    public string strType;
    public string name;
    public string desc;
    public int priceType;
    public int price;
    public int value;
    public string icon;
}

[Serializable]
public class User_ActiveSkill
{
    public int id = 0;
    public int level = 0;
}

/// <summary>
/// Pairs an active skill upgrade id with a level; since it is a struct of two ints, two instances
/// built from the same numbers are equal under the default ValueType equality and hash code.
/// </summary>
public struct ActiveSkillLevelInfoKey
{
    public int _activeSkillUpgradeId;
    public int _level;

    public ActiveSkillLevelInfoKey(int activeSkillUpgradeId, int level)
    {
        _activeSkillUpgradeId = activeSkillUpgradeId;
        _level = level;
    }
}

[Serializable]
public class ActiveSkillLevelInfo
{
    public int activeSkillId;
    public int level;
    public float value;
    public double gold;
}

[Serializable]
public class PassiveSkillLevelInfo
{
    public int level;
    public double value;
    public double value2;
    public double gold;
}

[Serializable]
public class PassiveSkillInfo
{
    public int id;
    public int use;
    public PASSIVE_SKILL_TYPE type;
    public string strType;
    public int activeStage;
    public string name;
    public string desc;
    public string icon;
    public int _maxLevel; // PassiveSkillLevelInfo 의 개수
}

[Serializable]
public class User_PassiveSkill
{
    public int id = 0;
    public int level = 0;
}

[Serializable]
public class StageSpawnInfo
{
    public int stage;
    public int count;
}

[Serializable]
public class RebirthInfo
{
    public int stage;
    public int gas;
}

[Serializable]
public class User_Artifact
{
    public int id = 0;
    public int level = 0;
}

[Serializable]
public class ArtifactInfo
{
    public int id = 0;
    public int gachaProb;
    public ARTIFACT_TYPE type;
    public string strType;
    public string strArg;
    /// <summary>
    /// Unity's serializer does not serialize Dictionary fields, so this starts empty after
    /// deserialization and holds only what code adds to it.
    /// </summary>
    public Dictionary<ARTIFACT_ARG_TYPE, double> arg = new Dictionary<ARTIFACT_ARG_TYPE, double>();
    public string name;
    public string desc1;
    public string desc2;
    public string icon;
    public int _maxLevel; // ArtifactLevelInfo 의 개수
}

public struct ArtifactLevelInfoKey
{
    public int _artifactId;
    public int _level;

    public ArtifactLevelInfoKey(int artifactId, int level)
    {
        _artifactId = artifactId;
        _level = level;
    }
}

[Serializable]
public class ArtifactLevelInfo
{
    public int artifactId;
    public int level;
    public int upgradeGas;
    public int value;
    public double addDamage;
}

[Serializable]
public class ArtifactGachaInfo
{
    public int count;
    public int buyGas;
}

[Serializable]
public class ArtifactSellInfo
{
    public int count;
    public int resetCash;
}

[Serializable]
public class ArtifactStageInfo
{
    public int stage;
    public int bonusGas;
    public int rebirthGas;
}

[Serializable]
public class User_Achivement
{
    public int id = 0;
    public int level = 0;
    [SerializeField]
    private double value_ = 0.0;
    public double value {
        // Stores the new value, then walks level rows from level + 1 upward. Example: level 2,
        // rows for levels 3 and 4 at 100 and 200, value moving from 150 to 250: level 3 is skipped
        // without an event because the old value already passed it, level 4 fires
        // ON_ACHIVEMENT_COMPLETED, and the missing level 5 row ends the loop. The level field
        // itself is not changed here.
        set {
            double oldValue = value_;
            value_ = value;

            // Fires on every assignment, even when the new value equals the old one, and before
            // any completion events.
            EH.Send<User_Achivement>(EH.ON_ACHIVEMENT_VALUE_CHANGED, this);

            int nextLevel = level + 1;
            while (true) {
                var info = DataManager.Instance.GetAchivementLevelInfo(id, nextLevel);
                // A missing row means the walk has gone past the last defined level, which ends
                // the loop.
                if (info == null) break;

                if (value_ >= info.value && oldValue < info.value) {
                    //완료 이벤트
                    EH.Send<AchivementLevelInfo>(EH.ON_ACHIVEMENT_COMPLETED, info);
                    nextLevel++;
                } else if (value_ < info.value) {
                    // Once a threshold is not reached, no higher level is checked, so thresholds
                    // are assumed to rise with level.
                    break;
                } else {
                    nextLevel++;
                }
            }
        }
        get {
            return value_;
        }
    }
}

[Serializable]
public class AchivementInfo
{
    public int id;
    public string strType;
    public ACHIVEMENT_TYPE type;
    public string desc;
    public string icon;
    public int _maxLevel; // AchivementLevelInfo 의 개수
}

public struct AchivementLevelInfoKey
{
    public int _achivementId;
    public int _level;

    public AchivementLevelInfoKey(int achivementId, int level)
    {
        _achivementId = achivementId;
        _level = level;
    }
}

[Serializable]
public class AchivementLevelInfo
{
    public int achivementId;
    public int level;
    public double value;
    public int rewardCash;
}

[Serializable]
public class MapResourceSetInfo
{
    public int id;
    public string bg;
    public string bgm;
    public string spawnTile;
    public string unitTile;
}

[Serializable]
public class ClickBuffDataInfo
{
    public int stageLimit;
    public int respawnTimeMinLimit; //초  버프 등장 간격 최소
    public int respawnTimeMaxLimit; //초  버프 등장 간격 최대
    public int remainTime;          //초  버프 남은 시간
}

[Serializable]
public class ClickBuffInfo
{
    public int id;
    [SerializeField]
    private string strType;
    public CLICK_BUFF_TYPE type;
    public int prob;    //등장 확률
    [SerializeField]
    private int intIsShowAd; //광고 보여주고 버프 발동시 보상인지
    public bool isShowAd;    //광고 보여주고 버프 발동시 보상인지
    public int duration;
    public float value;
    public string name;
    public string desc;
    public string desc_increase;
    public string addDesc;
    public string icon;

    public void Reparsing()
    {
        // Enum.Parse throws if strType is null or is not a CLICK_BUFF_TYPE member name, and it is
        // case-sensitive.
        type = (CLICK_BUFF_TYPE)Enum.Parse(typeof(CLICK_BUFF_TYPE), strType);
        // Only exactly 1 gives true; 0 or any other number gives false.
        isShowAd = intIsShowAd == 1;
    }
}

public class UserClickBuffInfo
{
    public long seq;
    public ClickBuffInfo info;
    public USER_CLICK_BUFF_STATE state { get; private set; }
    public float elapsed;
    public void SetState(USER_CLICK_BUFF_STATE state)
    {
        this.state = state;
        // Entering ON_BUFF restarts elapsed at zero; other states leave elapsed and auto drag
        // untouched.
        if (state == USER_CLICK_BUFF_STATE.ON_BUFF) {
            elapsed = 0f;
            // For FEVER_TIME and FUSION only, auto drag is switched on here; nothing in this
            // method switches it off.
            if (info.type == CLICK_BUFF_TYPE.FEVER_TIME || info.type == CLICK_BUFF_TYPE.FUSION) {
                GameGlobal.Instance._gameScene.SetActiveAutoDrag(true);
            }
        }
        // Runs on every call, including one that repeats the current state, so listeners may see
        // the same state twice.
        StageHelper.RefreshBuff();
        EH.Send<UserClickBuffInfo>(EH.ON_CLICK_BUFF_STATE_CHANGED, this);
    }
}


[Serializable]
public class TutorialInfo
{
    public int id;
    public string strCondition;
    public string prefab;

    /// <summary>
    /// As with ArtifactInfo.arg, Unity serialization leaves this dictionary empty; its entries come
    /// only from code.
    /// </summary>
    public Dictionary<TUTORIAL_CONDITION_TYPE, double> condition = new Dictionary<TUTORIAL_CONDITION_TYPE, double>();
}
