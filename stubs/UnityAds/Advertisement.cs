// Stand-in for Unity Ads and Unity Monetization (ad service, not rebuilt): ready once initialized; a
// shown video ends at once as Finished; the banner's show and hide are recorded.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static bool isInitialized { get; private set; }

        public static void Initialize(string gameId, bool testMode) => isInitialized = true;
        public static bool IsReady(string placementId) => isInitialized;

        public static void Show(string placementId, ShowOptions options)
        {
            Debug.Log("Ad shown: " + placementId);
            options?.resultCallback?.Invoke(ShowResult.Finished);
        }

        public static class Banner
        {
            public static bool isShowing { get; private set; }
            public static void Show(string placementId)
            {
                isShowing = true;
                Debug.Log("Banner shown: " + placementId);
            }
            public static void Hide(bool destroy = false)
            {
                isShowing = false;
                Debug.Log("Banner hidden");
            }
        }
    }
}

namespace UnityEngine.Monetization
{
    public static class Monetization
    {
        public static void Initialize(string gameId, bool testMode) { }
    }
}
