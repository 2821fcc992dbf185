// Stand-in for Unity Ads (UnityEngine.Advertisements): a plain ad service where no ad is
// ready. Setting ADS_FILL (environment, any non-empty value): an ad is always ready (the SDK
// loads its own) and Show ends ShowResult.Finished. Otherwise only a test's own call of
// Advertisement.SetReadyForTest(result) (tests only) makes one ad ready; Show then uses it up
// and calls options.resultCallback(result) at once.
// Show with no ad ready calls resultCallback(ShowResult.Failed), as the SDK does.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        static ShowResult? sReady;

        static bool Fill { get { return !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("ADS_FILL")); } }

        public static bool IsReady(string placementId) { return sReady.HasValue || Fill; }

        public static void Show(string placementId, ShowOptions options)
        {
            ShowResult result = sReady ?? (Fill ? ShowResult.Finished : ShowResult.Failed);
            sReady = null;
            if (options != null && options.resultCallback != null) options.resultCallback(result);
        }

        /// <summary>For tests only: makes one ad ready, whose Show ends with result;
        /// null leaves no ad ready.</summary>
        public static void SetReadyForTest(ShowResult? result) { sReady = result; }
    }
}
