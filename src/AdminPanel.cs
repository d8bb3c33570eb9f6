/*
 * Admin panel that searches users by name and stores the chosen username under the AdminLogin
 * player preference. A single match is stored at once. Several matches are listed as indexed
 * links, and LoginWithUserIndex stores the one picked by its index.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using BestHTTP;

public class AdminPanel : MonoBehaviour {

	public GameObject AdminPanelGameobject;
	public GameObject Options;
	public GameObject userLogin;
	public UILabel UserResponses;

	private List<User> Users;


	public void Open(){
		AdminPanelGameobject.SetActive(true);
	}

	public void Close() {
		AdminPanelGameobject.SetActive(false);
	}

	public void showUserLogin() {
		Options.SetActive(false);
		userLogin.SetActive(true);
	}

	public void RequestUser(string userName) {

		if(!string.IsNullOrEmpty(userName)) {
			BedbugRest.API.GetAll(Main.Settings.apis["users"]+"/search/"+userName, usersResponse); 
		}
	}

	void usersResponse(HTTPRequest originalRequest, HTTPResponse response) {
        if (response.IsSuccess) {
			 // The list is kept in Users so that a link index from the listing can be resolved
			 // later.
			 Users  = JsonMapper.ToObject<List<User>>(response.DataAsText);
			if(Users.Count == 0) {
				UserResponses.text = "No user found with this username";
			}

			if(Users.Count > 1) {
                UserResponses.text = "Users found: ";
                for(int i = 0 ; i < Users.Count ; i++ ) {
                    User user = Users[i];
                    // Each name becomes a link whose target is its list index, e.g. the second
                    // user gives [url=1], which LoginWithUserIndex parses back into Users[1].
                    UserResponses.text += "[url=" + i + "][u]" + user.username + "[/u][/url], ";
				}
			} else if (Users.Count == 1) {
				LoginWithUser(Users[0]);
			}
		}
	}

	void LoginWithUser(User user) {
		PlayerPrefs.SetString("AdminLogin",user.username );
		UserResponses.text =  "User " + user.username + " found and set for next logins"; 
	}

    public void LoginWithUserIndex(string url)
    {
        User user = Users[int.Parse(url)];
        PlayerPrefs.SetString("AdminLogin", user.username);
        UserResponses.text = "User " + user.username + " found and set for next logins";

    }

	/// <summary>
	/// Deleting the key removes any stored admin login.
	/// </summary>
	public void resetUserLogin() {
		PlayerPrefs.DeleteKey("AdminLogin");
	}
}
