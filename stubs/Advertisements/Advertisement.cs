// Stand-in for Unity Ads (UnityEngine.Advertisements). A video is always ready; Show prints a line
// and, on the next frame, reports the video as watched to the ShowOptions callback.
using System;
using StandIns;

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
        /// <summary>Called once with the outcome when the ad closes.</summary>
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        public static bool isShowing { get; private set; }

        /// <summary>Whether an ad for the placement can be shown: always, unless one is on screen.</summary>
        public static bool IsReady(string placementId)
        {
            return !isShowing;
        }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            if (isShowing)
            {
                return;
            }
            isShowing = true;
            Console.WriteLine("[Ads] video " + placementId + " shown");
            Action<ShowResult> callback = showOptions != null ? showOptions.resultCallback : null;
            NextFrame.Run(() =>
            {
                isShowing = false;
                Console.WriteLine("[Ads] video " + placementId + " watched");
                if (callback != null)
                {
                    callback(ShowResult.Finished);
                }
            });
        }
    }
}
