/*
 * Supplies the string keys used to store settings, saved game data, tutorial entries and per-type
 * red ball entries in PlayerPrefs.
 */
using UnityEngine;

public static class PlayerPrefabsKey
{
	public static string INGAME_DATA		{ get { return "INGAME_DATA"; } }
	public static string VOLUME_BGM			{ get { return "VOLUME_BGM"; } }
	public static string VOLUME_SOUND		{ get { return "VOLUME_SOUND"; } }
	public static string LANG_TYPE			{ get { return "LANG_TYPE"; } }
	public static string STORE_SCORE		{ get { return "STORE_SCORE"; } }

	public static string TUTORIAL_MENU_DESC	{ get { return "TUTORIAL_MENU_DESC"; } }
	public static string TUTORIAL_AREA_DESC	{ get { return "TUTORIAL_SCENE_DESC"; } }
	public static string TUTORIAL_SPAWN_AREA_FULL	{ get { return "TUTORIAL_SPAWN_AREA_FULL"; } }
	public static string TUTORIAL_BOSS_FAIL	{ get { return "TUTORIAL_BOSS_FAIL"; } }

	/// <summary>
	/// Builds one key per helper type by appending the enum member's name to a fixed prefix, so
	/// renaming an enum member changes its key.
	/// </summary>
	public static string REDBALL(RedBallHelper.TYPE type)
	{
		return string.Format("READBALL_{0}", type.ToString());
	}
}
