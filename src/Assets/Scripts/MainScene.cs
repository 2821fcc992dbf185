/*
 * Boots the game: Awake fixes sleep, frame rate and resolution, deletes the DummyCam object and
 * starts the splash coroutine. After 1.5 seconds of splash, the coroutine initializes ads and
 * swaps the splash for the game scene. It then requests promotion info and stores one random entry
 * in GameGlobal.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MainScene : MonoBehaviour 
{
	void Awake()
	{
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		//NO-VSYNC
		QualitySettings.vSyncCount = 0;
		//Fixed 60 Frame
		Application.targetFrameRate = 60;

		//Change basic resolution before game
		if (1280 < Screen.width && 720 < Screen.height)
		{
			// Scales the resolution down to width 1280, keeping the aspect ratio with integer
			// division, e.g. 2560x1440 becomes 1280x720; a screen must exceed both 1280 wide and
			// 720 high to be changed.
			int height = 1280 * Screen.height / Screen.width;
			Screen.SetResolution(1280, height, true);
		}
		GameObject goCam = GameObject.Find("DummyCam");
		if(goCam != null)
		{
			GameObject.Destroy(goCam);
		}
		StartCoroutine(Co_Splash());
	}

	IEnumerator Co_Splash()
	{
		GameObject goPrefab = ResourceManager.Load("Prefab/UI_SPLASH") as GameObject;
		GameObject goSplash = ResourceManager.Instantiate(goPrefab, null);
		
		yield return new WaitForSeconds(1.5f);
		AdManager.Instance.Initialize();
		
		Destroy(goSplash);

		LoadGameScene();

		WT_CrossPromotion.Instance.Initialize();
		WT_CrossPromotion.Instance.SendGetCrossPromotionInfo(()=>
		{
			PromotionInfo pInfo = WT_CrossPromotion.Instance.GetRandomPromotionInfo();
			if(pInfo == null) return;
			Debug.Log(string.Format("CrossPromotion name({0}) downloadUrl({1})", pInfo.name, pInfo.downloadUrl));
			GameGlobal.Instance._crossPromotionInfo = pInfo;
		});
	}

	void LoadGameScene()
	{
		int langType = PlayerPrefs.GetInt(PlayerPrefabsKey.LANG_TYPE, -1);
		// -1 means no saved choice, so the system language picks Korean, and any other language
		// falls back to English.
		if(langType == -1)
		{
			if(Application.systemLanguage == SystemLanguage.Korean)
			{
				StringManager._langType = StringManager.LANG_TYPE.KR;
			}
			else
			{
				StringManager._langType = StringManager.LANG_TYPE.EN;
			}
		}
		else
		{
			StringManager._langType = (StringManager.LANG_TYPE)langType;
		}
		DataManager.Instance.Load();
		GameObject goPivot = ResourceManager.Instantiate("Prefab/UI_ROOT", null);
		GameGlobal.Instance._pivotUIRoot = goPivot;
		GameGlobal.Instance._uiCamera = util.GetComponent<Camera>(GameGlobal.Instance._pivotUIRoot, "Camera");
		RedBallHelper.Initialize();
		TutorialHelper.Initialize();
		InterstitialHelper.Initialize();
		
		GameScene gameScene = util.GetOrAddComponent<GameScene>(gameObject, null);
		gameScene.Initialize();
		enabled = false;
	}
}
