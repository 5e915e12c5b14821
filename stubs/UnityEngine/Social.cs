// Stand-in for the Unity engine's Social API (not the engine itself): no account exists here, so nobody signs in; every request answers failure through its callback.
using System;

namespace UnityEngine.SocialPlatforms
{
    public enum UserState
    {
        Online,
        OnlineAndAway,
        OnlineAndBusy,
        Offline,
        Playing,
    }

    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
        bool isFriend { get; }
        UserState state { get; }
        Texture2D image { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        void Authenticate(Action<bool> callback);
        void Authenticate(Action<bool, string> callback);
        bool authenticated { get; }
        bool underage { get; }
        IUserProfile[] friends { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ReportScore(long score, string board, Action<bool> callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }

    /// <summary>The user of the sign-in-less platform: authentication answers "not signed in" on the next frame.</summary>
    public class LocalUser : ILocalUser
    {
        public string userName { get { return string.Empty; } }
        public string id { get { return "0"; } }
        public bool isFriend { get { return false; } }
        public UserState state { get { return UserState.Offline; } }
        public Texture2D image { get { return null; } }
        public bool authenticated { get { return false; } }
        public bool underage { get { return false; } }
        public IUserProfile[] friends { get { return new IUserProfile[0]; } }

        public void Authenticate(Action<bool> callback)
        {
            Authenticate((success, message) => callback(success));
        }

        /// <summary>
        /// Unity's own Local platform signs in a made-up local user and answers success; here every
        /// attempt fails.
        /// </summary>
        public void Authenticate(Action<bool, string> callback)
        {
            Debug.Log("Social: no account here, not signed in");
            EngineLoop.Post(() => callback(false, "No account on this device"));
        }
    }

    /// <summary>The platform the engine starts with: nobody signed in, nothing reported.</summary>
    public class Local : ISocialPlatform
    {
        readonly LocalUser _user = new LocalUser();

        public ILocalUser localUser
        {
            get { return _user; }
        }

        /// <summary>
        /// Unity's Local platform keeps reported progress and scores and answers true; here nothing
        /// is kept, and the answer, when a callback is given, is false, posted through
        /// EngineLoop.Post.
        /// </summary>
        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Debug.Log("Social: not signed in, progress of " + achievementID + " not reported");
            if (callback != null) EngineLoop.Post(() => callback(false));
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            Debug.Log("Social: not signed in, score not reported");
            if (callback != null) EngineLoop.Post(() => callback(false));
        }

        public void ShowAchievementsUI()
        {
            Debug.Log("Social: no achievements screen here");
        }

        public void ShowLeaderboardUI()
        {
            Debug.Log("Social: no leaderboard screen here");
        }
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static class Social
    {
        static ISocialPlatform _active;

        public static ISocialPlatform Active
        {
            get { return _active ?? (_active = new Local()); }
            set { _active = value; }
        }

        public static ILocalUser localUser
        {
            get { return Active.localUser; }
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Active.ReportProgress(achievementID, progress, callback);
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            Active.ReportScore(score, board, callback);
        }

        public static void ShowAchievementsUI()
        {
            Active.ShowAchievementsUI();
        }

        public static void ShowLeaderboardUI()
        {
            Active.ShowLeaderboardUI();
        }
    }
}
