/*
 * Singleton wrapper that shows a Unity Ads advertisement when one is ready and only logs when none
 * is.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class AdsManager : MonoBehaviour {

    public static AdsManager Instance
    {
        get
        {
            // Falls back to a scene search when accessed before any Awake has assigned the
            // instance.
            if (instance == null)
                instance = FindObjectOfType(typeof(AdsManager)) as AdsManager;

            return instance;
        }
    }

    void Awake () {
        instance = this;
	}

    static AdsManager instance = null;

    public void ShowAd()
    {
        if (Advertisement.IsReady())
        {
            Debug.Log("showing ad");
            Advertisement.Show();
        }
        else
        {
            Debug.Log("ad was not ready");
        }
    }

}
