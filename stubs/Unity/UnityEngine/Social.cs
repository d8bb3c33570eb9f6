// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms: a local sign-in state.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        void Authenticate(Action<bool> callback);
        bool authenticated { get; }
    }
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void Authenticate(ILocalUser user, Action<bool> callback);
    }
}

namespace UnityEngine.SocialPlatforms.Impl
{
    /// <summary>The device's local player: Authenticate signs in at once.</summary>
    public class LocalUser : ILocalUser
    {
        bool m_Authenticated;
        public bool authenticated => m_Authenticated;
        public void SetAuthenticated(bool value) => m_Authenticated = value;
        public void Authenticate(Action<bool> callback) => Social.Active.Authenticate(this, callback);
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
        /// <summary>
        /// Here Social.Active falls back to the Local platform on every platform, whereas Unity
        /// uses Game Center on iOS.
        /// </summary>
        public static SocialPlatforms.ISocialPlatform Active { get => active ??= new SocialPlatforms.Impl.Local(); set => active = value; }
        public static SocialPlatforms.ILocalUser localUser => Active.localUser;
        internal static void ResetState() => active = null;
    }
}
