// Stand-in for Unity Ads (UnityEngine.Advertisements, legacy API): ready once initialised; every shown ad is reported as Finished (Failed if Ads was never initialised). No ad network is contacted.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        private static bool initialized;

        public static bool isInitialized { get { return initialized; } }

        public static void Initialize(string gameId)
        {
            initialized = true;
            Debug.Log("Unity Ads: initialised (game id " + gameId + ")");
        }

        public static bool IsReady(string placementId)
        {
            return initialized;
        }

        public static void Show(string placementId, ShowOptions options)
        {
            ShowResult result;
            if (initialized)
            {
                Debug.Log("Unity Ads: showing " + placementId);
                result = ShowResult.Finished;
            }
            else
            {
                Debug.Log("Unity Ads: cannot show " + placementId + ", not initialised");
                result = ShowResult.Failed;
            }
            if (options != null && options.resultCallback != null)
                options.resultCallback(result);
        }

        // Stand-in only: the host/tests start each session clean (not initialised).
        public static void Reset()
        {
            initialized = false;
        }
    }
}
