/*
 * Shows the signed-in user's avatar and an achievements screen. Entering the view starts an avatar
 * download and a stats request. The reply builds one grid row per achievement, each with a
 * localized title, a description, a progress bar and a count. A hasLoaded flag is cleared on entry
 * and set when the reply arrives, whether or not it succeeded. Leaving the view destroys the
 * active grid rows, so the next entry starts from an empty grid.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using BestHTTP;


public class AchievsCtrl : View {

	public GameObject AchPrefab;
	public UIGrid ach_grid;
	public UISprite starsfill;
	public UITexture avatarSprite;

	/// <summary>
	/// The view data's string form becomes the path segment before "/stats". The loader stays
	/// visible until the response, or its failure, arrives.
	/// </summary>
	public void onTransitionInStart(viewData _viewData){
		 hasLoaded = false;
		// View Transition in.
		avatarSprite.mainTexture = null;

		// Users without a picture get a fixed default avatar instead; both paths resize to 128x128
		// and fade in through FadeInOnLoad.
		if(Main.AppUser.picture != null){
            BedBugTools.loadImageOnUITextureAndResize(avatarSprite, Main.AppUser.picture, 128, 128,FadeInOnLoad, 0, true);
		}else{
			string url = "https://media.example/avatars/playerProfile.png";

			BedBugTools.loadImageOnUITextureAndResize(avatarSprite, url, 128, 128,FadeInOnLoad, 0, true);
		}

		BedbugRest.API.GetOneByID(Main.Settings.apis["users"]+"/",_viewData.data.ToString()+"/stats", OnAchievsCallback);	

		Loader.Visible(true);

	}

	/// <summary>
	/// Runs once the downloaded image is applied, so the avatar fades in instead of appearing at
	/// once.
	/// </summary>
	private void FadeInOnLoad(UITexture texture){
		TweenAlpha.Begin(texture.gameObject,0.5f,1);
	}


	/// <summary>
	/// A failed request only hides the loader. Otherwise the body is parsed directly into
	/// ProfileStats, and every achievement gets a new grid row.
	/// </summary>
	public void OnAchievsCallback(HTTPRequest req, HTTPResponse res) {
		hasLoaded = true;
		if (res == null || !res.IsSuccess) {
			Loader.Visible(false);
			return;
		}
		Debug.Log(res.DataAsText);
		ProfileStats profileStats = LitJson.JsonMapper.ToObject<ProfileStats>(res.DataAsText);
		Debug.Log(profileStats.user.level);
		starsfill.fillAmount = (float)profileStats.user.level;
		foreach (Achievement achievement in profileStats.user.achievements) {
			// Each row is cloned from AchPrefab under the grid; its
			// achievement_prototype_controller exposes the icon texture, which is filled at
			// 100x100.
			GameObject row = NGUITools.AddChild(ach_grid.gameObject, AchPrefab);
            achievement_prototype_controller AchCtrl = row.GetComponent<achievement_prototype_controller>();
            BedBugTools.loadImageOnUITextureAndResize(AchCtrl.icon, achievement.icon, 100, 100, null, 1, true);

			NGUITools.SetActive(row, true);
			row.transform.Find("Name&Fill/TitleLabel").GetComponent<UILabel>().text = I2.Loc.LocalizationManager.FixRTL_IfNeeded(achievement.title[getUsedLang(achievement.title)]);
			// Progress is has/total in floats, e.g. 3 of 4 gives a 0.75 fill; a total of zero
			// yields infinity or NaN rather than an exception.
			row.transform.Find("Name&Fill/BarGreenFill").GetComponent<UISprite>().fillAmount = (float)achievement.has / (float)achievement.total;
			row.transform.Find("Name&Fill/DescriptionLabel").GetComponent<UILabel>().text = I2.Loc.LocalizationManager.FixRTL_IfNeeded(achievement.text[getUsedLang(achievement.text)],28);
			row.transform.Find("Count/CountLabel").GetComponent<UILabel>().text = achievement.has.ToString() + "/" + achievement.total.ToString();
		}
		// Reposition lays out the new rows, and resetting the parent scroll view moves it back to
		// the start of the list.
		ach_grid.Reposition();
		  ach_grid.transform.parent.gameObject.GetComponent<UIScrollView>().ResetPosition();
		Loader.Visible(false);
        print("laying Tip 11");
        Coach.coachMessage(I2.Loc.LocalizationManager.GetTermTranslation("tip11", true, 28), 27, 5, 1.5f, true, "tip11");	
	}

    public void onTransitionOutStart()
    {
        foreach (Transform child in ach_grid.GetChildList())
        {
            // Only active children are destroyed; inactive children, if any, are left in place.
            if (child.gameObject.activeSelf)
            {
                NGUITools.Destroy(child.gameObject);
            }
        }

    }

	/// <summary>
	/// Picks the key for a per-language text map: the current language code if the map has it, else
	/// "en". For example, a map with "en" and "fr" and a current code of "de" yields "en".
	/// </summary>
	private string getUsedLang(Dictionary<string,string>dictionary){
		string usedLang;
		if(dictionary.ContainsKey(LocalizationManager.CurrentLanguageCode)){
			usedLang = LocalizationManager.CurrentLanguageCode;
		}else{
			usedLang = "en";

		}
		return usedLang;
	}

}
