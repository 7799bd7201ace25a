// Stand-in for EasyMobile's GameServices (Google Play Games / Game Center sign-in and leaderboards).
// Init signs in the user named by the GAME_USER setting a frame later and raises UserLoginSucceeded;
// with GAME_USER unset or empty it raises UserLoginFailed (the game's guest path).
using System;
using StandIns;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.Impl;

namespace EasyMobile
{
    public static class GameServices
    {
        static GameServices()
        {
            LibraryState.Hook();
        }

        private static LocalUser localUser;
        private static bool signingIn;

        public static event Action UserLoginSucceeded;
        public static event Action UserLoginFailed;

        /// <summary>The signed-in user; null until sign-in succeeds.</summary>
        public static ILocalUser LocalUser
        {
            get { return localUser; }
        }

        /// <summary>True once a user is signed in.</summary>
        public static bool IsInitialized()
        {
            return localUser != null;
        }

        /// <summary>Starts sign-in; the answer comes on the next frame. Ignored while signed in or signing in.</summary>
        public static void Init()
        {
            if (localUser != null || signingIn)
            {
                return;
            }
            signingIn = true;
            NextFrame.Run(FinishSignIn);
        }

        private static void FinishSignIn()
        {
            signingIn = false;
            string name = Environment.GetEnvironmentVariable("GAME_USER");
            if (string.IsNullOrEmpty(name))
            {
                Console.WriteLine("[GameServices] sign-in failed: no user");
                if (UserLoginFailed != null)
                {
                    UserLoginFailed();
                }
                return;
            }
            LocalUser user = new LocalUser(name, "user_" + name, new Texture2D(64, 64));
            localUser = user;
            Console.WriteLine("[GameServices] signed in as " + name);
            if (UserLoginSucceeded != null)
            {
                UserLoginSucceeded();
            }
        }

        public static void ShowLeaderboardUI()
        {
            if (localUser == null)
            {
                Console.WriteLine("[GameServices] leaderboard not shown: not signed in");
                return;
            }
            Console.WriteLine("[GameServices] leaderboard shown");
        }

        internal static void ResetState()
        {
            localUser = null;
            signingIn = false;
            UserLoginSucceeded = null;
            UserLoginFailed = null;
        }
    }
}
