using UnityEngine;
using System.Collections;

using GoogleMobileAds.Api;
using GoogleMobileAds;
using UnityEngine.Advertisements;

[System.Serializable]
public class GoogleAdMobSetting
{
    public string bannerId_AOS = "INSERT_ANDROID_BANNER_AD_UNIT_ID_HERE";
    public string interstialId_AOS = "INSERT_ANDROID_INTERSTITIAL_AD_UNIT_ID_HERE";
    public string interstialRewardId_AOS = "INSERT_ANDROID_INTERSTITIAL_REWARD_AD_UNIT_ID_HERE";

    public string bannerId_IOS = "INSERT_IOS_BANNER_AD_UNIT_ID_HERE";
    public string interstialId_IOS = "INSERT_IOS_INTERSTITIAL_AD_UNIT_ID_HERE";
    public string interstialRewardId_IOS = "INSERT_IOS_INTERSTITIAL_REWARD_AD_UNIT_ID_HERE";
}

[System.Serializable]
public class UnityAdsSetting
{
    public string placmentId = "rewardedVideo";
}

[System.Serializable]
public class AdColonySetting
{
    public string android_appId = "xxxxxxxxxxxxxxxxxxx";
    public string android_zoneId = "xxxxxxxxxxxxxxxxxxx";

    public string ios_appId = "xxxxxxxxxxxxxxxxxxx";
    public string ios_zoneId = "xxxxxxxxxxxxxxxxxxx";
}

[System.Serializable]
public class DelaySecSetting
{
    public long DELAY_SEC_UNITY_AD = 4 * TimeManager.MIN_SEC;            //동영상 재생 후 enable 되기까지의 시간        
    public long DELAY_SEC_GOOGLE_AD_VIDEO = 4 * TimeManager.MIN_SEC;     //동영상 재생 후 enable 되기까지의 시간
    public long DELAY_SEC_GOOGLE_AD_INTERSTIAL = 5 * TimeManager.MIN_SEC;//전면 광고 노출 후 enable 되기까지의 시간

    public long DELAY_SEC_AD_COLONY = 4 * TimeManager.MIN_SEC;           //동영상 재생 후 enable 되기까지의 시간
}

/// <summary>
/// Shows rewarded video ads from Unity Ads, then AdMob, then AdColony, in that order. Each vendor
/// has its own cooldown, counted from the moment its ad was shown. Scene input is blocked while a
/// rewarded ad is on screen.
/// </summary>
public class AdManager : MonoBehaviour
{
    private static AdManager _instance;
    public static AdManager Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = GameObject.Find("@AdManager");
                if (go == null)
                {
                    go = new GameObject("@AdManager");
                }
                _instance = go.GetOrAddComponent<AdManager>();
            }
            return _instance;
        }
    }

    public GoogleAdMobSetting _googleAdMobSetting;
    public UnityAdsSetting _unityAdsSetting;
    public AdColonySetting _adColonySetting;

    public DelaySecSetting _delaySecSetting;

    /// <summary>
    /// Set when a rewarded ad starts and passed to the callback. It is reset to NONE after the
    /// callback runs, so it is only meaningful between show and result.
    /// </summary>
    public AD_REWARD_TYPE _adRewardType { private set; get; }    //현재 보여주고 있는 광고가 어떤 리워드 보상을 보여주는 광고인지

    //광고 시청 가능 시간 기록
    private bool _isFirstShowInterstial = false;
    /// <summary>
    /// UTC seconds from TimeManager. 0 means never shown, which makes that vendor count as
    /// available immediately in GetShortestAdVideoSec.
    /// </summary>
    private long _lastViewTime_UnityAd = 0;
    private long _lastViewTime_GoogleInterstialReward = 0;
    private long _lastViewTime_GoogleInterstitial = 0;
    private long _lastViewTime_AdColony = 0;

    /** 광고 시청 후 보상을 지급하기 위한 콜백 */
    public CALLBACK_AD_REWARD _callback = null;
    /// <summary>
    /// Set by OnAdRewarded and read by OnAdClosed to decide whether closing counts as a skip. It is
    /// cleared after every close.
    /// </summary>
    private bool _isRewarded = false;   //애드몹 리워드 광고가 보상을 줬는지

    #region ADMOB

    #region AdMob Reward 관련
    private BannerView _bannerView = null;
    private InterstitialAd _interstitial = null;
    private RewardBasedVideoAd _rewardBasedVideoAd = null;

    private bool _isInitialized_AdMob = false;

    #endregion AdMob Reward 관련

    #endregion ADMOB

    //유니티 광고 처리 메소드
    private bool ShowUnityAd(AD_REWARD_TYPE rewardType, CALLBACK_AD_REWARD callback)
    {
        // Returning false on cooldown or when nothing is ready lets ShowAd fall through to the
        // next vendor.
        if (IsAbleViewTime_UnityAd() == false)
        {
            return false;
        }

        if (Advertisement.IsReady(_unityAdsSetting.placmentId))
        {
            // Input stays blocked until HandleShowResult unblocks it.
            BlockInput(true);
            _adRewardType = rewardType;
            _callback = callback;

            ShowOptions options = new ShowOptions();
            options.resultCallback = HandleShowResult;
            Advertisement.Show(_unityAdsSetting.placmentId, options);

            // The cooldown starts when Show is requested, not when the video ends.
            _lastViewTime_UnityAd = TimeManager.GetCurrentUTCTime();

            return true;
        }

        return false;
    }

    /// <summary>
    /// Also used by the AdMob close handler to report Skipped. The callback gets the reward type
    /// captured at show time, then the type is cleared. _callback itself stays assigned.
    /// </summary>
    private void HandleShowResult(ShowResult result)
    {
        // Stays INVALID if the result matches none of the cases.
        AD_SHOW_RESULT showResult = AD_SHOW_RESULT.INVALID;
        switch (result)
        {
            case ShowResult.Finished:
                WTLog.Log("The ad was successfully shown.");
                showResult = AD_SHOW_RESULT.SUCCESS;
                break;
            case ShowResult.Skipped:
                WTLog.Log("The ad was skipped before reaching the end.");
                showResult = AD_SHOW_RESULT.SKIPPED;
                break;
            case ShowResult.Failed:
                WTLog.LogError("The ad failed to be shown.");
                showResult = AD_SHOW_RESULT.FAILED;
                break;
        }

        if (_callback != null)
        {
            _callback(showResult, _adRewardType);
        }

        _adRewardType = AD_REWARD_TYPE.NONE;

        BlockInput(false);
    }

    //구글 애드몹 리워드 송출 처리
    private bool ShowGoogleAd(AD_REWARD_TYPE rewardType, CALLBACK_AD_REWARD callback)
    {
        if (IsAbleViewTime_GoogleRewardAd() == false)
        {
            return false;
        }

        // Requires Initialize to have run first, because _rewardBasedVideoAd is only assigned in
        // PrepareInterstitialReward.
        if (_rewardBasedVideoAd.IsLoaded())
        {
            BlockInput(true);
            _adRewardType = rewardType;
            _callback = callback;

            _rewardBasedVideoAd.Show();

            // Same rule as the Unity cooldown: it counts from the show request.
            _lastViewTime_GoogleInterstialReward = TimeManager.GetCurrentUTCTime();

            return true;
        }

        return false;
    }


    #region AdMob 초기화 관련
    //구글 애드몹 배너 초기화
    void PrepareBanner()
    {
        // Only the Android ad unit id is read here. The iOS ids in the settings are not used by
        // this method.
        string adUnitId = "not_set";

        #region ANDROID
        adUnitId = _googleAdMobSetting.bannerId_AOS;
        #endregion ANDROID

        _bannerView = new BannerView(adUnitId, AdSize.Banner, AdPosition.Bottom);
        // Called when an ad request has successfully loaded.
        _bannerView.OnAdLoaded += (sender, args) =>
        {
            WTLog.Log("_bannerView OnAdLoaded event received. args:" + args.ToString());
        };
        // Called when an ad request failed to load.
        _bannerView.OnAdFailedToLoad += (sender, args) =>
        {
            WTLog.Log("_bannerView OnAdFailedToLoad message:" + args.Message);
            // Failure, close and leave-app all unblock input, so a blocked scene never stays
            // blocked after any of these events.
            BlockInput(false);
        };
        // Called when an ad is clicked.
        _bannerView.OnAdOpening += (sender, args) =>
        {
            WTLog.Log("_bannerView OnAdOpening event received. args:" + args.ToString());
        };

        // Called when the user returned from the app after an ad click.
        _bannerView.OnAdClosed += (sender, args) =>
        {
            WTLog.Log("_bannerView OnAdClosed event received. args:" + args.ToString());
            BlockInput(false);
        };

        // Called when the ad click caused the user to leave the application.
        _bannerView.OnAdLeavingApplication += (sender, args) =>
        {
            WTLog.Log("_bannerView OnAdLeavingApplication event received. args:" + args.ToString());
            BlockInput(false);
        };

        // Create an empty ad request.
        AdRequest request = new AdRequest.Builder().Build();
        // Load the banner with the request.
        _bannerView.LoadAd(request);

        // The banner is loaded but starts hidden, so ShowBanner must be called to display it.
        HideBanner();
    }

    /// <summary>
    /// Requires PrepareBanner (via Initialize) to have created _bannerView.
    /// </summary>
    public void ShowBanner()
    {
        _bannerView.Show();
    }

    public void HideBanner()
    {
        _bannerView.Hide();
    }

    //구글 애드몹 전면 배너 초기화
    void PrepareInterstitial()
    {
        string adUnitId = "not_set";

        #region ANDROID
        adUnitId = _googleAdMobSetting.interstialId_AOS;
        #endregion ANDROID

        _interstitial = new InterstitialAd(adUnitId);
        // Called when an ad request has successfully loaded.
        _interstitial.OnAdLoaded += (sender, args) =>
        {
            WTLog.Log("_interstitial OnAdLoaded event received. args:" + args.ToString());
        };
        // Called when an ad request failed to load.
        _interstitial.OnAdFailedToLoad += (sender, args) =>
        {
            WTLog.Log("_interstitial OnAdFailedToLoad received. message:" + args.Message);
            BlockInput(false);
        };
        // Called when an ad is clicked.
        _interstitial.OnAdOpening += (sender, args) =>
        {
            WTLog.Log("_interstitial OnAdOpening event received. args:" + args.ToString());
        };

        // Called when the user returned from the app after an ad click.
        _interstitial.OnAdClosed += (sender, args) =>
        {
            WTLog.Log("_interstitial OnAdClosed event received. args:" + args.ToString());
            BlockInput(false);
        };

        // Called when the ad click caused the user to leave the application.
        _interstitial.OnAdLeavingApplication += (sender, args) =>
        {
            WTLog.Log("_interstitial OnAdLeavingApplication event received. args:" + args.ToString());
            BlockInput(false);
        };

        // Create an empty ad request.
        AdRequest request = new AdRequest.Builder().Build();
        // Load the interstitial with the request.
        _interstitial.LoadAd(request);
    }

    public bool ShowInterstial()
    {
        // The first interstitial skips the cooldown. After one succeeds, each next one must wait
        // DELAY_SEC_GOOGLE_AD_INTERSTIAL (5 * TimeManager.MIN_SEC by default).
        if (_isFirstShowInterstial == true
            && IsAbleViewTime_GoogleInterstialShow() == false)
        {
            return false;
        }

        if (_interstitial.IsLoaded())
        {
            _interstitial.Show();

            _lastViewTime_GoogleInterstitial = TimeManager.GetCurrentUTCTime();
            _isFirstShowInterstial = true;

            return true;
        }

        return false;
    }

    //구글 애드몹 전면 리워드 초기화
    void PrepareInterstitialReward()
    {
        string adUnitId = "not_set";

        #region ANDROID
        adUnitId = _googleAdMobSetting.interstialRewardId_AOS;
        #endregion ANDROID



        // RewardBasedVideoAd.Instance is shared. The _isInitialized_AdMob guard in Initialize
        // keeps these handlers from being added more than once.
        _rewardBasedVideoAd = RewardBasedVideoAd.Instance;
        _rewardBasedVideoAd.OnAdRewarded += (sender, args) =>
        {
            // The flag is set before the delayed reward coroutine runs, so an OnAdClosed arriving
            // during the 0.5 s wait does not report a skip.
            _isRewarded = true;
            StartCoroutine(CoProcessCallbackReward(AD_VENDER_TYPE.GOOGLE_ADMOB));
        };
        // Called when an ad request has successfully loaded.
		_rewardBasedVideoAd.OnAdLoaded += (sender, args) =>
        {
            WTLog.Log("_rewardBasedVideoAd OnAdLoaded event received. sender:" + sender.ToString());
        };
        // Called when an ad request failed to load.
        _rewardBasedVideoAd.OnAdFailedToLoad += (sender, args) =>
        {
            WTLog.Log("_rewardBasedVideoAd OnAdFailedToLoad sender:" + sender.ToString() + ", message:" + args.Message);
            BlockInput(false);
        };
        // Called when an ad is clicked.
        _rewardBasedVideoAd.OnAdOpening += (sender, args) =>
        {
            WTLog.Log("_rewardBasedVideoAd OnAdOpening event received. sender:" + sender.ToString());
        };

        // Called when the user returned from the app after an ad click.
        _rewardBasedVideoAd.OnAdClosed += (sender, args) =>
        {
            WTLog.Log("_rewardBasedVideoAd OnAdClosed event received. sender:" + sender.ToString());
            // Closing without a reward reports Skipped through the same path as Unity Ads.
            if (_isRewarded == false)
                HandleShowResult(ShowResult.Skipped);
            _isRewarded = false;
            BlockInput(false);
        };

        // Called when the ad click caused the user to leave the application.
        _rewardBasedVideoAd.OnAdLeavingApplication += (sender, args) =>
        {
            WTLog.Log("_rewardBasedVideoAd OnAdLeavingApplication event received. sender:" + sender.ToString());
            BlockInput(false);
        };

        // Create an empty ad request.
        AdRequest request = new AdRequest.Builder().Build();
        // Load the rewarded video with the request.
        _rewardBasedVideoAd.LoadAd(request, adUnitId);
    }
    #endregion

    #region AdColony

    void InitAdColony()
    {
    }

    public bool RequestAdColony(AD_REWARD_TYPE rewardType, CALLBACK_AD_REWARD callback)
    {
        return false;
    }

    void RewardAdColony(bool success)
    {
        _lastViewTime_AdColony = TimeManager.GetCurrentUTCTime();
        StartCoroutine(CoProcessCallbackReward(AD_VENDER_TYPE.AD_COLONY));
    }

    void OnFailAdColonyAdRequest()
    {
        _adRewardType = AD_REWARD_TYPE.NONE;
        _callback = null;

        BlockInput(false);

        ProcessMessageOnFailAd();
    }

    #endregion AdColony



    #region Prepare Others

    /// <summary>
    /// The AdMob objects are built only once. The reload loop is restarted on every call, and
    /// stopping by name matches how it was started, so only one loop runs.
    /// </summary>
    public void Initialize()
    {
        //애드몹 광고 초기화
        if (_isInitialized_AdMob == false)
        {
            PrepareBanner();
            PrepareInterstitial();
            PrepareInterstitialReward();
            _isInitialized_AdMob = true;
        }
        StopCoroutine("Co_PrepareAd");
        StartCoroutine("Co_PrepareAd");
    }

    /// <summary>
    /// Every 10 seconds, this reloads the rewarded video and the interstitial if they are not
    /// loaded. The first check happens 10 seconds after start, and the loop runs until stopped or
    /// the object is disabled.
    /// </summary>
    IEnumerator Co_PrepareAd()
    {
        while (true)
        {
            string adUnitId = "not_set";

            #region ANDROID
            adUnitId = _googleAdMobSetting.interstialRewardId_AOS;
            #endregion ANDROID

            yield return new WaitForSeconds(10.0f);

            if (_rewardBasedVideoAd.IsLoaded() == false)
            {
                AdRequest request = new AdRequest.Builder().Build();										// Create an empty ad request.
                _rewardBasedVideoAd.LoadAd(request, adUnitId);   // Load the rewarded video with the request.
            }

            if (_interstitial.IsLoaded() == false)
            {
                AdRequest request = new AdRequest.Builder().Build();										// Create an empty ad request.
                _interstitial.LoadAd(request);   // Load the interstitial with the request.
            }
        }
    }
    #endregion Prepare Others



    //지금 광고 가능 여부
    public bool IsAbleShowAnyVideoAd()
    {
        // AdColony is not considered here, only Unity Ads and AdMob rewarded video.
        if (IsAbleViewTime_UnityAd() && Advertisement.IsReady(_unityAdsSetting.placmentId))
        {
            return true;
        }
        if (IsAbleViewTime_GoogleRewardAd() && _rewardBasedVideoAd.IsLoaded())
        {
            return true;
        }
        return false;
    }

    //광고 시청용 메소드
    public void ShowAd(AD_REWARD_TYPE rewardType, CALLBACK_AD_REWARD callback)
    {
        // The first vendor that returns true wins and later vendors are not tried. If none shows,
        // ProcessMessageOnFailAd runs.
        bool isShow = false;

        isShow = ShowUnityAd(rewardType, callback);

        if (isShow == false)
        {
            isShow = ShowGoogleAd(rewardType, callback);
        }

        if (isShow == false)
        {
            isShow = RequestAdColony(rewardType, callback);
        }

        if (isShow == false)
        {
            ProcessMessageOnFailAd();
        }
    }

    //코루틴으로 콜백 호출. 배너 광고 등이 끝난 직후의 캐릭터 움직임 처리시 문제가 발생하므로 이를 지연해서 처리하기 위한 용도
    IEnumerator CoProcessCallbackReward(AD_VENDER_TYPE adVenderType)
    {
        yield return new WaitForSeconds(0.5f);

        if (_callback != null)
        {
            // Always reports SUCCESS. The reward type is the one captured when the ad was shown.
            _callback(AD_SHOW_RESULT.SUCCESS, _adRewardType);
        }

        _adRewardType = AD_REWARD_TYPE.NONE;

        BlockInput(false);
    }

    //씬의 터치를 막는다
    void BlockInput(bool val)
    {
        // Looks up the first UICamera on each call. Without one, this does nothing. Touch and
        // mouse are toggled together.
        UICamera cam = FindObjectOfType<UICamera>();
        if (cam != null)
        {
            cam.useTouch = !val;
            cam.useMouse = !val;
        }
    }

    #region 광고 시청 가능여부 체크
    //유니티 광고 지금 시청 가능 여부
    bool IsAbleViewTime_UnityAd()
    {
        long currTime = TimeManager.GetCurrentUTCTime();
        // Strictly after the delay. For example, with last = 1000 and delay = 240, the ad is
        // available from 1241 on. With the initial 0, it is available once the current time
        // exceeds the delay.
        if (currTime <= _lastViewTime_UnityAd + _delaySecSetting.DELAY_SEC_UNITY_AD)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    //구글 애드몹 시청 가능 여부
    bool IsAbleViewTime_GoogleRewardAd()
    {
        long currTime = TimeManager.GetCurrentUTCTime();
        if (currTime <= _lastViewTime_GoogleInterstialReward + _delaySecSetting.DELAY_SEC_GOOGLE_AD_VIDEO)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    //구글 전면 광고 시청 가능 여부
    bool IsAbleViewTime_GoogleInterstialShow()
    {
        long currTime = TimeManager.GetCurrentUTCTime();
        if (currTime <= _lastViewTime_GoogleInterstitial + _delaySecSetting.DELAY_SEC_GOOGLE_AD_INTERSTIAL)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    //AdColony 시청 가능 여부
    bool IsAbleViewTime_AdColony()
    {
        long currTime = TimeManager.GetCurrentUTCTime();
        if (currTime <= _lastViewTime_AdColony + _delaySecSetting.DELAY_SEC_AD_COLONY)
        {
            return false;
        }
        else
        {
            return true;
        }
    }
    #endregion 광고 시청 가능여부 체크

    //광고 시청 가능 여부와 상관 없이 가장 짧은 광고 재생 가능 남은 시간(초). 광고 배지 표시 여부를 결정하기 위해 획득 가능 시간 계산 시 사용
    private long GetShortestAdVideoSec()
    {
        // Any vendor never shown forces the result to 0. Since later vendors only lower retVal, it
        // cannot rise again. For example, Unity shown at 1000 with delay 240 and now at 1100 gives
        // 140, but AdMob never shown gives 0.
        long currTime = TimeManager.GetCurrentUTCTime();

        // The starting value is only ever replaced by a smaller remaining time.
        long retVal = long.MaxValue;

        //각 광고 시청 가능 여부 판별. 제일 짧은 광고 노출까지의 시간 추출
        if (_lastViewTime_UnityAd > 0) 
        {
            long valUnityAd = (_lastViewTime_UnityAd + _delaySecSetting.DELAY_SEC_UNITY_AD) - currTime;
            if (valUnityAd < retVal)
            {
                retVal = valUnityAd;
            }
        }
        else
        {
            retVal = 0;
        }

        if (_lastViewTime_GoogleInterstialReward > 0)
        {
            long valGoogleAdVideo = (_lastViewTime_GoogleInterstialReward + _delaySecSetting.DELAY_SEC_GOOGLE_AD_VIDEO) - currTime;
            if (valGoogleAdVideo < retVal)
            {
                retVal = valGoogleAdVideo;
            }
        }
        else
        {
            retVal = 0;
        }

        if (_lastViewTime_AdColony > 0)
        {
            long valAdColony = (_lastViewTime_AdColony + _delaySecSetting.DELAY_SEC_AD_COLONY) - currTime;
            if (valAdColony < retVal)
            {
                retVal = valAdColony;
            }
        }
        else
        {
            retVal = 0;
        }

        // A negative value means the cooldown has already passed, so it is clamped to 0.
        if (retVal < 0)
        {
            retVal = 0;
        }

        return retVal;
    }

    void ProcessMessageOnFailAd()
    {
        long remainSec = GetShortestAdVideoSec();
        
    }

    public enum AD_VENDER_TYPE
    {
        NONE = 0,
        UNITY_ADS,            //유니티 광고
        GOOGLE_ADMOB,         //구글 애드몹
        AD_COLONY
    }
    public enum AD_REWARD_TYPE
    {
        NONE = 0,
        CASH_5,             //캐쉬 보상
    }
    public enum AD_SHOW_RESULT            //광고 재생 결과
    {
        INVALID = 0,
        SUCCESS,
        SKIPPED,
        FAILED
    }
    /** 광고 시청 후 보상을 지급하기 위한 콜백 */
    public delegate void CALLBACK_AD_REWARD(AD_SHOW_RESULT showResult, AD_REWARD_TYPE adRewardType);
}
