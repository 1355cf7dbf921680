// Stand-in of the engine maker's ad service (not the service itself): it shows no ad and answers
// every show as finished.
namespace UnityEngine.Monetization
{
    public enum ShowResult { Finished, Skipped, Failed }

    public delegate void ShowAdFinishCallback(ShowResult result);

    public class PlacementContent
    {
    }

    public class ShowAdPlacementContent : PlacementContent
    {
        public void Show(ShowAdFinishCallback callback)
        {
            Debug.Log("Monetization: ad shown (stand-in)");
            callback(ShowResult.Finished);
        }
    }

    public static class Monetization
    {
        private static bool _initialized;

        public static void Initialize(string gameId, bool testMode)
        {
            _initialized = true;
        }

        public static bool IsReady(string placementId)
        {
            return _initialized;
        }

        public static PlacementContent GetPlacementContent(string placementId)
        {
            return new ShowAdPlacementContent();
        }
    }
}
