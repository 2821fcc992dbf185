// Stand-in for the Google Mobile Ads (AdMob) Unity plugin: a plain ad service where no ad
// loads and none is ready. LoadAd raises OnAdFailedToLoad ("No fill") at once.
// Setting ADS_FILL (environment, any non-empty value): each LoadAd fills instead, raising
// OnAdLoaded, and the ad is ready (a reward video that rewards when shown).
// Only a test's own call of the hooks marked "tests only" makes one ad ready otherwise:
//   RewardBasedVideoAd.SetReadyForTest(bool? rewarded)  - true: the next Show rewards,
//       false: it closes without reward, null: no ad ready again;
//   InterstitialAd.SetReadyForTest(bool ready).
// Show then raises, at once and in the SDK's order, OnAdOpening, (OnAdRewarded for a reward
// video,) OnAdClosed, and the ad is used up. Nothing in the game or the host calls the hooks.
using System;

namespace GoogleMobileAds.Api
{
    public enum AdPosition { Bottom }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize();
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class Reward : EventArgs
    {
    }

    static class Fill
    {
        public static bool On { get { return !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("ADS_FILL")); } }
        public static AdFailedToLoadEventArgs NoFillArgs() { return new AdFailedToLoadEventArgs { Message = "No fill" }; }
    }

    public class BannerView
    {
        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position) { }

        // a banner fills only with ADS_FILL; it is never tapped here
        public void LoadAd(AdRequest request)
        {
            if (Fill.On) { if (OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty); }
            else if (OnAdFailedToLoad != null) OnAdFailedToLoad(this, Fill.NoFillArgs());
        }
        public void Show() { }
        public void Hide() { }
    }

    public class InterstitialAd
    {
        static bool sReady;                                   // one interstitial in stock, shared

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        public InterstitialAd(string adUnitId) { }

        public void LoadAd(AdRequest request)
        {
            if (Fill.On) sReady = true;
            if (sReady) { if (OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty); }
            else if (OnAdFailedToLoad != null) OnAdFailedToLoad(this, Fill.NoFillArgs());
        }

        public bool IsLoaded() { return sReady; }

        public void Show()
        {
            if (!sReady) return;
            sReady = false;
            if (OnAdOpening != null) OnAdOpening(this, EventArgs.Empty);
            if (OnAdClosed != null) OnAdClosed(this, EventArgs.Empty);
        }

        /// <summary>For tests only: makes one interstitial ready, or none with false.</summary>
        public static void SetReadyForTest(bool ready) { sReady = ready; }
    }

    public class RewardBasedVideoAd
    {
        static readonly RewardBasedVideoAd instance = new RewardBasedVideoAd();
        public static RewardBasedVideoAd Instance { get { return instance; } }

        bool? mReady;                                         // null: none; else rewarded or not

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        RewardBasedVideoAd() { }

        public void LoadAd(AdRequest request, string adUnitId)
        {
            if (Fill.On) mReady = true;
            if (mReady.HasValue) { if (OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty); }
            else if (OnAdFailedToLoad != null) OnAdFailedToLoad(this, Fill.NoFillArgs());
        }

        public bool IsLoaded() { return mReady.HasValue; }

        public void Show()
        {
            if (!mReady.HasValue) return;
            bool rewarded = mReady.Value;
            mReady = null;
            if (OnAdOpening != null) OnAdOpening(this, EventArgs.Empty);
            if (rewarded && OnAdRewarded != null) OnAdRewarded(this, new Reward());
            if (OnAdClosed != null) OnAdClosed(this, EventArgs.Empty);
        }

        /// <summary>For tests only: makes one reward video ready: with true its Show rewards,
        /// with false it closes unrewarded; null leaves no video ready.</summary>
        public static void SetReadyForTest(bool? rewarded) { instance.mReady = rewarded; }
    }
}
