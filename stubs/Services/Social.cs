// Stand-in for Unity's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms): the local player signs in, reported scores are kept (the best per leaderboard) and ShowLeaderboardUI prints them. No platform is contacted.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }
}

namespace UnityEngine
{
    public static class Social
    {
        private class LocalUser : ILocalUser
        {
            public bool signedIn;

            public bool authenticated { get { return signedIn; } }

            public void Authenticate(Action<bool> callback)
            {
                signedIn = true;
                Debug.Log("Social: local player signed in");
                if (callback != null) callback(true);
            }
        }

        private static readonly LocalUser user = new LocalUser();
        private static readonly SortedDictionary<string, long> best = new SortedDictionary<string, long>(StringComparer.Ordinal);

        public static ILocalUser localUser { get { return user; } }

        // As Unity's local platform does, reporting needs a signed-in player.
        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            if (!user.signedIn)
            {
                Debug.Log("Social: score " + score + " for " + board + " not reported, the local player is not signed in");
                if (callback != null) callback(false);
                return;
            }
            long old;
            if (!best.TryGetValue(board, out old) || score > old) best[board] = score;
            Debug.Log("Social: score " + score + " reported to " + board);
            if (callback != null) callback(true);
        }

        public static void ShowLeaderboardUI()
        {
            if (best.Count == 0)
            {
                Debug.Log("Leaderboard: no scores");
                return;
            }
            foreach (KeyValuePair<string, long> kv in best)
                Debug.Log("Leaderboard: " + kv.Key + " = " + kv.Value);
        }

        // Stand-in only: the host/tests start each session clean (signed out, no scores).
        public static void Reset()
        {
            user.signedIn = false;
            best.Clear();
        }
    }
}
