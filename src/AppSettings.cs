using System.Collections.Generic;

/// <summary>
/// This build's entry of the settings answer: server addresses, status and switches.
/// </summary>
public class AppSettings
{
    public Dictionary<string, string> apis;
    public ServerStatus status;
    public string android_store_url;
    public bool prizes;
    public bool use_ads;
    public FacebookShare facebook_share;

    public class ServerStatus
    {
        public bool maintance;
        public Dictionary<string, string> server_message;
    }

    public class FacebookShare
    {
        public string path;
    }
}
