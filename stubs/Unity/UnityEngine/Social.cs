// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms: a local sign-in state.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile { string userName { get; } string id { get; } bool isFriend { get; } UserState state { get; } }
    public interface ILocalUser : IUserProfile
    {
        void Authenticate(Action<bool> callback);
        void Authenticate(Action<bool, string> callback);
        bool authenticated { get; }
        bool underage { get; }
        IUserProfile[] friends { get; }
    }
    public enum UserState { Online = 0, OnlineAndAway = 1, OnlineAndBusy = 2, Offline = 3, Playing = 4 }
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void Authenticate(ILocalUser user, Action<bool> callback);
    }
}

namespace UnityEngine.SocialPlatforms.Impl
{
    /// <summary>The device's local player: Authenticate signs in at once.</summary>
    public class LocalUser : IUserProfile, ILocalUser
    {
        bool m_Authenticated;
        public string userName { get; set; } = "Player";
        public string id { get; set; } = "local-1";
        public bool isFriend => false;
        public UserState state => m_Authenticated ? UserState.Online : UserState.Offline;
        public bool authenticated => m_Authenticated;
        public bool underage => false;
        public IUserProfile[] friends => new IUserProfile[0];
        public void SetAuthenticated(bool value) => m_Authenticated = value;
        public void Authenticate(Action<bool> callback) => Social.Active.Authenticate(this, callback);
        public void Authenticate(Action<bool, string> callback) => Social.Active.Authenticate(this, ok => callback(ok, ok ? null : "failed"));
    }

    public class Local : ISocialPlatform
    {
        readonly LocalUser user = new LocalUser();
        public ILocalUser localUser => user;
        public void Authenticate(ILocalUser u, Action<bool> callback)
        {
            (u as LocalUser)?.SetAuthenticated(true);
            callback?.Invoke(true);
        }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        static SocialPlatforms.ISocialPlatform active;
        public static SocialPlatforms.ISocialPlatform Active { get => active ??= new SocialPlatforms.Impl.Local(); set => active = value; }
        public static SocialPlatforms.ILocalUser localUser => Active.localUser;
        internal static void ResetState() => active = null;
    }
}
