/*
 * Opens the settings popup and checks several behaviours. The sliders drive the AudioSource
 * volumes and are saved to PlayerPrefs, and at volume 0 sounds are skipped. Values survive closing
 * and reopening. The language button switches every localized label and switches back. A tutorial
 * row closes the popup and shows its tutorial with time frozen. The finally block restores
 * volumes, language, labels and timeScale so later tests see the defaults.
 */
using UnityEngine;
using Xunit;

// The settings popup (Popup_Setting, SoundManager, StringManager, WT_Localize).
public class SettingsTests
{
	/// <summary>
	/// The lookup only works while the popup is open.
	/// </summary>
	static UISlider Slider(string name) { return G.Find("POPUP_Setting(Clone)/pivot/" + name).GetComponent<UISlider>(); }

	[Fact]
	public void Settings_SlidersSetAndSaveVolumes_LanguageRelocalizes_RowOpensTutorial_Close()
	{
		G.NewGame();
		StringManager.LANG_TYPE lang = StringManager._langType;
		string lockPath = "menu/tab/btn_artifact/disable/label";
		try
		{
			G.Click("AnchorTop/btn_setting");
			// The slider starts at the saved BGM volume, or 1 if none was saved.
			Assert.Equal(PlayerPrefs.GetFloat(PlayerPrefabsKey.VOLUME_BGM, 1f), Slider("music").value);
			Assert.Equal("Drag defense idle. ver " + Application.version, G.Text("POPUP_Setting(Clone)/pivot/version/Label"));
			Slider("music").value = 0.3f;
			Slider("sound").value = 0f;
			Assert.Equal(0.3f, G.Find("SoundMangerContainer/bgm").GetComponent<AudioSource>().volume);
			AudioSource[] sounds = G.Find("SoundMangerContainer/sound").GetComponents<AudioSource>();
			Assert.All(sounds, x => Assert.Equal(0f, x.volume));
			Assert.Equal(0f, NGUITools.soundVolume);
			Assert.Equal(0.3f, PlayerPrefs.GetFloat(PlayerPrefabsKey.VOLUME_BGM));
			Assert.Equal(0f, PlayerPrefs.GetFloat(PlayerPrefabsKey.VOLUME_SOUND, 1f));
			// at volume 0 a sound is skipped
			sounds[0].pitch = 1f;
			SoundManager.Instance.Play(SoundManager.SOUND_TYPE.COMMON, (AudioClip)null, 1f, 1.5f);
			Assert.Equal(1f, sounds[0].pitch);

			G.Click("POPUP_Setting(Clone)/pivot/btn_close");
			// The short run lets the close finish before its absence is checked.
			G.Run(0.1f);
			Assert.Null(G.Find("POPUP_Setting(Clone)"));
			G.Click("AnchorTop/btn_setting");
			Assert.Equal(0.3f, Slider("music").value);
			Assert.Equal(0f, Slider("sound").value);

			// These texts are read in the first language so they can be compared after the switch.
			string lockText = G.Text(lockPath), row = G.Text("ITEM_Tutorial_1/label");
			G.Click("POPUP_Setting(Clone)/pivot/language");
			Assert.NotEqual(lang, StringManager._langType);
			Assert.Equal((int)StringManager._langType, PlayerPrefs.GetInt(PlayerPrefabsKey.LANG_TYPE, -1));
			Assert.Equal(StringManager.Instance.Get(StringManager._langType == StringManager.LANG_TYPE.KR ? "korean" : "english"), G.Text("pivot/language/lblLang"));
			Assert.Equal(StringManager.Instance.Get("unlock_stage", DataManager.Instance._stageDesignInfo.artifactUnlockStage), G.Text(lockPath));
			Assert.NotEqual(lockText, G.Text(lockPath));
			Assert.Equal(StringManager.Instance.Get("tutorial_title_1"), G.Text("ITEM_Tutorial_1/label"));
			Assert.NotEqual(row, G.Text("ITEM_Tutorial_1/label"));
			// A second click returns to the starting language and its texts.
			G.Click("POPUP_Setting(Clone)/pivot/language");
			Assert.Equal(lang, StringManager._langType);
			Assert.Equal(lockText, G.Text(lockPath));

			// a tutorial row shows its tutorial again, seen or not
			G.Click("ITEM_Tutorial_3");
			Assert.Null(G.Find("POPUP_Setting(Clone)"));
			Assert.NotNull(G.Find("TUTORIAL_SPAWN_AREA_FULL(Clone)/step1"));
			// The tutorial freezes time. The 1.1 s run passes its first second, before which a tap
			// is ignored.
			Assert.Equal(0f, Time.timeScale);
			G.Run(1.1f);
			G.Click("TUTORIAL_SPAWN_AREA_FULL(Clone)/collider");
			G.Run(0.1f);
			Assert.Null(G.Find("TUTORIAL_SPAWN_AREA_FULL(Clone)"));
			Assert.Equal(1f, Time.timeScale);
		}
		finally
		{
			SoundManager.Instance.SetVolumeBgm(1f);
			SoundManager.Instance.SetVolume(1f);
			StringManager._langType = lang;
			PlayerPrefs.SetInt(PlayerPrefabsKey.LANG_TYPE, (int)lang);
			// Labels are refreshed for the restored language, since setting the field alone does
			// not change them.
			G.Scene._ui.ResetByLanguage();
			Time.timeScale = 1f;
			G.NewGame();
		}
	}
}
