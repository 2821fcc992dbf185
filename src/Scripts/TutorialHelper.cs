/*
 * Shows one-time tutorial prefabs in response to game events and records in PlayerPrefs which ones
 * have been shown. Initialize can safely be called again: it removes the handlers before adding
 * them, so each is subscribed once, and it maps each TYPE to a prefab path. Each handler
 * unsubscribes itself the next time it fires after its flag is set. ShowTutorial hides all popups
 * and instantiates the prefab under the game UI. The settings popup also calls it to replay
 * tutorials.
 */
using UnityEngine;

using System.Collections.Generic;

public static class TutorialHelper
{
	public enum TYPE{
		MENU_DESC,
		AREA_DESC,
		SPAWN_AREA_FULL,
		BOSS_FAIL,
	}

	static Dictionary<TYPE,string> _dic = new Dictionary<TYPE, string> ();

	public static void Initialize()
	{
		// 이벤트 등록
		EH.ON_ENEMY_DIE -= ON_ENEMY_DIE;
		EH.ON_UNIT_SPAWN -= ON_UNIT_SPAWN;
		EH.ON_BOSS_FAIL -= ON_BOSS_FAIL;

		EH.ON_ENEMY_DIE += ON_ENEMY_DIE;
		EH.ON_UNIT_SPAWN += ON_UNIT_SPAWN;
		EH.ON_BOSS_FAIL += ON_BOSS_FAIL;

		// 리소스 경로 설정
		_dic [TYPE.MENU_DESC] = "Prefab/UI/Tutorial/TUTORIAL_MENU_DESC";
		_dic [TYPE.AREA_DESC] = "Prefab/UI/Tutorial/TUTORIAL_AREA_DESC";
		_dic [TYPE.SPAWN_AREA_FULL] = "Prefab/UI/Tutorial/TUTORIAL_SPAWN_AREA_FULL";
		_dic [TYPE.BOSS_FAIL] = "Prefab/UI/Tutorial/TUTORIAL_BOSS_FAIL";
	}

	public static void ShowTutorial( TYPE type)
	{
		// _dic is filled only by Initialize, so calls made before that do nothing.
		if (_dic.ContainsKey (type) == false)
			return;

		gameutil.HideAllPopup ();

		GameObject goUI = GameGlobal.Instance._gameScene._ui.gameObject;
		ResourceManager.Instantiate (_dic [type], goUI);
	}

	static void ON_ENEMY_DIE(Enemy enemy)
	{
		// 이미 했으면 끔
		if (PlayerPrefs.GetInt (PlayerPrefabsKey.TUTORIAL_AREA_DESC) == 1) {
			EH.ON_ENEMY_DIE -= ON_ENEMY_DIE;
			return;
		}

		// 캐릭터 사망처리에서 킬카운트 업데이트 됨
		User_Achivement userAchi = AchivementHelper.GetUserAchivementInfo (ACHIVEMENT_TYPE.MONSTER_KILL);
		// The area tutorial appears once the monster-kill count reaches 3.
		if (userAchi.value >= 3) {
			ShowTutorial (TYPE.AREA_DESC);
			PlayerPrefs.SetInt (PlayerPrefabsKey.TUTORIAL_AREA_DESC, 1);
		}
	}

	static void ON_UNIT_SPAWN(Unit unitSpawned)
	{
		// 이미 했으면 끔
		if (PlayerPrefs.GetInt (PlayerPrefabsKey.TUTORIAL_SPAWN_AREA_FULL) == 1) {
			// The handler stays subscribed until the spawn-full tutorial has been shown, even
			// after the menu tutorial is done.
			EH.ON_UNIT_SPAWN -= ON_UNIT_SPAWN;
			return;
		}

		// 메뉴칸 설명
		if (PlayerPrefs.GetInt (PlayerPrefabsKey.TUTORIAL_MENU_DESC) == 0) {
			ShowTutorial (TYPE.MENU_DESC);
			PlayerPrefs.SetInt (PlayerPrefabsKey.TUTORIAL_MENU_DESC, 1);
			// The return means the first spawn shows only the menu tutorial. The full-area check
			// starts from the next spawn.
			return;
		}

		// 화면칸 소환 꽉찼는지 체크
		if (GameGlobal.Instance._gameScene.HasEmptySpawnBlock () == false) {
			ShowTutorial (TYPE.SPAWN_AREA_FULL);
			PlayerPrefs.SetInt (PlayerPrefabsKey.TUTORIAL_SPAWN_AREA_FULL, 1);
		}
	}

	static void ON_BOSS_FAIL()
	{
		// 이미 했으면 끔
		if (PlayerPrefs.GetInt (PlayerPrefabsKey.TUTORIAL_BOSS_FAIL) == 1) {
			EH.ON_BOSS_FAIL -= ON_BOSS_FAIL;
			return;
		}

		// The boss-fail tutorial appears on the first boss failure. Its flag makes later events
		// unsubscribe instead.
		ShowTutorial (TYPE.BOSS_FAIL);
		PlayerPrefs.SetInt (PlayerPrefabsKey.TUTORIAL_BOSS_FAIL, 1);
	}
}
