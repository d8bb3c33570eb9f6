using UnityEngine;

public class AppsFlyerController : MonoBehaviour {

	void Start () {
		DontDestroyOnLoad(this);
		AppsFlyer.setAppsFlyerKey("YOUR_APPSFLYER_DEV_KEY");
		AppsFlyer.setIsDebug (false);
		AppsFlyer.setAppID ("YOUR_APP_ID");
		#if UNITY_IOS
		AppsFlyer.init("YOUR_APPSFLYER_DEV_KEY", "onAppOpenAttribution");
		AppsFlyer.loadConversionData ("onAppOpenAttribution", "onAppOpenAttributionFailure");
		#elif UNITY_EDITOR
		#elif UNITY_ANDROID
		AppsFlyer.init("YOUR_APPSFLYER_DEV_KEY", "AppsFlyerTrackerCallbacks");
		#endif
	}

	public void onAppOpenAttribution(string validateResult){
		Debug.Log ("AppsFlyerTrackerCallbacks:: got onAppOpenAttribution  = " + validateResult);
	}

	public void onAppOpenAttributionFailure(string error){
		Debug.Log ("AppsFlyerTrackerCallbacks:: got onAppOpenAttributionFailure error = " + error);
	}
}
