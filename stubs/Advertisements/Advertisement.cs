// Stand-in for the Unity Ads SDK: a plain ad service. No ad network is reached. The host sets up
// whether an ad is there to show (hasFill) and how the viewer's watch ends (viewerResult).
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
        public static bool hasFill = true;
        public static ShowResult viewerResult = ShowResult.Finished;

        public static bool isInitialized { get; private set; }

        public static void Initialize(string gameId)
        {
            isInitialized = true;
        }

        public static bool IsReady()
        {
            return isInitialized && hasFill;
        }

        /// <summary>
        /// Shows an ad; the watch ends at once with the viewer's result, or Failed when no ad is ready.
        /// </summary>
        public static void Show(ShowOptions options)
        {
            ShowResult result = IsReady() ? viewerResult : ShowResult.Failed;
            if (options != null && options.resultCallback != null)
                options.resultCallback(result);
        }
    }
}
