// Stand-in for Unity Ads (UnityEngine.Advertisements): a plain ad service where no ad is
// ready. Only a test's own call of Advertisement.SetReadyForTest(result) (tests only) makes
// one ad ready; Show then uses it up and calls options.resultCallback(result) at once.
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

        public static bool IsReady(string placementId) { return sReady.HasValue; }

        public static void Show(string placementId, ShowOptions options)
        {
            ShowResult result = sReady ?? ShowResult.Failed;
            sReady = null;
            if (options != null && options.resultCallback != null) options.resultCallback(result);
        }

        /// <summary>For tests only: makes one ad ready, whose Show ends with result;
        /// null leaves no ad ready.</summary>
        public static void SetReadyForTest(ShowResult? result) { sReady = result; }
    }
}
