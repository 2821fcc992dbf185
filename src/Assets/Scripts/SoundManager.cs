/*
 * Plays music and sound effects through audio sources on child objects made when Instance is first
 * read. COMMON sounds share one source, while FIRE, HIT, GOLD and SPAWN each rotate through a
 * fixed pool so several can overlap. Music changes fade the old track out and the new one in. The
 * shared source's volume acts as the mute switch for all effects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SoundManager : MonoBehaviour {

    private static SoundManager _instance;
	private AudioSource _asBgm;
    private AudioSource _asSoundCommon;

	//<type, List<>>
	private Dictionary<SOUND_TYPE, AudioSource[]> _dicAsSound = new Dictionary<SOUND_TYPE, AudioSource[]>();
	//<Type, CurIndex>
	private Dictionary<SOUND_TYPE, int>	_dicAsSoundCurIndex = new Dictionary<SOUND_TYPE, int>();

	public enum SOUND_TYPE
	{
		COMMON	= 0,
		FIRE	= 1,
		HIT	= 2,
		GOLD = 3,
		SPAWN = 4,
	}
	
    public static SoundManager Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("SoundMangerContainer");
                _instance = go.AddComponent<SoundManager>();
				_instance.Initialize();
            }

            return _instance;
        }
    }

	void Initialize()
	{
		GameObject goBgm = new GameObject("bgm");
		goBgm.transform.parent = this.transform;
		GameObject goSound = new GameObject("sound");
		goSound.transform.parent = this.transform;

        _asSoundCommon = util.GetOrAddComponent<AudioSource>(goSound, null);
		_asBgm = util.GetOrAddComponent<AudioSource>(goBgm, null);

		MakeAudioSource(goSound, SOUND_TYPE.FIRE, 5);
		MakeAudioSource(goSound, SOUND_TYPE.HIT, 5);
		MakeAudioSource(goSound, SOUND_TYPE.GOLD, 5);
		MakeAudioSource(goSound, SOUND_TYPE.SPAWN, 3);

	}

	void MakeAudioSource(GameObject go, SOUND_TYPE type, int count)
	{
		_dicAsSoundCurIndex[type] = 0;
		_dicAsSound[type] = new AudioSource[count];
		for(int i=0; i<_dicAsSound[type].Length; i++)
		{
			_dicAsSound[type][i] = go.AddComponent<AudioSource>();
		}
	}

	public void PlayBgm(string path)
	{
		AudioClip ac = ResourceManager.Load<AudioClip>(path);
		// Stopping by name first lets a new track interrupt a fade already under way; the string
		// form matters because stopping by name only affects coroutines started by name.
		StopCoroutine("Co_PlayBgm");
		StartCoroutine("Co_PlayBgm", ac);
	}

	IEnumerator Co_PlayBgm(AudioClip ac)
	{
		float curVolume = _asBgm.volume;
		float t = 0;
		// At a rate of 3 per second, t reaches 1 in about a third of a second, so each fade lasts
		// roughly 0.33 s.
		while(t <1)
		{
			t += Time.deltaTime * 3;
			_asBgm.volume = Mathf.Lerp(curVolume, 0, t);
			yield return null;
		}

		_asBgm.loop = true;
		_asBgm.clip = ac;
		_asBgm.Play();

		// The fade-in target is the saved BGM volume, not the volume the old track had.
		curVolume = PlayerPrefs.GetFloat(PlayerPrefabsKey.VOLUME_BGM, Define.DEFAULT_BGM_VOLUME);
		t = 0;
		while(t <1)
		{
			t += Time.deltaTime * 3;
			_asBgm.volume = Mathf.Lerp(0, curVolume, t);
			yield return null;
		}

	}

	public void Play(SOUND_TYPE type, string path, float volumeScale = 1f, float pitch = 1f)
	{
		// A shared volume of 0 skips loading the clip entirely.
		if(_asSoundCommon.volume == 0)
			return;

		AudioClip ac = ResourceManager.Load<AudioClip>(path);
		Play(type, ac, volumeScale, pitch);
	}

	public void Play(SOUND_TYPE type, AudioClip ac,  float volumeScale = 1f, float pitch = 1f)
    {
		if(_asSoundCommon.volume == 0)
			return;

		_asSoundCommon.pitch = pitch;
		if(type == SOUND_TYPE.COMMON)
		{
			_asSoundCommon.PlayOneShot(ac, volumeScale);
		}
		else
		{
			// Takes the next source in the pool and stops it, cutting off its older sound; e.g.
			// FIRE has 5 sources, so the index runs 0 to 4 and the sixth call reuses source 0.
			AudioSource asSound = _dicAsSound[type][_dicAsSoundCurIndex[type]];
			asSound.Stop();
			asSound.pitch = pitch;
			asSound.PlayOneShot(ac, volumeScale);
			_dicAsSoundCurIndex[type] ++;
			if(_dicAsSoundCurIndex[type] > _dicAsSound[type].Length-1)
			{
				_dicAsSoundCurIndex[type] = 0;
			}
		}
    }

	public void SetVolumeBgm(float v)
	{
		_asBgm.volume = v;
		PlayerPrefs.SetFloat(PlayerPrefabsKey.VOLUME_BGM, v);
	}

	public void SetVolume(float v)
	{
		_asSoundCommon.volume = v;

		foreach(KeyValuePair<SOUND_TYPE, AudioSource[]> item in _dicAsSound)
		{
		   for(int i=0; i<item.Value.Length; i++)
		   {
		   		item.Value[i].volume = v;
		   }
		}

		NGUITools.soundVolume = v;
		PlayerPrefs.SetFloat(PlayerPrefabsKey.VOLUME_SOUND, v);
	}
}
