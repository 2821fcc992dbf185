/*
 * Static cache of combat and reward multipliers, built from the current stage and round, active
 * skills, passive skills, click buffs and artifacts. It also holds stage formulas for enemy HP,
 * gold, color, spawn level and mimic chance. RefreshBuff recomputes the cached properties.
 * GetEnemyGold and IsMimic read those cached values, so they reflect the state as of the last
 * RefreshBuff. Percent values from data are scaled by 0.01. Values are summed within a source and
 * multiplied across sources.
 */
using UnityEngine;
using System;

public static class StageHelper
{
	// 스테이지, 라운드
	public static int _curStage { get { return GameGlobal.Instance._ingameData._curStage; } }
	public static int _curRound { get { return GameGlobal.Instance._ingameData._curRound; } }

	// 버프 비율
	public static double _normalGoldBuffRatio { get; private set; }
	public static double _bossGoldBuffRatio { get; private set; }
	public static double _mimicGoldBuffRatio { get; private set; }
	public static double _attackPowerBuffRatio{ get; private set; }
	public static double _attackPowerPlus { get; private set; }
	public static float _attackDurationBuffRatio { get; private set; }
	public static float _criticalBuffRatio { get; private set; }
	public static float _criticalDamageMaxRatio { get; private set; }
	public static int _additionalMimicProb{ get; private set; }
	public static double _goldShowerGold{ get; private set; }

	#region 스택별 버프 계산

	public static void RefreshBuff()
	{
		SetCriticalDamageMaxBuffRatio ();
		SetCriticalBuffRatio ();
		SetAttackDurationBuffRatio ();
		SetAttackPowerBuffRatio ();
		SetAttackPowerPlus ();
		SetGoldBuffRatio ();
		SetAdditionalMimicProb ();
		SetGoldShower ();
	}

	static void SetCriticalDamageMaxBuffRatio()
	{
		_criticalDamageMaxRatio = 0f;

		// If several critical-damage artifacts are owned, only the first one's level value is used
		// because of the break.
		foreach (var e in GameGlobal.Instance._ingameData._lstUserArtifact)
		{
			ArtifactInfo info = DataManager.Instance._dicArtifactInfo[e.id];
			if (info.type == ARTIFACT_TYPE.INCREASE_CRITICAL_DAMAGE)
			{
				ArtifactLevelInfo levelInfo = DataManager.Instance.GetArtifactLevelInfo(e.id, e.level);
				_criticalDamageMaxRatio = levelInfo.value;
				break;
			}
		}
	}

	static void SetCriticalBuffRatio()
	{
		_criticalBuffRatio = 0;

		// 세레나의 축복 크리티컬 확률 증가
		float val = 0;
		foreach (var e in GameGlobal.Instance._ingameData._lstActiveSkill) {
			if (e._state != ActiveSkill.STATE.PLAYING) continue;

			if (e._info.type == ACTIVE_SKILL_TYPE.CRITICAL_RATIO_INCREASE) {
				val += e._value;
			}
		}
		// Playing skills are summed, for example values 10 and 5 give 0.15. Click buffs below add
		// to this rather than multiply.
		_criticalBuffRatio = 0.01f * val;

		// 유저 클릭 버프
		val = 0;
		foreach( var e in ClickBuffManager.Instance._lstUserClickBuffInfo)
		{
			if (e.state != USER_CLICK_BUFF_STATE.ON_BUFF)
				continue;
			if (e.info.type == CLICK_BUFF_TYPE.CRITICAL_RATIO_INCREASE) {
				val += e.info.value;
			}
		}
		_criticalBuffRatio += 0.01f * val;
	}

	static void SetAttackDurationBuffRatio()
	{
		_attackDurationBuffRatio = 1;

		// 엘레니의 숨결 공격속도 증가
		float val = 0;
		foreach (var e in GameGlobal.Instance._ingameData._lstActiveSkill) {
			if (e._state != ActiveSkill.STATE.PLAYING) continue;

			if (e._info.type == ACTIVE_SKILL_TYPE.ATTACK_SPEED_INCRESE) {
				val += e._value;
			}
		}
		// Starts at 1, and each of the three sources multiplies by (1 + percent/100). Example:
		// active 20, passive 10 and click 0 give 1.2 × 1.1 × 1.0 = 1.32.
		_attackDurationBuffRatio = 1f + 0.01f * val;

		// 패시브 스킬 공격속도
		val = 0;
		foreach( var e in GameGlobal.Instance._ingameData._lstPassiveSkill)
		{
			if( e._info.type == PASSIVE_SKILL_TYPE.ATTACK_SPEED_INCRESE){
				val += (float)e._value;
			}
		}
		_attackDurationBuffRatio *= 1f + 0.01f * val;

		// 유저 클릭 버프
		val = 0;
		foreach( var e in ClickBuffManager.Instance._lstUserClickBuffInfo)
		{
			if (e.state != USER_CLICK_BUFF_STATE.ON_BUFF)
				continue;

			if( e.info.type == CLICK_BUFF_TYPE.ATTACK_SPEED_INCRESE){
				val += e.info.value;
			}
		}
		_attackDurationBuffRatio *= 1f + 0.01f * val;
	}

	static void SetAttackPowerBuffRatio()
	{
		_attackPowerBuffRatio = 1;

		double val = 0;
		//	루비이아르의 가호
		foreach (var e in GameGlobal.Instance._ingameData._lstActiveSkill) {
			if (e._state != ActiveSkill.STATE.PLAYING) continue;

			if (e._info.type == ACTIVE_SKILL_TYPE.ATTACK_POWER_INCREASE) {
				val += e._value;
				// Unlike critical and speed, only the first playing attack-power active skill
				// counts. The passive loop below likewise takes only the first match.
				break;
			}
		}
		_attackPowerBuffRatio = 1d + 0.01d * val;

		// 패시브 스킬
		val = 0;
		foreach( var e in GameGlobal.Instance._ingameData._lstPassiveSkill)
		{
			if( e._info.type != PASSIVE_SKILL_TYPE.ATTACK_POWER_INCREASE)
				continue;
			val += e._value;
			break;
		}
		_attackPowerBuffRatio *= 1d + 0.01d * val;

		// 유저 클릭 버프
		val = 0;
		foreach( var e in ClickBuffManager.Instance._lstUserClickBuffInfo)
		{
			if (e.state != USER_CLICK_BUFF_STATE.ON_BUFF)
				continue;
			if( e.info.type == CLICK_BUFF_TYPE.ATTACK_POWER_INCREASE)
			{
				val += e.info.value;
			}
		}
		_attackPowerBuffRatio *= 1d + 0.01d * val;

		// 아티펙트
		val = 0;
		foreach (var e in GameGlobal.Instance._ingameData._lstUserArtifact) {
			ArtifactLevelInfo info = DataManager.Instance.GetArtifactLevelInfo( e.id, e.level);
			// Every owned artifact adds its addDamage, whatever its type, and the total forms one
			// multiplier.
			val += info.addDamage;
		}
		_attackPowerBuffRatio *= 1d + 0.01d * val;

	}

	static void SetAttackPowerPlus()
	{
		foreach (var e in GameGlobal.Instance._ingameData._lstPassiveSkill) {
			if (e._info.type != PASSIVE_SKILL_TYPE.ATTACK_POWER_PLUS)
				continue;
			// With several ATTACK_POWER_PLUS passives, the last one in the list wins.
			_attackPowerPlus = e._value;
		}
	}

	static void SetGoldBuffRatio()
	{
		// 스테이지 + 라운드 버프
		double baseStageGoldRatio = Math.Pow( DataManager.Instance._stageDesignInfo.goldIncreaseRatioPerStage, _curStage-1);
		double baseRoundGoldRatio = Math.Pow( DataManager.Instance._stageDesignInfo.goldIncreaseRatioPerRound, _curRound-1);
		// 아티펙트
		double artifactNormalGoldRatio = 1d;
		double artifactBossGoldRatio = 1d;
		double artifactMimicGoldRatio = 1d;
		foreach (var e in GameGlobal.Instance._ingameData._lstUserArtifact) {
			ArtifactInfo info = DataManager.Instance._dicArtifactInfo[e.id];
			if (info.type == ARTIFACT_TYPE.INCREASE_MONSTER_DROP_GOLD) {
				ArtifactLevelInfo levelInfo = DataManager.Instance.GetArtifactLevelInfo(e.id, e.level);
				// The artifact's arg holds the enemy type as a number, cast through int into
				// ENEMY_TYPE.
				ENEMY_TYPE enemyType = (ENEMY_TYPE)(int)info.arg[ARTIFACT_ARG_TYPE.ENEMY_TYPE];
				if (enemyType == ENEMY_TYPE.NORMAL) {
					artifactNormalGoldRatio += levelInfo.value * 0.01d;
				} else if (enemyType == ENEMY_TYPE.BOSS) {
					artifactBossGoldRatio += levelInfo.value * 0.01d;
				} else if (enemyType == ENEMY_TYPE.MIMIC) {
					artifactMimicGoldRatio += levelInfo.value * 0.01d;
				}
			}
		}

		// Example: stage factor 1.21, round factor 1.0 and a +30% normal artifact give 1.21 × 1.0
		// × 1.3 = 1.573.
		_normalGoldBuffRatio = baseStageGoldRatio * baseRoundGoldRatio * artifactNormalGoldRatio;
		_bossGoldBuffRatio = baseStageGoldRatio * baseRoundGoldRatio * artifactBossGoldRatio;
		_mimicGoldBuffRatio = baseStageGoldRatio * baseRoundGoldRatio * artifactMimicGoldRatio;
	}

	static void SetAdditionalMimicProb()
	{
		_additionalMimicProb = 0;
		foreach (var e in GameGlobal.Instance._ingameData._lstUserArtifact) {
			ArtifactInfo info = DataManager.Instance._dicArtifactInfo[e.id];
			if (info.type == ARTIFACT_TYPE.INCREASE_MIMIC_SPAWN_PROB) {
				ArtifactLevelInfo levelInfo = DataManager.Instance.GetArtifactLevelInfo(e.id, e.level);
				// The last matching artifact wins. Its value is in percentage points that IsMimic
				// adds to mimicProb.
				_additionalMimicProb = levelInfo.value;
			}
		}
	}

	static void SetGoldShower()
	{
		var skill = GameGlobal.Instance._ingameData._lstActiveSkill.Find (x => x._info.type == ACTIVE_SKILL_TYPE.GOLD_SHOWER);
		bool enable = skill != null && skill._state == ActiveSkill.STATE.PLAYING;
		if (enable) {
			// Gold shower pays skill._value percent of the current stage and round's total enemy
			// gold, and only while that skill is PLAYING.
			_goldShowerGold = GetEnemyTotalGold () * skill._value * 0.01d;
		} else {
			_goldShowerGold = 0d;
		}
	}

	#endregion

	public static bool IsBoss()
	{
		// The boss round is the round whose number equals bossStageDuration.
		return DataManager.Instance._stageDesignInfo.bossStageDuration == _curRound;
	}

	#region 수치 계산

	public static double GetEnemyDamage( Enemy enemy)
	{
		return 0;
	}

	public static double GetNormalEnemyGold( Enemy enemy)
	{
		return enemy._info.baseGold * _normalGoldBuffRatio;
	}

	public static double GetEnemyGold( Enemy enemy)
	{
		// Boss is checked first, so an enemy flagged as both boss and mimic uses the boss ratio.
		if( enemy._isBoss){
			return enemy._info.baseGold * _bossGoldBuffRatio;
		}
		else if( enemy._isMimic) {
			return enemy._info.baseGold * _mimicGoldBuffRatio;
		}
		else {
			return enemy._info.baseGold * _normalGoldBuffRatio;
		}
	}

	/// <summary>
	/// 각 라운드별 몬스터 체력
	/// </summary>
	/// <returns>The enemy hp.</returns>
	/// <param name="stage">Stage.</param>
	/// <param name="round">Round.</param>
	public static double GetEnemyHp( int stage, int round, bool isBoss)
	{
		int enemyStage = GetEnemyStage (stage);
		// GetEnemyStage picks which enemy entry to use, while the stage and round powers below
		// scale its HP.
		EnemyInfo info = isBoss ? DataManager.Instance._dicEnemyBossInfo [enemyStage] : DataManager.Instance._dicEnemyInfo [enemyStage];
		// 스테이지별
		double stageRatio = Math.Pow( DataManager.Instance._stageDesignInfo.addEnemyHPRatioPerStage, stage-1);
		// 라운드별
		double roundRatio = Math.Pow( DataManager.Instance._stageDesignInfo.addEnemyHPRatioPerRound, round-1);

		// Example: baseHp 100, per-stage ratio 1.2 at stage 3 (1.44) and per-round ratio 1.05 at
		// round 2 give 100 × 1.44 × 1.05 = 151.2.
		return info.baseHp * stageRatio * roundRatio;
	}
	/// <summary>
	/// 스테이지에 따른 몬스터 번호
	/// 스테이지10, 20,30 ... 일때는 Count로 넣어줌
	/// </summary>
	/// <returns>The enemy stage.</returns>
	/// <param name="stage">Stage.</param>
	public static int GetEnemyStage( int stage)
	{
		// Wraps the stage into 1..Count. With 10 enemies, stage 10 gives 10 and stage 23 gives 3.
		int enemyStage = stage % DataManager.Instance._dicEnemyInfo.Count;
		if (enemyStage == 0)
						enemyStage = DataManager.Instance._dicEnemyInfo.Count;
		return enemyStage;
	}

	/// <summary>
	/// 스테이지마다 몬스터 칼라
	/// </summary>
	/// <returns>The enemy color.</returns>
	public static Color GetEnemyColor()
	{
		int enemyCount = DataManager.Instance._dicEnemyInfo.Count;
		// The color advances once per full cycle of enemy entries. With 10 entries, stages 1–10
		// use color 0 and stages 11–20 use color 1, and the index wraps around _enemyColors.
		int enemyColorIdx = (_curStage - 1) / enemyCount;
		enemyColorIdx = enemyColorIdx % Settings._enemyColors.Length;

		return Settings._enemyColors [enemyColorIdx];
	}

	/// <summary>
	/// 해당 스테이지 라운드에서 스폰되는 몬스터 마리수
	/// </summary>
	/// <returns>The spawn enemy count.</returns>
	public static int GetSpawnEnemyCount()
	{
		return DataManager.Instance.GetStageSpawnCount (_curStage);
	}

	public static double GetEnemyTotalGold()
	{
		return gameutil.GetEnemyTotalGold (_curStage, _curRound);
	}

	/// <summary>
	/// 스폰되는 유닛 레벨
	/// </summary>
	/// <param name="grade">Grade.</param>
	/// <returns>The spawn unit level.</returns>
	public static int GetSpawnUnitLevel( out int grade)
	{
		// 유니크 스킬3 : 스폰 레벨 증가
		var iGameData = GameGlobal.Instance._ingameData;

		var skill = iGameData._lstPassiveSkill.Find(x => x._info.type == PASSIVE_SKILL_TYPE.SPAWN_UNIT_LEVEL_INCREASE);
		// Requires the SPAWN_UNIT_LEVEL_INCREASE passive in the list. Its _value and _value2 serve
		// as the minimum and maximum spawn level.
		int iDropMin = (int)skill._value;
		int iDropMax = (int)skill._value2;

		if (iDropMin > iDropMax)
			iDropMax = iDropMin;

		int level = util.Random (iDropMin, iDropMax);
		// Grade is the offset above the minimum, for example minimum 3 and level 5 give grade 2.
		grade = level - iDropMin; // 등급
		return level;
	}

	/// <summary>
	/// 스테이지 시작할때 미믹인지 확인
	/// </summary>
	public static bool IsMimic()
	{
		int rand = util.Random (1, 100);
		// Example: mimicProb 5 plus an artifact bonus of 3 makes any roll up to 8 a mimic.
		return DataManager.Instance._stageDesignInfo.mimicProb + _additionalMimicProb >= rand;
	}

	#endregion
}
