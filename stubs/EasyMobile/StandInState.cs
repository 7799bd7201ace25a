// Shared plumbing of the outside-library stand-ins (EasyMobile, Unity Ads, Canvas Flow): delivery of
// callbacks on the main thread at the start of the next engine frame, as the real services answer
// a frame or more after the call, and one reset of all their static state, run by EngineLoop.Reset.
using System;
using UnityEngine;

namespace StandIns
{
    public static class LibraryState
    {
        // Bumped by Reset so callbacks scheduled before it are dropped.
        internal static int generation;

        static LibraryState()
        {
            EngineLoop.Resetting += Reset;
        }

        /// <summary>Called from the static constructors of the stateful stand-ins: touching this class hooks Reset to EngineLoop.Reset.</summary>
        internal static void Hook()
        {
        }

        /// <summary>
        /// Clears the static state of the library stand-ins (signed-in user, purchases, scheduled
        /// notifications, last alert and share) and drops callbacks still waiting for a frame.
        /// EngineLoop.Reset runs it.
        /// </summary>
        public static void Reset()
        {
            generation++;
            EasyMobile.GameServices.ResetState();
            EasyMobile.InAppPurchasing.ResetState();
            EasyMobile.Notifications.ResetState();
            EasyMobile.NativeUI.ResetState();
            EasyMobile.Sharing.ResetState();
        }
    }

    internal static class NextFrame
    {
        /// <summary>Runs action once, at the start of the next engine frame (before any Update).</summary>
        public static void Run(Action action)
        {
            int scheduledIn = LibraryState.generation;
            Action handler = null;
            handler = () =>
            {
                EngineLoop.FrameStarted -= handler;
                if (scheduledIn == LibraryState.generation)
                {
                    action();
                }
            };
            EngineLoop.FrameStarted += handler;
        }
    }
}

namespace UnityEngine.Purchasing
{
    // Unity IAP, which EasyMobile's billing wraps; src only imports the namespace.
    internal static class UnityPurchasingPlaceholder
    {
    }
}
