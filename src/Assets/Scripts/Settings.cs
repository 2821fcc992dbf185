/*
 * Global tunable values read by other scripts: debug flag, map, block and camera sizes, boss time
 * limit, auto-gold time bounds and enemy colors.
 */
using UnityEngine;

public static class Settings 
{
	public static bool	_useDebug		= false;
	public static int 	_mapID 			= 1;
	public static int 	_blockSize 		= 100;
	public static int 	_cameraSize 	= 640;
	public static float	_prefabScale	= 1.4f;
	public static float _bossTimeLimit	= 30f;
	public static long	_minAutoGoldTime	= 10;
	/// <summary>
	/// Eight hours in seconds, i.e. 8 * 3600 = 28800.
	/// </summary>
	public static double _maxAutoGoldTime	= 8 * TimeManager.HOUR_SEC;
	public static double _maxAutoGoldClearRound	= 500;
	public static double _minAutoGoldClearRoundSec= 20;
	public static float _feverUnitSpawnDuration=0.5f;

	public static float _goldBucketRatio = 0.5f;

    public static Color[] _enemyColors = new Color[]{
									NGUIText.ParseColor32("FF6969FF", 0),
									NGUIText.ParseColor32("FFDC69FF", 0),
									NGUIText.ParseColor32("84FF69FF", 0),
									NGUIText.ParseColor32("69FFF1FF", 0),
									NGUIText.ParseColor32("D969FFFF", 0)};
}
