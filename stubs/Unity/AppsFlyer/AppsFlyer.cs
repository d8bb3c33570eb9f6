// Stand-in for the AppsFlyer Unity plugin: keeps the settings it is given and reports nothing.
public static class AppsFlyer
{
    static string devKey;
    static bool isDebug;
    static string appId;

    public static void setAppsFlyerKey(string key)
    {
        devKey = key;
    }

    public static void setIsDebug(bool debug)
    {
        isDebug = debug;
    }

    public static void setAppID(string id)
    {
        appId = id;
    }
}
