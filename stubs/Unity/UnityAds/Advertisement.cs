// Stand-in for Unity Ads (UnityEngine.Advertisements): no ad is ready until a test makes one ready and says how it ends.
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        const string DefaultPlacement = "video";
        static readonly Dictionary<string, ShowResult> ready = new Dictionary<string, ShowResult>();

        /// <summary>Test hook: the next ad shown in this placement ends with the given result.</summary>
        public static void MakeReady(string placementId, ShowResult ending)
        {
            ready[placementId ?? DefaultPlacement] = ending;
        }

        /// <summary>Test hook: no ad is ready any more.</summary>
        public static void ClearReady()
        {
            ready.Clear();
        }

        public static bool IsReady(string placementId = null)
        {
            return ready.ContainsKey(placementId ?? DefaultPlacement);
        }

        public static void Show(string placementId = null, ShowOptions options = null)
        {
            string id = placementId ?? DefaultPlacement;
            ShowResult ending;
            if (!ready.TryGetValue(id, out ending))
                ending = ShowResult.Failed;
            ready.Remove(id);
            Debug.Log("Ad " + id + " shown: " + ending);
            if (options != null && options.resultCallback != null)
                Player.Post(() => options.resultCallback(ending));
        }
    }
}
