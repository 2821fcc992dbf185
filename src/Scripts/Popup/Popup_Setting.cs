/*
 * Settings popup that, on each Show, looks up its sliders and labels and wires their handlers. It
 * then loads the saved BGM and sound volumes from PlayerPrefs into the sliders and fills the
 * language and version labels. Slider changes go straight to SoundManager. The language button
 * switches between EN and KR, saves the choice and refreshes the game UI. Each of four tutorial
 * items stores its TutorialHelper type as its listener parameter, so one handler can open the
 * matching tutorial.
 */
using UnityEngine;

public class Popup_Setting : PopupBase
{
	private UISlider _sldMusic;
	private UISlider _sldSound;
	UILabel _lblLanguage;
	UILabel _lblVer;

	protected override string _goBtnClosePath { get { return "pivot/btn_close"; } }

	void BindComponent()
	{
		_sldMusic = util.GetComponent<UISlider> (gameObject, "pivot/music");
		_sldSound = util.GetComponent<UISlider> (gameObject, "pivot/sound");
		_lblLanguage = util.GetComponent<UILabel> (gameObject, "pivot/language/lblLang");
		_lblVer = util.GetComponent<UILabel> (gameObject, "pivot/version/Label");

		EventDelegate.Add (_sldMusic.onChange, OnSliderMusicChange);
		EventDelegate.Add (_sldSound.onChange, OnSliderSoundChange);
		UIEventListener.Get (util.Find (gameObject, "pivot/language")).onClick = OnClick_btn_language;

		// tutorial
		UIEventListener.Get (util.Find(gameObject,"pivot/tutorial/ScrollView/grid/ITEM_Tutorial_1")).onClick = OnClick_tutorial;
		// OnClick_tutorial reads this parameter back and casts it, so this item-to-type pairing
		// decides which tutorial each list entry opens.
		UIEventListener.Get (util.Find(gameObject,"pivot/tutorial/ScrollView/grid/ITEM_Tutorial_1")).parameter = TutorialHelper.TYPE.MENU_DESC;
		UIEventListener.Get (util.Find(gameObject,"pivot/tutorial/ScrollView/grid/ITEM_Tutorial_2")).onClick = OnClick_tutorial;
		UIEventListener.Get (util.Find(gameObject,"pivot/tutorial/ScrollView/grid/ITEM_Tutorial_2")).parameter = TutorialHelper.TYPE.AREA_DESC;
		UIEventListener.Get (util.Find(gameObject,"pivot/tutorial/ScrollView/grid/ITEM_Tutorial_3")).onClick = OnClick_tutorial;
		UIEventListener.Get (util.Find(gameObject,"pivot/tutorial/ScrollView/grid/ITEM_Tutorial_3")).parameter = TutorialHelper.TYPE.SPAWN_AREA_FULL;
		UIEventListener.Get (util.Find(gameObject,"pivot/tutorial/ScrollView/grid/ITEM_Tutorial_4")).onClick = OnClick_tutorial;
		UIEventListener.Get (util.Find(gameObject,"pivot/tutorial/ScrollView/grid/ITEM_Tutorial_4")).parameter = TutorialHelper.TYPE.BOSS_FAIL;
	}

	public override void Show (object oArg = null)
	{
		base.Show (oArg);
		// Binding must run before the lines below, because they read _sldMusic, _sldSound,
		// _lblLanguage and _lblVer, which are only assigned in BindComponent. It runs again on
		// every Show.
		BindComponent ();

		// When the key is missing, the Define default is used, so a first launch shows the default
		// volumes.
		_sldMusic.value = PlayerPrefs.GetFloat (PlayerPrefabsKey.VOLUME_BGM, Define.DEFAULT_BGM_VOLUME);
		_sldSound.value = PlayerPrefs.GetFloat (PlayerPrefabsKey.VOLUME_SOUND, Define.DEFAULT_SOUND_VOLUME);
		_lblLanguage.text = StringManager.Instance.GetStrLanguage();
		_lblVer.text = string.Format("Drag defense idle. ver {0}", Application.version);
	}

	void OnSliderMusicChange()
	{
		SoundManager.Instance.SetVolumeBgm (_sldMusic.value);
	}

	void OnSliderSoundChange()
	{
		SoundManager.Instance.SetVolume (_sldSound.value);
	}

	void OnClick_btn_language(GameObject go)
	{
		// Only two languages are cycled: EN becomes KR, and any other value becomes EN.
		if (StringManager._langType == StringManager.LANG_TYPE.EN)
			StringManager._langType = StringManager.LANG_TYPE.KR;
		else
			StringManager._langType = StringManager.LANG_TYPE.EN;

		// The enum is stored as its int value under LANG_TYPE.
		PlayerPrefs.SetInt (PlayerPrefabsKey.LANG_TYPE, (int)StringManager._langType);
		_lblLanguage.text = StringManager.Instance.GetStrLanguage ();
		// The popup's own label is updated just above; this call refreshes the main game UI for
		// the new language.
		GameGlobal.Instance._gameScene._ui.ResetByLanguage ();
	}

	void OnClick_tutorial(GameObject go)
	{
		TutorialHelper.TYPE type = (TutorialHelper.TYPE)UIEventListener.Get (go).parameter;
		TutorialHelper.ShowTutorial (type);
	}
}
