// Stand-in for Google Play Games' platform (GooglePlayGames.PlayGamesPlatform): signing out ends the local sign-in of Social.localUser.
using UnityEngine;
using UnityEngine.SocialPlatforms.Impl;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        static PlayGamesPlatform instance;

        public static PlayGamesPlatform Instance
        {
            get { return instance ?? (instance = new PlayGamesPlatform()); }
        }

        public void SignOut()
        {
            LocalUser user = Social.localUser as LocalUser;
            if (user != null)
                user.SetAuthenticated(false);
        }
    }
}
