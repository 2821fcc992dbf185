// Stand-in for the Google Mobile Ads (AdMob) Unity plugin: a plain ad service where no ad
// loads and none is ready. LoadAd raises OnAdFailedToLoad ("No fill") at once.
// Only a test's own call of the hooks marked "tests only" makes one ad ready:
//   RewardBasedVideoAd.SetReadyForTest(bool? rewarded)  - true: the next Show rewards,
//       false: it closes without reward, null: no ad ready again;
//   InterstitialAd.SetReadyForTest(bool ready).
// A ready ad raises OnAdLoaded when made ready; Show then raises, at once and in the SDK's
// order, OnAdOpening, (OnAdStarted, OnAdRewarded for a reward video,) OnAdClosed, and the
// ad is used up. Nothing in the game or the host calls the hooks.
using System;
using System.Collections.Generic;

namespace GoogleMobileAds.Api
{
    public enum AdPosition { Top, Bottom, TopLeft, TopRight, BottomLeft, BottomRight, Center }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize(320, 50);

        public AdSize(int width, int height) { Width = width; Height = height; }
        public int Width { get; private set; }
        public int Height { get; private set; }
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
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    static class NoFill
    {
        public static AdFailedToLoadEventArgs Args() { return new AdFailedToLoadEventArgs { Message = "No fill" }; }
    }

    public class BannerView
    {
        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position) { }

        // a banner never fills here
        public void LoadAd(AdRequest request) { if (OnAdFailedToLoad != null) OnAdFailedToLoad(this, NoFill.Args()); }
        public void Show() { }
        public void Hide() { }
        public void Destroy() { }
    }

    public class InterstitialAd
    {
        static bool sReady;                                   // one interstitial in stock, shared
        static readonly List<InterstitialAd> sLive = new List<InterstitialAd>();

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        public InterstitialAd(string adUnitId) { sLive.Add(this); }

        public void LoadAd(AdRequest request)
        {
            if (sReady) { if (OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty); }
            else if (OnAdFailedToLoad != null) OnAdFailedToLoad(this, NoFill.Args());
        }

        public bool IsLoaded() { return sReady; }

        public void Show()
        {
            if (!sReady) return;
            sReady = false;
            if (OnAdOpening != null) OnAdOpening(this, EventArgs.Empty);
            if (OnAdClosed != null) OnAdClosed(this, EventArgs.Empty);
        }

        public void Destroy() { sLive.Remove(this); }

        /// <summary>For tests only: makes one interstitial ready (OnAdLoaded on each live
        /// InterstitialAd), or none with false.</summary>
        public static void SetReadyForTest(bool ready)
        {
            sReady = ready;
            if (!ready) return;
            foreach (InterstitialAd ad in sLive.ToArray())
                if (ad.OnAdLoaded != null) ad.OnAdLoaded(ad, EventArgs.Empty);
        }
    }

    public class RewardBasedVideoAd
    {
        static readonly RewardBasedVideoAd instance = new RewardBasedVideoAd();
        public static RewardBasedVideoAd Instance { get { return instance; } }

        bool? mReady;                                         // null: none; else rewarded or not

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdStarted;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        RewardBasedVideoAd() { }

        public void LoadAd(AdRequest request, string adUnitId)
        {
            if (mReady.HasValue) { if (OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty); }
            else if (OnAdFailedToLoad != null) OnAdFailedToLoad(this, NoFill.Args());
        }

        public bool IsLoaded() { return mReady.HasValue; }

        public void Show()
        {
            if (!mReady.HasValue) return;
            bool rewarded = mReady.Value;
            mReady = null;
            if (OnAdOpening != null) OnAdOpening(this, EventArgs.Empty);
            if (OnAdStarted != null) OnAdStarted(this, EventArgs.Empty);
            if (rewarded && OnAdRewarded != null) OnAdRewarded(this, new Reward { Type = "reward", Amount = 1 });
            if (OnAdClosed != null) OnAdClosed(this, EventArgs.Empty);
        }

        /// <summary>For tests only: makes one reward video ready (raises OnAdLoaded): with true
        /// its Show rewards, with false it closes unrewarded; null leaves no video ready.</summary>
        public static void SetReadyForTest(bool? rewarded)
        {
            instance.mReady = rewarded;
            if (rewarded.HasValue && instance.OnAdLoaded != null) instance.OnAdLoaded(instance, EventArgs.Empty);
        }
    }
}
