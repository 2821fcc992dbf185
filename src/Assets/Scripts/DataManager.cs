/*
 * Loads the game's design tables into a singleton that is created on first use, and answers
 * lookups on them. Load must run before any lookup or any read of the public fields. It loads the
 * string table first, then reads each JSON table through ResourceManager and WTJson, turns each
 * row's type string into an enum, and indexes rows by id, by stage or by an (id, level) key. Each
 * level table is read after its base table, so every base row's _maxLevel can be raised to the
 * highest level found for it. A missing table is logged and then treated as empty, and calling
 * Load again clears or replaces every collection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// The game's design tables, read from Resources/Data/*.json through WTJson.
public class DataManager
{
	private static DataManager _instance = null;

	/// <summary>
	/// Created on first access; every table stays empty until Load runs on it.
	/// </summary>
	public static DataManager Instance
	{
		get
		{
			if (_instance == null)
				_instance = new DataManager();
			return _instance;
		}
	}

	// null until Load (InGameData checks it)
	public StageDesignInfo										_stageDesignInfo;
	/// <summary>
	/// Keyed by row id; a later row with the same id replaces the earlier one.
	/// </summary>
	public Dictionary<int, UnitInfo>							_dicUnitInfo				= new Dictionary<int, UnitInfo>();
	/// <summary>
	/// Holds only rows that are neither BOSS nor MIMIC; a later row for the same stage replaces the
	/// earlier one.
	/// </summary>
	public Dictionary<int, EnemyInfo>							_dicEnemyInfo				= new Dictionary<int, EnemyInfo>();		// by stage
	public Dictionary<int, EnemyInfo>							_dicEnemyBossInfo			= new Dictionary<int, EnemyInfo>();		// by stage
	/// <summary>
	/// Only the first MIMIC row in the table is kept.
	/// </summary>
	public EnemyInfo											_mimicInfo;
	/// <summary>
	/// Keyed by position in MapInfo starting at 1, not by a column: the first row is map 1.
	/// </summary>
	public Dictionary<int, MapInfo>								_dicMapInfo					= new Dictionary<int, MapInfo>();
	public List<MapResourceSetInfo>								_lstMapResourceInfo			= new List<MapResourceSetInfo>();
	public Dictionary<int, ActiveSkillInfo>						_dicActiveSkillInfo			= new Dictionary<int, ActiveSkillInfo>();
	public Dictionary<int, PassiveSkillInfo>					_dicPassiveSkillInfo		= new Dictionary<int, PassiveSkillInfo>();
	/// <summary>
	/// The outer key is the passive skill id and the inner key is the level.
	/// </summary>
	public Dictionary<int, Dictionary<int, PassiveSkillLevelInfo>>	_dicPassiveSkillLevelInfo	= new Dictionary<int, Dictionary<int, PassiveSkillLevelInfo>>();
	public Dictionary<int, ArtifactInfo>						_dicArtifactInfo			= new Dictionary<int, ArtifactInfo>();
	public List<ArtifactGachaInfo>								_lstArtifactGachaInfo		= new List<ArtifactGachaInfo>();
	public List<ArtifactSellInfo>								_lstArtifactSellInfo		= new List<ArtifactSellInfo>();
	/// <summary>
	/// Filled in ascending stage order, and GetRebirthGas walks Values expecting that order.
	/// </summary>
	public Dictionary<int, ArtifactStageInfo>					_dicArtifactStageInfo		= new Dictionary<int, ArtifactStageInfo>();	// by stage
	public Dictionary<int, AchivementInfo>						_dicAchivementInfo			= new Dictionary<int, AchivementInfo>();
	public List<ClickBuffInfo>									_lstClickBuffInfo			= new List<ClickBuffInfo>();
	public ClickBuffDataInfo									_clickBuffDataInfo;
	public List<ShopInfo>										_lstShopInfo				= new List<ShopInfo>();

	/// <summary>
	/// Sorted by stage after loading, so GetStageSpawnCount can stop at the first row past the
	/// stage.
	/// </summary>
	private List<StageSpawnInfo>								_lstStageSpawnInfo			= new List<StageSpawnInfo>();
	private Dictionary<ActiveSkillLevelInfoKey, ActiveSkillLevelInfo>	_dicActiveSkillLevelInfo	= new Dictionary<ActiveSkillLevelInfoKey, ActiveSkillLevelInfo>();
	private Dictionary<ArtifactLevelInfoKey, ArtifactLevelInfo>		_dicArtifactLevelInfo		= new Dictionary<ArtifactLevelInfoKey, ArtifactLevelInfo>();
	private Dictionary<AchivementLevelInfoKey, AchivementLevelInfo>	_dicAchivementLevelInfo		= new Dictionary<AchivementLevelInfoKey, AchivementLevelInfo>();

	#region load

	/// <summary>
	/// The name is relative to Resources: "UnitInfo" reads Data/UnitInfo.json. A missing asset is
	/// logged and gives null.
	/// </summary>
	private static string ReadTable(string name)
	{
		TextAsset ta = ResourceManager.Load<TextAsset>("Data/" + name + ".json");
		if (ta == null)
			WTLog.LogError("DataManager: missing table Data/" + name + ".json");
		return ta == null ? null : ta.text;
	}

	/// <summary>
	/// Never returns null: a missing table and a null parse result both give an empty list.
	/// </summary>
	private static List<T> LoadList<T>(string name)
	{
		string json = ReadTable(name);
		return json == null ? new List<T>() : WTJson.FromJsonList<T>(json) ?? new List<T>();
	}

	private static T LoadKeyValue<T>(string name) where T : new()
	{
		string json = ReadTable(name);
		// A missing table gives a default-constructed T, so callers never get null from a missing
		// file.
		return json == null ? new T() : WTJson.FromJsonKeyValue<T>(json);
	}

	/// <summary>
	/// A null or empty string is logged and gives the enum's default value. Otherwise the name is
	/// trimmed and matched case-insensitively, and an unknown name makes Enum.Parse throw.
	/// </summary>
	private static T ParseEnum<T>(string str) where T : struct
	{
		if (string.IsNullOrEmpty(str))
		{
			WTLog.LogError("DataManager: empty " + typeof(T).Name);
			return default(T);
		}
		return (T)Enum.Parse(typeof(T), str.Trim(), true);
	}

	public void Load()
	{
		StringManager.Instance.Load(true);

		_stageDesignInfo	= LoadKeyValue<StageDesignInfo>("StageDesignInfo");
		_clickBuffDataInfo	= LoadKeyValue<ClickBuffDataInfo>("ClickBuffDataInfo");

		_dicUnitInfo.Clear();
		foreach (UnitInfo info in LoadList<UnitInfo>("UnitInfo"))
			_dicUnitInfo[info.id] = info;

		LoadEnemy();

		_lstStageSpawnInfo = LoadList<StageSpawnInfo>("StageSpawnInfo");
		// Keeps GetStageSpawnCount's early break valid.
		_lstStageSpawnInfo.Sort((a, b) => a.stage.CompareTo(b.stage));

		_dicMapInfo.Clear();
		List<MapInfo> lstMap = LoadList<MapInfo>("MapInfo");
		for (int ix = 0; ix < lstMap.Count; ++ix)
			_dicMapInfo[ix + 1] = lstMap[ix];

		_lstMapResourceInfo = LoadList<MapResourceSetInfo>("MapResourceSetInfo");

		LoadActiveSkill();
		LoadPassiveSkill();
		LoadArtifact();
		LoadAchivement();

		_lstClickBuffInfo = LoadList<ClickBuffInfo>("ClickBuffInfo");
		foreach (ClickBuffInfo info in _lstClickBuffInfo)
			info.Reparsing();

		_lstShopInfo = LoadList<ShopInfo>("ShopInfo");
		foreach (ShopInfo info in _lstShopInfo)
			info.type = ParseEnum<SHOP_TYPE>(info.strType);
	}

	private void LoadEnemy()
	{
		_dicEnemyInfo.Clear();
		_dicEnemyBossInfo.Clear();
		_mimicInfo = null;
		foreach (EnemyInfo info in LoadList<EnemyInfo>("EnemyInfo"))
		{
			info.type	= ParseEnum<ENEMY_TYPE>(info.strType);
			// isBoss is derived here and is not read from the row.
			info.isBoss	= info.type == ENEMY_TYPE.BOSS;
			if (info.type == ENEMY_TYPE.BOSS)
				_dicEnemyBossInfo[info.stage] = info;
			else if (info.type == ENEMY_TYPE.MIMIC)
				_mimicInfo = _mimicInfo ?? info;
			else
				_dicEnemyInfo[info.stage] = info;
		}
	}

	private void LoadActiveSkill()
	{
		_dicActiveSkillInfo.Clear();
		foreach (ActiveSkillInfo info in LoadList<ActiveSkillInfo>("ActiveSkillInfo"))
		{
			info.type		= ParseEnum<ACTIVE_SKILL_TYPE>(info.strType);
			// Reset before the level table raises it, so a skill without level rows stays at max
			// level 0.
			info._maxLevel	= 0;
			_dicActiveSkillInfo[info.id] = info;
		}

		_dicActiveSkillLevelInfo.Clear();
		foreach (ActiveSkillLevelInfo info in LoadList<ActiveSkillLevelInfo>("ActiveSkillLevelInfo"))
		{
			// Level rows whose skill id has no base row are still stored, but they raise no max
			// level.
			_dicActiveSkillLevelInfo[new ActiveSkillLevelInfoKey(info.activeSkillId, info.level)] = info;
			ActiveSkillInfo skill;
			if (_dicActiveSkillInfo.TryGetValue(info.activeSkillId, out skill))
				skill._maxLevel = Math.Max(skill._maxLevel, info.level);
		}
	}

	private void LoadPassiveSkill()
	{
		_dicPassiveSkillInfo.Clear();
		_dicPassiveSkillLevelInfo.Clear();
		foreach (PassiveSkillInfo info in LoadList<PassiveSkillInfo>("PassiveSkillInfo"))
		{
			info.type = ParseEnum<PASSIVE_SKILL_TYPE>(info.strType);
			_dicPassiveSkillInfo[info.id] = info;

			// no skill id column: each skill's levels are a table of their own, from level 0
			Dictionary<int, PassiveSkillLevelInfo> dicLevel = new Dictionary<int, PassiveSkillLevelInfo>();
			info._maxLevel = 0;
			// Skill 3 reads PassiveSkillLevelInfo_3, for example. A missing table is logged and
			// leaves that skill with no levels and max level 0.
			foreach (PassiveSkillLevelInfo levelInfo in LoadList<PassiveSkillLevelInfo>("PassiveSkillLevelInfo_" + info.id))
			{
				dicLevel[levelInfo.level] = levelInfo;
				info._maxLevel = Math.Max(info._maxLevel, levelInfo.level);
			}
			_dicPassiveSkillLevelInfo[info.id] = dicLevel;
		}
	}

	private void LoadArtifact()
	{
		_dicArtifactInfo.Clear();
		foreach (ArtifactInfo info in LoadList<ArtifactInfo>("ArtifactInfo"))
		{
			info.type		= ParseEnum<ARTIFACT_TYPE>(info.strType);
			info.arg		= ParseArtifactArg(info.strArg);
			info._maxLevel	= 0;
			_dicArtifactInfo[info.id] = info;
		}

		_dicArtifactLevelInfo.Clear();
		foreach (ArtifactLevelInfo info in LoadList<ArtifactLevelInfo>("ArtifactLevelInfo"))
		{
			_dicArtifactLevelInfo[new ArtifactLevelInfoKey(info.artifactId, info.level)] = info;
			ArtifactInfo artifact;
			if (_dicArtifactInfo.TryGetValue(info.artifactId, out artifact))
				artifact._maxLevel = Math.Max(artifact._maxLevel, info.level);
		}

		_lstArtifactGachaInfo	= LoadList<ArtifactGachaInfo>("ArtifactGachaInfo");
		// Ascending by count, because gameutil.GetArtifactGachaPrice walks the list in order.
		_lstArtifactGachaInfo.Sort((a, b) => a.count.CompareTo(b.count));
		_lstArtifactSellInfo	= LoadList<ArtifactSellInfo>("ArtifactSellInfo");

		_dicArtifactStageInfo.Clear();
		List<ArtifactStageInfo> lstStage = LoadList<ArtifactStageInfo>("ArtifactStageInfo");
		// Sorted before insertion so the dictionary is filled in stage order; a duplicate stage
		// keeps its last row.
		lstStage.Sort((a, b) => a.stage.CompareTo(b.stage));
		foreach (ArtifactStageInfo info in lstStage)
			_dicArtifactStageInfo[info.stage] = info;
	}

	// "ENEMY_TYPE:BOSS;ACTIVE_SKILL_ID:3": a number, or the name of a value of the enum named like the arg type
	private static Dictionary<ARTIFACT_ARG_TYPE, double> ParseArtifactArg(string strArg)
	{
		Dictionary<ARTIFACT_ARG_TYPE, double> dic = new Dictionary<ARTIFACT_ARG_TYPE, double>();
		if (string.IsNullOrEmpty(strArg))
			return dic;

		foreach (string part in strArg.Split(';'))
		{
			// A part without exactly one colon is skipped, as with "A:1:2" or the empty part after
			// a trailing ';'.
			string[] kv = part.Split(':');
			if (kv.Length != 2)
				continue;

			ARTIFACT_ARG_TYPE argType = ParseEnum<ARTIFACT_ARG_TYPE>(kv[0]);
			string strValue = kv[1].Trim();
			double value;
			if (double.TryParse(strValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value) == false)
			{
				// The enum is found by the arg type's own name within this assembly. For
				// "ENEMY_TYPE:BOSS" the enum type named ENEMY_TYPE is used, and BOSS's underlying
				// number becomes the value. The simple-name lookup finds only types outside any
				// namespace.
				Type enumType = typeof(DataManager).Assembly.GetType(argType.ToString());
				if (enumType == null || enumType.IsEnum == false)
				{
					WTLog.LogError("DataManager: bad artifact arg " + part);
					continue;
				}
				value = Convert.ToDouble(Enum.Parse(enumType, strValue, true));
			}
			// When an arg type is repeated, the last value wins.
			dic[argType] = value;
		}
		return dic;
	}

	private void LoadAchivement()
	{
		_dicAchivementInfo.Clear();
		foreach (AchivementInfo info in LoadList<AchivementInfo>("AchivementInfo"))
		{
			info.type		= ParseEnum<ACHIVEMENT_TYPE>(info.strType);
			info._maxLevel	= 0;
			_dicAchivementInfo[info.id] = info;
		}

		_dicAchivementLevelInfo.Clear();
		foreach (AchivementLevelInfo info in LoadList<AchivementLevelInfo>("AchivementLevelInfo"))
		{
			_dicAchivementLevelInfo[new AchivementLevelInfoKey(info.achivementId, info.level)] = info;
			AchivementInfo achivement;
			if (_dicAchivementInfo.TryGetValue(info.achivementId, out achivement))
				achivement._maxLevel = Math.Max(achivement._maxLevel, info.level);
		}
	}

	#endregion

	#region lookups (null when there is no such row)

	public ActiveSkillLevelInfo GetActiveSkillLevelInfo(int activeSkillId, int level)
	{
		ActiveSkillLevelInfo info;
		// TryGetValue leaves info null when there is no such key.
		_dicActiveSkillLevelInfo.TryGetValue(new ActiveSkillLevelInfoKey(activeSkillId, level), out info);
		return info;
	}

	public int GetActiveSkillMaxLevel(int activeSkillId)
	{
		ActiveSkillInfo info;
		// Gives 0 both for an unknown id and for a skill that has no level rows.
		return _dicActiveSkillInfo.TryGetValue(activeSkillId, out info) ? info._maxLevel : 0;
	}

	public ArtifactInfo GetArtifactInfo(int id)
	{
		ArtifactInfo info;
		_dicArtifactInfo.TryGetValue(id, out info);
		return info;
	}

	public ArtifactInfo GetArtifactInfo(ARTIFACT_TYPE type, ARTIFACT_ARG_TYPE argType, double argValue)
	{
		// A linear scan in which the first match in dictionary order wins. The comparison is
		// exact, which holds for enum args because they parse to whole numbers.
		foreach (ArtifactInfo info in _dicArtifactInfo.Values)
		{
			double value;
			if (info.type == type && info.arg.TryGetValue(argType, out value) && value == argValue)
				return info;
		}
		return null;
	}

	public ArtifactLevelInfo GetArtifactLevelInfo(int artifactId, int level)
	{
		ArtifactLevelInfo info;
		_dicArtifactLevelInfo.TryGetValue(new ArtifactLevelInfoKey(artifactId, level), out info);
		return info;
	}

	// the gas that upgrading from curLevel costs (the next level's upgradeGas); 0 at the max level
	public int GetArtifactUpgradeGas(int artifactId, int curLevel)
	{
		// With curLevel 4 the cost is level 5's upgradeGas; when level 5 has no row, the result is
		// 0.
		ArtifactLevelInfo next = GetArtifactLevelInfo(artifactId, curLevel + 1);
		return next == null ? 0 : next.upgradeGas;
	}

	public AchivementLevelInfo GetAchivementLevelInfo(int achivementId, int level)
	{
		AchivementLevelInfo info;
		_dicAchivementLevelInfo.TryGetValue(new AchivementLevelInfoKey(achivementId, level), out info);
		return info;
	}

	// the row of the stage, else the last row before it (rows need not cover every stage)
	public int GetStageSpawnCount(int stage)
	{
		// When there are no rows, there is nothing to fall back on.
		if (_lstStageSpawnInfo.Count == 0)
			return 0;

		// Starting at the first row means a stage below every row uses the first row's count. With
		// rows for stages 1, 5 and 10, stage 7 gets row 5's count and stage 0 gets row 1's.
		StageSpawnInfo found = _lstStageSpawnInfo[0];
		foreach (StageSpawnInfo info in _lstStageSpawnInfo)
		{
			if (info.stage > stage)
				break;
			found = info;
		}
		return found.count;
	}

	// the gas a rebirth at this stage gives: the stage's row, else the last row before it
	public int GetRebirthGas(int stage)
	{
		// Unlike GetStageSpawnCount, a stage below every row gives 0. With rows for stages 10 and
		// 20, stage 15 gets row 10's rebirthGas.
		int gas = 0;
		foreach (ArtifactStageInfo info in _dicArtifactStageInfo.Values)
		{
			if (info.stage > stage)
				break;
			gas = info.rebirthGas;
		}
		return gas;
	}

	#endregion
}
