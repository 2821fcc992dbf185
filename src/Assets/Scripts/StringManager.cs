/*
 * Loads a localized string table from JSON and returns text for the current static language,
 * falling back to the key itself when no text is found. Until Load runs, the table is empty, so
 * every lookup returns its key. Get with arguments fills up to four numbered placeholders. Load
 * also builds a table mapping digit counts to a unit suffix and divisor. Item, achievement and
 * artifact helpers read DataManager records and format them through Get.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class StringManager : MonoBehaviour
{
	private static StringManager  _instance = null;

	private Dictionary<string, DATA> _dic = new Dictionary<string, DATA>();

	public static LANG_TYPE _langType;
	public enum LANG_TYPE
	{
		KR = 0,
		EN = 1,
	}

	private bool _loaded;

	public Dictionary<int, NumPostFixInfo> _dicNumPostFix = new Dictionary<int, NumPostFixInfo>();
	public struct NumPostFixInfo
	{
		public NumPostFixInfo(string postFix, double divDigit)
		{
			_postFix	= postFix;
			_divDigit	= divDigit;
		}
		public double	_divDigit;
		public string	_postFix;
	}

	public static StringManager Instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = new GameObject("StringManagerContainer");
				_instance = go.AddComponent<StringManager>();
			}
			
			return _instance;
		}
	}
  
	public void Load(bool force)
	{
		// Repeated calls are skipped unless force is set; a forced call rebuilds both tables.
		if(_loaded && force == false)
			return;

		_dic.Clear();
		TextAsset ta = ResourceManager.Load<TextAsset>(string.Format("Data/stringTable.json"));
		_dic = WTJson.FromJsonDic<string, DATA>(ta.text, "id");

		MakeNumPostFix();

		_loaded = true;
	}

	private string InnerGet(string index)
	{
		if(_dic.ContainsKey(index) == false)
		{
			return string.Empty;
		}

		if(_langType == LANG_TYPE.KR)
		{
			return _dic[index].kr;
		}
		else if(_langType == LANG_TYPE.EN)
		{
			return _dic[index].en;
		}
		return string.Empty;
	}

	public string Get(string index)
	{
		if(string.IsNullOrEmpty(index))
		{
			return string.Empty;
		}

		string ret = InnerGet(index);
		// An empty translation counts as missing, so the key itself is shown instead, e.g. an
		// unknown key comes back unchanged.
		if(string.IsNullOrEmpty(ret))
			return index;
		else return ret;
	}

	private string GetSpecialString(string index, object val0 = null, object val1 = null, object val2 = null, object val3 = null)
	{
		string origin = Get(index);
		// Format gets only as many values as the highest placeholder present, e.g. text containing
		// {1} gets two values. A null value is replaced by its own marker, so it prints as {n}.
		bool t0 = origin.Contains("{0");
		bool t1 = origin.Contains("{1");
		bool t2 = origin.Contains("{2");
		bool t3 = origin.Contains("{3");
		if(val0 == null) val0 = "{0}";
		if(val1 == null) val1 = "{1}";
		if(val2 == null) val2 = "{2}";
		if(val3 == null) val3 = "{3}";
		if(t3) return string.Format(origin, val0.ToString(), val1.ToString(), val2.ToString(), val3.ToString());
		else if(t2) return string.Format(origin, val0.ToString(), val1.ToString(), val2.ToString());
		else if(t1) return string.Format(origin, val0.ToString(), val1.ToString());
		else if(t0) return string.Format(origin, val0.ToString());
		
		return origin;
	}

	public string Get(string index, params object[] args)
	{
		// A missing key with arguments returns the key and the arguments joined by commas, e.g.
		// key "x" with 5 and 7 gives "x,5,7".
		if(_dic.ContainsKey(index) == false)
		{
			if(args != null && args.Length > 0)
			{
				string ret = index;
				for(int i=0; i<args.Length; i++)
				{
					ret = ret + "," + args[i].ToString();
				}
				return ret;
			}
			else
				return index;
		}

		if(args.Length == 1)
		{
			return GetSpecialString(index, args[0], null, null, null);
		}
		else if(args.Length == 2)
		{
			return GetSpecialString(index, args[0], args[1], null, null);
		}
		else if(args.Length == 3)
		{
			return GetSpecialString(index, args[0], args[1], args[2], null);
		}
		else if(args.Length == 4)
		{
			return GetSpecialString(index, args[0], args[1], args[2], args[3]);
		}
		else
		{
			// No arguments, or five or more, pass none, so the placeholders stay as literal
			// markers.
			return GetSpecialString(index, null, null, null, null);
		}
	}

	private void AddNumPostFix(int digit, string postFix)
	{
		// Each suffix covers three digit counts sharing one divisor of 10^(digit-1), e.g. K maps
		// 4, 5 and 6 digits to 1000. Add throws on a repeated key, so the starting digits below
		// must stay 3 apart.
		_dicNumPostFix.Add(digit+0, new NumPostFixInfo(postFix, Math.Pow(10,digit-1)));
		_dicNumPostFix.Add(digit+1, new NumPostFixInfo(postFix, Math.Pow(10,digit-1)));
		_dicNumPostFix.Add(digit+2, new NumPostFixInfo(postFix, Math.Pow(10,digit-1)));
	}

	private void MakeNumPostFix()
	{
		// Cleared first so a forced reload does not add duplicate keys.
		_dicNumPostFix.Clear();
		AddNumPostFix(4, "K");
		AddNumPostFix(7, "M");
		AddNumPostFix(10, "B");
		AddNumPostFix(13, "T");
		AddNumPostFix(16, "a");
		AddNumPostFix(19, "b");
		AddNumPostFix(22, "c");
		AddNumPostFix(25, "d");
		AddNumPostFix(28, "e");
		AddNumPostFix(31, "f");
		AddNumPostFix(34, "g");
		AddNumPostFix(37, "h");
		AddNumPostFix(40, "i");
		AddNumPostFix(43, "j");
		AddNumPostFix(46, "k");
		AddNumPostFix(49, "l");
		AddNumPostFix(52, "m");
		AddNumPostFix(55, "n");
		AddNumPostFix(58, "o");
		AddNumPostFix(61, "p");
		AddNumPostFix(64, "q");
		AddNumPostFix(67, "r");
		AddNumPostFix(70, "s");
		AddNumPostFix(73, "t");
		AddNumPostFix(76, "u");
		AddNumPostFix(79, "v");
		AddNumPostFix(82, "w");
		AddNumPostFix(85, "x");
		AddNumPostFix(88, "y");
		AddNumPostFix(91, "z");
	}

	public string GetIcon(ITEM_TYPE itemType)
	{
		switch(itemType)
		{
			case ITEM_TYPE.CASH: return "Icon_diamond";
			case ITEM_TYPE.GAS: return "oil-drum";
			case ITEM_TYPE.GOLD: return "coin";
		}
		return string.Empty;
	}

	public string GetItemName(ITEM_TYPE itemType)
	{
		switch(itemType)
		{
			case ITEM_TYPE.CASH: return Get("cash");
			case ITEM_TYPE.GAS: return Get("gas");
			case ITEM_TYPE.GOLD: return Get("gold");
		}
		return string.Empty;
	}

	public string GetItemCount(ITEM_TYPE itemType, double count)
	{
		string counter = gameutil.GetNumberString(count);
		string name = GetItemName(itemType);

		// GOLD joins name and count with a space; every other type, including ones not listed,
		// uses an x.
		switch(itemType)
		{
			case ITEM_TYPE.CASH: return string.Format("{0}x{1}", name, counter);
			case ITEM_TYPE.GAS: return string.Format("{0}x{1}", name, counter);
			case ITEM_TYPE.GOLD: return string.Format("{0} {1}", name, counter);
		}

		return string.Format("{0}x{1}", name, counter);
	}

	public string GetAchivementDesc(int id, int level)
	{
		AchivementInfo			ai = null;
		AchivementLevelInfo		ali = DataManager.Instance.GetAchivementLevelInfo(id,level);

		DataManager.Instance._dicAchivementInfo.TryGetValue(id, out ai);

		// Either missing record yields an empty string; the level value fills the description's
		// first placeholder.
		if(ai == null || ali == null)
		{
			return string.Empty;
		}

		return Instance.Get(ai.desc, ali.value);
	}

	public string GetArtifactDesc(int id, int level)
	{
		// An unknown artifact id, or skill id below, throws here.
		ArtifactInfo		ai = DataManager.Instance._dicArtifactInfo[id];
		ArtifactLevelInfo	ali = DataManager.Instance.GetArtifactLevelInfo(id,level);

		if(ai.arg.ContainsKey(ARTIFACT_ARG_TYPE.ACTIVE_SKILL_ID))
		{
			// When the artifact names an active skill, the skill's localized name fills the second
			// placeholder after the level value.
			int asID = (int)ai.arg[ARTIFACT_ARG_TYPE.ACTIVE_SKILL_ID];
			ActiveSkillInfo asi = DataManager.Instance._dicActiveSkillInfo[asID];
			string skillName = Get(asi.name);
			return Get(ai.desc1, ali.value, skillName);
		}
		else
		{
			return Get(ai.desc1, ali.value);
		}
	}

	public string GetStrLanguage()
	{
		// Looks up the language's own display name in the string table; any language other than KR
		// returns the English entry.
		if(_langType == LANG_TYPE.KR)
		{
			return InnerGet("korean");
		}
		else
		{
			return InnerGet("english");
		}
	}

	[Serializable]
	struct DATA
	{
		public string id;
		public string kr;
		public string en;
	}
}
