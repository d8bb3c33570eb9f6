/*
 * Keeps the Connected and Disconnected objects in step with the local Social user's sign-in state
 * and toggles that state: signing out updates both objects at once, while signing in updates them
 * only in the callback.
 */
using UnityEngine;
using GooglePlayGames;

public class PGSButton : MonoBehaviour {
	public GameObject Connected;
	public GameObject Disconnected;

	public void onTransitionInStart() {
		Debug.Log ("OnEnable");
		Connected.SetActive (Social.localUser.authenticated);
		Disconnected.SetActive (!Social.localUser.authenticated);
	}

	public void toggleConnection() {
		if (Social.localUser.authenticated) {
			PlayGamesPlatform.Instance.SignOut ();
			Debug.Log ("Is authenticated. Sign Out.");
			Connected.SetActive(false);
			Disconnected.SetActive(true);
		} else {
			Debug.Log ("Is not authenticated");
			Social.localUser.Authenticate (processAuthentication);
		}
	}

	/// <summary>
	/// The success flag is ignored and Social.localUser.authenticated is read again, so both
	/// outcomes set the pair correctly.
	/// </summary>
	void processAuthentication(bool success) {
		Debug.Log ("finished authentication");
		Connected.SetActive (Social.localUser.authenticated);
		Disconnected.SetActive (!Social.localUser.authenticated);
	}
}
