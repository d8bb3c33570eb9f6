/*
 * Passes the URL under the click point on this object's label to the admin panel as a user index
 * to log in with.
 */
using UnityEngine;

public class OnClickUserIndex : MonoBehaviour
{
    public AdminPanel adminPanel;
    void OnClick()
	{
		UILabel lbl = GetComponent<UILabel>();
		if (lbl != null)
		{
			// Url links will be found here
			string urlString = lbl.GetUrlAtPosition(UICamera.lastWorldPosition);
			if (!string.IsNullOrEmpty(urlString))
			{
				Debug.Log(urlString);
                adminPanel.LoginWithUserIndex(urlString);
            }
		}
	}
}
